/*
 * Drives one row of the friend popup. SetContentUIObject stores the user, request and index, looks
 * up the matching FBFriend, then SetContentType picks the action buttons and UpdateContentUI fills
 * the labels, alien sprite and profile picture. Each button handler fires its event at once, then
 * starts a coroutine that calls ParseManager and polls a ParseResult until IsCompleted. Deletion
 * first goes through a YES_NO message box. SetMenuController must be called before any button is
 * pressed, because every handler and coroutine uses m_controller for popups and the progress UI.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;
using System.Collections;

public class FriendContentUI : UIBase
{
	public delegate void FriendContentUIDelegate(FriendContentUI content, bool updated);
	public delegate void FriendContentUserDelegate(FriendContentUI content, ParseUser user, bool updated);
	public delegate void FriendContentRequestDelegate(FriendContentUI content, ParseObject sentRequest, ParseUser user, bool updated);

	/// <summary>
	/// Each action fires its event twice: once at click time with updated=false and null user or
	/// request, and again with updated=true only after the server call and any save succeed.
	/// </summary>
	public event FriendContentUserDelegate FriendContentAcceptedCallback;
	public event FriendContentUIDelegate FriendContentDeletedCallback;
	public event FriendContentUIDelegate FriendContentSpiritCallback;
	public event FriendContentRequestDelegate FriendContentInvitedCallback;

	public int ContentIndex
	{ 
		get { return m_index; }
	}

	public FRIEND_CONTENT_TYPE ContentType
	{
		get { return m_type; }
	}

	public tk2dSprite m_alienSprite;
	//  PROFILE PICTURE
	public SpriteRenderer m_fbRenderer;
	public tk2dSprite m_defaultFBPic;
	public tk2dTextMesh m_levelLabel;
	public UnityEngine.UI.Text m_contentLabel1;
	public UnityEngine.UI.Text m_contentLabel2;
	public tk2dTextMesh m_lastLoginLabel;
	public tk2dSprite m_spiritIcon;
	public tk2dUIItem m_spiritButton;
	public tk2dUIItem m_inviteButton;
	public tk2dUIItem m_deleteButton;
	public tk2dUIItem m_acceptButton;

	/// <summary>
	/// Local x given to the label group while a profile picture frame is shown; the label group
	/// goes back to x=0 when the frame is hidden.
	/// </summary>
	public float m_contentLabelOffsetX = 90f;

	private ParseUser m_user;
	private ParseObject m_request;
	/// <summary>
	/// Matched by the user's FACEBOOK login ID; stays null for NPCs, null users, or when
	/// FriendManager finds no match.
	/// </summary>
	private FBFriend m_fbFriend;
	private int m_index;
	private FRIEND_CONTENT_TYPE m_type;
	private PopupFriendUI m_controller;


	private void Awake()
	{
		Reset();
	}

	/// <summary>
	/// Drops the sprite built by UIUtils.CreateSpriteFromTex2D when the row is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		if (m_fbRenderer != null)
		{
			m_fbRenderer.sprite = null;
		}
	}

	public void SetMenuController(PopupFriendUI controller)
	{
		m_controller = controller;
	}

	/// <summary>
	/// The order matters. m_user must be stored before SetContentType, which reads it for the NPC
	/// and gift-sent checks. SetContentType must run before UpdateContentUI, whose layout tests
	/// m_type.
	/// </summary>
	public void SetContentUIObject(ParseUser user, ParseObject request, FRIEND_CONTENT_TYPE type, int contentIndex)
	{
		m_user = user;
		m_request = request;
		m_index = contentIndex;

		m_fbFriend = null;
		if (user != null && !ParseUtils.IsNPC(user))
		{
			m_fbFriend = FriendManager.Instance.GetFBFriend(ParseUtils.GetUserLoginID(user, LOGIN_TYPE.FACEBOOK));
		}
		SetContentType(type);
		UpdateContentUI(type);
	}

	/// <summary>
	/// Clears only index, user and request; m_type and m_fbFriend keep their last values until
	/// SetContentUIObject runs again.
	/// </summary>
	public void Reset()
	{
		m_index = 0;
		m_user = null;
		m_request = null;
	}

	/// <summary>
	/// True only while FBManager reports a login and this row has an FBFriend whose UserId equals
	/// fbId; NPC rows always return false.
	/// </summary>
	public bool IsFBUserMatched(string fbId)
	{
		if (FBManager.Instance.IsLoggedIn && m_fbFriend != null)
		{
			return m_fbFriend.UserId == fbId;
		}
		return false;
	}

	/// <summary>
	/// The passed type chooses which user the row shows: the stored user for list, FB and suggested
	/// rows, the request sender for received rows and the receiver for invited rows. Invited and
	/// suggested rows drop the FB data.
	/// </summary>
	private void UpdateContentUI(FRIEND_CONTENT_TYPE type)
	{
		ParseUser user = null;
		FBFriend fbFriend = null;

		switch (type)
		{
		case FRIEND_CONTENT_TYPE.FRIENDLIST:
			user = m_user;
			fbFriend = m_fbFriend;
			break;
		case FRIEND_CONTENT_TYPE.FB_FRIEND:
			user = m_user;
			fbFriend = m_fbFriend;
			break;
		case FRIEND_CONTENT_TYPE.FRIEND_RECEIVED:
			user = ParseUtils.GetSender(m_request);
			fbFriend = m_fbFriend;
			break;
		case FRIEND_CONTENT_TYPE.FRIEND_INVITED:
			user = ParseUtils.GetReceiver(m_request);
			fbFriend = null;
			break;
		case FRIEND_CONTENT_TYPE.SUGGESTED_FRIEND:
			user = m_user;
			fbFriend = null;
			break;
		}

		// Real users fill level, name and equipped alien here; NPCs and null users fall to the
		// else-if branch below.
		if (user != null && !ParseUtils.IsNPC(user))
		{
			m_levelLabel.text = Language.Get("ui_level_short") + "." + ParseUtils.GetUserLevel(user).ToString();
			m_contentLabel1.text = ParseUtils.GetUserName(user);

			string alienUID = ParseUtils.GetUserEquippedAlien(user);
			m_alienSprite.SetSprite(Global.AlienCollectionData.GetBigAlienSpriteName(alienUID));

			// Only these three types leave room for a profile picture. The label group moves to
			// m_contentLabelOffsetX while the picture frame is active and back to 0 when it is
			// hidden or the player is logged out.
			if (m_type == FRIEND_CONTENT_TYPE.FRIENDLIST ||
				m_type == FRIEND_CONTENT_TYPE.FB_FRIEND ||
				m_type == FRIEND_CONTENT_TYPE.FRIEND_RECEIVED)
			{
				Vector3 pos = m_contentLabel1.transform.parent.parent.localPosition;
				if (FBManager.Instance.IsLoggedIn)
				{
					if (fbFriend != null)
					{
						m_fbRenderer.transform.parent.gameObject.SetActive(true);
						pos.x = m_contentLabelOffsetX;
						Texture2D tex = FriendManager.Instance.GetProfilePicture(fbFriend.UserId);
						// When GetProfilePicture returns null, the default picture shows;
						// UpdateFBProfilePicture can swap a texture in later.
						if (tex != null)
						{
							m_defaultFBPic.gameObject.SetActive(false);
							m_fbRenderer.enabled = true;
							m_fbRenderer.sprite = UIUtils.CreateSpriteFromTex2D(tex);
						}
						else
						{
							m_fbRenderer.enabled = false;
							m_defaultFBPic.gameObject.SetActive(true);
						}
					}
					else
					{
						pos.x = 0f;
						m_fbRenderer.transform.parent.gameObject.SetActive(false);
					}
				}
				else
				{
					m_fbRenderer.transform.parent.gameObject.SetActive(false);
					pos.x = 0f;
				}

				m_contentLabel1.transform.parent.parent.localPosition = pos;
			}
			else
			{
				m_fbRenderer.transform.parent.gameObject.SetActive(false);
				m_contentLabel1.transform.parent.parent.localPosition = Vector3.zero;
			}

			// FB rows show the friend's FB name in the second label; every other row shows the
			// days passed since the user's UpdatedAt.
			if (fbFriend != null && m_type == FRIEND_CONTENT_TYPE.FB_FRIEND)
			{
				m_lastLoginLabel.gameObject.SetActive(false);
				m_contentLabel2.gameObject.SetActive(true);
				m_contentLabel2.text = fbFriend.Name;
			}
			else
			{
				m_lastLoginLabel.gameObject.SetActive(true);
				m_contentLabel2.gameObject.SetActive(false);
				m_lastLoginLabel.text = TimeManager.Instance.GetDaysPassedText(user.UpdatedAt.Value);
			}
		}
		else if (ParseUtils.IsNPC(m_request) || ParseUtils.IsNPC(user))
		{
			m_fbRenderer.transform.parent.gameObject.SetActive(false);
			m_contentLabel1.transform.parent.parent.localPosition = Vector3.zero;

			m_levelLabel.text = Language.Get("ui_level_short") + "." + Global.GameData.NPC_LEVEL.ToString();
			m_contentLabel1.text = Global.GameData.GetNPCName();
			m_alienSprite.SetSprite(Global.AlienCollectionData.GetBigAlienSpriteName(Global.GameData.NPC_ALIEN_INDEX));

			m_lastLoginLabel.gameObject.SetActive(true);
			m_contentLabel2.gameObject.SetActive(false);
			m_lastLoginLabel.text = TimeManager.Instance.GetDaysPassedText(TimeManager.Instance.GetCurrentDate());
		}
	}

	/// <summary>
	/// Swaps in a texture that arrives after UpdateContentUI ran. It changes only the sprite, so
	/// the frame must already be active from that pass. Other row types and rows without an
	/// FBFriend ignore the call.
	/// </summary>
	public void UpdateFBProfilePicture(Texture2D tex)
	{
		if (m_type == FRIEND_CONTENT_TYPE.FRIENDLIST ||
			m_type == FRIEND_CONTENT_TYPE.FB_FRIEND ||
			m_type == FRIEND_CONTENT_TYPE.FRIEND_RECEIVED)
		{
			if (FBManager.Instance.IsLoggedIn && m_fbFriend != null)
			{
				m_defaultFBPic.gameObject.SetActive(false);
				m_fbRenderer.enabled = true;
				m_fbRenderer.sprite = UIUtils.CreateSpriteFromTex2D(tex);
			}
		}
	}

	public void SetContentType(FRIEND_CONTENT_TYPE type)
	{
		m_type = type;

		// All four buttons are hidden first so a reused row keeps none from its previous type.
		m_spiritButton.gameObject.SetActive(false);
		m_inviteButton.gameObject.SetActive(false);
		m_deleteButton.gameObject.SetActive(false);
		m_acceptButton.gameObject.SetActive(false);

		switch (type)
		{
		case FRIEND_CONTENT_TYPE.FRIENDLIST:
			m_spiritButton.gameObject.SetActive(true);
			m_deleteButton.gameObject.SetActive(true);
			// NPC friends get neither a spirit nor a delete button. For other friends, the spirit
			// button is greyed out with the done icon once ParseManager records a gift sent to
			// that user.
			if (!ParseUtils.IsNPC(m_user))
			{
				if (!ParseManager.Instance.IsGiftSentToUser(m_user))
				{
					m_spiritIcon.SetSprite("ui_give_spirit");
					UIUtils.SetButtonEnabled(m_spiritButton, true,
						BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
				}
				else
				{
					m_spiritIcon.SetSprite("ui_give_spirit_done");
					UIUtils.SetButtonEnabled(m_spiritButton, false,
						BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
				}
			}
			else
			{
				m_spiritButton.gameObject.SetActive(false);
				m_deleteButton.gameObject.SetActive(false);
			}
			break;
		case FRIEND_CONTENT_TYPE.FB_FRIEND:
			m_inviteButton.gameObject.SetActive(true);
			break;
		case FRIEND_CONTENT_TYPE.FRIEND_RECEIVED:
			m_acceptButton.gameObject.SetActive(true);
			m_deleteButton.gameObject.SetActive(true);
			break;
		case FRIEND_CONTENT_TYPE.FRIEND_INVITED:
			m_deleteButton.gameObject.SetActive(true);
			break;
		case FRIEND_CONTENT_TYPE.SUGGESTED_FRIEND:
			m_inviteButton.gameObject.SetActive(true);
			break;
		}
	}

	public void InviteButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		if (FriendContentInvitedCallback != null) FriendContentInvitedCallback(this, null, null, false);

		// At the friend cap, only the max-friends message shows and no request is sent.
		if (!FriendManager.Instance.IsMaxFriendCount())
		{
			StartCoroutine(InviteButtonCoroutine());
		}
		else
		{
			m_controller.Manager.ShowBasicMessagePopup(Language.Get("msg_max_friends", "Message"), null, true, false);
		}
	}

	public void AcceptButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		if (FriendContentAcceptedCallback != null) FriendContentAcceptedCallback(this, null, false);

		if (!FriendManager.Instance.IsMaxFriendCount())
		{
			StartCoroutine(AcceptButtonCoroutine());
		}
		else
		{
			m_controller.Manager.ShowBasicMessagePopup(Language.Get("msg_max_friends", "Message"), null, true, false);
		}
	}

	/// <summary>
	/// Only opens a confirmation box; the actual delete starts in MessageBoxButtonCallback after a
	/// yes.
	/// </summary>
	public void DeleteButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		if (FriendContentDeletedCallback != null) FriendContentDeletedCallback(this, false);

		// show popup for confirmation
		PopupMessageBox msgbox = (PopupMessageBox)m_controller.Manager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
		msgbox.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO, false, false);
		msgbox.SetContentLabels(Language.Get("msg_title", "Message"), Language.Get("msg_delete_friend", "Message"));
		// Subscribed on each click and removed in MessageBoxButtonCallback on either answer.
		msgbox.PopupUIButtonCallback += MessageBoxButtonCallback;
		m_controller.Manager.ShowPopup(msgbox, true, true, float.MaxValue, false);
	}

	public void SpiritButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		if (FriendContentSpiritCallback != null) FriendContentSpiritCallback(this, false);

		StartCoroutine(SpiritButtonCoroutine());
	}

	/// <summary>
	/// A yes on a type other than these three does nothing. The delete action is chosen from m_type
	/// at answer time, not at click time.
	/// </summary>
	private void MessageBoxButtonCallback(PopupUIBase popup, bool yes)
	{
		if (yes)
		{
			switch (m_type)
			{
			case FRIEND_CONTENT_TYPE.FRIENDLIST:
				StartCoroutine(DeleteFriendListCoroutine());
				break;
			case FRIEND_CONTENT_TYPE.FRIEND_RECEIVED:
				StartCoroutine(DeleteFriendReceivedCoroutine());
				break;
			case FRIEND_CONTENT_TYPE.FRIEND_INVITED:
				StartCoroutine(DeleteFriendInvitedCoroutine());
				break;
			}
		}
		
		// Unsubscribing on both answers means a later box opened by another row does not rerun
		// this row's delete.
		popup.PopupUIButtonCallback -= MessageBoxButtonCallback;
	}

	/// <summary>
	/// Sends a gift of SEND_SPIRITS_COUNT spirits, then records the gift locally, bumps the session
	/// total, checks achievements and saves the user. A failed send ends early with no updated=true
	/// event. A failed save skips the event, but the local steps before it stay in place.
	/// </summary>
	public IEnumerator SpiritButtonCoroutine()
	{
		m_controller.ShowProgressUI();

		ParseResult r = new ParseResult();
		ShopItem item = new ShopItem(SHOP_ITEM_TYPE.SPIRIT, (int)Global.GameData.SEND_SPIRITS_COUNT);
		ParseObject gift = ParseUtils.CreateGiftRequest(m_user, item);
		Debug.Log("Creating new gift");
		StartCoroutine(ParseManager.Instance.SendRequest(r, gift));

		while (!r.IsCompleted)
		{
			yield return null;
		}

		if (!r.Success)
		{
			m_controller.HideProgressUI();
			yield break;
		}
		
		ParseManager.Instance.AddGiftSentUser(m_user);

		Singleton<SessionManager>.Instance.SetTotalSpiritSent(1);
		Singleton<AchievementManager>.Instance.CheckAchievementsByType(ACHIEVEMENT_TYPE.SPIRIT);
		Singleton<AchievementManager>.Instance.CheckAchievementsByType(ACHIEVEMENT_TYPE.ALL_DAILY_MISSION_COMPLETE);

		// The ParseResult is reused. Without clearing IsCompleted, the wait below would end at
		// once on the previous call's true value.
		r.IsCompleted = false;
		StartCoroutine(ParseManager.Instance.SaveUser(r));

		while (!r.IsCompleted)
		{
			yield return null;
		}

		m_controller.HideProgressUI();

		if (r.Success)
		{
			if (FriendContentSpiritCallback != null) FriendContentSpiritCallback(this, true);
		}
	}

	/// <summary>
	/// Sends a delete request, removes the friend from ParseManager and saves the user; the
	/// updated=true event fires only if both calls succeed.
	/// </summary>
	public IEnumerator DeleteFriendListCoroutine()
	{
		m_controller.ShowProgressUI();

		ParseResult r = new ParseResult();
		ParseObject delete = ParseUtils.CreateDeleteFriendRequest(m_user);
		StartCoroutine(ParseManager.Instance.SendRequest(r, delete));

		while (!r.IsCompleted)
		{
			yield return null;
		}

		if (r.Success)
		{
			ParseManager.Instance.RemoveFriend(m_user);

			// Same reuse of r as in SpiritButtonCoroutine.
			r.IsCompleted = false;
			StartCoroutine(ParseManager.Instance.SaveUser(r));

			while (!r.IsCompleted)
			{
				yield return null;
			}

			m_controller.HideProgressUI();

			if (r.Success)
			{
				// remove friend
				Debug.Log("Deleted friend: " + m_user.ObjectId);
				if (FriendContentDeletedCallback != null) 
				{
					FriendContentDeletedCallback(this, true);
				}
			}
		}
		else
		{
			m_controller.HideProgressUI();
		}
	}

	/// <summary>
	/// Marks the received request REJECTED; unlike the friend-list delete, no user save follows.
	/// </summary>
	public IEnumerator DeleteFriendReceivedCoroutine()
	{
		m_controller.ShowProgressUI();

		ParseResult r = new ParseResult();
		StartCoroutine(ParseManager.Instance.UpdateRequestState(r, m_request, REQUEST_STATE.REJECTED));

		while (!r.IsCompleted)
		{
			yield return null;
		}

		if (r.Success)
		{
			m_controller.HideProgressUI();

			// remove request
			if (FriendContentDeletedCallback != null) 
			{
				FriendContentDeletedCallback(this, true);
			}
		}
		else
		{
			m_controller.HideProgressUI();
		}
	}

	/// <summary>
	/// Like the received case, but marks the sent request CLOSED.
	/// </summary>
	private IEnumerator DeleteFriendInvitedCoroutine()
	{
		m_controller.ShowProgressUI();
		
		ParseResult r = new ParseResult();
		StartCoroutine(ParseManager.Instance.UpdateRequestState(r, m_request, REQUEST_STATE.CLOSED));
		
		while (!r.IsCompleted)
		{
			yield return null;
		}
		
		if (r.Success)
		{
			m_controller.HideProgressUI();

			// remove request
			if (FriendContentDeletedCallback != null) 
			{
				FriendContentDeletedCallback(this, true);
			}
		}
		else
		{
			m_controller.HideProgressUI();
		}
	}

	private IEnumerator AcceptButtonCoroutine()
	{
		m_controller.ShowProgressUI();
		
		ParseResult r = new ParseResult();
		// NPC requests skip the server update: r is marked completed and successful by hand, so
		// the wait loop falls through at once.
		if (!ParseUtils.IsNPC(m_request))
		{
			StartCoroutine(ParseManager.Instance.UpdateRequestState(r, m_request, REQUEST_STATE.APPROVED));
		}
		else
		{
			r.IsCompleted = true;
			r.Success = true;
		}

		while (!r.IsCompleted)
		{
			yield return null;
		}

		if (r.Success)
		{
			// A real sender is added as a friend. An NPC sender instead marks the social NPC
			// tutorial done and starts a gift request fetch. A null sender adds nothing, yet the
			// user is still saved and the event fires with a null user.
			ParseUser sender = ParseUtils.GetSender(m_request);
			if (sender != null)
			{
				if (!ParseUtils.IsNPC(sender))
				{
					ParseManager.Instance.AddFriend(sender);
				}
				else // NPC
				{
					ParseManager.Instance.AddCompletedTutorial(Global.KEY_SOCIAL_ADD_NPC);
					StartCoroutine(FriendManager.Instance.FetchGiftRequest());
					Debug.Log("Add NPC");
				}
			}

			r.IsCompleted = false;
			StartCoroutine(ParseManager.Instance.SaveUser(r));

			while (!r.IsCompleted)
			{
				yield return null;
			}

			m_controller.HideProgressUI();

			if (r.Success)
			{
				if (FriendContentAcceptedCallback != null)
				{
					FriendContentAcceptedCallback(this, sender, true);
				}
				Debug.Log("New friend added");
			}
			else
			{
				Debug.Log("Failed to save new friend");
			}
		}
		else
		{
			m_controller.HideProgressUI();
			Debug.Log("Failed to accept friend request");
		}
	}

	/// <summary>
	/// Sends a new friend request to m_user. On success the event carries the created request and
	/// the user; on failure only a log line is written.
	/// </summary>
	private IEnumerator InviteButtonCoroutine()
	{
		m_controller.ShowProgressUI();
		
		ParseResult r = new ParseResult();
		ParseObject friendRequest = ParseUtils.CreateNewFriendRequest(m_user);
		StartCoroutine(ParseManager.Instance.SendFriendRequest(r, friendRequest, m_user));
		
		while (!r.IsCompleted)
		{
			yield return null;
		}

		m_controller.HideProgressUI();

		if (r.Success)
		{
			Debug.Log("Friend request sent to " + ParseUtils.GetUserName(m_user));
			if (FriendContentInvitedCallback != null)
			{
				FriendContentInvitedCallback(this, friendRequest, m_user, true);
			}
		}
		else
		{
			Debug.Log("Error sending friend request!");
		}
	}
}
