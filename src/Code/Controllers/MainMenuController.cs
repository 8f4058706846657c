/*
 * Runs the main menu scene. Awake records where each of the four sub-menu button groups rests,
 * then shrinks them to zero. Start wires popup, color-map, event and timer callbacks, scrolls the
 * planet view to the zone held by ZoneManager, and decides which entry popup, tutorial or reopened
 * map to show. Planet clicks open the main, color or event map through the Set*Visible methods,
 * and TutorialForceBackButtonCallback closes whichever map matches the current world type before
 * resetting ZoneManager. A pool of thirty level buttons is built once and repositioned per zone,
 * and the sub-menu buttons fly out from and back to their main button with DOTween tweens, guarded
 * by m_isSubButtonsPlaying and m_currentSubType.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Newtonsoft.Json;

public class MainMenuController : UIBaseController 
{
	/// <summary>
	/// Seconds used by the sub-button move and scale tweens and by the overlay fade in
	/// ShowSubButtons, HideSubButtons and the overlay methods.
	/// </summary>
	private const float SUB_DURATION = 0.17f;

	/// <summary>
	/// When set, OnPlanetScroll logs every new scroll value.
	/// </summary>
	public bool _debugScrollerValue		= false;
	
	public TutorialMenuManager m_tutorialMenuManager	= null;
	public tk2dCamera m_camera							= null;
	public GameObject m_levelButtonPrefab				= null;
	public tk2dUIScrollableArea m_mapScrollable			= null;
	public Transform m_mapOffsetRoot					= null;
	public GameObject m_bgPlanets						= null;
	public tk2dSprite m_mapBg							= null;
	public tk2dSprite m_mapUpperTile					= null;
	public tk2dSprite m_mapLowerTile					= null;
	public tk2dSprite m_alienSprite						= null;
	public tk2dUIScrollableArea m_scrollArea			= null;
	public PlayerToolbar m_playerToolbar				= null;
	public Transform m_levelBackButton					= null;
	public Transform m_colorLevelBackButton				= null;
	public Transform m_eventLevelBackButton				= null;
	public Transform m_bgRoot							= null;
	public tk2dSprite m_subMenuOverlay					= null;
	public tk2dTextMesh m_planetLabel					= null;
	public tk2dTextMesh m_colorPlanetLabel				= null;
	public tk2dTextMesh m_eventPlanetLabel				= null;
	/// <summary>
	/// Indexed by (int)ZONE_TYPE in Start, so array order must follow the enum; element 4 is the
	/// planet whose shield breaks when the gate animation ends.
	/// </summary>
	public PlanetUICore[] m_planets						= null;
	public DailyPlanet m_dailyPlanet					= null;
	public ColorMapUI m_colorMapUI						= null;
	public ColorPlanet m_colorPlanet					= null;
	public EventMapUI m_eventMapUI						= null;
	public EventSpaceshipUI m_eventSpaceshipUI			= null;
	/// <summary>
	/// Indexed by (int)MAIN_MENU_SUB_TYPE when sub buttons fly out from and back to their parent,
	/// so the order must match that enum. All are hidden until the main-buttons unlock tutorial is
	/// completed.
	/// </summary>
	public Transform[] m_mainButtons					= null;
	public Transform[] m_alienButtons					= null;
	public Transform[] m_shopButtons					= null;
	public Transform[] m_friendButtons					= null;
	public Transform[] m_optionButtons					= null;
	public GameObject m_testPlanet						= null;
	public PromotionUI m_promoUI						= null;
	public tk2dBaseSprite m_gsIconSprite				= null;
	public tk2dTextMesh m_gsLabel						= null;
	public SpaceshipUI m_spaceshipPlanet				= null;
	public SpaceshipUI m_spaceshipMap					= null;
	/// <summary>
	/// Element i is paired with element i of Global.ExpeditionCollectionData.m_dataList in
	/// UpdateExpeditions, and the array is handed to the expedition popup.
	/// </summary>
	public CountdownTimer[] m_expeditionTimers			= null;
	public tk2dTextMesh m_completedExpeLabel			= null;
	public PlanetGateUI m_planetGateUI					= null;

	/// <summary>
	/// World-space resting positions captured in Awake; ShowSubButtons tweens each button from its
	/// main button to the matching entry here.
	/// </summary>
	private Vector3[] m_alienDefPosList					= null;
	private Vector3[] m_shopDefPosList					= null;
	private Vector3[] m_friendDefPosList				= null;
	private Vector3[] m_optionDefPosList				= null;
	private Vector3[] m_messageDefPosList				= null;

	/// <summary>
	/// TOTAL means no sub-menu group is open.
	/// </summary>
	private MAIN_MENU_SUB_TYPE m_currentSubType			= MAIN_MENU_SUB_TYPE.TOTAL;
	/// <summary>
	/// The sub-button group currently shown, or null when none is; AndroidBackButtonClicked uses
	/// non-null to decide to close the sub-menu first.
	/// </summary>
	private Transform[] m_currentButtons				= null;
	/// <summary>
	/// Set when a show or toggle-close starts and cleared by a tween completion callback;
	/// ShowSubButtons ignores new requests while it is true.
	/// </summary>
	private bool m_isSubButtonsPlaying					= false;

	/// <summary>
	/// Cached in SparkButtonClicked so PopupUIUpdateCallback can refresh the spark popup's labels
	/// after a conversion.
	/// </summary>
	private PopupSparkUI m_popupSparkUI					= null;

	private List<LevelButtonUI> m_levelButtonList		= null;
	private Tweener m_promotionTweener					= null;

	/// <summary>
	/// -1 is a sentinel: the first OnPlanetScroll call only records the value, so the background is
	/// not shifted by the initial jump.
	/// </summary>
	private float m_lastScroll							= -1f;
	
	/// <summary>
	/// Zone and difficulty whose map was last shown; PlanetButtonClicked asks for a material and
	/// tile reload only when the clicked planet differs from these.
	/// </summary>
	private ZONE_TYPE m_lastLoadedZone					= ZONE_TYPE.TOTAL;
	private ZONE_DIFFICULTY_TYPE m_lastLoadedType		= ZONE_DIFFICULTY_TYPE.TOTAL;

	/// <summary>
	/// Passed as the animate flag when PlanetButtonClicked opens a map. Start clears it when
	/// reopening the previous map so it appears without a fade, and PlanetButtonClicked sets it
	/// back to true afterwards.
	/// </summary>
	private bool m_fadeInMap							= false;
	/// <summary>
	/// The level popup instance is fetched on every show, so this flag keeps its button and
	/// data-fetched callbacks from being subscribed more than once.
	/// </summary>
	private bool m_isPopupLevelCallbackAssigned			= false;
	/// <summary>
	/// True when a menu tutorial became active on entry or on a map open; Start uses it to hold
	/// back the rate-us and promotion bundle popups.
	/// </summary>
	private bool m_hasOnEnterTutorial					= false;

	/// <summary>
	/// Local position the map spaceship tweens back to after SetMapVisible places it at y = 800.
	/// </summary>
	private Vector3 m_defaultSpaceshipMapPos			= Vector3.zero;
	/// <summary>
	/// Key of the map material last loaded, so reopening a map with the same key skips
	/// Resources.Load.
	/// </summary>
	private string m_lastMapMaterialKey					= null;

	protected override void Awake()
	{
		base.Awake();

		// Each group's world position is stored before its scale is set to zero, so the buttons
		// stay invisible until ShowSubButtons scales them up and moves them back to these
		// positions.
		m_alienDefPosList = new Vector3[m_alienButtons.Length];
		for (int i=0; i<m_alienButtons.Length; i++)
		{
			m_alienDefPosList[i] = m_alienButtons[i].position;
			m_alienButtons[i].transform.localScale = Vector3.zero;
		}

		m_shopDefPosList = new Vector3[m_shopButtons.Length];
		for (int i=0; i<m_shopButtons.Length; i++)
		{
			m_shopDefPosList[i] = m_shopButtons[i].position;
			m_shopButtons[i].transform.localScale = Vector3.zero;
		}
		
		m_friendDefPosList = new Vector3[m_friendButtons.Length];
		for (int i=0; i<m_friendButtons.Length; i++)
		{
			m_friendDefPosList[i] = m_friendButtons[i].position;
			m_friendButtons[i].transform.localScale = Vector3.zero;
		}

		m_optionDefPosList = new Vector3[m_optionButtons.Length];
		for (int i=0; i<m_optionButtons.Length; i++)
		{
			m_optionDefPosList[i] = m_optionButtons[i].position;
			m_optionButtons[i].transform.localScale = Vector3.zero;
		}
		
		// Read before the spaceship is deactivated below, so the resting position is taken from
		// the scene layout.
		m_defaultSpaceshipMapPos = m_spaceshipMap.transform.localPosition;

		// TOTAL in all three fields means no sub-menu and no loaded map, which forces the first
		// map open to load its material.
		m_currentSubType = MAIN_MENU_SUB_TYPE.TOTAL;
		m_lastLoadedZone = ZONE_TYPE.TOTAL;
		m_lastLoadedType = ZONE_DIFFICULTY_TYPE.TOTAL;
		
		m_alienSprite.SetSprite(AlienData.GetBigAlienSpriteName(Singleton<UserPlayer>.Instance.AlienData));
		m_testPlanet.SetActive(false);
		m_gsIconSprite.SetSprite(UIUtils.GetBigGameServiceIconName());
		m_gsLabel.text = UIUtils.GetGameServiceLabel();
		
		m_spaceshipMap.gameObject.SetActive(false);
		m_spaceshipPlanet.gameObject.SetActive(false);
	}

	private void Start()
	{
		ParseManager.Instance.UpdateTotalSpeedRewardsCount(-1);

		bool hasRateUsShown = false;

		m_hasOnEnterTutorial = false;
		
		// The popup manager is set up before anything in Start asks it for a popup.
		m_popupManager.InitPopupManager(SCENE_TYPE.MAIN_MENU_SCENE);
		m_popupManager.PopupUIUpdateCallback += PopupUIUpdateCallback;
		m_popupManager.PopupUIDidEnterCallback += PopupUIDidEnterCallback;
		m_popupManager.PopupUIAboutToExitCallback += PopupUIAboutToExitCallback;

		TimeManager.Instance.InitColorMapTimer();
		TimeManager.Instance.InitGuildDeckTimer();

		m_colorMapUI.OnColorMapUICallback += OnColorMapUICallback;
		m_colorMapUI.OnColorMapUnlockedCallback += OnColorMapUnlockedCallback;
		// The color planet counts as unlocked once the color map timer has ended.
		m_colorPlanet.SetIsColorPlanetUnlocked(TimeManager.Instance.GetColorMapTimer().IsTimerEnded());
		// If the color planet is unlocked but its intro tutorial is not completed, world and zone
		// are cleared, so the reopen checks below do not reopen a map over the planet view.
		if(ParseManager.Instance.IsColorPlanetUnlocked() && !ParseManager.Instance.IsTutorialCompleted(Global.KEY_SHOW_COLOR_PLANET))
		{
			ZoneManager.Instance.SetWorldType(WORLD_TYPE.NONE);
			ZoneManager.Instance.SetZone(ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL);
		}
		
		m_promoUI.InitPromotionUI(this);

		// Lengthens the scrollable area by the absolute screen offset and shifts the map root up
		// by half of it; for example, an offset of -100 adds 100 to the visible length and moves
		// the root up 50.
		float amount = Mathf.Abs(UIUtils.GetScrollingOffset());
		m_mapScrollable.VisibleAreaLength += amount;
		m_mapOffsetRoot.transform.Translate(0f, (amount*0.5f), 0f);

		m_fadeInMap = true;
		// The first ScrollToZone call only seeds m_lastScroll through OnPlanetScroll, so the
		// background starts unshifted.
		ScrollToZone(ZoneManager.Instance.GetWorldType(), ZoneManager.Instance.GetZone());

		InitLevelButtons();

		// Collects sprite names of aliens whose level info has a first entry above zero, then
		// removes random entries until at most five remain. For example, eight owned aliens lose
		// three random names, and every planet receives the same list.
		List<string> availableAliens = new List<string>();
		for (int i=0; i<Global.AlienCollectionData.m_alienList.Count; i++)
		{
			AlienData data = Global.AlienCollectionData.m_alienList[i];
			int[] info = ParseManager.Instance.GetAlienLevelInfo(data.m_alienId);
			if(info[0] > 0)
			{
				availableAliens.Add(data.m_spriteName);
			}
		}
		while(availableAliens.Count > 5)
		{
			int num = Random.Range(0, availableAliens.Count);
			availableAliens.RemoveAt(num);
		}
		
		for (int i=0; i<m_planets.Length; i++) 
		{
			m_planets[i].UpdatePlanetUICore(availableAliens);
		}

		m_tutorialMenuManager.InitTutorialMenuManager();
		bool hasOnEnter = true;
		// A freshly unlocked difficulty or zone takes priority over reopening the previous map.
		ZONE_DIFFICULTY_TYPE newDiff = ZoneManager.Instance.GetNewUnlockedDifficulty();
		ZONE_TYPE newZone = ZoneManager.Instance.GetNewUnlockedZone();
		if(newDiff != ZONE_DIFFICULTY_TYPE.TOTAL || newZone != ZONE_TYPE.TOTAL)
		{
			// For a new difficulty, the current zone's planet hides and then shows the other
			// planet for that difficulty; the zone and world are then reset and the unlock flags
			// cleared, so the next entry does not repeat this.
			if(newDiff != ZONE_DIFFICULTY_TYPE.TOTAL)
			{
				int ind = (int)ZoneManager.Instance.GetZone();
				m_planets[ind].HideOtherPlanet(newDiff);
				m_planets[ind].ShowOtherPlanet(newDiff);
			}
			ZoneManager.Instance.SetZone(ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL);
			ZoneManager.Instance.SetWorldType(WORLD_TYPE.NONE);
			ZoneManager.Instance.ResetNewUnlock();
		}
		else
		{
			// Returning from a main-world level, or from an unfinished color world, reopens that
			// map immediately without a fade and skips the main-menu entry tutorial.
			if(ZoneManager.Instance.GetWorldType() == WORLD_TYPE.MAIN_WORLD)
			{
				hasOnEnter = false;
				m_fadeInMap = false;
				PlanetButtonClicked(m_planets[(int)ZoneManager.Instance.GetZone()].GetButton(ZoneManager.Instance.GetZoneDifficulty()));
			}
			else if(ZoneManager.Instance.GetWorldType() == WORLD_TYPE.COLOR_WORLD && !ParseManager.Instance.IsColorPlanetCompleted())
			{
				hasOnEnter = false;
				m_fadeInMap = false;
				ColorPlanetButtonClicked(null);
			}
		}
		if(hasOnEnter)
		{
			m_hasOnEnterTutorial = m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.MAIN_MENU);
		}
		// The event spaceship and its play callback exist only while an event runs and its
		// tutorial is completed.
		if(EventLevelManager.Instance.GetIsEventRunning() && ParseManager.Instance.IsTutorialCompleted(Global.KEY_SHOW_EVENT_LEVEL))
		{
			m_eventSpaceshipUI.gameObject.SetActive(true);
			m_eventMapUI.OnEventPlayButtonClicked += OnEventPlayButtonClicked;
		}
		else
		{
			m_eventSpaceshipUI.gameObject.SetActive(false);
			Debug.Log("No event running");
		}
		// Rate-us appears only after a win with status NONE or LATER, with ZONE_1 normal completed
		// and no entry tutorial active, and only when (m_levelIndex + 1) is a multiple of 5. For
		// example, index 9 gives 10 % 5 == 0 and shows it, while index 10 gives 11 and does not.
		if(ParseManager.Instance.IsRateUsEnabled() && !m_hasOnEnterTutorial)
		{
			RATE_US_STATUS status = ParseManager.Instance.GetRateUsStatus();
			if(status == RATE_US_STATUS.NONE || status == RATE_US_STATUS.LATER)
			{
				if(Singleton<GameSession>.Instance.GetLevelData() != null && 
				   Singleton<GameSession>.Instance.GetIsWin() &&
				   ParseManager.Instance.IsZoneCompleted(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL) &&
				   ((Singleton<GameSession>.Instance.GetLevelData().m_levelIndex+1)%5) == 0)
				{
					hasRateUsShown = true;
					PopupRateUsUI popup = (PopupRateUsUI)m_popupManager.GetPopup(POPUP_TYPE.RATE_US);
					m_popupManager.ShowPopup(popup, true, true);
				}
			}
		}

		// Cleared after the rate-us check has read the finished level.
		Singleton<GameSession>.Instance.SetLevelData(null);

		// Becomes true when the VIP-expiry popup is shown, which keeps the promotion bundle popup
		// below from stacking on it.
		bool hasProceededPopup = false;
		// VIP handling starts only after the shop tutorial. A valid, unrewarded VIP gets its
		// reward coroutine; an expired VIP whose reminder was not shown gets its promo expiry data
		// cleared and the subscribe popup.
		if(ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_SHOP))
		{
			if(ParseManager.Instance.IsVIPValid())
			{
				if(!ParseManager.Instance.GetIsVIPRewarded())
				{
					StartCoroutine(ReceiveVIPRewardCoroutine());
				}
				else
				{
					Debug.Log("IS VIP but reward has been given!");
				}
			}
			else
			{
				if(!ParseManager.Instance.IsVIPReminderShown() && ParseManager.Instance.IsVIPExpired())
				{
					m_promoUI.RemoveAllVIPPromoDataExpiryDate();
					PopupShopSubscribe popup = (PopupShopSubscribe)m_popupManager.GetPopup(POPUP_TYPE.SHOP_SUBSCRIBE);
					m_popupManager.ShowPopup(popup, true, true);
					hasProceededPopup = true;
				}
				else
				{
					Debug.Log("NOT VIP!");
				}
			}
		}
		// A bundle popup is shown only when no VIP popup and no tutorial is active, and its promo
		// id is recorded as shown.
		m_promoUI.InitPromotionUIItems();
		if(!hasProceededPopup && !m_hasOnEnterTutorial)
		{
			PromotionData data = m_promoUI.GetPopupPromotionData();
			if(data != null)
			{
				ShopBundleData bundleData = Global.ShopCollectionData.GetBundleDataByBundleId(data.m_stringData);
				m_promoUI.ShowPromoBundlePopup(bundleData);
				ParseManager.Instance.AddShownPromotionBundle(data.m_promoId);
			}
		}

		if(ParseManager.Instance.IsTutorialCompleted(Global.KEY_AFTER_ALIEN_UPGRADE))
		{
			// The ad supply manager is started only after the alien-upgrade tutorial, and the
			// planet spaceship is shown when a planet supply is ready.
			AdSupplyManager.Instance.InitAdSupplyManager();
			m_spaceshipPlanet.gameObject.SetActive(AdSupplyManager.Instance.IsPlanetSupplyReady);
		}

		Singleton<AchievementManager>.Instance.CheckAllAchievements();

		if(ParseManager.Instance.GetIsOnline())
		{
			StartCoroutine(FriendManager.Instance.InitNotificationList());
		}

		if(!ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_MAIN_BUTTONS))
		{
			for (int i=0; i<m_mainButtons.Length; i++) 
			{
				m_mainButtons[i].gameObject.SetActive(false);
			}
		}

		// Before the level-1 tutorial is done, the partial main story plays instead of an
		// interstitial ad. After it, the ad is skipped if the rate-us popup was just opened.
		if(!ParseManager.Instance.IsTutorialCompleted(Global.KEY_LEVEL_1))
		{
			ShowMainStory(false);
		}
		else
		{
			if(!hasRateUsShown)
			{
				Global.ShowMainMenuInterstitialAd();
			}
		}

		IAPManager.Instance.ProcessOwnedItemList();

		// Global.IsPromoShown is set even when the shop tutorial is incomplete, so in that case
		// the internal promo is skipped for as long as the flag stays set.
		if(!Global.IsPromoShown)
		{
			if(ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_SHOP))
			{
				StartCoroutine(ShowInternalPromoCoroutine(0.5f));
			}
			Global.IsPromoShown = true;
		}

		// UpdateExpeditions(true) starts the timers before the callbacks are attached; later
		// recounts come from OnExpeditionTimerCallback.
		UpdateExpeditions(true);
		for (int i=0; i<m_expeditionTimers.Length; i++) 
		{
			m_expeditionTimers[i].CountdownTimerCallback += OnExpeditionTimerCallback;
		}
		// While the gate is locked, it is marked ready once the speed reward count reaches the
		// second-world unlock count, and its animation-end handler is attached.
		if(!ParseManager.Instance.GetIsPlanetGateUnlocked())
		{
			m_planetGateUI.OnPlanetGateUIAnimationEnded += OnPlanetGateUIAnimationEnded;
			m_planetGateUI.SetIsGateReady(ParseManager.Instance.GetTotalSpeedRewardsCount() >= Global.GameData.m_secondWorldUnlockCount);
		}
		else
		{
			m_planetGateUI.gameObject.SetActive(false);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Kills every running DOTween tween without completing it, so OnComplete callbacks that
		// reference this controller's objects do not run after it is destroyed.
		DOTween.KillAll(false);
	}

	/// <summary>
	/// Maps a world and zone to a fixed scroll value between 0 and 1. ZONE_0, ZONE_1 and TOTAL give
	/// 1 and ZONE_6 gives 0; the daily, color and event worlds have their own values, and any other
	/// world gives 1.
	/// </summary>
	private void ScrollToZone(WORLD_TYPE world, ZONE_TYPE type)
	{
		if(world == WORLD_TYPE.MAIN_WORLD || world == WORLD_TYPE.PARALLEL_WORLD)
		{
			switch(type)
			{
			case ZONE_TYPE.ZONE_0:
			case ZONE_TYPE.ZONE_1:
				m_scrollArea.Value = 1f;
				break;
			case ZONE_TYPE.ZONE_2:
				m_scrollArea.Value = 0.8f;
				break;
			case ZONE_TYPE.ZONE_3:
				m_scrollArea.Value = 0.5f;
				break;
			case ZONE_TYPE.ZONE_4:
				m_scrollArea.Value = 0.29f;
				break;
			case ZONE_TYPE.ZONE_5:
				m_scrollArea.Value = 0.07f;
				break;
			case ZONE_TYPE.ZONE_6:
				m_scrollArea.Value = 0f;
				break;
			case ZONE_TYPE.TOTAL:
				m_scrollArea.Value = 1f;
				break;
			}
		}
		else if(world == WORLD_TYPE.DAILY_WORLD)
		{
			m_scrollArea.Value = 0.85f;
		}
		else if(world == WORLD_TYPE.COLOR_WORLD)
		{
			m_scrollArea.Value = 0.5f;
		}
		else if(world == WORLD_TYPE.EVENT_WORLD)
		{
			m_scrollArea.Value = 0.64f;
		}
		else
		{
			m_scrollArea.Value = 1f;
		}
		
		// Setting Value in code is followed by a manual OnPlanetScroll call so the background
		// offset tracks the new position.
		OnPlanetScroll(m_scrollArea);
	}

	/// <summary>
	/// Builds a pool of 30 inactive level buttons under the map background, wired to the press,
	/// release and start handlers, with index -1 until a zone assigns them. Zones with more levels
	/// show only the first 30, because the update loops run over this list.
	/// </summary>
	private void InitLevelButtons()
	{
		m_levelButtonList = new List<LevelButtonUI>();
		for (int i=0; i<30; i++) 
		{
			GameObject go = GameObject.Instantiate(m_levelButtonPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.parent = m_mapBg.transform;
			LevelButtonUI level = go.GetComponent<LevelButtonUI>();
			tk2dUIItem item = level.GetComponent<tk2dUIItem>();
			item.OnDownUIItem += ButtonDown;
			item.OnUpUIItem += ButtonUp;
			item.OnClickUIItem += StartButtonClicked;
			level.m_levelIndex = -1;

			m_levelButtonList.Add(level);
			level.gameObject.SetActive(false);

			// Only the first five buttons get the tags LevelBtn0 to LevelBtn4.
			if(i < 5)
			{
				string name = "LevelBtn" + i;
				go.tag = name;
			}
		}
	}

	/// <summary>
	/// Opening a main-world map needs two checks: the zone must be unlocked, and the speed reward
	/// count must reach the zone's parallel unlock count. For example, 12 rewards against a count
	/// of 15 shows the speed reward popup with 12 of 15 instead of the map.
	/// </summary>
	public void PlanetButtonClicked(tk2dUIItem item)
	{
		PlanetUI planet = item.GetComponent<PlanetUI>();
		bool unlocked = ParseManager.Instance.IsZoneUnlocked(planet.m_zone, planet.m_difficulty);

		if(unlocked)
		{
			int r = ParseManager.Instance.GetTotalSpeedRewardsCount();
			int unlockCount = Global.GameData.GetParallelUnlockCount(planet.m_zone, planet.m_difficulty);
			if(r >= unlockCount)
			{
				m_planetLabel.text = ZoneManager.GetZoneTitle(WORLD_TYPE.MAIN_WORLD, planet.m_zone, planet.m_difficulty).ToUpper();
				ZoneManager.Instance.SetZone(planet.m_zone, planet.m_difficulty);
				
				bool updateMaterial = false;
				// The material and tiles are reloaded only when the zone or difficulty differs
				// from the last map shown.
				if(planet.m_zone != m_lastLoadedZone || planet.m_difficulty != m_lastLoadedType)
				{
					updateMaterial = true;
				}
				
				SetMapVisible(true, m_fadeInMap, updateMaterial);
				UpdateLevelButtonsUI(planet.m_zone, planet.m_difficulty);
				m_lastLoadedZone = planet.m_zone;
				m_lastLoadedType = planet.m_difficulty;
				m_fadeInMap = true;

				// The result is kept so later entry popups know a map tutorial is running.
				m_hasOnEnterTutorial = m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.MAIN_MAP_MENU);
			}
			else
			{
				PopupSpeedRewardUI popup = (PopupSpeedRewardUI)m_popupManager.GetPopup(POPUP_TYPE.SPEED_REWARD);
				popup.SetSpeedRewardUI(ZoneManager.GetZoneTitle(WORLD_TYPE.MAIN_WORLD, planet.m_zone, planet.m_difficulty), ParseManager.Instance.GetTotalSpeedRewardsCount(), unlockCount);
				m_popupManager.ShowPopup(popup, true, true);
			}
		}
		else
		{
			m_popupManager.ShowBasicMessagePopup(Language.Get("msg_planet_locked"), ZoneManager.GetZoneTitle(WORLD_TYPE.MAIN_WORLD, planet.m_zone, planet.m_difficulty));
		}
	}

	/// <summary>
	/// The daily planet is playable while the daily event level is below 2: 0 or 1 opens the level
	/// popup for the player's level index, and 2 shows the done message. A full inventory blocks
	/// entry.
	/// </summary>
	public void DailyPlanetButtonClicked(tk2dUIItem item)
	{
		m_tutorialMenuManager.HideMenuTutorial();
		bool unlocked = ParseManager.Instance.IsTutorialCompleted(m_dailyPlanet.m_unlockKey);
		if(unlocked)
		{
			int count = ParseManager.Instance.GetDailyEventLevel();
			if(count < 2)
			{
				if(!Singleton<UserPlayer>.Instance.IsInventoryExceedsLimit())
				{
					ZoneManager.Instance.ChangeToDailyEventZone();
					ShowLevelPopup(ParseManager.Instance.GetPlayerLevelIndex(), LEVEL_BUTTON_TYPE.SPECIAL, WORLD_TYPE.DAILY_WORLD);
				}
				else
				{
					PopupUIBase popup = m_popupManager.GetPopup(POPUP_TYPE.INVENTORY_FULL);
					m_popupManager.ShowPopup(popup, true, true);
				}
			}
			else
			{
				m_popupManager.ShowBasicMessagePopup(Language.Get("msg_daily_done"), ZoneManager.GetZoneTitle(WORLD_TYPE.DAILY_WORLD, ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL), true, true);
			}
		}
		else
		{
			m_popupManager.ShowBasicMessagePopup(Language.Get("msg_daily_planet_locked"), ZoneManager.GetZoneTitle(WORLD_TYPE.DAILY_WORLD, ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL));
		}
	}

	/// <summary>
	/// A full inventory blocks the color map; otherwise the world switches to the color planet
	/// before the map and its title are shown.
	/// </summary>
	public void ColorPlanetButtonClicked(tk2dUIItem item)
	{
		if(!Singleton<UserPlayer>.Instance.IsInventoryExceedsLimit())
		{
			ZoneManager.Instance.ChangeToColorPlanet();
			m_colorPlanetLabel.text = ZoneManager.GetZoneTitle(WORLD_TYPE.COLOR_WORLD, ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL).ToUpper();
			SetColorMapVisible(true);
		}
		else
		{
			PopupUIBase popup = m_popupManager.GetPopup(POPUP_TYPE.INVENTORY_FULL);
			m_popupManager.ShowPopup(popup, true, true);
		}
	}

	/// <summary>
	/// Same inventory check as the color planet, then switches to the event planet and shows the
	/// event map.
	/// </summary>
	public void EventPlanetButtonClicked(tk2dUIItem item)
	{
		if(!Singleton<UserPlayer>.Instance.IsInventoryExceedsLimit())
		{
			ZoneManager.Instance.ChangeToEventPlanet();
			m_eventPlanetLabel.text = ZoneManager.GetZoneTitle(WORLD_TYPE.EVENT_WORLD, ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL).ToUpper();
			SetEventMapVisible(true);
		}
		else
		{
			PopupUIBase popup = m_popupManager.GetPopup(POPUP_TYPE.INVENTORY_FULL);
			m_popupManager.ShowPopup(popup, true, true);
		}
	}

	/// <summary>
	/// Shows how many speed rewards the player has against the second-world unlock count.
	/// Confirming that popup reaches PopupUIUpdateCallback, which disables input and starts the
	/// gate unlock.
	/// </summary>
	public void PlanetGateButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		if(!ParseManager.Instance.GetIsPlanetGateUnlocked())
		{
			PopupSpeedRewardUI popup = (PopupSpeedRewardUI)m_popupManager.GetPopup(POPUP_TYPE.SPEED_REWARD);
			popup.SetSecondWorldUI(ParseManager.Instance.GetTotalSpeedRewardsCount(), Global.GameData.m_secondWorldUnlockCount);
			m_popupManager.ShowPopup(popup, true, true);
		}
		else
		{
			Debug.LogWarning("Planet gate has been unlocked!");
		}
	}

	/// <summary>
	/// Shows the test levels using ZONE_1 map positions, numbering the buttons from 1 and setting
	/// all of them to unlocked TEST buttons.
	/// </summary>
	public void TestPlanetButtonClicked(tk2dUIItem item)
	{
		ZoneManager.Instance.SetZone(ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL);
		ZoneManager.Instance.SetWorldType(WORLD_TYPE.PARALLEL_WORLD);

		SetMapVisible(true, true, false);

		int levelTotal = ZoneManager.Instance._GetTotalTestLevels();
		List<Vector3> posList = FileUtils.LoadDataFromResources<List<Vector3>>(ZoneManager.GetMapDataName(ZONE_TYPE.ZONE_1), "Background/MapData");
		for (int i=0; i<m_levelButtonList.Count; i++) 
		{
			if(i < levelTotal)
			{
				m_levelButtonList[i].gameObject.SetActive(true);
				m_levelButtonList[i].transform.localPosition = posList[i];
				m_levelButtonList[i].transform.Translate(0f, 0f, -1f);
				m_levelButtonList[i].m_levelLabel.text = (i+1).ToString();
				m_levelButtonList[i].m_type = LEVEL_BUTTON_TYPE.TEST;
				m_levelButtonList[i].SetLevelButtonUI(i, LEVEL_STATUS.UNLOCKED, false, true);
			}
			else
			{
				m_levelButtonList[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Falls back to ZONE_1 positions when the zone has no map data. A button is shown only while
	/// its index is below the position count, the zone's level total and the progress array length.
	/// </summary>
	private void UpdateLevelButtonsUI(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type)
	{
		m_alienSprite.gameObject.SetActive(false);
		List<Vector3> posList = FileUtils.LoadDataFromResources<List<Vector3>>(ZoneManager.GetMapDataName(zone), "Background/MapData");
		if(posList == null)
		{
			posList = FileUtils.LoadDataFromResources<List<Vector3>>(ZoneManager.GetMapDataName(ZONE_TYPE.ZONE_1), "Background/MapData");
		}
		int max = ZoneManager.Instance.GetZoneTotalLevels(zone, type);
		int[] progresses = ParseManager.Instance.GetLevelProgresses(zone, type);

		bool setObjective = false;
		for (int i=0; i<m_levelButtonList.Count; i++) 
		{
			if(i < posList.Count && i < max && i < progresses.Length)
			{
				int level = i+1;
				// Every fifth level is a mid-boss: levels 5, 10 and 15 give level % 5 == 0.
				bool isMidBoss = (level%5) == 0;
				m_levelButtonList[i].gameObject.SetActive(true);
				m_levelButtonList[i].transform.localPosition = posList[i];
				m_levelButtonList[i].transform.Translate(0f, 0f, -1f);
				LEVEL_STATUS status = (LEVEL_STATUS)progresses[i];
				m_levelButtonList[i].SetLevelButtonUI(i, status, isMidBoss, setObjective);
				// The alien sprite is hidden at the start of this method, so only the first
				// UNLOCKED button gets it, placed 50 units above.
				if(status == LEVEL_STATUS.UNLOCKED && !m_alienSprite.gameObject.activeSelf)
				{
					m_alienSprite.gameObject.SetActive(true);
					Vector3 pos = m_levelButtonList[i].transform.localPosition;
					pos.y += 50f;
					m_alienSprite.transform.localPosition = pos;
				}
				if(zone == ZONE_TYPE.ZONE_0)
				{
					m_levelButtonList[i].SetSpeedRewardVisible(false);
				}
			}
			else
			{
				m_levelButtonList[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Closes the open map and then reactivates the main-menu tutorial.
	/// </summary>
	public void LevelBackButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		TutorialForceBackButtonCallback();
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.MAIN_MENU);
	}

	/// <summary>
	/// Closes whichever map matches the current world type. An event map that is still animating is
	/// left open, and then ZoneManager keeps its world, zone and selected color. Otherwise all
	/// three are reset to none.
	/// </summary>
	public void TutorialForceBackButtonCallback()
	{
		bool hide = true;
		if(ZoneManager.Instance.GetWorldType() == WORLD_TYPE.MAIN_WORLD || ZoneManager.Instance.GetWorldType() == WORLD_TYPE.PARALLEL_WORLD)
		{
			SetMapVisible(false);
		}
		else if(ZoneManager.Instance.GetWorldType() == WORLD_TYPE.COLOR_WORLD)
		{
			SetColorMapVisible(false);
		}
		else if(ZoneManager.Instance.GetWorldType() == WORLD_TYPE.EVENT_WORLD)
		{
			if(!m_eventMapUI.IsAnimating)
			{
				SetEventMapVisible(false);
			}
			else
			{
				hide = false;
			}
		}

		if(hide)
		{
			ZoneManager.Instance.SetSelectedColorWorld(POWER_CARD_COLOR.TOTAL);
			ZoneManager.Instance.SetZone(ZONE_TYPE.TOTAL, ZONE_DIFFICULTY_TYPE.TOTAL);
			ZoneManager.Instance.SetWorldType(WORLD_TYPE.NONE);
		}
	}

	/// <summary>
	/// Opens the level popup for the pressed button's index and button type, unless the inventory
	/// is over its limit.
	/// </summary>
	public void StartButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		m_tutorialMenuManager.HideMenuTutorial();

		if(!Singleton<UserPlayer>.Instance.IsInventoryExceedsLimit())
		{
			LevelButtonUI level = item.GetComponent<LevelButtonUI>();
			ShowLevelPopup(level.m_levelIndex, level.m_type);
		}
		else
		{
			PopupUIBase popup = m_popupManager.GetPopup(POPUP_TYPE.INVENTORY_FULL);
			m_popupManager.ShowPopup(popup, true, true);
		}
	}

	/// <summary>
	/// Shares m_isPopupLevelCallbackAssigned with ShowLevelPopup, since both use the same level
	/// popup instance.
	/// </summary>
	private void ShowEventLevelPopup(LevelData data)
	{
		PopupLevelUI popupLevel = (PopupLevelUI)m_popupManager.GetPopup(POPUP_TYPE.LEVEL_INFO);
		if(!m_isPopupLevelCallbackAssigned)
		{
			popupLevel.PopupUIButtonCallback += PopupUIButtonCallback;
			popupLevel.PopupLevelDataFetchedCallback += PopupLevelDataFetchedCallback;
			m_isPopupLevelCallbackAssigned = true;
		}
		popupLevel.SetEventLevelInfoUI(data);
		m_popupManager.ShowPopup(popupLevel, true, true, 0f);
	}
	private void ShowLevelPopup(int levelIndex, LEVEL_BUTTON_TYPE type, WORLD_TYPE world = WORLD_TYPE.MAIN_WORLD)
	{
		PopupLevelUI popupLevel = (PopupLevelUI)m_popupManager.GetPopup(POPUP_TYPE.LEVEL_INFO);
		if(!m_isPopupLevelCallbackAssigned)
		{
			popupLevel.PopupUIButtonCallback += PopupUIButtonCallback;
			popupLevel.PopupLevelDataFetchedCallback += PopupLevelDataFetchedCallback;
			m_isPopupLevelCallbackAssigned = true;
		}
		popupLevel.SetLevelInfoUI(levelIndex, type, world);
		// The daily world uses the ShowPopup overload without the trailing 0f argument; the other
		// worlds pass 0f.
		if(world == WORLD_TYPE.DAILY_WORLD)
		{
			m_popupManager.ShowPopup(popupLevel, true, true);
		}
		else
		{
			m_popupManager.ShowPopup(popupLevel, true, true, 0f);
		}
	}

	/// <summary>
	/// Shows or hides the main-world level map. Showing can reload the material and tiles, picks
	/// the starting scroll and drops in the spaceship; hiding fades the map out and deactivates it
	/// only when the fade completes.
	/// </summary>
	private void SetMapVisible(bool visible, bool animate=true, bool updateMaterial=false)
	{
		if(visible)
		{
			m_mapScrollable.gameObject.SetActive(true);
			m_mapScrollable.enabled = true;
			m_levelBackButton.gameObject.SetActive(true);

			// The tile sprites are set on every material update, while the material itself is
			// loaded only when its key changed.
			if(updateMaterial)
			{
				Material mat = null;
				string key = ZoneManager.Instance.GetPlanetMapMaterialName(true);
				if(m_lastMapMaterialKey != key)
				{
					mat = Resources.Load<Material>(ZoneManager.Instance.GetPlanetMapMaterialName(false));
					m_lastMapMaterialKey = key;
				}
				if(mat != null)
				{
					m_mapBg.GetComponent<Renderer>().material = mat;
				}
				string upperSprite = ZoneManager.Instance.GetPlanetMapTileSpriteName(true);
				string lowerSprite = ZoneManager.Instance.GetPlanetMapTileSpriteName(false);
				m_mapUpperTile.SetSprite(upperSprite);
				m_mapLowerTile.SetSprite(lowerSprite);
			}
		
			if(ZoneManager.Instance.GetZone() != ZONE_TYPE.TOTAL)
			{
				if(ZoneManager.Instance.GetZone() != ZONE_TYPE.ZONE_0)
				{
					int count = ParseManager.Instance.GetTotalLevelCompleted(ZoneManager.Instance.GetZone(), ZoneManager.Instance.GetZoneDifficulty());
					int levelMax = ZoneManager.Instance.GetZoneTotalLevels(ZoneManager.Instance.GetZone(), ZoneManager.Instance.GetZoneDifficulty());
					// Integer half of the zone's level count decides the start point. For example,
					// with 30 levels, 14 completed gives 14 < 15 and scrolls to 1, while 15
					// completed scrolls to 0. ZONE_0 starts at 0.5.
					if(count < levelMax/2)
					{
						m_mapScrollable.Value = 1f;
					}
					else
					{
						m_mapScrollable.Value = 0f;
					}
				}
				else
				{
					m_mapScrollable.Value = 0.5f;
				}
				if(AdSupplyManager.Instance.IsMapSupplyReady)
				{
					// Any earlier drop tween is killed before the spaceship is reset to y = 800
					// and tweened to its resting position over 0.8 seconds.
					m_spaceshipMap.transform.DOKill();
					m_spaceshipMap.gameObject.SetActive(true);
					Vector3 pos = m_spaceshipMap.transform.localPosition;
					pos.y = 800f;
					m_spaceshipMap.transform.localPosition = pos;
					m_spaceshipMap.transform.DOLocalMove(m_defaultSpaceshipMapPos, 0.8f).SetEase(Ease.OutQuart);
					m_spaceshipMap.PlaySmokeParticle(0.45f);
				}
				else
				{
					m_spaceshipMap.gameObject.SetActive(false);
				}
			}
			// Both paths end in OnMapTransitionCompleted(false): after the 0.4-second background
			// fade, or at once when not animating.
			if(animate)
			{
				m_playerToolbar.ShowBgPlate(BTN_SCALE_DURATION);
				m_mapUpperTile.FadeIn(0.4f);
				m_mapLowerTile.FadeIn(0.4f);
				m_mapBg.FadeIn(0.4f, true).OnComplete(()=>
				{
					OnMapTransitionCompleted(false);
				});
			}
			else
			{
				m_playerToolbar.ShowBgPlate(0f);
				OnMapTransitionCompleted(false);
			}
			AudioManager.Instance.PlaySoundEffect(Audio.UI_PLANET_CLICK);
		}
		else
		{
			// Scrolling stops at once, while the scrollable object stays active until the fade-out
			// completes.
			m_mapScrollable.enabled = false;

			m_playerToolbar.HideBgPlate(BTN_SCALE_DURATION);
			m_mapUpperTile.FadeOut(BTN_SCALE_DURATION, false, 0f, Ease.OutQuad);
			m_mapLowerTile.FadeOut(BTN_SCALE_DURATION, false, 0f, Ease.OutQuad);
			m_mapBg.FadeOut(BTN_SCALE_DURATION, true, 0f, Ease.OutQuad).OnComplete(()=>
			{
				OnMapTransitionCompleted(true);
			});
			m_levelBackButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Toggles the color map and its back button together; the sound and toolbar plate are shown
	/// only on opening.
	/// </summary>
	private void SetColorMapVisible(bool visible)
	{
		if(visible)
		{
			AudioManager.Instance.PlaySoundEffect(Audio.UI_PLANET_CLICK);
			m_playerToolbar.ShowBgPlate(BTN_SCALE_DURATION);
		}
		else
		{
			m_playerToolbar.HideBgPlate(BTN_SCALE_DURATION);
		}
		m_colorMapUI.gameObject.SetActive(visible);
		m_colorLevelBackButton.gameObject.SetActive(visible);
	}

	private void SetEventMapVisible(bool visible)
	{
		// The event map is activated before InitEventMapUI runs on opening.
		m_eventMapUI.gameObject.SetActive(visible);
		m_eventLevelBackButton.gameObject.SetActive(visible);
		if(visible)
		{
			m_eventMapUI.InitEventMapUI(true);
			AudioManager.Instance.PlaySoundEffect(Audio.UI_PLANET_CLICK);
			m_playerToolbar.ShowBgPlate(BTN_SCALE_DURATION);
		}
		else
		{
			m_playerToolbar.HideBgPlate(BTN_SCALE_DURATION);
		}
	}

	/// <summary>
	/// The story controller's end callback is removed again in OnStoryEndedCallback, so repeated
	/// stories do not stack handlers.
	/// </summary>
	private void ShowMainStory(bool showAllStory)
	{
		StoryController story = LoadingManager.Instance.InitStoryController();
		story.gameObject.SetActive(true);
		story.OnStoryEndedCallback += OnStoryEndedCallback;
		story.SetStoryType(STORY_TYPE.MAIN, showAllStory);
	}

	public void AlienButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		ShowSubButtons(MAIN_MENU_SUB_TYPE.ALIEN_BTN);
	}

	public void ShopsButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		if(ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_SHOP))
		{
			ShowSubButtons(MAIN_MENU_SUB_TYPE.SHOP_BTN);
		}
		else
		{
			m_popupManager.ShowBasicMessagePopup(Language.Get("msg_shop_locked"));
		}
	}

	public void SocialButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		if(ParseManager.Instance.GetIsOnline())
		{
			if(ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_SOCIAL))
			{
				ShowSubButtons(MAIN_MENU_SUB_TYPE.FRIEND_BTN);
			}
			else
			{
				m_popupManager.ShowBasicMessagePopup(Language.Get("msg_social_locked"));
			}
		}
		else
		{
			m_popupManager.ShowBasicMessagePopup("Social feature isn't available in Offline mode");
		}
	}

	public void ExtraButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		ShowSubButtons(MAIN_MENU_SUB_TYPE.EXTRA_BTN);
	}

	public void GuildButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		if(ParseManager.Instance.GetIsOnline())
		{
			if(ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_GUILD))
			{
				PopupGuildUI popup = (PopupGuildUI)m_popupManager.GetPopup(POPUP_TYPE.GUILD);
				m_popupManager.ShowPopup(popup, true, true);
			}
			else
			{
				m_popupManager.ShowBasicMessagePopup(Language.Get("msg_guild_locked"));
			}
		}
		else
		{
			m_popupManager.ShowBasicMessagePopup("Guild feature isn't available in Offline mode");
		}
	}

	public void AchievementButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.MAIN_ACHIEVEMENT_MENU);

		PopupAchievementUI popup = (PopupAchievementUI)m_popupManager.GetPopup(POPUP_TYPE.ACHIEVEMENT);
		if(m_tutorialMenuManager.GetCurrentTutorialScriptKey() != null && m_tutorialMenuManager.GetCurrentTutorialScriptKey() == Global.KEY_GO_ACHIEVEMENT)
		{
			popup.SetDefaultViewType(ACHIEVEMENT_MENU_VIEW_TYPE.QUEST);
		}
		m_popupManager.ShowPopup(popup, true, true);
	}

	public void ExpeditionButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupExpeditionUI popup = (PopupExpeditionUI)m_popupManager.GetPopup(POPUP_TYPE.EXPEDITION);
		popup.SetTimerReferences(m_expeditionTimers);
		m_popupManager.ShowPopup(popup, true, true);
	}

	public void SubMenuOverlayClicked(tk2dUIItem item)
	{
		HideSubButtons();
		HideSubMenuOverlay();
	}

	/// <summary>
	/// Pressing the open group's button closes it. With nothing open, the overlay fades in. With
	/// another group open, that group flies back while the overlay stays and the new group flies
	/// out.
	/// </summary>
	private void ShowSubButtons(MAIN_MENU_SUB_TYPE type)
	{
		if(m_isSubButtonsPlaying)
		{
			return;
		}
		m_isSubButtonsPlaying = true;

		if(m_currentSubType == type)
		{
			HideSubButtons();
			HideSubMenuOverlay();
			return;
		}
		else if(m_currentSubType == MAIN_MENU_SUB_TYPE.TOTAL)
		{
			ShowSubMenuOverlay();
		}
		else
		{
			HideSubButtons();
		}

		Vector3[] defPosList = null;
		switch(type)
		{
		case MAIN_MENU_SUB_TYPE.ALIEN_BTN:
			m_currentButtons = m_alienButtons;
			defPosList = m_alienDefPosList;
			break;
		case MAIN_MENU_SUB_TYPE.FRIEND_BTN:
			m_currentButtons = m_friendButtons;
			defPosList = m_friendDefPosList;
			break;
		case MAIN_MENU_SUB_TYPE.EXTRA_BTN:
			m_currentButtons = m_optionButtons;
			defPosList = m_optionDefPosList;
			break;
		case MAIN_MENU_SUB_TYPE.SHOP_BTN:
			m_currentButtons = m_shopButtons;
			defPosList = m_shopDefPosList;
			break;
		}
		if(defPosList != null && m_currentButtons != null)
		{
			for (int i=0; i<m_currentButtons.Length; i++) 
			{
				m_currentButtons[i].gameObject.SetActive(true);
				m_currentButtons[i].GetComponent<Collider2D>().enabled = true;
				
				// Each button starts at its group's main button and moves to its stored rest
				// position while scaling to full size. Only the last button's tween clears the
				// busy flag and activates the sub-menu tutorial.
				m_currentButtons[i].transform.position = m_mainButtons[(int)type].transform.position;
				m_currentButtons[i].transform.DOScale(Vector3.one, SUB_DURATION);
				Tweener tweener = m_currentButtons[i].transform.DOMove(defPosList[i], SUB_DURATION);
				if(i == m_currentButtons.Length-1)
				{
					tweener.OnComplete(()=>
					                   {
						OnShowSubButtonsDone();
					});
				}
			}
			m_currentSubType = type;
		}
		else
		{
			Debug.LogError(type + " not found!");
		}
	}

	/// <summary>
	/// Colliders are disabled first, so buttons cannot be tapped mid-flight. Each button moves back
	/// to the main button of the current type before the type is reset, and btn is a per-iteration
	/// local, so each callback deactivates its own button.
	/// </summary>
	private void HideSubButtons()
	{
		if(m_currentButtons != null)
		{
			for (int i=0; i<m_currentButtons.Length; i++) 
			{
				Transform btn = m_currentButtons[i];
				btn.GetComponent<Collider2D>().enabled = false;
				
				btn.transform.DOMove(m_mainButtons[(int)m_currentSubType].transform.position, SUB_DURATION).OnComplete(()=>
				{
					OnHideSubButtonsDone(btn);
				});
				btn.transform.DOScale(Vector3.zero, SUB_DURATION);
			}
			m_currentButtons = null;
			m_currentSubType = MAIN_MENU_SUB_TYPE.TOTAL;

			m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.MAIN_MENU);
		}
	}

	/// <summary>
	/// Fades the overlay to alpha 0.8 and enables its collider, so a tap outside the buttons
	/// reaches SubMenuOverlayClicked.
	/// </summary>
	private void ShowSubMenuOverlay()
	{
		Color color = m_subMenuOverlay.color;
		color.a = 0.8f;
		m_subMenuOverlay.GetComponent<Collider2D>().enabled = true;
		DOTween.To(()=>m_subMenuOverlay.color, x => m_subMenuOverlay.color = x, color, SUB_DURATION).SetEase(Ease.OutQuad);
	}

	/// <summary>
	/// Fading to alpha 0 goes with disabling the collider, so the invisible overlay no longer
	/// catches taps.
	/// </summary>
	private void HideSubMenuOverlay()
	{
		Color color = m_subMenuOverlay.color;
		color.a = 0f;
		m_subMenuOverlay.GetComponent<Collider2D>().enabled = false;
		DOTween.To(()=>m_subMenuOverlay.color, x => m_subMenuOverlay.color = x, color, SUB_DURATION).SetEase(Ease.OutQuad);
	}

	/// <summary>
	/// Every hidden button's completion clears the busy flag and deactivates that button.
	/// </summary>
	private void OnHideSubButtonsDone(Transform button)
	{
		m_isSubButtonsPlaying = false;
		button.gameObject.SetActive(false);
	}

	private void OnShowSubButtonsDone()
	{
		m_isSubButtonsPlaying = false;
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.MAIN_SUB_MENU);
	}

	public void HiveMenuButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LoadingManager.Instance.LoadScene(SCENE_TYPE.HIVE_MENU_SCENE);
	}

	public void CardButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LoadingManager.Instance.LoadScene(SCENE_TYPE.CARD_MENU_SCENE);
	}

	public void EvolveButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LoadingManager.Instance.LoadScene(SCENE_TYPE.EVOLVE_MENU_SCENE);
	}

	/// <summary>
	/// The popup reference is cached for the spark conversion updates in PopupUIUpdateCallback.
	/// </summary>
	public void SparkButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		m_popupSparkUI = (PopupSparkUI)m_popupManager.GetPopup(POPUP_TYPE.SPARK_MENU);
		m_popupSparkUI.UpdateSparkUI();
		m_popupManager.ShowPopup(m_popupSparkUI, true, true);
	}

	public void ShopButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupShopUI popup = (PopupShopUI)m_popupManager.GetPopup(POPUP_TYPE.SHOP_ALL);
		popup.JumpToGem();
		m_popupManager.ShowPopup(popup, true, true);
	}

	public void FriendButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		m_tutorialMenuManager.HideMenuTutorial();

		PopupFriendUI popup = (PopupFriendUI)m_popupManager.GetPopup(POPUP_TYPE.FRIEND);
		popup.SetTutorialMenuManagerReference(m_tutorialMenuManager);

		if(m_tutorialMenuManager.GetCurrentTutorialScriptKey() != null && 
		   m_tutorialMenuManager.GetCurrentTutorialScriptKey() == Global.KEY_GO_SOCIAL &&
		   !ParseManager.Instance.IsTutorialCompleted(Global.KEY_SOCIAL_ADD_NPC))
		{
			popup.SetDefaultViewType(FRIEND_MENU_VIEW_TYPE.RECEIVED);
		}
		m_popupManager.ShowPopup(popup, true, true);
	}

	public void MailButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		PopupMailboxUI popup = (PopupMailboxUI)m_popupManager.GetPopup(POPUP_TYPE.MAILBOX);
		m_popupManager.ShowPopup(popup, true, true);
	}

	public void SettingButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		PopupSettingUI popup = (PopupSettingUI)m_popupManager.GetPopup(POPUP_TYPE.SETTINGS);
		m_popupManager.ShowPopup(popup, true, true);
	}

	public void GalleryButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		LoadingManager.Instance.LoadScene(SCENE_TYPE.GALLERY_MENU_SCENE);
	}

	public void HelpButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		PopupHelpUI popup = (PopupHelpUI)m_popupManager.GetPopup(POPUP_TYPE.HELP);
		m_popupManager.ShowPopup(popup, true, true);
	}

	public void FollowUsButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		PopupFollowUsUI popup = (PopupFollowUsUI)m_popupManager.GetPopup(POPUP_TYPE.FOLLOW_US);
		m_popupManager.ShowPopup(popup, true, true);
	}

	public void StoryButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		bool showAllStory = ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_GUILD);
		ShowMainStory(showAllStory);
	}

	public void GameServiceButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		GameAgent.Instance.showAchievementUI();
	}

	public void MoreGamesButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		Evmevan.APCP.APCPAgent.Instance.showMoreGame(null);
	}

	/// <summary>
	/// Waits the given delay, skipping the wait when it is zero or less, then shows the
	/// "Announcement" interstitial with InternalPromoCallback for when it finishes.
	/// </summary>
	private IEnumerator ShowInternalPromoCoroutine(float delay)
	{
		if(delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		Evmevan.APCP.APCPAgent.Instance.showInterstitial("Announcement", InternalPromoCallback);
	}
	private void InternalPromoCallback()
	{
		StartCoroutine(InternalPromoCoroutine());
	}
	/// <summary>
	/// After the end of the frame, reads any deep-link JSON as a string dictionary. A host of
	/// "shop" opens the gem shop unless a tutorial is running, and the deep-link data is removed
	/// once it has been handled.
	/// </summary>
	public IEnumerator InternalPromoCoroutine()
	{
		yield return new WaitForEndOfFrame();
		string json = Evmevan.APCP.APCPAgent.Instance.getDeepLinkData();
		if(!string.IsNullOrEmpty(json))
		{
			Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
			if(dict.ContainsKey("host"))
			{
				string host = dict["host"];
				if(host == "shop" && !m_tutorialMenuManager.HasTutorial())
				{
					ShopButtonClicked(null);
				}
			}
			Evmevan.APCP.APCPAgent.Instance.removeDeepLinkData();
		}
	}

	/// <summary>
	/// Grants the VIP bundle's items and marks the reward as given before saving. The coroutine
	/// then polls the save result every frame, hides the progress UI, and shows the notice popup
	/// only if the save succeeded.
	/// </summary>
	private IEnumerator ReceiveVIPRewardCoroutine()
	{
		ShowProgressUI();
		ShopBundleData bundle = Global.ShopCollectionData.GetVIPBundleData();
		ShopNoticeData data = ParseManager.Instance.ReceiveItems(bundle.m_itemList);
		data.m_title = bundle.GetBundleTitle();
		ParseManager.Instance.SetIsVIPRewarded(true);
		ParseResult r = new ParseResult();
		StartCoroutine(ParseManager.Instance.SaveUser(r));
		while(!r.IsCompleted)
		{
			yield return null;
		}
		HideProgressUI();
		if(r.Success)
		{
			PopupShopNoticeUI popup = (PopupShopNoticeUI)m_popupManager.GetPopup(POPUP_TYPE.SHOP_NOTICE);
			popup.SetShopNoticeUI(data, true);
			m_popupManager.ShowPopup(popup, true, true);
		}
	}

	/// <summary>
	/// Counts progressing expeditions that are finished: those past their end date, plus, on a
	/// non-init pass, those whose timer has ended. For example, with one past its date, one whose
	/// timer ended and one still running, a later pass shows 2. An init pass instead starts timers
	/// for the still-running ones.
	/// </summary>
	private void UpdateExpeditions(bool initTimer)
	{
		int ended = 0;
		for (int i=0; i<Global.ExpeditionCollectionData.m_dataList.Count; i++) 
		{
			ExpeditionData data = Global.ExpeditionCollectionData.m_dataList[i];
			EXPEDITION_STATE state = ParseManager.Instance.GetExpeditionState(data.m_expeditionId);
			if(state == EXPEDITION_STATE.PROGRESSING)
			{
				System.DateTime endDate = ParseManager.Instance.GetExpeditionEndDate(data.m_expeditionId);
				if(TimeManager.Instance.GetCurrentDate() < endDate)
				{
					if(initTimer)
					{
						m_expeditionTimers[i].InitTimer(TimeManager.Instance.GetCurrentDate(), endDate);
						Debug.Log("Setting Expedition Timer: " + data.m_expeditionId);
					}
					else if(m_expeditionTimers[i].IsTimerEnded())
					{
						ended++;
					}
				}
				else
				{
					ended++;
				}
			}
		}

		if(ended > 0)
		{
			m_completedExpeLabel.gameObject.SetActive(true);
			m_completedExpeLabel.text = ended.ToString();
		}
		else
		{
			m_completedExpeLabel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// A recount happens only when the timer reports it has ended.
	/// </summary>
	private void OnExpeditionTimerCallback(CountdownTimer timer)
	{
		if(timer.IsTimerEnded())
		{
			UpdateExpeditions(false);
		}
	}

	/// <summary>
	/// Breaks the shield on planet index 4, detaches this handler, hides the gate and turns input
	/// back on, which was disabled when the unlock began in PopupUIUpdateCallback.
	/// </summary>
	private void OnPlanetGateUIAnimationEnded(PlanetGateUI gate)
	{
		m_planets[4].BreakShield();
		gate.OnPlanetGateUIAnimationEnded -= OnPlanetGateUIAnimationEnded;
		gate.gameObject.SetActive(false);
		tk2dUIManager.Instance.InputEnabled = true;
		Debug.Log("Planet Gate UI animation ended");
	}

	/// <summary>
	/// Stores the chosen color world before the level popup opens, so the popup runs with that
	/// color set in ZoneManager.
	/// </summary>
	private void OnColorMapUICallback(POWER_CARD_COLOR color)
	{
		ZoneManager.Instance.SetSelectedColorWorld(color);
		ShowLevelPopup(ParseManager.Instance.GetPlayerLevelIndex(), LEVEL_BUTTON_TYPE.SPECIAL, WORLD_TYPE.COLOR_WORLD);
	}

	private void OnColorMapUnlockedCallback(ColorMapUI map)
	{
		m_colorPlanet.SetIsColorPlanetUnlocked(true);
	}

	private void OnEventPlayButtonClicked(EventMapUI map, EventMapContentUI content)
	{
		ShowEventLevelPopup(content.LevelData);
	}

	private void OnStoryEndedCallback(StoryController story)
	{
		story.OnStoryEndedCallback -= OnStoryEndedCallback;
		story.gameObject.SetActive(false);
	}

	/// <summary>
	/// After a hide fade, the map object is deactivated; after a show, the spaceship effect is
	/// turned on.
	/// </summary>
	private void OnMapTransitionCompleted(bool hide)
	{
		if(hide)
		{
			m_mapScrollable.gameObject.SetActive(false);
		}
		else
		{
			m_spaceshipMap.SetSpaceshipEffectVisible(true);
		}
	}

	/// <summary>
	/// Moves the background root 50 units per full scroll range. For example, scrolling from 1 to
	/// 0.8 gives (0.8 - 1) * 50 = -10 units in y.
	/// </summary>
	public void OnPlanetScroll(tk2dUIScrollableArea scroll)
	{
		if(m_lastScroll == -1f)
		{
			m_lastScroll = scroll.Value;
			return;
		}
		float offset = (scroll.Value-m_lastScroll)*50f;
		m_bgRoot.transform.Translate(0f, offset, 0f);
		m_lastScroll = scroll.Value;
		if(_debugScrollerValue)
			Debug.Log(scroll.Value);
	}

	/// <summary>
	/// Any button on the level info popup hides the menu tutorial.
	/// </summary>
	private void PopupUIButtonCallback(PopupUIBase popup, bool yes)
	{
		if(popup.PopupUIType == POPUP_TYPE.LEVEL_INFO)
		{
			m_tutorialMenuManager.HideMenuTutorial();
		}
	}

	private void PopupLevelDataFetchedCallback(PopupLevelUI popup)
	{
		m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.MAIN_LEVEL_MENU);
	}

	/// <summary>
	/// The background planets are hidden while the friend or guild popup is in front, and
	/// PopupUIAboutToExitCallback shows them again.
	/// </summary>
	private void PopupUIDidEnterCallback(PopupUIBase popup)
	{
		if(popup.PopupUIType == POPUP_TYPE.FRIEND || popup.PopupUIType == POPUP_TYPE.GUILD)
		{
			m_bgPlanets.SetActive(false);
		}
	}

	public void PopupUIUpdateCallback(PopupUIBase popup)
	{
		switch(popup.PopupUIType)
		{
		// Refreshes the spark label for the conversion type that just ran, then marks the
		// converted small, big and supreme counts.
		case POPUP_TYPE.SPARK_CONVERT:
			PopupConvertSparkUI popupConvert = (PopupConvertSparkUI)popup;
			if(popupConvert.ConvertType == CONVERT_SPARK_TYPE.SMALL_TO_BIG)
			{
				m_popupSparkUI.UpdateSmallColorSparkCountLabel();
			}
			else if(popupConvert.ConvertType == CONVERT_SPARK_TYPE.BIG_TO_SUPREME)
			{
				m_popupSparkUI.UpdateBigColorSparkCountLabel();
			}
			else if(popupConvert.ConvertType == CONVERT_SPARK_TYPE.SPIRIT_TO_SPARK)
			{
				m_popupSparkUI.UpdateSpiritLabel();
			}
			m_popupSparkUI.SetIndicatorOnSpark(popupConvert.ConvertedSmallSpark, popupConvert.ConvertedBigSpark, popupConvert.ConvertedSupreme);
			break;
		// Input stays off until OnPlanetGateUIAnimationEnded, so the player cannot interact during
		// the gate animation.
		case POPUP_TYPE.SPEED_REWARD:
			tk2dUIManager.Instance.InputEnabled = false;
			m_planetGateUI.UnlockGate();
			break;
		}
	}

	/// <summary>
	/// Refreshes the promotion UI after shop and follow-us popups close. Closing achievements
	/// updates and reactivates the tutorial, and closing expeditions recounts them; both show an
	/// interstitial only when a reward was claimed.
	/// </summary>
	public void PopupUIAboutToExitCallback(PopupUIBase popup)
	{
		if(popup.PopupUIType == POPUP_TYPE.SHOP_ALL ||
		   popup.PopupUIType == POPUP_TYPE.SHOP_PROMOTION ||
		   popup.PopupUIType == POPUP_TYPE.SHOP_NOTICE)
		{
			m_promoUI.UpdatePromotionUI();
		}
		else if(popup.PopupUIType == POPUP_TYPE.ACHIEVEMENT)
		{
			PopupAchievementUI popupAchievement = (PopupAchievementUI)popup;
			m_tutorialMenuManager.UpdateMenuTutorialScript();
			m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.MAIN_MENU);

			if(popupAchievement.RewardClaimedCount > 0)
			{
				Global.ShowAchievementInterstitialAd();
			}
		}
		else if(popup.PopupUIType == POPUP_TYPE.FOLLOW_US)
		{
			m_promoUI.UpdatePromotionUI();
		}
		else if(popup.PopupUIType == POPUP_TYPE.FRIEND || popup.PopupUIType == POPUP_TYPE.GUILD)
		{
			m_bgPlanets.SetActive(true);
		}
		else if(popup.PopupUIType == POPUP_TYPE.EXPEDITION)
		{
			UpdateExpeditions(false);

			PopupExpeditionUI popupExpedition = (PopupExpeditionUI)popup;
			if(popupExpedition.RewardClaimCount > 0)
			{
				Global.ShowExpeditionInterstitialAd();
			}
		}
	}
	
	/// <summary>
	/// Handles the back key in priority order: base handling, then open popups, then an open
	/// sub-menu, then an open map's back button, and otherwise the game quits. It returns true in
	/// every case.
	/// </summary>
	protected override bool AndroidBackButtonClicked ()
	{
		if(!base.AndroidBackButtonClicked())
		{
			if(m_popupManager == null || !m_popupManager.HandleAndroidBackButtonClicked())
			{
				if(m_currentButtons != null)
				{
					SubMenuOverlayClicked(null);
				}
				else if(m_levelBackButton.gameObject.activeSelf ||
				        m_colorLevelBackButton.gameObject.activeSelf ||
				        m_eventLevelBackButton.gameObject.activeSelf)
				{
					LevelBackButtonClicked(null);
				}
				else
				{
					LoadingManager.Instance.QuitGame();
				}
			}
		}
		return true;
	}
}
