/*
 * Drives the guild popup, a tabbed screen whose views (own guild or guild suggestions, search,
 * deck, chest) are switched by SetViewType from the tab group. Awake builds fixed pools of row and
 * card objects once. Every refresh fills the first N pooled items from GuildManager lists, hides
 * the rest, and sizes the scroll area from the visible count. PopupAboutToShow subscribes to
 * GuildManager update events and starts InitPopupGuildUI, which loads guild state in order before
 * showing the guild view; PopupAboutToHide unsubscribes and clears the per-view fetched flags.
 * Server work runs as coroutines that start a query, poll its result until IsCompleted, and
 * bracket the wait with the shared progress overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Parse;
using UnityEngine;
using UnityEngine.UI;

public class PopupGuildUI : PopupUIBase
{
	/// <summary>
	/// Passed with the 315-unit card row height to UIUtils.GetScrollingRowIndex when turning the
	/// deck scroll position into a first visible row.
	/// </summary>
	private const float CARD_OFFSCREEN_Y = -50;
	[Header("General")]
	public static float m_scrollContentOffsetY            = -100;
	/// <summary>
	/// Extra top offset used only in the member scroll area, where join requests and member rows
	/// share one container.
	/// </summary>
	public float m_scrollContentInitialOffsetY            = -30;
	/// <summary>
	/// Size of the suggested-guild pool, and the page size RefreshGuildButtonClicked uses to step
	/// through the suggestion list.
	/// </summary>
	public int m_maxSuggestedGuildCount                   = 20;
	/// <summary>
	/// Used as a horizontal shift: the current chest reward moves this far left when the next
	/// reward is shown beside it (see UpdateGuildChest).
	/// </summary>
	public float m_chestRewardContentOffsetY              = 150.0f;
	
	[Header("Prefabs")]
	public GameObject m_guildContentPrefab                = null;
	public GameObject m_guildUserContentPrefab            = null;
	public GameObject m_guildRequestPrefab                = null;
	public GameObject m_guildCardPrefab                   = null;
	/// <summary>
	/// Its SelectedIndex is cast directly to GUILD_MENU_VIEW_TYPE in SetTabButtons, so the tab
	/// order must follow that enum's values.
	/// </summary>
	public tk2dUIToggleButtonGroup m_guildTabGroup        = null;
	
	[Header("Create Guild View")]
	public GameObject m_createGuildView                   = null;
	public tk2dUIScrollableArea m_guildScrollArea         = null;
	
	[Header("My Guild View")]
	public GameObject m_myGuildView                       = null;
	public GuildAvatarUI m_avatarUI                       = null;
	public Text m_nameLabel                               = null;
	public Text m_descLabel                               = null;
	public tk2dTextMesh m_memberLabel                     = null;
	public tk2dBaseSprite m_tierIcon                      = null;
	public tk2dTextMesh m_tierExpLabel                    = null;
	public tk2dTextMesh m_scoreLabel                      = null;
	public tk2dClippedSprite m_tierBar                    = null;
	
	public GuildContributionBar m_killContributionBar     = null;
	public GameObject m_myKillContent                     = null;
	public tk2dTextMesh m_myKillDescLabel                 = null;
	public tk2dTextMesh m_myKillRewardLabel               = null;

	public GuildContributionBar m_coinContributionBar     = null;
	public GameObject m_myCoinContent                     = null;
	public tk2dTextMesh m_myCoinDescLabel                 = null;
	public tk2dTextMesh m_myCoinRewardLabel               = null;
	
	public tk2dUIScrollableArea m_memberScrollArea        = null;
	public tk2dTextMesh m_rewardCountLabel                = null;
	
	public GameObject m_contributonContent                = null;
	public tk2dTextMesh m_msgLabel                        = null;
	public tk2dTextMesh m_timerLabel                      = null;
	/// <summary>
	/// Highlight marker that is reparented onto the current user's row in the member list.
	/// </summary>
	public Transform m_selectedUserContent                = null;
	
	[Header("Search View")]
	public GameObject m_searchView                        = null;
	public tk2dUITextInput m_searchInput                  = null;
	/// <summary>
	/// Highlight marker moved onto whichever search or friend result contains the current user.
	/// </summary>
	public GameObject m_selectedGuildContent              = null;
	public tk2dUIScrollableArea m_friendScrollArea        = null;
	public tk2dTextMesh m_searchTagLabel                  = null;
	
	[Header("Deck View")]
	public GameObject m_deckView                          = null;
	public tk2dTextMesh m_deckInstructionLabel            = null;
	/// <summary>
	/// Filled leader first, then deputies, then warriors, with every slot after the last filled one
	/// cleared.
	/// </summary>
	public GuildDeckSlot[] m_deckSlots                    = null;
	public tk2dUIScrollableArea m_deckScrollArea          = null;
	
	[Header("Chest View")]
	public GameObject m_chestView                         = null;
	public GameObject m_chestRoot                         = null;
	public GuildChestUI m_chestUI                         = null;
	public tk2dUIItem m_claimButton                       = null;
	public tk2dTextMesh m_chestNewLabel                   = null;
	public ParticleSystem m_chestNewParticle              = null;

	public GuildChestRewardContentUI m_currChestRewardContent    = null;
	public GuildChestRewardContentUI m_nextChestRewardContent    = null;
	public GuildChestRewardContentUI m_yourChestRewardContent    = null;
	public GameObject m_nextClaimContent                  = null;
	public tk2dTextMesh m_nextClaimLabel                  = null;
	public tk2dBaseSprite m_chestNotificator              = null;

	[Header("Other")]
	public tk2dUIItem m_shareButton                       = null;
	public tk2dUIItem m_chatButton                        = null;
	public tk2dUIItem m_helpButton                        = null;
	public tk2dUIItem m_rankButton                        = null;
	public CountdownTimer m_countdownTimer                = null;
	public GameObject m_chatNotificator                   = null;
	public tk2dTextMesh m_chatNotificatorCount            = null;
	public GameObject m_inviteNotificator                 = null;
	public tk2dTextMesh m_inviteNotificatorCount          = null;

	/// <summary>
	/// Pools built once in Awake and reused. Refresh methods activate the leading entries that have
	/// data and deactivate the rest, so each pool's size caps how many rows can appear.
	/// </summary>
	private List<GuildContentUI> m_guildContentList       = null;
	private List<GuildUserContentUI> m_userContentList    = null;
	private List<GuildRequestContentUI> m_joinRequestContentList = null;
	private List<GuildContentUI> m_friendGuildContentList = null;
	private List<PowerCard> m_guildCardList               = null;
	
	/// <summary>
	/// Cached content container of the deck scroller; the 12 pooled cards live under it and are
	/// repositioned as rows scroll.
	/// </summary>
	private Transform m_deckScrollRoot                    = null;
	/// <summary>
	/// First data row currently shown by the card pool. UpdateCardRowIndex lays out cards again
	/// only when the scrolled row differs from this value.
	/// </summary>
	private int m_guildCardRowIndex                      = 0;
	
	/// <summary>
	/// Index into GuildManager.SuggestedGuildList of the first suggestion shown, advanced one page
	/// at a time.
	/// </summary>
	private int m_suggestedGuildStartIndex               = 0;
	
	/// <summary>
	/// Current view. Update callbacks check it so that only the visible view is rebuilt.
	/// </summary>
	private GUILD_MENU_VIEW_TYPE m_view                  = GUILD_MENU_VIEW_TYPE.GUILD;
	
	/// <summary>
	/// The player's inventory cards, reloaded and sorted on every show. The deck grid and the guild
	/// card assignment both read this list by index.
	/// </summary>
	private List<PowerCardData> m_cardDataList           = null;

	/// <summary>
	/// ResetCache sets these to false on hide. While a flag is false, opening the matching view
	/// starts its fetch.
	/// </summary>
	private bool m_updatedSearchView                     = false;
	private bool m_updatedDeckView                       = false;
	private bool m_updateChestView                       = false;

	/// <summary>
	/// Builds every pool at its starting position and wires each item's events to this popup's
	/// handlers. Request rows and member rows are parented to the same member scroll container and
	/// both start from the initial offset. UpdateGuildMemberContentList later moves member rows
	/// below the visible requests.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		// Guild Content List
		m_guildContentList              = new List<GuildContentUI>(m_maxSuggestedGuildCount);
		// Twenty suggestion rows by default, each 100 units below the previous one, so row 3 sits
		// at y = -300.
		for(int i = 0; i < m_maxSuggestedGuildCount; ++i)
		{
			var obj               = (GameObject)Instantiate(m_guildContentPrefab, Vector3.zero, Quaternion.identity);
			obj.transform.parent  = m_guildScrollArea.contentContainer.transform;
			obj.transform.localPosition = GetScrollerContentPosition(i);	
			var uiItem            = obj.GetComponent<tk2dUIItem> ();
			uiItem.OnClickUIItem  += OnGuildContentClicked;
			var content           = obj.GetComponent<GuildContentUI> ();
			m_guildContentList.Add(content);
		}
		
		// Guild Request List
		m_joinRequestContentList      = new List<GuildRequestContentUI>(10);
		for(int i = 0; i < 10; ++i)
		{
			var obj               = (GameObject)Instantiate(m_guildRequestPrefab, Vector3.zero, Quaternion.identity);
			obj.transform.parent  = m_memberScrollArea.contentContainer.transform;
			// With the defaults, request row 2 starts at y = 2 * -100 + -30 = -230.
			obj.transform.localPosition = GetScrollerContentPosition(i, m_scrollContentInitialOffsetY);
			var uiItem            = obj.GetComponent<tk2dUIItem> ();
			uiItem.OnClickUIItem  += OnGuildRequestContentClicked;
			var content           = obj.GetComponent<GuildRequestContentUI> ();
			content.OnAcceptRequestCallback += OnAcceptRequestCallback;
			content.OnRejectRequestCallback += OnRejectRequestCallback;
			m_joinRequestContentList.Add(content);
		}

		// Guild User List
		m_userContentList             = new List<GuildUserContentUI>(50);
		for(int i = 0; i < 50; ++i)
		{
			var obj               = (GameObject)Instantiate(m_guildUserContentPrefab, Vector3.zero, Quaternion.identity);
			obj.transform.parent  = m_memberScrollArea.contentContainer.transform;
			obj.transform.localPosition = GetScrollerContentPosition(i, m_scrollContentInitialOffsetY);
			var uiItem            = obj.GetComponent<tk2dUIItem> ();
			uiItem.OnClickUIItem  += OnGuildUserContentClicked;
			var content           = obj.GetComponent<GuildUserContentUI> ();
			m_userContentList.Add(content);
		}
		
		m_friendGuildContentList      = new List<GuildContentUI>(50);
		for(int i = 0; i < 50; ++i)
		{
			var obj               = (GameObject)Instantiate(m_guildContentPrefab, Vector3.zero, Quaternion.identity);
			obj.transform.parent  = m_friendScrollArea.contentContainer.transform;
			obj.transform.localPosition = GetScrollerContentPosition(i, 0.0f);	
			var uiItem            = obj.GetComponent<tk2dUIItem> ();
			uiItem.OnClickUIItem  += OnGuildContentClicked;
			var content           = obj.GetComponent<GuildContentUI> ();
			m_friendGuildContentList.Add(content);
		}

		// Deck View
		m_deckScrollRoot              = m_deckScrollArea.contentContainer.transform; 
		// Twelve cards cover three rows of four; UpdateCardsPosition recycles them as the deck
		// scrolls.
		m_guildCardList = new List<PowerCard>(12);
		for(int i = 0; i < 12; ++i)
		{
			var obj               = (GameObject)Instantiate (m_guildCardPrefab, Vector3.zero, Quaternion.identity);
			obj.transform.parent  = m_deckScrollRoot;
			var item              = obj.GetComponent<tk2dUIItem>();
			// Press and release scale the card for feedback; a click opens the card preview.
			item.OnDownUIItem     += OnMyCardDown;
			item.OnUpUIItem       += OnMyCardUp;
			item.OnClickUIItem    += OnMyCardClicked;

			var card              = obj.GetComponent<PowerCard>();
			m_guildCardList.Add(card);
		}

		// Deck Content List
		for(int i = 0; i < m_deckSlots.Length; ++i)
		{
			m_deckSlots[i].OnGuildDeckSlotClicked += OnGuildDeckSlotClicked;
		}
		
		// Contribution tooltips start hidden and are opened only by the contribution buttons.
		m_myCoinContent.SetActive(false);
		m_myKillContent.SetActive(false);
		// Timer ticks rewrite the grace-period label set up in UpdateMyGuildInfo.
		m_countdownTimer.CountdownTimerCallback += OnCountdownTimerCallback;
	}
	
	/// <summary>
	/// While the popup is active, any primary mouse press closes both contribution tooltips, so a
	/// tap anywhere dismisses them.
	/// </summary>
	private void LateUpdate()
	{
		if(m_isActive)
		{
			if(Input.GetMouseButtonDown(0))
			{
				if(m_myCoinContent.activeSelf)
				{
					m_myCoinContent.SetActive(false);
				}
				if(m_myKillContent.activeSelf)
				{
					m_myKillContent.SetActive(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Registers for GuildManager events before the async init starts, so updates that arrive
	/// during loading still reach this popup. User updates share the guild handler. Inventory cards
	/// are reloaded and sorted each time, the deck scroller length is set from their count, and the
	/// notification and reward badges stay hidden until their queries report.
	/// </summary>
	public override void PopupAboutToShow()
	{
		base.PopupAboutToShow ();
		GuildManager.Instance.OnGuildUpdatedCallback       += OnGuildUpdatedCallback;
		GuildManager.Instance.OnUserUpdatedCallback        += OnGuildUpdatedCallback;
		GuildManager.Instance.OnMemberUpdatedCallback      += OnMemberUpdatedCallback;
		GuildManager.Instance.OnSpecialMemberUpdatedCallback 
		                                                   += OnSpecialMemberUpdatedCallback;
		GuildManager.Instance.OnJoinRequestUpdatedCallback += OnJoinRequestUpdatedCallback;
		GuildManager.Instance.OnGuildRewardsUpdatedCallback += OnGuildRewardsUpdatedCallback;
		GuildManager.Instance.OnFriendGuildsUpdatedCallback += OnFriendGuildsUpdatedCallback;
		
		m_rewardCountLabel.transform.parent.gameObject.SetActive (false);
		
		m_cardDataList                 = ParseManager.Instance.GetInventoryCardList();
		SortCardList();
		m_deckScrollArea.ContentLength = CalculateDeckScrollerContentLength(m_cardDataList.Count);
		// Resets the tab strip to the first tab, the guild view.
		m_guildTabGroup.SelectedIndex  = 0;

		m_chatNotificator.gameObject.SetActive(false);
		m_inviteNotificator.gameObject.SetActive(false);
		m_chestNotificator.gameObject.SetActive(false);
		
		// Loading continues asynchronously; the guild views stay hidden until InitPopupGuildUI
		// finishes.
		StartCoroutine(InitPopupGuildUI());
	}

	/// <summary>
	/// Removes each subscription made in PopupAboutToShow and clears the view flags, so the next
	/// show fetches search, deck and chest data again.
	/// </summary>
	public override void PopupAboutToHide()
	{
		base.PopupAboutToHide ();
		GuildManager.Instance.OnGuildUpdatedCallback       -= OnGuildUpdatedCallback;
		GuildManager.Instance.OnUserUpdatedCallback        -= OnGuildUpdatedCallback;
		GuildManager.Instance.OnMemberUpdatedCallback      -= OnMemberUpdatedCallback;
		GuildManager.Instance.OnSpecialMemberUpdatedCallback 
		                                                   -= OnSpecialMemberUpdatedCallback;
		GuildManager.Instance.OnJoinRequestUpdatedCallback -= OnJoinRequestUpdatedCallback;
		GuildManager.Instance.OnGuildRewardsUpdatedCallback -= OnGuildRewardsUpdatedCallback;
		GuildManager.Instance.OnFriendGuildsUpdatedCallback -= OnFriendGuildsUpdatedCallback;
		ResetCache();
	}

	/* OVERRIDE METHODS END */

	private void ResetCache()
	{
		m_updatedSearchView = false;
		m_updatedDeckView = false;
		m_updateChestView = false;
	}

	/// <summary>
	/// Dims an unselected tab to gray and restores a selected one to white, applying the colour to
	/// the button sprite and its child label.
	/// </summary>
	private void SetTabButtonToggle(tk2dUIToggleButton btn, bool isToggled) 
	{
		Color color = Color.white;
		if(!isToggled)
		{
			color   = Color.gray;
		}
		tk2dBaseSprite sprite = btn.GetComponent<tk2dBaseSprite>();
		sprite.color = color;
		tk2dTextMesh text = btn.GetComponentInChildren<tk2dTextMesh>();
		text.color = color;
	}
	
	/// <summary>
	/// true shows the own-guild view with share and chat buttons, or, for a player without a guild,
	/// the create view with suggestions. false hides both. Showing always rebuilds the content from
	/// GuildManager's current data.
	/// </summary>
	private void SetGuildViewVisible(bool value)
	{
		if(value)
		{
			if(GuildManager.Instance.GetHasGuild())
			{
				m_shareButton.gameObject.SetActive(true);
				m_chatButton.gameObject.SetActive(true);
				
				m_createGuildView.SetActive(false);
				m_myGuildView.SetActive(true);
				UpdateMyGuildInfo();
				UpdateGuildMemberContentList();
			}
			else
			{
				m_shareButton.gameObject.SetActive(false);
				m_chatButton.gameObject.SetActive(false);

				m_createGuildView.SetActive(true);
				m_myGuildView.SetActive(false);
				UpdateSuggestedGuildContentList();
			}
		}
		else
		{
			m_createGuildView.SetActive(false);
			m_myGuildView.SetActive(false);
		}
	}
	
	/// <summary>
	/// Activates the object for the chosen view and records the view in m_view. Deck and chest need
	/// a guild; without one, the shared instruction label explains this instead of showing the
	/// view. Search, deck and chest start their server fetch only while their flag is false. The
	/// fetched data reaches the screen through the GuildManager callbacks or through the coroutine
	/// itself.
	/// </summary>
	public void SetViewType(GUILD_MENU_VIEW_TYPE type)
	{
		m_view = type;
		switch(type)
		{
			case GUILD_MENU_VIEW_TYPE.GUILD:
				SetGuildViewVisible(true);
				m_searchView.SetActive(false);
				m_deckView.SetActive(false);
				m_chestView.SetActive(false);

				m_deckInstructionLabel.gameObject.SetActive(false);
				break;
			case GUILD_MENU_VIEW_TYPE.SEARCH:
				SetGuildViewVisible(false);
				m_searchView.SetActive(true);
				m_deckView.SetActive(false);
				m_chestView.SetActive(false);

				m_deckInstructionLabel.gameObject.SetActive(false);

				if(!m_updatedSearchView)
				{
					UpdateFriendGuildContentList();
					StartCoroutine(FetchFriendGuilds());
				}
				break;
			case GUILD_MENU_VIEW_TYPE.DECK:
				SetGuildViewVisible(false);
				m_searchView.SetActive(false);
				m_chestView.SetActive(false);

				if(GuildManager.Instance.GetHasGuild())
				{
					m_deckView.SetActive(true);
					m_deckInstructionLabel.gameObject.SetActive(false);
					if(!m_updatedDeckView)
					{
						// Scrolls to the top and lays out row 0 before the deck data arrives.
						m_deckScrollArea.Value = 0;
						UpdateCardsPosition(0);
						StartCoroutine(FetchGuildDeck());
					}
				}
				else
				{
					m_deckInstructionLabel.gameObject.SetActive(true);
					m_deckInstructionLabel.text = Language.Get("ui_guild_deck_instruction", "Common");
					m_deckView.SetActive(false);
				}
				break;
			case GUILD_MENU_VIEW_TYPE.CHEST:
				SetGuildViewVisible(false);
				m_searchView.SetActive(false);
				m_deckView.SetActive(false);
				if(GuildManager.Instance.GetHasGuild())
				{
					m_chestView.SetActive(true);
					m_deckInstructionLabel.gameObject.SetActive(false);

					if(!m_updateChestView)
					{
						// The chest root stays hidden until FetchGuildChest succeeds and
						// UpdateGuildChest reactivates it.
						m_chestRoot.SetActive(false);
						m_chestUI.ResetChest();
						m_chestNewLabel.gameObject.SetActive(false);
						StartCoroutine(FetchGuildChest(true));
					}
				}
				else
				{
					m_deckInstructionLabel.gameObject.SetActive(true);
					m_deckInstructionLabel.text = Language.Get("ui_guild_chest_instruction", "Common");
					m_chestView.SetActive(false);
				}
				break;
		}
	}
	
	/// <summary>
	/// Fills the own-guild header from GuildManager.Guild, and does nothing when that is null.
	/// </summary>
	private void UpdateMyGuildInfo()
	{
		if(GuildManager.Instance.Guild != null)
		{
			int tierLevel = GuildUtils.GetGuildTier(GuildManager.Instance.Guild);
			m_tierIcon.SetSprite(GuildUtils.GetGuildTierIconSpriteName(tierLevel));
			
			// Tier 1 is shown as the top tier, with a full bar and the localized max label. Other
			// tiers show progress: 300 exp against a requirement of 1200 gives a bar at 0.25 and
			// the label 300/1200.
			if(tierLevel != 1)
			{
				int tierExp = GuildUtils.GetGuildTierExp(GuildManager.Instance.Guild);
				float percentage = (float)tierExp / GuildManager.Instance.GetTierRequirement(tierLevel);
				UIUtils.SetClippedWidth(m_tierBar, percentage);
				m_tierExpLabel.text = tierExp.ToString() + "/"
					+ GuildManager.Instance.GetTierRequirement(tierLevel).ToString();
			}
			else
			{
				UIUtils.SetClippedWidth(m_tierBar, 1.0f);
				m_tierExpLabel.text = Language.Get("ui_max", "Common").ToUpper();
			}
			
			m_avatarUI.SetGuildAvatarUI(GuildUtils.GetGuildAvatar(GuildManager.Instance.Guild));
			m_nameLabel.text = GuildUtils.GetGuildName(GuildManager.Instance.Guild);
			m_descLabel.text = GuildUtils.GetGuildDescription(GuildManager.Instance.Guild);
			// The score is shown only when it belongs to the current week; otherwise the label
			// shows 0.
			if(GuildManager.Instance.IsThisWeekGuildScore(GuildManager.Instance.Guild))
			{
				m_scoreLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetGuildTotalScore(GuildManager.Instance.Guild));
			}
			else
			{
				m_scoreLabel.text = "0";
			}
			
			// Before the grace date the contribution panel is replaced by a message and a
			// countdown to that date. From the grace date on, contributions are summed.
			if(TimeManager.Instance.GetCurrentDate() >= GuildManager.Instance.GraceDate)
			{
				m_msgLabel.gameObject.SetActive(false);
				m_contributonContent.SetActive(true);
				
				int myCoinContribution = 0;
				int guildCoinContribution = 0;
				int myKillContribution = 0;
				int guildKillContribution = 0;
				int coinContributors = 0;
				int killContributors = 0;
				
				// Each member entry is a dictionary with id, coin and kill values. Totals add
				// every member, contributor counts include only members above zero, and the
				// player's own values come from the entry whose id matches. Members with coin 10,
				// 0 and 5, the player being the last, give my 5, guild 15, contributors 2.
				var userList                   = GuildUtils.GetGuildMemberList(GuildManager.Instance.Guild);
				for(int i = 0; i < userList.Count; ++i)
				{
					var user = (Dictionary<string, object>)userList[i];
					string userId = (string)user["id"];
					int userCoin = Convert.ToInt32(user["coin"]);
					int userKill = Convert.ToInt32(user["kill"]);
					
					if(ParseManager.Instance.GetUserId() == userId)
					{
						myCoinContribution = userCoin;
						myKillContribution = userKill;
					}
					
					guildCoinContribution += userCoin;
					guildKillContribution += userKill;
					
					if(userCoin > 0)
					{
						coinContributors++;
					}
					
					if(userKill > 0)
					{
						killContributors++;
					}
				}

				m_killContributionBar.SetContribution(myKillContribution, guildKillContribution, GuildManager.Instance.GetKillMissionRequirement());
				m_myKillDescLabel.text = string.Format("{0}: {1}\n{2}: {3}\n{4}: {5}",
				                                            Language.Get("ui_my_contribution", "Common"), myKillContribution.ToString(),
				                                            Language.Get("ui_guild_contribution", "Common"), guildKillContribution.ToString(),
				                                            Language.Get("ui_contributors", "Common"), killContributors.ToString());
				m_myKillRewardLabel.text = GuildManager.Instance.GetKillRewardCount().ToString() + " " +
					Language.Get("ui_rewards", "Common");

				m_coinContributionBar.SetContribution(myCoinContribution, guildCoinContribution, GuildManager.Instance.GetCoinMissionRequirement());
				m_myCoinDescLabel.text = string.Format("{0}: {1}\n{2}: {3}\n{4}: {5}",
				                                            Language.Get("ui_my_contribution", "Common"), myCoinContribution.ToString(),
				                                            Language.Get("ui_guild_contribution", "Common"), guildCoinContribution.ToString(),
				                                            Language.Get("ui_contributors", "Common"), coinContributors.ToString());
				m_myCoinRewardLabel.text = GuildManager.Instance.GetCoinRewardCount().ToString() + " " +
					Language.Get("ui_rewards", "Common");
			}
			else
			{
				m_msgLabel.gameObject.SetActive(true);
				m_contributonContent.SetActive(false);
				m_countdownTimer.InitTimer(TimeManager.Instance.GetCurrentDate(), GuildManager.Instance.GraceDate);
				m_timerLabel.text = m_countdownTimer.ToString();
			}
		}
	}
	
	/// <summary>
	/// Shows one page of suggestions starting at m_suggestedGuildStartIndex. With 45 suggestions
	/// and start 40, rows 0 to 4 show suggestions 40 to 44, rows 5 to 19 are hidden, and the scroll
	/// length covers 5 rows.
	/// </summary>
	private void UpdateSuggestedGuildContentList()
	{
		int sugGuildLength             = 0;
		for(int i = 0; i < m_guildContentList.Count; ++i)
		{
			int index                 = m_suggestedGuildStartIndex + i;
			if(index < GuildManager.Instance.SuggestedGuildList.Count)
			{
				m_guildContentList[i].gameObject.SetActive(true);
				m_guildContentList[i].SetGuildData(GuildManager.Instance.SuggestedGuildList[index]);
				++sugGuildLength;
			}
			else
			{
				m_guildContentList[i].gameObject.SetActive(false);
			}
		}
		m_guildScrollArea.ContentLength = CalculateScrollerContentLength(sugGuildLength);
	}
	
	/// <summary>
	/// Rebuilds the member area with join requests first and members below them. Only leaders and
	/// sub-leads see requests; for any other role every request row is hidden and requestsLength
	/// stays 0.
	/// </summary>
	private void UpdateGuildMemberContentList()
	{
		m_selectedUserContent.gameObject.SetActive(false);
		
		int requestsLength             = 0;
		for(int i = 0; i < m_joinRequestContentList.Count; ++i)
		{
			if(GuildManager.Instance.GetUserRole() == GUILD_ROLE.LEADER
			   || GuildManager.Instance.GetUserRole() == GUILD_ROLE.SUB_LEAD)
			{
				if(i < GuildManager.Instance.JoinGuildRequestList.Count)
				{
					m_joinRequestContentList[i].gameObject.SetActive(true);
					m_joinRequestContentList[i].SetRequest(GuildManager.Instance.JoinGuildRequestList[i]);
					++requestsLength;
				}
				else
				{
					m_joinRequestContentList[i].gameObject.SetActive(false);
				}
			}
			else
			{
				m_joinRequestContentList[i].gameObject.SetActive(false);
			}
		}
		for(int i = 0; i < m_userContentList.Count; ++i)
		{
			if(i < GuildManager.Instance.GuildUserList.Count)
			{
				m_userContentList[i].gameObject.SetActive(true);
				m_userContentList[i].SetUserData(GuildManager.Instance.GuildUserList[i]);
				// The highlight marker becomes a child of the player's own row, so it moves with
				// that row through the sort and the repositioning below.
				if(GuildUtils.GetUserId(GuildManager.Instance.GuildUserList[i])
				   == ParseManager.Instance.GetUserId())
				{
					m_selectedUserContent.gameObject.SetActive(true);
					m_selectedUserContent.parent = m_userContentList[i].transform;
					m_selectedUserContent.transform.localPosition = Vector3.zero;
				}
			}
			else
			{
				m_userContentList[i].gameObject.SetActive(false);
			}
		}

		// Only the filled front of the pool is sorted. Rows were filled from index 0, so active
		// rows are contiguous and the layout loop can stop at the first inactive one.
		int tempLength                 = Mathf.Min(m_userContentList.Count, GuildManager.Instance.GuildUserList.Count);
		m_userContentList.Sort(0, tempLength, GuildUserContentUI.SortByMember());
		for(int i = 0; i < m_userContentList.Count; ++i)
		{
			if(m_userContentList[i].gameObject.activeSelf)
			{
				// Members are offset by the request count. With 2 requests, member 0 takes index
				// 2, at y = 2 * -100 - 30 = -230.
				m_userContentList[i].transform.localPosition = GetScrollerContentPosition(i + requestsLength, m_scrollContentInitialOffsetY);
			}
			else
			{
				break;
			}
		}

		// Visible row total, capped by the combined size of both pools (60).
		int length = Mathf.Min(m_joinRequestContentList.Count + m_userContentList.Count, GuildManager.Instance.GuildUserList.Count + requestsLength);
		m_memberScrollArea.ContentLength = CalculateScrollerContentLength(length, m_scrollContentInitialOffsetY);
		if(GuildManager.Instance.Guild != null)
		{
			// Shows the member count against the tier's maximum, for example 18/30.
			m_memberLabel.text        = (GuildManager.Instance.GuildUserList.Count).ToString() + "/"
				+ (GuildManager.Instance.GetMaxMemberCount(GuildUtils.GetGuildTier(GuildManager.Instance.Guild))).ToString();
		}
	}
	
	/// <summary>
	/// Shows search results in the shared friend/search pool and marks any result the current user
	/// belongs to. Results beyond the 50-row pool are not shown.
	/// </summary>
	private void SetGuildSearchResult(List<ParseObject> guildList)
	{
		m_searchTagLabel.text = Language.Get("ui_search_results", "Common");
		m_selectedGuildContent.SetActive(false);

		for(int i = 0; i < m_friendGuildContentList.Count; ++i)
		{
			if(i < guildList.Count)
			{
				m_friendGuildContentList[i].gameObject.SetActive(true);
				m_friendGuildContentList[i].SetGuildData(guildList[i]);
				if(GuildUtils.IsUserInGuild(GuildManager.Instance.User, guildList[i]))
				{
					m_selectedGuildContent.transform.localPosition
						= (m_friendGuildContentList[i].transform.localPosition);
					m_selectedGuildContent.SetActive(true);
				}
			}
			else
			{
				m_friendGuildContentList[i].gameObject.SetActive(false);
			}
		}
		
		int length = Mathf.Min(m_friendGuildContentList.Count, guildList.Count);
		m_friendScrollArea.ContentLength = CalculateScrollerContentLength(length);
	}
	
	/// <summary>
	/// Lists GuildManager.FriendGuildList in the same pool and relabels the header. It clears each
	/// row's friend list before marking the player's own guild.
	/// </summary>
	private void UpdateFriendGuildContentList()
	{
		m_searchTagLabel.text = Language.Get("ui_friends_guild", "Common");
		m_selectedGuildContent.SetActive(false);

		for(int i = 0; i < m_friendGuildContentList.Count; ++i)
		{
			if(i < GuildManager.Instance.FriendGuildList.Count)
			{
				m_friendGuildContentList[i].gameObject.SetActive(true);
				m_friendGuildContentList[i].SetGuildData(GuildManager.Instance.FriendGuildList[i]);
				m_friendGuildContentList[i].SetFriendList(null);
				if(GuildUtils.IsUserInGuild(GuildManager.Instance.User, GuildManager.Instance.FriendGuildList[i]))
				{
					m_selectedGuildContent.transform.localPosition
						= (m_friendGuildContentList[i].transform.localPosition);
					m_selectedGuildContent.SetActive(true);
				}
			}
			else
			{
				m_friendGuildContentList[i].gameObject.SetActive(false);
			}
		}
		
		int length = Mathf.Min(GuildManager.Instance.FriendGuildList.Count, m_friendGuildContentList.Count);
		m_friendScrollArea.ContentLength = CalculateScrollerContentLength(length);
	}
	
	/// <summary>
	/// Converts the deck scroller position into a row index and lays out the card pool again only
	/// when the row changes, so scrolling within a row costs nothing.
	/// </summary>
	private void UpdateCardRowIndex()
	{
		int rowIndex = UIUtils.GetScrollingRowIndex(m_deckScrollRoot, CARD_OFFSCREEN_Y, -315.0f);
		if (m_guildCardRowIndex != rowIndex) 
		{
			UpdateCardsPosition(rowIndex);
		}
	}
	
	/// <summary>
	/// Lays out the 12-card pool as three rows of four, starting at data row row; cards past the
	/// end of the inventory are hidden. Row 2, pool card 5 shows inventory card 13 at x = 155, y =
	/// (2 + 1) * -315 = -945. The pool therefore follows the scroll in content coordinates.
	/// </summary>
	private void UpdateCardsPosition(int row)
	{
		Vector3 pos = Vector3.zero;
		for (int i = 0; i < m_guildCardList.Count; ++i) 
		{
			int dataIndex                 = row * 4 + i;
			if(dataIndex < m_cardDataList.Count)
			{
				m_guildCardList[i].gameObject.SetActive(true);
				m_guildCardList[i].SetPowerCardData(m_cardDataList[dataIndex]);
				m_guildCardList[i].SetCardState(CARD_STATE.VIEWED);
				pos.x = (i % 4) * 155.0f;
				pos.y = (row + i / 4)  * -315.0f;
				m_guildCardList[i].transform.localPosition = pos;
			}
			else
			{
				m_guildCardList[i].gameObject.SetActive(false);
			}
		}
		
		m_guildCardRowIndex = row;
	}
	
	/// <summary>
	/// Fills deck slots from the guild's leader, sub-lead and warrior id lists, looking up each id
	/// with GetGuildSpecialUser. Slot 0 is reserved for the leader and is cleared when the leader
	/// is not loaded. Deputies and warriors are packed from slot 1, skipping unloaded ids, and
	/// every slot after the last filled one is cleared.
	/// </summary>
	private void UpdateGuildDeck()
	{
		if(GuildManager.Instance.Guild != null)
		{
			// set leader
			string leadId             = GuildUtils.GetGuildLeaderId(GuildManager.Instance.Guild);
			ParseObject leader        = GuildManager.Instance.GetGuildSpecialUser(leadId);
			if(leader != null)
			{
				PowerCardData leaderCard  = GuildUtils.GetUserGuildCardData(leader);
				m_deckSlots[0].SetPowerCardData(leaderCard);
				m_deckSlots[0].SetUserData(leader);
			}
			else
			{
				m_deckSlots[0].SetPowerCardData(null);
				m_deckSlots[0].SetUserData(null);
			}

			// set deputies
			int currIndex = 1;
			List<object> leadIdList   = GuildUtils.GetSubLeadIdList(GuildManager.Instance.Guild);
			for(int i = 0; i < leadIdList.Count; ++i)
			{
				string deputyId           = (string)leadIdList[i];
				ParseObject deputy        = GuildManager.Instance.GetGuildSpecialUser(deputyId);
				if(deputy != null)
				{
					PowerCardData deputyCard  = GuildUtils.GetUserGuildCardData(deputy);
					m_deckSlots[currIndex].SetPowerCardData(deputyCard);
					m_deckSlots[currIndex].SetUserData(deputy);
					currIndex++;
				}
			}

			List<object> warriorIdList= GuildUtils.GetWarriorIdList(GuildManager.Instance.Guild);
			for(int i = 0; i < warriorIdList.Count; ++i)
			{
				string warriorId          = (string)warriorIdList[i];
				ParseObject warrior       = GuildManager.Instance.GetGuildSpecialUser(warriorId);
				if(warrior != null)
				{
					PowerCardData warriorCard = GuildUtils.GetUserGuildCardData(warrior);
					m_deckSlots[currIndex].SetPowerCardData(warriorCard);
					m_deckSlots[currIndex].SetUserData(warrior);
					currIndex++;
				}
			}

			for(int i = currIndex; i < m_deckSlots.Length; ++i)
			{
				m_deckSlots[i].SetPowerCardData(null);
				m_deckSlots[i].SetUserData(null);
			}
		}
	}
	
	/// <summary>
	/// Keeps the player's assigned guild card in step with the inventory. If its collected index is
	/// still owned, the inventory stats are copied into it and it is sent again. If it is missing
	/// or no longer owned, it is replaced by the first inventory card, which after SortCardList is
	/// the top card by the common rules. Nothing is sent without a guild or with an empty
	/// inventory, and the results are not awaited.
	/// </summary>
	private void UpdateAssignedGuildCardAvailability()
	{
		if(GuildManager.Instance.User != null)
		{
			PowerCardData card = GuildUtils.GetUserGuildCardData(GuildManager.Instance.User);
			
			bool hasCard       = false;
			if(card != null)
			{
				for(int i = 0; i < m_cardDataList.Count; ++i)
				{
					if(m_cardDataList[i].m_collectedIndex == card.m_collectedIndex)
					{
						hasCard = true;
						card.CopyCardStats(m_cardDataList[i]);
						break;
					}
				}
			}
			
			if(!hasCard)
			{
				if(GuildManager.Instance.Guild != null)
				{
					if(m_cardDataList.Count > 0)
					{
						var result = new ParseGuildResult();
						StartCoroutine(GuildManager.Instance.AssignGuildCard(result,
						                                                     GuildUtils.GetUserId(GuildManager.Instance.User),
						                                                     m_cardDataList[0]));
						UnityEngine.Debug.Log("Reassigning new guild card");
					}
				}
			}
			else
			{
				if(GuildManager.Instance.Guild != null)
				{
					var result = new ParseGuildResult();
					StartCoroutine(GuildManager.Instance.AssignGuildCard(result,
					                                                     GuildUtils.GetUserId(GuildManager.Instance.User),
					                                                     card));
					UnityEngine.Debug.Log("Updating assigned guild card");
				}
			}
		}
	}
	
	/// <summary>
	/// Draws the chest only while the chest view is current, but always updates the chest badge,
	/// which shows while the chest is unclaimed.
	/// </summary>
	private void UpdateGuildChest()
	{
		if(m_view == GUILD_MENU_VIEW_TYPE.CHEST)
		{
			m_chestRoot.SetActive(true);
			int userPoint = 0;
			// Chest progress comes from the summed points of all chest tickets;
			// CalculateChestProgress turns that total into a progress step and its requirement.
			for(int i = 0; i < GuildManager.Instance.ChestTicketList.Count; ++i)
			{
				userPoint += GuildUtils.GetGuildChestPoint(GuildManager.Instance.ChestTicketList[i]);
			}
			int pointProgress, pointRequirement;
			GuildManager.Instance.CalculateChestProgress(userPoint, out pointProgress, out pointRequirement);

			// After claiming, the chest type follows last week's rank, and the current and next
			// step rewards are shown with the claim time. Before claiming, the type follows the
			// rank from two weeks ago, and only the claimable reward and the claim button are
			// shown.
			if(GuildManager.Instance.IsChestClaimed)
			{
				GUILD_CHEST_TYPE type     = GuildManager.Instance.GetChestType(GuildManager.Instance.GetGuildLastRank());
				m_chestUI.SetChestUI(type, pointProgress, pointRequirement);

				List<object> rewards      = GuildManager.Instance.GetChestRewards(type);
				
				m_currChestRewardContent.gameObject.SetActive(true);
				m_yourChestRewardContent.gameObject.SetActive(false);
				m_claimButton.gameObject.SetActive(false);
				m_nextClaimContent.SetActive(true);
				m_nextClaimLabel.text = Language.Get("ui_claimable_after", "Common")
					+ " " + TimeManager.ConvertToFullDateTimeString(GuildManager.Instance.SundayDate, false);
				
				Vector3 pos = m_currChestRewardContent.transform.localPosition;
				// Rewards are indexed by step minus one, so progress 3 shows rewards[2] as current
				// and rewards[3] as next. At step 5 no next reward is shown and the current one is
				// centred.
				m_currChestRewardContent.SetChestRewardContent((Dictionary<string, object>)rewards[pointProgress - 1]);
				if(pointProgress != 5)
				{
					pos.x = -m_chestRewardContentOffsetY;
					m_nextChestRewardContent.gameObject.SetActive(true);
					m_nextChestRewardContent.SetChestRewardContent((Dictionary<string, object>)rewards[pointProgress]);
				}
				else
				{
					pos.x = 0;
					m_nextChestRewardContent.gameObject.SetActive(false);
				}
				m_currChestRewardContent.transform.localPosition = pos;
			}
			else
			{
				GUILD_CHEST_TYPE type     = GuildManager.Instance.GetChestType(GuildManager.Instance.GetGuildLastTwoWeekRank());
				m_chestUI.SetChestUI(type, pointProgress, pointRequirement);
				
				List<object> rewards      = GuildManager.Instance.GetChestRewards(type);
				
				m_yourChestRewardContent.gameObject.SetActive(true);
				m_currChestRewardContent.gameObject.SetActive(false);
				m_nextChestRewardContent.gameObject.SetActive(false);
				m_claimButton.gameObject.SetActive(true);
				m_nextClaimContent.SetActive(false);
				m_yourChestRewardContent.SetChestRewardContent((Dictionary<string, object>)rewards[pointProgress - 1]);
			}
		}
		
		m_chestNotificator.gameObject.SetActive(!GuildManager.Instance.IsChestClaimed);
	}

	/// <summary>
	/// Rows round up from the card count: 9 cards give (8 / 4) + 1 = 3 rows, which is 945 units
	/// plus the scroll offset. Zero cards still give one row, because integer division of -1 by 4
	/// is 0.
	/// </summary>
	private float CalculateDeckScrollerContentLength(int totalCards)
	{
		int rows = (totalCards - 1) / 4 + 1;
		return (Mathf.Abs(rows * -315.0f) + UIUtils.GetScrollingOffset());
	}
	
	/// <summary>
	/// Covers count rows of 100 units, plus the shared scroll offset and the top offset. Five
	/// member rows with offset -30 give 500 + 30 plus the scroll offset.
	/// </summary>
	private float CalculateScrollerContentLength(int count, float initialOffset = 0)
	{
		return (Mathf.Abs(count * m_scrollContentOffsetY) + UIUtils.GetScrollingOffset() + Mathf.Abs(initialOffset));
	}
	
	/// <summary>
	/// Row position used by every pooled list: index times the row step plus the initial offset,
	/// with x and z left at 0.
	/// </summary>
	private Vector3 GetScrollerContentPosition(int index, float initialOffset = 0)
	{
		Vector3 pos                   = Vector3.zero;
		pos.y                         = index * m_scrollContentOffsetY + initialOffset;
		return pos;
	}
	
	/// <summary>
	/// True when the player's assigned guild card has the same collected index as the clicked card;
	/// false when no card is assigned.
	/// </summary>
	private bool GetIsCardAssigned(PowerCard card)
	{
		bool isAssigned = false;
		var assignedCard = GuildManager.Instance.GetUserAssignedCard();
		if(assignedCard != null)
		{
			isAssigned = (assignedCard.m_collectedIndex == card.PowerCardData.m_collectedIndex);
		}
		return isAssigned;
	}

	private void SortCardList()
	{
		m_cardDataList.Sort(PowerCardData.SortByCommonRules());
	}
	
	/// <summary>
	/// Colours each tab, then casts the selected index to GUILD_MENU_VIEW_TYPE, so tab positions
	/// and enum values must agree.
	/// </summary>
	private void SetTabButtons(tk2dUIToggleButton[] buttons, int index)
	{
		for(int i = 0; i < buttons.Length; ++i)
		{
			SetTabButtonToggle(buttons[i], index == i);
		}
		SetViewType((GUILD_MENU_VIEW_TYPE)index);
	}
	
	/* CALLBACK METHODS */
	private void OnCountdownTimerCallback(CountdownTimer timer)
	{
		m_timerLabel.text = timer.ToString();
	}
	
	private void OnMyCardDown(tk2dUIItem item)
	{
		// Pressing scales the card to the shared card-down scale over 0.05 s; releasing restores
		// full scale.
		item.transform.DOScale(HiveMenuController.CARD_DOWN_SCALE, 0.05f).SetEase(Ease.Linear);	
	}
	
	private void OnMyCardUp(tk2dUIItem item)
	{
		item.transform.DOScale(Vector3.one, 0.05f).SetEase(Ease.Linear);	
	}
	
	/// <summary>
	/// Opens the card preview for an inventory card. State 2 goes to players with leader, sub-lead
	/// or warrior role, and 1 to everyone else. The popup is also told whether this card is the
	/// assigned one. The button callback removes itself after one answer.
	/// </summary>
	private void OnMyCardClicked(tk2dUIItem item)
	{
		PowerCard card           = item.GetComponent<PowerCard>();
		int state                = 1;
		if(GuildManager.Instance.GetUserRole() == GUILD_ROLE.LEADER
		   || GuildManager.Instance.GetUserRole() == GUILD_ROLE.SUB_LEAD
		   || GuildManager.Instance.GetUserRole() == GUILD_ROLE.WARRIOR)
		{
			state                = 2;
		}
		PopupPowerCardPreview popup= (PopupPowerCardPreview)m_manager.GetPopup(POPUP_TYPE.POWER_CARD_PREVIEW);
		popup.SetPowerCard(card.PowerCardData, state);
		popup.SetIsAssigned(GetIsCardAssigned(card));
		popup.PopupUIButtonCallback += MyCardPopupButtonCallback;
		m_manager.ShowPopup(popup, true, true);
	}

	/// <summary>
	/// Empty slots do nothing; filled slots open the preview with state 1.
	/// </summary>
	private void OnGuildDeckSlotClicked(GuildDeckSlot slot)
	{
		if(slot.PowerCardData != null)
		{
			PopupPowerCardPreview popup= (PopupPowerCardPreview)m_manager.GetPopup(POPUP_TYPE.POWER_CARD_PREVIEW);
			popup.SetPowerCard(slot.PowerCardData, 1);
			m_manager.ShowPopup(popup, true, true);
		}
	}
	
	/// <summary>
	/// A yes from the card preview assigns the previewed card. The handler unsubscribes either way,
	/// so the shared popup does not call back into it later.
	/// </summary>
	private void MyCardPopupButtonCallback(PopupUIBase popup, bool yes)
	{
		if(popup.PopupUIType == POPUP_TYPE.POWER_CARD_PREVIEW && yes)
		{
			PopupPowerCardPreview card = (PopupPowerCardPreview)popup;
			StartCoroutine(AssignGuildCard(card.m_card.PowerCardData));
		}
		popup.PopupUIButtonCallback -= MyCardPopupButtonCallback;
	}
	
	/// <summary>
	/// With a guild, guild or user changes refresh the header. Without one, an open guild view is
	/// rebuilt, which switches it to the create view.
	/// </summary>
	private void OnGuildUpdatedCallback(GuildManager manager)
	{
		if(manager.Guild != null)
		{
			UpdateMyGuildInfo();
		}
		else
		{
			if(m_view == GUILD_MENU_VIEW_TYPE.GUILD)
			{
				SetGuildViewVisible(true);
			}
		}
	}
	
	private void OnMemberUpdatedCallback(GuildManager manager)
	{
		if(m_view == GUILD_MENU_VIEW_TYPE.GUILD)
		{
			UpdateGuildMemberContentList();
		}
	}
	
	/// <summary>
	/// Special members feed both the deck slots and the member rows, so the refresh follows the
	/// current view.
	/// </summary>
	private void OnSpecialMemberUpdatedCallback(GuildManager manager)
	{
		if(m_view == GUILD_MENU_VIEW_TYPE.DECK)
		{
			UpdateGuildDeck();
		}
		else if(m_view == GUILD_MENU_VIEW_TYPE.GUILD)
		{
			UpdateGuildMemberContentList();
		}
	}
	
	private void OnJoinRequestUpdatedCallback(GuildManager manager)
	{
		if(m_view == GUILD_MENU_VIEW_TYPE.GUILD)
		{
			UpdateGuildMemberContentList();
		}
	}
	
	private void OnFriendGuildsUpdatedCallback(GuildManager manager)
	{
		if(m_view == GUILD_MENU_VIEW_TYPE.SEARCH)
		{
			UpdateFriendGuildContentList();
		}
	}
	
	/// <summary>
	/// The badge shows the pending reward count and is hidden at zero.
	/// </summary>
	private void OnGuildRewardsUpdatedCallback(GuildManager manager)
	{
		m_rewardCountLabel.transform.parent.gameObject.SetActive(GuildManager.Instance.GuildRewardList.Count > 0);
		m_rewardCountLabel.text                   = GuildManager.Instance.GuildRewardList.Count.ToString();
	}

	/// <summary>
	/// Opens member info with role assignment, kick and leader transfer wired up; each of these
	/// reloads guild data. The popup gets 105 units of extra height when SetUserData reports that
	/// the card button shows.
	/// </summary>
	private void OnGuildUserContentClicked(tk2dUIItem item)
	{
		GuildUserContentUI content = item.GetComponent<GuildUserContentUI>();
		
		PopupGuildUserInfoUI popup = (PopupGuildUserInfoUI)m_manager.GetPopup(POPUP_TYPE.GUILD_USER_INFO);
		popup.OnAssignRoleCallback 
			+= OnAssignRoleCallback;
		popup.OnKickMemberCallback 
			+= OnKickMemberCallback;
		popup.OnTransferLeaderCallback
			+= OnTransferLeaderCallback;
		bool showCardButton        = popup.SetUserData(content.UserData);
		
		float customHeight         = 0;
		if(showCardButton)
		{
			customHeight           = 105.0f;
		}
		
		m_manager.ShowPopup(popup, true, true, customHeight);
	}
	
	/// <summary>
	/// Request rows open the same info popup in request mode, 50 units taller. Accept and reject
	/// are routed through the popup handlers.
	/// </summary>
	private void OnGuildRequestContentClicked(tk2dUIItem item)
	{
		GuildRequestContentUI content = item.GetComponent<GuildRequestContentUI>();
		
		PopupGuildUserInfoUI popup = (PopupGuildUserInfoUI)m_manager.GetPopup(POPUP_TYPE.GUILD_USER_INFO);
		popup.SetRequestData(content.RequestData);
		popup.OnAcceptRequestCallback
			+= OnPopupAcceptRequestCallback;
		popup.OnRejectRequestCallback
			+= OnPopupRejectRequestCallback;
		
		m_manager.ShowPopup(popup, true, true, 50.0f);
	}
	
	/// <summary>
	/// Any guild row, whether suggested, searched or friend, opens the guild info popup with join
	/// and leave routed back here.
	/// </summary>
	private void OnGuildContentClicked(tk2dUIItem item)
	{
		GuildContentUI content     = item.GetComponent<GuildContentUI>();
	
		PopupGuildInfoUI popup     = (PopupGuildInfoUI)m_manager.GetPopup(POPUP_TYPE.GUILD_INFO);
		popup.OnJoinGuildCallback  += OnJoinGuildCallback;
		popup.OnLeaveGuildCallback += OnLeaveGuildCallback;
		popup.SetGuildInfo(content.GuildData);
		m_manager.ShowPopup(popup, true, true);
	}
	
	private void OnAcceptRequestCallback(GuildRequestContentUI content)
	{
		StartCoroutine(AcceptGuildRequestCoroutine(content.RequestData, false));
	}
	
	private void OnRejectRequestCallback(GuildRequestContentUI content)
	{
		StartCoroutine(RejectGuildRequestCoroutine(content.RequestData, false));
	}
	
	/// <summary>
	/// Closes the info popup before running the same request coroutine that the inline row buttons
	/// use.
	/// </summary>
	private void OnPopupAcceptRequestCallback(PopupGuildUserInfoUI popup)
	{
		m_manager.HidePopup();
		StartCoroutine(AcceptGuildRequestCoroutine(popup.RequestData, false));
	}
	
	private void OnPopupRejectRequestCallback(PopupGuildUserInfoUI popup)
	{
		m_manager.HidePopup();
		StartCoroutine(RejectGuildRequestCoroutine(popup.RequestData, false));
	}
	
	private void OnKickMemberCallback(PopupGuildUserInfoUI popup)
	{
		StartCoroutine(FetchGuildManager());
	}

	private void OnTransferLeaderCallback(PopupGuildUserInfoUI popup)
	{
		StartCoroutine(FetchGuildManager());
	}

	private void OnAssignRoleCallback(PopupGuildUserInfoUI popup)
	{
		StartCoroutine(FetchGuildManager());
	}

	/// <summary>
	/// Joining a public guild takes effect at once, so the popup returns to the guild tab and
	/// reloads with the join notice. Other guild types only send a request, so only the
	/// sent-request list is refreshed.
	/// </summary>
	public void OnJoinGuildCallback(PopupGuildInfoUI popup)
	{
		GUILD_TYPE guildType       = GuildUtils.GetGuildType(popup.GuildData);
		if(guildType == GUILD_TYPE.PUBLIC)
		{
			m_guildTabGroup.SelectedIndex = 0;
			StartCoroutine(FetchGuildManager(1));
		}
		else
		{
			StartCoroutine(FetchJoinRequestSent());
		}
	}

	public void OnLeaveGuildCallback(PopupGuildInfoUI popup)
	{
		StartCoroutine(LeaveGuildCoroutine());
	}
	
	private void OnCreateGuildCallback(PopupGuildEditUI popup)
	{
		StartCoroutine(FetchGuildManager(0));
	}
	
	/// <summary>
	/// Reuses the reward badge update after a claim.
	/// </summary>
	private void OnGuildRewardClaimedCallback(PopupGuildRewardUI popup)
	{
		OnGuildRewardsUpdatedCallback(GuildManager.Instance);
	}

	/* CALLBACK METHODS END */

	/* BUTTON CALLBACK METHODS */

	public override void CancelButtonClicked(tk2dUIItem item)
	{
		base.CancelButtonClicked(item);

		// Closes the tooltips on cancel as well, so they are hidden when the popup next opens.
		m_myCoinContent.SetActive(false);
		m_myKillContent.SetActive(false);
	}
	
	/// <summary>
	/// Opens the kill tooltip; LateUpdate closes it on a later mouse press.
	/// </summary>
	public void RobotContributionClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		if(!m_myKillContent.activeSelf)
		{
			m_myKillContent.SetActive(true);
		}
	}
	
	public void CoinContributionClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		if(!m_myCoinContent.activeSelf)
		{
			m_myCoinContent.SetActive(true);
		}
	}
	
	public void SearchButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		StartCoroutine(SearchGuild(m_searchInput.Text));
	}
	
	/// <summary>
	/// Steps one page through the suggestions and wraps to the start. With 45 suggestions and pages
	/// of 20, the start goes 0, 20, 40, then back to 0. The list also scrolls back to the top.
	/// </summary>
	public void RefreshGuildButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		m_suggestedGuildStartIndex    += m_maxSuggestedGuildCount;
		if(m_suggestedGuildStartIndex >= GuildManager.Instance.SuggestedGuildList.Count)
		{
			m_suggestedGuildStartIndex = 0;
		}
		m_guildScrollArea.Value = 0;
		UpdateSuggestedGuildContentList();
	}
	
	public void CreateGuildButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupGuildEditUI popup         = (PopupGuildEditUI)m_manager.GetPopup(POPUP_TYPE.GUILD_EDIT);
		popup.OnCreateGuildCallback    += OnCreateGuildCallback;
		popup.SetGuildInfo(null);
		m_manager.ShowPopup(popup, true, true);
	}
	
	/// <summary>
	/// Opens guild info for the player's own guild with only leave wired; without a guild it logs a
	/// warning instead.
	/// </summary>
	public void MyGuildInfoButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		if(GuildManager.Instance.Guild != null)
		{
			PopupGuildInfoUI popup     = (PopupGuildInfoUI)m_manager.GetPopup(POPUP_TYPE.GUILD_INFO);
			popup.OnLeaveGuildCallback += OnLeaveGuildCallback;
			popup.SetGuildInfo(GuildManager.Instance.Guild);
			m_manager.ShowPopup(popup, true, true);
		}
		else
		{
			UnityEngine.Debug.LogWarning("My Guild Info failed because Guild not found!");
		}
	}
	
	/// <summary>
	/// Reward claims report back here so the badge count refreshes.
	/// </summary>
	public void GuildRewardButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupGuildRewardUI popup       = (PopupGuildRewardUI)m_manager.GetPopup(POPUP_TYPE.GUILD_REWARD);
		popup.OnGuildRewardClaimedCallback
			+= OnGuildRewardClaimedCallback;
		m_manager.ShowPopup(popup, true, true);
	}
	
	public void OnGuildTabButtonsToggle(tk2dUIToggleButtonGroup group)
	{
		SetTabButtons(group.ToggleBtns, group.SelectedIndex);
	}

	/// <summary>
	/// Opening clears the invite badge. The popup opens in invite mode for guild members and in
	/// receive mode for players without a guild.
	/// </summary>
	public void InviteButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		m_inviteNotificator.gameObject.SetActive(false);
		PopupGuildInviteUI popup               = (PopupGuildInviteUI)m_manager.GetPopup(POPUP_TYPE.GUILD_INVITE);
		GUILD_INVITE_VIEW view                 = GUILD_INVITE_VIEW.INVITE;
		if(!GuildManager.Instance.GetHasGuild())
		{
			view                               = GUILD_INVITE_VIEW.RECEIVE;
		}
		popup.SetPopupGuildUIController(this, view);
		m_manager.ShowPopup(popup, true, true);
	}

	/// <summary>
	/// Passes the guild name through the platform share dialog; without a guild, the no-guild error
	/// message is shown.
	/// </summary>
	public void ShareButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		if(GuildManager.Instance.Guild != null)
		{
			string guildName       = GuildUtils.GetGuildName(GuildManager.Instance.Guild);

			string title           = Language.Get("ui_share_guild_title", "Common");
			title                  = string.Format(title, guildName);

			string body            = Language.Get("ui_share_guild_body", "Common");
			body                   = string.Format(body, guildName, "https://www.evmevan.example/alienpath");
			PluginAgent.Instance.callShareDialog(title, body, Language.Get("ui_share_guild_share_string", "Common"));
		}
		else
		{
            m_manager.ShowBasicMessagePopup(GuildManager.GetGuildErrorMessage(GUILD_ERROR_CODE.ERR_NO_GUILD_FOUND));
		}
	}
	
	public void ChatButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		m_chatNotificator.gameObject.SetActive(false);
		PopupGuildChatUI popup     = (PopupGuildChatUI)m_manager.GetPopup(POPUP_TYPE.GUILD_CHAT);
		m_manager.ShowPopup(popup, true, true);
	}
	
	public void HelpButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupGuildHelpUI popup     = (PopupGuildHelpUI)m_manager.GetPopup(POPUP_TYPE.GUILD_HELP);
		m_manager.ShowPopup(popup, true, true);
	}
	
	public void RankingButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupGuildRankingUI popup  = (PopupGuildRankingUI)m_manager.GetPopup(POPUP_TYPE.GUILD_RANKING);
		popup.SetPopupGuildInfoUICallbackHandler(this);
		m_manager.ShowPopup(popup, true, true);
	}
	
	public void GuildScoreButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupGuildScoreboardUI popup 
			= (PopupGuildScoreboardUI)m_manager.GetPopup(POPUP_TYPE.GUILD_SCOREBOARD);
		popup.SetGuildObject(GuildManager.Instance.Guild);
		m_manager.ShowPopup(popup, true, true);
	}
	
	public void ChestContributorButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupGuildFriendListUI popup
			= (PopupGuildFriendListUI)m_manager.GetPopup(POPUP_TYPE.GUILD_FRIEND_LIST);
		popup.SetChestContributorDict(GuildManager.Instance.ChestContributorDict);
		m_manager.ShowPopup(popup, true, true);
	}
	
	public void ClaimChestButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		StartCoroutine(ClaimGuildChest());
	}

	/// <summary>
	/// Scrolling the deck re-evaluates which card row is visible.
	/// </summary>
	public void OnDeckScroll(tk2dUIScrollableArea scroller)
	{
		UpdateCardRowIndex();
	}
	/* BUTTON CALLBACK METHODS END */

	/* COROUTINE METHODS */
	
	private IEnumerator InitFriendInvitationNotification()
	{
		// Queries received invitations and shows the invite badge when any arrived after the last
		// one seen. The badge is touched only if the guild popup is still on top when the query
		// finishes. Counting stops at the last-seen guild id or at 99.
		var result                 = new ParseResult();
		StartCoroutine(GuildManager.Instance.QueryReceivedGuilds(result, false));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		if(result.Success
		   && m_manager.GetTopPopup() != null
		   && m_manager.GetTopPopup()
		   .PopupUIType == POPUP_TYPE.GUILD)
		{
			int newCount           = 0;
			string lastSeenId      = GuildManager.Instance.GetInvitationLastSeenGuildId();
			for(int i = 0; i < GuildManager.Instance.ReceivedInvitationList.Count; ++i)
			{
				if(newCount == 99)
				{
					break;
				}
				if(lastSeenId == GuildUtils.GetGuildInviteGuildId(GuildManager.Instance.ReceivedInvitationList[i]))
				{
					break;
				}
				newCount++;
			}
			if(newCount > 0)
			{
				m_inviteNotificator.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Counts unread chat among the first 200 guild messages, stopping at the last-seen message id
	/// or at 99. The badge shows the count when it is above zero, and only if this popup is still
	/// on top.
	/// </summary>
	private IEnumerator InitGuildChatNotification()
	{
		var result                 = new ParseQueryResults();
		StartCoroutine(GuildManager.Instance.QueryFirstGuildMessages(result,
		                                                             GuildUtils.GetGuildId(GuildManager.Instance.Guild), 200));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		if(result.Success
		   && m_manager.GetTopPopup() != null
		   && m_manager.GetTopPopup()
		   .PopupUIType == POPUP_TYPE.GUILD)
		{
			int newCount           = 0;
			string lastSeenMsgId   = GuildManager.Instance.GetLastSeenMsgId();
			foreach(ParseObject obj in result.Results)
			{
				if(obj.ObjectId == lastSeenMsgId
				   || newCount == 99)
				{
					break;
				}
				newCount++;
			}
			if(newCount > 0)
			{
				m_chatNotificator.gameObject.SetActive(true);
				m_chatNotificatorCount.text = newCount.ToString();
			}
		}
	}
	
	private IEnumerator InitUserNotice()
	{
		// While the user query is in flight, this waits one frame.
		if(GuildManager.Instance.IsQueryingUser())
		{
			yield return null;
		}
		
		if(GuildManager.Instance.User != null)
		{
			var result             = new ParseQueryResults();
			StartCoroutine(GuildManager.Instance.QueryUserNotice(result));
			while(!result.IsCompleted)
			{
				yield return null;
			}
			
			// Displays only the first fetched notice. All fetched notices are deleted afterwards,
			// so they are not shown again.
			foreach(ParseObject notice in result.Results)
			{
				PopupGuildNoticeBox popup
					= (PopupGuildNoticeBox)m_manager.GetPopup(POPUP_TYPE.GUILD_NOTICE);
				popup.SetGuildNotice(notice);
				m_manager.ShowPopup(popup, true, true);
				break;
			}
			var resultDeleteNotice = new ParseResult();
			StartCoroutine(ParseManager.Instance.
			               DeleteAllObjects(resultDeleteNotice, result.Results, true));

			// The winner notice shows at most once per week. It needs a guild, a last week id that
			// differs from the stored one, and a player who is not new to the guild; storing the
			// week id afterwards blocks repeats. A rank of 0 or less shows nothing.
			if(GuildManager.Instance.Guild != null
			   && GuildManager.Instance.LastWeekId != GuildManager.Instance.GetWinnerNotificationWeekId()
			   && !GuildManager.Instance.IsNewGuildMember(GuildManager.Instance.User))
			{
				int lastRank       =
					GuildManager.Instance.GetGuildLast1000Ranking(GuildUtils.GetGuildId(GuildManager.Instance.Guild));
				if(lastRank > 0)
				{
					PopupGuildWinnerNoticeBox popup
						= (PopupGuildWinnerNoticeBox)m_manager.GetPopup(POPUP_TYPE.GUILD_WINNER_NOTICE);
					popup.SetGuildWinnerNotice(lastRank);
					m_manager.ShowPopup(popup, true, true);
					GuildManager.Instance.SetWinnerNotificationWeekId(GuildManager.Instance.LastWeekId);
				}
			}
		}
		else
		{
			// Without a user, the progress overlay is hidden here and the caller continues its own
			// init.
			m_manager.HideProgressUI();
			yield break;
		}
	}
	
	/// <summary>
	/// Startup order: hide the guild views behind the progress overlay, load guild manager state,
	/// and show pending notices. A member then refreshes the card assignment, fetches join requests
	/// if leader or sub-lead, and starts reward, chat, invitation and chest fetches in the
	/// background. A player without a guild fetches suggestions instead.
	/// </summary>
	private IEnumerator InitPopupGuildUI()
	{
		SetGuildViewVisible(false);
		m_manager.ShowProgressUI();
		if(GuildManager.Instance.IsQueryingUser())
		{
			yield return null;
		}

		yield return StartCoroutine(GuildManager.Instance.InitGuildManager());
		yield return StartCoroutine(InitUserNotice());

		if(GuildManager.Instance.GetHasGuild())
		{
			UpdateAssignedGuildCardAvailability();
			
			if(GuildManager.Instance.GetUserRole() == GUILD_ROLE.LEADER
			   || GuildManager.Instance.GetUserRole() == GUILD_ROLE.SUB_LEAD)
			{
				var result         = new ParseResult();
				// Join requests are fetched only for the roles that UpdateGuildMemberContentList
				// shows them to.
				yield return StartCoroutine(GuildManager.Instance.QueryGuildRequests(result));
			}
			
			// The overlay is lifted before the background fetches, which run without a loading
			// display.
			m_manager.HideProgressUI();
			StartCoroutine(FetchGuildRewards(false));
			StartCoroutine(InitGuildChatNotification());
			StartCoroutine(InitFriendInvitationNotification());
			StartCoroutine(FetchGuildChest(false));
		}
		else
		{
			yield return StartCoroutine(FetchSuggestedGuilds());
		}
		
		// The user may have switched tabs while loading, so the view is shown only if the guild
		// tab is still current.
		if(m_view == GUILD_MENU_VIEW_TYPE.GUILD)
		{
			SetGuildViewVisible(true);
		}
	}

	/// <summary>
	/// After leaving, the user and suggestions are reloaded. The guild tab is then selected, or, if
	/// it is already selected, its view is rebuilt directly.
	/// </summary>
	private IEnumerator LeaveGuildCoroutine()
	{
		yield return StartCoroutine(FetchCurrentGuildUser());
		yield return StartCoroutine(FetchSuggestedGuilds());
		if(m_guildTabGroup.SelectedIndex != 0)
		{
			m_guildTabGroup.SelectedIndex = 0;
		}
		else
		{
			SetViewType(GUILD_MENU_VIEW_TYPE.GUILD);			
		}
	}

	private IEnumerator FetchSuggestedGuilds()
	{
		m_manager.ShowProgressUI();
		var result = new ParseResult();
		yield return StartCoroutine(GuildManager.Instance.QuerySuggestedGuilds(result));
		// One result object serves both queries; Reset clears it between them.
		result.Reset();
		yield return StartCoroutine(GuildManager.Instance.QueryGuildRequestsSent(result));
		m_manager.HideProgressUI();
	}

	/// <summary>
	/// Reloads all guild manager state. msgPopupState picks a follow-up notice: 0 shows the create
	/// notice, 1 the join notice, and any other value shows none. A notice also needs a guild after
	/// the reload.
	/// </summary>
	private IEnumerator FetchGuildManager(int msgPopupState = -1)
	{
		m_manager.ShowProgressUI();
		yield return StartCoroutine(GuildManager.Instance.InitGuildManager());
		m_manager.HideProgressUI();
		
		if(msgPopupState == 0)
		{
			if(GuildManager.Instance.Guild != null)
			{
				PopupGuildNoticeBox popup
					= (PopupGuildNoticeBox)m_manager.GetPopup(POPUP_TYPE.GUILD_NOTICE);
				popup.SetCreateGuildNotice(GuildUtils.GetGuildName(GuildManager.Instance.Guild));
				m_manager.ShowPopup(popup, true, true);
			}
		}
		else if(msgPopupState == 1)
		{
			if(GuildManager.Instance.Guild != null)
			{
				PopupGuildNoticeBox popup
					= (PopupGuildNoticeBox)m_manager.GetPopup(POPUP_TYPE.GUILD_NOTICE);
				popup.SetJoinGuildNotice(GuildUtils.GetGuildName(GuildManager.Instance.Guild));
				m_manager.ShowPopup(popup, true, true);
			}
		}
	}

	private IEnumerator FetchJoinRequestSent()
	{
		m_manager.ShowProgressUI();
		// Loads the current user first when GuildManager has none, then the sent requests.
		if(GuildManager.Instance.User == null)
		{
			var userResult         = new ParseResult();
			yield return StartCoroutine(GuildManager.Instance.QueryCurrentUser(userResult));
		}
		var queryResult            = new ParseResult();
		StartCoroutine(GuildManager.Instance.QueryGuildRequestsSent(queryResult));
		while(!queryResult.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();
	}

	private IEnumerator FetchCurrentGuildUser()
	{
		m_manager.ShowProgressUI();
		var result                 = new ParseResult();
		StartCoroutine(GuildManager.Instance.QueryCurrentUser(result));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();
	}
	
	private IEnumerator FetchFriendGuilds()
	{
		m_manager.ShowProgressUI();
		var result                 = new ParseResult();
		StartCoroutine(GuildManager.Instance.QueryFriendGuilds(result));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();
	}

	private IEnumerator FetchGuildDeck()
	{
		m_manager.ShowProgressUI();
		var result                 = new ParseResult();
		StartCoroutine(GuildManager.Instance.QueryGuildSpecialMembers(result));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();
	}
	
	private IEnumerator FetchGuildRewards(bool showLoading = true)
	{
		if(showLoading)
		{
			m_manager.ShowProgressUI();
		}
		var result                 = new ParseResult();
		StartCoroutine(GuildManager.Instance.QueryGuildRewards(result));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		if(showLoading)
		{
			m_manager.HideProgressUI();
		}
	}

	/// <summary>
	/// Assigns the chosen card to the player's guild slot and closes the preview. On success the
	/// deck is reloaded; a failure shows the guild error message.
	/// </summary>
	private IEnumerator AssignGuildCard(PowerCardData card)
	{
		m_manager.ShowProgressUI();
		var result = new ParseGuildResult();
		StartCoroutine(GuildManager.Instance.AssignGuildCard(result,
		                                                     ParseManager.Instance.GetUserId(),
		                                                     card));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();
		m_manager.HidePopup();
		if(result.Success)
		{
			StartCoroutine(FetchGuildDeck());
		}
		else
		{
            m_manager.ShowBasicMessagePopup(result.GetGuildErrorMessage());
		}
	}

	/// <summary>
	/// Searches by the typed text. A successful but empty result shows the no-guild error; a failed
	/// query shows nothing.
	/// </summary>
	private IEnumerator SearchGuild(string id)
	{
		m_manager.ShowProgressUI();
		var result                 = new ParseGuildQueryResult();
		StartCoroutine(GuildManager.Instance.QueryGuild(result, id, false));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();
		
		if(result.Success)
		{
			if(result.ResultList.Count > 0)
			{
				SetGuildSearchResult(result.ResultList);
			}
			else
			{
                m_manager.ShowBasicMessagePopup(GuildManager.GetGuildErrorMessage(GUILD_ERROR_CODE.ERR_NO_GUILD_FOUND));
			}
		}
	}
	
	/// <summary>
	/// On success the request leaves the local list and all guild data is reloaded, which also
	/// refreshes the members. On failure the error is shown, and the request is still dropped from
	/// the list and the rows rebuilt.
	/// </summary>
	private IEnumerator AcceptGuildRequestCoroutine(ParseObject requestObj, bool isPopup)
	{
		m_manager.ShowProgressUI();
		var result                 = new ParseGuildResult();
		StartCoroutine(GuildManager.Instance.AcceptJoinGuildRequest(result, requestObj.ObjectId));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();

		if(result.Success)
		{
			GuildManager.Instance.JoinGuildRequestList.Remove(requestObj);
			// Waits for the reload, so the coroutine ends only after guild data is current.
			yield return StartCoroutine(FetchGuildManager());
		}
		else
		{
            m_manager.ShowBasicMessagePopup(result.GetGuildErrorMessage());
			GuildManager.Instance.JoinGuildRequestList.Remove(requestObj);
			UpdateGuildMemberContentList();
		}
	}
	
	/// <summary>
	/// Whether the deletion succeeds or not, the request is removed from the local list and the
	/// member rows rebuilt; a failure also shows the error.
	/// </summary>
	private IEnumerator RejectGuildRequestCoroutine(ParseObject requestObj, bool isPopup)
	{
		m_manager.ShowProgressUI();
		var result                 = new ParseGuildResult();
		StartCoroutine(GuildManager.Instance.DeleteJoinGuildRequest(result, requestObj.ObjectId));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();
		
		if(result.Success)
		{
			GuildManager.Instance.JoinGuildRequestList.Remove(requestObj);
			UpdateGuildMemberContentList();
		}
		else
		{
            m_manager.ShowBasicMessagePopup(result.GetGuildErrorMessage());
			GuildManager.Instance.JoinGuildRequestList.Remove(requestObj);
			UpdateGuildMemberContentList();
		}
	}

	/// <summary>
	/// Loads chest state and redraws the chest when the load succeeds. Passing false for
	/// showLoading keeps the overlay off for the background fetch at startup.
	/// </summary>
	private IEnumerator FetchGuildChest(bool showLoading = true)
	{
		if(showLoading)
		{
			m_manager.ShowProgressUI();
		}
		var result                 = new ParseResult();
		StartCoroutine(GuildManager.Instance.InitGuildChest(result));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		if(showLoading)
		{
			m_manager.HideProgressUI();
		}
		
		if(result.Success)
		{
			UpdateGuildChest();
		}
	}

	/// <summary>
	/// Plays the opening animation and hides the badge before the claim request. On success,
	/// leaders report the chest level and the current user is refetched. A reward notice is then
	/// built from whichever of the level, gold, gem, guildCoin and three dna keys the server
	/// returned. Hiding the reward popup triggers the chest refresh.
	/// </summary>
	private IEnumerator ClaimGuildChest()
	{
		m_chestUI.PlayOpenChestAnimation();
		m_chestNotificator.gameObject.SetActive(false);
		m_manager.ShowProgressUI();
		var result                 = new ParseGuildDictResult();
		StartCoroutine(GuildManager.Instance.ClaimGuildChest(result));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();
		
		if(result.Success)
		{
			if(GuildManager.Instance.GetUserRole() == GUILD_ROLE.LEADER)
			{
				AnalyticManager.Instance.SendGuildChestLevel(m_chestUI.ChestLevel);
			}

			m_manager.ShowProgressUI();
			var parseResult        = new ParseResult();
			StartCoroutine(ParseManager.Instance.FetchCurrentUser(parseResult, false));
			while(!parseResult.IsCompleted)
			{
				yield return null;
			}
			m_manager.HideProgressUI();
			
			ShopNoticeData notice          = new ShopNoticeData();
			// Keys missing from the claim result leave the matching notice fields at their
			// defaults.
			if(result.Result.ContainsKey("level"))
			{
				notice.m_title             = Language.Get("ui_level", "Common") + " "
					+ Convert.ToInt32(result.Result["level"]);
			}
			if(result.Result.ContainsKey("gold"))
			{
				notice.m_gold              = Convert.ToInt32(result.Result["gold"]);
			}
			if(result.Result.ContainsKey("gem"))
			{
				notice.m_gem               = Convert.ToInt32(result.Result["gem"]);
			}
			if(result.Result.ContainsKey("guildCoin"))
			{
				notice.m_guildCoin         = Convert.ToInt32(result.Result["guildCoin"]);
			}
			int dnaX 				   = 0;
			int dnaY 				   = 0;
			int dnaZ 				   = 0;
			if (result.Result.ContainsKey("dna_x"))
			{
				dnaX                   = Convert.ToInt32(result.Result["dna_x"]);
			}
			if (result.Result.ContainsKey("dna_y"))
			{
				dnaY                   = Convert.ToInt32(result.Result["dna_y"]);
			}
			if (result.Result.ContainsKey("dna_z"))
			{
				dnaZ                   = Convert.ToInt32(result.Result["dna_z"]);
			}

			// DNA is set on the notice only when at least one of the three values is positive.
			if (dnaX > 0 || dnaY > 0 || dnaZ > 0)
			{
				notice.SetDNA (dnaX, dnaY, dnaZ, false);
			}

			m_manager.HideProgressUI();

			PopupRewardUI popup    = (PopupRewardUI)m_manager.GetPopup(POPUP_TYPE.REWARD);
			popup.PopupUIAboutToHideCallback += OnPopupRewardUIAboutToHideCallback;
			popup.SetRewardItem(notice, 85.0f);
			m_manager.ShowTouchPopup(popup, true);
		}
		else
		{
			m_manager.HideProgressUI();
		}
	}
	
	/// <summary>
	/// Slides the old chest out to the left over 0.3 s while reloading, then snaps the reset chest
	/// to x = 600 and slides it back in. The new label starts transparent at 10 times scale, then
	/// shrinks and fades in over 0.3 s. A sound and particles follow, and the label fades out after
	/// a 1 s delay.
	/// </summary>
	private IEnumerator RefreshGuildChestCoroutine()
	{
		float duration             = 0.3f;
		m_chestUI.transform.DOLocalMoveX(-600.0f, duration);
		yield return StartCoroutine(FetchGuildChest(true));
		m_chestUI.ResetChest();
		Vector3 chestPos           = m_chestUI.transform.localPosition;
		chestPos.x                 = 600.0f;
		m_chestUI.transform.localPosition = chestPos;
		m_chestUI.transform.DOLocalMoveX(0.0f, duration);
		
		m_chestNewLabel.gameObject.SetActive(true);
		UIUtils.SetLabelOpacity(m_chestNewLabel, 0);
		UIUtils.SetScale(m_chestNewLabel.transform, 10.0f);
		m_chestNewLabel.transform.DOScale(Vector3.one, duration).SetEase(Ease.InQuad);
		DOTweenUtils.FadeIn(m_chestNewLabel, duration).SetEase(Ease.InQuad);
		yield return new WaitForSeconds(duration);
		AudioManager.Instance.PlaySoundEffect(Audio.GUILD_CHEST_NEW);
		m_chestNewParticle.Play();
		DOTweenUtils.FadeOut(m_chestNewLabel, duration).SetDelay(1.0f);
	}

	/// <summary>
	/// Runs once per reward popup: the handler unsubscribes itself after starting the refresh.
	/// </summary>
	private void OnPopupRewardUIAboutToHideCallback(PopupUIBase popup)
	{
		StartCoroutine(RefreshGuildChestCoroutine());
		popup.PopupUIAboutToHideCallback -= OnPopupRewardUIAboutToHideCallback;
	}
	/* COROUTINE METHODS END */
}
