/*
 * Purchasing singleton over IAPBase, placed on the shared Plugins object. It exposes the base init
 * and load flags and confirms pending transactions only for known products. A finished purchase
 * becomes one call of the stored purchase callback, carrying a result code, an error text and the
 * matched product.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPAgent : IAPBase
{
	protected static IAPAgent m_instance;

	public static IAPAgent Instance
	{
		get
		{
			if (m_instance == null)
			{
				CreateInstanceIfNeeded();
			}
			return m_instance;
		}
	}

	public static void CreateInstanceIfNeeded()
	{
		if (m_instance == null)
		{
			GameObject go = GameObject.Find("Plugins");
			if (go == null)
			{
				go = new GameObject("Plugins");
			}
			m_instance = go.AddComponent<IAPAgent>();
		}
	}

	public bool isShopInit
	{
		get { return m_isInit; }
	}

	public bool isShopLoaded
	{
		get { return m_isShopLoaded; }
	}

	public void clearUserId()
	{
		emptyUserId();
	}

	public void confirmPurchase(string identifier)
	{
		// Unknown identifiers are ignored, as is any call made before the store controller exists.
		if (m_controller != null && m_controller.products.WithID(identifier) != null)
		{
			confirmPendingTransaction(identifier);
		}
	}

	protected override void sendPurchaseCallback(IAPCode _result, Product _purchasedItem)
	{
		if (m_purchaseCallback == null)
		{
			return;
		}

		IAPVerifiedProduct product = IAPVerifiedProduct.EmptyProduct;
		if (_purchasedItem != null)
		{
			getVerifiedProductFromId(_purchasedItem.definition.id, out product);
		}

		// The callback and purchasing id are cleared before the call, so a purchase started inside
		// the callback keeps its own callback. Success passes an empty error text; any other code
		// passes its enum name.
		var callback = m_purchaseCallback;
		m_purchaseCallback = null;
		m_purchasingId = string.Empty;
		callback(_result, _result == IAPCode.SUCCESS ? string.Empty : _result.ToString(), product);
	}

	protected override bool getVerifiedProductFromId(string _productId, out IAPVerifiedProduct _product)
	{
		_product = IAPVerifiedProduct.EmptyProduct;
		for (int i = 0; i < m_purchases.Count; ++i)
		{
			ProductDefinition def = m_purchases[i].definition;
			// Either the generic or the store-specific id matches. Only productId is filled, and
			// validationData stays null.
			if (def.id == _productId || def.storeSpecificId == _productId)
			{
				_product.productId = def.id;
				return true;
			}
		}
		return false;
	}
}
