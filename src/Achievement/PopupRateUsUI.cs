using UnityEngine;
using System.Collections;

using Parse;

public class PopupRateUsUI : PopupUIBase {

	// message
	public tk2dTextMesh m_rewardLabel;

	protected override void Awake() {
		base.Awake();

		// message
		m_rewardLabel.text = "x " + Global.GameData.RATE_US_REWARD;
	}

	// for checking when the user goes back
	void OnApplicationPause(bool pause) {
		// Rewards only while this popup is active, on resume (pause false), and after confirm set
		// RATING. RatedCoroutine sets RATED, so later resumes don't start it again.
		if(m_isActive && !pause && ParseManager.Instance.GetRateUsStatus() == RATE_US_STATUS.RATING) {
			// reward the user
			StartCoroutine(RatedCoroutine());
		}
	}

	public override void ConfirmButtonClicked(tk2dUIItem item) {
		base.ConfirmButtonClicked(item);

		// user decided to rate us
		ParseManager.Instance.SetRateUsStatus(RATE_US_STATUS.RATING);

		// show rate us page on app store
		Global.OpenRateUsPage();
	}

	public override void CancelButtonClicked(tk2dUIItem item) {
		base.CancelButtonClicked(item);

		// user decided NOT to rate us
		ParseManager.Instance.SetRateUsStatus(RATE_US_STATUS.CANCELLED);
	}

	public void LaterButtonClicked(tk2dUIItem item) {
		// Uses ButtonClicked rather than a base handler and closes the popup itself.
		ButtonClicked(item);

		// user decided to rate us later
		ParseManager.Instance.SetRateUsStatus(RATE_US_STATUS.LATER);
		m_manager.HidePopup(true, true);
	}

	private IEnumerator RatedCoroutine() {
		m_manager.ShowProgressUI();

		// add reward and show notice
		ShopItem reward = Global.GameData.GetRateUsReward();
		ShopNoticeData notice = ParseManager.Instance.ReceiveItem(reward);

		// set status
		ParseManager.Instance.SetRateUsStatus(RATE_US_STATUS.RATED);

		// save user
		ParseResult r = new ParseResult();
		StartCoroutine(ParseManager.Instance.SaveUser(r));
		while(!r.IsCompleted) {
			yield return null;
		}

		m_manager.HideProgressUI();

		// If the save fails, the progress UI is hidden but the popup stays and no reward popup is
		// shown.
		if(r.Success) {
			// hide the rate us box
			m_manager.HidePopup(true, true);

			// show reward popup
			PopupRewardUI popup = (PopupRewardUI)m_manager.GetPopup(POPUP_TYPE.REWARD);
			popup.SetRewardItem(notice);
			m_manager.ShowTouchPopup(popup, true);
		}
	}
}
