/*
 * Shows a popup with the profile of a guild member or of an applicant to the guild. SetUserData or
 * SetRequestData fills the fields and labels from a guild-user ParseObject, and they must run
 * before the popup is shown, because PopupAboutToShow reads m_userData to fetch the full ParseUser
 * and then fills the personal stats. For a leader viewing someone else, role controls cycle
 * through m_roles. Kick, assign and transfer each open the shared message box, then start a
 * coroutine on confirmation. Each coroutine calls GuildManager, polls a result object every frame,
 * raises the matching event on success and hides the popup.
 */
using System;
using UnityEngine;
using System.Collections;
using Parse;

public class PopupGuildUserInfoUI : PopupUIBase {
	
	public tk2dTextMesh m_titleLabel;
	public UnityEngine.UI.Text m_playerNameLabel;
	public tk2dBaseSprite m_playerSprite;
	/// <summary>
	/// Shown and animated only when the user has the alien power suit; otherwise hidden and reset
	/// to their first frame.
	/// </summary>
	public tk2dSpriteAnimator[] m_wings;
	public tk2dTextMesh m_levelLabel;
	public tk2dBaseSprite m_playerRoleIcon;
	public tk2dTextMesh m_playerRoleLabel;
	
	/// <summary>
	/// Both roots keep their scene positions, recorded in Awake, because SetLayout moves the
	/// personal block up for applicants.
	/// </summary>
	public Transform m_guildStatRoot;
	public Transform m_personalStatRoot;
	
	public tk2dTextMesh m_guildRobotKilledLabel;
	public tk2dTextMesh m_guildCoinCollectedLabel;
	public tk2dTextMesh m_boltMissionCompletedLabel;
	public tk2dTextMesh m_coinMissionCompletedLabel;
	public tk2dTextMesh m_joinDateLabel;
	public tk2dTextMesh m_lastActiveLabel;

	// User Stat
	public tk2dTextMesh m_stageCompletedLabel;
	public tk2dTextMesh m_robotKilledLabel;
	public tk2dTextMesh m_coinCollectedLabel;
	public tk2dTextMesh m_highestDamageLabel;
	public tk2dTextMesh m_alienHatchedLabel;
	public tk2dTextMesh m_ancientWingLabel;
	public tk2dTextMesh m_firstPlayDateLabel;
	public tk2dTextMesh m_totalPlayTimeLabel;

	// Buttons
	public tk2dUIItem m_addFriendButton;
	public tk2dTextMesh m_addFriendLabel;
	public tk2dUIItem m_kickButton;

	// Roles
	public GameObject m_roleContent;
	public tk2dTextMesh m_roleSelectLabel;
	public tk2dTextMesh m_assignBtnLabel;

	// Requests
	public GameObject m_requestContent;

	/// <summary>
	/// Guild-user record: set directly by SetUserData or pulled from the request by SetRequestData.
	/// Every label update and coroutine reads the user id from it.
	/// </summary>
	private ParseObject m_userData;
	/// <summary>
	/// Only SetRequestData sets this. It is exposed through RequestData so accept and reject
	/// handlers can reach the request.
	/// </summary>
	private ParseObject m_requestData;
	/// <summary>
	/// Full user object from FetchParseUser. SetUserData resets it to null, and personal stats show
	/// "-" until the query succeeds.
	/// </summary>
	private ParseUser m_user;

	/// <summary>
	/// The three roles a leader can pick for the target: the two the target does not hold, then
	/// LEADER last. Allocated once and reused on later calls.
	/// </summary>
	private GUILD_ROLE[] m_roles;
	/// <summary>
	/// Index into m_roles; the next and previous buttons wrap it at both ends.
	/// </summary>
	private int m_roleIndex;

	/// <summary>
	/// Last-active date from the guild record for members, null for applicants, in which case the
	/// user's UpdatedAt is shown instead.
	/// </summary>
	private DateTime? m_userLastActiveDate;

	private float m_defaultGuildStatPosY;
	private float m_defaultPersonalStatPosY;
	
