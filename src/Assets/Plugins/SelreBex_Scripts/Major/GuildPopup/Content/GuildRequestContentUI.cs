/*
 * Renders one pending guild join request. SetRequest keeps the raw request object for RequestData
 * and draws the name, level, alien icon and wings from the guild user nested inside it. Accept and
 * reject taps run the base click handling and then invoke the matching callback with this row.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;

public class GuildRequestContentUI : UIBase {

	public delegate void GuildRequestContentUIDelegate(GuildRequestContentUI content);
	/// <summary>
	/// These are plain public delegate fields rather than events, so a listener assigns them with
	/// =, and each assignment replaces any earlier one.
	/// </summary>
	public GuildRequestContentUIDelegate OnAcceptRequestCallback;
	public GuildRequestContentUIDelegate OnRejectRequestCallback;

	public tk2dBaseSprite m_playerIcon;
	public tk2dSpriteAnimator[] m_wings;
	public Text m_nameLabel;
	public tk2dTextMesh m_levelLabel;

	private ParseObject m_requestData;

	public void SetRequest(ParseObject obj) {

		m_requestData = obj;

		ParseObject guildUser = GuildUtils.GetGuildRequestGuildUser(obj);

		m_nameLabel.text = GuildUtils.GetUserName(guildUser);
		m_levelLabel.text = "Lv." + GuildUtils.GetUserLevel(guildUser);
		m_playerIcon.SetSprite(GuildUtils.GetUserAlienSpriteName(guildUser));

		bool hasPowerSuit = GuildUtils.GetUserHasAlienPowerSuit(guildUser);

		for(int i=0;i<m_wings.Length;i++) {
			m_wings[i].gameObject.SetActive(hasPowerSuit);
			if(hasPowerSuit) {
				m_wings[i].Play();
			} else {
				m_wings[i].StopAndResetFrame();
			}
		}
	}

	public ParseObject RequestData {
		get {
			return m_requestData;
		}
	}

	// Inspector Data
	public void AcceptButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		if (OnAcceptRequestCallback != null) {
			OnAcceptRequestCallback(this);
		}
	}

	// Inspector Data
	public void RejectButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		if (OnRejectRequestCallback != null) {
			OnRejectRequestCallback(this);
		}
	}
}
