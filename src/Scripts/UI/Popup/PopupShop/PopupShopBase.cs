/*
 * Serves as the shared base for shop popups. It refreshes subclass price labels on each show and
 * turns a purchase request into a coroutine that shows progress UI, checks the gem or guild-coin
 * balance, or the server maintenance status, and then hands the item to IAPManager with this
 * popup. Subclasses supply PurchaseSuccess and UpdatePriceLabels. The progress UI is hidden here
 * only on paths that stop before the hand-off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using BestHTTP;

public abstract class PopupShopBase : PopupUIBase
{
    protected override void Awake()
    {
        base.Awake();
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();

        UpdatePriceLabels();
    }

    public void PurchaseIAP(ShopCurrencyData data)
    {
        StartCoroutine(PurchaseCurrencyCoroutine(data));
    }

    public void PurchaseIAP(ShopBundleData data)
    {
        StartCoroutine(PurchaseBundleCoroutine(data));
    }

    public void PurchaseGuildItem(ShopCurrencyData data)
    {
        StartCoroutine(PurchaseGuildCurrencyCoroutine(data));
    }

    /// <summary>
    /// Only GUILD_COIN items proceed. The price is cast to int, checked against the balance and
    /// subtracted before ProcessGuildPurchase; for example, price 50 with 30 coins shows
    /// "msg_no_guild_coin", and with 80 coins passes -50.
    /// </summary>
    private IEnumerator PurchaseGuildCurrencyCoroutine(ShopCurrencyData data)
    {
        m_manager.ShowProgressUI();

        if (data.m_currencyType == SHOP_CURRENCY_TYPE.GUILD_COIN)
        {
            if (ParseManager.Instance.GetGuildCoin() < (int)data.m_price)
            {
                m_manager.HideProgressUI();

                m_manager.ShowBasicMessagePopup(Language.Get("msg_no_guild_coin", "Message"));
            }
            else
            {
                ParseManager.Instance.SetGuildCoin(-(int)data.m_price, true);

                IAPManager.Instance.ProcessGuildPurchase(data, this);
            }
        }
        else
        {
            Debug.LogWarning("THIS ITEM DOESN'T BELONGS TO GUILD ITEM");
        }

        // Nothing is awaited; the yield break only makes this method an iterator so it can run
        // through StartCoroutine.
        yield break;
    }

    private IEnumerator PurchaseCurrencyCoroutine(ShopCurrencyData data)
    {
        m_manager.ShowProgressUI();

        // A maintenance check runs before any charge. During maintenance, an error popup with the
        // QUIT_GAME action appears and the purchase stops.
        ParseMaintenanceResult mr = new ParseMaintenanceResult();
        StartCoroutine(ParseManager.Instance.FetchMaintenanceStatus(mr));

        while (!mr.IsCompleted)
        {
            yield return null;
        }

        if (mr.IsMaintenance)
        {
            m_manager.HideProgressUI();
            m_manager.ShowErrorMessagePopup(Language.Get("msg_error_parse", "Message"), null, MESSAGE_BOX_ACTION.QUIT_GAME);
            yield break;
        }

        // Real-money items go to the store by identifier. Anything else is priced in gems, which
        // are checked and deducted locally before ProcessGoldPurchase.
        if (data.m_currencyType == SHOP_CURRENCY_TYPE.REAL_WORLD_CURRENCY)
        {
            IAPManager.Instance.PurchaseIAP(data.m_identifier, this);
        }
        else
        {
            if (ParseManager.Instance.GetGem() < (int)data.m_price)
            {
                m_manager.HideProgressUI();

                m_manager.ShowBasicMessagePopup(Language.Get("msg_no_gems", "Message"));
            }
            else
            {
                ParseManager.Instance.SetGem(-(int)data.m_price, true);

                IAPManager.Instance.ProcessGoldPurchase(data, this);
            }
        }
    }

    private IEnumerator PurchaseBundleCoroutine(ShopBundleData data)
    {
        m_manager.ShowProgressUI();

        ParseMaintenanceResult mr = new ParseMaintenanceResult();
        StartCoroutine(ParseManager.Instance.FetchMaintenanceStatus(mr));

        while (!mr.IsCompleted)
        {
            yield return null;
        }

        if (mr.IsMaintenance)
        {
            m_manager.HideProgressUI();
            m_manager.ShowErrorMessagePopup(Language.Get("msg_error_parse", "Message"), null, MESSAGE_BOX_ACTION.QUIT_GAME);
            yield break;
        }

        // Bundles skip any gem check and go straight to the store purchase by identifier.
        IAPManager.Instance.PurchaseIAP(data.m_identifier, this);
    }

    /// <summary>
    /// Each shop subclass in this document answers a completed purchase by hiding the popup.
    /// </summary>
    public abstract void PurchaseSuccess();

    protected abstract void UpdatePriceLabels();
}
