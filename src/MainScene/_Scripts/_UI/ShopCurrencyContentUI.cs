/*
 * Displays one currency pack in the shop and reports a purchase request. SetCurrencyContent must
 * run first: it stores the data and controller and fills the icon, title, bonus text, frame and
 * the price button that matches the currency type. Real-money packs show a placeholder price until
 * UpdatePriceLabel reads the store price, while GEM and GUILD_COIN packs show the price from the
 * data. BuyButtonClicked raises ShopCurrencyContentCallback at once, except for real-money packs
 * on an unlinked account, which first go through the base class's warning popup.
 */
using UnityEngine;
using DG.Tweening;

public class ShopCurrencyContentUI : ShopContentUIBase
{
    /// <summary>
    /// Handlers receive the entry itself and can read Data to learn which pack was chosen.
    /// </summary>
    public delegate void ShopCurrencyContentDelegate(ShopCurrencyContentUI content);
    public event ShopCurrencyContentDelegate ShopCurrencyContentCallback;

    public tk2dBaseSprite m_frameSprite;
    public tk2dSprite m_icon;
    public tk2dSprite m_statusTag;
    public tk2dTextMesh m_statusLabel;
    public tk2dTextMesh m_titleLabel;
    public tk2dTextMesh m_descLabel;
    public UnityEngine.UI.Text m_priceGemLabel;
    public tk2dTextMesh m_priceGoldLabel;
    public tk2dTextMesh m_guildLabel;
    public GameObject m_buyGemButton;
    public GameObject m_buyGoldButton;
    public tk2dBaseSprite m_currencyIcon;
    private ShopCurrencyData m_data;

    public ShopCurrencyData Data
    {
        get { return m_data; }
    }

    public void SetCurrencyContent(ShopCurrencyData data, PopupUIBase controller)
    {
        m_controller = controller;
        m_data = data;

        m_icon.SetSprite(data.m_iconName);
        
        // Amounts above 1 get the converted number, a space and the upper-cased plural name; an
        // amount of 1 gets the singular name alone.
        if ((int)data.m_item.Value > 1)
        {
            m_titleLabel.text = UIUtils.ConvertToValueLabel((int)data.m_item.Value)
                + " " + data.m_item.GetItemName(true).ToUpper();
        }
        else
        {
            m_titleLabel.text = data.m_item.GetItemName(false).ToUpper();
        }

        // Hidden on every fill; SetLastGuildRank may turn it back on for real-money packs.
        m_guildLabel.gameObject.SetActive(false);

        // The bonus line appears only for a positive m_extra and is cleared otherwise, so a reused
        // entry keeps no old text.
        if(data.m_extra > 0)
        {
            m_descLabel.text = Language.Get("ui_extra_currency", "Common")
                + " " + UIUtils.ConvertToValueLabel(data.m_extra)
                + " " + data.m_item.GetItemName(true);
        }
        else
        {
            m_descLabel.text = string.Empty;
        }

        // GEM_PURCHASE uses the Unity UI Text label and the gem button; GEM and GUILD_COIN share
        // the gold button and tk2d label and differ only in frame and currency icon. Any other
        // type leaves the frame and buttons unchanged.
        if(data.m_currencyType == SHOP_CURRENCY_TYPE.GEM_PURCHASE)
        {
            m_frameSprite.SetSprite("ui_plate_frm_13");
            // Placeholder until UpdatePriceLabel fills in the price from IAPManager.
            m_priceGemLabel.text = "...";
            m_buyGoldButton.SetActive(false);
            m_buyGemButton.SetActive(true);
        }
        else if (data.m_currencyType == SHOP_CURRENCY_TYPE.GEM)
        {
            m_frameSprite.SetSprite("ui_plate_frm_14");
            m_currencyIcon.SetSprite("ui_shop_gem01");
            m_priceGoldLabel.text = UIUtils.ConvertToValueLabel((int)data.m_price);
            m_buyGemButton.SetActive(false);
            m_buyGoldButton.SetActive(true);
        }
        else if (data.m_currencyType == SHOP_CURRENCY_TYPE.GUILD_COIN)
        {
            m_frameSprite.SetSprite("ui_plate_frm_18");
            m_currencyIcon.SetSprite("ui_foil");
            m_priceGoldLabel.text = UIUtils.ConvertToValueLabel((int)data.m_price);
            m_buyGemButton.SetActive(false);
            m_buyGoldButton.SetActive(true);
        }

        m_statusTag.gameObject.SetActive(false);
    }

	public void SetLastGuildRank(int lastRank)
    {
        // A null m_data means SetCurrencyContent has not run; only real-money packs whose rank
        // gives a positive percent get the guild label.
        if (m_data != null && m_data.m_currencyType == SHOP_CURRENCY_TYPE.GEM_PURCHASE)
        {
            int percent = GuildManager.Instance.GetRankExtraGemPercent(lastRank);

            if(percent > 0)
            {
                m_guildLabel.gameObject.SetActive(true);
                string label = Language.Get("ui_guild_iap_bonus", "Common");
                // Every underscore in the translated text is replaced with the percent, e.g. 10.
                label = label.Replace("_", percent.ToString());
                m_guildLabel.text = label;
            }
        }
    }

    public void SetShopItemStatus(SHOP_ITEM_STATUS status)
    {
        m_statusTag.gameObject.SetActive(true);

        // RECOMMENDED and any status not matched below use this key.
        string key = "ui_recommended";
        if(status == SHOP_ITEM_STATUS.POPULAR || status == SHOP_ITEM_STATUS.POPULAR_2)
        {
            key = "ui_popular";
        }
        else if(status == SHOP_ITEM_STATUS.BEST_DEAL)
        {
            key = "ui_best_deal";
        }

        m_statusLabel.text = Language.Get(key, "Common");

        // NONE still sets the label text, but then hides the tag again and logs a warning.
        if (status != SHOP_ITEM_STATUS.NONE)
        {
            m_statusTag.SetSprite(ShopCurrencyData.GetShopItemStatusSpriteName(status));
        }
        else
        {
            m_statusTag.gameObject.SetActive(false);
            Debug.LogWarning("Something wrong here!");
        }       
    }

    /// <summary>
    /// Only GEM_PURCHASE packs have a store price; m_data must already be set by
    /// SetCurrencyContent.
    /// </summary>
    public override void UpdatePriceLabel()
    {
        if (m_data.m_currencyType == SHOP_CURRENCY_TYPE.GEM_PURCHASE)
        {
            m_priceGemLabel.text = IAPManager.Instance.GetPrice(m_data.m_identifier);
        }
    }

    protected override void NotifyContentCallback()
    {
        if(ShopCurrencyContentCallback != null)
        {
            ShopCurrencyContentCallback(this);
        }
    }

    public void BuyButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        // The warning appears only for real-money packs on an unlinked account, and the callback
        // then fires only on Yes.
        if (!ParseManager.Instance.IsUserAccountLinked() && (m_data.m_currencyType == SHOP_CURRENCY_TYPE.GEM_PURCHASE))
        {
            ShowIAPWarningPopup();
        }
        else
        {
            NotifyContentCallback();
        }
    }
}
