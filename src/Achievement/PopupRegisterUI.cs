/*
 * Registration form popup that clears its three inputs before showing and checks the email and
 * passwords on confirm. When the checks pass, it notifies the manager of an update instead of
 * sending anything itself. Cancelling hands over to the login popup.
 */
using UnityEngine;

public class PopupRegisterUI : PopupUIBase {

	public tk2dUITextInput m_emailInput;
	public tk2dUITextInput m_pwdInput;
	public tk2dUITextInput m_pwd2Input;

	public tk2dTextMesh m_messageLabel;
	
	protected override void Awake() {
		base.Awake();

		m_messageLabel.text = string.Empty;
	}

	public override void PopupAboutToShow() {
		m_emailInput.Text = string.Empty;
		m_pwdInput.Text = string.Empty;
		m_pwd2Input.Text = string.Empty;
	}

	public override void PopupDidShown() {
		base.PopupDidShown();

		UIUtils.ShowTextInputLabel(m_emailInput);
		UIUtils.ShowTextInputLabel(m_pwdInput);
		UIUtils.ShowTextInputLabel(m_pwd2Input);
	}

	public override void ConfirmButtonClicked(tk2dUIItem item) {
		base.ConfirmButtonClicked(item);

		bool register = true;

		// validate input
		if(FileUtils.IsEmailValid(m_emailInput.Text)) {
			// The mismatch is checked before emptiness, so two empty password fields pass the
			// first test and are then rejected as empty. An invalid email skips both password
			// checks.
			if(m_pwdInput.Text != m_pwd2Input.Text) {
				register = false;
				m_messageLabel.text = "Both passwords are not same.";
			}
			else if(m_pwdInput.Text == string.Empty) {
				register = false;
				m_messageLabel.text = "Password cannot be empty.";
			}
		}
		else {
			register = false;
			m_messageLabel.text = "Invalid email address.";
		}
		
		// success, register new user
		if(register) {
			m_messageLabel.text = string.Empty;
			// No registration request is made in this class; it only clears the message and raises
			// the manager's update notification.
			m_manager.NotifyPopupUIUpdate(this);
		}
	}

	public override void CancelButtonClicked(tk2dUIItem item) {
		// The base cancel is called with both flags false, and then the login popup is shown in
		// place of this one.
		base.CancelButtonClicked(item, false, false);
		m_messageLabel.text = string.Empty;

		// quit this popup
		PopupLoginUI popup = (PopupLoginUI)m_manager.GetPopup(POPUP_TYPE.LOGIN);
		m_manager.ShowPopup(popup, false, true, float.MaxValue, false);
	}
}
