/*
 * Base for shop entries that may ask for confirmation before a purchase. ShowIAPWarningPopup opens
 * a yes/no warning through the controller's popup manager, and a Yes answer calls the subclass's
 * NotifyContentCallback. m_controller must be set before the popup is shown.
 */
using UnityEngine;
using DG.Tweening;

public abstract class ShopContentUIBase : UIBase
{
    protected PopupUIBase m_controller;

    protected abstract void NotifyContentCallback();
    public abstract void UpdatePriceLabel();

    protected void ShowIAPWarningPopup()
    {
        PopupMessageBox popup = (PopupMessageBox)m_controller.Manager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
        popup.PopupUIButtonCallback += new PopupUIBase.PopupUIButtonDelegate(PopupMessageBoxCallback);

        popup.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO, false, false);
        popup.SetTitleLabel(Language.Get("msg_title_warning", "Message"));
        popup.SetDescriptionLabel(Language.Get("msg_iap_warning_android", "Message"));
        m_controller.Manager.ShowPopup(popup, true, true, float.MaxValue, false);
    }

    private void PopupMessageBoxCallback(PopupUIBase popup, bool isYes)
    {
        // Unsubscribes on either answer, so this entry is not called again the next time the popup
        // is used.
        popup.PopupUIButtonCallback -= new PopupUIBase.PopupUIButtonDelegate(PopupMessageBoxCallback);

        if (isYes)
        {
            NotifyContentCallback();
        }
    }
}
