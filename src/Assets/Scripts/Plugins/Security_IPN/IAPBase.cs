/*
 * Connects the game to Unity IAP as its IStoreListener, and can check purchases against a remote
 * verification server. Calls must come in order: init registers the default catalog's products and
 * starts UnityPurchasing; OnInitialized stores the controller and sets m_isInit after a one-second
 * delay; requestIAPProduct then lists products, gathers owned items into m_purchases and sets
 * m_isShopLoaded, which purchaseItem and restorePurchases require. With verification on, purchase
 * and restore first query a check URL, and verification posts bytes from overridable hooks to a
 * decrypted server URL. The result comes back through the shared fields m_verifyIAPCode and
 * m_verifyReturnResult, which the calling coroutine reads after yielding. ProcessPurchase returns
 * Pending on every path, so each transaction stays open until confirmPendingTransaction is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Newtonsoft.Json;

/// <summary>
/// Callback results, also cast from numeric server status values in validateIAP. The members count
/// up from SUCCESS = 0 (for example VERIFY_DATABASE_ERROR is 30), so inserting or reordering
/// members changes how server codes are read.
/// </summary>
public enum IAPCode {
	SUCCESS = 0,
	INIT_DONE_PREV,
	PRODUCTS_NOTYET_LOADED,
	PRODUCTS_ALREDY_LOADED,
	CLIENT_ERROR,
	CLIENT_DECRYPT,
	SERVER_ERROR,
	SERVER_DOWN,
	SERVER_IN_EMPTY,
	SERVER_OUT_EMPTY,
	SERVER_VERSION_OUTDATE,
    VERIFY_NOTYET_DONE,
	INVENTORY_ERROR,
    PURCHASING_UNAVAILABLE,
    PLAYER_CANCEL,
    SIGNATURE_INVALID,
    EXISTING_PURCHASE_PENDING,
    PAYMENT_DECLINE,
    PRODUCT_UNAVAILABLE,
    UNKNOWN,
    INTERNET_CONNECTION,
    INITIALIZATION_INCOMPLETE,
    PROCESS_PURCHASE_PENDING,
    IAP_NOT_ENABLE,
	DEVICE_PATH_EMPTY,
    PURCHASE_ALREADY_QUEUE,
	ALREADY_OWNED_ITEM_ERROR,
	USERID_EMPTY,
	OTHER_PURCHASE_PENDING,
	DUPLICATED_TRANSACTION,
	VERIFY_DATABASE_ERROR,
	ITEM_ALREADY_PURCHASED,
	VERIFY_FAIL,
	VERIFY_APPID_NOT_MATCH
	}

/// <summary>
/// One entry of the JSON array the verification server returns after decryption. result is the
/// per-product outcome, and productId is treated as a store-specific ID when a failed product is
/// looked up.
/// </summary>
[Serializable]
public class IAPVerifyResult
{
	public IAPCode result;
	public string productId;
	public string message;
	public string detail;
}

public class IAPBase : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// preCheckServer lets a request proceed only if the server's versions list contains this
	/// number; otherwise it reports SERVER_VERSION_OUTDATE.
	/// </summary>
	private const int VERSION = 1;

    /// <summary>
    /// Product ID of the purchase in flight, saved by purchaseItem so callPurchaseItem can read it
    /// after the optional server check; handlePurchaseServerDown clears it.
    /// </summary>
    protected string m_purchasingId;
	protected string m_userId;

    /// <summary>
    /// Assigned only in OnInitialized; until then it is null, which is why query, purchase and
    /// restore are gated on m_isInit.
    /// </summary>
    protected IStoreController m_controller;
    /// <summary>
    /// Products treated as owned or awaiting confirmation: non-consumables with receipts found by
    /// requestIAPProduct, plus every product delivered to ProcessPurchase. Contains checks keep out
    /// duplicates. Entries are removed when the server rejects them or when a consumable is
    /// confirmed.
    /// </summary>
    protected List<Product> m_purchases;

    // this is for verification section
    protected IAPCode m_verifyIAPCode;
    /// <summary>
    /// Written by validateIAP: decrypted JSON on success, otherwise an error message. Callers read
    /// it right after yielding, so two verifications running at once would overwrite each other's
    /// result.
    /// </summary>
    protected string m_verifyReturnResult;
    protected string m_developerPayload;

    // ================================== //
    protected Action<IAPCode, string> m_initCallback;
    /// <summary>
    /// Each callback is non-null only while its operation is in flight. The prechecks reject a
    /// second purchase or restore while it is set, and ProcessPurchase uses it to tell whether a
    /// purchase is awaited.
    /// </summary>
    protected Action<IAPCode, string, IAPVerifiedProduct> m_purchaseCallback;
    protected Action<IAPCode, string, List<IAPVerifiedProduct>> m_restoreCallback;

	/// <summary>
	/// Built in Awake from IAPSetting.RKey; decrypts the check URL, the verification URL and the
	/// server responses.
	/// </summary>
	protected ISec m_isec;

    /// <summary>
    /// Cached instance reused by the preCheckServer polling loop, so no new yield object is
    /// allocated each step.
    /// </summary>
    protected WaitForFixedUpdate m_yieldFixUpdate;

    public bool m_isInit { get; protected set; }
	public bool m_isShopLoaded { get; protected set; }
	public bool m_isIAPEnabled { get; protected set; }

	protected bool checkInternetNotAvailable { get { return Application.internetReachability == NetworkReachability.NotReachable; } }
	protected bool checkInitNotDone { get { return !m_isInit; } }
	protected bool checkCannotMakePurchased { get { return !m_isIAPEnabled; } }

	/// <summary>
	/// Computed once in Awake; while true, every precheck fails with DEVICE_PATH_EMPTY.
	/// </summary>
	public bool m_dataPathNull { get; protected set; }

	private void Awake ()
	{
        // Keeps this listener, and any pending callbacks, alive across scene loads, since Unity
        // IAP calls back into this instance later.
        DontDestroyOnLoad (gameObject);
		m_isInit = false;
		// Starts true; only OnInitializeFailed with PurchasingUnavailable turns it off, after
		// which purchases and restores are refused with IAP_NOT_ENABLE.
		m_isIAPEnabled = true;
		m_isShopLoaded = false;

		m_dataPathNull = string.IsNullOrEmpty (Application.persistentDataPath);

        m_purchasingId = string.Empty;
        m_purchases = new List<Product>();

        emptyUserId();

		m_isec = new ISec(EvmevanUtils.get64(IAPSetting.RKey));

        m_yieldFixUpdate = new WaitForFixedUpdate();
		}

    public void setUserId(string _userId) {
        m_userId = _userId;
    }

    public void emptyUserId()
    {
        m_userId = string.Empty;
    }
    public string getUserId() {
        return m_userId;
    }

    public virtual string getXMId()
    {
        return string.Empty;
    }

    /// <summary>
    /// Default with no account support: reports failure at once.
    /// </summary>
    public virtual void loginXM(Action<bool> callback)
    {
        callback(false);
    }

    public virtual void setPromotionStoreOrder(List<string> _identifier) {
    }

    public virtual void setPromotionStoreItemVisibility(string _id, int _status) {
    }

    /// <summary>
    /// The callback is kept until OnInitialized (after its delay) or OnInitializeFailed invokes it
    /// once and clears it. If configureBuilder returns false, UnityPurchasing.Initialize is never
    /// reached and the stored callback is not invoked.
    /// </summary>
    public virtual void init(Action<IAPCode, string> callback)
	{
		if (precheckInit (callback)) 
		{
			m_initCallback = callback;

			// ADD PRODUCTS IDENTIFIER HERE //
			var _builder  = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance()); // this will initilize module

			if (IAPSetting.isFakeStoreMode)
            {
                StandardPurchasingModule.Instance().useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
			}

            if (configureBuilder(_builder)) //init UnityPurchasing
            {
                ProductCatalog catalog = ProductCatalog.LoadDefaultCatalog();

                // A product with store-specific IDs is registered with an IDs map of ID to store;
                // a product without them uses its generic ID for every store.
                foreach (var product in catalog.allProducts)
                {
                    if (product.allStoreIDs.Count > 0)
                    {
                        var ids = new IDs();
                        foreach (var storeID in product.allStoreIDs)
                        {
                            ids.Add(storeID.id, storeID.store);
                        }
                        _builder.AddProduct(product.id, product.type, ids);
                    }
                    else
                    {
                        _builder.AddProduct(product.id, product.type);
                    }
                }

                UnityPurchasing.Initialize(this, _builder);
            }
			// END //
		}
	}

	/// <summary>
	/// Succeeds at most once: m_isShopLoaded is set only after the callback receives the product
	/// list, and precheckQuery refuses later calls with PRODUCTS_ALREDY_LOADED.
	/// </summary>
	public virtual void requestIAPProduct(Action<IAPCode, string, List<IAPProduct>, List<IAPVerifiedProduct>> completedCallback)
	{
		if (precheckQuery (completedCallback))
        {
			List<IAPProduct> _inventoryProducts = new List<IAPProduct>();
			IAPProduct tempProduct;
            foreach (var item in m_controller.products.all) {
                tempProduct = new IAPProduct();
                tempProduct.m_id = item.definition.id;
                tempProduct.m_name = item.metadata.localizedTitle;
                tempProduct.m_description = item.metadata.localizedDescription;
                tempProduct.m_formattedPrice = item.metadata.localizedPriceString;
                tempProduct.m_currencyCode = item.metadata.isoCurrencyCode;
                // Unity reports localizedPrice as a decimal; it is cast to double for IAPProduct.
                tempProduct.m_currencyAmount = (double)item.metadata.localizedPrice;

                _inventoryProducts.Add(tempProduct);

                // Consumables never enter m_purchases here; they are added only when
                // ProcessPurchase delivers them.
                if (item.definition.type != ProductType.Consumable)
                {
                    if(item.hasReceipt)
                    {
                        if(!m_purchases.Contains(item))
                        {
                            m_purchases.Add(item);
                        }
                    }
                }
            }

            if (m_purchases.Count == 0)
            {
                completedCallback(IAPCode.SUCCESS, string.Empty, _inventoryProducts, new List<IAPVerifiedProduct>());
                m_isShopLoaded = true;
            }
            else
            {
                // With verification on, the shop is marked loaded only when validateQueryProduct
                // finishes, so purchases stay blocked until then.
                if(IAPSetting.isUseVerification)
                    StartCoroutine(validateQueryProduct(_inventoryProducts, completedCallback));
                else
                {
                    List<IAPVerifiedProduct> _listOfVerified = new List<IAPVerifiedProduct>();
                    IAPVerifiedProduct _tempVerified;
                    for (int i = 0; i < m_purchases.Count; ++i)
                    {
                        // Uses the store-specific ID for the lookup. Products that cannot be
                        // resolved are logged and left out of the verified list, but they stay in
                        // m_purchases.
                        if (getVerifiedProductFromId(m_purchases[i].definition.storeSpecificId, out _tempVerified))
                        {
                            _listOfVerified.Add(_tempVerified);
                        }
                        else
                        {
                            Debug.LogError("getVerifiedProductFromId is Fail with ID: " + m_purchases[i].definition.storeSpecificId);
                        }
                    }

                    confirmPurchaseOniOSOnly();
                    completedCallback(IAPCode.SUCCESS, string.Empty, _inventoryProducts, _listOfVerified);
                    m_isShopLoaded = true;
                }
            }
        }
    }

	/// <summary>
	/// While a purchase is in flight, precheckPurchaseItem returns false without calling back, so a
	/// second request is dropped silently. With verification on, the check server is queried first,
	/// and a failure goes to handlePurchaseServerDown.
	/// </summary>
	public virtual void purchaseItem(string _identifier, Action<IAPCode, string, IAPVerifiedProduct> callback)
	{
		if(precheckPurchaseItem(callback))
		{
			if(IAPSetting.isLogging){
				Debug.Log(string.Format ("purchaseItem=> identifiers: {0}", _identifier));
			}

			m_purchasingId = _identifier;
			m_purchaseCallback = callback;

			if(IAPSetting.isUseVerification == true)
				StartCoroutine(preCheckServer(callPurchaseItem, handlePurchaseServerDown));
			else
				callPurchaseItem();
		}
	}

    public virtual void restorePurchases(Action<IAPCode, string, List<IAPVerifiedProduct>> callback)
	{
		if(precheckRestore(callback))
		{
			m_restoreCallback = callback;

			if (IAPSetting.isUseVerification == true)
				StartCoroutine(preCheckServer(callRestore, handleRestoreServerDown));
			else
				callRestore();
		}
	}

	/// <summary>
	/// A product already in m_purchases (an owned non-consumable or an unconfirmed purchase) is
	/// reported or re-verified instead of bought again. Otherwise InitiatePurchase starts the store
	/// flow, and the outcome arrives through ProcessPurchase or OnPurchaseFailed.
	/// </summary>
	protected virtual void callPurchaseItem()
	{
		Product product = m_controller.products.WithID(m_purchasingId);

		if (IAPSetting.isLogging) {
			Debug.Log (string.Format ("callPurchaseItem=> identifiers: {0}", m_purchasingId));
		}

		if (m_purchases.Contains (product)) {
			if (IAPSetting.isUseVerification)
				StartCoroutine(validatePurchase(product));
			else
				sendPurchaseCallback(IAPCode.SUCCESS, product);
		}
		else
			m_controller.InitiatePurchase(m_controller.products.WithID(m_purchasingId), string.Empty);
	}

	/// <summary>
	/// No store restore is triggered: the result is built from m_purchases, which requestIAPProduct
	/// and ProcessPurchase have already filled. Clearing m_restoreCallback afterwards lets
	/// precheckRestore accept the next call.
	/// </summary>
	protected virtual void callRestore()
	{
		if (m_purchases.Count > 0)
        {
			if (IAPSetting.isUseVerification == true)
				StartCoroutine(validateRestoreProduct());
			else
			{
                List<IAPVerifiedProduct> _listOfVerified = new List<IAPVerifiedProduct>();
                IAPVerifiedProduct _tempVerified;
                for (int i = 0; i < m_purchases.Count; ++i)
                {
                    // Looks up by the catalog ID, unlike the query path, which uses the
                    // store-specific ID.
                    if (getVerifiedProductFromId(m_purchases[i].definition.id, out _tempVerified))
                    {
                        _listOfVerified.Add(_tempVerified);
                    }
                }

                m_restoreCallback(IAPCode.SUCCESS, string.Empty, _listOfVerified);
				m_restoreCallback = null;
			}
		} 
		else 
		{
            confirmPurchaseOniOSOnly();
            m_restoreCallback(IAPCode.SUCCESS, string.Empty, new List<IAPVerifiedProduct>());
			m_restoreCallback = null;
		}
	}

	/// <summary>
	/// Hook for subclasses to add store-specific configuration; returning false stops init before
	/// UnityPurchasing.Initialize.
	/// </summary>
	public virtual bool configureBuilder (ConfigurationBuilder builder) 
	{
		return true;
	}

	protected virtual void configureExtensions (IExtensionProvider extensionProvider)
	{
		
	}

	/// <summary>
	/// The base returns null, which makes validateIAP report SERVER_IN_EMPTY without any network
	/// request.
	/// </summary>
	protected virtual byte[] getVerifyContents(List<Product> _products, bool isRestore, bool isPurchase)
	{
		return null;
	}

	protected virtual byte[] getVerifyContent(Product _product, bool isRestore, bool isPurchase)
	{
		return null;
	}

	/// <summary>
	/// Does nothing in this base, so m_purchaseCallback stays set, and precheckPurchaseItem keeps
	/// refusing new purchases unless an override clears it.
	/// </summary>
	protected virtual void sendPurchaseCallback(IAPCode _result, Product _purchasedItem)
    {
	}

    /// <summary>
    /// The base lookup always fails, so the verified-product lists built in this class come back
    /// empty unless this is overridden.
    /// </summary>
    protected virtual bool getVerifiedProductFromId(string _productId, out IAPVerifiedProduct _product)
    {
        _product = new IAPVerifiedProduct();
        return false;
    }

    protected virtual void confirmPurchaseOniOSOnly()
    {

    }
    /// <summary>
    /// Verifies all of m_purchases in one request. Entries with SUCCESS become verified products.
    /// Entries with any other code except VERIFY_DATABASE_ERROR remove the matching product from
    /// m_purchases, so a database error keeps the product for a later attempt.
    /// </summary>
    private IEnumerator validateQueryProduct(List<IAPProduct> _listOfProducts,  Action<IAPCode, string, List<IAPProduct>, List<IAPVerifiedProduct>> completedCallback)
    {
        yield return StartCoroutine(validateIAP(getVerifyContents(m_purchases, true, false)));

        List<IAPVerifiedProduct> _purchases = new List<IAPVerifiedProduct>();

        if (m_verifyIAPCode == IAPCode.SUCCESS)
        {
            m_verifyReturnResult.Trim();
            IAPVerifyResult[] _verifyResult = JsonConvert.DeserializeObject<IAPVerifyResult[]>(m_verifyReturnResult);

            for (int i = 0; i < _verifyResult.Length; ++i)
            {
                if (_verifyResult[i].result == IAPCode.SUCCESS)
                {
                    IAPVerifiedProduct _tempProduct;
                    if (getVerifiedProductFromId(_verifyResult[i].productId, out _tempProduct))
                    {
                        _purchases.Add(_tempProduct);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Verified Success but doesn't have such Item: {0}", _verifyResult[i].productId);
                    }
                }
                else if (_verifyResult[i].result != IAPCode.VERIFY_DATABASE_ERROR)
                {
                    // The server's productId is matched as a store-specific ID, not as the catalog
                    // ID.
                    Product _product = m_controller.products.WithStoreSpecificID(_verifyResult[i].productId);
                    if(m_purchases.Contains(_product))
                    {
                        m_purchases.Remove(_product);
                    }
                }
            }

            completedCallback(IAPCode.SUCCESS, string.Empty, _listOfProducts, _purchases);
        }
        else
        {
            if (IAPSetting.isLogging)
            {
                Debug.Log("VerifyError Code: " + m_verifyIAPCode + ", Message: " + m_verifyReturnResult);
            }
            // Verification failure still reports SUCCESS, with the error text as the message and
            // an empty verified list, so the shop loads anyway. For example, a SERVER_OUT_EMPTY
            // result yields (SUCCESS, "Server Return Empty Result!", products, []).
            completedCallback(IAPCode.SUCCESS, m_verifyReturnResult, _listOfProducts, _purchases);
        }

        m_isShopLoaded = true;
        confirmPurchaseOniOSOnly();
    }

    /// <summary>
    /// Sends one product for verification and passes the first result entry's code to
    /// sendPurchaseCallback. If verification itself fails, the error code from validateIAP is
    /// passed on instead.
    /// </summary>
    protected IEnumerator validatePurchase(Product item) 
	{
        yield return StartCoroutine(validateIAP(getVerifyContent(item, true, false)));

        if (m_verifyIAPCode == IAPCode.SUCCESS) 
		{
			m_verifyReturnResult.Trim ();
			IAPVerifyResult[] _verifyResult = JsonConvert.DeserializeObject<IAPVerifyResult[]>(m_verifyReturnResult);
			sendPurchaseCallback (_verifyResult [0].result, item);

		} 
		else 
		{
            sendPurchaseCallback(m_verifyIAPCode, item);
        }
	}
    /// <summary>
    /// Filters m_purchases like validateQueryProduct. Unlike the query, a verification failure is
    /// passed to the restore callback as its own code with a null list.
    /// </summary>
    private IEnumerator validateRestoreProduct()
    {
        yield return StartCoroutine(validateIAP(getVerifyContents(m_purchases, true, false)));

        List<IAPVerifiedProduct> _purchases = new List<IAPVerifiedProduct>();

        if (m_verifyIAPCode == IAPCode.SUCCESS)
        {
            m_verifyReturnResult.Trim();
            IAPVerifyResult[] _verifyResult = JsonConvert.DeserializeObject<IAPVerifyResult[]>(m_verifyReturnResult);

            for (int i = 0; i < _verifyResult.Length; ++i)
            {
                if (_verifyResult[i].result == IAPCode.SUCCESS)
                {
                    IAPVerifiedProduct _tempProduct;
                    if (getVerifiedProductFromId(_verifyResult[i].productId, out _tempProduct))
                    {
                        _purchases.Add(_tempProduct);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Verified Success but doesn't have such Item: {0}", _verifyResult[i].productId);
                    }
                }
                else if (_verifyResult[i].result != IAPCode.VERIFY_DATABASE_ERROR)
                {
                    Product _product = m_controller.products.WithStoreSpecificID(_verifyResult[i].productId);
                    if (m_purchases.Contains(_product))
                    {
                        m_purchases.Remove(_product);
                    }
                }
            }

            confirmPurchaseOniOSOnly();
            m_restoreCallback(IAPCode.SUCCESS, string.Empty, _purchases);
            m_restoreCallback = null;
        }
        else
        {
            if (IAPSetting.isLogging)
            {
                Debug.Log("VerifyError Code: " + m_verifyIAPCode + ", Message: " + m_verifyReturnResult);
            }

            confirmPurchaseOniOSOnly();
            m_restoreCallback(m_verifyIAPCode, "Restore Server Error", null);
            m_restoreCallback = null;
        }
    }

	/// <summary>
	/// Called by Unity IAP. The controller is stored before the extensions hook runs, and the init
	/// callback is deferred to a coroutine.
	/// </summary>
	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
        m_controller = controller;
        configureExtensions(extensions); // this will initialize Extensions Provider

        StartCoroutine(enumerator_returnInitCallback());
    }

    /// <summary>
    /// m_isInit becomes true only after the one-second wait; until then, the query, purchase and
    /// restore prechecks refuse with INITIALIZATION_INCOMPLETE.
    /// </summary>
    IEnumerator enumerator_returnInitCallback()
    {
        yield return new WaitForSeconds(1);

        m_isInit = true;
        if (m_initCallback != null)
        {
            m_initCallback(IAPCode.SUCCESS, string.Empty);
            m_initCallback = null;
        }
    }

    /// <summary>
    /// m_isInit stays false, so init may be called again. Reasons not handled below leave
    /// m_initCallback set without invoking it.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Billing failed to initialize!");
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                if (m_initCallback != null)
                {
                    m_initCallback(IAPCode.INITIALIZATION_INCOMPLETE, "Is your App correctly uploaded on the relevant publisher console?");
                    m_initCallback = null;
                }
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                // Ask the user if billing is disabled in device settings.
                Debug.Log("Billing disabled!");
                m_isIAPEnabled = false;
                if (m_initCallback != null)
                {
                    m_initCallback(IAPCode.IAP_NOT_ENABLE, "In App Purchase Disabled!");
                    m_initCallback = null;
                }
                break;
            case InitializationFailureReason.NoProductsAvailable:
                // Developer configuration error; check product metadata.
                Debug.Log("No products available for purchase!");
                if (m_initCallback != null)
                {
                    m_initCallback(IAPCode.INITIALIZATION_INCOMPLETE, "No available Product can be purchased!");
                    m_initCallback = null;
                }
                break;
        }
    }

    /// <summary>
    /// Maps store failure reasons to IAPCode values and routes them through sendPurchaseCallback;
    /// any reason not listed produces no callback.
    /// </summary>
    public virtual void OnPurchaseFailed(Product _product, PurchaseFailureReason failReason)
    {
        Debug.LogFormat("Product Id: {0}, FailReason: {1}", _product.definition.id, failReason.ToString());

        switch(failReason)
        {
            case PurchaseFailureReason.ExistingPurchasePending:
                sendPurchaseCallback(IAPCode.OTHER_PURCHASE_PENDING, _product);
                break;
            case PurchaseFailureReason.PaymentDeclined:
                sendPurchaseCallback(IAPCode.PAYMENT_DECLINE, _product);
                break;
            case PurchaseFailureReason.ProductUnavailable:
                sendPurchaseCallback(IAPCode.PRODUCT_UNAVAILABLE, _product);
                break;
            case PurchaseFailureReason.PurchasingUnavailable:
                sendPurchaseCallback(IAPCode.PURCHASING_UNAVAILABLE, _product);
                break;                
            case PurchaseFailureReason.SignatureInvalid:
                sendPurchaseCallback(IAPCode.SIGNATURE_INVALID, _product);
                break;
            case PurchaseFailureReason.UserCancelled:
                sendPurchaseCallback(IAPCode.PLAYER_CANCEL, _product);
                break;
            case PurchaseFailureReason.Unknown:
                sendPurchaseCallback(IAPCode.UNKNOWN, _product);
                break;
        }
    }

    /// <summary>
    /// The product goes into m_purchases first, so a later callPurchaseItem or callRestore sees it.
    /// With a restore running or no purchase awaited (for example, transactions the store replays
    /// at startup), no callback is made here, and such products are reported later by query or
    /// restore.
    /// </summary>
    public virtual PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
        if (IAPSetting.isLogging) {
			Debug.Log("Process Purchase: " + e.purchasedProduct.definition.id + ", isRestoringNow: " + (m_restoreCallback != null) + ", isPurchasingNow: " + (m_purchaseCallback != null));
		}

        if (!m_purchases.Contains(e.purchasedProduct))
        {
            m_purchases.Add (e.purchasedProduct);
		}

		if(m_restoreCallback != null || m_purchaseCallback == null)
		{
			// Every return in this method is Pending, so the store keeps each transaction open
			// until confirmPendingTransaction calls ConfirmPendingPurchase.
			return PurchaseProcessingResult.Pending;
		}

		if(IAPSetting.isUseVerification == true)
		{
			StartCoroutine(validatePurchase (e.purchasedProduct));
			return PurchaseProcessingResult.Pending;
		}

		sendPurchaseCallback (IAPCode.SUCCESS, e.purchasedProduct);
        return PurchaseProcessingResult.Pending;
	}

    /// <summary>
    /// A consumable is removed from m_purchases so it can be bought again; otherwise
    /// callPurchaseItem would keep reporting the old purchase. Non-consumables stay as owned.
    /// </summary>
    public virtual void confirmPendingTransaction(string _identifier)
	{
		Product product = m_controller.products.WithID(_identifier);
		if(product.definition.type == ProductType.Consumable)
		{
			m_purchases.Remove (product);
		} 
		m_controller.ConfirmPendingPurchase(m_controller.products.WithID(_identifier));
	}

	/// <summary>
	/// Confirms the identifiers one at a time, in array order.
	/// </summary>
	public void confirmPendingTransactions(string[] _identifiers)
	{
		for (int i = 0; i < _identifiers.Length; ++i) {
			confirmPendingTransaction (_identifiers [i]);
		}
	}

	/// <summary>
	/// Polls the decrypted check URL once per fixed update until the request is done. If decryption
	/// fails, _url stays empty.
	/// </summary>
	protected IEnumerator preCheckServer(Action _callback, Action<IAPCode> _failCallback)
	{
		string _url = string.Empty;
		m_isec.TryDecryptS (IAPSetting.CheckUrl, out _url);

		WWW _wwwCheck = new WWW (_url);

        // Starts as SERVER_DOWN, so a network error, or a body that throws while parsing, ends in
        // _failCallback with SERVER_DOWN.
        IAPCode _serverCode = IAPCode.SERVER_DOWN;

        while (_wwwCheck.isDone == false) {
			yield return m_yieldFixUpdate;
		}

		if (string.IsNullOrEmpty (_wwwCheck.error)) {
            if (IAPSetting.isLogging)
            {
                Debug.Log("Check URL: " + _url + "\nServer Return? : " + _wwwCheck.text);
            }

            if (string.IsNullOrEmpty (_wwwCheck.text)) {
				_failCallback (_serverCode);
			} 
			else 
			{
				try {
					IAPStatus _status = JsonUtility.FromJson<IAPStatus>(_wwwCheck.text);
					// For example, status SUCCESS with versions [1] gives SUCCESS and runs
					// _callback; versions [2] gives SERVER_VERSION_OUTDATE; a non-success status
					// is passed through unchanged.
					if (_status.status == IAPCode.SUCCESS) {
						if (_status.versions.Contains (VERSION)) {
                            _serverCode = IAPCode.SUCCESS;
						} else {
							_serverCode = IAPCode.SERVER_VERSION_OUTDATE;
						}
					} 
					else 
					{
                        _serverCode = _status.status;
					}
				} catch (Exception ex) {
                    Debug.LogException(ex);
                    _serverCode = IAPCode.SERVER_DOWN;
				}
			}
		} 
		else
        {
            if (IAPSetting.isLogging)
            {
                Debug.Log ("Transaction Server Error : " + _wwwCheck.error);
            }
		}

        if (_serverCode == IAPCode.SUCCESS)
            _callback();
        else
            _failCallback(_serverCode);
    }

	/// <summary>
	/// A null callback is refused with no report. The order of checks decides which error is
	/// reported when several apply, and a repeat call after success gets INIT_DONE_PREV.
	/// </summary>
	protected bool precheckInit(Action<IAPCode, string> callback)
	{
		if (callback == null) {
			return false;
		}

		if (m_dataPathNull) {
			callback(IAPCode.DEVICE_PATH_EMPTY, "Persistent Data Path is Null!");
			return false;
		}

		if (checkInternetNotAvailable) {
			callback (IAPCode.INTERNET_CONNECTION, "No Internet Connection");
			return false;
		} 

		if (m_isInit) {
			callback (IAPCode.INIT_DONE_PREV, "Init Done Before!");
			return false;
		} 

        return true;
	}

    /// <summary>
    /// Unlike the purchase and restore prechecks, this does not check m_isIAPEnabled.
    /// </summary>
    protected bool precheckQuery(Action<IAPCode, string, List<IAPProduct>, List<IAPVerifiedProduct>> callback)
    {
        if (callback == null)
        {
            return false; 
        }

        if (m_dataPathNull) {
            callback(IAPCode.DEVICE_PATH_EMPTY, "Persistent Data Path is Null!", null, null);
            return false;
        }

        if (checkInitNotDone) {
            callback(IAPCode.INITIALIZATION_INCOMPLETE, "Initialization isn't complete. Please retry/wait a while", null, null);
            return false;
        }

        if (checkInternetNotAvailable) {
            callback(IAPCode.INTERNET_CONNECTION, "No Internet Connection", null, null);
            return false;
        }

        if (m_isShopLoaded)
        {
            callback(IAPCode.PRODUCTS_ALREDY_LOADED, "Shop already loaded", null, null);
            return false;
        }
        
        return true;
    }

    protected bool precheckPurchaseItem(Action<IAPCode, string, IAPVerifiedProduct> callback)
	{
		if (callback == null) {
			return false;
		}

		if (m_dataPathNull) {
			callback(IAPCode.DEVICE_PATH_EMPTY, "Persistent Data Path is Null!", IAPVerifiedProduct.EmptyProduct);
			return false;
		}

		if (checkInternetNotAvailable) {
			callback (IAPCode.INTERNET_CONNECTION, "No Internet Connection", IAPVerifiedProduct.EmptyProduct);
			return false;
		} 

		if (checkCannotMakePurchased) {
			callback (IAPCode.IAP_NOT_ENABLE, "You need to enable In App Purchase", IAPVerifiedProduct.EmptyProduct);
			return false;
		} 

		if (checkInitNotDone) {
			callback (IAPCode.INITIALIZATION_INCOMPLETE, "Initialization isn't complete. Please wait a while", IAPVerifiedProduct.EmptyProduct);
			return false;
		} 

		if (!m_isShopLoaded) {
			callback (IAPCode.PRODUCTS_NOTYET_LOADED, "request Inventory isn't called", IAPVerifiedProduct.EmptyProduct);
			return false;
		} 


		// A purchase is already in flight: refused silently, so the caller's callback is never
		// invoked.
		if (m_purchaseCallback != null) {
			return false;
		} 

		return true;
	}

    protected bool precheckRestore(Action<IAPCode, string, List<IAPVerifiedProduct>> callback)
    {
        if (callback == null) {
            return false;
        }

        if (m_dataPathNull) {
            callback(IAPCode.DEVICE_PATH_EMPTY, "Persistent Data Path is Null!", null);
            return false;
        }

        if (checkInternetNotAvailable) {
            callback(IAPCode.INTERNET_CONNECTION, "No Internet Connection", null);
            return false;
        }

        if (checkCannotMakePurchased) {
            callback(IAPCode.IAP_NOT_ENABLE, "You need to enable In App Purchase", null);
            return false;
        }

        if (checkInitNotDone) {
            callback(IAPCode.INITIALIZATION_INCOMPLETE, "Initialization isn't complete. Please wait a while", null);
            return false;
        }

        if (!m_isShopLoaded) {
            callback(IAPCode.PRODUCTS_NOTYET_LOADED, "request Inventory isn't called", null);
            return false;
        }


        // A restore is already in flight: refused without calling the new callback.
        if (m_restoreCallback != null) {
            return false;
        }

        return true;
    }

    protected void handleRestoreServerDown(IAPCode _serverCode)
    {
        if (m_restoreCallback != null) {
            m_restoreCallback(_serverCode, "Transaction Server Down/Outdated", null);
            m_restoreCallback = null;
        }
    }

    /// <summary>
    /// Besides reporting, this clears m_purchasingId and m_purchaseCallback, so the next
    /// purchaseItem passes its precheck.
    /// </summary>
    protected void handlePurchaseServerDown(IAPCode _serverCode)
    {
        if (m_purchaseCallback != null) {
            m_purchaseCallback(_serverCode, "Transaction Server Down/Outdated", IAPVerifiedProduct.EmptyProduct);
            m_purchaseCallback = null;
            m_purchasingId = string.Empty;
        }
    }

    /// <summary>
    /// Returns nothing; the outcome is left in m_verifyIAPCode and m_verifyReturnResult for the
    /// caller to read after yielding. Both are reset at the start, so a stale result from an
    /// earlier run is never read.
    /// </summary>
    protected IEnumerator validateIAP (byte[] _dataIn)
    {
        m_verifyIAPCode = IAPCode.CLIENT_ERROR;
        m_verifyReturnResult = string.Empty;
        string _realServerURL = string.Empty;

        // Null or empty content skips the network entirely and gives SERVER_IN_EMPTY.
        if (_dataIn != null && _dataIn.Length > 0)
        {
            WWW submissionWWW;
            try
            {
                if (m_isec.TryDecryptS(IAPSetting.ServerUrl, out _realServerURL))
                {
                    submissionWWW = new WWW(_realServerURL, _dataIn);
                }
                else
                {
                    throw new Exception("Url is not decrypted!");
                }
            }
            catch (Exception ex)
            {
                m_verifyIAPCode = IAPCode.CLIENT_ERROR;
                m_verifyReturnResult = ex.Message;
                Debug.LogWarningFormat("Validate IAP Client Error: {0}", m_verifyReturnResult);
                yield break;
            }
            // Polling sits outside the try block because C# does not allow yield return inside a
            // try that has a catch clause.
            while (submissionWWW.isDone == false)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(submissionWWW.error) == false)
            {
                int statusCode = 0;
                // The STATUS header carries the HTTP status line, which parseResponseCode reduces
                // to its numeric code.
                if (submissionWWW.responseHeaders.ContainsKey("STATUS"))
                {
                    statusCode = parseResponseCode(submissionWWW.responseHeaders["STATUS"]);
                }

                // Only status 550 carries a structured error body; any other HTTP error becomes
                // CLIENT_ERROR with the WWW error text.
                if (statusCode == 550)
                {
                    try
                    {
                        Dictionary<string, object> _jsonData = JsonConvert.DeserializeObject<Dictionary<string, object>>(submissionWWW.text);
                        // Newtonsoft reads JSON integers into object as long, so the value is
                        // unboxed as long before the enum cast; for example {"status":30,...}
                        // becomes VERIFY_DATABASE_ERROR. A missing key or a non-integer value
                        // throws and falls into the catch below.
                        m_verifyIAPCode = (IAPCode)((long)_jsonData["status"]);
                        m_verifyReturnResult = _jsonData["message"].ToString();
                        Debug.LogWarningFormat("Validate IAP Error: {0} => {1}", m_verifyIAPCode, m_verifyReturnResult);
                    }
                    catch
                    {
                        if (IAPSetting.isLogging)
                        {
                            Debug.Log("Try Parse decode Error Message Fail");
                        }
                        m_verifyIAPCode = IAPCode.CLIENT_ERROR;
                        m_verifyReturnResult = submissionWWW.error;
                        Debug.LogWarningFormat("Validate IAP Error: {0}", "Try Parse decode Error Message Fail");
                    }
                }
                else
                {
                    m_verifyIAPCode = IAPCode.CLIENT_ERROR;
                    m_verifyReturnResult = submissionWWW.error;
                    Debug.LogWarningFormat("Validate IAP Error: {0}", m_verifyReturnResult);
                }
            }
            else
            {
                string _data = string.Empty;

                // An HTTP success with no body is reported as SERVER_OUT_EMPTY, without attempting
                // decryption.
                if (submissionWWW.bytesDownloaded == 0)
                {
                    m_verifyIAPCode = IAPCode.SERVER_OUT_EMPTY;
                    m_verifyReturnResult = "Server Return Empty Result!";
                    Debug.LogWarningFormat("Validate IAP Error: {0}", m_verifyReturnResult);
                }
                else if (m_isec.TryDecrypt(submissionWWW.bytes, out _data))
                {
                    m_verifyIAPCode = IAPCode.SUCCESS;
                    m_verifyReturnResult = _data;
                    if (IAPSetting.isLogging)
                    {
                        Debug.Log("Server Return: " + m_verifyReturnResult);
                    }
                }
                else
                {
                    m_verifyIAPCode = IAPCode.CLIENT_DECRYPT;
                    m_verifyReturnResult = "Decryption Error!";
                    Debug.LogWarningFormat("Validate IAP Error: {0}", m_verifyReturnResult);
                }
            }
        }
        else
        {
            m_verifyIAPCode = IAPCode.SERVER_IN_EMPTY;
            m_verifyReturnResult = "Empty Receipt!";
            Debug.LogWarningFormat("Validate IAP Error: {0}", m_verifyReturnResult);
        }
    }

    /// <summary>
    /// Reads the second space-separated token. For example, "HTTP/1.1 550 Error" gives 550, while
    /// "HTTP/1.1 550" has only two tokens and gives 0, so the 550 branch in validateIAP is skipped.
    /// </summary>
    protected int parseResponseCode(string statusLine)
    {
        int responseCode = 0;
        string[] components = statusLine.Split(' ');
        if (components.Length < 3)
        {
            if(IAPSetting.isLogging)
            {
                Debug.LogError("invalid response status: " + statusLine);
            }
        }
        else if (!int.TryParse(components[1], out responseCode) && IAPSetting.isLogging)
        {
            Debug.LogError("invalid response code: " + components[1]);
        }
        return responseCode;
    }
}	
