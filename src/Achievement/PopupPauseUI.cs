/*
 * Pause popup that titles itself from the current level and lets the player toggle music and
 * sound. Each toggle flips the AudioManager flag and then redraws both labels from the stored
 * flags, so the labels follow the saved state rather than the click. Confirm asks through the
 * shared yes/no message box whether to quit to the main menu.
 */
using UnityEngine;

public class PopupPauseUI : PopupUIBase {

	public tk2dTextMesh m_titleLabel;
	public tk2dTextMesh m_musicLabel;
	public tk2dTextMesh m_soundLabel;

	public Color m_defaultLabelColor;

	public void MusicButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);

		AudioManager.Instance.ToggleBGM();
		UpdateAudioButtonLabels();
	}

	public void SoundButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);

		AudioManager.Instance.ToggleSFX();
		UpdateAudioButtonLabels();
	}

	public override void ConfirmButtonClicked(tk2dUIItem item) {
		base.ConfirmButtonClicked(item);

		// check with user if they want to quit this session
		PopupMessageBox popupMsg = (PopupMessageBox)m_manager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
		popupMsg.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO);
		// The handler is added on each confirm and removed in MessageBoxButtonCallback. This stops
		// the shared message box from calling back into this popup again after it has answered.
		popupMsg.PopupUIButtonCallback += MessageBoxButtonCallback;

		popupMsg.SetTitleLabel(Language.Get("msg_quit_title", "Message"));
		popupMsg.SetDescriptionLabel(Language.Get("msg_quit", "Message"));
		m_manager.ShowPopup(popupMsg, true, true, float.MaxValue, false);
	}

	public override void PopupAboutToShow() {
		base.PopupAboutToShow();

		// Zone levels show "zone - stage name", color levels show "zone - color name", and any
		// other level type shows only the zone title.
		if(Singleton<GameSession>.Instance.GetLevelData().m_levelType == LEVEL_TYPE.ZONE) {
			m_titleLabel.text = ZoneManager.Instance.GetZoneTitle() + " - " + 
				ZoneManager.Instance.GetStageName(Singleton<GameSession>.Instance.GetLevelData().m_levelIndex);
		}
		else if(Singleton<GameSession>.Instance.GetLevelData().m_levelType == LEVEL_TYPE.COLOR) {
			string color = PowerCardFactory.GetColorNameInText(ZoneManager.Instance.GetSelectedColorWorld());
			m_titleLabel.text = ZoneManager.Instance.GetZoneTitle() + " - " + color;
		}
		else {
			m_titleLabel.text = ZoneManager.Instance.GetZoneTitle();
		}

		UpdateAudioButtonLabels();
	}

	private void UpdateAudioButtonLabels() {
		if(AudioManager.Instance.m_bgmOnOff) {
			m_musicLabel.text = Language.Get("ui_on", "Common");
			m_musicLabel.color = m_defaultLabelColor;
		}
		else {
			m_musicLabel.text = Language.Get("ui_off", "Common");
			// Off states are drawn in red; on states use the inspector-set default color.
			m_musicLabel.color = Color.red;
		}

		if(AudioManager.Instance.m_sfxOnOff) {
			m_soundLabel.text = Language.Get("ui_on", "Common");
			m_soundLabel.color = m_defaultLabelColor;
		}
		else {
			m_soundLabel.text = Language.Get("ui_off", "Common");
			m_soundLabel.color = Color.red;
		}
	}

	public void MessageBoxButtonCallback(PopupUIBase popup, bool yes) {
		if(yes) {			
			// Only yes loads the main menu scene; both answers unsubscribe the handler.
			LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
		}

		popup.PopupUIButtonCallback -= MessageBoxButtonCallback;
	}
}