	/// <summary>
	/// Each event gets this popup so the handler can read UserData or RequestData.
	/// </summary>
	public delegate void PopupGuildUserInfoUIDelegate(PopupGuildUserInfoUI popup);
	/// <summary>
	/// Kick, transfer and assign events fire only after the server call succeeds, just before the
	/// popup hides.
	/// </summary>
	public event PopupGuildUserInfoUIDelegate OnKickMemberCallback;
	public event PopupGuildUserInfoUIDelegate OnTransferLeaderCallback;
	public event PopupGuildUserInfoUIDelegate OnAssignRoleCallback;

	// Guild request
	public event PopupGuildUserInfoUIDelegate OnAcceptRequestCallback;
	public event PopupGuildUserInfoUIDelegate OnRejectRequestCallback;

	/// <summary>
	/// Captures the stat roots' y positions before any SetLayout call can move the personal block.
	/// </summary>
	protected override void Awake () {
		base.Awake();
		m_defaultGuildStatPosY = m_guildStatRoot.localPosition.y;
		m_defaultPersonalStatPosY = m_personalStatRoot.localPosition.y;
	}
	
	/// <summary>
	/// The user fetch restarts on every show, so data set before showing is always refreshed from
	/// the server.
	/// </summary>
	public override void PopupAboutToShow () {
		base.PopupAboutToShow();
		if(m_userData != null) {
			StartCoroutine(FetchParseUser(GuildUtils.GetUserId(m_userData)));
		} else {
			Debug.LogWarning("User Data is NULL");
		}
	}
	
	public override void PopupAboutToHide () {
		base.PopupAboutToHide();

		// Clearing every subscription here means callers must subscribe again each time they open
		// the popup.
		OnKickMemberCallback = null;
		OnAssignRoleCallback = null;
		OnTransferLeaderCallback = null;
		OnAcceptRequestCallback = null;
		OnRejectRequestCallback = null;
	}

	/// <summary>
	/// Applicant mode: hides kick, role controls and the role icon, and hides the guild stat block.
	/// The first UpdateUserStatLabels call fills the personal stats from m_user, which this method
	/// does not reset; they are filled again once FetchParseUser succeeds.
	/// </summary>
	public void SetRequestData(ParseObject obj) {
		m_requestData = obj;
		m_userData = GuildUtils.GetGuildRequestGuildUser(obj);

		m_titleLabel.text = Language.Get("ui_applicant_info", "Common");
		
		m_requestContent.SetActive(true);
		m_kickButton.gameObject.SetActive(false);
		m_roleContent.SetActive(false);
		m_playerRoleIcon.gameObject.SetActive(false);

		SetLayout(true);
		
		UpdateGuildUserStatLabels(true);
		UpdateUserStatLabels();
		UpdateAddFriendButton();
	}

