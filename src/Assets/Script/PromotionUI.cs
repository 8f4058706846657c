/*
 * Builds a vertical column of promotion buttons from the global promotion list, keeping only those
 * that are unexpired and meet their type's conditions. Clicks go to the shop promotion popup or to
 * the follow-us action. InitPromotionUI must run before InitPromotionUIItems, since it creates the
 * active list. Timed promotions get an expiry time written to PlayerPrefs the first time they are
 * shown, and later builds filter them out once it has passed. UpdatePromotionUI drops buttons
 * whose conditions no longer hold and restacks the rest.
 */
using UnityEngine;
using System.Collections.Generic;

public class PromotionUI : UIBase
{
    public GameObject m_promoPrefab;
    /// <summary>
    /// Vertical spacing between buttons; item n sits at n times this, so the default stacks them
    /// 100 units apart going down.
    /// </summary>
    public float m_offsetY = -100f;

    /// <summary>
    /// Buttons currently shown, in stacking order; removed entries are deactivated, not destroyed.
    /// </summary>
    private List<PromotionItem> m_activePromoList;

    private MainMenuController m_mainMenuController;

    private void Awake()
    {
    }

    public void InitPromotionUI(MainMenuController controller)
    {
        m_mainMenuController = controller;
        m_activePromoList = new List<PromotionItem>();
    }

    /// <summary>
    /// Each call adds a new button for every qualifying promotion without checking what is already
    /// in the active list.
    /// </summary>
    public void InitPromotionUIItems()
    {
        List<PromotionData> promoList = Global.PromotionCollectionData.m_promotionDataList;
        for (int i = 0; i < promoList.Count; ++i)
        {
            bool isExpired = false;
            if (promoList[i].m_promotionType == PROMOTION_TYPE.EVENT_IAP)
            {
                //Event IAP packages expirty performed on seperate function
                //no need to check promotion expiry
            }
            else if (promoList[i].m_promotionType != PROMOTION_TYPE.DEFAULT_IAP && !IsPromoDataFirstTimeShown(promoList[i]))
            {
                // Only timed types that already have a stored expiry are checked; a first showing
                // is never expired here and gets its expiry set below.
                isExpired = IsPromoDataExpired(promoList[i]);
            }

            if (!isExpired)
            {
                bool shouldShow = IsPromotionShouldShow(promoList[i]);
                if (shouldShow)
                {
                    if (promoList[i].m_promotionType == PROMOTION_TYPE.EVENT_IAP)
                    {
                        //Leave expirty to Event IAP calculation function
                    }
                    else if (promoList[i].m_promotionType != PROMOTION_TYPE.DEFAULT_IAP && IsPromoDataFirstTimeShown(promoList[i]))
                    {
                        // The expiry clock starts at the first showing, not when the promotion was
                        // configured.
                        SetPromoDataExpiryDate(promoList[i]);
                    }
                       
                    AddPromotionItem(promoList[i]);
                }
            }
            else
            {
                Debug.Log("Promo Data " + promoList[i].m_promoId + " is expired");
            }
        }
    }

    /// <summary>
    /// Picks the unshown auto-popup promotion with the smallest m_priority value. The strict
    /// comparison keeps the earlier item on ties, so priorities 3, 1, 1 give the second item; null
    /// means none qualifies.
    /// </summary>
    public PromotionData GetPopupPromotionData()
    {
        //Check to see if there's any promo that needs to be auto shown at the main menu
        int promoIndex = -1;
        int highestPriority = int.MaxValue;
        for (int i = 0; i < m_activePromoList.Count; ++i)
        {
            if (m_activePromoList[i].PromotionData.m_autoPopup
                && !ParseManager.Instance.IsBundlePromotionShown(m_activePromoList[i].PromotionData.m_promoId)
                && m_activePromoList[i].PromotionData.m_priority < highestPriority)
            {
                promoIndex = i;
                highestPriority = m_activePromoList[i].PromotionData.m_priority;
            }
        }

        if (promoIndex >= 0)
        {
            return m_activePromoList[promoIndex].PromotionData;
        }

        return null;
    }

    public void UpdatePromotionUI()
    {
        bool anyChanged = false;

        for(int i = 0; i < m_activePromoList.Count; ++i)
        {
            if(!IsPromotionShouldShow(m_activePromoList[i].PromotionData))
            {
                anyChanged = true;

                m_activePromoList[i].SetPromoData(null);
                m_activePromoList[i].gameObject.SetActive(false);

                m_activePromoList.RemoveAt(i);
                // Stepping back keeps the element that slid into this index from being skipped.
                --i;
            }
        }

        if(anyChanged)
        {
            UpdatePromotionItemPositions();
        }
    }

