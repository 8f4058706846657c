// Stand-in for Unity IAP (UnityEngine.Purchasing): the store knows the configured products but takes no payment, so a purchase fails
// as PurchasingUnavailable unless a test has set StandardPurchasingModule.TestPurchasesSucceed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum FakeStoreUIMode { Default, StandardUser, DeveloperUser }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
        // Set only by a test's own call: lets InitiatePurchase succeed.
        public static bool TestPurchasesSucceed;
        public static StandardPurchasingModule Instance() { return s_instance; }
        public FakeStoreUIMode useFakeStoreUIMode { get; set; }
        /// <summary>
        /// Store ids are always looked up under this one fixed store name, while Unity chooses the
        /// store by the platform the game runs on; a product with no id for it keeps its own id.
        /// </summary>
        internal const string StoreName = "GooglePlay";
    }

    public class IDs
    {
        internal readonly Dictionary<string, string> m_byStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (string s in stores) m_byStore[s] = id; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
        /// <summary>
        /// The modules passed in are ignored in this stub, whereas Unity uses them to choose and
        /// configure the store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId;
            if (storeIDs == null || !storeIDs.m_byStore.TryGetValue(StandardPurchasingModule.StoreName, out storeId)) storeId = id;
            m_products.RemoveAll(p => p.id == id);
            m_products.Add(new ProductDefinition(id, storeId, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    // The store gives no localized titles or prices here: the title is the product's id and the price is empty.
    public class ProductMetadata
    {
        internal ProductMetadata(string title) { localizedTitle = title; localizedDescription = ""; localizedPriceString = ""; isoCurrencyCode = ""; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
        public string localizedPriceString { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; metadata = new ProductMetadata(definition.id); }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool hasReceipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(IEnumerable<Product> products) { all = products.ToArray(); }
        public Product[] all { get; private set; }
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return all.FirstOrDefault(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.m_products.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            // The listener is called before Initialize returns, while Unity reports initialization
            // later, after the store answers.
            listener.OnInitialized(new StoreController(listener, builder.m_products), new ExtensionProvider());
        }

        class ExtensionProvider : IExtensionProvider { }

        class StoreController : IStoreController
        {
            readonly IStoreListener m_listener;
            public ProductCollection products { get; private set; }

            public StoreController(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
            {
                m_listener = listener;
                products = new ProductCollection(definitions.Select(d => new Product(d)));
            }

            public void InitiatePurchase(Product product, string payload)
            {
                if (product == null) { Debug.LogWarning("Unity IAP: trying to purchase a null product"); return; }
                if (!StandardPurchasingModule.TestPurchasesSucceed) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable); return; }
                product.hasReceipt = true;
                // ProcessPurchase runs before InitiatePurchase returns, while Unity calls it
                // later, once the store answers. A Complete result confirms at once, so a
                // consumable's receipt is cleared again.
                if (m_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) ConfirmPendingPurchase(product);
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (product != null && product.definition.type == ProductType.Consumable) product.hasReceipt = false;
            }
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : System.Exception { }
}
