// Stand-in for Unity IAP (UnityEngine.Purchasing): the product catalog read from Resources/IAPProductCatalog.json, empty when the game ships none.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public class StoreID
    {
        public string store, id;
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        public List<StoreID> allStoreIDs = new List<StoreID>();
    }

    public class ProductCatalog
    {
        public List<ProductCatalogItem> allProducts = new List<ProductCatalogItem>();

        public static ProductCatalog LoadDefaultCatalog()
        {
            ProductCatalog catalog = new ProductCatalog();
            TextAsset asset = Resources.Load<TextAsset>("IAPProductCatalog");
            Dictionary<string, object> json = asset == null ? null : MiniJSON.Json.Deserialize(asset.text) as Dictionary<string, object>;
            List<object> products = json != null && json.ContainsKey("products") ? json["products"] as List<object> : null;
            foreach (Dictionary<string, object> p in (products ?? new List<object>()).OfType<Dictionary<string, object>>())
            {
                // Only the id, type and store IDs of each product are read, unlike Unity IAP,
                // which also keeps descriptions and prices.
                ProductCatalogItem item = new ProductCatalogItem { id = p["id"] as string, type = (ProductType)System.Convert.ToInt32(p["type"]) };
                object ids;
                if (p.TryGetValue("storeIDs", out ids) && ids is List<object>)
                    foreach (Dictionary<string, object> s in ((List<object>)ids).OfType<Dictionary<string, object>>())
                        item.allStoreIDs.Add(new StoreID { store = s["store"] as string, id = s["id"] as string });
                catalog.allProducts.Add(item);
            }
            return catalog;
        }
    }
}