    /// <summary>
    /// With the VIP keys gone, those promotions count as first-time again, so the next
    /// InitPromotionUIItems gives them a fresh expiry.
    /// </summary>
    public void RemoveAllVIPPromoDataExpiryDate()
    {
        List<PromotionData> promoList = Global.PromotionCollectionData.m_promotionDataList;
        for (int i = 0; i < promoList.Count; ++i)
        {
            if (promoList[i].m_promotionType == PROMOTION_TYPE.VIP)
            {
                string key = GetPromoDataKey(promoList[i]);
                PlayerPrefs.DeleteKey(key);
            }
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Default bundles need an existing bundle under its purchase limit and inside its time window.
    /// VIP shows while the player has no VIP level or it has expired. Free gems show until the
    /// player has followed all. Event bundles must also be the current event day's promotion. Any
    /// other type stays hidden.
    /// </summary>
    private bool IsPromotionShouldShow(PromotionData data)
    {
        bool shouldShow = false;
        bool visibilityConditionFulfilled = IsAppearConditionFulfilled(data);
        if (visibilityConditionFulfilled)
        {
            if (data.m_promotionType == PROMOTION_TYPE.DEFAULT_IAP)
            {
                ShopBundleData iapData = Global.ShopCollectionData.GetBundleDataByBundleId(data.m_stringData);
                if (iapData != null)
                {
                    System.DateTime currDate = TimeManager.Instance.GetCurrentDate();

                    if (ParseManager.Instance.GetIAPPurchaseCount(iapData.m_bundleId) < iapData.m_maxPurchaseCount
                        && iapData.IsBundleWithinTime(currDate))
                    {
                        shouldShow = true;
                    }
                }
            }
            else if (data.m_promotionType == PROMOTION_TYPE.VIP)
            {
                if (ParseManager.Instance.GetVIPLevel() == 0)
                {
                    shouldShow = true;
                }
                else if (ParseManager.Instance.IsVIPExpired())
                {
                    shouldShow = true;
                }
            }
            else if (data.m_promotionType == PROMOTION_TYPE.FREE_GEM)
            {
                if (!ParseManager.Instance.GetIsUserFollowedAll())
                {
                    shouldShow = true;
                }
            }
            else if (data.m_promotionType == PROMOTION_TYPE.EVENT_IAP)
            {
                if (data.m_promoId == EventLevelManager.Instance.GetEventDayPromoId())
                {
                    ShopBundleData iapData = Global.ShopCollectionData.GetBundleDataByBundleId(data.m_stringData);

                    if (ParseManager.Instance.GetIAPPurchaseCount(iapData.m_bundleId) < iapData.m_maxPurchaseCount)
                    {
                        System.DateTime currDate = TimeManager.Instance.GetCurrentDate();
                        if(iapData.IsBundleWithinTime(currDate))
                        {
                            shouldShow = true;
                        }
                    }
                }
            }
        }

        return shouldShow;
    }

    private bool IsAppearConditionFulfilled(PromotionData data)
    {
        // Types other than the two IAP kinds appear only after the level before m_level is
        // completed; for example m_level 5 needs level 4 of the given zone and difficulty.
        if(data.m_promotionType != PROMOTION_TYPE.DEFAULT_IAP && data.m_promotionType != PROMOTION_TYPE.EVENT_IAP)
            return ParseManager.Instance.IsLevelCompleted(data.m_zoneType, data.m_difficultyType, data.m_level - 1);
        return true;
    }

    private void AddPromotionItem(PromotionData data)
    {
        GameObject promoButton = (GameObject)Instantiate(m_promoPrefab, Vector3.zero, Quaternion.identity);
        promoButton.transform.parent = transform;
        // Uses the count before adding, so the first button sits at y 0, the second at m_offsetY
        // and the third at twice it.
        promoButton.transform.localPosition = new Vector3(0f, m_activePromoList.Count * m_offsetY, 0f);

        tk2dUIItem uiItem = promoButton.GetComponent<tk2dUIItem>();

        // Down and up reuse UIBase's handlers; only the click is promotion specific.
        uiItem.OnDownUIItem += ButtonDown;
        uiItem.OnUpUIItem += ButtonUp;
        uiItem.OnClickUIItem += PromoButtonClicked;

        PromotionItem promoItem = promoButton.GetComponent<PromotionItem>();
        promoItem.SetPromoData(data);

        m_activePromoList.Add(promoItem);
    }

    private void UpdatePromotionItemPositions()
    {
        Vector3 localPos = Vector3.zero;
        for(int i = 0; i < m_activePromoList.Count; ++i)
        {
            localPos.y = i * m_offsetY;
            m_activePromoList[i].transform.localPosition = localPos;
        }
    }

    private void PromoButtonClicked(tk2dUIItem item)
    {
        PromotionItem promoItem = item.GetComponent<PromotionItem>();
        if (promoItem.PromotionData.m_promotionType == PROMOTION_TYPE.DEFAULT_IAP 
            || promoItem.PromotionData.m_promotionType == PROMOTION_TYPE.VIP
            || promoItem.PromotionData.m_promotionType == PROMOTION_TYPE.EVENT_IAP)
        {
            // Marking it shown keeps GetPopupPromotionData from auto-opening it later.
            if (promoItem.PromotionData.m_autoPopup)
            {
                //Make sure whenever the promo is shown manually, it won't show again.
                ParseManager.Instance.AddShownPromotionBundle(promoItem.PromotionData.m_promoId);
            }

            if (promoItem.PromotionData.m_promotionType == PROMOTION_TYPE.DEFAULT_IAP
                || promoItem.PromotionData.m_promotionType == PROMOTION_TYPE.VIP
                || promoItem.PromotionData.m_promotionType == PROMOTION_TYPE.EVENT_IAP)
            {
                // The bundle id comes from m_stringData, for VIP promotions as well.
                ShopBundleData iapData = Global.ShopCollectionData.GetBundleDataByBundleId(promoItem.PromotionData.m_stringData);
                ShowPromoBundlePopup(iapData);
            }
        }
        else if (promoItem.PromotionData.m_promotionType == PROMOTION_TYPE.FREE_GEM)
        {
            m_mainMenuController.FollowUsButtonClicked(item);
        }
    }

    /// <summary>
    /// Suppressed for a non-subscription power-card bundle already bought m_maxPurchaseCount times,
    /// or for an alien power suit the player already owns; other bundle types always open.
    /// </summary>
    public void ShowPromoBundlePopup(ShopBundleData bundle, bool animated = true)
    {
        bool showPopup = true;

        if (bundle.m_iapType == IAP_ITEM_TYPE.POWER_CARD)
        {
            //Check Max Purchase Count
            if(!bundle.IsSubscription() && ParseManager.Instance.GetIAPPurchaseCount(bundle.m_bundleId) >= bundle.m_maxPurchaseCount)
            {
                showPopup = false;
            }
        }
        else if (bundle.m_iapType == IAP_ITEM_TYPE.UNIQUE_ITEM)
        {
            if (bundle.m_uniqueItemType == UNIQUE_ITEM_TYPE.ALIEN_POWER_SUIT)
            {
                if (ParseManager.Instance.GetHasAlienPowerSuit())
                {
                    showPopup = false;
                }
            }
        }

        if (showPopup)
        {
            PopupShopPromotion popup = (PopupShopPromotion)m_mainMenuController.m_popupManager.GetPopup(POPUP_TYPE.SHOP_PROMOTION);
            popup.SetShopBundleData(bundle);
            m_mainMenuController.m_popupManager.ShowPopup(popup, true, animated);
        }
    }

    private bool IsPromoDataFirstTimeShown(PromotionData data)
    {
        string key = GetPromoDataKey(data);
        return !PlayerPrefs.HasKey(key);
    }

    private bool IsPromoDataExpired(PromotionData data)
    {
        string key = GetPromoDataKey(data);
        if (PlayerPrefs.HasKey(key))
        {
            // Stored with DateTime.ToString and read back with Convert.ToDateTime, both in the
            // current culture; the promotion counts as expired from the stored moment onward.
            System.DateTime expiryDate = System.Convert.ToDateTime(PlayerPrefs.GetString(key));
            System.DateTime currDate = TimeManager.Instance.GetLocalDate();
            return currDate >= expiryDate;
        }

        return false;
    }

    /// <summary>
    /// Expiry is local now plus m_hours and m_mins, each added only when positive. For example, 2
    /// hours and 30 minutes from 10:00 gives 12:30; with both zero it stores now, so the promotion
    /// is gone on the next build.
    /// </summary>
    private void SetPromoDataExpiryDate(PromotionData data)
    {
        string key = GetPromoDataKey(data);
        System.DateTime currDate = TimeManager.Instance.GetLocalDate();
        if (data.m_hours > 0)
        {
            currDate = currDate.AddHours(data.m_hours);
        }

        if (data.m_mins > 0)
        {
            currDate = currDate.AddMinutes(data.m_mins);
        }

        PlayerPrefs.SetString(key, currDate.ToString());
        PlayerPrefs.Save();
        Debug.Log("Setting Promo Data " + data.m_promoId + " expiry date: " + currDate.ToString());
    }

    private string GetPromoDataKey(PromotionData data)
    {
        return "promo_expiry_" + data.m_promoId;
    }
}