	/// <summary>
	/// Member mode. Returns true only when the role controls end up visible, which happens when the
	/// viewer is the leader and the target is someone else.
	/// </summary>
	public bool SetUserData(ParseObject obj) {
		m_userData = obj;
		m_user = null;
		
		m_titleLabel.text = Language.Get("ui_member_info", "Common");

		m_requestContent.SetActive(false);
		m_kickButton.gameObject.SetActive(false);
		m_roleContent.SetActive(false);
		
		SetUserRoleIcon(GuildManager.Instance.GetUserRole(GuildUtils.GetUserId(obj)));
		
		SetLayout(false);

		UpdateGuildUserStatLabels(false);
		UpdateUserStatLabels();

		// NOT YOU
		if(ParseManager.Instance.GetUserId() != GuildUtils.GetUserId(obj)) {
			// The viewer's role decides which actions appear; warriors and members get none.
			GUILD_ROLE currentUserRole = GuildManager.Instance.GetUserRole();

			UpdateAddFriendButton();

			switch(currentUserRole) {
				case GUILD_ROLE.LEADER:
					m_kickButton.gameObject.SetActive(true);
					m_roleContent.SetActive(true);

					GUILD_ROLE userRole = GuildManager.Instance.GetUserRole(GuildUtils.GetUserId(obj));

					// Allocated on first leader use only; later calls overwrite the three slots.
					if(m_roles == null) {
						m_roles = new GUILD_ROLE[3];
					}

					// For example, a WARRIOR target gives [SUB_LEAD, MEMBER, LEADER], and index 0
					// shows SUB_LEAD first. LEADER sits last, so one press of previous reaches
					// transfer.
					switch(userRole) {
						case GUILD_ROLE.SUB_LEAD:
							m_roles[0] = GUILD_ROLE.WARRIOR;
							m_roles[1] = GUILD_ROLE.MEMBER;
							m_roles[2] = GUILD_ROLE.LEADER;
							break;

						case GUILD_ROLE.WARRIOR:
							m_roles[0] = GUILD_ROLE.SUB_LEAD;
							m_roles[1] = GUILD_ROLE.MEMBER;
							m_roles[2] = GUILD_ROLE.LEADER;
							break;

						case GUILD_ROLE.MEMBER:
							m_roles[0] = GUILD_ROLE.SUB_LEAD;
							m_roles[1] = GUILD_ROLE.WARRIOR;
							m_roles[2] = GUILD_ROLE.LEADER;
							break;
					}

					// Resetting to 0 keeps the index in range after the array is refilled.
					m_roleIndex = 0;
					UpdateRolesLabel();
					break;

				case GUILD_ROLE.SUB_LEAD:
					// A sub lead may kick plain members only.
					GUILD_ROLE userRole2 = GuildManager.Instance.GetUserRole(GuildUtils.GetUserId(obj));

					if(userRole2 == GUILD_ROLE.MEMBER) {
						m_kickButton.gameObject.SetActive(true);
					}
					break;

				case GUILD_ROLE.WARRIOR:
					break;

				case GUILD_ROLE.MEMBER:
					break;
			}
		} else {
			// Viewing yourself hides the friend button.
			m_addFriendButton.gameObject.SetActive(false);
		}

		return m_roleContent.gameObject.activeSelf;
	}

	/// <summary>
	/// Applicants have no guild stats, so that block is hidden and the personal block takes its y
	/// position; members get the personal block back at its default position.
	/// </summary>
	private void SetLayout(bool isGuildRequest) {
		m_guildStatRoot.gameObject.SetActive(!isGuildRequest);
		
		Vector3 pos = m_personalStatRoot.localPosition;
		if(isGuildRequest) {
			pos.y = m_defaultGuildStatPosY;
		} else {
			pos.y = m_defaultPersonalStatPosY;
		}
		m_personalStatRoot.localPosition = pos;
	}
	
	/// <summary>
	/// Fills avatar, name, level, contribution and mission counts from m_userData. Applicants have
	/// no join date or last-active date, so those get "-" and null.
	/// </summary>
	private void UpdateGuildUserStatLabels(bool isGuildRequest) {
		if(m_userData != null) {
			m_playerSprite.SetSprite(GuildUtils.GetUserAlienSpriteName(m_userData));
			bool hasAlienPowerSuit = GuildUtils.GetUserHasAlienPowerSuit(m_userData);
			for(int i=0; i<m_wings.Length; ++i) {
				m_wings[i].gameObject.SetActive(hasAlienPowerSuit);
				if(hasAlienPowerSuit) {
					m_wings[i].Play();
				} else {
					m_wings[i].StopAndResetFrame();
				}
			}
			m_playerNameLabel.text = GuildUtils.GetUserName(m_userData);
			m_levelLabel.text = Language.Get("ui_level_short", "Common") + " " + GuildUtils.GetUserLevel(m_userData);
			
			// Contribution totals need the current guild; without one they show "-".
			if(GuildManager.Instance.Guild != null) {
				m_guildRobotKilledLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetGuildUserTotalKillContribution(GuildManager.Instance.Guild, m_userData));
				m_guildCoinCollectedLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetGuildUserTotalCoinContribution(GuildManager.Instance.Guild, m_userData));
			} else { 
				m_guildRobotKilledLabel.text = "-";
				m_guildCoinCollectedLabel.text = "-";
			}

