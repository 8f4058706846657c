/*
 * Persistent singleton that connects the store agent (IAPAgent) to the game's save layer and shop
 * popups. Awake initializes the agent, OnInit then requests the product list, and
 * OnQueryProductReturned caches products and already-owned items. A store purchase comes back
 * through OnPurchaseIAPReturn, which maps the product id to currency or bundle data and starts a
 * coroutine; gold and guild purchases start those coroutines directly. Each coroutine grants
 * items, locks the screen, waits for ParseManager.SaveUser, then updates the shop popup, shows a
 * reward notice and for some purchases confirms with the agent. m_popupShop is shared state set by
 * every entry point before its coroutine starts.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class IAPManager : MonoBehaviour
{
    /// <summary>
    /// Store product identifiers kept as public constants.
    /// </summary>
    public const string ITEM_GEM_1 = "com.evmevan.alienpath.gempack1";
    public const string ITEM_GEM_2 = "com.evmevan.alienpath.gempack2";
    public const string ITEM_GEM_3 = "com.evmevan.alienpath.gempack3";
    public const string ITEM_GEM_4 = "com.evmevan.alienpath.gempack4";
    public const string ITEM_GEM_5 = "com.evmevan.alienpath.gempack5";
    public const string ITEM_GEM_6 = "com.evmevan.alienpath.gempack6";
    public const string ITEM_BUNDLE_1 = "com.evmevan.alienpath.bundle1";
    public const string ITEM_BUNDLE_2 = "com.evmevan.alienpath.bundle2";
    public const string ITEM_BUNDLE_3 = "com.evmevan.alienpath.bundle3";
    public const string ITEM_BUNDLE_STARTER = "com.evmevan.alienpath.starterpack";
    public const string ITEM_BUNDLE_STARTER_DUMMY = "com.evmevan.alienpath.starterpack.dummy";
    public const string ITEM_POWER_SUIT = "com.evmevan.alienpath.powersuit";
    public const string ITEM_BUNDLE_1_DUMMY = "com.evmevan.alienpath.bundle1.dummy";
    public const string ITEM_BUNDLE_2_DUMMY = "com.evmevan.alienpath.bundle2.dummy";
    public const string ITEM_BUNDLE_3_DUMMY = "com.evmevan.alienpath.bundle3.dummy";
    public const string ITEM_BUNDLE_FESTIVE = "com.evmevan.alienpath.festivebundle";
    public const string ITEM_BUNDLE_FESTIVE_DUMMY = "com.evmevan.alienpath.festivebundle.dummy";

    private static IAPManager m_instance;

    /// <summary>
    /// Cached lazily by GetPopupManager and cleared on every scene load and Reset, so the next
    /// lookup finds the PopupManager of the current scene.
    /// </summary>
    private PopupManager m_popupManager;

    /// <summary>
    /// Stays null until a successful product query; GetPrice and GetIAPProduct fall back to
    /// placeholders while it is null.
    /// </summary>
    private List<IAPProduct> m_productList;

    /// <summary>
    /// Owned items reported by the last successful query, drained one entry per
    /// ProcessOwnedItemList call.
    /// </summary>
    private List<IAPVerifiedProduct> m_ownedList;

    /// <summary>
    /// Shop popup that started the most recent purchase; a later purchase overwrites it, so a
    /// running coroutine notifies whichever popup was set last.
    /// </summary>
    private PopupShopBase m_popupShop;

    public static IAPManager Instance
    {
        get
        {
            // Covers calls made before Awake has assigned the instance.
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<IAPManager>();
                if (m_instance != null)
                {
                    DontDestroyOnLoad(m_instance.gameObject);
                }
            }
            return m_instance;
        }
    }

    private void Awake()
    {
        // Only the first instance initializes the agent and subscribes to scene loads; later
        // copies destroy themselves so callbacks are not registered twice.
        if (m_instance == null)
        {
            m_instance = this;
            m_productList = null;
            m_ownedList = null;
            // OnInit runs when the agent is ready and, on success, triggers the first product
            // query.
            IAPAgent.Instance.init(OnInit);
            LoadingManager.Instance.OnSceneLoadedCallback += OnSceneLoadedCallback;
            DontDestroyOnLoad(this);
            Debug.Log("IAPManager initialized");
        }
        else if (this != m_instance)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Clears the store user id and cached popup manager, then re-queries products so the product
    /// and owned lists are rebuilt for the current user.
    /// </summary>
    public void Reset()
    {
        IAPAgent.Instance.setUserId(string.Empty);
        m_popupManager = null;
        RequestIAPProducts();
    }

    public void SetUserId(string id)
    {
        IAPAgent.Instance.setUserId(id);
    }

    private void OnSceneLoadedCallback(SCENE_TYPE index)
    {
        m_popupManager = null;
    }
    
    /// <summary>
    /// Replays the first owned item as a successful purchase and removes it; only one item is
    /// handled per call, so draining the list needs one call per entry.
    /// </summary>
    public void ProcessOwnedItemList()
    {
        if (m_ownedList != null && m_ownedList.Count > 0)
        {
            // The coroutine started by OnPurchaseIAPReturn hides this progress UI once the save
            // completes; on the not-found path nothing hides it here.
            GetPopupManager().ShowProgressUI();
            OnPurchaseIAPReturn(IAPCode.SUCCESS, null, m_ownedList[0]);
            m_ownedList.RemoveAt(0);
        }
    }

    /// <summary>
    /// The outcome arrives asynchronously in OnPurchaseIAPReturn.
    /// </summary>
    public void PurchaseIAP(string identifier, PopupShopBase popup)
    {
        m_popupShop = popup;
        IAPAgent.Instance.purchaseItem(identifier, OnPurchaseIAPReturn);
    }

    /// <summary>
    /// Gold purchases bypass the store agent and go straight to the grant-and-save coroutine.
    /// </summary>
    public void ProcessGoldPurchase(ShopCurrencyData data, PopupShopBase popup)
    {
        m_popupShop = popup;
        StartCoroutine(ProcessCurrencyItemCoroutine(data));
    }

    public void ProcessGuildPurchase(ShopCurrencyData data, PopupShopBase popup)
    {
        m_popupShop = popup;
        StartCoroutine(ProcessGuildItemCoroutine(data));
    }

    /// <summary>
    /// Linear search by id; returns "..." when the list is not loaded or the id is absent, logging
    /// only in the first case.
    /// </summary>
    public string GetPrice(string id)
    {
        if (m_productList != null)
        {
            for (int i = 0; i < m_productList.Count; ++i)
            {
                if (m_productList[i].m_id == id)
                {
                    return m_productList[i].m_formattedPrice;
                }
            }
        }
        else
        {
            Debug.Log("Item: " + id + " not found!");
        }
        return "...";
    }

    /// <summary>
    /// On a miss product holds a new default IAPProduct, so callers must check the returned bool
    /// before using it.
    /// </summary>
    public bool GetIAPProduct(string id, out IAPProduct product)
    {
        product = new IAPProduct();
        if (m_productList != null)
        {
            for (int i = 0; i < m_productList.Count; ++i)
            {
                if (m_productList[i].m_id == id)
                {
                    product = m_productList[i];
                    return true;
                }
            }
        }
        else
        {
            Debug.Log("Item: " + id + " not found!");
        }
        return false;
    }

    private PopupManager GetPopupManager()
    {
        if (m_popupManager == null)
        {
            m_popupManager = FindObjectOfType<PopupManager>();
            Debug.Log("Found PopupManager: " + m_popupManager);
        }
        return m_popupManager;
    }

    private void RequestIAPProducts()
    {
        IAPAgent.Instance.requestIAPProduct(OnQueryProductReturned);
    }

    /// <summary>
    /// Subscribes PopupButtonCallback before showing the popup so the button press can open the
    /// card menu; that callback removes itself again.
    /// </summary>
    private void ShowReceivedItem(ShopNoticeData data, bool isVip)
    {
        var popup = (PopupShopNoticeUI)GetPopupManager().GetPopup(POPUP_TYPE.SHOP_NOTICE);
        popup.PopupUIButtonCallback += PopupButtonCallback;
        popup.SetShopNoticeUI(data , isVip);
        GetPopupManager().ShowPopup(popup, true, true);

        AudioManager.Instance.PlaySoundEffect(Audio.PURCHASE_SUCCESS);
    }

    #region Listeners
    /// <summary>
    /// A non-empty message, including a null one since null differs from string.Empty, is logged as
    /// a warning and no product query follows.
    /// </summary>
    private void OnInit(IAPCode _result, string _error)
    {
        var info = "IAP Status: " + _result.ToString();
        if (_error != string.Empty)
        {
            info += " , Message: " + _error;
            Debug.LogWarning(info);
        }
        else
        {
            RequestIAPProducts();
        }
    }

    /// <summary>
    /// Caches are replaced only on SUCCESS with a non-null product list; any other result keeps the
    /// previous lists and only logs.
    /// </summary>
    private void OnQueryProductReturned(IAPCode result, string _error, List<IAPProduct> _listOfProduct, List<IAPVerifiedProduct> _listOfOwnItems)
    {
        var info = "Query Result: " + result.ToString();
        if (_error != string.Empty)
        {
            info += " , Message: " + _error;
        }
        
        if (result == IAPCode.SUCCESS && _listOfProduct != null)
        {
            if (_listOfProduct != null)
            {
                m_productList = _listOfProduct;
                info += ", total Product: " + _listOfProduct.Count;
            }

            // Set even when null, which leaves ProcessOwnedItemList with nothing to replay.
            m_ownedList = _listOfOwnItems;
            if (_listOfOwnItems != null)
            {
                info += ", total Own Products: " + _listOfOwnItems.Count;
            }
        }

        Debug.Log(info);
    }

    private void OnPurchaseIAPReturn(IAPCode result, string _error, IAPVerifiedProduct product)
    {
        // An already-purchased result is granted like a fresh purchase, and any successful store
        // purchase also marks ads as removed.
        if (result == IAPCode.SUCCESS || result == IAPCode.ITEM_ALREADY_PURCHASED)
        {
            ParseManager.Instance.SetIsAdsRemoved(true);

            // Currency data is tried first; the bundle lookup only runs when no currency matches
            // the product id.
            ShopCurrencyData gemData = Global.ShopCollectionData.GetCurrencyData(product.productId);
            if (gemData != null)
            {
                if (product.validationData != null && m_popupShop != null)
                {
                    AnalyticManager.Instance.SendPurchaseGem(gemData, m_popupShop.PopupUIType, product.validationData);
                }
                StartCoroutine(ProcessCurrencyItemCoroutine(gemData));
            }
            else
            {
                ShopBundleData bundleData = Global.ShopCollectionData.GetBundleDataByIdentifier(product.productId);
                // For an event bundle the matched record is swapped for the entry in
                // m_eventBundleList whose m_bundleId equals today's event bundle id; with no match
                // the original record is kept.
                if (bundleData != null && bundleData.IsEventBundle())
                {
                    for (int i = 0; i < Global.ShopCollectionData.m_eventBundleList.Count; ++i)
                    {
                        if (EventLevelManager.Instance.GetEventDayBundleId() == Global.ShopCollectionData.m_eventBundleList[i].m_bundleId)
                        {
                            bundleData = Global.ShopCollectionData.m_eventBundleList[i];
                            break;
                        }
                    }
                }

                if (bundleData != null)
                {
                    // Analytics are sent only when the store supplied validation data and a shop
                    // popup started the purchase, but items are granted either way.
                    if (product.validationData != null && m_popupShop != null)
                    {
                        AnalyticManager.Instance.SendPurchaseBundle(bundleData, m_popupShop.PopupUIType, product.validationData);
                    }
                    StartCoroutine(ProcessBundleItemCoroutine(bundleData));
                }
                else
                {
                    Debug.Log("Product: " + product.productId + " not found!");
                }
            }
            Debug.Log("Successsfully bought IAP: " + product.productId);
        }
        else if (result == IAPCode.VERIFY_FAIL || result == IAPCode.VERIFY_APPID_NOT_MATCH || result == IAPCode.VERIFY_DATABASE_ERROR)
        {
            GetPopupManager().HideProgressUI();
            var errorMessage = "Error " + (int)result + ": " + Language.Get("msg_iap_verify_error","Message");
            GetPopupManager().ShowBasicMessagePopup(errorMessage);
            Debug.LogError(errorMessage);
        }
        else
        {
            GetPopupManager().HideProgressUI();
            var errorMessage = "Error " + (int)result + ": " + Language.Get("msg_iap_error", "Message");
            GetPopupManager().ShowBasicMessagePopup(errorMessage);
            Debug.LogError(errorMessage);
        }
    }

    /// <summary>
    /// Reacts only to the shop notice popup; when the notice holds power cards it stores them in
    /// GameSession and loads the card menu scene additively.
    /// </summary>
    private void PopupButtonCallback(PopupUIBase popup, bool yes)
    {
        if (popup.PopupUIType == POPUP_TYPE.SHOP_NOTICE)
        {
            popup.PopupUIButtonCallback -= PopupButtonCallback;
            var shopPopup = (PopupShopNoticeUI )popup;
            if (shopPopup.ShopNoticeData.m_powerCardList.Count > 0)
            {
                // Marks a gold pack only when every card is LEGENDARY; for example [LEGENDARY,
                // EPIC] stops at the second card and sets false.
                bool isGoldPack = true;
                for (int i = 0; i < shopPopup.ShopNoticeData.m_powerCardList.Count; ++i)
                {
                    if (shopPopup.ShopNoticeData.m_powerCardList[i].m_rarity != POWER_CARD_RARITY.LEGENDARY)
                    {
                        isGoldPack = false;
                        break;
                    }
                }
                GameSession.Instance.CollectPowerCards(shopPopup.ShopNoticeData.m_powerCardList);
                GameSession.Instance.SetIsSelfUnload(true);
                GameSession.Instance.SetIsGoldPack(isGoldPack);
                LoadingManager.Instance.LoadCardMenuSceneAdditive();
            }
        }
    }
    #endregion

    #region Coroutine
    /// <summary>
    /// Mysterious pouches and event boxes are replaced by one random reward before granting; any
    /// other item is granted as listed.
    /// </summary>
    private System.Collections.IEnumerator ProcessGuildItemCoroutine(ShopCurrencyData data)
    {
        //Lock the screen
        GetPopupManager().ShowProgressUI();

        ShopNoticeData notice = null;
        if (data.m_item.ItemType == SHOP_ITEM_TYPE.MYSTERIOUS_POUCH)
        {
            ShopItem randomReward = Global.GameData.GetRandomPouchReward();
            Debug.Log(randomReward.ToString());
            notice = ParseManager.Instance.ReceiveItem(randomReward);
        }
        else if (data.m_item.ItemType == SHOP_ITEM_TYPE.EVENT_BOX)
        {
            ShopItem randomReward = EventLevelManager.Instance.GetRandomEventShopItem();
            Debug.Log(randomReward.ToString());
            notice = ParseManager.Instance.ReceiveItem(randomReward);
        }
        else
        {
            notice = ParseManager.Instance.ReceiveItem(data.m_item);
        }
        notice.m_title = Language.Get("ui_rewards", "Common");

        ParseResult result = new ParseResult();

        // Items are already granted locally; SaveUser runs as its own coroutine and reports
        // through the shared ParseResult.
        StartCoroutine(ParseManager.Instance.SaveUser(result));

        // Polls once per frame until SaveUser marks the result completed.
        while (!result.IsCompleted)
        {
            yield return null;
        }

        //Unlock the screen
        GetPopupManager().HideProgressUI();

        // On a failed save the screen is unlocked but no popup update or notice is shown.
        if (result.Success)
        {
            if (m_popupShop != null)
            {
                GetPopupManager().NotifyPopupUIUpdate(m_popupShop);
                m_popupShop.PurchaseSuccess();
            }
            ShowReceivedItem(notice, false);
        }
    }

    /// <summary>
    /// Grants the currency item, waits for the save, then on success records gem analytics, starts
    /// the guild gem purchase for diamonds, refreshes the popup, shows the notice and confirms
    /// diamond purchases with the agent.
    /// </summary>
    private System.Collections.IEnumerator ProcessCurrencyItemCoroutine(ShopCurrencyData data)
    {
        Debug.Log("Purchasing currency " + data.m_identifier);

        //Lock the screen
        GetPopupManager().ShowProgressUI();

        ShopNoticeData notice = ParseManager.Instance.ReceiveItem(data.m_item);
        notice.m_title = Language.Get("ui_currency", "Common");

        ParseResult result = new ParseResult();

        StartCoroutine(ParseManager.Instance.SaveUser(result));

        while (!result.IsCompleted)
        {
            yield return null;
        }

        //Unlock the screen
        GetPopupManager().HideProgressUI();

        if (result.Success)
        {
            if (data.m_currencyType == SHOP_CURRENCY_TYPE.GEM && m_popupShop != null)
            {
                AnalyticManager.Instance.SendPurchaseGold((int)data.m_item.Value, m_popupShop.PopupUIType, data.m_identifier);
            }

            if (data.m_currencyType == SHOP_CURRENCY_TYPE.DIAMOND)
            {
                ParseGuildResult guildResult = new ParseGuildResult();
                // Started without waiting; guildResult is not read again in this coroutine.
                StartCoroutine(GuildManager.Instance.PurchaseGems(guildResult, data.m_identifier));
            }

            if (m_popupShop != null)
            {
                GetPopupManager().NotifyPopupUIUpdate(m_popupShop);
                m_popupShop.PurchaseSuccess();
            }
            ShowReceivedItem(notice, false);
            
            if (data.m_currencyType == SHOP_CURRENCY_TYPE.DIAMOND)
            {
                // Confirmation runs only for diamonds, after the notice is shown.
                IAPAgent.Instance.confirmPurchase(data.m_identifier);
            }
        }
    }

    /// <summary>
    /// Builds the full item list for a bundle, applies subscription or purchase-count bookkeeping,
    /// grants everything in one call, waits for the save and then confirms the purchase with the
    /// agent.
    /// </summary>
    private System.Collections.IEnumerator ProcessBundleItemCoroutine(ShopBundleData data)
    {
        Debug.Log("Purchasing bundle " + data.m_identifier);
        //Lock the screen
        GetPopupManager().ShowProgressUI();

        // Copying keeps the bonus additions below out of the bundle's own m_itemList.
        List<ShopItem> itemList = new List<ShopItem>(data.m_itemList);
        if (data.m_purchaseBonusItem != null)
        {
            itemList.Add(data.m_purchaseBonusItem);
        }
        bool hasAlienSuit = false;

        if (data.m_iapType == IAP_ITEM_TYPE.REGULAR)
        {
            if (data.IsSubscription())
            {
                // A subscription adds only the first special bonus item, and only when the VIP
                // level is above zero and that list is non-empty.
                if (ParseManager.Instance.GetVIPLevel() > 0 && data.m_specialBonusItemList.Count > 0)
                {
                    itemList.Add(data.m_specialBonusItemList[0]);
                    Debug.Log("Is VIP+ Lv. " + ParseManager.Instance.GetVIPLevel());
                }
                ParseManager.Instance.SetIsVIP(true, data.m_subscriptionDays);
                ParseManager.Instance.SetIsVIPRewarded(true);
            }
            else
            {
                ParseManager.Instance.AddIAPPurchaseCount(data.m_bundleId);

                // Event bundles also record today's UTC date against their bundle id.
                if (data.IsEventBundle())
                {
                    ParseManager.Instance.SetEventBundlePurchaseDate(data.m_bundleId, TimeManager.Instance.GetTodayUTC());
                }
            }
        }
        else
        {
            // Non-regular bundles flag the alien suit on the notice when their unique item is one,
            // and count as a purchase either way.
            if (data.m_uniqueItemType == UNIQUE_ITEM_TYPE.ALIEN_SUIT)
            {
                hasAlienSuit = true;
            }
            ParseManager.Instance.AddIAPPurchaseCount(data.m_bundleId);
        }

        ShopNoticeData notice = ParseManager.Instance.ReceiveItems(itemList);
        notice.m_title = data.GetBundleTitle();
        notice.m_hasAlienSuit = hasAlienSuit;

        ParseResult result = new ParseResult();

        StartCoroutine(ParseManager.Instance.SaveUser(result));

        while (!result.IsCompleted)
        {
            yield return null;
        }

        //Unlock the screen
        GetPopupManager().HideProgressUI();

        if (result.Success)
        {
            if (m_popupShop != null)
            {
                GetPopupManager().NotifyPopupUIUpdate(m_popupShop);
                m_popupShop.PurchaseSuccess();
            }
            ShowReceivedItem(notice, data.IsSubscription());
            // Confirmation is skipped when the bundle has no identifier.
            if (data.m_identifier != null)
            {
                IAPAgent.Instance.confirmPurchase(data.m_identifier);
            }
        }
    }
    #endregion

    /// <summary>
    /// Same flow as ProcessGoldPurchase, exposed for callers that already hold currency data.
    /// </summary>
    public void _ProcessCurrencyItem(ShopCurrencyData data, PopupShopBase popup)
    {
        m_popupShop = popup;
        StartCoroutine(ProcessCurrencyItemCoroutine(data));
    }

    /// <summary>
    /// Runs the bundle grant flow directly, without a store purchase or analytics.
    /// </summary>
    public void _ProcessBundleItem(ShopBundleData data, PopupShopBase popup)
    {
        m_popupShop = popup;
        StartCoroutine(ProcessBundleItemCoroutine(data));
    }
}
