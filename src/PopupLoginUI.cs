/*
 * Checks an email and password typed into a login popup and routes to the register and
 * password-reset popups. Confirm checks the email format first and the password second, writing
 * the first failure to the message label. On success it clears the label and notifies the popup
 * manager, which acts on the input.
 */
using UnityEngine;

public class PopupLoginUI : PopupUIBase 
{
	public tk2dUITextInput m_emailInput;
	public tk2dUITextInput m_pwdInput;
	public tk2dTextMesh m_messageLabel;

	protected override void Awake()
    {
        base.Awake();
        // Starts with an empty message so no text shows before the first confirm.
        m_messageLabel.text = string.Empty;
    }

    public override void PopupAboutToShow()
    {
    }

    public override void PopupDidShown()
    {
        base.PopupDidShown();
        UIUtils.ShowTextInputLabel(m_emailInput);
        UIUtils.ShowTextInputLabel(m_pwdInput);
    }

    public void RegisterButtonClicked (tk2dUIItem item)
    {
        ButtonClicked(item);
        // This popup is hidden before the register popup is shown, whereas the reset-password
        // popup below is shown without hiding it.
        m_manager.HidePopup(false, true);
        PopupRegisterUI popup = (PopupRegisterUI)m_manager.GetPopup(POPUP_TYPE.REGISTER);
        m_manager.ShowPopup(popup, false, true, float.MaxValue, false);
    }

    public void ForgotPasswordButtonClicked (tk2dUIItem item)
    {
        ButtonClicked (item);
        PopupResetPasswordUI popup = (PopupResetPasswordUI)m_manager.GetPopup(POPUP_TYPE.RESET_PASSWORD);
        m_manager.ShowPopup(popup, true, true, float.MaxValue, false);
    }

    public override void ConfirmButtonClicked (tk2dUIItem item)
    {
        base.ConfirmButtonClicked(item);

        // Only one message is shown, and an invalid email takes precedence over an empty password.
        bool loginValid = true;

        if (FileUtils.IsEmailValid(m_emailInput.Text))
        {
            if (m_pwdInput.Text == string.Empty)
            {
                loginValid = false;
                m_messageLabel.text = "Please key in password.";
            }
        }
        else
        {
            loginValid = false;
            m_messageLabel.text = "Invalid email address.";
        }

        if (loginValid == true)
        {
            m_messageLabel.text = string.Empty;
            m_manager.NotifyPopupUIUpdate(this);
        }
    }

    public override void CancelButtonClicked (tk2dUIItem item)
    {
        base.CancelButtonClicked(item);
        m_messageLabel.text = string.Empty;
    }
}