			m_boltMissionCompletedLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetUserKillRewardCount(m_userData));
			m_coinMissionCompletedLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetUserCoinRewardCount(m_userData));
			
			if(!isGuildRequest) {
				// "d" is the short date pattern of the current culture, applied after converting
				// to local time.
				m_joinDateLabel.text = GuildUtils.GetUserJoinDate(m_userData).ToLocalTime().ToString("d");
				m_userLastActiveDate = GuildUtils.GetUserLastActiveDate(m_userData);
			} else {
				m_joinDateLabel.text = "-";
				m_userLastActiveDate = null;
			}
			
		} else {
			m_playerNameLabel.text = "-";
			// With no data only the level prefix is shown, with no number.
			m_levelLabel.text = Language.Get("ui_level_short", "Common");
			m_guildRobotKilledLabel.text = "-";
			m_guildCoinCollectedLabel.text = "-";
			m_boltMissionCompletedLabel.text = "-";
			m_coinMissionCompletedLabel.text = "-";
			m_joinDateLabel.text = "-";
		}
	}
	
	/// <summary>
	/// Personal stats come from m_user. When it is null (before the fetch returns, or after a
	/// failed fetch) every label shows "-".
	/// </summary>
	private void UpdateUserStatLabels() {
		if(m_user != null) {

			// The guild's last-active date is preferred; otherwise the user object's UpdatedAt,
			// converted to local time, is used. The second argument passed to GetTimePassedText
			// differs between the two cases.
			if(m_userLastActiveDate.HasValue) {
				m_lastActiveLabel.text = TimeManager.Instance.GetTimePassedText(m_userLastActiveDate.Value, true);
			} else {
				m_lastActiveLabel.text = TimeManager.Instance.GetTimePassedText(m_user.UpdatedAt.Value.ToLocalTime(), false);
			}

			m_stageCompletedLabel.text = UIUtils.ConvertToValueLabel(ParseUtils.GetUserTotalLevelCompleted(m_user));
			m_robotKilledLabel.text = UIUtils.ConvertToValueLabel(ParseUtils.GetUserTotalMonsterKills(m_user));
			m_coinCollectedLabel.text = UIUtils.ConvertToValueLabel(ParseUtils.GetUserTotalCoinCollected(m_user));
			m_highestDamageLabel.text = UIUtils.ConvertToValueLabel(ParseUtils.GetUserTopMeleeDamage(m_user));
			m_alienHatchedLabel.text = UIUtils.ConvertToValueLabel(ParseUtils.GetUserTotalAlienHatched(m_user));

			// Looks up the bundle by identifier and checks that bundle's id among the user's
			// unique purchases.
			ShopBundleData bundle = Global.ShopCollectionData.GetBundleDataByIdentifier("com.evmevan.alienpath.powersuit");
			bool hasAncientWing = ParseUtils.GetUserIsUniqueIAPPurchased(m_user, bundle.m_bundleId);
			m_ancientWingLabel.text = UIUtils.ConvertBoolToText(hasAncientWing);

			m_firstPlayDateLabel.text = m_user.CreatedAt.Value.ToLocalTime().ToString("d");

			// Play time is stored in minutes. For example, 1505 minutes gives TotalHours 25.08,
			// truncated to 25, and Minutes 5, so the label reads "25H 05M". Hours are not wrapped
			// into days.
			TimeSpan t = TimeSpan.FromMinutes(ParseUtils.GetUserTotalPlayTime(m_user));
			m_totalPlayTimeLabel.text = ((long)t.TotalHours).ToString() + "H " + t.Minutes.ToString("00") + "M";

		} else {
			m_lastActiveLabel.text = "-";
			m_stageCompletedLabel.text = "-";
			m_robotKilledLabel.text = "-";
			m_coinCollectedLabel.text = "-";
			m_highestDamageLabel.text = "-";
			m_alienHatchedLabel.text = "-";
			m_ancientWingLabel.text = "-";
			m_firstPlayDateLabel.text = "-";
			m_totalPlayTimeLabel.text = "-";
		}
	}
	
	private void SetUserRoleIcon(GUILD_ROLE role) {
		// Re-enables the icon because SetRequestData hides it.
		m_playerRoleIcon.gameObject.SetActive(true);
		m_playerRoleIcon.SetSprite(GuildUtils.GetGuildRoleIconSpriteName(role));
		m_playerRoleLabel.text = GuildUtils.GetGuildRoleLabel(role);
	}

	/// <summary>
	/// Three states: already friends gives a disabled "friended" button; invited gives a disabled
	/// "request sent" button; otherwise an enabled "add friend" button. The button is always made
	/// visible here, so SetUserData hides it afterward for your own profile.
	/// </summary>
	private void UpdateAddFriendButton() {
		
		bool isFriend = ParseManager.Instance.IsFriendWithUser(GuildUtils.GetUserId(m_userData));
		
		if(!isFriend) {

			bool isInvited = FriendManager.Instance.IsUserInvited(GuildUtils.GetUserId(m_userData));

			m_addFriendButton.gameObject.SetActive(true);
			UIUtils.SetButtonEnabled(m_addFriendButton, !isInvited, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
			
			if(!isInvited) {
				m_addFriendLabel.text = Language.Get("ui_add_friend", "Common");
			} else {
				m_addFriendLabel.text = Language.Get("ui_request_sent", "Common");
			}
			
		} else {
			m_addFriendButton.gameObject.SetActive(true);
			UIUtils.SetButtonEnabled(m_addFriendButton, false, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
			m_addFriendLabel.text = Language.Get("ui_friended", "Common");
		}
	}

	private void UpdateRolesLabel() {
		// Only the leader path allocates m_roles, so there is nothing to show otherwise.
		if(m_roles == null) {
			return;
		}

		m_roleSelectLabel.text = GuildUtils.GetGuildRoleLabel(m_roles[m_roleIndex]);
		
		// Choosing LEADER hands over leadership, so the button reads transfer instead of assign.
		if(m_roles[m_roleIndex] == GUILD_ROLE.LEADER) {
			m_assignBtnLabel.text = Language.Get("ui_transfer", "Common");
		} else {
			m_assignBtnLabel.text = Language.Get("ui_assign", "Common");
		}
	}

	// ----------------------------------------------
	// PROPERTIES
	// ----------------------------------------------

	public ParseObject RequestData {
		get {
			return m_requestData;
		}
	}
	
	public ParseObject UserData {
        get { 
			return m_userData;
		}
    }
	
	// ----------------------------------------------
	// Request methods
	// ----------------------------------------------
	
	public void AcceptRequestButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);

		if(OnAcceptRequestCallback != null) {
			OnAcceptRequestCallback(this);
		}
	}
	
	public void RejectRequestButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		
		if(OnRejectRequestCallback != null) {
			OnRejectRequestCallback(this);
		}
	}
	
	// ----------------------------------------------
	// Action methods
	// ----------------------------------------------
	
	public void AddFriendButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);

		// The friend cap is checked locally before any network call.
		if(!FriendManager.Instance.IsMaxFriendCount()) {
			StartCoroutine(AddFriendCoroutine());
		} else {
			m_manager.ShowBasicMessagePopup(Language.Get("msg_max_friends", "Message"));
		}
	}
	
	public void KickButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		
		// The message box is a shared popup from the manager. The callback added below removes
		// itself after the answer.
		PopupMessageBox msgBox = (PopupMessageBox)m_manager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
		msgBox.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO, true, false);
		msgBox.SetTitleLabel(Language.Get("msg_title", "Message"));

		string key = "msg_kick_member";
		// Inactive members, or missing data, get the plain kick message; active members get the
		// stronger warning.
		if(m_userData != null && !GuildManager.Instance.IsUserInactive(m_userData)) {
			key = "msg_kick_active_member";
		}
		
		msgBox.SetDescriptionLabel(Language.Get(key, "Message"));
		msgBox.SetYesNoLabels(Language.Get("ui_yes", "Common"), Language.Get("ui_no", "Common"));
		msgBox.PopupUIButtonCallback += KickConfirmationPopupCallback;
		m_manager.ShowPopup(msgBox);
	}
	
	public void NextRoleButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);

		// With three roles, index 2 wraps to 0.
		if(++m_roleIndex >= m_roles.Length) {
			m_roleIndex = 0;
		}
		
		UpdateRolesLabel();
	}
	
	public void PrevRoleButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		
		// Index 0 wraps to the last slot, which is LEADER.
		if(--m_roleIndex < 0) {
			m_roleIndex = m_roles.Length - 1;
		}
		
		UpdateRolesLabel();
	}
	
	public void AssignButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);

		PopupMessageBox msgBox = (PopupMessageBox)m_manager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
		msgBox.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO, true, false);
		msgBox.SetTitleLabel(Language.Get("msg_title", "Message"));
		msgBox.SetYesNoLabels(Language.Get("ui_yes", "Common"), Language.Get("ui_no", "Common"));

		// LEADER goes to the transfer flow, so AssignRoleCoroutine never receives LEADER from this
		// button.
		if(m_roles[m_roleIndex] == GUILD_ROLE.LEADER) {
			msgBox.SetDescriptionLabel(Language.Get("msg_transfer_leader", "Message"));
			msgBox.PopupUIButtonCallback += TransferConfirmationPopupCallback;

		} else {
			string desc = Language.Get("msg_assign_role", "Message");
			// Every underscore in the localized text is replaced with the chosen role's name.
			desc = desc.Replace("_", GuildUtils.GetGuildRoleLabel(m_roles[m_roleIndex]));
			msgBox.SetDescriptionLabel(desc);
			msgBox.PopupUIButtonCallback += AssignConfirmationPopupCallback;
		}

		m_manager.ShowPopup(msgBox);
	}

	// ----------------------------------------------
	// Callback methods
	// ----------------------------------------------

	private void KickConfirmationPopupCallback(PopupUIBase popup, bool yes) {
		// The callback unsubscribes whatever the answer, so the shared message box does not run it
		// again for a later prompt.
		if(popup.PopupUIType == POPUP_TYPE.MESSAGE_BOX && yes) {
			StartCoroutine(KickMemberCoroutine());
		}
		popup.PopupUIButtonCallback -= KickConfirmationPopupCallback;
	}

	// Assign role
	private void AssignConfirmationPopupCallback(PopupUIBase popup, bool yes) {
		if(popup.PopupUIType == POPUP_TYPE.MESSAGE_BOX && yes) {
			StartCoroutine(AssignRoleCoroutine());
		}
		popup.PopupUIButtonCallback -= AssignConfirmationPopupCallback;
	}
	
	// Transfer ownership
	private void TransferConfirmationPopupCallback(PopupUIBase popup, bool yes) {
		if(popup.PopupUIType == POPUP_TYPE.MESSAGE_BOX && yes) {
			StartCoroutine(TransferLeaderCoroutine());
		}
		popup.PopupUIButtonCallback -= TransferConfirmationPopupCallback;
	}

	// ----------------------------------------------
	// Coroutines
	// ----------------------------------------------

	private IEnumerator FetchParseUser(string userId) {
		m_manager.ShowProgressUI();
		ParseQueryUserResult r = new ParseQueryUserResult();
		
		StartCoroutine(ParseManager.Instance.QueryUserById(userId, r));
		while(!r.IsCompleted) {
			yield return null;
		}
		
		m_manager.HideProgressUI();
		
		if(r.Success) {
			m_user = r.User;
			UpdateUserStatLabels();	
		}
	}
	
	/// <summary>
	/// Same polling pattern as FetchParseUser. On success the event fires, then the popup hides; on
	/// failure the result's guild error message is shown and the popup stays open.
	/// </summary>
	private IEnumerator TransferLeaderCoroutine() {
		m_manager.ShowProgressUI();
		ParseGuildResult r = new ParseGuildResult();
		
		StartCoroutine(GuildManager.Instance.TransferGuildLeader(r, GuildUtils.GetUserId(m_userData)));
		while(!r.IsCompleted) {
			yield return null;
		}
		
		m_manager.HideProgressUI();
		
		if(r.Success) {
			if(OnTransferLeaderCallback != null) {
				OnTransferLeaderCallback(this);
			}
			m_manager.HidePopup();
			
		} else {
			m_manager.ShowBasicMessagePopup(r.GetGuildErrorMessage());
		}
	}

	/// <summary>
	/// The selected role picks the server call. MEMBER means removing the target's current sub lead
	/// or warrior role; if the target is already a member, the coroutine stops with no call and no
	/// event.
	/// </summary>
	private IEnumerator AssignRoleCoroutine() {
		m_manager.ShowProgressUI();
		ParseGuildResult r = new ParseGuildResult();

		if(m_roles[m_roleIndex] == GUILD_ROLE.WARRIOR) {
			StartCoroutine(GuildManager.Instance.AssignWarrior(r, GuildUtils.GetUserId(m_userData)));
		
		} else if(m_roles[m_roleIndex] == GUILD_ROLE.SUB_LEAD) {
			StartCoroutine(GuildManager.Instance.AssignSubLead(r, GuildUtils.GetUserId(m_userData)));

		} else if(m_roles[m_roleIndex] == GUILD_ROLE.MEMBER) {
			GUILD_ROLE curRole = GuildManager.Instance.GetUserRole(GuildUtils.GetUserId(m_userData));

			if(curRole == GUILD_ROLE.SUB_LEAD) {
				StartCoroutine(GuildManager.Instance.RemoveSubLead(r, GuildUtils.GetUserId(m_userData)));

			} else if(curRole == GUILD_ROLE.WARRIOR) {
				StartCoroutine(GuildManager.Instance.RemoveWarrior(r, GuildUtils.GetUserId(m_userData)));

			} else {
				// Hides the progress UI here because yield break skips the hide at the end.
				m_manager.HideProgressUI();
				yield break;
			}

		} else {
			Debug.LogWarning("GUILD ROLE not found!");
			m_manager.HideProgressUI();
			yield break;
		}
		
		while(!r.IsCompleted) {
			yield return null;
		}
		
		m_manager.HideProgressUI();
		
		if(r.Success) {
			if(OnAssignRoleCallback != null) {
				OnAssignRoleCallback(this);
			}
			m_manager.HidePopup();
			
		} else {
			m_manager.ShowBasicMessagePopup(r.GetGuildErrorMessage());
		}
	}
	
	/// <summary>
	/// Same flow as TransferLeaderCoroutine, using KickPlayer.
	/// </summary>
	private IEnumerator KickMemberCoroutine() {
		m_manager.ShowProgressUI();
		ParseGuildResult r = new ParseGuildResult();
		
		StartCoroutine(GuildManager.Instance.KickPlayer(r, GuildUtils.GetUserId(m_userData)));
		while(!r.IsCompleted) {
			yield return null;
		}
		
		m_manager.HideProgressUI();
		
		if(r.Success) {
			if(OnKickMemberCallback != null) {
				OnKickMemberCallback(this);
			}
			m_manager.HidePopup();
			
		} else {
			m_manager.ShowBasicMessagePopup(r.GetGuildErrorMessage());
		}
	}

	/// <summary>
	/// Queries the user again by id to get a ParseUser for the request, then creates and sends the
	/// request. On success the request is added to FriendManager's SentList and the button is
	/// refreshed. Both failure paths show the same error message.
	/// </summary>
	private IEnumerator AddFriendCoroutine() {
		m_manager.ShowProgressUI();
		ParseQueryUserResult qr = new ParseQueryUserResult();
		
		StartCoroutine(ParseManager.Instance.QueryUserById(GuildUtils.GetUserId(m_userData), qr));
		while(!qr.IsCompleted) {
			yield return null;
		}
		
		m_manager.HideProgressUI();
		
		if(qr.Success && qr.User != null) {
			
			m_manager.ShowProgressUI();
			ParseResult r = new ParseResult();
			
			ParseObject friendRequest = ParseUtils.CreateNewFriendRequest(qr.User);
			
			StartCoroutine(ParseManager.Instance.SendFriendRequest(r, friendRequest, qr.User));
			while(!r.IsCompleted) {
				yield return null;
			}
			
			m_manager.HideProgressUI();
			
			if(r.Success) {
				FriendManager.Instance.SentList.Add(friendRequest);
				UpdateAddFriendButton();
			} else {
				m_manager.ShowBasicMessagePopup(Language.Get("msg_friend_request_error", "Message"));	
			}
		} else {
			m_manager.ShowBasicMessagePopup(Language.Get("msg_friend_request_error", "Message"));
		}
	}
}
