/*
 * Renders one friend row in the guild invite list. SetUserData stores the ParseUser, fills the
 * level, alien, name and last-seen labels, and then calls UpdateInviteButton. That method asks
 * GuildManager whether the friend's id is already invited and shows either a disabled "invited"
 * button or an enabled "invite" button. Tapping invite runs the base click handling and raises
 * OnInvitedCallback, after which a listener can call UpdateInviteButton again to refresh the
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;

public class GuildFriendContentUI : UIBase {

	public delegate void GuildFriendContentUIDelegate(GuildFriendContentUI content);
	public event GuildFriendContentUIDelegate OnInvitedCallback;

	public tk2dSprite m_alienSprite;
	public tk2dTextMesh m_levelLabel;
	public tk2dTextMesh m_lastLoginLabel;
	public Text m_nameLabel;
	public tk2dUIItem m_inviteButton;
	public tk2dTextMesh m_inviteLabel;

	private ParseUser m_user;

	private void Awake() {
	}

	public void SetUserData(ParseUser user) {

		m_user = user;
		m_levelLabel.text = Language.Get("ui_level_short", "Common") + ". " + ParseUtils.GetUserLevel(user);
		string alienName = ParseUtils.GetUserEquippedAlien(user);
		m_alienSprite.SetSprite(Global.AlienCollectionData.GetBigAlienSpriteName(alienName));
		m_nameLabel.text = ParseUtils.GetUserName(user);
		// UpdatedAt is nullable and is read with .Value, so the user must carry a server update
		// time.
		m_lastLoginLabel.text = TimeManager.Instance.GetDaysPassedText(user.UpdatedAt.Value);

		UpdateInviteButton();
	}

	public void UpdateInviteButton() {
		bool isInvited = GuildManager.Instance.IsFriendInvited(m_user.ObjectId);

		if (isInvited) {
			m_inviteLabel.text = Language.Get("ui_invited", "Common");
			UIUtils.SetButtonEnabled(m_inviteButton, false, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
		} else {
			m_inviteLabel.text = Language.Get("ui_invite", "Common");
			UIUtils.SetButtonEnabled(m_inviteButton, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
		}
	}

	public ParseUser User {
		get {
			return m_user;
		}
	}

	// Inspector Data
	public void InviteButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		if (OnInvitedCallback != null) {
			OnInvitedCallback(this);
		}
	}
}
