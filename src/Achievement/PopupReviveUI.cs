/*
 * Revive offer that shows the alien's death sprite, the gem price and the player's gem count. On
 * confirm it spends gems, saves the user and counts the revive on the session. IsRevived is reset
 * when the popup shows and when cancel is pressed, and it becomes true only after a successful
 * save, so code reading it once the popup hides can tell whether the player paid. Without enough
 * gems the gem shop opens instead, and declining goes through a yes/no confirmation.
 */
using UnityEngine;
using System.Collections;

public class PopupReviveUI : PopupUIBase {

	public tk2dSprite m_alienSprite;
	public tk2dTextMesh m_gemRequiredLabel;
	public tk2dTextMesh m_playerGemLabel;
	public tk2dTextMesh m_descLabel1;
	public tk2dTextMesh m_descLabel2;
	public tk2dTextMesh m_confirmLabel;

	public SequentialLightEffect m_leftDeco;
	public SequentialLightEffect m_rightDeco;

	private bool m_isRevived;
	public bool IsRevived {
		get {
			return m_isRevived;
		}
	}

	protected override void Awake() {
		base.Awake();

		m_isRevived = false;
	}

	public override void PopupAboutToShow() {
		base.PopupAboutToShow();

		m_isRevived = false;
	
		m_leftDeco.PlayEffect();
		m_rightDeco.PlayEffect();
	}

	public override void PopupAboutToHide() {
		base.PopupAboutToHide();

		m_leftDeco.StopEffect();
		m_rightDeco.StopEffect();
	}

	/// <summary>
	/// Call before showing; isAlienDied only chooses between the revive and recover labels. On
	/// daily level 1, a second line is shown in which every underscore of the localized text is
	/// replaced by the extra-turn count. The sprite name shown is the alien's sprite name plus
	/// "_die".
	/// </summary>
	public void UpdateReviveUI(bool isAlienDied) {
		// check if level is daily and its level 1, then show the extra turns label
		if(Singleton<GameSession>.Instance.GetLevelData().m_levelType == LEVEL_TYPE.DAILY && 
		   ParseManager.Instance.GetDailyEventLevel() == 1) {
			m_descLabel2.gameObject.SetActive(true);

			string text = Language.Get("msg_revive_desc_2", "Message");
			text = text.Replace("_", Global.GameData.DAILY_WORLD_EXTRA_TURNS.ToString());
			m_descLabel2.text = text;
		}
		else {
			m_descLabel2.gameObject.SetActive(false);
		}

		// check if revive alien is pressed or recover health pressed
		if(isAlienDied) {
			m_confirmLabel.text = Language.Get("ui_revive", "Common");
		}
		else {
			m_confirmLabel.text = Language.Get("ui_recover", "Common");
		}

		// get sprites
		m_alienSprite.SetSprite(Singleton<GameSpriteManager>.Instance.GetAlienSpriteData(Singleton<UserPlayer>.Instance.AlienData.m_spriteName),
		                        Singleton<UserPlayer>.Instance.AlienData.m_spriteName + "_die");
		
		// update gem labels
		UpdateGemLabel();
	}

	private void UpdateGemLabel() {
		m_gemRequiredLabel.text = Global.GameData.REVIVE_PRICE.ToString();
		m_playerGemLabel.text = ParseManager.Instance.GetGem().ToString();
	}

	public IEnumerator ReviveAlien() {
		// Gems are checked first, then taken off locally before the save. On a failed save the
		// same price is added back and the labels are refreshed, leaving the popup open for
		// another try.
		if(ParseManager.Instance.GetGem() >= Global.GameData.REVIVE_PRICE) {
			m_manager.ShowProgressUI();

			// remove gem
			ParseManager.Instance.SetGem(-Global.GameData.REVIVE_PRICE, true);

			// save user
			ParseResult result = new ParseResult();
			// The save runs as its own coroutine, and this loop polls it each frame until it
			// completes.
			StartCoroutine(ParseManager.Instance.SaveUser(result));
			while(!result.IsCompleted) {
				yield return null;
			}

			m_manager.HideProgressUI();

			if(result.Success) {
				// Only a successful save counts the revive on the session, sets IsRevived and
				// hides the popup.
				Singleton<GameSession>.Instance.AddReviveCount();
				m_isRevived = true;
				m_manager.HidePopup(true, true);
			}
			else {
				// restore gem
				ParseManager.Instance.SetGem(Global.GameData.REVIVE_PRICE, true);
				UpdateGemLabel();
			}
		}
		else {
			m_manager.ShowGemShop(Global.GameData.REVIVE_PRICE);
		}
	}

	public override void ConfirmButtonClicked(tk2dUIItem item) {
		base.ConfirmButtonClicked(item);

		StartCoroutine(ReviveAlien());
	}

	protected override void UpdateUILabelsCallback() {
		base.UpdateUILabelsCallback();

		// Adds the gem labels to the base label refresh so the shown counts follow the player's
		// current gems.
		UpdateGemLabel();
	}

	public override void CancelButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);

		// Cancel clears IsRevived before asking for confirmation. Yes hides this popup without a
		// revive; no leaves it open.
		m_isRevived = false;
		
		// check with user if they want to quit this session
		PopupMessageBox popupMsg = (PopupMessageBox)m_manager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
		popupMsg.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO);
		popupMsg.PopupUIButtonCallback += MessageBoxButtonCallback;
		
		popupMsg.SetTitleLabel(Language.Get("msg_no_revive_title", "Message"));
		popupMsg.SetDescriptionLabel(Language.Get("msg_no_revive", "Message"));
		m_manager.ShowPopup(popupMsg, true, true, float.MaxValue, false);
	}

	public void MessageBoxButtonCallback(PopupUIBase popup, bool yes) {
		if(yes) {
			m_manager.HidePopup(true, true);
		}

		// Unsubscribing here keeps the shared message box from calling this popup on later,
		// unrelated answers.
		popup.PopupUIButtonCallback -= MessageBoxButtonCallback;
	}
}
