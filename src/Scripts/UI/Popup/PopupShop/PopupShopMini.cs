using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Small shop with three fixed slots: recommended, popular and best deal.
/// </summary>
public class PopupShopMini : PopupShopBase
{
    public GameObject m_currencyContentPrefab = null;
    public Transform m_contentRoot = null;

    public float m_contentOffsetY = -130f;

    public bool m_isGemShop = false; // control what to show

    private List<ShopCurrencyContentUI> m_contentUIs = null;

    protected override void Awake()
    {
        base.Awake();

        // HACK: Maximum is 3 [RECOMMENDED, BEST DEAL, POPULAR]
        m_contentUIs = new List<ShopCurrencyContentUI>(3);

        // The three slots are created once and stacked by m_contentOffsetY; at -130 they sit at y
        // = 0, -130 and -260. SetValueNeeded writes slots 0 to 2, so the count must stay at least
        // 3.
        for (int i = 0; i < 3; ++i)
        {
            GameObject g = Instantiate(m_currencyContentPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            g.transform.parent = m_contentRoot;
            Vector3 vec = Vector3.zero;
                vec.y = i * m_contentOffsetY;
            g.transform.localPosition = vec;
            g.transform.localScale = Vector3.one;

            ShopCurrencyContentUI content = g.GetComponent<ShopCurrencyContentUI>();
            content.ShopCurrencyContentCallback += ShopCurrencyContentCallback;

            m_contentUIs.Add(content);
        }
    }

    protected override void UpdatePriceLabels()
    {
        for (int i = 0; i < m_contentUIs.Count; ++i)
        {
            m_contentUIs[i].UpdatePriceLabel();
        }
    }

    public override void PurchaseSuccess()
    {
        m_manager.HidePopup();
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();

        for (int i = 0; i < m_contentUIs.Count; ++i)
        {
            // The guild's last rank is pushed to every slot on each show.
            m_contentUIs[i].SetLastGuildRank(GuildManager.Instance.GetGuildLastRankForShop());
        }
    }

    /// <summary>
    /// Sets the value needed.
    /// Note: Only process for gem item so it DOESN'T need to know current GEM belonging is Currency or Bundle.
    /// </summary>
    public void SetValueNeeded(int value)
    {
        List<ShopCurrencyData> dataList = Global.ShopCollectionData.GetCurrencyDataList(m_isGemShop);
        ShopCurrencyData recommend = null;
        // try to look for the first item larger than the value needed.
        for (int i = 0; i < dataList.Count; ++i)
        {
            // Strictly greater, in list order: for a value of 100 with items of 100 and 200, the
            // 200 item is picked.
            if (value < (int)dataList[i].m_item.Value)
            {
                recommend = dataList[i];
                break;
            }
        }
        
        ShopCurrencyData popular = Global.ShopCollectionData.GetCurrencyData(SHOP_ITEM_STATUS.POPULAR, m_isGemShop);
        ShopCurrencyData bestDeal = Global.ShopCollectionData.GetCurrencyData(SHOP_ITEM_STATUS.BEST_DEAL, m_isGemShop);

        if (recommend == null)
        {
            // always different because this is always the last item in the list. if not null, then it means there is an item with larger Value that this one.
            recommend = bestDeal;
        }

        bool checkRepeatPopular = false; // if recommended item is popular, then it is repeated.
        // Set recommended item first
        if (recommend != popular && recommend != bestDeal)
        {
            // A recommendation equal to popular or best deal would repeat a slot. Slot 0 then
            // shows popular, and slot 1 switches to POPULAR_2.
            m_contentUIs[0].SetCurrencyContent(recommend, this);
        }
        else // else use popular 2 an POPULAR data
        {
            checkRepeatPopular = true;
            m_contentUIs[0].SetCurrencyContent(popular, this);
        }
        m_contentUIs[0].SetShopItemStatus(SHOP_ITEM_STATUS.RECOMMENDED);

        if (checkRepeatPopular)
        {
            ShopCurrencyData popular2 = Global.ShopCollectionData.GetCurrencyData(SHOP_ITEM_STATUS.POPULAR_2, m_isGemShop);
            m_contentUIs[1].SetCurrencyContent(popular2, this);
        }
        else
        {
            m_contentUIs[1].SetCurrencyContent(popular, this);
        }
        m_contentUIs[1].SetShopItemStatus(SHOP_ITEM_STATUS.POPULAR);


        m_contentUIs[2].SetCurrencyContent(bestDeal, this);
        m_contentUIs[2].SetShopItemStatus(SHOP_ITEM_STATUS.BEST_DEAL);
    }

    private void ShopCurrencyContentCallback(ShopCurrencyContentUI content)
    {
        PurchaseIAP(content.Data);
    }
}
