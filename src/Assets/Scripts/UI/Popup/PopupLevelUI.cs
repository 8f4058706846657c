/*
 * Shows the pre-level popup. It loads the level's data from the server when online, or from local
 * data otherwise, then shows stage name, stamina cost and daily rewards. It also lets the player
 * page through decks of equipped power cards. SetLevelInfoUI or SetEventLevelInfoUI must run
 * before the popup shows, because PopupAboutToShow reads the world type set there.
 * PopupAboutToShow starts LoadLevelData only when m_levelData is still null. Confirming checks
 * stamina, fetches a guild game token if the player has a guild, deducts stamina and saves the
 * user. It loads the game scene only if the save succeeds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class PopupLevelUI : PopupUIBase 
{
	public tk2dBaseSprite m_leftColorLightSprite;
	public tk2dBaseSprite m_rightColorLightSprite;
	/// <summary>
	/// Indexed by equipped power position in UpdateEquippedPowersInfo, so it needs at least as many
	/// slots as the player has equipped powers.
	/// </summary>
	public List<PowerSlot> m_powerSlots;
	
	public tk2dTextMesh m_hpLabel;
	public tk2dTextMesh m_energyLabel;
	public tk2dTextMesh m_attackLabel;
	public tk2dTextMesh m_weaponLabel;
	public tk2dTextMesh m_potionLabel;
	public tk2dTextMesh m_crystalLabel;
	public tk2dTextMesh m_arrowLabel;
	
	public tk2dTextMesh m_levelLabel;
	public tk2dTextMesh m_staminaLabel;
	public tk2dTextMesh m_alienLevelLabel;
	public tk2dTextMesh m_alienStarLabel;
	public tk2dTextMesh m_timerLabel;
	
	public tk2dSprite m_alienSprite;
	public SequentialLightEffect m_leftLightDeco;
	public SequentialLightEffect m_rightLightDeco;
	
	public tk2dTextMesh m_msgLabel;
	public PageIndicator m_pageIndicator;
	
	public tk2dBaseSprite m_powerBackLight;
	
	public Transform m_rewardContent;
	/// <summary>
	/// Filled in order with daily rewards; icons past the reward count are hidden.
	/// </summary>
	public RewardIcon[] m_rewardIcons;
	
	public GameObject m_nextPageButton;
	public GameObject m_prevPageButton;
	
	/// <summary>
	/// Covers the slots on deck page 0 and disables confirm while that deck can't be used; its
	/// refresh callback lifts the block.
	/// </summary>
	public GuildDeckTimerOverlay m_guildDeckOverlay;
	
	public delegate void PopupLevelUIDelegate(PopupLevelUI popup);
	/// <summary>
	/// Raised once level data is set by LoadLevelData, on both the online and offline paths; not
	/// raised when an online query fails.
	/// </summary>
	public event PopupLevelUIDelegate PopupLevelDataFetchedCallback;
	/// <summary>
	/// Raised only after stamina is spent and the user save succeeds, just before the game scene is
	/// loaded.
	/// </summary>
	public event PopupLevelUIDelegate PopupLevelStartedCallback;
	
	private WORLD_TYPE m_worldType;
	private int m_levelIndex;
	/// <summary>
	/// Set by UpdateLevelInfoLabel and read by ConfirmButtonCoroutine; it keeps its old value if
	/// the level type matches none of the four handled types.
	/// </summary>
	private int m_staminaCost;
	/// <summary>
	/// Null means not loaded: blank labels, and confirm does nothing. It is cleared on every hide,
	/// so the next show loads it again unless SetEventLevelInfoUI preset it.
	/// </summary>
	private LevelData m_levelData;
	private LEVEL_BUTTON_TYPE m_levelType;
	
	/// <summary>
	/// Resting y of the reward panel, captured in Awake and used as the target of the slide-in
	/// tween.
	/// </summary>
	private float m_defaultRewardPosY;
	
	private Tweener m_rewardTweener;
	
	protected override void Awake () 
	{
		base.Awake();
		
		// Read before any tween moves the panel, so later slides return to the original position.
		m_defaultRewardPosY = m_rewardContent.transform.localPosition.y;
		
		// Awake runs once per object, so the page buttons reflect the tutorial state at creation
		// and don't change if it completes later.
		bool isUseCardTutDone = ParseManager.Instance.IsTutorialCompleted(Global.KEY_AFTER_USE_CARD);
		m_nextPageButton.gameObject.SetActive(isUseCardTutDone);
		m_prevPageButton.gameObject.SetActive(isUseCardTutDone);
		
		m_guildDeckOverlay.OnGuildDeckRefreshCallback += GuildDeckCountdownTimerCallback;
	}
	
	protected override void Start () 
	{
		for(int i=0; i<m_powerSlots.Count; i++)
		{
			m_powerSlots[i].PowerSlotShowInfoCallback += PowerSlotShowInfoCallback;
		}
			
		// Paired with the unsubscribe in OnDestroy; the null check there covers a TimeManager
		// already destroyed at teardown.
		TimeManager.Instance.NextDayCountdownTimerCallback += TimeManagerCountdownTimerCallback;
	}
	
	void OnDestroy()
	{
		if(TimeManager.Instance != null) {
			TimeManager.Instance.NextDayCountdownTimerCallback -= TimeManagerCountdownTimerCallback;	
		}
	}
	
	public override void PopupAboutToShow()
	{
		base.PopupAboutToShow();

		m_guildDeckOverlay.InitGuildDeckTimerOverlay(m_manager);
		
		m_leftLightDeco.PlayEffect();	
		m_rightLightDeco.PlayEffect();

		// Hidden on each show; UpdateRewardContent shows it again only for daily levels once data
		// is loaded.
		m_rewardContent.gameObject.SetActive(false);
		
		// In a colour world the frame is tinted with the selected colour and the deck is checked
		// against it. Other worlds clear both, and then an event world tints the frame again with
		// the event day colour; SetLayoutFrameColor turns the lights back on.
		if(m_worldType == WORLD_TYPE.COLOR_WORLD){
			SetLayoutFrameColor(ZoneManager.Instance.GetSelectedColorWorld());
			UpdatePowerSlotsColorMatching();
		}else{
			ResetPowerSlotsColorMatching();
			if(m_worldType == WORLD_TYPE.EVENT_WORLD){
				SetLayoutFrameColor(EventLevelManager.Instance.GetEventDayColor());
			}
		}
		
		// Event levels skip the query here because SetEventLevelInfoUI already stored their data.
		if(m_levelData == null){
			StartCoroutine(LoadLevelData());
		}
	}
	
	public override void PopupAboutToHide()
	{
		base.PopupAboutToHide();
		
		m_levelData = null;
		
		m_leftLightDeco.StopEffect();	
		m_rightLightDeco.StopEffect();
		// Stops the slide-in if the popup hides mid-animation.
		if((m_rewardTweener != null) && m_rewardTweener.IsPlaying()) {
			m_rewardTweener.Pause();
		}
	}
	
	public void SetEventLevelInfoUI(LevelData data)
	{
		// Stored before SetLevelInfoUI so the label update inside it already sees the data and
		// cost.
		m_levelData = data;
		SetLevelInfoUI(data.m_levelIndex,LEVEL_BUTTON_TYPE.NORMAL,WORLD_TYPE.EVENT_WORLD);
	}
	
	public void SetLevelInfoUI(int index, LEVEL_BUTTON_TYPE type, WORLD_TYPE world)
	{
		m_levelIndex = index;
		m_levelType = type;
		m_worldType = world;
		
		// The countdown label exists only for the daily world; TimeManagerCountdownTimerCallback
		// updates it while it is visible.
		m_timerLabel.gameObject.SetActive(m_worldType == WORLD_TYPE.DAILY_WORLD);
		if(m_worldType == WORLD_TYPE.DAILY_WORLD) {
			m_timerLabel.text = TimeManager.Instance.GetNextDayTimer().ToString();
		}
		
		// Resets a stale equipped index when the page count has shrunk, for example index 3 with 3
		// pages becomes 0.
		if(ParseManager.Instance.GetEquippedIndex() >= ParseManager.Instance.GetPowerPageCount()) {			
			ParseManager.Instance.SetEquippedIndex(0);
		}
		
		m_pageIndicator.SetMaxPage(ParseManager.Instance.GetPowerPageCount());
				
		string alienName = ParseManager.Instance.GetEquippedAlienName();
		// Element 0 is shown as the alien level and element 1 as its star count.
		int[] levelInfo = ParseManager.Instance.GetAlienLevelInfo(alienName);
		m_alienLevelLabel.text = Language.Get("ui_level_short","Common") +" "+ levelInfo[0].ToString();
		m_alienStarLabel.text = levelInfo[1].ToString();
		
		m_alienSprite.SetSprite(AlienData.GetBigAlienSpriteName(Singleton<UserPlayer>.Instance.AlienData));
		
		UpdatePowerSlotsPage(ParseManager.Instance.GetEquippedIndex());
		
		// Before data is loaded this blanks the stage and stamina labels.
		UpdateLevelInfoLabel();
	}
	
	private void SetLayoutFrameColor(POWER_CARD_COLOR color)
	{
		// Default frame for any colour outside the five listed cases.
		string spriteName = "ui_plate_frm_07";
		switch(color)
		{
			case POWER_CARD_COLOR.BLUE:
				spriteName = "ui_plate_frm_01_blue";
				break;
			case POWER_CARD_COLOR.GREEN:
				spriteName = "ui_plate_frm_01_green";
				break;
			case POWER_CARD_COLOR.PURPLE:
				spriteName = "ui_plate_frm_01_purple";
				break;
			case POWER_CARD_COLOR.RED:
				spriteName = "ui_plate_frm_01_red";
				break;
			case POWER_CARD_COLOR.YELLOW:
				spriteName = "ui_plate_frm_01_orange";
				break;
		}
		
		m_leftColorLightSprite.gameObject.SetActive(true);
		m_rightColorLightSprite.gameObject.SetActive(true);
		
		m_leftColorLightSprite.SetSprite(spriteName);
		m_rightColorLightSprite.SetSprite(spriteName);
	}
	
	private void UpdateLevelInfoLabel()
	{
		if(m_levelData != null){
			if(m_levelData.m_levelType == LEVEL_TYPE.NORMAL || m_levelData.m_levelType == LEVEL_TYPE.SURVIVE){
				m_levelLabel.text = ZoneManager.Instance.GetStageName(m_levelData.m_levelIndex);
				m_staminaCost = m_levelData.m_staminaCost;
			}else if(m_levelData.m_levelType == LEVEL_TYPE.COLOR){
				m_levelLabel.text = ZoneManager.Instance.GetColorStageName(ZoneManager.Instance.GetSelectedColorWorld());
				m_staminaCost = m_levelData.m_staminaCost;
			}else if(m_levelData.m_levelType == LEVEL_TYPE.DAILY){
				m_levelLabel.text = ZoneManager.Instance.GetZoneTitle();
				// Daily cost is a percentage of max stamina, for example max 50 and cost 30 gives
				// floor(50 × 0.30) = 15.
				m_staminaCost = Mathf.FloorToInt(ParseManager.Instance.GetMaxStamina() * (m_levelData.m_staminaCost/100f));
			}else if(m_levelData.m_levelType == LEVEL_TYPE.EVENT){
				m_levelLabel.text = ZoneManager.Instance.GetZoneTitle();
				m_staminaCost = m_levelData.m_staminaCost;
			}
			m_staminaLabel.text = m_staminaCost.ToString();
		}else{
			m_levelLabel.text = string.Empty;
			m_staminaLabel.text = string.Empty;
		}
	}
	
	private void UpdateRewardContent()
	{		
		if(m_levelData != null){
			if(m_levelData.m_levelType == LEVEL_TYPE.DAILY){
				// Daily rewards depend on both the player's daily event level and the current
				// weekday.
				List<ShopItem> rewards = m_levelData.GetDailyRewards(ParseManager.Instance.GetDailyEventLevel(),TimeManager.Instance.GetDayOfWeek());
				m_rewardContent.gameObject.SetActive(true);
				
				for(int i=0; i<m_rewardIcons.Length; i++){
					if(i < rewards.Count){
						m_rewardIcons[i].gameObject.SetActive(true);
						m_rewardIcons[i].SetShopItem(rewards[i]);
					}else{
						m_rewardIcons[i].gameObject.SetActive(false);
					}
				}
				
				// The panel jumps to y = -100 and slides back to its resting y over 0.3 s; the
				// tweener is kept so PopupAboutToHide can pause it.
				Vector3 localPos = m_rewardContent.localPosition;
				localPos.y = -100f;
				m_rewardContent.localPosition = localPos;
				m_rewardTweener = m_rewardContent.DOLocalMoveY(m_defaultRewardPosY,0.3f);
			}
		}else{
			Debug.LogWarning("Level Data is NULL! Couldn't get rewards data");
		}
	}
	
	private void UpdatePowerSlotsPage(int page)
	{
		// Writes the page back as the equipped index and pushes that deck into the player
		// singleton before the stat labels are read from the player.
		UIUtils.UpdatePowerSlotsLockState(m_powerSlots,page);
		ParseManager.Instance.SetEquippedIndex(page);
		
		PowerCardData[] powers = ParseManager.Instance.GetEquippedPowers(page);
		Singleton<UserPlayer>.Instance.SetEquippedPowers(powers);
		UpdateEquippedPowersInfo();
		
		POWER_CARD_COLOR colorMatched = Singleton<UserPlayer>.Instance.GetPowerCardsMatchingColor();
		// TOTAL is treated as no matching colour and hides the back light.
		if(colorMatched != POWER_CARD_COLOR.TOTAL){
			m_powerBackLight.gameObject.SetActive(true);
			switch(colorMatched){
				case POWER_CARD_COLOR.BLUE: m_powerBackLight.SetSprite("ui_toolbar_flt_blue"); break;
				case POWER_CARD_COLOR.GREEN: m_powerBackLight.SetSprite("ui_toolbar_flt_green"); break;
				case POWER_CARD_COLOR.PURPLE: m_powerBackLight.SetSprite("ui_toolbar_flt_purple"); break;
				case POWER_CARD_COLOR.RED: m_powerBackLight.SetSprite("ui_toolbar_flt_red"); break;
				case POWER_CARD_COLOR.YELLOW: m_powerBackLight.SetSprite("ui_toolbar_flt_orange"); break;
			}
		}else{
			m_powerBackLight.gameObject.SetActive(false);
		}
		
		// Confirm is enabled first; only the page-0 checks below may disable it again.
		UIUtils.SetButtonEnabled(m_confirmBtn,true,BUTTON_STYLE.GREEN,BUTTON_STYLE.DARK_GREY);
		
		m_guildDeckOverlay.gameObject.SetActive(false);
		// Page 0 is blocked in two cases: when the player has no guild, or when the guild deck is
		// not available yet. The overlay's flag is false in the first case and true in the second.
		if(page == 0)
		{
			if(!GuildManager.Instance.GetHasGuild()) {
				m_guildDeckOverlay.gameObject.SetActive(true);
				m_guildDeckOverlay.SetIsGuildDeckAvailable(false);
				UIUtils.SetButtonEnabled(m_confirmBtn,false,BUTTON_STYLE.GREEN,BUTTON_STYLE.DARK_GREY);
			} else if(!ParseManager.Instance.IsGuildDeckAvailable()) {
				m_guildDeckOverlay.gameObject.SetActive(true);
				m_guildDeckOverlay.SetIsGuildDeckAvailable(true);
				UIUtils.SetButtonEnabled(m_confirmBtn,false,BUTTON_STYLE.GREEN,BUTTON_STYLE.DARK_GREY);
			}
		}
		
		m_pageIndicator.SetPage(page);
	}
	
	private void UpdatePowerSlotsColorMatching()
	{
		POWER_CARD_COLOR cardColor = Singleton<UserPlayer>.Instance.GetPowerCardsMatchingColor();
		// True when the deck's matching colour differs from the world's colour. Then every slot is
		// marked, and the rule message is shown with "_" replaced by the colour name.
		bool notUsed = cardColor != ZoneManager.Instance.GetSelectedColorWorld();
		for(int i=0; i<m_powerSlots.Count; i++){
			m_powerSlots[i].SetIsUsed(notUsed);
		}
		
		m_msgLabel.gameObject.SetActive(notUsed);
		
		if(notUsed){
			string colorText = PowerCardFactory.GetColorNameInText(ZoneManager.Instance.GetSelectedColorWorld());
			
			string ruleText = Language.Get("msg_color_world_rule","Message");
			ruleText = ruleText.Replace("_", colorText);
			
			m_msgLabel.text = ruleText;
		}
	}
	
	private void ResetPowerSlotsColorMatching()
	{
		m_leftColorLightSprite.gameObject.SetActive(false);
		m_rightColorLightSprite.gameObject.SetActive(false);
		
		m_msgLabel.gameObject.SetActive(false);
		for(int i=0; i<m_powerSlots.Count; i++){
			m_powerSlots[i].SetIsUsed(false);
		}
	}
	
	private void UpdateEquippedPowersInfo()
	{
		m_hpLabel.text = Singleton<UserPlayer>.Instance.UnitStat.m_hp.ToString();
		m_energyLabel.text = Singleton<UserPlayer>.Instance.UnitStat.m_mana.ToString();
		m_attackLabel.text = Singleton<UserPlayer>.Instance.UnitStat.m_baseDamage.ToString();
		m_weaponLabel.text = Singleton<UserPlayer>.Instance.UnitStat.m_weaponDamage.ToString();
		m_potionLabel.text = Singleton<UserPlayer>.Instance.UnitStat.m_hpPotionValue.ToString();
		m_crystalLabel.text = Singleton<UserPlayer>.Instance.UnitStat.m_manaPotionValue.ToString();
		m_arrowLabel.text = Singleton<UserPlayer>.Instance.UnitStat.m_arrowDamage.ToString();
		
		// Bounded by the player's equipped powers, not by m_powerSlots.Count.
		for(int i=0; i<Singleton<UserPlayer>.Instance.EquippedPowers.Length; i++){
			m_powerSlots[i].SetPowerCardData(Singleton<UserPlayer>.Instance.EquippedPowers[i]);
		}
	}
	
	public void NextPageButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		int index = ParseManager.Instance.GetEquippedIndex();
		// Wraps forward: with MaxPage 3, index 2 becomes 3 and then 0.
		if(++index >= m_pageIndicator.MaxPage){
			index = 0;
		}
		UpdatePowerSlotsPage(index);
		
		// A different deck may match the world colour differently, so colour levels check again
		// after each page change.
		if(m_levelData != null && m_levelData.m_levelType == LEVEL_TYPE.COLOR){
			UpdatePowerSlotsColorMatching();
		}
	}
	
	public void PrevPageButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		int index = ParseManager.Instance.GetEquippedIndex();
		// Wraps backward: index 0 becomes -1 and then MaxPage - 1.
		if(--index < 0){
			index = m_pageIndicator.MaxPage-1;
		}
		UpdatePowerSlotsPage(index);
		
		if(m_levelData != null && m_levelData.m_levelType == LEVEL_TYPE.COLOR){
			UpdatePowerSlotsColorMatching();
		}
	}
	
	public void HiveButtonMenuClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LoadingManager.Instance.LoadScene(SCENE_TYPE.HIVE_MENU_SCENE);
	}
	
	private void GuildDeckCountdownTimerCallback(GuildDeckTimerOverlay overlay)
	{
		// Unblocks page 0 when the overlay reports a refresh, but only while the popup is active
		// and page 0 is on screen.
		if(m_isActive && m_pageIndicator.CurrentPage == 0) {
			
			m_guildDeckOverlay.gameObject.SetActive(false);
			UIUtils.SetButtonEnabled(m_confirmBtn,true,BUTTON_STYLE.GREEN,BUTTON_STYLE.DARK_GREY);
		}
	}
	
	private void PowerSlotShowInfoCallback(PowerSlot slot, bool show)
	{
		// Opens the card preview only on a show event for a slot that holds a card.
		if(show && slot.PowerCardData != null) {
			
			PopupPowerCardPreview popPower = (PopupPowerCardPreview)m_manager.GetPopup(POPUP_TYPE.POWER_CARD_PREVIEW);
			popPower.SetPowerCard(slot.PowerCardData,0);
			m_manager.ShowTouchPopup(popPower, true);
		}
	}
	
	private void TimeManagerCountdownTimerCallback(CountdownTimer timer)
	{
		// Updates only while the daily timer label is visible.
		if(m_timerLabel.gameObject.activeInHierarchy) {
			m_timerLabel.text = timer.ToString();
		}
	}
	
	public override void CancelButtonClicked(tk2dUIItem item)
	{
		// Clears the level data that LoadLevelData stored in the game session, before the base
		// cancel runs.
		Singleton<GameSession>.Instance.SetLevelData(null);
		
		base.CancelButtonClicked(item);
	}
	
	public override void ConfirmButtonClicked(tk2dUIItem item)
	{
		base.ConfirmButtonClicked(item);
		
		StartCoroutine(ConfirmButtonCoroutine());
	}
	
	IEnumerator ConfirmButtonCoroutine()
	{
		// Covers confirming before the level data has loaded or after a failed query.
		if(m_levelData == null){
			yield break;
		}
		
		// With too little stamina, the stamina refill popup opens instead and nothing is spent.
		if(ParseManager.Instance.GetStamina() >= m_staminaCost){
			
			m_manager.ShowProgressUI();
			// The session is reset before the level data is set, so the reset doesn't clear it.
			Singleton<GameSession>.Instance.Reset();
			Singleton<GameSession>.Instance.SetLevelData(m_levelData);
			
			if(GuildManager.Instance.GetHasGuild()) {
				
				ParseGuildDictResult gr = new ParseGuildDictResult();
				StartCoroutine(GuildManager.Instance.RequestGameToken(gr));
				
				// Polls once per frame until the token request finishes; on failure the token is
				// null and the game still starts.
				while(!gr.IsCompleted) {
					yield return null;
				}
				
				if(gr.Success) {
					Debug.Log("Token received");
					Singleton<GameSession>.Instance.SetGameTokenDict(gr.Result);
				}else {
					Singleton<GameSession>.Instance.SetGameTokenDict(null);
				}
			}else {
				Singleton<GameSession>.Instance.SetGameTokenDict(null);
			}
			
			if(m_levelData.m_levelType == LEVEL_TYPE.DAILY){
				
				int levelNum = ParseManager.Instance.GetDailyEventLevel();
				
				if(levelNum == 0) {
					Singleton<SessionManager>.Instance.AddDailyEventCompleted();
				}
				
				int seed = ParseManager.Instance.GetDailyEventSeed();
				// A negative seed means none is stored. A new one is drawn from 1 up to
				// int.MaxValue - 1, because Random.Range excludes its int maximum, and it is saved
				// for reuse.
				if(seed < 0){
					seed = Random.Range(1,int.MaxValue);
					ParseManager.Instance.SetDailyEventSeed(seed);
					Debug.Log("Setting new Daily Seed: "+seed);
				}
				
				Debug.Log("Daily Player Level: "+levelNum+" | Seed: "+seed);
			}
			
			// Spent before SaveUser so the save includes the deduction.
			ParseManager.Instance.SetStamina(-m_staminaCost,true);
			
			// Set Guild Deck Refresh if the first deck is used
			if(m_pageIndicator.CurrentPage == 0){
				System.TimeSpan timeSpan = System.TimeSpan.FromMinutes(Global.GameData.GUILD_DECK_REFRESH_MINS);
				// Refresh time is the current date plus GUILD_DECK_REFRESH_MINS minutes.
				System.DateTime futTime = TimeManager.Instance.GetCurrentDate().Add(timeSpan);
				
				ParseManager.Instance.SetGuildDeckRefreshTime(futTime);
			}
			
			ParseResult r = new ParseResult();
			StartCoroutine(ParseManager.Instance.SaveUser(r));
			
			// Waits for the save; if it fails, the progress UI is hidden and the popup stays open.
			while(!r.IsCompleted){
				yield return null;
			}
			
			m_manager.HideProgressUI();
			
			if(r.Success){
				if(PopupLevelStartedCallback != null) {
					PopupLevelStartedCallback(this);
				}
				
				Global.IncreaseTotalGameCount();
				
				LoadingManager.Instance.LoadScene(SCENE_TYPE.GAME_SCENE);
				
				m_manager.NotifyPopupUIUpdate(this);
			}
		}else{
			PopupStaminaUI popup = (PopupStaminaUI)m_manager.GetPopup(POPUP_TYPE.STAMINA_REFILL);
			m_manager.ShowPopup(popup, true);
		}
	}
	
	IEnumerator LoadLevelData()
	{
		// Online, the query is picked by world type and runs as its own coroutine while this one
		// polls each frame.
		if(ParseManager.Instance.GetIsOnline()){
			m_manager.ShowProgressUI();
			
			ParseQueryLevelResult r = new ParseQueryLevelResult();
			
			if(m_worldType == WORLD_TYPE.DAILY_WORLD){
				int level = ParseManager.Instance.GetDailyPlayerLevel();
				StartCoroutine(ParseManager.Instance.QueryDailyEvent(level,r));
			}else if(m_worldType == WORLD_TYPE.COLOR_WORLD){
				StartCoroutine(ParseManager.Instance.QueryColorEvent(r));
			}else{
				StartCoroutine(ParseManager.Instance.QueryLevelData(ZoneManager.Instance.GetZone(),ZoneManager.Instance.GetZoneDifficulty(),m_levelIndex,r));
			}
			
			while(!r.IsCompleted){
				yield return null;
			}
			
			m_manager.HideProgressUI();
			
			// On failure m_levelData stays null, so the labels stay blank, confirm does nothing
			// and no fetched event is raised.
			if(r.Success){
				m_levelData = r.LevelData;
				
				if(m_levelData.m_levelType == LEVEL_TYPE.DAILY){
					Debug.Log("Daily Level: "+m_levelData.m_name+" | Player Daily Level: "+ParseManager.Instance.GetDailyPlayerLevel());
				}
				
				UpdateLevelInfoLabel();
				UpdateRewardContent();
				
				Singleton<GameSession>.Instance.SetLevelData(m_levelData);
				
				if(PopupLevelDataFetchedCallback != null){
					PopupLevelDataFetchedCallback(this);
				}
				
				Debug.Log(m_levelData.m_displayName+" fetched");
			}
		}else{
			// Offline, the data comes from the zone manager's local sources; for other worlds, the
			// level button type picks which one.
			if(m_worldType == WORLD_TYPE.DAILY_WORLD){
				m_levelData = ZoneManager.Instance._GetOfflineDailyLevelData();
				Debug.Log("Daily Level: "+m_levelData.m_name);
			}else if(m_worldType == WORLD_TYPE.COLOR_WORLD){
				m_levelData = ZoneManager.Instance._GetOfflineColorLevelData();
			}else{	
				// A button type other than these three leaves m_levelData null.
				switch(m_levelType)
				{
					case LEVEL_BUTTON_TYPE.NORMAL: 
						m_levelData = ZoneManager.Instance._GetOfflineLevelData(ZoneManager.Instance.GetZone(),ZoneManager.Instance.GetZoneDifficulty(),m_levelIndex); break;
					case LEVEL_BUTTON_TYPE.SPECIAL:
						m_levelData = ZoneManager.Instance._GetTestLevelDataByLevelIndex(m_levelIndex); break;
					case LEVEL_BUTTON_TYPE.TEST:
						m_levelData = ZoneManager.Instance._GetTestLevelDataByIndex(m_levelIndex); break;
				}
			}
			
			// Unlike the online path, the session data and the fetched event don't depend on a
			// result flag here.
			Singleton<GameSession>.Instance.SetLevelData(m_levelData);
			
			UpdateLevelInfoLabel();
			UpdateRewardContent();
			
			if(PopupLevelDataFetchedCallback != null){
				PopupLevelDataFetchedCallback(this);
			}
		}
	}
}
