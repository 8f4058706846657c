/*
 * Runs a friends popup with four tabs: friend list, Facebook friends, received requests and
 * invites. The tabs share one pool of 50 pre-built rows that are filled and stacked down a scroll
 * area. Choosing a tab calls SetViewType, which sets labels and scroll geometry. The first time a
 * tab opens per showing, it also starts FriendManager fetch coroutines and sets m_callbackCount to
 * the number of completions expected; FriendManagerCallback counts these down, hides the progress
 * UI and redraws through UpdateFriendMenuUI. Row callbacks change FriendManager's lists by row
 * index and then redraw, and a send-all coroutine gifts spirits to friends not yet gifted.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Parse;

public class PopupFriendUI : PopupUIBase
{
	public delegate void FriendMenuUIDelegate();
	public event FriendMenuUIDelegate FriendMenuUIBackCallback;

	public GameObject m_friendContentPrefab;
	public tk2dUIToggleButtonGroup m_friendTabGroup;

	public tk2dTextMesh m_contentLabelLeft;
	public tk2dTextMesh m_contentLabelRight;
	public tk2dUIScrollableArea m_scrollArea;

	public UserInfoUI m_userInfoUI;
	public Transform m_invitedFriendTag;
	public Transform m_suggestedFriendTag;

	public GameObject m_bottomToolbar;
	public GameObject m_bottomRewardRoot;
	public tk2dUIItem m_sendAllButton;
	public tk2dTextMesh[] m_rewardLabels;
	public tk2dTextMesh[] m_rewardTitleLabels;

	private const string FRIEND_REWARDS_FINAL = "Legendary";
	/// <summary>
	/// Parallel to FRIEND_REWARDS_IDS and indexed by reward slot. An empty id marks the last slot,
	/// which shows rarity text instead of a reward count.
	/// </summary>
	private int[] FRIEND_REWARDS_COUNT = new int[] {5, 10, 30, 50};
	private string[] FRIEND_REWARDS_IDS = new string[] {"quest_29", "quest_30", "quest_31", string.Empty};

	/// <summary>
	/// Scroll area Y for every tab but INVITE, which moves the area to m_scrollAreaOffsetY instead.
	/// </summary>
	public float m_defaultScrollAreaY = -60f;
	/// <summary>
	/// Replaced in Awake by the scroll area's own visible length, so the inspector value only
	/// matters before then.
	/// </summary>
	public float m_defaultScrollVisibleLength = 660f;
	public float m_scrollAreaOffsetY = -141f;
	public float m_contentGap = 100f;
	public float m_tagGap = 46f;
	public int m_maxSuggestedFriends = 10;

	private List<FriendContentUI> m_contentList;
	private FRIEND_MENU_VIEW_TYPE m_view;
	/// <summary>
	/// Number of FriendManagerCallback calls still awaited for the current fetch; the progress UI
	/// stays up until it reaches zero or an error arrives.
	/// </summary>
	private int m_callbackCount;
	/// <summary>
	/// Tab to open on the next PopupAboutToShow; -1 means none, and the value is used only once.
	/// </summary>
	private int m_forceTabIndex = -1;
	private List<ParseUser> m_suggestedList;
	private TutorialMenuManager m_tutorialMenuManager;
	/// <summary>
	/// One flag per view type, indexed by (int)FRIEND_MENU_VIEW_TYPE; true means that tab already
	/// fetched during this showing.
	/// </summary>
	private bool[] m_isViewDataCached;

	protected override void Awake()
	{
		base.Awake();

		// init view caches
		m_isViewDataCached = new bool[4];

		// Rows are pooled up front, so at most 50 entries can ever be shown in any tab;
		// UpdateFriendMenuUI clamps every list to this count.
		m_contentList = new List<FriendContentUI>(50);
		m_suggestedList = new List<ParseUser>(10);

		Transform scrollContainerTransform = m_scrollArea.contentContainer.transform;
		for(int i=0;i<50;i++)
		{
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(m_friendContentPrefab, Vector3.zero, Quaternion.identity);
			go.transform.parent = scrollContainerTransform;
			go.transform.localPosition = Vector3.zero;
			FriendContentUI con = go.GetComponent<FriendContentUI>();

			// Only the first pooled row gets this tag, so a lookup by tag finds exactly one accept
			// button.
			if(i == 0)
				con.m_acceptButton.tag = "SocialAccept";

			con.SetMenuController(this);
			con.FriendContentAcceptedCallback += FriendContentAcceptedCallback;
			con.FriendContentDeletedCallback += FriendContentDeletedCallback;
			con.FriendContentInvitedCallback += FriendContentInvitedCallback;
			con.FriendContentSpiritCallback += FriendContentSpiritCallback;

			m_contentList.Add(con);
			go.gameObject.SetActive(false);
		}

		// The INVITE tab shortens the visible area from this measured length, so it must be read
		// before any view change alters it.
		m_defaultScrollVisibleLength = m_scrollArea.VisibleAreaLength;
		
		m_userInfoUI.SetMenuController(this);
		m_userInfoUI.UserInfoUIInvitedCallback += UserInfoUIInvitedCallback;

		// friend rewards
		for(int i=0;i<m_rewardLabels.Length;i++)
		{
			m_rewardTitleLabels[i].text = FRIEND_REWARDS_COUNT[i].ToString() + " " + Language.Get("ui_friends", "Common");
			if(!string.IsNullOrEmpty(FRIEND_REWARDS_IDS[i]))
			{
				AchievementBase a = Singleton<AchievementManager>.Instance.FindQuestAchievement(FRIEND_REWARDS_IDS[i]);
				// If the quest is not found, the label keeps its prefab text.
				if(a != null)
					m_rewardLabels[i].text = "x"+a.GetRewardsCount().ToString();
			}
			else
			{
				m_rewardLabels[i].text = Language.Get("ui_rarity_legendary", "Common");
			}
		}
	}

	void OnEnable()
	{
		// Subscriptions are paired with OnDisable so a hidden popup gets no fetch or picture
		// callbacks and re-enabling does not add duplicate handlers.
		m_userInfoUI.SetUserId(ParseManager.Instance.GetUserId());

		FriendManager.Instance.FriendManagerCallback += FriendManagerCallback;
		FriendManager.Instance.FBProfilePictureCallback += FBProfilePictureCallback;
	}

	void OnDisable()
	{
		FriendManager.Instance.FriendManagerCallback -= FriendManagerCallback;
		FriendManager.Instance.FBProfilePictureCallback -= FBProfilePictureCallback;
	}

	public override void PopupAboutToShow()
	{
		base.PopupAboutToShow();
		// Clearing every flag makes each showing fetch fresh data the first time a tab is opened.
		for(int i=0;i<m_isViewDataCached.Length;i++)
			m_isViewDataCached[i] = false;

		if(m_forceTabIndex == -1)
		{
			// When tab 0 is already selected, SetTabButtons is called directly so the view is
			// still set up and fetched; otherwise the selection is switched to tab 0.
			if(m_friendTabGroup.SelectedIndex == 0)
				SetTabButtons(m_friendTabGroup.ToggleBtns, 0);
			else
				m_friendTabGroup.SelectedIndex = 0;
		}
		else
		{
			m_friendTabGroup.SelectedIndex = m_forceTabIndex;
			// Consumed here so later showings fall back to tab 0.
			m_forceTabIndex = -1;
		}
	}

	public override void PopupAboutToHide()
	{
		base.PopupAboutToHide();
		Singleton<AchievementManager>.Instance.CheckAchievementsByType(ACHIEVEMENT_TYPE.INVITE_FRIEND);
	}

	// For tutorial access
	public void SetTutorialMenuManagerReference(TutorialMenuManager manager)
	{
		m_tutorialMenuManager = manager;
	}

	public void SetDefaultViewType(FRIEND_MENU_VIEW_TYPE type)
	{
		// The enum value is used as the tab index, so tab order must match FRIEND_MENU_VIEW_TYPE
		// order.
		m_forceTabIndex = (int)type;
	}

	public void SetViewType(FRIEND_MENU_VIEW_TYPE type, bool update)
	{
		// reset all
		m_userInfoUI.gameObject.SetActive(false);
		m_suggestedFriendTag.gameObject.SetActive(false);
		m_invitedFriendTag.gameObject.SetActive(false);
		m_bottomToolbar.SetActive(true);

		bool isLoggedInFb = true;
		bool hasTopLabel = true;
		bool hasCounterLabel = true;
		string topLabel = string.Empty;
		Vector3 localPos = m_scrollArea.transform.localPosition;
		localPos.y = m_defaultScrollAreaY;
		float length = m_defaultScrollVisibleLength;

		m_view = type;
		switch(type)
		{
			case FRIEND_MENU_VIEW_TYPE.FRIENDLIST:
				{
					topLabel = Language.Get("ui_spirit_sent_once", "Common");
					// The else pairs with the inner if: when update is true and the tab is already
					// cached, the rows are only redrawn; when update is false nothing is fetched.
					if(update)
					if(!m_isViewDataCached[(int)type]) // only fetch when tab value changed, to prevent not updated tab toggling
					{
						m_isViewDataCached[(int)type] = true;
						// Expects two FriendManagerCallback calls from this fetch before the
						// progress UI is hidden.
						m_callbackCount = 2;
						StartCoroutine(FriendManager.Instance.InitFriendManager());
					}
					else
					{
						UpdateFriendMenuUI();
					}
				}
				break;
			case FRIEND_MENU_VIEW_TYPE.FB_FRIEND:
				{
					topLabel = Language.Get("ui_friend_fb_max", "Common");
					hasCounterLabel = false;
					// Here the else pairs with the login check, so isLoggedInFb becomes false only
					// when update is true and there is no Facebook session, which keeps the
					// progress UI from showing.
					if(update)
					if(FBManager.Instance.IsLoggedIn)
					{
						if(!m_isViewDataCached[(int)type]) // only fetch when tab value changed, to prevent not updated tab toggling
						{
							m_isViewDataCached[(int)type] = true;
							m_callbackCount = 1;
							StartCoroutine(FriendManager.Instance.FetchFBFriendList());
						}
						else
						{
							UpdateFriendMenuUI();
						}
					}
					else
					{
						isLoggedInFb = false;
					}
				}
				break;
			case FRIEND_MENU_VIEW_TYPE.RECEIVED:
				{
					topLabel = Language.Get("ui_friend_get_more", "Common");
					if(update)
					if(!m_isViewDataCached[(int)type]) // only fetch when tab value changed, to prevent not updated tab toggling
					{
						m_isViewDataCached[(int)type] = true;
						m_callbackCount = 1;
						StartCoroutine(FriendManager.Instance.FetchFriendRequestReceived());
					}
					else
					{
						UpdateFriendMenuUI();
					}
				}
				break;
			case FRIEND_MENU_VIEW_TYPE.INVITE:
				{
					hasTopLabel = false;
					// For example, with -141 the area moves to y -141 and a 660 visible length
					// shrinks to 519, leaving room for the user info panel and tags.
					localPos.y = m_scrollAreaOffsetY;
					length = length + m_scrollAreaOffsetY;
					m_userInfoUI.gameObject.SetActive(true);
					m_suggestedFriendTag.gameObject.SetActive(true);
					m_invitedFriendTag.gameObject.SetActive(true);
					m_bottomToolbar.SetActive(false);

					if(update)
					if(!m_isViewDataCached[(int)type]) // only fetch when tab value changed, to prevent not updated tab toggling
					{
						m_isViewDataCached[(int)type] = true;
						// Two fetches run at once, sent requests and suggestions, and each reports
						// once through FriendManagerCallback.
						m_callbackCount = 2;
						StartCoroutine(FriendManager.Instance.FetchFriendRequestSent());
						StartCoroutine(FriendManager.Instance.FetchSuggestedFriendList());
					}
					else
					{
						UpdateFriendMenuUI();
					}
				}
				break;
		}

		if(hasTopLabel)
		{
			m_contentLabelLeft.transform.parent.gameObject.SetActive(true);
			m_contentLabelLeft.text = topLabel;
			m_contentLabelRight.gameObject.SetActive(hasCounterLabel);
		}
		else
		{
			m_contentLabelLeft.transform.parent.gameObject.SetActive(false);
		}

		m_scrollArea.VisibleAreaLength = length;
		m_scrollArea.transform.localPosition = localPos;

		// Redraws straight away from whatever data is on hand, so cached tabs appear at once and
		// fetched tabs show old rows until the callbacks arrive.
		UpdateFriendMenuUI();

		// m_callbackCount is still positive only while a fetch started here or earlier is pending.
		if(isLoggedInFb && m_callbackCount > 0)
			ShowProgressUI();
	}

	private void UpdateFriendMenuUI()
	{
		if(m_contentLabelRight.gameObject.activeSelf)
		{
			// The counter always shows the friend list size, whichever tab is open, whenever the
			// right label is visible.
			m_contentLabelRight.text = Language.Get("ui_friends", "Common")+" "+FriendManager.Instance.FriendList.Count.ToString()+" / "+Global.GameData.MAX_FRIEND_COUNT.ToString();
		}

		int size = 0;
		switch(m_view)
		{
			case FRIEND_MENU_VIEW_TYPE.FRIENDLIST:
				{
					for(int i=0;i<FriendManager.Instance.FriendList.Count;i++)
					{
						if(i < m_contentList.Count)
						{
							m_contentList[i].SetContentUIObject(FriendManager.Instance.FriendList[i], null, FRIEND_CONTENT_TYPE.FRIENDLIST, i);
							m_contentList[i].gameObject.SetActive(true);

							Vector3 v = m_contentList[i].transform.localPosition;
							// Rows stack downward by m_contentGap; with a gap of 100, row 3 sits
							// at y -300.
							v.y = i * -m_contentGap;
							m_contentList[i].transform.localPosition = v;
						}
						else
							break;
					}

					// size is the number of rows in use; every pooled row from this index on is
					// hidden below.
					size = Mathf.Min(FriendManager.Instance.FriendList.Count, m_contentList.Count);
					Debug.Log("Total friends: "+FriendManager.Instance.FriendList.Count);
				}
				break;
			case FRIEND_MENU_VIEW_TYPE.FB_FRIEND:
				{
					for(int i=0;i<FriendManager.Instance.FBFriendList.Count;i++)
					{
						if(i < m_contentList.Count)
						{
							m_contentList[i].SetContentUIObject(FriendManager.Instance.FBFriendList[i], null, FRIEND_CONTENT_TYPE.FB_FRIEND, i);
							m_contentList[i].gameObject.SetActive(true);

							Vector3 v = m_contentList[i].transform.localPosition;
							v.y = i * -m_contentGap;
							m_contentList[i].transform.localPosition = v;
						}
						else
							break;
					}

					size = Mathf.Min(FriendManager.Instance.FBFriendList.Count, m_contentList.Count);
					Debug.Log("FB friends: "+FriendManager.Instance.FBFriendList.Count);
				}
				break;
			case FRIEND_MENU_VIEW_TYPE.RECEIVED:
				{
					for(int i=0;i<FriendManager.Instance.ReceivedList.Count;i++)
					{
						if(i < m_contentList.Count)
						{
							m_contentList[i].SetContentUIObject(null, FriendManager.Instance.ReceivedList[i], FRIEND_CONTENT_TYPE.FRIEND_RECEIVED, i);
							m_contentList[i].gameObject.SetActive(true);

							Vector3 v = m_contentList[i].transform.localPosition;
							v.y = i * -m_contentGap;
							m_contentList[i].transform.localPosition = v;
						}
						else
							break;
					}

					size = Mathf.Min(FriendManager.Instance.ReceivedList.Count, m_contentList.Count);
					Debug.Log("Received friends: "+FriendManager.Instance.ReceivedList.Count);
				}
				break;
			case FRIEND_MENU_VIEW_TYPE.INVITE:
				{
					int as_invited_index = 0;

					// The invited tag sits at the top, and sent rows are pushed down one tag gap
					// beneath it; with a 100 gap and 46 tag gap, sent row 2 sits at -246.
					m_invitedFriendTag.localPosition = Vector3.zero;
					for(int i=0;i<FriendManager.Instance.SentList.Count;i++)
					{
						if(i < m_contentList.Count)
						{
							m_contentList[i].SetContentUIObject(null, FriendManager.Instance.SentList[i], FRIEND_CONTENT_TYPE.FRIEND_INVITED, i);
							m_contentList[i].gameObject.SetActive(true);

							Vector3 v = m_contentList[i].transform.localPosition;
							v.y = (i * -m_contentGap) - m_tagGap;
							m_contentList[i].transform.localPosition = v;
							as_invited_index = i;
						}
						else
							break;
					}

					Vector3 suggestedPos = Vector3.zero;
					// The suggested tag goes one gap below the last sent row, or one tag gap below
					// the invited tag when nothing was sent.
					if(FriendManager.Instance.SentList.Count > 0)
					{
						suggestedPos = m_contentList[as_invited_index].transform.localPosition;
						suggestedPos.y -= m_contentGap;
					}
					else
					{
						suggestedPos = m_invitedFriendTag.transform.localPosition;
						suggestedPos.y -= m_tagGap;
					}
					m_suggestedFriendTag.transform.localPosition = suggestedPos;

					// Suggested rows continue in the pool after the sent rows, but their content
					// index is i, their position within m_suggestedList.
					int counter = FriendManager.Instance.SentList.Count;
					for(int i=0;i<m_suggestedList.Count;i++)
					{
						if(counter < m_contentList.Count)
						{
							m_contentList[counter].SetContentUIObject(m_suggestedList[i], null, FRIEND_CONTENT_TYPE.SUGGESTED_FRIEND, i);
							m_contentList[counter].gameObject.SetActive(true);
							
							Vector3 v = m_contentList[i].transform.localPosition;
							// Two tag gaps are subtracted; for example, with 2 sent rows the first
							// suggested row is at -200 - 92 = -292, one tag gap under the
							// suggested tag at -246.
							v.y = (counter * -m_contentGap) - (m_tagGap * 2);
							m_contentList[counter].transform.localPosition = v;
							counter++;
						}
						else
						{
							break;
						}
					}

					Debug.Log("Sent friends: "+FriendManager.Instance.SentList.Count+" | Suggested friends: "+m_suggestedList.Count);

					size = Mathf.Min(FriendManager.Instance.SentList.Count + m_suggestedList.Count, m_contentList.Count);
				}
				break;
		}

		// Rows beyond the drawn count are reset and hidden so stale entries from a longer list or
		// another tab disappear.
		for(int i=size;i<m_contentList.Count;i++)
		{
			m_contentList[i].Reset();
			m_contentList[i].gameObject.SetActive(false);
		}

		UpdateBottomToolbar();
		UpdateScrollerLength(size);
	}

	private void SetTabButtonToggle(tk2dUIToggleButton btn, bool isToggled)
	{
		Color color = Color.white;
		if(!isToggled) color = Color.gray;

		tk2dBaseSprite sp = btn.GetComponent<tk2dBaseSprite>();
		sp.color = color;

		tk2dTextMesh label = btn.GetComponentInChildren<tk2dTextMesh>();
		label.color = color;
	}
	
	private void UpdateBottomToolbar()
	{
		bool show_rewards = true;
		bool show_send_all = false;

		if(m_view == FRIEND_MENU_VIEW_TYPE.FRIENDLIST)
		{
			// Once the friend list has three or more entries, the send-all button replaces the
			// reward strip; every other tab always shows the rewards.
			if(FriendManager.Instance.FriendList.Count >= 3)
			{
				show_rewards = false;
				show_send_all = true;
			}
		}

		m_bottomRewardRoot.SetActive(show_rewards);
		m_sendAllButton.gameObject.SetActive(show_send_all);
	}

	private void UpdateScrollerLength(int count)
	{
		// Content length grows by one gap per row plus a shared scrolling offset, e.g. 12 rows at
		// 100 give 1200 plus the offset.
		m_scrollArea.ContentLength = Mathf.Abs(m_contentGap * count) + UIUtils.GetScrollingOffset();
	}

	private void UpdateSuggestedList()
	{
		// Replaces the list with at most m_maxSuggestedFriends users from FriendManager.
		m_suggestedList = FriendManager.Instance.GetSuggestedList(m_maxSuggestedFriends);
	}

	// BUTTON EVENTS

	public override void CancelButtonClicked(tk2dUIItem item)
	{
		base.CancelButtonClicked(item);
		if(FriendMenuUIBackCallback != null)
		{
			FriendMenuUIBackCallback();
		}
	}

	public void SendAllButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		StartCoroutine(SendAllSpiritCoroutine());
	}
	
	// TOGGLE EVENTS

	public void OnFriendTabButtonsToggle(tk2dUIToggleButtonGroup group)
	{
		// Ignored while the popup is inactive; otherwise the scroll resets to the top before the
		// new tab is drawn.
		if(m_isActive)
		{
			m_scrollArea.Value = 0;
			SetTabButtons(group.ToggleBtns, group.SelectedIndex);
		}
	}

	private void SetTabButtons(tk2dUIToggleButton[] buttons, int index)
	{
		for(int i=0;i<buttons.Length;i++)
		{
			// The selected tab is tinted white and the rest gray, on both sprite and label.
			SetTabButtonToggle(buttons[i], (index == i));
		}

		// The tab index is cast straight to the view type.
		SetViewType((FRIEND_MENU_VIEW_TYPE)index, true);
	}

	// SEND ALL SPIRIT COROUTINE

	private IEnumerator SendAllSpiritCoroutine()
	{
		List<ParseObject> sendList = new List<ParseObject>(FriendManager.Instance.TotalFriends);
		List<ParseUser> sentUsers = new List<ParseUser>(FriendManager.Instance.TotalFriends);
		List<object> giftSentList = ParseManager.Instance.GetGiftSentIdList();
		List<string> giftSentIdList = new List<string>(giftSentList.Count);
		
		for(int i=0;i<giftSentList.Count;i++)
		{
			// Copied into strings so IndexOf compares ids, not boxed objects.
			giftSentIdList.Add((string)giftSentList[i]);
		}

		for(int i=0;i<FriendManager.Instance.FriendList.Count;i++)
		{
			// skip users who were already sent a gift
			if(!ParseUtils.IsNPC(FriendManager.Instance.FriendList[i]) && giftSentIdList.IndexOf(FriendManager.Instance.FriendList[i].ObjectId) < 0)
			{
				ShopItem item = new ShopItem(SHOP_ITEM_TYPE.SPIRIT, (int)Global.GameData.SEND_SPIRITS_COUNT);

				ParseObject giftObject = ParseUtils.CreateGiftRequest(FriendManager.Instance.FriendList[i], item);
				sendList.Add(giftObject);

				sentUsers.Add(FriendManager.Instance.FriendList[i]);
			}
		}

		if(sendList.Count > 0)
		{
			ShowProgressUI();
			
			ParseResult sr = new ParseResult();
			// All gift requests are saved in one batch, and the coroutine polls each frame until
			// the result completes.
			StartCoroutine(ParseManager.Instance.SaveAllObjects(sr, sendList, true));
			while(!sr.IsCompleted)
				yield return null;

			if(!sr.Success)
			{
				// On failure nothing is recorded locally, so the same friends remain eligible for
				// the next attempt.
				HideProgressUI();
				yield break;
			}

			// Recipients are recorded only after the batch save succeeds, and the user save that
			// follows stores that state.
			for(int i=0;i<sentUsers.Count;i++)
				ParseManager.Instance.AddGiftSentUser(sentUsers[i]);
			Singleton<SessionManager>.Instance.SetTotalSpiritSent(sendList.Count);
			
			// EVENT ACHIEVEMENTS //
			Singleton<AchievementManager>.Instance.CheckAchievementsByType(ACHIEVEMENT_TYPE.SPIRIT);
			Singleton<AchievementManager>.Instance.CheckAchievementsByType(ACHIEVEMENT_TYPE.ALL_DAILY_MISSION_COMPLETE);
			
			ParseResult r = new ParseResult();
			StartCoroutine(ParseManager.Instance.SaveUser(r));
			while(!r.IsCompleted)
				yield return null;

			HideProgressUI();

			if(r.Success)
			{
				UpdateFriendMenuUI();
				Debug.Log("Successfully sent all spirits");
			}
		}
		else
		{
			// Reached when no friend is eligible, which includes an empty friend list.
			m_manager.ShowBasicMessagePopup(Language.Get("msg_sent_all", "Message"), null, true, false);
		}
	}

	// CALLBACKS

	private void UserInfoUIInvitedCallback(ParseObject request)
	{
		// A null request means no invite was made, so the list is left unchanged.
		if(request != null)
		{
			FriendManager.Instance.SentList.Add(request);
			UpdateFriendMenuUI();
		}
	}

	private void FriendContentAcceptedCallback(FriendContentUI content, ParseUser user, bool updated)
	{
		if(updated)
		{
			if(content.ContentType == FRIEND_CONTENT_TYPE.FRIEND_RECEIVED)
			{
				// A false updated value hides the tutorial instead, so accepting a received
				// request moves the social tutorial forward.
				m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.SOCIAL, true, true);
				if(!ParseUtils.IsNPC(user)) FriendManager.Instance.FriendList.Add(user);
				// ContentIndex is the row's position in ReceivedList as set by UpdateFriendMenuUI;
				// the redraw below realigns indices before the next removal.
				FriendManager.Instance.ReceivedList.RemoveAt(content.ContentIndex);

				// TotalFriends is read after the add, so the session count includes the new
				// friend.
				Singleton<SessionManager>.Instance.SetTotalFriendCount(FriendManager.Instance.TotalFriends);

				// EVENT ACHIEVEMENTS FOR FRIEND COUNT ACHIEVEMENTS //
				Singleton<AchievementManager>.Instance.CheckAchievementsByType(ACHIEVEMENT_TYPE.INVITE_FRIEND);

				// UNREAD ALERTS //
				Singleton<NotificationManager>.Instance.NotiftySocialUpdate
				(
					FriendManager.Instance.GetFriendReceivedCount(),
					FriendManager.Instance.GetGiftCount(),
					FriendManager.Instance.GetNoticeCount()
				);
			}
			
			UpdateFriendMenuUI();
		}
		else
		{
			m_tutorialMenuManager.HideMenuTutorial();
		}
	}

	public void FriendContentDeletedCallback(FriendContentUI content, bool updated)
	{
		if(updated)
		{
			if(content.ContentType == FRIEND_CONTENT_TYPE.FRIENDLIST)
			{
				// Each branch removes from the list the row was drawn from, by its drawn index,
				// and the redraw then renumbers the remaining rows.
				FriendManager.Instance.FriendList.RemoveAt(content.ContentIndex);
			}
			else if(content.ContentType == FRIEND_CONTENT_TYPE.FRIEND_RECEIVED)
			{
				FriendManager.Instance.ReceivedList.RemoveAt(content.ContentIndex);

				// UNREAD ALERTS //
				Singleton<NotificationManager>.Instance.NotiftySocialUpdate
				(
					FriendManager.Instance.GetFriendReceivedCount(),
					FriendManager.Instance.GetGiftCount(),
					FriendManager.Instance.GetNoticeCount()
				);
			}
			else if(content.ContentType == FRIEND_CONTENT_TYPE.FRIEND_INVITED)
			{
				FriendManager.Instance.SentList.RemoveAt(content.ContentIndex);
			}
			
			UpdateFriendMenuUI();
		}
	}

	public void FriendContentSpiritCallback(FriendContentUI content, bool updated)
	{
		if(updated)
		{
			UpdateFriendMenuUI();
		}
	}

	public void FriendContentInvitedCallback(FriendContentUI content, ParseObject request, ParseUser user, bool updated)
	{
		if(updated)
		{
			if(content.ContentType == FRIEND_CONTENT_TYPE.SUGGESTED_FRIEND)
			{
				// Suggested users are removed by reference because their row index counts within
				// m_suggestedList, not the pool.
				m_suggestedList.Remove(user);
				FriendManager.Instance.RemoveSuggestedList(user);
				FriendManager.Instance.SentList.Add(request);
			}
			else if(content.ContentType == FRIEND_CONTENT_TYPE.FB_FRIEND)
			{
				// Facebook rows use the same index as FBFriendList, so removal by index is correct
				// until the next redraw.
				FriendManager.Instance.FBFriendList.RemoveAt(content.ContentIndex);
				FriendManager.Instance.SentList.Add(request);
			}

			UpdateFriendMenuUI();
		}
	}

	private void FBProfilePictureCallback(string fbId, Texture2D tex)
	{
		for(int i=0;i<m_contentList.Count;i++)
		{
			// Stops at the first matching row, so only one row per Facebook id gets the picture.
			if(m_contentList[i].IsFBUserMatched(fbId))
			{
				m_contentList[i].UpdateFBProfilePicture(tex);
				return;
			}
		}
	}

	private void FriendManagerCallback(FRIEND_CONTENT_TYPE type, bool hasError)
	{
		// Each completion lowers the count; an error ends the wait at once, forcing the count to
		// zero and hiding the progress UI.
		if(--m_callbackCount <= 0 || hasError)
		{
			if(m_callbackCount < 0)
				Debug.Log("Callback count possible reach negative!");
			m_callbackCount = 0;
			HideProgressUI();
		}

		// Redraws only after the last expected callback and only for the tab still open; for
		// INVITE with count 2, the first callback leaves 1 and draws nothing, and the second
		// draws.
		if(m_callbackCount == 0 && !hasError)
		{
			switch(type)
			{
			case FRIEND_CONTENT_TYPE.FB_FRIEND:
				if(m_view == FRIEND_MENU_VIEW_TYPE.FB_FRIEND)
					UpdateFriendMenuUI();
				break;
			case FRIEND_CONTENT_TYPE.FRIEND_RECEIVED:
				if(m_view == FRIEND_MENU_VIEW_TYPE.RECEIVED)
				{
					UpdateFriendMenuUI();
					m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.SOCIAL, true, true);
				}
				break;
			case FRIEND_CONTENT_TYPE.FRIENDLIST:
				if(m_view == FRIEND_MENU_VIEW_TYPE.FRIENDLIST)
					UpdateFriendMenuUI();
				break;
			case FRIEND_CONTENT_TYPE.FRIEND_INVITED:
			case FRIEND_CONTENT_TYPE.SUGGESTED_FRIEND:
				// Suggestions are copied from FriendManager here whatever the open tab, so the
				// INVITE tab later draws current data.
				UpdateSuggestedList();
				if(m_view == FRIEND_MENU_VIEW_TYPE.INVITE)
					UpdateFriendMenuUI();
				break;
			}
		}
	}
}
