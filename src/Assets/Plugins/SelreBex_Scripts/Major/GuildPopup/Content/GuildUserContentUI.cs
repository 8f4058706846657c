/*
 * Renders one guild member row and supplies an ordering by role. SetUserData stores the member
 * object and asks GuildManager for the role, the new-member flag, the activity state and the
 * current guild. GuildUtils supplies the name, level, alien, power suit and contribution totals.
 * The cached role backs UserRole, which SortByMember compares so that higher role values sort
 * first; the IComparable implementation treats all rows as equal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class GuildUserContentUI : MonoBehaviour, System.IComparable<GuildUserContentUI> {

	public tk2dBaseSprite m_playerIcon;
	public tk2dBaseSprite m_roleIcon;
	public UnityEngine.UI.Text m_nameLabel;
	public tk2dTextMesh m_levelLabel;
	public tk2dTextMesh m_killLabel;
	public tk2dTextMesh m_coinLabel;
	public GameObject m_newMemberSprite;
	public tk2dBaseSprite m_activeStatusSprite;
	public tk2dSpriteAnimator[] m_wings;

	private ParseObject m_userData;
	private GUILD_ROLE m_userRole;

	private void Awake() {
		// This is the default role until SetUserData runs, so an unfilled row sorts as a plain
		// member.
		m_userRole = GUILD_ROLE.MEMBER;
	}

	public void SetUserData(ParseObject obj) {
		m_userData = obj;
		m_userRole = GuildManager.Instance.GetUserRole(GuildUtils.GetUserId(obj));

		// Plain members get no role icon; every other role shows its own sprite.
		if (m_userRole == GUILD_ROLE.MEMBER) {
			m_roleIcon.gameObject.SetActive(false);
		} else {
			m_roleIcon.gameObject.SetActive(true);
			m_roleIcon.SetSprite(GuildUtils.GetGuildRoleIconSpriteName(m_userRole));
		}

		m_nameLabel.text = GuildUtils.GetUserName(obj);
		m_levelLabel.text = "Lv." + GuildUtils.GetUserLevel(obj);
		m_playerIcon.SetSprite(GuildUtils.GetUserAlienSpriteName(obj));

		bool isNewMember = GuildManager.Instance.IsNewGuildMember(obj);
		m_newMemberSprite.SetActive(isNewMember);

		bool hasPowerSuit = GuildUtils.GetUserHasAlienPowerSuit(obj);

		for(int i=0;i<m_wings.Length;i++) {
			m_wings[i].gameObject.SetActive(hasPowerSuit);
			if(hasPowerSuit) {
				m_wings[i].Play();
			} else {
				m_wings[i].StopAndResetFrame();
			}
		}

		if (GuildManager.Instance.IsUserInactive(obj)) {
			m_activeStatusSprite.SetSprite("ui_guild_icon_inactive");
		} else {
			m_activeStatusSprite.SetSprite("ui_guild_icon_active");
		}

		// Contribution totals need the current guild. Without it, both labels show "-" and a
		// warning is logged.
		if (GuildManager.Instance.Guild != null) {
			m_killLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetGuildUserTotalKillContribution(GuildManager.Instance.Guild, obj));
			m_coinLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetGuildUserTotalCoinContribution(GuildManager.Instance.Guild, obj));
		} else {
			m_killLabel.text = "-";
			m_coinLabel.text = "-";
			Debug.LogWarning("Guild is NULL");
		}
	}

	public ParseObject UserData {
		get {
			return m_userData;
		}
	}

	public GUILD_ROLE UserRole {
		get {
			return m_userRole;
		}
	}

	int System.IComparable<GuildUserContentUI>.CompareTo(GuildUserContentUI obj) {
		return 0;
	}

	public static IComparer<GuildUserContentUI> SortByMember() {
		return new SortByMemberRole();
	}
	class SortByMemberRole : IComparer<GuildUserContentUI>
	{
		/// <summary>
		/// Sorts descending by enum value. If a's role is numerically greater, it returns -1 and a
		/// comes before b; equal roles return 0.
		/// </summary>
		int IComparer<GuildUserContentUI>.Compare(GuildUserContentUI a, GuildUserContentUI b) {

			if (a.UserRole > b.UserRole) {
				return -1;
			} else if (a.UserRole < b.UserRole) {
				return 1;
			} else {
				return 0;
			}
		}
	}
}
