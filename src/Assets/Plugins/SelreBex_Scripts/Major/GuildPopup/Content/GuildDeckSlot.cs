/*
 * Shows one guild deck slot: a power slot that starts unlocked and empty, labels its owner by name
 * (or "N/A" without one) and raises OnGuildDeckSlotClicked with itself when tapped.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;

public class GuildDeckSlot : PowerSlot {

	public delegate void GuildDeckSlotDelegate(GuildDeckSlot slot);
	public event GuildDeckSlotDelegate OnGuildDeckSlotClicked;

	public Text m_nameLabel;

	protected override void Awake() {

		base.Awake();

		UnlockPowerSlot();
		SetPowerCardData(null);
		SetUserData(null);
	}

	public void SetUserData(ParseObject obj) {
		if (obj == null) {
			m_nameLabel.text = "N/A";
		} else {
			m_nameLabel.text = GuildUtils.GetUserName(obj);
		}
	}

	// Inspector Data
	public void GuildDeckSlotClicked(tk2dUIItem item) {
		if (OnGuildDeckSlotClicked != null) {
			OnGuildDeckSlotClicked(this);
		}
	}
}
