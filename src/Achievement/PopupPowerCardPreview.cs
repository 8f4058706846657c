/*
 * Shows a power card's details in a popup and arranges its buttons from a layout number. It also
 * switches the confirm button between an assign state and a disabled, already-assigned state.
 */
using UnityEngine;

public class PopupPowerCardPreview : PopupUIBase {

	public PowerCardDetail m_card;

	public tk2dTextMesh m_confirmLabel;
	public tk2dTextMesh m_cancelLabel;

	public float m_buttonPosX = 145f;

	public void SetPowerCard(PowerCardData data, int layout = 0) {
		SetLayout(layout);
		m_card.SetDetails(data);
	}

	public void SetLayout(int layout) {
		// Layout 0 hides both buttons. Layout 1 shows only the cancel button, relabelled OK and
		// centred at x = 0. Any other value shows cancel and confirm side by side; with the
		// default 145, cancel sits at x = -145 and confirm at x = 145, both at the cancel button's
		// y and z.
		if(layout == 0) {
			m_cancelBtn.gameObject.SetActive(false);
			m_confirmBtn.gameObject.SetActive(false);
		}
		else if(layout == 1) {
			m_cancelBtn.gameObject.SetActive(true);
			m_confirmBtn.gameObject.SetActive(false);
			m_cancelLabel.text = Language.Get("ui_ok", "Common");

			Vector3 pos = m_cancelBtn.transform.localPosition;
			pos.x = 0f;
			m_cancelBtn.transform.localPosition = pos;
		}
		else {			
			m_cancelLabel.text = Language.Get("ui_cancel", "Common");

			m_cancelBtn.gameObject.SetActive(true);
			m_confirmBtn.gameObject.SetActive(true);

			Vector3 pos = m_cancelBtn.transform.localPosition;
			pos.x = -m_buttonPosX;
			m_cancelBtn.transform.localPosition = pos;
			
			pos.x = m_buttonPosX;
			m_confirmBtn.transform.localPosition = pos;
		}
	}

	public void SetIsAssigned(bool value) {
		// When assigned, confirm shows the assigned text and is disabled in grey, so the same card
		// cannot be assigned again from here.
		if(value) {
			m_confirmLabel.text = Language.Get("ui_assigned", "Common");
			UIUtils.SetButtonEnabled(m_confirmBtn, false, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
		}
		else {
			m_confirmLabel.text = Language.Get("ui_assign", "Common");
			UIUtils.SetButtonEnabled(m_confirmBtn, true, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
		}
	}
}
