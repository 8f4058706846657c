/*
 * Presents the VIP subscription bundle. Awake builds the title, an item list and two bonus lines
 * from the VIP bundle data. Confirm buys that bundle through the base purchase flow, and cancel
 * records in ParseManager that the VIP reminder was shown.
 */
using UnityEngine;

public class PopupShopSubscribe : PopupShopBase
{
    public tk2dTextMesh m_titleLabel = null;
    public tk2dTextMesh m_contentLabel = null;

    public tk2dTextMesh m_bonusLabel1 = null;
    public tk2dTextMesh m_bonusLabel2 = null;

    protected override void Awake()
    {
        base.Awake();

        ShopBundleData data = Global.ShopCollectionData.GetVIPBundleData();

        m_titleLabel.text = data.GetBundleTitle();

        // content
        string contentString = string.Empty;
        // One "value name" line per item with newlines between them and none after the last. The
        // plural name form is requested when the value is above 1; for example, two items give "10
        // X\nY 1".
        for (int i = 0; i < data.m_itemList.Count; ++i)
        {
            contentString += UIUtils.ConvertToValueLabel((int)data.m_itemList[i].Value) + " " + data.m_itemList[i].GetItemName((int)data.m_itemList[i].Value > 1);
            if (i != data.m_itemList.Count - 1)
            {
                contentString += "\n";
            }
        }
        m_contentLabel.text = contentString;

        m_bonusLabel1.text = Language.Get("ui_free", "Common") + " " + UIUtils.ConvertToValueLabel((int)data.m_purchaseBonusItem.Value) + " " + data.m_purchaseBonusItem.GetItemName(true);

        // for the moment there will only be atomic boost special bonus as this is started purchasing,,, later have to count items if it has
        m_bonusLabel2.text = Language.Get("ui_free", "Common") + " " + UIUtils.ConvertToValueLabel((int)data.m_specialBonusItemList[0].Value) + " " + data.m_specialBonusItemList[0].GetItemName(true);
    }

    /// <summary>
    /// This popup shows no price labels, so there is nothing to refresh.
    /// </summary>
    protected override void UpdatePriceLabels()
    {
    }

    public override void PurchaseSuccess()
    {
        m_manager.HidePopup();
    }

    /// <summary>
    /// The reminder flag is recorded before the base cancel handling runs.
    /// </summary>
    public override void CancelButtonClicked(tk2dUIItem item)
    {
        ParseManager.Instance.SetIsVIPReminderShown(true);

        base.CancelButtonClicked(item);
    }

    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        base.ConfirmButtonClicked(item);

        // The VIP bundle is looked up again at click time rather than kept from Awake.
        ShopBundleData data = Global.ShopCollectionData.GetVIPBundleData();

        PurchaseIAP(data);
    }
}
