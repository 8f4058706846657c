/*
 * Gem purchase popup for expanding either the inventory cap or the number of power pages.
 * SetExpandType picks the mode and fills the title, description and price. Confirming starts
 * ExpandInventory, which charges gems, applies the upgrade locally, saves the user, and closes the
 * popup only if the save succeeds. Without enough gems, it opens the gem shop and passes the price
 * needed.
 */
using UnityEngine;
using System.Collections;
using System.Security;

public class PopupExpandUI : PopupUIBase 
{
    public tk2dTextMesh m_priceLabel;
    public tk2dTextMesh m_titleLabel;
    public tk2dTextMesh m_descLabel;

    private EXPAND_BOX_TYPE m_expandType;

	protected override void Awake() 
    {
        base.Awake();
	}

    public EXPAND_BOX_TYPE ExpandType
    {
        get 
        {
            return m_expandType;
        }
    }

    /// <summary>
    /// The inventory description shows the configured cap increase, while the power page
    /// description always shows 1. Other types leave the labels as they were but still refresh the
    /// price.
    /// </summary>
    public void SetExpandType(EXPAND_BOX_TYPE type)
    {
        m_expandType = type;

        switch(type)
        {
            case EXPAND_BOX_TYPE.INVENTORY:
                m_titleLabel.text = Language.Get("ui_expand_inventory", "Common");
                m_descLabel.text = string.Format("{0} {1}", Language.Get("ui_expand_inventory_desc", "Common"), Global.GameData.INVENTORY_CAP_UPGRADE);
                break;
            case EXPAND_BOX_TYPE.POWER_PAGE:
                m_titleLabel.text = Language.Get("ui_expand_power_page", "Common");
                m_descLabel.text = string.Format("{0} {1}", Language.Get("ui_expand_power_page_desc", "Common"), 1);
                break;
        }

        UpdateGemPriceLabel();
    }

    /// <summary>
    /// Any type other than INVENTORY is priced as a power page.
    /// </summary>
    private void UpdateGemPriceLabel()
    {
        int gemPrice = 0;

        if(m_expandType == EXPAND_BOX_TYPE.INVENTORY)
        {
            gemPrice = (int)Global.GameData.INVENTORY_CAP_PRICE;
        }
        else
        {
            gemPrice = (int)Global.GameData.POWER_PAGE_PRICE;
        }

        m_priceLabel.text = gemPrice.ToString();
    }

    /// <summary>
    /// Re-applies the numeric price whenever the base class refreshes its labels.
    /// </summary>
    protected override void UpdateUILabelsCallback()
    {
        base.UpdateUILabelsCallback();

        UpdateGemPriceLabel();
    }

    /// <summary>
    /// Runs as a coroutine so it can wait on the user save. The price uses the same rule as
    /// UpdateGemPriceLabel.
    /// </summary>
    public IEnumerator ExpandInventory()
    {
        int price = 0;

        if(m_expandType == EXPAND_BOX_TYPE.INVENTORY)
            price = (int)Global.GameData.INVENTORY_CAP_PRICE;
        else
            price = (int)Global.GameData.POWER_PAGE_PRICE;

        if(ParseManager.Instance.GetGem() >= price)
        {
            m_manager.ShowProgressUI();

            ParseResult result = new ParseResult();

            // Gems are deducted with a negative delta before saving, and the upgrade is then
            // applied to local data.
            ParseManager.Instance.SetGem(-price, true);

            if(m_expandType == EXPAND_BOX_TYPE.INVENTORY)
            {
                ParseManager.Instance.SetInventoryCap((int)Global.GameData.INVENTORY_CAP_UPGRADE, true);
                Singleton<SessionManager>.Instance.AddTotalInventorySlotUpgrade();
            }
            else
            {
                ParseManager.Instance.IncreasePowerPageCount();
            }

            StartCoroutine(ParseManager.Instance.SaveUser(result));

            // Polls once per frame until the save finishes. The progress UI stays up until then.
            while(!result.IsCompleted)
                yield return null;

            m_manager.HideProgressUI();

            // Only a successful save notifies the other popups, closes this one and sends the
            // matching analytics event.
            if(result.Success)
            {
                m_manager.NotifyPopupUIUpdate(this);

                m_manager.HidePopup(true, true);

                if(m_expandType == EXPAND_BOX_TYPE.INVENTORY)
                    AnalyticManager.Instance.SendInventoryExpand();
                else if(m_expandType == EXPAND_BOX_TYPE.POWER_PAGE)
                    AnalyticManager.Instance.SendPowerPageUnlocked(ParseManager.Instance.GetPowerPageCount());
            }
        }
        else
        {
            // Opens the gem shop with the price of the expansion that couldn't be afforded.
            m_manager.ShowGemShop(price);
        }
    }

    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        base.ConfirmButtonClicked(item);
        // The base handling runs first, then the purchase coroutine starts.
        StartCoroutine(ExpandInventory());
    }
}
