/*
 * Password reset form that clears the email field before showing. On confirm it either shows an
 * invalid-email message or clears the message and notifies the manager of an update; no request is
 * sent from this class.
 */
using UnityEngine;

public class PopupResetPasswordUI : PopupUIBase {

	public tk2dUITextInput m_emailInput;

	public tk2dTextMesh m_messageLabel;

	protected override void Awake() {
		base.Awake();

		m_messageLabel.text = string.Empty;
	}

	public override void PopupAboutToShow() {
		m_emailInput.Text = string.Empty;
	}

	public override void PopupDidShown() {
		base.PopupDidShown();

		UIUtils.ShowTextInputLabel(m_emailInput);
	}

	public override void ConfirmButtonClicked(tk2dUIItem item) {
		base.ConfirmButtonClicked(item);

		bool reset = true;

		if(!FileUtils.IsEmailValid(m_emailInput.Text)) {
			reset = false;
			m_messageLabel.text = "Invalid email address.";
		}
		
		// success
		if(reset) {
			m_messageLabel.text = string.Empty;
			m_manager.NotifyPopupUIUpdate(this);
		}
	}

	public override void CancelButtonClicked(tk2dUIItem item) {
		base.CancelButtonClicked(item);
		// The message is cleared on cancel because PopupAboutToShow clears only the input, so a
		// stale error would otherwise reappear.
		m_messageLabel.text = string.Empty;
	}
}
