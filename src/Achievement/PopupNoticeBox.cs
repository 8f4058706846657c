/*
 * Shows a server notice as a popup with its message and, when the notice carries a gift item, that
 * item's icon and count plus a claim button. SetNoticeObject must run before confirm, because the
 * claim coroutine reads the stored notice. On confirm, a GM gift first has IsClaimed saved to the
 * server, while any other notice is only added to the local notice list. The item is then granted,
 * the user is saved, and the popup closes with a success callback.
 */
using UnityEngine;
using System.Collections;

using Parse;

public class PopupNoticeBox : PopupUIBase {

	public tk2dTextMesh m_titleLabel;
	public tk2dTextMesh m_description;

	public tk2dSprite m_rewardIcon;
	public tk2dTextMesh m_rewardLabel;
	public GameObject m_rewardContent;

	private ParseObject m_noticeObj;
	private ShopNoticeData m_noticeData;

	private tk2dTextMesh m_buttonLabel;

	public ParseObject NoticeObject {
		get {
			return m_noticeObj;
		}
	}

	public ShopNoticeData NoticeData {
		get {
			return m_noticeData;
		}
	}

	protected override void Awake() {
		base.Awake();

		// The confirm button's label is looked up once here; SetNoticeObject writes to it, so it
		// must not run before Awake.
		m_buttonLabel = m_confirmBtn.GetComponentInChildren<tk2dTextMesh>();
	}

	public void SetNoticeObject(ParseObject obj) {
		m_noticeObj = obj;

		m_description.text = ParseUtils.GetNoticeMessage(obj);

		ShopItem item = ParseUtils.GetGiftItem(obj);
		if(item != null) {
			m_rewardContent.gameObject.SetActive(true);
			m_rewardIcon.SetSprite(UIUtils.GetGiftIconName(item.ItemType));
			m_rewardLabel.text = "x" + item.Value;

			// A notice already in the list counts as claimed, so the button shows the claimed text
			// and is disabled in the grey style.
			if(ParseManager.Instance.IsInNoticeList(obj)) {
				m_buttonLabel.text = Language.Get("ui_claimed", "Common");
				UIUtils.SetButtonEnabled(m_confirmBtn, false, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
			}
			else {			
				m_buttonLabel.text = Language.Get("ui_claim", "Common");
				UIUtils.SetButtonEnabled(m_confirmBtn, true, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
			}
		}
		else {
			m_rewardContent.gameObject.SetActive(false);
		}
	}

	public override void ConfirmButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);

		StartCoroutine(AcceptRewardCoroutine());
	}

	private IEnumerator AcceptRewardCoroutine() {
		m_manager.ShowProgressUI();

		if(!ParseUtils.IsGMGift(m_noticeObj)) {
			ParseManager.Instance.AddToNoticeList(m_noticeObj);
		}
		else {
			ParseResult dr = new ParseResult();
			m_noticeObj["IsClaimed"] = true;
			StartCoroutine(ParseManager.Instance.SendRequest(dr, m_noticeObj));
			while(!dr.IsCompleted) {
				yield return null;
			}

			// If sending the IsClaimed flag fails, nothing is granted and the popup stays open;
			// only the progress UI is hidden.
			if(!dr.Success){
				m_manager.HideProgressUI();
				yield break;
			}
		}

		ShopItem item = ParseUtils.GetGiftItem(m_noticeObj);
		// The result of ReceiveItem is kept so callers can read what was granted through
		// NoticeData after the callback fires.
		m_noticeData = ParseManager.Instance.ReceiveItem(item);

		ParseResult r = new ParseResult();
		StartCoroutine(ParseManager.Instance.SaveUser(r));
		while(!r.IsCompleted) {
			yield return null;
		}

		m_manager.HideProgressUI();
		// If saving the user fails, only a log line is written; the popup stays open and no
		// callback fires.
		if(r.Success){
			m_manager.HidePopup(true, true);
			TriggerCallback(true);
		}
		else {
			Debug.Log("Error receiving notice reward");
		}
	}
}
