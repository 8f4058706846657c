/*
 * Holds the signed-in player's save data in one singleton that survives scene loads, and runs
 * every Parse backend call: login, account linking, queries, saves and status checks. Currencies
 * and levels live in obscured fields. Other progress sits in dictionaries on the current Parse
 * user, which private getter and setter pairs fetch, edit and assign back; each pair has a
 * PlayerPrefs branch taken when GetIsOnline is false. Changes stay local until SaveUser copies the
 * obscured fields onto the user and saves it. After login, VerifySaveVersion reshapes older saves
 * and UpdateCurrentUserVersion then stamps the current format.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;
using Newtonsoft.Json;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;

/// <summary>
/// Reached through Instance; a second copy removes itself in Awake. Most getters and setters cast
/// ParseUser.CurrentUser and index its fields directly, so a user must be signed in (with defaults
/// written) before they are called. Network methods are coroutines that poll a Task once per frame
/// and report through the IsCompleted, Success and Exception fields of a result object the caller
/// passes in and polls.
/// </summary>
public class ParseManager : MonoBehaviour
{
	public delegate void ParseManagerDelegate(ParseManager manager);
	public delegate void ParseManagerValueDelegate(int newValue);

	/// <summary>
	/// Each value event is raised by its setter after the new total is stored, and it receives that
	/// total, not the change. DNASetUpdatedCallback receives the number of complete DNA sets from
	/// GetDNA(ALIEN_DNA.TOTAL). Reset removes every subscriber, so listeners must subscribe again
	/// after it.
	/// </summary>
	public event ParseManagerValueDelegate GoldUpdatedCallback;
	public event ParseManagerValueDelegate GemUpdatedCallback;
	public event ParseManagerValueDelegate SpiritUpdatedCallback;
	public event ParseManagerValueDelegate GuildCoinUpdatedCallback;
	public event ParseManagerValueDelegate StaminaUpdatedCallback;
	public event ParseManagerValueDelegate DNASetUpdatedCallback;
	/// <summary>
	/// These two pass the manager itself, so handlers read the new name or inventory through its
	/// getters.
	/// </summary>
	public event ParseManagerDelegate PlayerNameChangedCallback;
	public event ParseManagerDelegate GainedNewCardsCallback;

	/// <summary>
	/// Handed to ISec in Awake; FetchUserStatus uses that instance to decrypt the server's status
	/// reply.
	/// </summary>
	public const string CIPHER_KEY = "CIPHER_KEY_PLACEHOLDER";
	/// <summary>
	/// Save-data format this build writes. VerifySaveVersion compares the stored UserVersion
	/// against it and against each migration threshold. GetCurrentUserVersion falls back to it when
	/// no user or stored value exists, and SetRateUsStatus records it with the status.
	/// </summary>
	public const string CURRENT_USER_VERSION = "2.4.0";
	
	/// <summary>
	/// Set by the first Awake or found by Instance; Instance only searches for an existing
	/// component and never creates one.
	/// </summary>
	private static ParseManager m_instance;
	
	public bool m_autoLogout = false;
	
	/// <summary>
	/// Inventory cache built lazily by InitInventoryCardList. Reset and vUpdatePowerCardImbueData
	/// set it to null to force a rebuild. GetInventoryCardData and AddCardsToInventory use it
	/// directly without building it, so it must be initialised before them.
	/// </summary>
	private List<PowerCardData> m_inventoryList;
	/// <summary>
	/// Login type for the next session; ResetNextLoginData puts it back to GUEST.
	/// </summary>
	private LOGIN_TYPE m_nextUserLoginType;
	
	/// <summary>
	/// Cached result of GetPopupManager, cleared on each scene load so the next lookup searches the
	/// new scene.
	/// </summary>
	private PopupManager m_popupManager;
	/// <summary>
	/// Promotion ids shown during this session; kept only in memory, never saved, and emptied by
	/// Reset.
	/// </summary>
	private List<string> m_shownPromoBundleList;
	
	/// <summary>
	/// Online values of the currencies and levels, held in obscured types whose tampering detection
	/// is routed to OnCheaterDetected in Awake. SaveUser copies them onto the Parse user and
	/// FetchCurrentUser loads them back, so between those calls these fields are the current copy.
	/// </summary>
	private ObscuredInt m_gold;
	private ObscuredInt m_gems;
	private ObscuredInt m_spirits;
	private ObscuredInt m_stamina;
	private ObscuredInt m_boltSparks;
	private ObscuredInt m_playerLevel;
	private ObscuredInt m_vipLevel;
	private ObscuredInt m_guildCoins;
	private ObscuredInt m_totalSpeedRewards;
	/// <summary>
	/// Set by FlagAsCheater or the IsCheater setter and cleared by Reset; ReceiveItems passes it to
	/// PowerCardFactory when creating cards.
	/// </summary>
	private ObscuredBool m_isCheater;
	
	/// <summary>
	/// Result object of the last SaveUser that failed with a retry offer.
	/// HandleRetryMessageBoxCallback reruns SaveUser with this same object, so the original caller,
	/// still polling it, continues once a retry succeeds.
	/// </summary>
	private ParseResult m_currParseResult;
	
	/// <summary>
	/// Decrypter for the getUserStatus reply, created in Awake from CIPHER_KEY.
	/// </summary>
	private ISec m_isec;
		
	/// <summary>
	/// When the static is empty, searches loaded objects for a ParseManager and marks it to survive
	/// scene loads; returns null if there is none.
	/// </summary>
	public static ParseManager Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<ParseManager>();
				if (m_instance != null)
				{
					DontDestroyOnLoad(m_instance.gameObject); 
				}
			}
			
			return m_instance;
		}
	}
	
	/// <summary>
	/// Returns true unconditionally, so every method that branches on it takes its Parse path.
	/// </summary>
	public bool GetIsOnline()
	{
		return true;
	}
	
	/// <summary>
	/// The first instance, or the same one on a repeated call, becomes the singleton and does
	/// one-time setup: a 60 fps target, no screen sleep, the status decrypter, notification and
	/// plugin agents, and anti-cheat hooks. Any other instance destroys its own GameObject, so a
	/// copy placed in a later scene removes itself.
	/// </summary>
	void Awake()
	{
		if (m_instance == null || m_instance == this)
		{
            Application.targetFrameRate = 60;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

			m_instance = this;
			
			m_isec = new ISec(CIPHER_KEY);
			
			PluginAgent.Instance.registerNotification(true);
			PluginAgent.Instance.clearNotification(true);
			Evmevan.APCP.APCPAgent.Instance.initClient(null);
			SSAgent.createInstanceIfNeeded();
						
			m_inventoryList = null;
			m_totalSpeedRewards = 0;
			
			m_shownPromoBundleList = new List<string>();
			
			// Memory tampering, altered prefs and prefs flagged as foreign all call
			// OnCheaterDetected, which reports the player once through FlagAsCheater.
			ObscuredCheatingDetector.StartDetection(OnCheaterDetected);
			ObscuredPrefs.onAlterationDetected += OnCheaterDetected;
			ObscuredPrefs.onPossibleForeignSavesDetected += OnCheaterDetected;
			
			// Keeps this object across scene loads; the scene callback registered next clears the
			// cached PopupManager after every load.
			DontDestroyOnLoad(this);
			LoadingManager.Instance.OnSceneLoadedCallback += OnSceneLoadedCallback;
			
			Debug.Log("ParseManager initialized");
		}
		else if (this != m_instance)
		{
			Destroy(gameObject); 
		}
	}
	
	private void OnSceneLoadedCallback(SCENE_TYPE index)
	{
		m_popupManager = null;
	}
	
	/// <summary>
	/// Searches for a PopupManager only when the cache is empty and logs what it found; the result
	/// is null if the current scene has none.
	/// </summary>
	private PopupManager GetPopupManager()
	{
		if (m_popupManager == null)
		{
			m_popupManager = FindObjectOfType<PopupManager>();
			Debug.Log("Found PopupManager: " + m_popupManager);
		}
		
		return m_popupManager;
	}
	
	/// <summary>
	/// Clears per-session state before another user is loaded: cheater flag, cached popup manager,
	/// shown promotions, the pending retry result and the inventory cache. The obscured currency
	/// fields and the Parse user are left as they are; ResetParseUserPlayerData or FetchCurrentUser
	/// replace those values.
	/// </summary>
	public void Reset()
	{
		m_isCheater = false;
		m_popupManager = null;
		m_shownPromoBundleList.Clear();
		m_currParseResult = null;
		
		if (m_inventoryList != null)
		{
			m_inventoryList.Clear();
			m_inventoryList = null;
		}
		
		// Removing every subscriber means UI that listens for these events must subscribe again
		// after Reset.
		GoldUpdatedCallback = null;
		GemUpdatedCallback = null;
		SpiritUpdatedCallback = null;
		GuildCoinUpdatedCallback = null;
		StaminaUpdatedCallback = null;
		DNASetUpdatedCallback = null;
		PlayerNameChangedCallback = null;
		GainedNewCardsCallback = null;
	}
	
	/// <summary>
	/// Gives the current user default data, then online saves it through SaveUser and waits on the
	/// caller's result, whose Success tells whether the profile was stored. Offline it only flushes
	/// PlayerPrefs and leaves result untouched.
	/// </summary>
	public IEnumerator InitFirstTimePlayerData(string playerName, ParseResult result)
	{
		ResetParseUserPlayerData(playerName);
		
		if (GetIsOnline())
		{
			// SaveUser runs as its own coroutine, so this loop polls result every frame until
			// SaveUser marks it completed; after a failed save with a retry offer that happens
			// only once a retry succeeds.
			StartCoroutine(SaveUser(result));
			while (!result.IsCompleted) yield return null;
			
			if (!result.Success)
			{
				Debug.Log("Failed created profile");
			}
			else
			{
				Debug.Log("Successfully created profile");
			}
		}
		else
		{
			//Save default playerpref values
			PlayerPrefs.Save();
		}
		
		Debug.Log("Init first time player data");
	}
	
	/// <summary>
	/// Resets the obscured values to the game defaults, has ParseUtils write default fields on the
	/// current user tagged with the current save version and the given name, and resets every
	/// expedition craft listed in the collection data so each gets fresh bonus aliens.
	/// </summary>
	private void ResetParseUserPlayerData(string playerName="")
	{
		m_gold = Global.GameData.DEFAULT_GOLD;
		m_gems = Global.GameData.DEFAULT_GEMS;
		m_spirits = Global.GameData.DEFAULT_SPIRITS;
		// Stamina starts at the cap for level index 0, which matches the player level 1 set two
		// lines below.
		m_stamina = Global.PlayerExpData.GetMaxStamina(0);
		m_vipLevel = 0;
		m_playerLevel = 1;
		m_boltSparks = 0;
		m_guildCoins = 0;
		
		// Writes default fields on the Parse user; like other field edits they reach the server
		// only with the next save.
		ParseUtils.InitDefaultUserData(ParseUser.CurrentUser, ParseManager.CURRENT_USER_VERSION, playerName);
		
		//Expedition
		for (int i=0; i<Global.ExpeditionCollectionData.m_dataList.Count; i++)
		{
			ResetExpeditionCraft(Global.ExpeditionCollectionData.m_dataList[i].m_expeditionId);
		}		
	}
	
	/// <summary>
	/// Brings the current user's data up from older save formats and returns true when the caller
	/// should save and restamp the version. Each block runs when the stored UserVersion is below
	/// its threshold, and the stored version is not changed here, so a 1.0.5 save passes through
	/// every block in order while a 1.5.0 save starts at the 1.5.1 block. Order matters because
	/// later blocks read data earlier ones reshape, such as level keys renamed at 1.2.0; new steps
	/// go at the end with a higher threshold.
	/// </summary>
	public bool VerifySaveVersion()
	{
		//Flag to indicate level progression and PlayerPrefs update
		//	were required
		bool resetRequired = GetCurrentUserVersion() != CURRENT_USER_VERSION;
		
		//Fix: Remove invalid boolean in dict
		if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "1.0.6"))
		{
			// Drops the old buy_card_packs entry; per-pack purchase counts are read through
			// ParseUtils.GetBuyCardPackKey keys by GetBuyCardPacksCount.
			Dictionary<string, object> dataDict = GetDataDict();
			if (dataDict.ContainsKey("buy_card_packs"))
			{
				resetRequired = true;
				dataDict.Remove("buy_card_packs");
			}
			SetDataDict(dataDict);
		}
		
		//Fix: Card Data Power Imbue. Ver.2.0
		if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "1.0.8"))
		{
			resetRequired = true;
			// Subtracts old imbue bonuses from every card's stats and rewrites the stored
			// inventory; it leaves m_inventoryList null so the next read rebuilds the cache.
			vUpdatePowerCardImbueData();
		}
		
		//Fix: Add values to Data Dict
		if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "1.1.0"))
		{
			// color_map_completed is read unguarded by IsColorPlanetCompleted, so it is added here
			// with false when absent.
			Dictionary<string, object> dataDict = GetDataDict();
			if (!dataDict.ContainsKey("color_map_completed"))
			{
				resetRequired = true;
				dataDict.Add("color_map_completed", false);
			}
			//Removed from Data Dict, store in Inventory Info
			if (dataDict.ContainsKey("total_cards"))
			{
				resetRequired = true;
				dataDict.Remove("total_cards");
			}
			
			SetDataDict(dataDict);
		}
		
		//Version Update: Level progression (1.2)
		if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "1.2.0"))
		{
			resetRequired = true;
			
			// Players who completed level index 6 of zone 0 normal keep their progress through a
			// key rename; everyone else gets a full data reset in the else branch.
			if ( Instance.IsLevelCompleted(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL, 6) )
			{
				// Deletes every PlayerPrefs key for the app, including the VIP reminder flag, any
				// locally saved inventory and the SessionToken that LinkWithGameService reads
				// later.
				PlayerPrefs.DeleteAll();

				//Level Progression Version Update
				vUpdateLevelProgressionData();

				//Zone 1
				{
					// Every level of zone 0 normal becomes COMPLETED, with the array sized to
					// ZoneManager's current level count for that zone.
					int totalLevels = ZoneManager.Instance.GetZoneTotalLevels(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL);
					int[] levelProgress = new int[totalLevels];
					for (int i=0; i<levelProgress.Length; i++)
					{
						levelProgress[i] = (int)LEVEL_STATUS.COMPLETED;
					}
					
					SetLevelProgress(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL, levelProgress);
				}

				//Zone 1.1		
				{
					// GetLevelProgresses pads a stored array to the zone's level count, so indices
					// 0 and 1 exist once this zone has a stored key and at least two levels.
					int[] levelProgress = GetLevelProgresses(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL);
					levelProgress[0] = (int)LEVEL_STATUS.BEST_COMPLETED;
					levelProgress[1] = (int)LEVEL_STATUS.BEST_COMPLETED;
					
					SetLevelProgress(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL, levelProgress);
				}

				//Set Tutorial to completed
				AddCompletedTutorial("tut_lvl_1");
				AddCompletedTutorial("tut_lvl_2");
				AddCompletedTutorial("tut_lvl_3");
				AddCompletedTutorial("tut_lvl_4");
				AddCompletedTutorial("tut_lvl_5");
				AddCompletedTutorial("tut_lvl_n1");
				AddCompletedTutorial("tut_lvl_n2");
				AddCompletedTutorial("tut_lvl_n5");
				AddCompletedTutorial("tut_go_lvl_1");
				AddCompletedTutorial("tut_go_lvl_2");
				AddCompletedTutorial("tut_go_lvl_3");
				AddCompletedTutorial("tut_go_lvl_5");
				AddCompletedTutorial("tut_go_lvl_n1");
				
				//Remove all weapons card from Power Card slot 3
				if (GetPlayerLevelIndex() == 5)
				{
					//Remove cards in power slot 3
					InitInventoryCardList();
					
					int powerPageCount = GetPowerPageCount();
					for (int i=0; i<powerPageCount; i++)
					{
						PowerCardData[] powers = GetEquippedPowers(i);
						if (powers[(int)POWER_INDEX.WEAPON] != null) 
						{
							powers[(int)POWER_INDEX.WEAPON] = null;
							SetEquippedPowers(powers, i);
						}
					}
				}
			}
			else
			{
				//Reset Player data
				ResetParseUserPlayerData(string.Empty);
				Debug.Log("Reseting player data");
			}
		}
	
		//Version Update: Add Wings bundle expiry and refresh date
		//Saved in a Dictionary with Refresh and Expiry dates of Bundles
		if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "1.3.0"))
		{
			resetRequired = true;
			
			// The power-suit bundle gets expiry and refresh dates starting now only when the level
			// index one below its unlock level is completed, e.g. an unlock level of 5 checks
			// index 4.
			DateTime currentDate = TimeManager.Instance.GetCurrentDate();
            ShopBundleData wingBundleData = Global.ShopCollectionData.GetUniqueBundleDataByUniqueItemType(UNIQUE_ITEM_TYPE.ALIEN_POWER_SUIT);
        
            if (wingBundleData != null 
                && Instance.IsLevelCompleted(wingBundleData.m_unlockedZone, 
                                             wingBundleData.m_unlockedDifficulty,
                                             wingBundleData.m_unlockedLevel - 1))
			{
                SetIAPExpiryRefreshDates(wingBundleData, currentDate);
			}
		}
		
		//1.4
		if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "1.4.0"))
		{
			resetRequired = true;
			
			//Remove unused data in Parse dictionaries
			if (GetIsOnline() && ParseUser.CurrentUser != null)
			{
				//Remove IsBanned flag
				if (( (ParseObject)ParseUser.CurrentUser).ContainsKey("IsBanned"))
				{
					( (ParseObject)ParseUser.CurrentUser).Remove("IsBanned");
				}
				
				//Initialize Bolt Sparks value
				m_boltSparks = 0;
				if (!((ParseObject)ParseUser.CurrentUser).ContainsKey("BoltSpark"))
				{
					((ParseObject)ParseUser.CurrentUser).Add("BoltSpark", 0);
				}				
				
				//Add Total Play Time
				if (!((ParseObject)ParseUser.CurrentUser).ContainsKey("TotalPlayTime"))
				{
					((ParseObject)ParseUser.CurrentUser).Add("TotalPlayTime", 0d);
				}
				
				//Added wings for Equipped Power:
				//a) Updated from List<string> to List<object>
				//b) Inserted new string at first for Wings index
				List<object> strList = GetEquippedPowersDataList();
				// Pages stored with fewer than six entries get an empty string inserted at index
				// 0. The page count and the equipped index are then both raised by one, so
				// existing pages keep their data one position later; index 0 is read by
				// GetEquippedPowers in the guild-deck format.
				if (strList.Count < 6)
				{
					strList.Insert(0, string.Empty);
					SetEquippedPowersDataList(strList);
				}
				
				//Increase Power Page
				IncreasePowerPageCount();
				
				//Increase all the stored Equip Index by 1
				SetEquippedIndex( GetEquippedIndex()+1 );
				
				//Add new timer for Guild refresh date
				Dictionary<string, object> timeDict = GetTimeDict();
				if (!timeDict.ContainsKey("guild_deck_refresh_time"))
				{
					// A null entry marks the timer as present but unset; GetTimeObject returns
					// false for it, so IsGuildDeckAvailable reports true.
					timeDict.Add("guild_deck_refresh_time", null);
				}
				SetTimeDict(timeDict);
			}
			
			//Replace Unique IAP to IAP Power Suit
			Dictionary<string, object> iapTimeDict = GetTimeDict();
			//Add new keys for power suit IAP
			if (iapTimeDict.ContainsKey("expiry_unique_iap_power_suit"))
			{
				// Moves the power-suit IAP dates from the old key names to the expiry_iap_ and
				// refresh_iap_ names that GetIAPExpiryDate and GetIAPRefreshDate read.
				// Dictionary.Add throws if the new key already exists.
				DateTime expiryDate = Convert.ToDateTime(iapTimeDict["expiry_unique_iap_power_suit"]);
				iapTimeDict.Add("expiry_iap_power_suit", expiryDate);
				iapTimeDict.Remove("expiry_unique_iap_power_suit");
				
				if (iapTimeDict.ContainsKey("refresh_unique_iap_power_suit"))
				{
					DateTime refreshDate = Convert.ToDateTime(iapTimeDict["refresh_unique_iap_power_suit"]);
					iapTimeDict.Add("refresh_iap_power_suit", refreshDate);				
					iapTimeDict.Remove("refresh_unique_iap_power_suit");
				}			
				SetTimeDict(iapTimeDict);
			}

			//Reset expiry and refresh for all Promo Bundles
			List<ShopBundleData> promoBundles = Global.ShopCollectionData.GetPromoBundleDataList();
			// Each promo bundle loses its purchase records unless it is one-time, and bundles
			// whose unlock level index (unlock level minus 1) is completed get a fresh expiry and
			// refresh window from now.
			for (int i=0; i<promoBundles.Count; i++)
			{
				//Clear non-onetime purchase bundle
				if (!promoBundles[i].m_isOneTimePurchase)
				{
					RemoveIAPPurchased(promoBundles[i].m_bundleId);
				}
				
				//Check if this bundle is unlocked
				if (IsLevelCompleted(promoBundles[i].m_unlockedZone, promoBundles[i].m_unlockedDifficulty,
				                      promoBundles[i].m_unlockedLevel-1))
				{
					SetIAPExpiryRefreshDates(promoBundles[i], TimeManager.Instance.GetCurrentDate());
				}
			}
			
			//Change Upgrade Wings to Power Suit IAP
			Dictionary<string, object> dataDict = GetDataDict();
			// The old unique purchase flag becomes a purchase count of 1 under iap_power_suit, the
			// iap_ prefix read by GetIAPPurchaseCount.
			if (dataDict.ContainsKey("unique_iap_power_suit"))
			{
				dataDict.Remove("unique_iap_power_suit");
				
				dataDict.Add("iap_power_suit", 1);
			}
			SetDataDict(dataDict);
			
			//Force to unlock Unit: GUILD
			if ((GetPlayerLevelIndex() + 1) >= Global.UNLOCK_GUILD_LEVEL)
			{
				AddCompletedTutorial (Global.KEY_UNLOCK_GUILD);
			}
		}
        
        //1.5.0
		if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "1.5.0"))
		{
			resetRequired = true;
			
			// Adds the GuildCoin field with 0 when absent, so later reads and SaveUser have a
			// value to work with.
			if (!((ParseObject)ParseUser.CurrentUser).ContainsKey("GuildCoin"))
			{
				((ParseObject)ParseUser.CurrentUser).Add("GuildCoin", 0);
			}
		}
        
        //1.5.1
        if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "1.5.1"))
		{
			resetRequired = true;
			
			//Fix Wing Unqiue IAP check
            if (!GetHasAlienPowerSuit())
            {
                ShopBundleData wingBundleData = Global.ShopCollectionData.GetUniqueBundleDataByUniqueItemType(UNIQUE_ITEM_TYPE.ALIEN_POWER_SUIT);
                if (wingBundleData != null)
                {
                    SetIAPExpiryRefreshDates(wingBundleData, TimeManager.Instance.GetCurrentDate());
                }
                else
                {
                    Debug.LogWarning("Wing Bundle not found!");
                }
            }
		}
        
        //1.6.0 () Added expedition data
		if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "1.6.0"))
		{
			resetRequired = true;
			
            // Only users without an Expedition field get an empty dictionary and then freshly
            // reset crafts; ResetExpeditionCraft reads that field, so it is created first.
            if (!((ParseObject)ParseUser.CurrentUser).ContainsKey("Expedition"))
            {
				SetExpeditionDict(new Dictionary<string, object>());
				
				//Expedition
				for (int i=0; i<Global.ExpeditionCollectionData.m_dataList.Count; i++)
				{
					ResetExpeditionCraft(Global.ExpeditionCollectionData.m_dataList[i].m_expeditionId);
				}
            }
		}
        
        //Patch Ver 2.0.0 - Planet Gate to the Unknown
		if (!IsNewerVersionOrEqualsTo(GetCurrentUserVersion(), "2.0.0"))
		{
			// Only players without the planet gate unlock get zone 4 normal progress cleared; this
			// block sets resetRequired only in that case.
			if (!GetIsPlanetGateUnlocked())
			{
				resetRequired = true;
				
				//Reset Level Progress for Zone 5 (Constellation Planat: PlanetGate)
				int[] zone5ProgressList = GetLevelProgresses (ZONE_TYPE.ZONE_4, ZONE_DIFFICULTY_TYPE.NORMAL);
				for (int i=0; i<zone5ProgressList.Length; i++)
				{
					zone5ProgressList[i] = 0;
				}
				SetLevelProgress (ZONE_TYPE.ZONE_4, ZONE_DIFFICULTY_TYPE.NORMAL, zone5ProgressList);
			}
		}	
        
        _CheckForDebugFunctions();
        
		return resetRequired;
	}

	//GENERAL OPERATIONS BEGIN-----------------------------------------------------
	//For "refreshing" data on new day
	public void RefreshNewDay()
	{
        AnalyticManager.Instance.SendSpiritReceived(Singleton<SessionManager>.Instance.GetTotalSpiritReceived(true));
        
		SetDailyEventLevel (0);
		SetDailyEventSeed (-1);
		SetDailyPlayerLevel (GetPlayerLevelIndex() + 1);
        
		SetIsVIPRewarded(false);
		ResetDailyMissionDict(false);
		
		//Reward Gift records
		SetNPCGiftReceived(false);
		ResetGiftSentIdList();
		ResetGiftReceivedIdList();
        
        Debug.Log ("Refresh daily records");
	}

	/// <summary>
	/// Finds every session of the current user other than this one and deletes them, so only this
	/// device stays signed in. With no current user it reports success at once.
	/// </summary>
	public IEnumerator CheckForDuplicateLogin(ParseResult r)
	{
		if (ParseUser.CurrentUser != null)
		{
			Debug.Log("Get current session");
			
			//Db to store the current session
			Task<ParseSession> t1 = ParseSession.GetCurrentSessionAsync();
			while (!t1.IsCompleted) yield return null;
						
			// A failed lookup of the current session ends the check as failed; HandleParseError
			// may show a popup.
			if (t1.IsFaulted)
			{
				r.IsCompleted = true;
				r.Success = false;
				r.Exception = t1.Exception;
				
				HandleParseError(r.Exception);
			}
			else
			{
				ParseSession currSession = t1.Result;

				Debug.Log("Checking for duplicate login");
				
				//Db to store sessions of users with the same username and password
				ParseQuery<ParseSession> query = ParseSession.Query.WhereEqualTo("user", ParseUser.CurrentUser).WhereNotEqualTo("objectId", currSession.ObjectId);
				
				Task<IEnumerable<ParseSession>> t = query.FindAsync();
				while (!t.IsCompleted) yield return null;
				
				// r is marked completed once the query returns. When other sessions exist, the
				// started DeleteAllObjects coroutine writes its own outcome into the same r when
				// the deletion finishes.
				r.IsCompleted = true;
				r.Success = !t.IsFaulted;
				if (t.IsFaulted)
				{
					r.Exception = t.Exception;
					
					HandleParseError(r.Exception);
					
					// For ObjectNotFound, HandleParseError shows nothing, so this warning is the
					// only trace of it.
					ParseException pE = GetParseError(t.Exception);
					if (pE != null && pE.Code == ParseException.ErrorCode.ObjectNotFound)
					{
						Debug.LogWarning("CheckDuplicateLogin: ObjectNotFound");
					}
				}
				else
				{
					List<ParseObject> list = new List<ParseObject>();
					foreach (ParseSession ps in t.Result)
					{
						list.Add(ps);
					}
					if (list.Count > 0)
					{
						StartCoroutine( DeleteAllObjects(r, list) );
					}
				}
			}
		}
		else
		{
			r.Success = true;
			r.IsCompleted = true;
			
			Debug.LogWarning("Current user is NULL!");
		}
	}
	
	public int GetTotalSpeedRewardsCount()
	{
		return m_totalSpeedRewards;
	}
	
	/// <summary>
	/// The setter writes the flag directly; unlike FlagAsCheater it does not call the server.
	/// </summary>
	public bool IsCheater
	{
		get{ return m_isCheater; }
		set{ m_isCheater = value; }
	}

	public LOGIN_TYPE NextUserLoginType
	{
		get{ return m_nextUserLoginType; }
	}
	
	public void SetNextLoginData(LOGIN_TYPE type)
	{
		m_nextUserLoginType = type;
	}
	
	public void ResetNextLoginData()
	{
		m_nextUserLoginType = LOGIN_TYPE.GUEST;
	}
	
	/// <summary>
	/// Reads the version stored by SetRateUsStatus; the dictionary indexer throws
	/// KeyNotFoundException if the key was never written.
	/// </summary>
	private string GetLastRateUsVersion()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		return (string)dataDict["last_rate_us_version"];
	}

	/// <summary>
	/// Stored as an int in DataDict and cast back to the enum.
	/// </summary>
	public RATE_US_STATUS GetRateUsStatus()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		int value = Convert.ToInt32(dataDict["rate_us_status"]);
		
		return (RATE_US_STATUS)value;
	}
	
	public void SetRateUsStatus(RATE_US_STATUS status)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		dataDict["rate_us_status"] = (int)status;
		dataDict["last_rate_us_version"] = ParseManager.CURRENT_USER_VERSION;
		
		SetDataDict(dataDict);
	}
	
	/// <summary>
	/// Returns true the first time a monster id is seen and records it, so later calls for that id
	/// return false; HENRY is never reported as new. Stored ids go through Convert.ToInt32 because
	/// stored numbers need not come back as int.
	/// </summary>
	public bool GetIsNewMonster(int monsterId)
	{
		if (monsterId == (int)SPECIAL_MONSTER_INDEX.HENRY)
		{
			return false;
		}
		
		Dictionary<string, object> dataDict = GetDataDict();
		List<object> monsterInfo = (List<object>)dataDict["new_monster_info"];

		for (int i=0; i<monsterInfo.Count; i++)
		{
			int infoId = Convert.ToInt32(monsterInfo[i]);
			if (infoId == monsterId)
			{
				return false;
			}
		}
		
		//New monster found!
		//Store the monster info
		monsterInfo.Add(monsterId);
		dataDict["new_monster_info"] = monsterInfo;
		
		//Save changes
		SetDataDict(dataDict);
		
		return true;
	}

	/// <summary>
	/// True when any one of the Facebook, Game Center or Google Play logins is linked.
	/// </summary>
	public bool IsUserAccountLinked()
	{
		return IsUserAccountLinked(LOGIN_TYPE.FACEBOOK) ||
				IsUserAccountLinked(LOGIN_TYPE.GAME_CENTER) ||
				IsUserAccountLinked(LOGIN_TYPE.GOOGLE_PLAY);
	}
	
	/// <summary>
	/// Linked means the login key from ParseUtils exists on the user with a non-empty string. No
	/// user or a null key gives false, and an id cleared to an empty string also reads as unlinked.
	/// </summary>
	public bool IsUserAccountLinked(LOGIN_TYPE type)
	{
		if (ParseUser.CurrentUser != null)
		{
			string key = ParseUtils.GetLoginKey(type);
			if (key != null)
			{
				return ((ParseObject)ParseUser.CurrentUser).ContainsKey(key) && 
						((ParseObject)ParseUser.CurrentUser).Get<string>(key) != string.Empty;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Local flag kept in PlayerPrefs even when online; any value above 0 counts as shown.
	/// </summary>
	public bool IsVIPReminderShown()
	{
		int shown = PlayerPrefs.GetInt("vip_reminder_shown", 0);
		return shown > 0;
	}

	/// <summary>
	/// True while now is before the stored expiry. It is not the inverse of IsVIPExpired: with no
	/// expiry stored, both return false.
	/// </summary>
	public bool IsVIPValid()
	{
		DateTime expiry;
		if (GetVIPExpiryDate(out expiry))
		{
			Debug.Log ("VIP expires at: " + expiry);
			return TimeManager.Instance.GetCurrentDate() < expiry;
		}
		
		return false;
	}
	
	/// <summary>
	/// True once now reaches the expiry; false when no expiry exists, so a player who was never VIP
	/// does not read as expired.
	/// </summary>
	public bool IsVIPExpired()
	{
		DateTime expiry;
		if (GetVIPExpiryDate(out expiry))
		{
			if (TimeManager.Instance.GetCurrentDate() >= expiry)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Online asks ParseUtils; offline parses the saved string. When nothing is saved, expiry is
	/// set to the current date and false is returned, so callers must check the return value before
	/// using expiry.
	/// </summary>
	public bool GetVIPExpiryDate(out DateTime expiry)
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserVIPExpiryDate(ParseUser.CurrentUser, out expiry);
		}
		else
		{
			string date = PlayerPrefs.GetString("VIPExpiryDate", string.Empty);
			if (date != string.Empty)
			{
				expiry = Convert.ToDateTime(date);
				return true;
			}
			else
			{
				expiry = TimeManager.Instance.GetCurrentDate();
				Debug.LogWarning("VIP Expiry Date not found!");
				return false;
			}
		}
	}

    /// <summary>
    /// For a single type returns its count; for TOTAL returns how many complete sets of every type
    /// the player holds.
    /// </summary>
    public int GetDNA(ALIEN_DNA type)
    {
        int[] dna = GetDNA();
        if (type == ALIEN_DNA.TOTAL)
        {
            int totalDNA = 0;
            // Each pass takes one of every type from the fetched array, and the first pass that
            // drives a count below zero ends the loop. Example: [3,5,2] becomes [2,4,1], then
            // [1,3,0], then [0,2,-1], so 2 is returned, the smallest count.
            while (true)
            {
                //Check we have all the required dna in our pool
                for (int i = 0; i < dna.Length; i++)
                {
                    if (--dna[i] < 0)
                    {
                        return totalDNA;
                    }
                }

                totalDNA += 1;
            }
        }

        // Any other type indexes the array by its enum value.
        return dna[(int)type];
    }

    /// <summary>
    /// Counts per DNA type, stored as one comma-separated string; offline it is parsed from the DNA
    /// PlayerPrefs key.
    /// </summary>
    public int[] GetDNA()
    {
        if (GetIsOnline())
        {
            return ParseUtils.GetUserDNA(ParseUser.CurrentUser);
        }
        else
        {
            string dnaStr = PlayerPrefs.GetString("DNA", string.Empty);
            return ParseUtils.ConvertToIntArray(dnaStr, ',');
        }
    }

	/// <summary>
	/// Same comma-separated storage as DNA with one slot per SUPREME_SPARK_TYPE; the small and big
	/// colour spark readers below follow the same pattern with one slot per POWER_CARD_COLOR.
	/// </summary>
	public int[] GetSupremeSparks()
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserSupremeSparks(ParseUser.CurrentUser);
		}
		else
		{
			string supremeSparksStr = PlayerPrefs.GetString("SupremeSparks", string.Empty);
			return ParseUtils.ConvertToIntArray(supremeSparksStr, ',');
		}
	}
	
    public int GetSupremeSparks(SUPREME_SPARK_TYPE type)
    {
        int[] supremeSparks = GetSupremeSparks();
        return supremeSparks[(int)type];
    }

	public int[] GetSmallColorSparks()
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserSmallSparks(ParseUser.CurrentUser);
		}
		else
		{
			string smallSparksStr = PlayerPrefs.GetString("SmallSparks", string.Empty);
			return ParseUtils.ConvertToIntArray(smallSparksStr, ',');
		}
	}

    public int GetSmallColorSparks(POWER_CARD_COLOR type)
    {
        int[] sparks = GetSmallColorSparks();
        return sparks[(int)type];
    }

	public int[] GetBigColorSparks()
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserBigSparks(ParseUser.CurrentUser);
		}
		else
		{
			string bigSparksStr = PlayerPrefs.GetString("BigSparks", string.Empty);
			return ParseUtils.ConvertToIntArray(bigSparksStr, ',');
		}
	}	
	
    public int GetBigColorSparks(POWER_CARD_COLOR type)
    {
        int[] sparks = GetBigColorSparks();
        return sparks[(int)type];
    }

	/// <summary>
	/// Reads through ParseUtils only; there is no PlayerPrefs branch here.
	/// </summary>
	public bool IsPlayerNameCreated()
	{			
		return ParseUtils.GetIsUserNameCreated(ParseUser.CurrentUser);
	}

	public string GetPlayerName()
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserName(ParseUser.CurrentUser);
		}
		else
		{
			return PlayerPrefs.GetString("PlayerName");
		}
	}
	
	/// <summary>
	/// Online the value comes from the obscured field, which SetIsVIP raises by one per activation.
	/// </summary>
	public int GetVIPLevel()
	{
		if (GetIsOnline())
		{
			return m_vipLevel;
		}
		else
		{
			return PlayerPrefs.GetInt("VIPLevel");
		}
	}
	
	/// <summary>
	/// Player level is the index plus one; the maximum counts as reached only when it equals
	/// GetMaxLevel exactly.
	/// </summary>
	public bool IsMaxPlayerLevel()
	{
		return (GetPlayerLevelIndex()+1) == Global.PlayerExpData.GetMaxLevel();
	}
	
	/// <summary>
	/// Stored levels start at 1, so the index is level minus 1; the offline default of 1 gives
	/// index 0.
	/// </summary>
	public int GetPlayerLevelIndex()
	{
		int playerLevel;
		if (GetIsOnline())
		{
			playerLevel = m_playerLevel;
		}
		else
		{
			playerLevel = PlayerPrefs.GetInt("PlayerLevel", 1);
		}

		return playerLevel -1;
	}

	public int GetSpirit()
	{
		if (GetIsOnline())
		{
			return m_spirits;
		}
		else
		{
			return PlayerPrefs.GetInt("Spirit");
		}
	}

	public int GetGuildCoin()
	{
		if (GetIsOnline())
		{
			return m_guildCoins;
		}
		else
		{
			return PlayerPrefs.GetInt("GuildCoin");
		}
	}

	public int GetGold()
	{
		if (GetIsOnline())
		{
			return m_gold;
		}
		else
		{
			return PlayerPrefs.GetInt("Gold");
		}
	}

	/// <summary>
	/// On the production server, a gem count at or above the sum of the two literals flags the
	/// player as a cheater. The check runs on every read, including relative SetGem calls, but
	/// FlagAsCheater contacts the server only while m_isCheater is still false.
	/// </summary>
	public int GetGem()
	{
		if (GetIsOnline())
		{
			if (ParseServerInitializer.Instance.GetIsProductionServer() && m_gems >= 23439 + 23441)
			{
				FlagAsCheater();
			}
			
			return m_gems;
		}
		else
		{
			return PlayerPrefs.GetInt("Gem");
		}
	}
	
	public int GetBoltSpark()
	{
		if (GetIsOnline())
		{
			return m_boltSparks;
		}
		else
		{
			return PlayerPrefs.GetInt("BoltSpark");
		}
	}

	public int GetStamina()
	{
		if (GetIsOnline())
		{
			return m_stamina;
		}
		else
		{
			return PlayerPrefs.GetInt("Stamina");
		}
	}
	
	/// <summary>
	/// Stamina missing from full, e.g. a cap of 20 with 14 left gives 6.
	/// </summary>
	public int GetStaminaLost()
	{
		return GetMaxStamina() - GetStamina();
	}

	/// <summary>
	/// The cap depends on the player level index, so a level change can change the cap without
	/// touching stored stamina.
	/// </summary>
	public int GetMaxStamina()
	{
		int playerLevel = GetPlayerLevelIndex();
		return Global.PlayerExpData.GetMaxStamina(playerLevel);
	}		
	
	/// <summary>
	/// Minutes, summed by SaveUser from the time since the last active date; offline 0 is returned.
	/// </summary>
	public double GetTotalPlayTime()
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserTotalPlayTime(ParseUser.CurrentUser);
		}
		else
		{
			return 0d;
		}
	}
	
	/// <summary>
	/// Offline the date is parsed from the string SetLastLoginDate wrote with DateTime.ToString, so
	/// both sides use the device's current culture.
	/// </summary>
	public DateTime GetLastLoginDate()
	{
		if (GetIsOnline())
		{
			return ((ParseObject)ParseUser.CurrentUser).Get<DateTime>("LastLoginDate");
		}
		else
		{
			string dateStr = PlayerPrefs.GetString("LastLoginDate");
			return Convert.ToDateTime(dateStr);
		}
	}
	
	public bool GetLastStaminaSavedDate(out DateTime date)
	{
		return GetTimeObject("last_stamina_saved", out date);
	}
	
	/// <summary>
	/// Seconds saved with the last stamina change by SetLastSavedStamina, or -1 when no timer has
	/// been saved.
	/// </summary>
	public float GetLastStaminaTimer()
	{
		Dictionary<string, object> timeDict = GetTimeDict();
		object value = null;
		if (timeDict.TryGetValue("last_stamina_timer", out value))
		{
			return (float)Convert.ToDouble(value);
		}
		
		return -1f;
	}

	/// <summary>
	/// Linear scan of the legend-found power indexes; each stored value goes through
	/// Convert.ToInt32 before comparing.
	/// </summary>
	public bool GetCardLegendFound(int powerIndex)
	{
		List<object> legendFoundList = GetCardLegendFoundList();
		for (int i=0; i<legendFoundList.Count; i++)
		{
			int index = Convert.ToInt32(legendFoundList[i]);
			if (index == powerIndex)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public List<object> GetCardLegendFoundList()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		return (List<object>)dataDict["card_legend_status"];
	}
	
	public bool GetCardFound(int powerIndex)
	{
		List<object> cardFoundList = GetCardFoundList();
		for (int i=0; i<cardFoundList.Count; i++)
		{
			int index = Convert.ToInt32(cardFoundList[i]);
			if (index == powerIndex)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public List<object> GetCardFoundList()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		return (List<object>)dataDict["card_status"];
	}

	/// <summary>
	/// Looks the bundle up by its store identifier and counts it as owned when at least one
	/// purchase of its bundle id is recorded.
	/// </summary>
	public bool GetHasAlienPowerSuit()
	{
        ShopBundleData bundleData = Global.ShopCollectionData.GetBundleDataByIdentifier("com.evmevan.alienpath.powersuit"); //BUNDLE_ALIEN_POWER_SUIT
        return GetIAPPurchaseCount(bundleData.m_bundleId) > 0;
	}
	
	/// <summary>
	/// This and the DataDict readers that follow index their keys directly and throw
	/// KeyNotFoundException if the defaults were never written; readers that check ContainsKey
	/// first fall back to 0 or NONE instead.
	/// </summary>
	public int GetPowerPageCount()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		int value = Convert.ToInt32(dataDict["power_pages"]);
		
		return value;
	}

	public bool GetIsAdsRemoved()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		bool value = Convert.ToBoolean(dataDict["ads_removed"]);
		
		return value;
	}

	public int GetInventoryCap()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		int value = Convert.ToInt32(dataDict["inventory_cap"]);
		
		return value;
	}
	
	/// <summary>
	/// Sum over every pack in the card pack collection; packs without a stored count add 0.
	/// </summary>
	public int GetBuyCardPacksCount()
	{
		int count = 0;
		for (int i=0; i<Global.CardPackCollectionData.m_cardPackList.Count; i++)
		{
			count += GetBuyCardPacksCount(Global.CardPackCollectionData.m_cardPackList[i].m_id);
		}
		
		return count;
	}

	public int GetBuyCardPacksCount(string packId)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		string key = ParseUtils.GetBuyCardPackKey(packId);
		
		if (dataDict.ContainsKey(key))
		{
			return Convert.ToInt32(dataDict[key]);
		}
		else
		{
			return 0;
		}
	}
	
	public FOLLOW_US_STATUS GetFollowUsStatus(FOLLOW_US_TYPE type)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		string key = GameData.GetFollowUsKey(type);
		
		if (dataDict.ContainsKey(key))
		{
			return (FOLLOW_US_STATUS)Convert.ToInt32(dataDict[key]);
		}
		else
		{
			return FOLLOW_US_STATUS.NONE;
		}
	}
	
	/// <summary>
	/// True only when all four networks are FOLLOWED; a network with no stored key counts as NONE.
	/// </summary>
	public bool GetIsUserFollowedAll()
	{
		FOLLOW_US_STATUS fb = GetFollowUsStatus(FOLLOW_US_TYPE.FACEBOOK);
		FOLLOW_US_STATUS tw = GetFollowUsStatus(FOLLOW_US_TYPE.TWITTER);
		FOLLOW_US_STATUS yt = GetFollowUsStatus(FOLLOW_US_TYPE.YOUTUBE);
		FOLLOW_US_STATUS ig = GetFollowUsStatus(FOLLOW_US_TYPE.INSTAGRAM);
		
		return fb == FOLLOW_US_STATUS.FOLLOWED && 
				tw == FOLLOW_US_STATUS.FOLLOWED &&
				yt == FOLLOW_US_STATUS.FOLLOWED &&
				ig == FOLLOW_US_STATUS.FOLLOWED;
	}
	
	public bool IsInventoryCapMax()
	{
		return GetInventoryCap() >= (int)Global.GameData.INVENTORY_CAP_MAX;
	}
	
	public bool IsNPCGiftReceived()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		bool value = Convert.ToBoolean(dataDict["npc_gift_received"]);
		
		return value;
	}
	
	public bool GetIsVIPRewarded()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		bool value = Convert.ToBoolean(dataDict["vip_rewarded"]);
		
		return value;
	}
	
	public int GetExp()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		int value = Convert.ToInt32(dataDict["exp"]);
		
		return value;
	}	
	
	public int GetCollectedCardIndex()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		int value = Convert.ToInt32(dataDict["collected_index"]);
		
		return value;
	}
	
	/// <summary>
	/// Builds the inventory when the cache is null; the recursive call then returns the count,
	/// since InitInventoryCardList has set the list.
	/// </summary>
	public int GetTotalCards()
	{
		if (m_inventoryList != null)
		{
			return m_inventoryList.Count;
		}
		else
		{
			Debug.LogWarning("Trying to get Total Cards Count but Inventory List is NULL!");
			
			InitInventoryCardList();
			return GetTotalCards();
		}
	}
	
	public bool GetPlanetSupplyTime(out DateTime date)
	{
		return GetTimeObject("last_planet_ads_time", out date);
	}
	
	public bool GetMapSupplyTime(out DateTime date)
	{
		return GetTimeObject("last_map_ads_time", out date);
	}
	
	/// <summary>
	/// No stored refresh time, or a null one, makes the guild deck available; otherwise it opens
	/// once now reaches the stored time.
	/// </summary>
	public bool IsGuildDeckAvailable()
	{
		DateTime date;
		if (GetGuildDeckRefreshTime(out date))
		{
			return TimeManager.Instance.GetCurrentDate() >= date;
		}
		
		return true;
	}
	
	public bool GetGuildDeckRefreshTime(out DateTime date)
	{
		return GetTimeObject("guild_deck_refresh_time", out date);
	}
	
	/// <summary>
	/// Three outcomes: a stored non-null value is converted and true is returned; a stored null or
	/// a missing key returns false with date set to now, and only the missing key is logged.
	/// Callers must check the return before trusting date.
	/// </summary>
	private bool GetTimeObject(string key, out DateTime date)
	{
		Dictionary<string, object> timeDict = GetTimeDict();
		object data;
		bool contains = timeDict.TryGetValue(key, out data);
		if (contains)
		{
			if (data != null)
			{
				date = Convert.ToDateTime(data);
				return true;
			}
			else
			{
				date = TimeManager.Instance.GetCurrentDate();
				return false;
			}
		}
		else
		{
			date = TimeManager.Instance.GetCurrentDate();
			Debug.Log(key + " time object not found!");
			return false;
		}
	}
	
	/// <summary>
	/// TimeDict holds timers and IAP dates. Online it is the user's field cast with as, which
	/// yields null if the field holds another type; offline it is JSON in PlayerPrefs.
	/// </summary>
	private Dictionary<string, object> GetTimeDict()
	{
		if (GetIsOnline())
		{
			return ((ParseObject)ParseUser.CurrentUser)["TimeDict"] as Dictionary<string, object>;
		}
		else
		{
			string json = PlayerPrefs.GetString("TimeDict");
			return FileUtils.ParseDataFromJSON<Dictionary<string, object>>(json);
		}
	}

	/// <summary>
	/// DataDict holds counters, flags and level progress arrays. Every DataDict setter in this
	/// class follows the same cycle: fetch, change, then SetDataDict to assign the edited
	/// dictionary back to the user field.
	/// </summary>
	private Dictionary<string, object> GetDataDict()
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserDataDict(ParseUser.CurrentUser);
		}
		else
		{
			string json = PlayerPrefs.GetString("DataDict");
			return FileUtils.ParseDataFromJSON<Dictionary<string, object>>(json);
		}
	}
	
	private Dictionary<string, object> GetTutorialDict()
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserTutorialDict(ParseUser.CurrentUser);
		}
		else
		{
			string json = PlayerPrefs.GetString("TutorialDict");
			return FileUtils.ParseDataFromJSON<Dictionary<string, object>>(json);
		}
	}
	
	public void SetIsVIPReminderShown(bool shown)
	{
		int value = 0;
		if (shown)
		{
			value = 1;
		}
		
		PlayerPrefs.SetInt("vip_reminder_shown", value);
	}

	public void SetLastLoginDate(DateTime date)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["LastLoginDate"] = date;
		}
		else
		{
			PlayerPrefs.SetString("LastLoginDate", date.ToString());
		}
	}
	
	/// <summary>
	/// Both values are written in one TimeDict update, so GetLastStaminaSavedDate and
	/// GetLastStaminaTimer describe the same save.
	/// </summary>
	public void SetLastSavedStamina(DateTime date, float staminaTimer)
	{
		Dictionary<string, object> timeDict = GetTimeDict();

		//Timer = 0 : Stamina full
		//Timer > 0 (e.g. 10s) : Stamina partially restored (restores +1 every 10s)
		timeDict["last_stamina_timer"] = staminaTimer;
		
		timeDict["last_stamina_saved"] = date;
		
		SetTimeDict(timeDict);
	}

	public void SetAccountLinkedId(LOGIN_TYPE type, string id)
	{
		ParseUtils.SetUserAccountLinkedId (ParseUser.CurrentUser, type, id);
	}
	
	/// <summary>
	/// Activating sets the expiry to CreateNextDate(days) and raises the VIP level by one;
	/// deactivating clears the expiry only.
	/// </summary>
	public void SetIsVIP(bool value, int days = 0)
	{
		if (value)
		{
			DateTime next = TimeManager.Instance.CreateNextDate(days);
			if (GetIsOnline())
			{
				((ParseObject)ParseUser.CurrentUser)["VIPExpiryDate"] = next;
				// Each activation raises the level, e.g. 2 becomes 3, and the reminder flag is
				// cleared so IsVIPReminderShown reads false again.
				m_vipLevel = GetVIPLevel() + 1;
			}
			else
			{
				PlayerPrefs.SetString("VIPExpiryDate", next.ToString());
				int level = PlayerPrefs.GetInt("VIPLevel", 0) + 1;
				PlayerPrefs.SetInt("VIPLevel", level);
			}
			
			SetIsVIPReminderShown(false);
			
			Debug.Log("VIP Expiry Date: " + next + " | VIP Level: " + GetVIPLevel());
		}
		else
		{
			// Clearing the expiry leaves the VIP level as it was.
			if (GetIsOnline())
			{
				((ParseObject)ParseUser.CurrentUser)["VIPExpiryDate"] = null;
			}
			else
			{
				PlayerPrefs.DeleteKey("VIPExpiryDate");
			}
		}
	}

    /// <summary>
    /// Builds a delta with count in the chosen slot, or in every slot for TOTAL, and adds it
    /// through SetDNA's relative mode; e.g. AddDNA(2, TOTAL) on [1,4,0] gives [3,6,2].
    /// </summary>
    public void AddDNA(int count, ALIEN_DNA type)
    {
        int[] dna = new int[(int)ALIEN_DNA.TOTAL];
        if (type == ALIEN_DNA.TOTAL)
        {
            for (int i = 0; i < dna.Length; i++)
            {
                dna[i] = count;
            }
        }
        else
        {
            dna[(int)type] = count;
        }
		
        SetDNA(dna, true);
    }
	
    /// <summary>
    /// Non-relative stores the array as given; relative adds it element by element to the stored
    /// counts. The result is saved as comma-separated text, and the event receives the number of
    /// complete sets, not the raw counts.
    /// </summary>
    public void SetDNA(int[] dna, bool relative = false)
    {
        string value = null;
        if (!relative)
        {
            value = ConvertToStringData(dna, ',');
        }
        else
        {
            int[] newDNA = GetDNA();
            for (int i = 0; i < dna.Length; i++)
            {
                // The loop runs over the delta's length, so a delta may be shorter than the stored
                // array but not longer.
                newDNA[i] += dna[i];
            }
            value = ConvertToStringData(newDNA, ',');
        }

        if (GetIsOnline())
        {
            ((ParseObject)ParseUser.CurrentUser)["DNA"] = value;
        }
        else
        {
            PlayerPrefs.SetString("DNA", value);
        }

        if (DNASetUpdatedCallback != null)
        {
            DNASetUpdatedCallback(GetDNA(ALIEN_DNA.TOTAL));
        }
    }
    
    public void SetSupremeSparks(int[] supremeSparks, bool relative = false)
    {
		string value = null;
		if (!relative)
		{
			value = ConvertToStringData(supremeSparks, ',');
		}
		else
		{
			int[] newSparks = GetSupremeSparks();
			for (int i = 0; i < supremeSparks.Length; i++)
			{
				newSparks[i] += supremeSparks[i];
			}
			value = ConvertToStringData(newSparks, ',');
		}

		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["SupremeSparks"] = value;
		}
		else
		{
			PlayerPrefs.SetString("SupremeSparks", value);
		}    	
	}
	
    /// <summary>
    /// Changes one slot: absolute replaces it and relative adds to it, e.g. 3 stored plus a
    /// relative 2 stores 5. No event is raised for spark changes, here or in the colour spark
    /// setters.
    /// </summary>
    public void SetSupremeSparks(int count, SUPREME_SPARK_TYPE type, bool relative = false)
    {
        int[] sparks = GetSupremeSparks();
        if (!relative)
        {
            sparks[(int)type] = count;
        }
        else
        {
            sparks[(int)type] += count;
        }

        string value = ConvertToStringData(sparks, ',');
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["SupremeSparks"] = value;
		}
		else
		{
			PlayerPrefs.SetString("SupremeSparks", value);
		}
    }
    
    public void SetSmallColorSparks(int[] smallSparks, bool relative = false)
    {
		string value = null;
		if (!relative)
		{
			value = ConvertToStringData(smallSparks, ',');
		}
		else
		{
			int[] newSparks = GetSmallColorSparks();
			for (int i = 0; i < smallSparks.Length; i++)
			{
				newSparks[i] += smallSparks[i];
			}
			value = ConvertToStringData(newSparks, ',');
		}
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["SmallSparks"] = value;
		}
		else
		{
			PlayerPrefs.SetString("SmallSparks", value);
		}
    }
    
    public void SetSmallColorSparks(int count, POWER_CARD_COLOR type, bool relative = false)
    {
        int[] sparks = GetSmallColorSparks();
        if (!relative)
        {
            sparks[(int)type] = count;
        }
        else
        {
            sparks[(int)type] += count;
        }
        string value = ConvertToStringData(sparks, ',');
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["SmallSparks"] = value;
		}
		else
		{
			PlayerPrefs.SetString("SmallSparks", value);
		}
    }
	
	public void SetBigColorSparks(int[] bigSparks, bool relative = false)
	{
		string value = null;
		if (!relative)
		{
			value = ConvertToStringData(bigSparks, ',');
		}
		else
		{
			int[] newSparks = GetBigColorSparks();
			for (int i = 0; i < bigSparks.Length; i++)
			{
				newSparks[i] += bigSparks[i];
			}
			value = ConvertToStringData(newSparks, ',');
		}
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["BigSparks"] = value;
		}
		else
		{
			PlayerPrefs.SetString("BigSparks", value);
		}
	}
    
    public void SetBigColorSparks(int count, POWER_CARD_COLOR type, bool relative = false)
    {
        int[] sparks = GetBigColorSparks();
        if (!relative)
        {
            sparks[(int)type] = count;
        }
        else
        {
            sparks[(int)type] += count;
        }
        string value = ConvertToStringData(sparks, ',');
        if (GetIsOnline())
        {
			((ParseObject)ParseUser.CurrentUser)["BigSparks"] = value;
		}
		else
		{
			PlayerPrefs.SetString("BigSparks", value);
		}
    }

	/// <summary>
	/// Relative mode adds count to the current total (negative values subtract) and absolute
	/// replaces it. The result is stored unclamped and then passed to GuildCoinUpdatedCallback.
	/// </summary>
	public void SetGuildCoin(int count, bool relative = false)
	{
		int num = count;
		if (relative)
		{
			num = GetGuildCoin();
			num += count;
		}

		if (GetIsOnline())
		{
			m_guildCoins = num;
		}
		else
		{
			PlayerPrefs.SetInt("GuildCoin", num);
		}
		
		//Callback
		if (GuildCoinUpdatedCallback != null)
		{
			GuildCoinUpdatedCallback(num);
		}
	}
	
	/// <summary>
	/// Same relative or absolute pattern as SetGuildCoin, raising GoldUpdatedCallback with the new
	/// total.
	/// </summary>
	public void SetGold(int count, bool relative = false)
	{
		int num = count;
		if (relative)
		{
			num = GetGold();
			num += count;
		}

		if (GetIsOnline())
		{
			m_gold = num;
		}
		else
		{
			PlayerPrefs.SetInt("Gold", num);
		}
		
		//Callback
		if (GoldUpdatedCallback != null)
		{
			GoldUpdatedCallback(num);
		}
	}
	
	/// <summary>
	/// Relative mode reads through GetGem, so adding or spending gems also runs the
	/// production-server gem check.
	/// </summary>
	public void SetGem(int count, bool relative = false)
	{
		int num = count;
		if (relative)
		{
			num = GetGem();
			num += count;
		}

		if (GetIsOnline())
		{
			m_gems = num;
		}
		else
		{
			PlayerPrefs.SetInt("Gem", num);
		}

		//Callback
		if (GemUpdatedCallback != null)
		{
			GemUpdatedCallback(num);
		}
	}
	
	/// <summary>
	/// Same pattern as SetGold but raises no event.
	/// </summary>
	public void SetBoltSpark(int count, bool relative = false)
	{
		int num = count;
		if (relative)
		{
			num = GetBoltSpark();
			num += count;
		}
		
		if (GetIsOnline())
		{
			m_boltSparks = num;
		}
		else
		{
			PlayerPrefs.SetInt("BoltSpark", num);
		}
	}

	public void SetSpirit(int count, bool relative = false)
	{
		int num = count;
		if (relative)
		{
			num = GetSpirit();
			num += count;
		}

		if (GetIsOnline())
		{
			m_spirits = num;
		}
		else
		{
			PlayerPrefs.SetInt("Spirit", num);
		}
		
		//Callback
		if (SpiritUpdatedCallback != null)
		{
			SpiritUpdatedCallback(num);
		}
	}
	
	/// <summary>
	/// The result is capped at the level's maximum but not raised to any minimum, e.g. 18 with a
	/// cap of 20 plus 5 stores 20. Every call also saves the current date and TimeManager's stamina
	/// timer, so the stored refill timing matches this change.
	/// </summary>
	public void SetStamina(int count, bool relative = false)
	{
		int num = count;
		if (relative)
		{
			int stamina = GetStamina();
			num = stamina + count;
		}
		
		int maxStamina = GetMaxStamina();
		num = Mathf.Min(num, maxStamina);

		if (GetIsOnline())
		{
			m_stamina = num;
		}
		else
		{
			PlayerPrefs.SetInt("Stamina", num);
		}
		
		//Callback
		if (StaminaUpdatedCallback != null)
		{
			StaminaUpdatedCallback(num);
		}

		SetLastSavedStamina(TimeManager.Instance.GetCurrentDate(), TimeManager.Instance.GetStaminaTimer());
        Debug.Log("Last stamina date saved: " + TimeManager.Instance.GetCurrentDate());
	}
	
	/// <summary>
	/// Adds or replaces the minutes of play time on the user; offline nothing is recorded.
	/// </summary>
	public void SetTotalPlayTime(double mins, bool relative = false)
	{
		double total = mins;
		if (relative)
		{
			double tpTime = GetTotalPlayTime();
			total = tpTime + mins;
		}

		if (GetIsOnline())
		{
			ParseUtils.SetUserTotalPlayTime(ParseUser.CurrentUser, total);
		}
	}
	
	/// <summary>
	/// Index 4 means level 5, so this stores level 6.
	/// </summary>
	public void IncreasePlayerLevel()
	{
		int currentLevel = GetPlayerLevelIndex() + 1;
		SetPlayerLevel(currentLevel+1);
	}
	
	public void SetPlayerLevel(int level)
	{
		if (GetIsOnline())
		{
			m_playerLevel = level;
		}
		else
		{
			PlayerPrefs.SetInt("PlayerLevel", level);
		}
	}

	public void SetPlayerName(string name)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["PlayerName"] = name;
		}
		else
		{
			PlayerPrefs.SetString("PlayerName", name);
		}
		
		if (PlayerNameChangedCallback != null)
		{
			PlayerNameChangedCallback(this);
		}
	}

	/// <summary>
	/// Appends without a duplicate check; AddCardsToInventory calls it only after GetCardFound
	/// returns false, and the legend variant below works the same way.
	/// </summary>
	public void AddCardFoundStatus(int powerIndex)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		List<object> cardFoundList = (List<object>)dataDict["card_status"];

		cardFoundList.Add(powerIndex);
		dataDict["card_status"] = cardFoundList;
		
		SetDataDict(dataDict);
	}

	public void AddCardLegendFoundStatus(int powerIndex)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		List<object> legendFoundList = (List<object>)dataDict["card_legend_status"];

		legendFoundList.Add(powerIndex);
		dataDict["card_legend_status"] = legendFoundList;
		
		SetDataDict(dataDict);
	}

	public void SetNPCGiftReceived(bool value)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		dataDict["npc_gift_received"] = value;
		
		SetDataDict(dataDict);
	}

	public void SetIsVIPRewarded(bool value)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		dataDict["vip_rewarded"] = value;
		
		SetDataDict(dataDict);
	}
	
	public void IncreasePowerPageCount()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		int pageCount = Convert.ToInt32(dataDict["power_pages"]);
		
		dataDict["power_pages"] = pageCount + 1;
		
		SetDataDict(dataDict);
	}
	
	public void SetInventoryCap(int count, bool relative=false)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		if (!relative)
		{
			dataDict["inventory_cap"] = count;
		}
		else
		{
			int num = Convert.ToInt32(dataDict["inventory_cap"]);
			dataDict["inventory_cap"] = num + count;
		}
		
		SetDataDict(dataDict);
	}
	
	/// <summary>
	/// Relative mode reads the count through GetBuyCardPacksCount, which returns 0 for a missing
	/// key, so the first relative add creates the entry.
	/// </summary>
	public void SetBuyCardPacksCount(string packId, int count, bool relative=false)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		string key = ParseUtils.GetBuyCardPackKey(packId);
		
		if (!relative)
		{
			dataDict[key] = count;
		}
		else
		{
			int num = GetBuyCardPacksCount(packId);
			dataDict[key] = num + count;
		}
		
		SetDataDict(dataDict);
	}
	
	public void SetFollowUsStatus(FOLLOW_US_TYPE type, FOLLOW_US_STATUS state)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		string key = GameData.GetFollowUsKey(type);
		
		if (!dataDict.ContainsKey(key))
		{
			dataDict.Add(key, (int)state);
		}
		else
		{
			dataDict[key] = (int)state;
		}
		
		SetDataDict(dataDict);
	}

	public void SetExp(int exp, bool relative=false)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		if (!relative)
		{
			dataDict["exp"] = exp;
		}
		else
		{
			int num = Convert.ToInt32(dataDict["exp"]);
			dataDict["exp"] = num + exp;
		}
		
		SetDataDict(dataDict);	
	}
	
	public void SetCollectedCardIndex(int index)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		dataDict["collected_index"] = index;
		
		SetDataDict(dataDict);
	}

	public void SetIsAdsRemoved(bool value)
    {
        Dictionary<string, object> dataDict = GetDataDict();
        dataDict["ads_removed"] = value;
        
        SetDataDict(dataDict);
    }
	
	public void SetPlanetSupplyTime(DateTime time)
	{
		Dictionary<string, object> timeDict = GetTimeDict();
		timeDict["last_planet_ads_time"] = time;
		
		SetTimeDict(timeDict);
	}
	
	public void SetMapSupplyTime(DateTime time)
	{
		Dictionary<string, object> timeDict = GetTimeDict();
		timeDict["last_map_ads_time"] = time;
		
		SetTimeDict(timeDict);
	}
	
	public void SetGuildDeckRefreshTime(DateTime time)
	{
		Dictionary<string, object> timeDict = GetTimeDict();
		timeDict["guild_deck_refresh_time"] = time;
		
		SetTimeDict(timeDict);
	}
	
	/// <summary>
	/// Assigns the dictionary to the user's DataDict field; online that marks it for the next
	/// SaveUser rather than sending it.
	/// </summary>
	private void SetDataDict(Dictionary<string, object> obj)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["DataDict"] = obj;
		}
		else
		{
			string json = FileUtils.ConvertToJSON(obj);
			PlayerPrefs.SetString("DataDict", json);
		}
	}
	
	private void SetTimeDict(Dictionary<string, object> obj)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["TimeDict"] = obj;
		}
		else
		{
			string json = FileUtils.ConvertToJSON(obj);
			PlayerPrefs.SetString("TimeDict", json);
		}
	}
	
	private void SetTutorialDict(Dictionary<string, object> obj)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["TutorialDict"] = obj;
		}
		else
		{
			string json = FileUtils.ConvertToJSON(obj);
			PlayerPrefs.SetString("TutorialDict", json);
		}
	}

	/// <summary>
	/// Completion is the key's presence; the stored value is not read.
	/// </summary>
	public bool IsTutorialCompleted(string key)
	{
		Dictionary<string, object> tutorialObj = GetTutorialDict();	
		if (tutorialObj.ContainsKey(key))
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Stores true under the key and writes the dictionary back only when the key was new.
	/// </summary>
	public void AddCompletedTutorial(string key)
	{
		Dictionary<string, object> tutObj = GetTutorialDict();
		
		//No duplicates
		if (!tutObj.ContainsKey(key))
		{
			tutObj.Add(key, true);
			
			SetTutorialDict(tutObj);
		}
	}

	public bool IsBundlePromotionShown(string promoId)
	{
		return m_shownPromoBundleList.IndexOf(promoId) >= 0;
	}
	
	public void AddShownPromotionBundle(string promoId)
	{ 
		if (m_shownPromoBundleList.IndexOf(promoId) < 0)
		{
			m_shownPromoBundleList.Add(promoId);
		}
	}
    
    //in UTC
    public void SetIAPExpiryRefreshDates(ShopBundleData bundleData, DateTime currentDate)
    {
        //Event bundles stored separately
        if (bundleData.IsEventBundle())
        {
            // Event bundles are left untouched here; their purchase dates go through
            // SetEventBundlePurchaseDate instead.
            return;
        }

        Dictionary<string, object> timeDict = GetTimeDict();

        // Expiry is the given date plus the bundle's duration in hours. Refresh is the date plus
        // m_refreshDays when positive, one second after expiry when zero, and DateTime.MaxValue
        // when negative. Example from 10:00 on day 1 with 48 hours: 0 days gives expiry 10:00 day
        // 3 and refresh 10:00:01 day 3, while 7 days gives refresh 10:00 day 8.
        DateTime expiryDate = currentDate.Add(TimeSpan.FromHours(bundleData.m_durationHours));
        string exKey = "expiry_iap_" + bundleData.m_bundleId;
        // Keys are expiry_iap_ and refresh_iap_ plus the bundle id, the same names
        // GetIAPExpiryDate and GetIAPRefreshDate build.
        if (!timeDict.ContainsKey(exKey))
        {
            timeDict.Add(exKey, expiryDate);
        }
        else
        {
            timeDict[exKey] = expiryDate;
        }

        DateTime refreshDate;

        //Positive
        if (bundleData.m_refreshDays > 0)
        {
            refreshDate = currentDate.Add(TimeSpan.FromDays(bundleData.m_refreshDays));
        }
        //Zero (1 sec after Expiry Date)
        else if (bundleData.m_refreshDays == 0)
        {
            refreshDate = expiryDate.Add(TimeSpan.FromSeconds(1d));
        }
        //Negative
        else
        {
            refreshDate = DateTime.MaxValue;
        }

        string reKey = "refresh_iap_" + bundleData.m_bundleId;
        if (!timeDict.ContainsKey(reKey))
        {
            timeDict.Add(reKey, refreshDate);
        }
        else
        {
            timeDict[reKey] = refreshDate;
        }

        SetTimeDict(timeDict);

        Debug.Log("Setting IAP: " + bundleData.m_bundleId + " | Expire: " + expiryDate + " | Refresh: " + refreshDate);
    }

    //in UTC
	public bool GetIAPExpiryDate(string bundleId, out DateTime date)
	{
		string key = "expiry_iap_" + bundleId;
		return GetTimeObject(key, out date);
	}
	
    //in UTC
	public bool GetIAPRefreshDate(string bundleId, out DateTime date)
	{
		string key = "refresh_iap_" + bundleId;
		return GetTimeObject(key, out date);
	}
	
	/// <summary>
	/// Purchase count stored under iap_ plus the bundle id; 0 when absent.
	/// </summary>
	public int GetIAPPurchaseCount(string bundleId)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		string key = "iap_" + bundleId;
		if (dataDict.ContainsKey(key))
		{
			return Convert.ToInt32(dataDict[key]);
		}
			
		return 0;
	}
	
	/// <summary>
	/// Adds one to the stored count, so the first purchase writes 1.
	/// </summary>
	public void AddIAPPurchaseCount(string id)
	{
		Dictionary<string, object> dataDict = GetDataDict();

		int count = GetIAPPurchaseCount(id);				
		dataDict["iap_"+id] = count+1;
		
		SetDataDict(dataDict);
	}

	/// <summary>
	/// Removes both the count and the iap_date_ entry for the id, so the bundle reads as never
	/// bought.
	/// </summary>
	private void RemoveIAPPurchased(string id)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		
		string key = "iap_"+id;
		if (dataDict.ContainsKey(key))
		{
			dataDict.Remove(key);
		}
		
		string key2 = "iap_date_"+id;
		if (dataDict.ContainsKey(key2))
		{
			dataDict.Remove(key2);
		}
		
		SetDataDict(dataDict);
	}
	
	//in UTC
	public void RefreshIAPExpiryDate()
	{
        // For each promo bundle whose stored refresh date has passed, clears its purchase record
        // unless it is one-time and starts a new expiry and refresh window from now. Bundles
        // without a stored refresh date are skipped, so this method never opens a first window.
        DateTime currentDate = TimeManager.Instance.GetCurrentDate();

		List<ShopBundleData> promoBundles = Global.ShopCollectionData.GetPromoBundleDataList();
		
		for (int i=0; i < promoBundles.Count; i++)
		{
			// The DateTime.Now value is replaced by the out argument before it is used.
			DateTime refreshDate = DateTime.Now;
			if (GetIAPRefreshDate(promoBundles[i].m_bundleId, out refreshDate))
			{
				if (currentDate >= refreshDate)
				{
                    if (!promoBundles[i].m_isOneTimePurchase)
                    {
                        RemoveIAPPurchased(promoBundles[i].m_bundleId);
                    }

                    SetIAPExpiryRefreshDates(promoBundles[i], currentDate);
				}
			}
		}
	}

	//Event bundles
	public bool ResetEventBundlePurchaseDate(string id, DateTime newDate)
	{
		// The event bundle id itself is the TimeDict key. When a date is stored and newDate is
		// more than one full day later, that entry and the purchase records are removed and true
		// is returned; e.g. saved 10:00 day 1 against 11:00 day 2 is about 1.04 days and resets,
		// while exactly 24 hours does not.
		bool result = false;
		DateTime savedDate;
		bool contains = GetTimeObject(id, out savedDate);
		if (contains)
		{
			double days = newDate.Subtract(savedDate).TotalDays;
			if (days > 1)
			{
				//Remove old data first, for re-use bundle
				Dictionary<string, object> timeDict = GetTimeDict();
				if (timeDict.ContainsKey(id))
				{
					timeDict.Remove(id);
					SetTimeDict(timeDict);
				}
				RemoveIAPPurchased(id);
				
				result = true;
			}
		}
		
		return result;
	}

	/// <summary>
	/// Stored as a culture-formatted string rather than a DateTime; GetTimeObject converts it back
	/// with Convert.ToDateTime.
	/// </summary>
	public void SetEventBundlePurchaseDate(string id, DateTime dateUTC)
	{
		Dictionary<string, object> timeDict = GetTimeDict();
		if (timeDict.ContainsKey(id))
		{
			timeDict[id] = dateUTC.ToString();
		}
		else
		{
			timeDict.Add(id, dateUTC.ToString());
		}
		SetTimeDict(timeDict);
	}
	
	/// <summary>
	/// Replaces the craft's cargo with alien id to level pairs, and null gives empty cargo.
	/// Dictionary.Add throws if two slots carry the same alien id.
	/// </summary>
	public void SetExpeditionAliens(string id, List<AlienSlot> alienList)
	{
		Dictionary<string, object> dict = GetExpeditionCraftDict(id);
		Dictionary<string, object> alienDict = new Dictionary<string, object>();
		
		if (alienList != null)
		{
			for (int i=0; i<alienList.Count; i++)
			{
				alienDict.Add(alienList[i].AlienData.m_alienId, alienList[i].AlienLevel);
			}
		}
		
		dict["cargo"] = alienDict;
		SetExpeditionCraftDict(id, dict);
	}	
	
	/// <summary>
	/// Sets the end time to now plus the expedition minutes and marks the craft LAUNCHED, e.g. 90
	/// minutes from 12:00 ends at 13:30. The end time is kept as a string that GetExpeditionEndDate
	/// converts back.
	/// </summary>
	public void StartExpedition(ExpeditionData data)
	{
		Dictionary<string, object> dict = GetExpeditionCraftDict(data.m_expeditionId);
		
		TimeSpan time = TimeSpan.FromMinutes(data.m_expeditionMins);
		DateTime expiry = TimeManager.Instance.GetCurrentDate().Add(time);
        
		dict["end_time"] = expiry.ToString();
        dict["state"] = (int)EXPEDITION_STATE.LAUNCHED;
        
        SetExpeditionCraftDict(data.m_expeditionId, dict);
        
        Debug.Log("Duration: " + data.m_expeditionMins + " | End: " + expiry);
	}
	
	/// <summary>
	/// An empty list is returned, not stored, when the craft has no bonus entry yet.
	/// </summary>
	public List<object> GetExpeditionBonusAliens(string id)
	{
		Dictionary<string, object> dict = GetExpeditionCraftDict(id);
		
		if (dict.ContainsKey("bonus"))
		{
			List<object> bonus = (List<object>)dict["bonus"];
			return bonus;
		}
		else
		{
			return new List<object>();
		}
	}
	
	public Dictionary<string, object> GetExpeditionAlienDict(string id)
	{
		Dictionary<string, object> dict = GetExpeditionCraftDict(id);
		return (Dictionary<string, object>)dict["cargo"];
	}
	
	public bool GetIsExpeditionCompleted(string id)
	{
		DateTime expiry = GetExpeditionEndDate(id);
		return TimeManager.Instance.GetCurrentDate() >= expiry;
	}
	
	public EXPEDITION_STATE GetExpeditionState(string id)
	{
		Dictionary<string, object> dict = GetExpeditionCraftDict(id);
		int state = Convert.ToInt32(dict["state"]);
		return (EXPEDITION_STATE)state;
	}
	
	public DateTime GetExpeditionEndDate(string id)
	{
		Dictionary<string, object> dict = GetExpeditionCraftDict(id);
		return Convert.ToDateTime(dict["end_time"]);
	}
	
	/// <summary>
	/// Returns the craft to NONE with empty cargo and a new bonus list. Bonus alien ids held by
	/// every craft, this one's old bonus included, are gathered first and passed to
	/// GetRandomAlienDataList along with the count.
	/// </summary>
	public void ResetExpeditionCraft(string id)
	{
		Dictionary<string, object> dict = GetExpeditionCraftDict(id);
		
		//Reset state and button
		dict["state"] = (int)EXPEDITION_STATE.NONE;
		
		//Generate new set of bonuses
		List<object> uniqueIdList = new List<object>();
		//Get all unique IDs
		for (int i=0; i<Global.ExpeditionCollectionData.m_dataList.Count; i++)
		{
			uniqueIdList.AddRange( GetExpeditionBonusAliens(Global.ExpeditionCollectionData.m_dataList[i].m_expeditionId) );			
		} 
		
		// The expedition collection must contain this id; a bonus count of 0 leaves the bonus list
		// empty.
		int bonusCount = Global.ExpeditionCollectionData.GetExpeditionData(id).m_bonusAlienCount;
		List<object> bonus = new List<object>( bonusCount );
		
		if (bonusCount > 0)
		{
			List<AlienData> aliens = Global.AlienCollectionData.GetRandomAlienDataList(bonusCount, uniqueIdList);
			for (int j=0; j<aliens.Count; j++)
			{
				bonus.Add(aliens[j].m_alienId);
			}
		}

		dict["bonus"] = bonus;
		dict["cargo"] = new Dictionary<string, object>();
		// The end time here comes from DateTime.Now, while StartExpedition and
		// GetIsExpeditionCompleted use TimeManager's current date.
		dict["end_time"] = System.DateTime.Now.ToString();
		
		SetExpeditionCraftDict(id, dict);
	}

	/// <summary>
	/// Puts the craft entry under its id inside the Expedition dictionary and writes the whole
	/// dictionary back.
	/// </summary>
	private void SetExpeditionCraftDict(string id, Dictionary<string, object> dict)
	{
		Dictionary<string, object> data = GetExpeditionDict();
		
		if (data.ContainsKey(id))
		{
			data[id] = dict;
		}
		else
		{
			data.Add(id, dict);
		}		

		SetExpeditionDict(data);
	}

	/// <summary>
	/// A missing craft gets an empty entry that is saved at once, and the recursive call then
	/// returns it from the stored dictionary. Such an entry has no state, end_time or cargo keys
	/// until ResetExpeditionCraft fills them, so readers that index those keys need a reset craft.
	/// </summary>
	private Dictionary<string, object> GetExpeditionCraftDict(string id)
	{
		Dictionary<string, object> expDict = GetExpeditionDict();
		if (expDict.ContainsKey(id))
		{
			return (Dictionary<string, object>)expDict[id];
		}
		else
		{
			expDict.Add(id, new Dictionary<string, object>());
			SetExpeditionDict(expDict);
			return GetExpeditionCraftDict(id);
		}
	}

	private Dictionary<string, object> GetExpeditionDict()
	{
		if (GetIsOnline())
		{
			return ((ParseObject)ParseUser.CurrentUser).Get<Dictionary<string, object>>("Expedition");
		}
		else
		{
			string json = PlayerPrefs.GetString("Expedition");
			return FileUtils.ParseDataFromJSON<Dictionary<string, object>>(json);
		}
	}
	
	private void SetExpeditionDict(Dictionary<string, object> dict)
	{
		if (GetIsOnline())
		{
			if ( ((ParseObject)ParseUser.CurrentUser).ContainsKey("Expedition") )
			{
				((ParseObject)ParseUser.CurrentUser)["Expedition"] = dict;
			}
			else
			{
				((ParseObject)ParseUser.CurrentUser).Add("Expedition", dict);
			}
		}
		else
		{
			string json = FileUtils.ConvertToJSON(dict);
			PlayerPrefs.SetString("Expedition", json);
		}
	}
	
	public int GetQuestLevel(string id)
	{
		Dictionary<string, object> dict = GetQuestLevelDict();
		if (dict.ContainsKey(id))
		{
			return Convert.ToInt32(dict[id]);
		}
		
		return 0;
	}
	
	public ACHIEVEMENT_STATUS GetQuestStatus(string id)
	{
		Dictionary<string, object> dict = GetDoneQuestDict();
		if (dict.ContainsKey(id))
		{
			return (ACHIEVEMENT_STATUS)Convert.ToInt32(dict[id]);
		}
		
		return ACHIEVEMENT_STATUS.NONE;
	}
	
	public ACHIEVEMENT_STATUS GetDailyMissionStatus(string id)
	{
		Dictionary<string, object> dict = GetDoneDailyDict();
		if (dict.ContainsKey(id))
		{
			return (ACHIEVEMENT_STATUS)Convert.ToInt32(dict[id]);
		}
		
		return ACHIEVEMENT_STATUS.NONE;
	}
	
	/// <summary>
	/// Soft reset (the default) turns CLAIMED into NONE and COMPLETED into MISSED and leaves other
	/// states; a hard reset sets every mission to NONE. Both end by emptying the daily session
	/// dictionary.
	/// </summary>
	public void ResetDailyMissionDict(bool hardReset=false)
	{
		Dictionary<string, object> dict = GetDoneDailyDict();
		// Keys are copied into a list first because the loop assigns into the dictionary, and
		// changing a dictionary while enumerating it throws.
		List<string> keys = new List<string>(dict.Keys);
		
		for (int i=0; i<keys.Count; i++)
		{
			ACHIEVEMENT_STATUS status = (ACHIEVEMENT_STATUS)Convert.ToInt32(dict[keys[i]]);
			if (!hardReset)
			{
				//Claimed:
				//From: Claimed -> None
				if (status == ACHIEVEMENT_STATUS.CLAIMED)
				{
					dict[keys[i]] = (int)ACHIEVEMENT_STATUS.NONE;
				}
			
				//Completed:
				//From: Completed -> Missed
				else if (status == ACHIEVEMENT_STATUS.COMPLETED)
				{
					dict[keys[i]] = (int)ACHIEVEMENT_STATUS.MISSED;
				}
			}
			else
			{
				dict[keys[i]] = (int)ACHIEVEMENT_STATUS.NONE;
			}
		}
		
		SetDoneDailyDict(dict);
		
		ClearDailySessionDataDict();
	}
	
	public void SetDailyMissionStatus(string id, ACHIEVEMENT_STATUS status)
	{
		Dictionary<string, object> dict = GetDoneDailyDict();
		dict[id] = (int)status;
		SetDoneDailyDict(dict);
	}
	
	public void SetQuestLevel(string id, int level)
	{
		Dictionary<string, object> dict = GetQuestLevelDict();
		dict[id] = level;
		SetQuestLevelDict(dict);
	}
	
	public void SetQuestStatus(string id, ACHIEVEMENT_STATUS status)
	{
		Dictionary<string, object> dict = GetDoneQuestDict();
		dict[id] = (int)status;
		SetDoneQuestDict(dict);
	}

	/// <summary>
	/// Either branch leaves the daily session counters as an empty dictionary.
	/// </summary>
	private void ClearDailySessionDataDict()
	{
		Dictionary<string, object> dict = new Dictionary<string,object>();
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["DailySessionDict"] = dict;
		}
		else
		{
			SetDailySessionDict(dict);
		}
	}		
	
	public Dictionary<string, object> GetDailySessionDict()
	{
		if (GetIsOnline())
		{
			return ((ParseObject)ParseUser.CurrentUser)["DailySessionDict"] as Dictionary<string, object>;
		}
		else
		{
			string json = PlayerPrefs.GetString("DailySessionDict");
			return FileUtils.ParseDataFromJSON<Dictionary<string, object>>(json);
		}
	}
	
	public Dictionary<string, object> GetTotalSessionDict()
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserTotalSessionDict(ParseUser.CurrentUser);
		}
		else
		{
			string json = PlayerPrefs.GetString("TotalSessionDict");
			return FileUtils.ParseDataFromJSON<Dictionary<string, object>>(json);
		}
	}

	private Dictionary<string, object> GetDoneDailyDict()
	{
		if (GetIsOnline())
		{
			return ((ParseObject)ParseUser.CurrentUser)["DoneDailyDict"] as Dictionary<string, object>;
		}
		else
		{
			string json = PlayerPrefs.GetString("DoneDailyDict");
			return FileUtils.ParseDataFromJSON<Dictionary<string, object>>(json);
		}
	}

	private Dictionary<string, object> GetDoneQuestDict()
	{
		if (GetIsOnline())
		{
			return ((ParseObject)ParseUser.CurrentUser)["DoneQuestDict"] as Dictionary<string, object>;
		}
		else
		{
			string json = PlayerPrefs.GetString("DoneQuestDict");
			return FileUtils.ParseDataFromJSON<Dictionary<string, object>>(json);
		}
	}

	private Dictionary<string, object> GetQuestLevelDict()
	{
		if (GetIsOnline())
		{
			return ((ParseObject)ParseUser.CurrentUser)["QuestLevelDict"] as Dictionary<string, object>;
		}
		else
		{
			string json = PlayerPrefs.GetString("QuestLevelDict");
			return FileUtils.ParseDataFromJSON<Dictionary<string, object>>(json);
		}
	}
	
	public void SetDailySessionDict(Dictionary<string, object> obj)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["DailySessionDict"] = obj;
		}
		else
		{
			string json = FileUtils.ConvertToJSON(obj);
			PlayerPrefs.SetString("DailySessionDict", json);
		}
	}

	public void SetTotalSessionDict(Dictionary<string, object> obj)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["TotalSessionDict"] = obj;
		}
		else
		{
			string json = FileUtils.ConvertToJSON(obj);
			PlayerPrefs.SetString("TotalSessionDict", json);
		}
	}
	
	private void SetDoneDailyDict(Dictionary<string, object> obj)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["DoneDailyDict"] = obj;
		}
		else
		{
			string json = FileUtils.ConvertToJSON(obj);
			PlayerPrefs.SetString("DoneDailyDict", json);
		}
	}
	
	private void SetDoneQuestDict(Dictionary<string, object> obj)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["DoneQuestDict"] = obj;
		}
		else
		{
			string json = FileUtils.ConvertToJSON(obj);
			PlayerPrefs.SetString("DoneQuestDict", json);
		}
	}
	
	private void SetQuestLevelDict(Dictionary<string, object> obj)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["QuestLevelDict"] = obj;
		}
		else
		{
			string json = FileUtils.ConvertToJSON(obj);
			PlayerPrefs.SetString("QuestLevelDict", json);
		}
	}

	//Fix: Prevent issues when saving user progression
	//	Because 2nd world is still on development
	public void UnlockSecondWorldLevelProgresses()
	{
		// Writes 20 zeroed entries for difficulties 0 to 2 of zones 4 through 6, nine arrays in
		// all, then sets level 0 of zone 4 normal to UNLOCKED. The fixed 20 and 3 are not taken
		// from ZoneManager; GetLevelProgresses pads shorter arrays but leaves longer ones as they
		// are.
		for (int i=(int)ZONE_TYPE.ZONE_4; i <= (int)ZONE_TYPE.ZONE_6; i++)
		{
			for (int j=0; j<3; j++)
			{
				int[] progress = new int[20];
				SetLevelProgress((ZONE_TYPE)i, (ZONE_DIFFICULTY_TYPE)j, progress);
			}
		}
		
		SetLevelProgress(ZONE_TYPE.ZONE_4, ZONE_DIFFICULTY_TYPE.NORMAL, 0, LEVEL_STATUS.UNLOCKED);
	}
	
	/// <summary>
	/// Returns false when the key is absent, so saves written before this key existed read as
	/// locked.
	/// </summary>
	public bool GetIsPlanetGateUnlocked()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		bool value = false;
		
		if (dataDict.ContainsKey("planet_gate_unlock"))
		{
			value = Convert.ToBoolean(dataDict["planet_gate_unlock"]);
		}
		
		return value;
	}
	
	public void SetIsPlanetGateUnlocked(bool value)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		if (dataDict.ContainsKey("planet_gate_unlock"))
		{
			dataDict["planet_gate_unlock"] = value;
		}
		else
		{
			dataDict.Add("planet_gate_unlock", value);
		}
		
		SetDataDict(dataDict);
	}
	
	/// <summary>
	/// With the default -1, recounts BEST_COMPLETED entries across every zone and difficulty; any
	/// other value is stored as given. The recount goes through GetLevelProgresses, which may pad
	/// and save arrays along the way.
	/// </summary>
	public void UpdateTotalSpeedRewardsCount(int value=-1)
	{		
		if (value == -1)
		{
			int totalSpeedRewards = 0;
			for (int i=0; i<(int)ZONE_TYPE.TOTAL; i++)
			{
				ZONE_TYPE zone = (ZONE_TYPE)i;
				for (int j=0; j<(int)ZONE_DIFFICULTY_TYPE.TOTAL; j++)
				{	
					ZONE_DIFFICULTY_TYPE diff = (ZONE_DIFFICULTY_TYPE)j;
					
					int[] levelProgress = GetLevelProgresses(zone, diff);
					for (int k=0; k<levelProgress.Length; k++)
					{
						LEVEL_STATUS status = (LEVEL_STATUS)levelProgress[k];
						if (status == LEVEL_STATUS.BEST_COMPLETED)
						{
							totalSpeedRewards++;
						}
					}
				}			
			}
			
			m_totalSpeedRewards = totalSpeedRewards;
		}
		else
		{
			m_totalSpeedRewards = value;
		}
	}
	
	/// <summary>
	/// Unlocked when the first level's stored status is above 0.
	/// </summary>
	public bool IsZoneUnlocked(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type)
	{
		int[] levels = GetLevelProgresses(zone, type);
		if (levels[0] > 0)
		{
			return true;
		}
		return false;
	}	
	
	/// <summary>
	/// Completed when the last entry is at least COMPLETED; with no stored key the array has a
	/// single entry, so that entry is checked.
	/// </summary>
	public bool IsZoneCompleted(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type)
	{
		int[] levelProgress = GetLevelProgresses(zone, type);
		return levelProgress[levelProgress.Length-1] >= (int)LEVEL_STATUS.COMPLETED;
	}
	
	/// <summary>
	/// Goes through Instance rather than this; an out-of-range index reads as LOCKED through
	/// GetLevelStatus.
	/// </summary>
	public bool IsLevelCompleted(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type, int levelIndex)
	{
		return (int)Instance.GetLevelStatus(zone, type, levelIndex) >= (int)LEVEL_STATUS.COMPLETED;
	}
	
	/// <summary>
	/// Returns the stored status array, padded with zeros up to ZoneManager's level count and saved
	/// when it was shorter; e.g. a stored [2,1] for a five-level zone becomes [2,1,0,0,0]. A
	/// missing key yields a one-entry array, 0 for zone 0 and LOCKED elsewhere, which is returned
	/// without being saved.
	/// </summary>
	public int[] GetLevelProgresses(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type)
	{
		string key = ParseUtils.GetLevelKey(zone, type);

		Dictionary<string, object> dict = GetDataDict();
		int[] levelProgress = null;

		if (dict.ContainsKey(key))
		{
			levelProgress = GetIntArray(dict[key]);
			
			//NOTE: May not be needed since added "restore default values" method, but added just-in-case
			//CANNOT remove/move to avoid bugger levels
			//Length mismatch: Fill the gap (for temp fix of trapped bugger levels)
			if (levelProgress.Length < ZoneManager.Instance.GetZoneTotalLevels(zone, type))
			{
				int[] newProgress = new int[ ZoneManager.Instance.GetZoneTotalLevels(zone, type) ];
				for (int i = 0; i < newProgress.Length; i++)
				{
					if (i < levelProgress.Length)
					{
						newProgress[i] = levelProgress[i];
					}
					else
					{
						break;
					}
				}
				levelProgress = newProgress;
				
				//Save back updates
				dict[key] = levelProgress;
				
				SetDataDict(dict);
			}
		}
		//Create new progress
		else
		{
			levelProgress = new int[1];
       
			//Unlock only for Tutorial area
			if (zone != ZONE_TYPE.ZONE_0)
			{
				levelProgress[0] = (int)LEVEL_STATUS.LOCKED;
			}
			
			return levelProgress;
		}

		return levelProgress;
	}

	public LEVEL_STATUS GetLevelStatus(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type, int levelIndex)
	{
		int[] levelProgress = GetLevelProgresses(zone, type);

		if (levelIndex < levelProgress.Length)
		{
			return (LEVEL_STATUS)levelProgress[levelIndex];
		}

		Debug.LogWarning("ERROR! LevelIndex out of boundary!");
		
		return LEVEL_STATUS.LOCKED;
	}
	
	/// <summary>
	/// Counts entries from the start up to the first UNLOCKED one, e.g. COMPLETED, COMPLETED,
	/// UNLOCKED, LOCKED gives 2; any status before that point is counted.
	/// </summary>
	public int GetTotalLevelCompleted(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type)
	{
		int[] levelProgress = GetLevelProgresses(zone, type);

		int totalLevelCompleted = 0;
		for (int i=0; i<levelProgress.Length; i++)
		{
			if (levelProgress[i] == (int)LEVEL_STATUS.UNLOCKED)
			{
				break;
			}
			totalLevelCompleted += 1;
		}

		return totalLevelCompleted;
	}

	/// <summary>
	/// levelIndex must be below the length from GetLevelProgresses, which pads stored arrays but
	/// returns a one-entry array when no key exists.
	/// </summary>
	public void SetLevelProgress(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type, int levelIndex, LEVEL_STATUS status)
	{
		int[] levelProgress = GetLevelProgresses(zone, type);
		levelProgress[levelIndex] = (int)status;
		
		SetLevelProgress(zone, type, levelProgress);
	}

	private void SetLevelProgress(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type, int[] progress)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		
		string key = ParseUtils.GetLevelKey(zone, type);
		dataDict[key] = progress;
		
		SetDataDict(dataDict);
	}

	/// <summary>
	/// Capped at DAILY_MAX_PLAYER_LEVEL when read; RefreshNewDay stores the uncapped level.
	/// </summary>
	public int GetDailyPlayerLevel()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		int value = Convert.ToInt32(dataDict["daily_player_level"]);
		value = Mathf.Min(value, Global.GameData.DAILY_MAX_PLAYER_LEVEL);
		return value;
	}
	
	public int GetDailyEventLevel()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		int value = Convert.ToInt32(dataDict["daily_event_level"]);
		return value;
	}
    
    public int GetDailyEventSeed()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		int value = Convert.ToInt32(dataDict["daily_event_seed"]);
		return value;
	}

	public void SetDailyPlayerLevel(int value)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		dataDict["daily_player_level"] = value;
		SetDataDict(dataDict);
	}
	
	public void SetDailyEventLevel(int value)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		dataDict["daily_event_level"] = value;
		SetDataDict(dataDict);
	}
    
    public void SetDailyEventSeed(int value)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		dataDict["daily_event_seed"] = value;
		SetDataDict(dataDict);
	}
	
	public bool IsColorPlanetCompleted()
	{
		Dictionary<string, object> dataDict = GetDataDict();
		return Convert.ToBoolean(dataDict["color_map_completed"]);
	}
	
	/// <summary>
	/// Unlocked once level index 4 of zone 3 normal is completed.
	/// </summary>
	public bool IsColorPlanetUnlocked()
	{
		return Instance.IsLevelCompleted(ZONE_TYPE.ZONE_3, ZONE_DIFFICULTY_TYPE.NORMAL, 4);
	}
	
	public bool GetLastCompletedColorPlanetDate(out DateTime date)
	{
		return GetTimeObject("last_color_map_timer", out date);
	}
	
	public void ResetColorPlanetCompletion()
	{
		SetIsColorPlanetCompleted(false, DateTime.Now);
	}
	
	/// <summary>
	/// The completion time is written only when completed is true; clearing the flag leaves the
	/// last timer in TimeDict.
	/// </summary>
	public void SetIsColorPlanetCompleted(bool completed, DateTime time)
	{
		Dictionary<string, object> dataDict = GetDataDict();
		dataDict["color_map_completed"] = completed;
		SetDataDict(dataDict);
		
		if (completed)
		{
			Dictionary<string, object> timeDict = GetTimeDict();
			timeDict["last_color_map_timer"] = time;
			SetTimeDict(timeDict);
		}
	}

	private void SetEquippedAlienName(string name)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["EquippedAlien"] = name;
		}
		else
		{
			PlayerPrefs.SetString("EquippedAlien", name);
		}	
	}
	
	/// <summary>
	/// Offline the collection's default alien name is used when nothing is stored.
	/// </summary>
	public string GetEquippedAlienName()
	{
		if (GetIsOnline())
		{
			return (string)((ParseObject)ParseUser.CurrentUser)["EquippedAlien"];
		}
		else
		{
			string data = PlayerPrefs.GetString("EquippedAlien", Global.AlienCollectionData.GetDefaultAlienName());
			return data;
		}
	}
	
	/// <summary>
	/// Builds the equipped alien from its [level, star] pair.
	/// </summary>
	public AlienData GetAlienData()
	{
		string alienType = GetEquippedAlienName();
		int[] levelInfo = GetAlienLevelInfo(alienType);
		
		return Global.AlienCollectionData.CreateAlien(alienType, levelInfo[0], levelInfo[1]);
	}

	public Dictionary<string, object> GetAliensLevelDict()
	{
		Dictionary<string, object> alienDict = null;
		if (GetIsOnline())
		{
			alienDict = ParseUtils.GetUserAliensLevelDict(ParseUser.CurrentUser);
		}
		else
		{
			string jsonValue = PlayerPrefs.GetString("AliensLevel");
			alienDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonValue);
		}
		return alienDict;
	}
	
	public Dictionary<string, object> GetAliensStarDict()
	{
		Dictionary<string, object> alienDict = null;
		if (GetIsOnline())
		{
			alienDict = ParseUtils.GetUserAliensStarDict(ParseUser.CurrentUser);
		}
		else
		{
			string jsonValue = PlayerPrefs.GetString("AliensStar");
			alienDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonValue);
		}
		return alienDict;	
	}
	
	/// <summary>
	/// Offline returns [level, star], both 0 when the name is absent from the level dictionary;
	/// when present, the star dictionary must hold the same name.
	/// </summary>
	public int[] GetAlienLevelInfo(string name)
	{
		if (GetIsOnline())
		{
			return ParseUtils.GetUserAlienLevelInfo(ParseUser.CurrentUser, name);
		}
		else
		{
			Dictionary<string, object> levelDict = GetAliensLevelDict();
			Dictionary<string, object> starDict = GetAliensStarDict();
			
			int[] info = new int[2];
			if (levelDict.ContainsKey(name))
			{
				info[0] = Convert.ToInt32(levelDict[name]);
				info[1] = Convert.ToInt32(starDict[name]);
			}
			
			return info;
		}
	}
	
	/// <summary>
	/// With update true, the UserPlayer singleton is also given the alien.
	/// </summary>
	public void SetEquippedAlien(AlienData alien, bool update = true)
	{
		SetEquippedAlienName(alien.m_alienId);
		
		if(update)
		{
			Singleton<UserPlayer>.Instance.SetAlienData(alien, true);
		}
	}
	
	public void SetAliensLevelDict(Dictionary<string, object> alienDict)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["AliensLevel"] = alienDict;
		}
		else
		{
			string jsonValue = FileUtils.ConvertToJSON(alienDict);
			PlayerPrefs.SetString("AliensLevel", jsonValue);
		}		
	}
	
	public void SetAliensStarDict(Dictionary<string, object> alienDict)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["AliensStar"] = alienDict;
		}
		else
		{
			string jsonValue = FileUtils.ConvertToJSON(alienDict);
			PlayerPrefs.SetString("AliensStar", jsonValue);
		}
	}
	
	public void SetAlienLevelInfo(string name, int level, int star)
	{
		Dictionary<string, object> levelDict = GetAliensLevelDict();
		Dictionary<string, object> starDict = GetAliensStarDict();
		
		levelDict[name] = level;
		starDict[name] = star;
		
		SetAliensLevelDict(levelDict);
		SetAliensStarDict(starDict);
	}
	
	/// <summary>
	/// Only positive level and star increments are applied, and each dictionary is saved only when
	/// it changed; the name must already exist in the dictionary being increased.
	/// </summary>
	public void IncreaseAlienLevelInfo(string name, int level, int star)
	{
		Dictionary<string, object> levelDict = GetAliensLevelDict();
		Dictionary<string, object> starDict = GetAliensStarDict();

		if (level > 0)
		{	
			int currentLevel = Convert.ToInt32(levelDict[name]);
			levelDict[name] = currentLevel + level;
			
			SetAliensLevelDict(levelDict);
		}
		
		if (star > 0)
		{
			int currentStar = Convert.ToInt32(starDict[name]);
			starDict[name] = currentStar + star;
			
			SetAliensStarDict(starDict);
		}
	}
	
	/// <summary>
	/// Saves to the currently equipped page.
	/// </summary>
	public void SetEquippedPowers(PowerCardData[] powers)
	{
        SetEquippedPowers(powers, GetEquippedIndex());
	}
	
	//Saving Format: {collectedIndex},..
	public void SetEquippedPowers(PowerCardData[] powers, int equipIndex)
	{
		// Serialises slots as comma-separated collected indexes, with -1 for empty slots. Page 0
		// stores owner:index so it can hold other players' cards, e.g. pages 1 and up store
		// "12,-1,7" and page 0 stores "u1:12,-1,u1:7". Online the string replaces entry equipIndex
		// of the EquippedPowers list.
		string value = string.Empty;
		for (int i = 0; i < powers.Length; i++)
		{
			if (powers[i] != null)
			{
                if (equipIndex > 0)
                {
                    value += powers[i].m_collectedIndex;
                }
                else
                {
                    value += powers[i].GetUserId() + ":" +
                             powers[i].m_collectedIndex;
                }
			}
			//Null data
			else
			{
				value += "-1";
			}
			
			if (i < powers.Length - 1)
			{
				value += ",";
			}
		}
		
		if (GetIsOnline())
		{
			List<object> powerList = GetEquippedPowersDataList();
            // equipIndex must already exist in the stored list; this method does not grow it.
            powerList[equipIndex] = value;
			SetEquippedPowersDataList(powerList);
		}
		else
		{
            string index = "EquippedPowers" + equipIndex;
			PlayerPrefs.SetString(index, value);
		}
	}

	public void SetEquippedIndex(int index)
	{
		if (GetIsOnline())
		{
		    ((ParseObject)ParseUser.CurrentUser)["EquippedIndex"] = index;
        }
		else
		{
			PlayerPrefs.SetInt("EquippedIndex", index);
		}
	}
	
	public PowerCardData[] GetEquippedPowers()
	{
	    return GetEquippedPowers(GetEquippedIndex());
    }

    //Saving Format: {collectedIndex},..
    public PowerCardData[] GetEquippedPowers(int equipIndex)
    {
        // One slot per POWER_INDEX; slots stay null when the stored string is empty or an entry is
        // empty or negative.
        PowerCardData[] powers = new PowerCardData[(int)POWER_INDEX.TOTAL];
        string collectedIndices = string.Empty;

        if (GetIsOnline())
        {
            List<object> powerList = GetEquippedPowersDataList();
            collectedIndices = (string)powerList[equipIndex];
        }
        else
        {
            string index = "EquippedPowers" + equipIndex;
            collectedIndices = PlayerPrefs.GetString(index, string.Empty);
        }

		//Populate power cards
		if (collectedIndices != string.Empty)
		{
            //my inventory
            if (equipIndex > 0)
            {
                // Personal pages resolve each index against the loaded inventory, so
                // m_inventoryList must be initialised first.
                string[] equipped = collectedIndices.Split(',');
                for (int i = 0; i < equipped.Length; i++)
                {
                    if (equipped[i] != string.Empty)
                    {
                        int index = Convert.ToInt32(equipped[i]);
                        if (index >= 0)
                        {
                            powers[i] = GetInventoryCardData(index);
                        }
                        else
                        {
                            powers[i] = null;
                        }
                    }
                    else
                    {
                        powers[i] = null;
                    }
                }
            }
            //guild deck
            else
            {
                // Guild deck entries are owner:index; the player's own cards come from the
                // inventory and other owners' from GuildManager. An entry without a colon, such as
                // -1, leaves the slot null.
                string[] equipped = collectedIndices.Split(',');
                for (int i = 0; i < equipped.Length; i++)
                {
                    string[] sp = equipped[i].Split(':');
                    if (sp.Length > 1)
                    {
                        if (sp[1] != string.Empty)
                        {
                            int index = Convert.ToInt32(sp[1]);
                            if (index >= 0)
                            {
                                if (sp[0] == GetUserId())
                                {
                                    powers[i] = GetInventoryCardData(index);
                                }
                                else
                                {
                                    powers[i] = GuildManager.Instance.GetGuildCard(sp[0], index);
                                }
                            }
                            else
                            {
                                powers[i] = null;
                            }
                        }
                        else
                        {
                            powers[i] = null;
                        }
                    }
                    else
                    {
                        powers[i] = null;
                    }
                }
            }

		}
		
		return powers;
	}

	public int GetEquippedIndex()
	{
        if (GetIsOnline())
        {
            return ((ParseObject)ParseUser.CurrentUser).Get<int>("EquippedIndex");
        }
        else
        {
            return PlayerPrefs.GetInt("EquippedIndex", 0);
        }
	}

	/// <summary>
	/// Online only: reads the Parse field with no PlayerPrefs fallback.
	/// </summary>
	private List<object> GetEquippedPowersDataList()
	{
		return ((ParseObject)ParseUser.CurrentUser).Get<List<object>>("EquippedPowers");
	}

	private void SetEquippedPowersDataList(List<object> list)
	{
		((ParseObject)ParseUser.CurrentUser)["EquippedPowers"] = list;
	}
	
	/// <summary>
	/// AddToList appends to the Parse field locally; the append is sent with the next save.
	/// </summary>
	public void AddDataToInventory(string data)
    {
        ((ParseObject)ParseUser.CurrentUser).AddToList("CardInventory", data);
    }
	
	private void SetInventoryDataList(List<object> list)
	{
		((ParseObject)ParseUser.CurrentUser)["CardInventory"] = list;
	}
	
	private List<object> GetInventoryDataList()
	{
		return ParseUtils.GetUserInventoryDataList(ParseUser.CurrentUser);
	}
	
	/// <summary>
	/// Linear search by collected index; logs an error and returns null when no card matches.
	/// </summary>
	public PowerCardData GetInventoryCardData(int collectedIndex)
	{
		for (int i=0; i < m_inventoryList.Count; i++)
		{
			if (m_inventoryList[i].m_collectedIndex == collectedIndex)
			{
				return m_inventoryList[i];
			}	
		}

		Debug.LogError("PowerCardData not found");
		return null;
	}

	/// <summary>
	/// Builds m_inventoryList once. Online each card is rebuilt from its stored string, keeps that
	/// string as parse data (FindCardParseIndex matches on it) and is tagged with the current user
	/// id; offline cards come from one '|'-separated PlayerPrefs string. Later calls return the
	/// existing list unchanged.
	/// </summary>
	public List<PowerCardData> InitInventoryCardList()
	{
		if (GetIsOnline())
		{
			if (m_inventoryList == null)
			{
				m_inventoryList = new List<PowerCardData>();
				
				List<object> cardList = GetInventoryDataList();
				for (int i = 0; i < cardList.Count; i++)
				{
					string data = (string)cardList[i];
					PowerCardData powerData = new PowerCardData(data);
					powerData.SetParseData(data);
					powerData.SetUserId(GetUserId());
					m_inventoryList.Add(powerData);
				}
			}
		}
		else
		{
			if (m_inventoryList == null)
			{
				m_inventoryList = new List<PowerCardData>();
				string value = PlayerPrefs.GetString("CardInventory", string.Empty);
				
				if (value != string.Empty)
				{
					string[] cards = value.Split('|');
					for (int j = 0; j < cards.Length; j++)
					{
						PowerCardData powerData = new PowerCardData(cards[j]);
						m_inventoryList.Add(powerData);
					}
				}
			}
		}
		
		return m_inventoryList;
	}
	
	public List<PowerCardData> GetInventoryCardList()
	{
		if (m_inventoryList == null)
		{
			Debug.Log("Inventory Card List is NULL! Initializing...");
			return InitInventoryCardList();
		}
		
		return m_inventoryList;
	}

	/// <summary>
	/// Gives each new card a state and the next collected index, records first finds, appends it to
	/// the Parse inventory, then stores the next index and raises GainedNewCardsCallback. Cards
	/// with power index -1 become NEW; others become BRAND_NEW the first time their power index is
	/// found (legendary cards tracked in a separate list) and NEW after that. m_inventoryList must
	/// already be initialised.
	/// </summary>
	public void AddCardsToInventory(List<PowerCardData> newCards)
	{
		if (newCards.Count > 0)
		{
			List<PowerCardData> powerCardList = m_inventoryList;
			
			int cardIndex = GetCollectedCardIndex();
						
			for (int i = 0; i < newCards.Count; i++)
			{
				//Initialize card index if Reset was done before (used in Load New User Data method)
				if (cardIndex == Int32.MaxValue)
				{
					//Sort by date added ascending
					powerCardList.Sort( PowerCardData.SortByDate(true) );
					
					//Re-order card index
					for (int m=0; m<powerCardList.Count; m++)
					{
						//Re-order indices so that they're sequential numbers starting from 0
						int newIndex = m;
						
						//Obtain current index
						int currIndex = powerCardList[m].m_collectedIndex;
						
						//Replace in current list
						powerCardList[m].m_collectedIndex = newIndex;

	                    //Replace in my deck
	                    for (int j = 0; j < GetPowerPageCount(); j++)
	                    {
	                        // Every page is scanned for the card's old index; at most one slot per
	                        // page is rewritten, and a page is saved only when it changed.
	                        PowerCardData[] powers = GetEquippedPowers(j);
	                        bool modified = false;
	                        for (int k = 0; k < powers.Length; k++)
	                        {
	                            if (powers[k] != null && powers[k].m_collectedIndex == currIndex)
	                            {
	                                modified = true;
	                                powers[k].m_collectedIndex = newIndex;
	                                break;
	                            }                           
	                        }

	                        if (modified)
	                            SetEquippedPowers(powers, j);
	                    }
					}
					
					// After the renumbering the next free index equals the card count: cards
					// indexed 7, 2 and 9, sorted by date, become 0, 1 and 2 and the next new card
					// gets 3. The block sits inside the per-card loop but runs at most once, since
					// cardIndex stops being Int32.MaxValue.
					cardIndex = powerCardList.Count;
				}

				//Set as new if not bug
				if ((int)newCards[i].m_powerIndex == -1)
				{
					//Mark it as new
					newCards[i].m_cardState = CARD_STATE.NEW;
				}
				//Legendary card
				else if (newCards[i].m_rarity == POWER_CARD_RARITY.LEGENDARY)
				{
					//Found once!
					if (!Instance.GetCardLegendFound((int)newCards[i].m_powerIndex))
					{
						//Mark it as new
						newCards[i].m_cardState = CARD_STATE.BRAND_NEW;
						
						//Update to inventory status
						Instance.AddCardLegendFoundStatus((int)newCards[i].m_powerIndex);
					}
					else
					{
						//Mark it as new
						newCards[i].m_cardState = CARD_STATE.NEW;
					}
				}
				//Any other rarity
				else
				{
					//Not found before
					if (!Instance.GetCardFound((int)newCards[i].m_powerIndex))
					{
						//Mark it as new
						newCards[i].m_cardState = CARD_STATE.BRAND_NEW;

						//Update to inventory status
						Instance.AddCardFoundStatus((int)newCards[i].m_powerIndex);
					}
					else
					{
						//Mark it as new
						newCards[i].m_cardState = CARD_STATE.NEW;
					}
				}
				
				//Update index until it reaches Max then it will be re-ordered
				newCards[i].m_collectedIndex = cardIndex++;

				// The serialised string becomes both the stored inventory entry and the card's
				// parse data, which keeps FindCardParseIndex able to locate it later.
				string data = newCards[i].GetSerializedString();
				newCards[i].SetParseData(data);
				newCards[i].SetUserId(GetUserId());
				
				if (GetIsOnline())
				{
					AddDataToInventory(data);
				}
				
				//Log it
				AnalyticManager.Instance.SendPowerCardOwned((int)newCards[i].m_powerIndex);
			}

			//Update to latest Collected Index
			SetCollectedCardIndex(cardIndex);
			
			//Add new cards to existing inventory list
			m_inventoryList.AddRange(newCards);
			
			//Save local changes if operating in Guest Mode
			if (!GetIsOnline())
			{
				// Offline the whole inventory is rewritten to PlayerPrefs.
				_SaveInventoryCardList();
			}

			//Callback
			if (GainedNewCardsCallback != null)
			{
				GainedNewCardsCallback(this);
			}
		}
	}
	
	/// <summary>
	/// Position in the stored inventory whose string equals the card's parse data, or -1; with
	/// identical strings the first match wins.
	/// </summary>
	private int FindCardParseIndex(string parseData)
	{
		List<object> inventoryDataList = GetInventoryDataList();
		for (int i=0; i<inventoryDataList.Count; i++)
		{
			if ((string)inventoryDataList[i] == parseData)
			{
				return i;	
			}
		}
		
		Debug.LogError("Parse Index not found!");
		return -1;
	}
	
	/// <summary>
	/// Online the card leaves both the cache and the stored list only when its string is found;
	/// offline only the cache changes and then the list is rewritten.
	/// </summary>
	public void RemoveCardFromInventory(PowerCardData card)
	{
		if (GetIsOnline())
		{
			List<object> inventory = GetInventoryDataList();
			int deleteIndex = FindCardParseIndex(card.GetParseData());
			
			if (deleteIndex >= 0)
			{
				//Remove from both lists, then save the changed inventory back to Parse
				m_inventoryList.Remove(card);
				inventory.RemoveAt(deleteIndex);
				
				SetInventoryDataList(inventory);
			}
			else
			{
				Debug.LogWarning("Card not found!");
			}
		}
		else
		{
			m_inventoryList.Remove(card);
			//Save local changes
			_SaveInventoryCardList();
		}
	}
	
	/// <summary>
	/// Online re-serialises the card, replaces its stored string and updates its parse data so
	/// later lookups still match; offline the cached list is saved as it stands.
	/// </summary>
	public void UpdateCardFromInventory(PowerCardData card)
	{
		if (GetIsOnline())
		{
			//Must use the same List<object> type so the type cast will work.
			List<object> inventory = GetInventoryDataList();
			int updateIndex = FindCardParseIndex(card.GetParseData());
				
			if (updateIndex >= 0)
			{				
				string data = card.GetSerializedString();
			
				inventory[updateIndex] = data;
				card.SetParseData(data);	
				card.SetUserId(GetUserId());
				
				SetInventoryDataList(inventory);
			}
			else
			{
				Debug.LogWarning("Card not found!");
			}
		}
		else
		{
			//Save local changes
			_SaveInventoryCardList();
		}
	}
    
    private void UpdateEquippedCardsCollectedIndex(int oldIndex, int newIndex)
    {
    }

	//To save when Guest player, or if Parse not configured properly
	public void _SaveInventoryCardList()
	{
		// Joins each card's serialised string with '|', the separator InitInventoryCardList splits
		// on, then flushes PlayerPrefs.
		string data = string.Empty;
		for (int i = 0; i < m_inventoryList.Count; i++)
		{
			data += m_inventoryList[i].GetSerializedString();

			if (i < m_inventoryList.Count - 1)
			{
				data += "|";
			}
		}
		
		PlayerPrefs.SetString("CardInventory", data);
		PlayerPrefs.Save();
	}
    
    /// <summary>
    /// Finds the first ZONE_DAILY row whose level range includes playerLevel and parses its Data
    /// JSON into r.LevelData, e.g. level 12 matches a row with minimum 10 and maximum 15.
    /// </summary>
    public IEnumerator QueryDailyEvent(int playerLevel, ParseQueryLevelResult r)
    {
		Debug.Log("Querying Daily Event for Player Level: " + playerLevel);
        
        ParseQuery<ParseObject> query = ParseObject.GetQuery("ZONE_DAILY")
			.WhereLessThanOrEqualTo("MinPlayerLevel", playerLevel)
			.WhereGreaterThanOrEqualTo("MaxPlayerLevel", playerLevel);

		Task<ParseObject> t = query.FirstOrDefaultAsync();
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
		else
		{
			ParseObject userRes = t.Result;
			
			//Convert from JSON string to Object
			string json = userRes.Get<string>("Data");
			r.LevelData = FileUtils.ParseDataFromJSON<LevelData>(json);
		}
    }
	
	public IEnumerator QueryColorEvent(ParseQueryLevelResult r)
	{		
		Debug.Log("Querying Color Event");
		
		// First row of ZONE_COLOR with no filter; the Data JSON becomes r.LevelData.
		ParseQuery<ParseObject> query = ParseObject.GetQuery("ZONE_COLOR");

		Task<ParseObject> t = query.FirstOrDefaultAsync();
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
		else
		{
			ParseObject userRes = t.Result;
			
			//Convert from JSON string to Object
			string json = userRes.Get<string>("Data");
			r.LevelData = FileUtils.ParseDataFromJSON<LevelData>(json);
		}
	}
	
	public IEnumerator QueryLevelData(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type, int levelIndex, ParseQueryLevelResult r)
	{		
		Debug.Log("Querying Level Data: " + zone + "," + type + "," + levelIndex);
		
		// The Parse class name is the zone enum name, filtered by difficulty and level index.
		ParseQuery<ParseObject> query = ParseObject.GetQuery(zone.ToString())
			.WhereEqualTo("DifficultyIndex", (int)type)
			.WhereEqualTo("LevelIndex", levelIndex);

		Task<ParseObject> t = query.FirstOrDefaultAsync();
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
		else
		{
			ParseObject userRes = t.Result;
			
			//Convert from JSON string to Object
			string json = userRes.Get<string>("Data");
			r.LevelData = FileUtils.ParseDataFromJSON<LevelData>(json);
		}
	}

	/// <summary>
	/// Returns every ZoneData row in r.Results; QueryGlobalData does the same for GameData.
	/// </summary>
	public IEnumerator QueryZoneData(ParseQueryResults r)
	{		
		Debug.Log("Querying Zone Data...");
		
		ParseQuery<ParseObject> query = ParseObject.GetQuery("ZoneData");
		Task<IEnumerable<ParseObject>> t = query.FindAsync();
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
			
			ParseException pE = GetParseError(t.Exception);
			if (pE.Code == ParseException.ErrorCode.ObjectNotFound)
			{
				Debug.LogWarning("QueryZoneData: ObjectNotFound");
			}
		}
		else
		{
			r.Results = t.Result;
			Debug.Log("Successfully Querying Zone Data");
		}
	}
	
	public IEnumerator QueryGlobalData(ParseQueryResults r)
	{		
		Debug.Log("Querying Game Data...");
		
		ParseQuery<ParseObject> query = ParseObject.GetQuery("GameData");
		Task<IEnumerable<ParseObject>> t = query.FindAsync();
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
			
			ParseException pE = GetParseError(t.Exception);
			if (pE.Code == ParseException.ErrorCode.ObjectNotFound)
			{
				Debug.LogWarning("QueryGlobalData: ObjectNotFound");
			}
		}
		else
		{
			r.Results = t.Result;
			Debug.Log("Successfully Querying Game Data");
		}
	}	

	public IEnumerator QueryUserById(string id, ParseQueryUserResult r)
	{
		ParseQuery<ParseUser> query = ParseUser.Query.WhereEqualTo("objectId", id);
		Task<ParseUser> t = query.FirstOrDefaultAsync();
		while (!t.IsCompleted) yield return null;

		r.IsCompleted = true;
		r.Success = !t.IsFaulted;

		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
		else
		{
			r.User = t.Result;
		}
	}

	/// <summary>
	/// An earlier request from this user to receiver is reopened as NEW if it was rejected or
	/// closed, and left alone with success if it is still new or clicked; with none, request is
	/// saved. A failed query fails r without setting an exception.
	/// </summary>
	public IEnumerator SendFriendRequest(ParseResult r, ParseObject request, ParseUser receiver)
	{
		//Check existing data, if previously sent friend request and was rejected or closed
		ParseQuery<ParseObject> query = ParseObject.GetQuery("FriendRequest")
			.WhereEqualTo("Sender", ParseUser.CurrentUser)
			.WhereEqualTo("Receiver", receiver);
		
		Task<ParseObject> t = query.FirstOrDefaultAsync();
		while (!t.IsCompleted) yield return null;
		
		//If result is found
		if (!t.IsFaulted)
		{
			//Was Queried
			if (t.Result != null)
			{
				REQUEST_STATE reqState = ParseUtils.GetRequestState(t.Result);
			
				//If rejected or closed, update Request State to 'NEW'
				if (reqState == REQUEST_STATE.REJECTED || reqState == REQUEST_STATE.CLOSED)
				{
					// yield return on StartCoroutine waits for the nested coroutine, which
					// completes r itself.
					yield return StartCoroutine( UpdateRequestState(r, t.Result, REQUEST_STATE.NEW) );
				}
				else //CLICKED or NEW
				{
					r.IsCompleted = true;
					r.Success = true;
				}
			}
			//No IDs found, Save new Friend Request data
			else
			{
				yield return StartCoroutine( SaveObject(r, request) );
			}
		}
		else
		{
			r.IsCompleted = true;
			r.Success = false;
		}
	}

	public IEnumerator SendRequest(ParseResult r, ParseObject request)
	{
		yield return StartCoroutine( SaveObject(r, request) );
		if (r.Success)
		{
			Debug.Log("Request successfully sent");
		}
	}
	
	public IEnumerator UpdateRequestState(ParseResult r, ParseObject obj, REQUEST_STATE state)
	{
		//Update request state
		ParseUtils.SetRequestState(obj, state);
		yield return StartCoroutine( SaveObject(r, obj) );
		
		if (r.Success)
		{
			Debug.Log("Successfully updated Request State - " + state);
		}
	}
	
	/// <summary>
	/// Adds the user's object id once; the list is assigned back so the FriendIds field is marked
	/// changed.
	/// </summary>
	public void AddFriend(ParseUser user)
	{
		bool alreadyFriend = false;
		
		List<object> friendIds = GetFriendIdList();		
		for (int i=0; i<friendIds.Count; i++)
		{
			if ((string)friendIds[i] == ((ParseObject)user).ObjectId)
			{
				alreadyFriend = true;
				break;
			}
		}
		
		if (!alreadyFriend)
		{
			friendIds.Add(((ParseObject)user).ObjectId);
			((ParseObject)ParseUser.CurrentUser)["FriendIds"] = friendIds;
		}
		else
		{
			Debug.Log("Already in friendlist!");
		}
	}
	
	/// <summary>
	/// Removes the first matching id and writes the list back whether or not anything was removed.
	/// </summary>
	public void RemoveFriend(ParseUser user)
	{
		List<object> friendIds = GetFriendIdList();
		for (int i=0; i<friendIds.Count; i++)
		{
			if ((string)friendIds[i] == ((ParseObject)user).ObjectId)
			{
				friendIds.RemoveAt(i);
				break;
			}
		}
		
		((ParseObject)ParseUser.CurrentUser)["FriendIds"] = friendIds;
	}
	
	public List<object> GetFriendIdList()
	{
		return ParseUtils.GetUserFriendIdList(ParseUser.CurrentUser);
	}
	
	public bool IsFriendWithUser(string userId)
	{
		List<object> friendIds = GetFriendIdList();
		for (int i=0; i<friendIds.Count; i++)
		{
			string id = Convert.ToString(friendIds[i]);
			if (id == userId)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Appends without a duplicate check; ResetGiftSentIdList and ResetGiftReceivedIdList empty the
	/// lists, which RefreshNewDay calls each day.
	/// </summary>
	public void AddGiftReceivedUser(ParseUser user)
	{
		List<object> giftIds = GetGiftReceivedIdList();
		giftIds.Add(((ParseObject)user).ObjectId);
		((ParseObject)ParseUser.CurrentUser)["GiftReceivedIds"] = giftIds;
	}
	
	public void AddGiftSentUser(ParseUser user)
	{
		List<object> giftIds = GetGiftSentIdList();
		giftIds.Add(((ParseObject)user).ObjectId);
		((ParseObject)ParseUser.CurrentUser)["GiftSentIds"] = giftIds;
	}
	
	public bool IsGiftSentToUser(ParseUser user)
	{
		List<object> giftIds = GetGiftSentIdList();
		for (int i=0; i<giftIds.Count; i++)
		{
			if ((string)giftIds[i] == ((ParseObject)user).ObjectId)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool IsGiftReceivedFromUser(ParseUser user)
	{
		List<object> giftIds = GetGiftReceivedIdList();
		for (int i=0; i<giftIds.Count; i++)
		{
			if ((string)giftIds[i] == ((ParseObject)user).ObjectId)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public void ResetGiftSentIdList()
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["GiftSentIds"] = new List<object>();
		}
	}
	
	public void ResetGiftReceivedIdList()
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["GiftReceivedIds"] = new List<object>();
		}
	}
	
	public List<object> GetGiftSentIdList()
	{
		return ((ParseObject)ParseUser.CurrentUser).Get<List<object>>("GiftSentIds");
	}
	
	public List<object> GetGiftReceivedIdList()
	{
		return ((ParseObject)ParseUser.CurrentUser).Get<List<object>>("GiftReceivedIds");
	}
	
	/// <summary>
	/// Wraps one item in a list for ReceiveItems.
	/// </summary>
	public ShopNoticeData ReceiveItem(ShopItem item)
	{
		List<ShopItem> items = new List<ShopItem>();
		items.Add(item);
		
		return ReceiveItems(items);
	}
	
	/// <summary>
	/// Grants each shop item at once through the setters and tallies what was granted in the
	/// returned notice. Relative setters are used, so events fire, and nothing is saved until
	/// SaveUser. Unknown item types are only logged.
	/// </summary>
	public ShopNoticeData ReceiveItems(List<ShopItem> items)
	{
		ShopNoticeData data = new ShopNoticeData();
		
		for (int i=0; i<items.Count; i++)
		{
			ShopItem shopItem = items[i];
			switch(shopItem.ItemType)
			{
				case SHOP_ITEM_TYPE.DNA_SET: //3 DNA each
					// Gives Value of each of three DNA types; the notice's m_dna is assigned
					// rather than added to, so it shows the last such item.
					int[] dna = new int[] {(int)shopItem.Value, (int)shopItem.Value, (int)shopItem.Value};
					data.m_dna = dna;
					SetDNA(dna, true);
					break;
				case SHOP_ITEM_TYPE.GEM:
					data.m_gem += (int)shopItem.Value;
					SetGem((int)shopItem.Value, true);
					break;
				case SHOP_ITEM_TYPE.GOLD:
					data.m_gold += (int)shopItem.Value;
					SetGold((int)shopItem.Value, true);
					break;
				case SHOP_ITEM_TYPE.GUILD_COIN:
					data.m_guildCoin += (int)shopItem.Value;
					SetGuildCoin((int)shopItem.Value, true);
					break;
				case SHOP_ITEM_TYPE.BOLT_SPARK:
					data.m_boltSparks += (int)shopItem.Value;
					SetBoltSpark((int)shopItem.Value, true);
					break;
				case SHOP_ITEM_TYPE.SUPREME_SPARK:
					int[] supremeSparks = new int[(int)SUPREME_SPARK_TYPE.TOTAL];
					// Random type spreads Value units one at a time over random slots, fixed type
					// puts the whole Value into one random slot, and specific type puts it into
					// slot Tag. With Value 3, random might give 1 and 2 in two slots, fixed gives
					// 3 in one slot. The big and small spark cases below use the same three rules.
					if (shopItem.GetIsRandomType())
					{
						for (int j = 0; j < (int)shopItem.Value; j++)
						{
							int randomIndex = UnityEngine.Random.Range(0, (int)SUPREME_SPARK_TYPE.TOTAL);
							supremeSparks[randomIndex]++;
						}
					}
					else if (shopItem.GetIsFixedType())
					{
						int randomIndex = UnityEngine.Random.Range(0, (int)SUPREME_SPARK_TYPE.TOTAL);
						supremeSparks[randomIndex] = (int)shopItem.Value;
					}
					else if (shopItem.GetIsSpecificType())
					{
						supremeSparks[shopItem.Tag] = (int)shopItem.Value;
					}
					data.AddSupremeSparks(supremeSparks);
					SetSupremeSparks(supremeSparks, true);
					break;
				case SHOP_ITEM_TYPE.COLOR_SPARK: //Mixed BigSparks and SmallSparks
					ShopItemColorSpark colorSparkItem = (ShopItemColorSpark)shopItem;
					// Random.Range's int form excludes its upper bound, so the +1 makes both
					// bounds reachable; the rest of Value becomes small sparks. Example: Value 10
					// with bounds 2 and 4 gives 2 to 4 big and 8 to 6 small, each spread over
					// random colours.
					int bigSparkCount = UnityEngine.Random.Range(colorSparkItem.MinBigSparkCount, colorSparkItem.MaxBigSparkCount+1);
					int smallSparkCount = (int)colorSparkItem.Value - bigSparkCount;
					
					int[] bigSparks = new int[(int)POWER_CARD_COLOR.TOTAL];
					int[] smallSparks = new int[(int)POWER_CARD_COLOR.TOTAL];
					
					for (int j=0; j<bigSparkCount; j++)
					{
						int randomIndex = UnityEngine.Random.Range(0, (int)POWER_CARD_COLOR.TOTAL);
						bigSparks[randomIndex]++;
					}
					
					for (int j=0; j<smallSparkCount; j++)
					{
						int randomIndex = UnityEngine.Random.Range(0, (int)POWER_CARD_COLOR.TOTAL);
						smallSparks[randomIndex]++;
					}
					
					data.AddSmallSparks(smallSparks);
					data.AddBigSparks(bigSparks);
					
					SetSmallColorSparks(smallSparks, true);
					SetBigColorSparks(bigSparks, true);
					break;
				case SHOP_ITEM_TYPE.POWER_CARD:
					ShopItemPowerCard powerCardData = (ShopItemPowerCard)shopItem;
					List<PowerCardData> itemCards = new List<PowerCardData>();
					if (powerCardData.IsSingleRarity)
					{
						for (int i2 = 0; i2 < (int)powerCardData.Value; i2++)
						{
							// A negative Tag leaves color as TOTAL, which is passed to the factory
							// as is; otherwise Tag selects the colour.
							POWER_CARD_COLOR color = POWER_CARD_COLOR.TOTAL;
							if (powerCardData.Tag >= 0)
							{
								color = (POWER_CARD_COLOR)powerCardData.Tag;
							}
							
						    PowerCardData newCard = PowerCardFactory.CreateNewPowerCardData(powerCardData.Rarity, color, powerCardData.PowerId, -1, IsCheater);
							// A first stat other than TOTAL sets the card's first stat to the
							// configured type and value.
							if (powerCardData.m_firstStat != CARD_STAT_TYPE.TOTAL)
							{
								PowerCardFactory.SetPowerCardStatData(newCard, 0, powerCardData.m_firstStat, powerCardData.m_firstStatValue, 0, 0);
							}
							
							Debug.Log(newCard.m_rarity + " | " + newCard.m_color + " | " + newCard.m_powerIndex + " | Cheat: " + IsCheater);
							
							itemCards.Add( newCard );
						}
					}
					else
					{
						// Pack items build their cards from the pack definition instead.
						CardPackData packData = Global.CardPackCollectionData.GetCardPackData(powerCardData.CardPackId);
						itemCards = PowerCardFactory.CreateNewPowerCardsByPack(packData, -1, -1);
					}
					AddCardsToInventory(itemCards);
					data.m_powerCardList.AddRange(itemCards);
					break;
				case SHOP_ITEM_TYPE.BIG_SPARK:
					int[] bigSparks2 = new int[(int)POWER_CARD_COLOR.TOTAL];
					if (shopItem.GetIsRandomType())
					{
						for (int j = 0; j < (int)shopItem.Value; j++)
						{
							int randomIndex = UnityEngine.Random.Range(0, (int)POWER_CARD_COLOR.TOTAL);
							bigSparks2[randomIndex]++;
						}
					}
					else if (shopItem.GetIsFixedType())
					{
						int randomIndex = UnityEngine.Random.Range(0, (int)POWER_CARD_COLOR.TOTAL);
						bigSparks2[randomIndex] = (int)shopItem.Value;
					}
					else if (shopItem.GetIsSpecificType())
					{
						bigSparks2[shopItem.Tag] = (int)shopItem.Value;
					}
					data.AddBigSparks(bigSparks2);
					SetBigColorSparks(bigSparks2, true);
					break;
				case SHOP_ITEM_TYPE.SMALL_SPARK:
					int[] smallSparks2 = new int[(int)POWER_CARD_COLOR.TOTAL];
					if (shopItem.GetIsRandomType())
					{
						for (int j = 0; j < (int)shopItem.Value; j++)
						{
							int randomIndex = UnityEngine.Random.Range(0, (int)POWER_CARD_COLOR.TOTAL);
							smallSparks2[randomIndex]++;
						}
					}
					else if (shopItem.GetIsFixedType())
					{
						int randomIndex = UnityEngine.Random.Range(0, (int)POWER_CARD_COLOR.TOTAL);
						smallSparks2[randomIndex] = (int)shopItem.Value;
					}
					else if (shopItem.GetIsSpecificType())
					{
						smallSparks2[shopItem.Tag] = (int)shopItem.Value;
					}
					data.AddSmallSparks(smallSparks2);
					SetSmallColorSparks(smallSparks2, true);
					break;
				case SHOP_ITEM_TYPE.DNA_X:
					int[] dnaX = new int[] {(int)shopItem.Value, 0, 0};
					data.AddDNA(dnaX);
					SetDNA(dnaX, true);
					break;
				case SHOP_ITEM_TYPE.DNA_Y:
					int[] dnaY = new int[] {0, (int)shopItem.Value, 0};
					data.AddDNA(dnaY);
					SetDNA(dnaY, true);
					break;
				case SHOP_ITEM_TYPE.DNA_Z:
					int[] dnaZ = new int[] {0, 0, (int)shopItem.Value};
					data.AddDNA(dnaZ);
					SetDNA(dnaZ, true);
					break;
				case SHOP_ITEM_TYPE.DNA_SINGLE:
					// One random DNA type receives the whole Value.
					int pick = UnityEngine.Random.Range(0, (int)ALIEN_DNA.TOTAL);
					int[] dnaRand = new int[(int)ALIEN_DNA.TOTAL];
					dnaRand[pick] = (int)shopItem.Value;
					data.AddDNA(dnaRand);
					SetDNA(dnaRand, true);
					break;
				// SetStamina caps the stored stamina at the level maximum, while the notice
				// records the full Value.
				case SHOP_ITEM_TYPE.STAMINA:
					data.m_stamina += (int)shopItem.Value;
					SetStamina((int)shopItem.Value, true);
					break;
				case SHOP_ITEM_TYPE.SPIRIT:
					data.m_spirit += (int)shopItem.Value;
					SetSpirit((int)shopItem.Value, true);
					break;
				default:
					Debug.LogWarning("" + shopItem.ItemType + " is not implemented in ReceiveItems");
					break;
			}
		}
		
		return data;
	}
	
	public void AddToNoticeList(ParseObject notice)
	{
		((ParseObject)ParseUser.CurrentUser).AddToList("Notices", notice.ObjectId);
	}
	
	public List<object> GetNoticeList()
	{
		return ((ParseObject)ParseUser.CurrentUser).Get<List<object>>("Notices");
	}
	
	public bool IsInNoticeList(ParseObject obj)
	{
		List<object> noticeObjs = GetNoticeList();
		for (int i=0; i<noticeObjs.Count; i++)
		{
			if ((string)noticeObjs[i] == obj.ObjectId)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Charges gemConsumed as gems, or as spirit when isSpirit is true, adds the cards and saves.
	/// Online result completes when SaveUser does; offline PlayerPrefs is flushed and result
	/// succeeds at once.
	/// </summary>
	public IEnumerator GainPowerCards(List<PowerCardData> newCards, int gemConsumed, bool isSpirit, ParseResult result)
	{
		Debug.Log("Receiving cards...");
		
		if (!isSpirit)
		{
			//Gems spent
			if (gemConsumed > 0)
			{
				SetGem(-gemConsumed, true);
			}
		}
		else
		{
			if (gemConsumed > 0)
			{
				SetSpirit(-gemConsumed, true);
			}
		}
		
		//Add cards to inventory
		AddCardsToInventory(newCards);
				
		//Save current updates (coins/player name)
		if (GetIsOnline())
		{
			StartCoroutine(SaveUser(result));
			while (!result.IsCompleted) yield return null;
		}
		else
		{
			PlayerPrefs.Save();
			
			result.IsCompleted = true;
			result.Success = true;
			
			yield break;
		}
	}
		
	/// <summary>
	/// A missing code counts as USED. Only a NEW code is switched to USED on the fetched object,
	/// after which SaveUser runs with r and this waits on it; any other state fails r without an
	/// exception.
	/// </summary>
	public IEnumerator RedeemPromoCode(string codeId, ParseResult r)
	{
		ParseQuery<ParseObject> query = ParseObject.GetQuery("PromoCode").
											WhereEqualTo("CodeId", codeId);

		Task<ParseObject> t = query.FirstOrDefaultAsync();
		while (!t.IsCompleted) yield return null;
		
		if (!t.IsFaulted)
		{
			CODE_STATE state = t.Result != null ? (CODE_STATE)t.Result.Get<int>("CodeState") : CODE_STATE.USED;
			if (state != CODE_STATE.NEW)
			{
				r.IsCompleted = true;
				r.Success = false;
			}
			else
			{
				t.Result["CodeState"] = (int)CODE_STATE.USED;
				StartCoroutine(SaveUser(r));
				while (!r.IsCompleted) yield return null;
			}
		}
		else
		{
			r.IsCompleted = true;
			r.Success = false;
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
	}

	public bool HasUser()
	{
		return ParseUser.CurrentUser != null;
	}
    
    /// <summary>
    /// Offline returns a fixed placeholder id; online null when no user is signed in.
    /// </summary>
    public string GetUserId()
    {
        if (GetIsOnline())
        {
            if (ParseUser.CurrentUser != null)
            {
                return ParseUser.CurrentUser.ObjectId;
            }
            else
            {
                return null;
            }
        }
        else
        {
            return "NO_ID_FOUND!";
        }
    }

	/// <summary>
	/// Copies the obscured values onto the Parse user, adds the minutes since the last active date
	/// to the play time and saves the user. On success the last active date moves to now, so the
	/// next save adds only the minutes after it.
	/// </summary>
	public IEnumerator SaveUser(ParseResult r)
	{
		if (GetIsOnline())
		{			
			ParseUtils.SetUserGem(ParseUser.CurrentUser, m_gems);
			ParseUtils.SetUserGold(ParseUser.CurrentUser, m_gold);
			ParseUtils.SetUserLevel(ParseUser.CurrentUser, m_playerLevel);
			ParseUtils.SetUserSpirit(ParseUser.CurrentUser, m_spirits);
			ParseUtils.SetUserStamina(ParseUser.CurrentUser, m_stamina);
			ParseUtils.SetUserVIPLevel(ParseUser.CurrentUser, m_vipLevel);
			ParseUtils.SetUserBoltSpark(ParseUser.CurrentUser, m_boltSparks);
			ParseUtils.SetUserGuildCoin(ParseUser.CurrentUser, m_guildCoins);
            
            //Calculate total time play
            TimeSpan diff = TimeManager.Instance.GetCurrentDate().Subtract(TimeManager.Instance.GetLastActiveDate());
            // Example: last active 10:00 and now 10:25 adds 25 minutes.
            SetTotalPlayTime(diff.TotalMinutes, true);
			
			yield return StartCoroutine(SaveObject(r, ParseUser.CurrentUser, false));
			
			if (r.Success)
			{
                TimeManager.Instance.UpdateLastActiveDate();

				Debug.Log("Successfully saved");
			}
			else
			{
				// On failure IsCompleted goes back to false, so callers polling r keep waiting
				// until a retry succeeds. An UpdateRequired message, or code -1 while the status
				// endpoint reports maintenance, leads to the quit popup; anything else offers a
				// retry.
				r.IsCompleted = false;
				ParseException exception = GetParseError(r.Exception);
				
				bool showRetry = true;
				// Code -1 leads to the maintenance check; other codes are tested only for the
				// UpdateRequired message.
				if ((int)exception.Code != -1)
				{
					if (ParseManager.IsErrorUpdateRequired(exception.Message))
					{
						showRetry = false;
					}
				}
				else
				{
					//Try check maintenance
					ParseMaintenanceResult rm = new ParseMaintenanceResult();
					// yield return waits for the maintenance fetch before the choice is made.
					yield return StartCoroutine( FetchMaintenanceStatus(rm) );
					if (rm.Success && rm.IsMaintenance)
					{
						showRetry = false;
					}
				}
				
				if (showRetry)
				{
					m_currParseResult = r;
					// The retry popup calls HandleRetryMessageBoxCallback, which reruns this
					// coroutine with the stored result.
					GetPopupManager().ShowRetryMessagePopup(HandleRetryMessageBoxCallback);
				}
				else
				{
					GetPopupManager().ShowErrorMessagePopup(Language.Get("msg_error_parse", "Message"), null, MESSAGE_BOX_ACTION.QUIT_GAME);
				}
			}
		}
		else
		{
			r.IsCompleted = true;
			r.Success = true;
			
			PlayerPrefs.Save();
			
			Debug.Log("Saved");
		}
	}
	
	/// <summary>
	/// Discards unsaved local changes with Revert, fetches the user and reloads the obscured
	/// values. Gold and gems go through their setters so their events fire; stamina is taken from
	/// the server only when resetStamina is true, otherwise the local value stays.
	/// </summary>
	public IEnumerator FetchCurrentUser(ParseResult r, bool resetStamina)
	{
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser).Revert();

			Task t = ((ParseObject)ParseUser.CurrentUser).FetchAsync();
			while (!t.IsCompleted) yield return null;
			
			r.IsCompleted = true;
			r.Success = !t.IsFaulted;

			if (t.IsFaulted)
			{
				r.Exception = t.Exception;
				
				HandleParseError(r.Exception);
			}
			else
			{
				SetGold(ParseUtils.GetUserGold(ParseUser.CurrentUser));
				SetGem(ParseUtils.GetUserGem(ParseUser.CurrentUser));
				m_guildCoins = ParseUtils.GetUserGuildCoins(ParseUser.CurrentUser);
				m_spirits = ParseUtils.GetUserSpirit(ParseUser.CurrentUser);
				m_playerLevel = ParseUtils.GetUserLevel(ParseUser.CurrentUser);
				m_vipLevel = ParseUtils.GetUserVIPLevel(ParseUser.CurrentUser);
				m_boltSparks = ParseUtils.GetUserBoltSpark(ParseUser.CurrentUser);
				
				if (resetStamina)
				{
					m_stamina = ParseUtils.GetUserStamina(ParseUser.CurrentUser);
				}
				Debug.Log(m_stamina + " | " + Instance.GetStamina());

				Debug.Log("Successfully fetched user data");
			}
		}
		else
		{
			r.IsCompleted = true;
			r.Success = true;
		}
	}
	
	//Current version always UPDATED before saving it back to server after verify save version
	public void UpdateCurrentUserVersion()
	{
		// Stamps CURRENT_USER_VERSION; after this VerifySaveVersion runs no migration blocks for
		// this user.
		if (GetIsOnline())
		{
			((ParseObject)ParseUser.CurrentUser)["UserVersion"] = ParseManager.CURRENT_USER_VERSION;
		}
		else
		{
			PlayerPrefs.SetString("UserVersion", ParseManager.CURRENT_USER_VERSION);
			PlayerPrefs.Save();
		}
		
		Debug.Log("Current user version: " + ParseManager.CURRENT_USER_VERSION);
	}
	
	/// <summary>
	/// With no current user, the current version is returned, so VerifySaveVersion finds nothing to
	/// migrate.
	/// </summary>
	public string GetCurrentUserVersion()
	{
		if (GetIsOnline())
		{
			if (ParseUser.CurrentUser != null)
			{
				return ParseUtils.GetUserVersion(ParseUser.CurrentUser);
			}
			else
			{
				Debug.Log("No User found while retrieving UserVersion!");
				return ParseManager.CURRENT_USER_VERSION;
			}
		}
		else
		{
			return PlayerPrefs.GetString("UserVersion", ParseManager.CURRENT_USER_VERSION);
		}
	}
	
	/// <summary>
	/// These helpers share one pattern: wait for the task, mark r completed with Success from the
	/// task's fault state, keep the exception, and with autoHandleError let HandleParseError show
	/// its popup.
	/// </summary>
	public IEnumerator SaveAllObjects(ParseResult r, List<ParseObject> objs, bool autoHandleError=true)
	{
		Task t = ParseObject.SaveAllAsync(objs);		
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
			
		if (!r.Success)
		{
			r.Exception = t.Exception;
			
			if (autoHandleError)
			{
				HandleParseError(r.Exception);
			}
		}
	}

	public IEnumerator DeleteAllObjects(ParseResult r, IEnumerable<ParseObject> objs, bool autoHandleError=true)
	{
		Task t = ParseObject.DeleteAllAsync(objs);
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
			
		if (!r.Success)
		{
			r.Exception = t.Exception;
			
			if (autoHandleError)
			{
				HandleParseError(r.Exception);
			}
		}
	}
	
	public IEnumerator DeleteObject(ParseResult r, ParseObject obj, bool autoHandleError=true)
	{
		Task t = obj.DeleteAsync();
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
			
		if (!r.Success)
		{
			r.Exception = t.Exception;
			
			if (autoHandleError)
			{
				HandleParseError(r.Exception);
			}
		}
	}

	//Save JSON request to server
	private IEnumerator SaveObject(ParseResult r, ParseObject obj, bool autoHandleError=true)
	{
		// Besides the shared pattern, logs the first inner ParseException's code and message on
		// failure.
		Task t = obj.SaveAsync();
		while (!t.IsCompleted) yield return null;
	
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (!r.Success)
		{
			r.Exception = t.Exception;
			
			if (autoHandleError)
			{
				HandleParseError(r.Exception);
			}
			
			if (r.Exception.InnerExceptions != null)
			{
				ParseException exception = (ParseException)r.Exception.InnerExceptions[0];
				Debug.Log(exception.Code + " | " + exception.Message);
			}
			else
			{
				Debug.Log("Error save user");
			}
		}
	}
	
	/// <summary>
	/// On success ParseUser.CurrentUser becomes the logged-in user.
	/// </summary>
	public IEnumerator LoginParseUser(string username, string pwd, ParseResult r)
	{
		Debug.Log("Logging user: " + username);
		
		Task t = ParseUser.LogInAsync(username, pwd);
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
		else
		{
			Debug.Log(username + " successfully logged in.");
		}
	}
	
	/// <summary>
	/// Connects the game service when needed, waiting at most ten seconds of frame time, then looks
	/// up the Parse user linked to the service account id. No match signs up a new user named after
	/// that id and records the link; a match logs in with the same derived credentials.
	/// </summary>
	public IEnumerator LoginWithGameService(ParseResult r)
	{
		if (!GameAgent.Instance.isLogined())
		{
			GameAgent.Instance.connect(null, true);
		}
		
		//Timeout
		float time = 0f;
		while (GameAgent.Instance.isLoggingIn())
		{
			time += Time.deltaTime;
			if (time > 10f)
			{
				Debug.Log("GS login timeout!");
				break;
			}
			
			yield return null;
		}

		if (GameAgent.Instance.isLogined())
		{			
			ParseQueryUserResult userR = new ParseQueryUserResult();
			// A failed lookup leaves userR.User null, which also leads to the sign-up branch.
			StartCoroutine( QueryUserByLoginId(ParseUtils.GetGameServiceType(), GameAgent.Instance.getAccountId(), userR) );
			while (!userR.IsCompleted) yield return null;
		
			//New
			if (userR.User == null)
			{								
				Debug.Log("Registering user: " + GameAgent.Instance.getAccountId());

				ParseUser newUser = ParseUtils.CreateNewParseUser(GameAgent.Instance.getAccountId(), "__" + GameAgent.Instance.getAccountId() + "__");
				ParseUtils.SetUserAccountLinkedId(newUser, ParseUtils.GetGameServiceType(), GameAgent.Instance.getAccountId());

				Task t = newUser.SignUpAsync();
				while (!t.IsCompleted) yield return null;
				
				r.IsCompleted = true;
				r.Success = !t.IsFaulted;
				
				if (t.IsFaulted)
				{
					r.Exception = t.Exception;
					
					HandleParseError(r.Exception);
				}
				else
				{
					Debug.Log(GameAgent.Instance.getAccountId() + " successfully registered.");
				}				
			}
			//Return
			else
			{
				// LoginParseUser completes r itself; this coroutine does not wait for it.
				StartCoroutine( LoginParseUser(GameAgent.Instance.getAccountId(), "__" + GameAgent.Instance.getAccountId() + "__", r) );
			}
		}		
		else
		{
			// Without a game-service login, r fails and a message popup is shown.
			r.IsCompleted = true;
			r.Success = false;
			GetPopupManager().ShowBasicMessagePopup(Language.Get("msg_login_gp_error", "Message"), null, true, false);
		}
	}
	
	/// <summary>
	/// Logs in to Facebook, then into Parse with the Facebook token. When the user has no Facebook
	/// link yet, FBID is stored and SaveUser runs; an already linked user succeeds without saving.
	/// </summary>
	public IEnumerator LoginWithFB(ParseResult r)
	{
		FBRequestResult result = new FBRequestResult();
		yield return StartCoroutine( FBManager.Instance.LoginFB(result, true) );
		
		if (result.Success)
		{
			Task<ParseUser> t = ParseFacebookUtils.LogInAsync(FBManager.Instance.UserId, FBManager.Instance.AccessTokenString, FBManager.Instance.AccessTokenExpiresAt);
			while (!t.IsCompleted) yield return null;
			
			if (!t.IsFaulted)
			{
				if (!IsUserAccountLinked(LOGIN_TYPE.FACEBOOK))
				{
					//Store Facebook ID for rename purpose
					((ParseObject)ParseUser.CurrentUser)["FBID"] = FBManager.Instance.UserId;
					StartCoroutine(SaveUser(r));
					while (!r.IsCompleted) yield return null;
				}
				else
				{
					r.IsCompleted = true;
					r.Success = true;
				}
			}
			else
			{
				r.IsCompleted = true;
				r.Success = false;
				r.Exception = t.Exception;
				
				HandleParseError(r.Exception);
			}
		}
		else
		{
			r.IsCompleted = true;
			r.Success = false;
			
			GetPopupManager().ShowBasicMessagePopup(Language.Get("msg_login_fb_error", "Message"), null, true, false);
		}
	}
	
	/// <summary>
	/// Calls the createAnonymous cloud function with a random GUID and expects JSON with a
	/// sessionToken. The token is stored in PlayerPrefs, where LinkWithGameService reads it later,
	/// and then used to become that user; SignInAnonymousUser completes r.
	/// </summary>
	public IEnumerator CreateAnonymousUser(ParseResult r)
	{
		Debug.Log("Creating anonymous login...");
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("guid", System.Guid.NewGuid().ToString());
		
		Task<string> t = ParseCloud.CallFunctionAsync<string>("createAnonymous", data);		
		while (!t.IsCompleted) yield return null;
		
		//Error, return
		if (t.IsFaulted)
		{			
			r.IsCompleted = true;
			r.Success = false;
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
		//Success, contains session token
		else
		{
			Dictionary<string, string> jsonObj = FileUtils.ParseDataFromJSON<Dictionary<string, string>>(t.Result);
			// PlayerPrefs.Save flushes the token at once, so it persists even if the sign-in step
			// fails.
			PlayerPrefs.SetString("SessionToken", jsonObj["sessionToken"]);
			PlayerPrefs.Save();
			
			StartCoroutine(SignInAnonymousUser(jsonObj["sessionToken"], r));
		}
	}
	
	public IEnumerator SignInAnonymousUser(string token, ParseResult r)
	{
		Debug.Log("Signing in anonymous user");
		
		Task<ParseUser> t = ParseUser.BecomeAsync(token);
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;

		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			HandleParseError(r.Exception);
		}
		else
		{
			Debug.Log("Anonymous successfully logged in.");
		}
	}
	
	/// <summary>
	/// Outcomes: no user with this id and no prior link links the account, through the
	/// registerAnonymous cloud function when there is no Facebook login id or by setting
	/// credentials directly otherwise, then saves; no user but a prior link sets IsNewUser; another
	/// user holding the id is returned in r.User; the current user holding it gets its credentials
	/// set again and saved.
	/// </summary>
	public IEnumerator LinkWithGameService(ParseLinkUserResult r)
	{
		if (ParseUser.CurrentUser != null)
		{
			if (!GameAgent.Instance.isLogined())
			{
				GameAgent.Instance.connect(null, true);
			}
			while (GameAgent.Instance.isLoggingIn()) yield return null;

			if (GameAgent.Instance.isLogined())
			{
				LOGIN_TYPE gsType = ParseUtils.GetGameServiceType();
				
				ParseQueryUserResult userR = new ParseQueryUserResult();
				StartCoroutine( QueryUserByLoginId(gsType, GameAgent.Instance.getAccountId(), userR) );
				while (!userR.IsCompleted) yield return null;
				
				//No account found that has Username: gameAgent.getAccountId(), Operations: 
				//	a. Set Username: gameAgent.getAccountId() to current anonymous account
				//	b. Set Password: "__" + gameAgent.getAccountId() + "__" to current anonymous account
				if (userR.User == null)
				{
					//Linking for the first time, never linked before
					if (!IsUserAccountLinked(gsType))
					{
						Debug.Log("Linking current user");

						if (ParseUtils.GetUserLoginID(ParseUser.CurrentUser, LOGIN_TYPE.FACEBOOK) == null)
						{
							Dictionary<string, object> data = new Dictionary<string, object>();
							data.Add("objectId", ((ParseObject)ParseUser.CurrentUser).ObjectId);
							data.Add("sessionToken", PlayerPrefs.GetString("SessionToken"));
							data.Add("username", GameAgent.Instance.getAccountId());
							data.Add("password", "__" + GameAgent.Instance.getAccountId() + "__");
							
							// The link id is set before the cloud call and set back to empty on
							// failure, which IsUserAccountLinked reads as unlinked.
							SetAccountLinkedId(gsType, GameAgent.Instance.getAccountId());
							
							//r.Success is default false
							Task<string> t = ParseCloud.CallFunctionAsync<string>("registerAnonymous", data);
							while (!t.IsCompleted) yield return null;
							
							//Link Game Service Failed!
							if (t.IsFaulted)
							{
								r.IsCompleted = true;
								r.Success = false;
								r.Exception = t.Exception;
								SetAccountLinkedId(gsType, string.Empty);
								
								Debug.Log("Cloud Script RegisterAnonymous failed");
							}
							else
							{
								yield return StartCoroutine( SaveUser(r) );
							}							
						}
						else
						{
							//Just reconnect
							ParseUser.CurrentUser.Username = GameAgent.Instance.getAccountId();
							ParseUser.CurrentUser.Password = "__" + GameAgent.Instance.getAccountId() + "__";
							
							SetAccountLinkedId(gsType, GameAgent.Instance.getAccountId());

							yield return StartCoroutine( SaveUser(r) );
						}
					}
					//Account already linked, alert and ask if should start a new game!
					else
					{
						r.Success = false;
						r.IsCompleted = true;
						r.IsNewUser = true;

						Debug.Log("This account has previously linked with another account! Start new game!");
					}
				}
				//Alert the user that the Game Service account was previously linked to another account
				//!IMPORTANT: THIS SHOULDN'T HAPPEN IF LINKED CORRECTLY!
				else if (((ParseObject)userR.User).ObjectId != ((ParseObject)ParseUser.CurrentUser).ObjectId)
				{
					r.Success = false;
					r.IsCompleted = true;
					r.User = userR.User;

					Debug.Log("Failed to linked! Existing account found! Load?");
				}
				//Linked to current Game Service account
				else
				{
					ParseUser.CurrentUser.Username = GameAgent.Instance.getAccountId();
					ParseUser.CurrentUser.Password = "__" + GameAgent.Instance.getAccountId() + "__";
					
					yield return StartCoroutine( SaveUser(r) );
					
					Debug.Log("DONE! Linked back original account");
				}
			}
			else
			{
				r.Success = false;
				r.IsCompleted = true;
				
				Debug.Log("Failed to connect GameService");
			}
		}
		else
		{
			r.Success = false;
			r.IsCompleted = true;
			
			Debug.Log("Current user is NULL");
		}
	}
	
	/// <summary>
	/// Same outcomes as LinkWithGameService, but a first link stores the Facebook id and then calls
	/// ParseFacebookUtils.LinkAsync, and the case where the current user already holds the link
	/// succeeds without saving.
	/// </summary>
	public IEnumerator LinkWithFB(ParseLinkUserResult r, bool fetchProfilePic=true)
	{
		FBRequestResult result = new FBRequestResult();
		yield return StartCoroutine( FBManager.Instance.LoginFB(result, fetchProfilePic) );
		
		if (result.Success)
		{			
			ParseQueryUserResult userR = new ParseQueryUserResult();
			StartCoroutine( QueryUserByLoginId(LOGIN_TYPE.FACEBOOK, FBManager.Instance.UserId, userR) );
			while (!userR.IsCompleted) yield return null;
			
			//No account found. No account has link to this fb account
			if (userR.User == null)
			{
				//Linking for the first time, never linked before
				if (!IsUserAccountLinked(LOGIN_TYPE.FACEBOOK))
				{
					Debug.Log("Linking current user with FB");
					
					SetAccountLinkedId(LOGIN_TYPE.FACEBOOK, FBManager.Instance.UserId); //pre-save
					
					Task t = ParseFacebookUtils.LinkAsync(ParseUser.CurrentUser, FBManager.Instance.UserId, FBManager.Instance.AccessTokenString, FBManager.Instance.AccessTokenExpiresAt);
					while (!t.IsCompleted) yield return null;
					
					r.IsCompleted = true;
					r.Success = !t.IsFaulted;
						
					//Link Facebook Failed!
					if (t.IsFaulted)
					{
						r.IsCompleted = true;
						r.Success = false;
						r.Exception = t.Exception;

						Debug.Log("Facebook linking failed");
					}
				}
				//Account already linked, alert and ask if should start a new game!
				else
				{
					r.Success = false;
					r.IsCompleted = true;
					r.IsNewUser = true;

					Debug.Log("This account has previously linked with another account! Start new game!");
				}
			}
			//Alert the user that the FB account was previously linked to another account
			//!IMPORTANT: THIS SHOULDN'T HAPPEN IF LINKED CORRECTLY!
			else if (((ParseObject)userR.User).ObjectId != ((ParseObject)ParseUser.CurrentUser).ObjectId)
			{
				r.Success = false;
				r.IsCompleted = true;
				r.User = userR.User;

				Debug.Log("Failed to linked! Existing account found! Load?");
			}
			else
			{
				r.Success = true;
				r.IsCompleted = true;
				
				Debug.Log("DONE! Linked back original account");
			}
		}
		else
		{
			r.IsCompleted = true;
			r.Success = false;
			
			Debug.Log("Failed to log in FB");
		}
	}
	
	//Search for user stored by login ID in Server database
	public IEnumerator QueryUserByLoginId(LOGIN_TYPE type, string id, ParseQueryUserResult r)
	{
		// Finds the first user whose login-key field for this type equals id; r.User is null when
		// none matches.
		string loginKey = ParseUtils.GetLoginKey(type);
		ParseQuery<ParseUser> query = ParseUser.Query.WhereEqualTo(loginKey, id);
		Task<ParseUser> t = query.FirstOrDefaultAsync();
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;

		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
		else
		{
			r.User = t.Result;
		}
	}

	//Clears all Parse Cache, logout data
	public IEnumerator LogoutParseUser(ParseResult r, bool logoutFb)
	{
		// Optionally logs out of Facebook first and waits for it. Success is judged by CurrentUser
		// being null after LogOutAsync, and only then is the stored logout-required flag cleared.
		if (logoutFb)
		{
			FBRequestResult fbr = new FBRequestResult();
			yield return StartCoroutine( FBManager.Instance.LogoutFB(fbr) );
		}
		
		if (ParseUser.CurrentUser != null)
		{
			Debug.Log("Logging out user: " + ParseUser.CurrentUser);
			
			Task t = ParseUser.LogOutAsync();
			while (!t.IsCompleted) yield return null;
			
			r.IsCompleted = true;
			r.Success = ParseUser.CurrentUser == null;
			
			if (!r.Success)
			{
				r.Exception = t.Exception;
			
				HandleParseError(r.Exception);
			}
			else
			{
				SetIsLogoutRequired(false);
				Debug.Log("User Logged Out");
			}
		}
		else
		{
			r.IsCompleted = true;
			r.Success = true;
		}
	}
	
	public IEnumerator ResetPassword(string email, ParseResult r)
	{
		Task t = ParseUser.RequestPasswordResetAsync(email);
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
	}

	/// <summary>
	/// Calls the getUserStatus cloud function and decrypts the reply with m_isec: "safe" maps to
	/// NORMAL, "ban" to BANNED, any other decrypted text to CHEATED, and a reply that fails to
	/// decrypt to BANNED. When the call fails, UserStatus is left unchanged.
	/// </summary>
	public IEnumerator FetchUserStatus(ParseUserStatusResult r)
	{
		Task<string> t = ParseCloud.CallFunctionAsync<string>("getUserStatus", null);
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (!t.IsFaulted)
		{
			string result = string.Empty;
			if (m_isec.TryDecryptS(t.Result, out result))
			{
				if (result == "safe")
				{
					r.UserStatus = USER_STATUS.NORMAL;
				}
				else if (result == "ban")
				{
					r.UserStatus = USER_STATUS.BANNED;
				}
				else
				{
					r.UserStatus = USER_STATUS.CHEATED;
				}
			}
			else
			{
				r.UserStatus = USER_STATUS.BANNED;
			}
		}
		else
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
	}	

	/// <summary>
	/// Copies level progress and session counters from old key names to new ones for zone numbers 1
	/// to 4 and difficulties 0 to 2, then gives zone 0 normal a fresh one-entry progress and
	/// removes zone 0 hard and extreme progress and every zone 0 session counter. All three
	/// dictionaries are written back at the end.
	/// </summary>
	private void vUpdateLevelProgressionData()
	{
		//Read Data
		Dictionary<string, object> dataDict	=	GetDataDict();
		Dictionary<string, object> totalDict =	GetTotalSessionDict();
		Dictionary<string, object> dailyDict =	GetDailySessionDict();
		// Keep the descending order when editing this loop; a zone with no old entry gets a
		// one-entry array of 0.
		for (int i = 4; i >= 1; i--)//To not overlapped
		{
			for (int j = 0; j <= 2; j++)
			{
				//Level Progression
				string oldKeyLP	=	ParseUtils.GetOldLevelKey(i, j);
				int[] levelProgress = null;
				if (dataDict.ContainsKey(oldKeyLP))
				{
					levelProgress = GetIntArray(dataDict[oldKeyLP]);
					
				}
				else
				{
					levelProgress = new int[1];
				}
				string keyLP = ParseUtils.GetLevelKey(i, j);
				if (dataDict.ContainsKey(keyLP))
				{
					dataDict[keyLP] = levelProgress;
				}
				else
				{
					dataDict.Add(keyLP, levelProgress);
				}
				
				//Sessions
				string oldKeyTS = SessionManager.GetOldLevelSessionKey((ZONE_TYPE)i, (ZONE_DIFFICULTY_TYPE)j);
				string keyTS = SessionManager.GetLevelSessionKey((ZONE_TYPE)i, (ZONE_DIFFICULTY_TYPE)j);
				if (totalDict.ContainsKey(oldKeyTS))
				{
					// Session counters are copied only when an old key exists, and old keys are
					// left in place.
					int iTS = Convert.ToInt32(totalDict[oldKeyTS]);
					if (totalDict.ContainsKey(keyTS))
					{
						totalDict[keyTS] = iTS;
					}
					else
					{
						totalDict.Add(keyTS, iTS);
					}
				}
				if (dailyDict.ContainsKey(oldKeyTS))
				{
					int iTS = Convert.ToInt32(dailyDict[oldKeyTS]);
					if (dailyDict.ContainsKey(keyTS))
					{
						dailyDict[keyTS] = iTS;
					}
					else
					{
						dailyDict.Add(keyTS, iTS);
					}
				}
			}
		}
		string newKey	=	ParseUtils.GetLevelKey(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL);
		int[] newLevelProgress = new int[1];
		dataDict[newKey]	=	newLevelProgress;
		
		string keyZone1Hard	=	ParseUtils.GetLevelKey(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.HARD);
		if (dataDict.ContainsKey(keyZone1Hard))
		{
			dataDict.Remove(keyZone1Hard);
		}
		string keyZone1Extreme	=	ParseUtils.GetLevelKey(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.EXTREME);
		if (dataDict.ContainsKey(keyZone1Extreme))
		{
			dataDict.Remove(keyZone1Extreme);
		}
		
		string zone1NormalSessionKey =	SessionManager.GetLevelSessionKey(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL);
		if (totalDict.ContainsKey(zone1NormalSessionKey))
		{
			totalDict.Remove(zone1NormalSessionKey);
		}
		if (dailyDict.ContainsKey(zone1NormalSessionKey))
		{
			dailyDict.Remove(zone1NormalSessionKey);
		}
		
		string zone1HardSessionKey =	SessionManager.GetLevelSessionKey(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.HARD);
		if (totalDict.ContainsKey(zone1HardSessionKey))
		{
			totalDict.Remove(zone1HardSessionKey);
		}
		if (dailyDict.ContainsKey(zone1HardSessionKey))
		{
			dailyDict.Remove(zone1HardSessionKey);
		}
		
		string zone1ExtremeSessionKey =	SessionManager.GetLevelSessionKey(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.EXTREME);
		if (totalDict.ContainsKey(zone1ExtremeSessionKey))
		{
			totalDict.Remove(zone1ExtremeSessionKey);
		}
		if (dailyDict.ContainsKey(zone1ExtremeSessionKey))
		{
			dailyDict.Remove(zone1ExtremeSessionKey);
		}
		
		// Both keys were removed just above, so these logs do not print.
		if (dataDict.ContainsKey(keyZone1Hard))
			{Debug.Log("ZONE01 exist");}
		if (dataDict.ContainsKey(keyZone1Extreme))
			{Debug.Log("ZONE02 exist");}

		//Save
		SetDataDict(dataDict);
		SetTotalSessionDict(totalDict);
		SetDailySessionDict(dailyDict);
	}
	
	/// <summary>
	/// For every card and every supreme spark slot with an imbue count above 0, subtracts count
	/// times a per-spark value from the matching stat's base value: 5 for HP and attack, 3 for the
	/// other listed types. Example: an HP imbue of 4 on a base of 120 leaves 100. Each card is
	/// re-serialised, the list is stored, and the cache is dropped.
	/// </summary>
	private void vUpdatePowerCardImbueData()
	{
		//Update Inventory
		List<PowerCardData> inventoryList = GetInventoryCardList();
		List<object> updatedDataList = new List<object>(inventoryList.Count);
		
		//Update power card numbers
		for (int i=0; i < inventoryList.Count; i++)
		{
			//For each supreme spark type
			for (int j=0; j<inventoryList[i].m_imbueSparks.Length; j++)
			{
				//If high chance this data still contains (v2.1) imbued values, remove!
				if (inventoryList[i].m_imbueSparks[j] > 0)
				{
					SUPREME_SPARK_TYPE supremeType = (SUPREME_SPARK_TYPE)j;					
					CARD_STAT_TYPE statType = GameUtils.GetStatTypeBySupremeType(supremeType);
					//Remove imbue data if any
					CardStatData cardStat = inventoryList[i].GetCardStatData(statType);
					if (cardStat != null)
					{
						//Value per spark
						int value = 0;
						switch(supremeType)
						{
							case SUPREME_SPARK_TYPE.HP_SPARK:
								value = 5;
								break;
							case SUPREME_SPARK_TYPE.ENERGY_SPARK:
								value = 3;
								break;
							case SUPREME_SPARK_TYPE.ATTACK_SPARK:
								value = 5;
								break;
							case SUPREME_SPARK_TYPE.WEAPON_SPARK:
								value = 3;
								break;
							case SUPREME_SPARK_TYPE.ARROW_SPARK:
								value = 3;
								break;
							case SUPREME_SPARK_TYPE.POTION_SPARK:
								value = 3;
								break;
							case SUPREME_SPARK_TYPE.CRYSTAL_SPARK:
								value = 3;
								break;
						}
						int newValue = cardStat.GetBaseValue() - (value * inventoryList[i].m_imbueSparks[j]);
						cardStat.SetBaseValue(newValue);
					}
				}
			}
		
			string data = inventoryList[i].GetSerializedString();
			updatedDataList.Add(data);
		}
		
		//Save all updates
		if (GetIsOnline())
		{
			SetInventoryDataList(updatedDataList);
		}
		else
		{
			_SaveInventoryCardList();
		}
		
		//Clear Inventory list
		m_inventoryList = null;
		
		Debug.Log("Version Update: Card Data Imbue");
	}
	
	/// <summary>
	/// The updateUserStatus call is made only when m_isCheater was false, and its task is not
	/// awaited.
	/// </summary>
	public void FlagAsCheater()
	{
		if (!m_isCheater)
		{
			m_isCheater = true;
			ParseCloud.CallFunctionAsync<string>("updateUserStatus", null);
		}
	}
	
	private void OnCheaterDetected()
	{
		FlagAsCheater();
	}

	/// <summary>
	/// Online reads IsRateUsEnabled from the current config, which SyncParseConfig refreshes.
	/// </summary>
	public bool IsRateUsEnabled()
	{
		if (GetIsOnline())
		{
			bool result = ParseConfig.CurrentConfig.Get<bool>("IsRateUsEnabled");
			return result;
		}
		
		return true;
	}

	/// <summary>
	/// Maintenance dates (UTC) are read only when IsMaintenance is true and event fields only when
	/// IsEventRunning is true, so the other fields of r keep whatever values they had.
	/// </summary>
	public IEnumerator SyncParseConfig(ParseConfigResult r)
	{
		Debug.Log("Syncing Parse Config...");
		
		Task<ParseConfig> t = ParseConfig.GetAsync();
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (t.IsFaulted)
		{
			r.Exception = t.Exception;
			HandleParseError(r.Exception);
		}
		else
		{
			r.Version = ParseConfig.CurrentConfig.Get<string>("Version");
			
			r.IsMaintenanceComing = ParseConfig.CurrentConfig.Get<bool>("IsMaintenance");
			if (r.IsMaintenanceComing)
			{
				//DateTime in UTC
				r.MaintenanceDate = ParseConfig.CurrentConfig.Get<DateTime>("MaintenanceDate");
				r.EndMaintenanceDate = ParseConfig.CurrentConfig.Get<DateTime>("EndMaintenanceDate");
			}

			r.IsEventRunning = ParseConfig.CurrentConfig.Get<bool>("IsEventRunning");
			if (r.IsEventRunning)
			{
				r.EventId = ParseConfig.CurrentConfig.Get<string>("EventId");
				r.EventStartDate = ParseConfig.CurrentConfig.Get<DateTime>("EventStartDate");
				r.EventEndDate = ParseConfig.CurrentConfig.Get<DateTime>("EventEndDate");
			}

			Debug.Log("ParseConfig successfully updated");
		}
	}
	
	public IEnumerator FetchMaintenanceStatus(ParseMaintenanceResult r)
	{
		Debug.Log("Fetching maintenance status...");
		
		// Appending the tick count makes each request URL distinct, so a cached earlier response
		// is not reused.
		string url = ParseServerInitializer.Instance._GetStatusURL() + "?" + System.DateTime.Now.Ticks.ToString();
		WWW www = new WWW(url);
		yield return www;
		
		r.IsCompleted = true;

		if (www.error == null)
		{
			r.Success = true;

			Dictionary<string, object> jsonObj = FileUtils.ParseDataFromJSON<Dictionary<string, object>>(www.text);
			
			if (jsonObj.ContainsKey("maintenance"))
			{
				r.IsMaintenance = Convert.ToBoolean(jsonObj["maintenance"]);
				// The key from GetVersionCheckerKey wins over the plain "version" key when
				// present.
				bool osCheck = jsonObj.ContainsKey(ParseServerInitializer.GetVersionCheckerKey()) ? true : false;
				if (osCheck)
				{
					r.Version = Convert.ToString(jsonObj[ParseServerInitializer.GetVersionCheckerKey()]);
				}
				else
				{
					r.Version = Convert.ToString(jsonObj["version"]);
				}
				
				Debug.Log("Is Maintenance: " + r.IsMaintenance + " | Version: " + r.Version);
			}
		}
		else
		{
			r.Success = false;
			
			Debug.LogWarning("Fetch Maintenance Error: " + www.error);
		}
	}

	/// <summary>
	/// Stored in ObscuredPrefs so it survives restarts; HandleParseError sets it on
	/// InvalidSessionToken and a successful logout clears it.
	/// </summary>
	private void SetIsLogoutRequired(bool value)
	{
		ObscuredPrefs.SetBool("logout_current_user", value);
	}
	
	public bool IsLogoutRequired()
	{
		return ObscuredPrefs.GetBool("logout_current_user", false);
	}
	
	/// <summary>
	/// Maps the first inner ParseException to a popup: AccountAlreadyLinked and ObjectNotFound are
	/// silent, InvalidSessionToken sets the logout-required flag and shows the duplicate-login
	/// message, and any other code shows overridenErrorMsg or the generic error. Every popup shown
	/// here uses the quit-game action.
	/// </summary>
	public void HandleParseError(System.AggregateException exception, string overridenErrorMsg="")
	{
		ParseException pE = GetParseError(exception);
		Debug.Log(pE.Code + " | " + pE.Message);
				
		string msg = null;
		
		switch(pE.Code)
		{
			case ParseException.ErrorCode.AccountAlreadyLinked: //#208
			case ParseException.ErrorCode.ObjectNotFound: //#101
				break;
				
			//Another user logged in
			case ParseException.ErrorCode.InvalidSessionToken:	//#209
				//Should be logout when resuming to game
				SetIsLogoutRequired(true);
				msg = Language.Get("msg_duplicate_login", "Message");
				break;
			
			default:
				//Is a Cloud Exception
				if (!string.IsNullOrEmpty(overridenErrorMsg))
				{
					msg = overridenErrorMsg;
				}
				else
				{
					msg = Language.Get("msg_error_parse", "Message");
				}
				break;
		}
		
		if (msg != null)
		{
			GetPopupManager().ShowErrorMessagePopup(msg, null, MESSAGE_BOX_ACTION.QUIT_GAME);
		}
	}
	
	//Retry Dialog actions:
	// a. Call "SaveUser" again
	// b. Restart Game
	private void HandleRetryMessageBoxCallback()
	{
		if (m_currParseResult != null)
		{
			StartCoroutine( SaveUser( m_currParseResult ) );
		}
		else
		{
			Debug.LogWarning("ParseResult is NULL!");
		}
	}
	
	/// <summary>
	/// The first inner exception cast to ParseException, or null when there is none.
	/// </summary>
	public static ParseException GetParseError(System.AggregateException exception)
	{
		if (exception != null)
		{
			if (exception.InnerExceptions != null && exception.InnerExceptions.Count > 0)
			{
				return (ParseException)exception.InnerExceptions[0];
			}
			else
			{
				return null;
			}
		}
		else
		{
			return null;
		}
	}

	public static bool IsErrorUpdateRequired(string msg)
	{
		return msg == "UpdateRequired";
	}
	
	/// <summary>
	/// Checks this build's save version against a version from config.
	/// </summary>
	public static bool IsNewerVersionOrEqualsTo(string configVersion)
	{
		return IsNewerVersionOrEqualsTo(ParseManager.CURRENT_USER_VERSION, configVersion);
	}
	
	/// <summary>
	/// Compares dot-separated numbers left to right over ver2's parts and returns at the first
	/// difference; all parts equal gives true. Example: 1.5.1 against 1.5.0 is true at the third
	/// part, 1.4.9 against 1.5.0 false at the second. ver1 needs at least as many parts as ver2.
	/// </summary>
	public static bool IsNewerVersionOrEqualsTo(string ver1, string ver2)
	{
		string[] array1 = ver1.Split('.');
		string[] array2 = ver2.Split('.');
		
		for (int i=0; i<array2.Length; i++)
		{
			int num1 = Convert.ToInt32(array1[i]);
			int num2 = Convert.ToInt32(array2[i]);

			if (num1 < num2) 
			{
				Debug.LogWarning("Current Version " + ver1 + " is older than Server " + ver2);
				return false;
			}
			else if (num1 > num2)
			{
				return true;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// e.g. [3,0,7] becomes "3,0,7"; an empty array gives an empty string.
	/// </summary>
	private string ConvertToStringData(int[] array, char separator=',')
	{
		string result = string.Empty;
		
		for (int i = 0; i < array.Length; i++)
		{
			if (i != array.Length-1)
			{
				result += array[i].ToString() + separator;
			}
			else
			{
				result += array[i];
			}
		}
		
		return result;
	}
	
	//Convert List<object>
	private int[] GetIntArray(object obj)
	{
		// Online the value may be an int[] set during this session or a List<object> loaded from
		// Parse, and both are handled; offline it is cast directly.
		if (GetIsOnline())
		{
			if (obj.GetType() != typeof(int[]))
			{
				return ParseUtils.CastToIntArray((List<object>)obj);
			}
			else
			{
				return (int[])obj;
			}
		}
		else
		{
			return (int[])obj;
		}
	}
	
	private bool[] GetBoolArray(object obj)
	{
		if (GetIsOnline())
		{
			if (obj.GetType() != typeof(bool[]))
			{
				return ParseUtils.CastToBoolArray((List<object>)obj);
			}
			else
			{
				return (bool[])obj;
			}
		}
		else
		{
			return (bool[])obj;
		}
	}

	//DEBUG methods>
	public Dictionary<string, object> _GetDataDict()
	{
		// Public wrappers over the private dictionary accessors, for debug tools.
		return GetDataDict();
	}
	
	public void _SaveDataDict(Dictionary<string, object> dict)
	{
		SetDataDict(dict);
	}
	
	public Dictionary<string, object> _GetTimeDict()
	{
		return GetTimeDict();
	}

	public void _SaveTimeDict(Dictionary<string, object> dict)
	{
		SetTimeDict(dict);
	}

	public Dictionary<string, object> _GetTutorialDict()
	{
		return GetTutorialDict();
	}
	
	public void _SaveTutorialDict(Dictionary<string, object> dict)
	{
		SetTutorialDict(dict);
	}
	
	public void _ClearQuestDict()
	{
		SetDoneQuestDict( new Dictionary<string, object>() );
		SetQuestLevelDict( new Dictionary<string, object>() );
		SetDoneDailyDict( new Dictionary<string, object>() );	

		Debug.Log("Achievements cleared");
	}

	public IEnumerator _RegisterParseUser(string id, string pwd, ParseResult r)
	{						
		// Signs up a new user with the given credentials; HandleParseError runs on failure.
		var user = ParseUtils.CreateNewParseUser(id, pwd);
		
		Task t = user.SignUpAsync();
		while (!t.IsCompleted) yield return null;
		
		r.IsCompleted = true;
		r.Success = !t.IsFaulted;
		
		if (r.Success)
		{
			Debug.Log("New user registered: " + id);
		}
		else
		{
			r.Exception = t.Exception;
			
			HandleParseError(r.Exception);
		}
	}
    
    public void _CheckForDebugFunctions()
    {
    }
	//<DEBUG methods
}
