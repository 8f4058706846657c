/*
 * Runs the login scene. Awake sets crypto keys, popups and the intro panel, and Start then
 * branches on online state. Offline, data is prepared locally and the touch prompt appears at
 * once. Online, InitGameData chains coroutines for server status, the APK key hash, maintenance,
 * config, FB, public data, guild data, time and events, and ends by starting the game, showing the
 * naming panel, replaying a queued login or showing the prompt. Most remote steps start a
 * ParseManager coroutine with a result object and poll its IsCompleted each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Parse;
using CodeStage.AntiCheat.ObscuredTypes;

public class LoginMenuController : UIBaseController {

	public GameObject m_versionPrefab;
	public Transform m_versionRoot;
	public GameObject m_introRoot;
	public GameObject m_optionRoot;
	public GameObject m_namingRoot;
	public tk2dTextMesh m_syncLabel;
	public GameObject m_touchToStart;
	public tk2dBaseSprite m_loginGSIcon;
	public tk2dTextMesh m_loginGSLabel;
	public tk2dTextMesh m_idLabel;
	public tk2dBaseSprite m_portraitIcon;
	public tk2dUITextInput m_nameInput;
	public tk2dTextMesh m_namingErrorLabel;

	/// <summary>
	/// Current panel; only INTRO lets TouchToStartClicked act.
	/// </summary>
	private LOGIN_MENU_STATE m_state;
	/// <summary>
	/// Panel now shown; SwitchState hides it before showing the next one, and it is null until the
	/// first switch.
	/// </summary>
	private GameObject m_currentRoot;
	/// <summary>
	/// One-shot signal: Update shows m_touchToStart on the next frame and clears it.
	/// </summary>
	private bool m_isGameReady;
	/// <summary>
	/// Records whether m_namingRoot is raised, so UpdateNameInputPosition moves it only when focus
	/// changes.
	/// </summary>
	private bool m_isNameInputMovedUp;
	/// <summary>
	/// Holds InitGameData in a per-frame wait while the maintenance notice is open;
	/// OnMaintenanceNoticeCallback clears it.
	/// </summary>
	private bool m_isProcessOnHold;

	protected override void Awake() {
		base.Awake();

		// Fresh keys each launch for the obscured types; integer Random.Range excludes its upper
		// bound, so each key lies in [-99999, 99998].
		int key1 = UnityEngine.Random.Range(-99999, 99999);
		int key2 = UnityEngine.Random.Range(-99999, 99999);
		// Set the key for obscure ints and floats
		ObscuredInt.SetNewCryptoKey(key1);
		ObscuredFloat.SetNewCryptoKey(key2);

		// The version prefab is parented under m_versionRoot and placed at its local origin.
		GameObject version = (GameObject)Instantiate(m_versionPrefab, Vector3.zero, Quaternion.identity);
		version.transform.parent = m_versionRoot;
		version.transform.localPosition = Vector3.zero;

		m_popupManager.InitPopupManager(SCENE_TYPE.LOGIN_MENU_SCENE);
		// Login, register and reset-password popups report back through PopupUIUpdateCallback.
		m_popupManager.PopupUIUpdateCallback += PopupUIUpdateCallback;

		SetInfoLabel(Language.Get("sys_initializing", "System"), false);

		// The prompt stays hidden until m_isGameReady is set. Because m_currentRoot is null here,
		// SwitchState hides nothing and only shows the intro panel.
		m_touchToStart.SetActive(false);
		m_currentRoot = null;
		m_idLabel.gameObject.SetActive(false);
		SwitchState(LOGIN_MENU_STATE.INTRO);

		m_loginGSIcon.SetSprite(UIUtils.GetGameServiceIconName());
		m_loginGSLabel.text = UIUtils.GetGameServiceSettingLabel();

		// Main-menu music starts only after audio data loads, in OnAudioLoadedData.
		AudioManager.Instance.startLoadData(OnAudioLoadedData);
	}

	/// <summary>
	/// Online, all data comes from the server through InitGameData. Offline, global data, zones and
	/// time are set up locally and the prompt is enabled directly.
	/// </summary>
	private void Start() {
		if(ParseManager.Instance.GetIsOnline()) {
			GameAgent.createInstanceIfNeed();
			GameAgent.Instance.setupClient();
			StartCoroutine(InitGameData());
		}
		else {
			Global.InitOfflineGlobalGameData();
            StartCoroutine(ZoneManager.Instance.InitZoneManager());
			TimeManager.Instance._InitOfflineTimeManager();
			// A missing FirstTime pref (read as -1) marks a first run: default data named Player
			// is created, and the pref is set to 1 so later runs take the save-version check
			// instead.
			if(PlayerPrefs.GetInt("FirstTime", -1) == -1) {
				StartCoroutine(ParseManager.Instance.InitFirstTimePlayerData("Player", new ParseResult()));
				PlayerPrefs.SetInt("FirstTime", 1);
				Debug.Log("First time");
			}
			else {
				if(ParseManager.Instance.VerifySaveVersion()) {
					Debug.Log("New changes found!");
				}
			}

			// The version stamp is updated on both paths before inventory, alien and power data
			// are copied into the user player.
			ParseManager.Instance.UpdateCurrentUserVersion();

			InitPlayerData();

			m_syncLabel.gameObject.SetActive(false);
			m_isGameReady = true;
		}
		
	}

	/// <summary>
	/// Turns the one-shot m_isGameReady into a visible prompt, and every frame keeps the naming
	/// panel's height in step with input focus.
	/// </summary>
	private void Update() {
		if(m_isGameReady) {
			m_touchToStart.SetActive(true);
			m_isGameReady = false;
		}

		UpdateNameInputPosition();
	}

	/// <summary>
	/// Copies inventory, alien and equipped powers from ParseManager into the UserPlayer singleton;
	/// it runs after offline setup and after a successful StartGame, before the main menu loads.
	/// </summary>
	private void InitPlayerData() {
		ParseManager.Instance.InitInventoryCardList();
		Singleton<UserPlayer>.Instance.SetAlienData(ParseManager.Instance.GetAlienData());
		Singleton<UserPlayer>.Instance.SetEquippedPowers(ParseManager.Instance.GetEquippedPowers());
		Debug.Log("UserPlayer Alien: " + Singleton<UserPlayer>.Instance.AlienData.m_alienId);
	}

	/// <summary>
	/// Each stage waits for the one before it. A failure ends the coroutine with a quitting popup
	/// or a red label, so later stages never run on missing data.
	/// </summary>
	private IEnumerator InitGameData() {
		// Polls every frame until server initialization leaves INITIALIZING.
		while(ParseServerInitializer.Instance.GetServerInitStatus() == SERVER_INIT_STATUS.INITIALIZING) {
			yield return null;
		}

		if(ParseServerInitializer.Instance.GetServerInitStatus() == SERVER_INIT_STATUS.ERROR) {
			m_popupManager.ShowErrorMessagePopup(Language.Get("msg_error_parse", "Message"), null, MESSAGE_BOX_ACTION.QUIT_GAME);
			yield break;
		}

		Debug.Log("(" + PluginAgent.Instance.getAPKKeyHash() + ")");
		// A trimmed APK key hash that differs from the expected value gets a popup that quits the
		// game.
		if(PluginAgent.Instance.getAPKKeyHash().Trim() != "nfAl66/cZDIYkeM6XmtGsFXkgc8=") {
			m_popupManager.ShowErrorMessagePopup("Please use the original version!", null, MESSAGE_BOX_ACTION.QUIT_GAME);
			yield break;
		}

		// A required or automatic logout finishes before any status or config fetch.
		if(ParseManager.Instance.IsLogoutRequired() || ParseManager.Instance.m_autoLogout) {
			ParseResult lr = new ParseResult();
			yield return StartCoroutine(ParseManager.Instance.LogoutParseUser(lr, true));
		}

		ParseMaintenanceResult rm = new ParseMaintenanceResult();
		yield return StartCoroutine(SyncMaintenanceStatus(rm));

		// SyncMaintenanceStatus turns active maintenance into a failure, so IsMaintenance here
		// picks the maintenance message over the generic error.
		if(rm.Success == false) {
			if(rm.IsMaintenance) {
				m_popupManager.ShowErrorMessagePopup(Language.Get("msg_maintenance", "Message"), null, MESSAGE_BOX_ACTION.QUIT_GAME);
			}
			else {
				m_popupManager.ShowErrorMessagePopup(Language.Get("msg_error_parse", "Message"), null, MESSAGE_BOX_ACTION.QUIT_GAME);
			}
			yield break;
		}

		ParseConfigResult rc = new ParseConfigResult();
		yield return StartCoroutine(SyncGameConfig(rc));

		if(rc.Success) {
			// A client older than the config's version must update; this popup's action is
			// UPDATE_GAME rather than quit.
			if(ParseManager.IsNewerVersionOrEqualsTo(rc.Version) == false) {
				m_popupManager.ShowErrorMessagePopup(Language.Get("msg_update_game", "Message"), null, MESSAGE_BOX_ACTION.UPDATE_GAME);
				yield break;
			}

			// An upcoming maintenance window is shown in local time and pauses the chain until the
			// notice is dismissed.
			if(rc.IsMaintenanceComing) {
				m_isProcessOnHold = true;
				DateTime localDate = rc.MaintenanceDate.ToLocalTime();
				DateTime localEndDate = rc.EndMaintenanceDate.ToLocalTime();
				m_popupManager.ShowMaintenanceNoticePopup(localDate, localEndDate, OnMaintenanceNoticeCallback);
			}
		}
		else {
			// A failed config fetch stops here with only a red label, so the user stays on the
			// intro panel.
			SetInfoLabel(Language.Get("sys_error", "System"), true);
			yield break;
		}


		while(m_isProcessOnHold) {
			yield return null;
		}

		m_syncLabel.gameObject.SetActive(true);

		// FB setup failure is only logged, and the chain goes on either way.
		yield return StartCoroutine(InitFB());
		FBManager.Instance.FetchUserProfilePicture();

		ParseResult r = new ParseResult();
		yield return StartCoroutine(SyncPublicData(r));
		// Only a failed public-data sync stops the chain here. r is then reused for guild data and
		// time, so its final value, from InitTimeManager, decides the branch at the end; a guild
		// failure only sets a label.
		if(!r.Success) {
			yield break;
		}
		r.Reset();
		yield return StartCoroutine(SyncGuildData(r));
		r.Reset();
		yield return StartCoroutine(TimeManager.Instance.InitTimeManager(r));

		// Event data is fetched in two steps, each polled to completion. Either failure shows the
		// event error label and ends the chain, and UpdateEventDay runs only when both succeed.
		if(rc.IsEventRunning) {
			EventLevelManager.Instance.InitEventLevelManager(rc.EventId, rc.EventStartDate, rc.EventEndDate);
			if(EventLevelManager.Instance.GetIsEventRunning()) {
				ParseResult er = new ParseResult();
				StartCoroutine(EventLevelManager.Instance.FetchEventData(er));

				while(!er.IsCompleted) {
					yield return null;
				}

				if(er.Success) {
					er.Reset();
					StartCoroutine(EventLevelManager.Instance.FetchEventLevelData(er));
					while(!er.IsCompleted) {
						yield return null;
					}

					if(!er.Success) {
						SetInfoLabel(Language.Get("sys_error_event", "System"), true);
						yield break;
					}
				}
				else {
					SetInfoLabel(Language.Get("sys_error_event", "System"), true);
					yield break;
				}

				EventLevelManager.Instance.UpdateEventDay();
			}
		}

		if(r.Success) {
			Debug.Log("GameData successfully downloaded");
			// sync user if possible
			if(ParseManager.Instance.HasUser()) {
				if(ParseManager.Instance.IsPlayerNameCreated()) {
					yield return StartCoroutine(StartGame(false));
				}
				else {
					SwitchState(LOGIN_MENU_STATE.NAMING);
				}
			}
			else {
				m_syncLabel.gameObject.SetActive(false);
				// With no user, a queued FB or game-service login is replayed as if its button had
				// been pressed, then cleared; a guest just gets the touch prompt.
				if(ParseManager.Instance.NextUserLoginType != LOGIN_TYPE.GUEST) {
					if(ParseManager.Instance.NextUserLoginType == LOGIN_TYPE.FACEBOOK) {
						FBButtonClicked(null);
					}
					else {
						GameServiceButtonClicked(null);
					}
					ParseManager.Instance.ResetNextLoginData();
				}
				else {
					m_isGameReady = true;
				}
			}
		}
		else {
			SetInfoLabel(Language.Get("sys_error", "System"), true);
		}
	}


	/// <summary>
	/// newGame true creates player data from the name input, and false syncs an existing user.
	/// Early failures hide the progress UI and exit. A failed fetch, save or creation sets load to
	/// false, which skips the scene change.
	/// </summary>
	private IEnumerator StartGame(bool newGame) {
		bool load = true;
		ShowProgressUI();

		ParseResult result = new ParseResult();
		ParseResult sr = new ParseResult();
		// The duplicate-login check and zone setup must both succeed before any player data is
		// touched.
		yield return StartCoroutine(ParseManager.Instance.CheckForDuplicateLogin(sr));
		if(sr.Success == false) {
			HideProgressUI();
			yield break;
		}

		SetInfoLabel(Language.Get("sys_fetch_level", "System"), false);
		ParseQueryResults zr = new ParseQueryResults();
		yield return StartCoroutine(ZoneManager.Instance.InitZoneManager(zr));
		if(zr.Success == false) {
			HideProgressUI();
			yield break;
		}

		// The user id is shown and passed to IAP only for an online user.
		if(ParseManager.Instance.GetIsOnline() && ParseManager.Instance.HasUser()) {
			m_idLabel.gameObject.SetActive(true);
			m_idLabel.text = string.Format("ID: {0}", ParseManager.Instance.GetUserId());
			IAPManager.Instance.SetUserId(ParseManager.Instance.GetUserId());
		}

		if(newGame == false) {
			SetInfoLabel(Language.Get("sys_sync_player", "System"), false);
			ParseUserStatusResult ur = new ParseUserStatusResult();

			// Banned users get a popup that quits the game; CHEATED sets IsCheater, and any other
			// status clears it.
			StartCoroutine(ParseManager.Instance.FetchUserStatus(ur));
			while(!ur.IsCompleted) {
				yield return null;
			}

			if(ur.Success) {
				if(ur.UserStatus == USER_STATUS.BANNED) {
					HideProgressUI();
					m_popupManager.ShowErrorMessagePopup(Language.Get("msg_banned", "Message"), null, MESSAGE_BOX_ACTION.QUIT_GAME);
					yield break;
				}
				else if(ur.UserStatus == USER_STATUS.CHEATED) {
					ParseManager.Instance.IsCheater = true;
				}
				else {
					ParseManager.Instance.IsCheater = false;
				}
				Debug.Log("User Status: "+ur.UserStatus);
			}
			else {
				HideProgressUI();
				yield break;
			}

			// The fetched user is checked for save-version and event-bundle changes; needSave
			// gathers these so only one SaveUser runs.
			StartCoroutine(ParseManager.Instance.FetchCurrentUser(result, true));
			while(!result.IsCompleted) {
				yield return null;
			}
			if(result.Success) {
				bool needSave = false;
				if(ParseManager.Instance.VerifySaveVersion()) {
					needSave = true;
				}

				if(EventLevelManager.Instance.GetIsEventRunning()) {
					bool eventChanged = EventLevelManager.Instance.RefreshEventBundlePurchase();
					// Once needSave is true it stays true; the event result matters only when
					// nothing else required a save.
					if(needSave == false) {
						needSave = eventChanged;
					}
				}

				ParseManager.Instance.UpdateCurrentUserVersion();

				// Days counts whole days, so 30 hours since the last login gives 1 and triggers
				// the new-day reset, while 23 hours gives 0.
				TimeSpan ts = TimeManager.Instance.GetCurrentDate().Subtract(ParseManager.Instance.GetLastLoginDate());
				if (ts.Days > 0) { // day changed
					ParseManager.Instance.SetLastLoginDate(TimeManager.Instance.CreateNextDate(0));
					ParseManager.Instance.RefreshNewDay();
					needSave = true;
				}

				Singleton<AchievementManager>.Instance.InitCompletedAchievementList(true);

				if(needSave) {
					Debug.Log("Changes was made... Updating new data");
					ParseResult result2 = new ParseResult();
					StartCoroutine(ParseManager.Instance.SaveUser(result2));
					while(!result2.IsCompleted) {
						yield return null;
					}
					// A failed save leaves the player on this scene with a red label, but guild
					// setup below still runs.
					if(result2.Success == false) {
						load = false;
						SetInfoLabel(Language.Get("sys_sync_player_fail", "System"), true);
					}
					else {
						Debug.Log("Updated to new data");
					}
				}

                yield return StartCoroutine(GuildManager.Instance.InitGuildManager());
            }
			else {
				load = false;
				SetInfoLabel(Language.Get("sys_sync_player_fail", "System"), true);
			}
		}
		else {
			// Creation uses the name input text, which ConfirmNameButtonClicked has already
			// checked.
			SetInfoLabel(Language.Get("sys_create_player", "System"), false);
			StartCoroutine(ParseManager.Instance.InitFirstTimePlayerData(m_nameInput.Text, result));
			while(!result.IsCompleted) {
				yield return null;
			}

			if(result.Success == false) {
				load = false;
			}
		}

		HideProgressUI();

		// Analytics and APCP get the user id, the UserPlayer is filled, and then the main menu
		// loads.
		if(load) {
			AnalyticManager.Instance.SetUserId(ParseManager.Instance.GetUserId());
			// APCP
			Evmevan.APCP.APCPAgent.Instance.setCustomUserId(ParseManager.Instance.GetUserId());
			InitPlayerData();
			LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
		}
	}

	/// <summary>
	/// Reports Success false when the server says maintenance is on, so the caller needs to check
	/// only one flag.
	/// </summary>
	private IEnumerator SyncMaintenanceStatus(ParseMaintenanceResult r) {
		SetInfoLabel(Language.Get("sys_check_server", "System"), false);
		StartCoroutine(ParseManager.Instance.FetchMaintenanceStatus(r));
		while(!r.IsCompleted) {
			yield return null;
		}

		if(r.Success && r.IsMaintenance) {
			r.Success = false;
		}
	}

	/// <summary>
	/// Waits for the config sync; the caller reads success, version, maintenance and event data
	/// from r.
	/// </summary>
	private IEnumerator SyncGameConfig(ParseConfigResult r) {
		SetInfoLabel(Language.Get("sys_fetch_config", "System"), false);
		StartCoroutine(ParseManager.Instance.SyncParseConfig(r));
		while(!r.IsCompleted) {
			yield return null;
		}
	}

	/// <summary>
	/// Failure only sets a red label. r.Success is left for the caller, which does not check it.
	/// </summary>
	private IEnumerator SyncGuildData(ParseResult r) {
        StartCoroutine(GuildManager.Instance.GetGuildConstants(r));
        while(!r.IsCompleted) {
            yield return null;
        }
        if(!r.Success) {
            SetInfoLabel(Language.Get("sys_error_update_game", "System"), true);
		}
	}

	/// <summary>
	/// Each global row carries a FileName and a Data JSON string. Known names are parsed into the
	/// matching Global field, and other names are only logged. A repeated name overwrites the
	/// earlier value.
	/// </summary>
	private IEnumerator SyncPublicData(ParseResult r) {
		SetInfoLabel(Language.Get("sys_update_game", "System"), false);

		ParseQueryResults result = new ParseQueryResults();
		StartCoroutine(ParseManager.Instance.QueryGlobalData(result));
		while(!result.IsCompleted) {
			yield return null;
		}

		if(result.Success) {
			foreach(ParseObject po in result.Results) {
				string fileName = (string)po["FileName"];
				string data = (string)po["Data"];
				Debug.Log ("Loading "+fileName);
				
				if(fileName == "game_data") {
					GameData gd = FileUtils.ParseDataFromJSON<GameData>(data);
					Global.GameData = gd;
				}
				else if(fileName == "promo_data") {
					PromotionCollectionData promoData = FileUtils.ParseDataFromJSON<PromotionCollectionData>(data);
					Global.PromotionCollectionData = promoData;
				}
				else if(fileName == "expedition_data") {
					ExpeditionCollectionData md = FileUtils.ParseDataFromJSON<ExpeditionCollectionData>(data);
					Global.ExpeditionCollectionData = md;
				}
				else if(fileName == "monster") {
					List<MonsterData> md = FileUtils.ParseDataListFromJSON<MonsterData>(data);
					Global.MonsterDataList = md;
				}
				else if(fileName == "monster_power") {
					List<MonsterPowerBase> mpassive = FileUtils.ParseDataListFromJSON<MonsterPowerBase>(data);
					Global.MonsterPassivePowerList = mpassive;
				}
				else if(fileName == "monster_power_active") {
					List<MonsterPowerBase> mactive = FileUtils.ParseDataListFromJSON<MonsterPowerBase>(data);
					Global.MonsterActivePowerList = mactive;
				}
				else if(fileName == "power_player") {
					List<Power> pp = FileUtils.ParseDataListFromJSON<Power>(data);
					Global.PlayerPowerList = pp;
				}
				else if(fileName == "card_passive") {
					CardPassiveData cpd = FileUtils.ParseDataFromJSON<CardPassiveData>(data);
					Global.CardPassiveData = cpd;
				}
				else if(fileName == "card_pack_balance") {
					CardPackCollectionData cpbd = FileUtils.ParseDataFromJSON<CardPackCollectionData>(data);
					Global.CardPackCollectionData = cpbd;
				}
				else if(fileName == "card_balance") {
					CardBalanceData cbd = FileUtils.ParseDataFromJSON<CardBalanceData>(data);
					Global.CardBalanceData = cbd;
				}
				else if(fileName == "exp_data") {
					PlayerExperienceData ped = FileUtils.ParseDataFromJSON<PlayerExperienceData>(data);
					Global.PlayerExpData = ped;
				}
				else if(fileName == "alien_data") {
					AlienCollectionData ad = FileUtils.ParseDataFromJSON<AlienCollectionData>(data);
					Global.AlienCollectionData = ad;
				}
				else if(fileName == "lootset") {
					LootCollectionData lcd = FileUtils.ParseDataFromJSON<LootCollectionData>(data);
					Global.LootCollectionData = lcd;
				}
				else if(fileName == "shop_data") {
					ShopCollectionData scd = FileUtils.ParseDataFromJSON<ShopCollectionData>(data);
					Global.ShopCollectionData = scd;
				}
				else if(fileName == "daily_data") {
					List<AchievementBase> dlist = FileUtils.ParseDataListFromJSON<AchievementBase>(data);
					Global.DailyMissionList = dlist;
				}
				else if(fileName == "quest_data") {
					List<AchievementBase> dlist = FileUtils.ParseDataListFromJSON<AchievementBase>(data);
					Global.QuestList = dlist;
				}
				Debug.Log (fileName+" loaded");
			}
			SetInfoLabel(Language.Get("sys_updated_game", "System"), false);
		}
		else {
			SetInfoLabel(Language.Get("sys_error_update_game", "System"), true);
		}

		// No ParseManager call fills r here, so IsCompleted and Success are set by hand.
		r.IsCompleted = true;
		r.Success = result.Success;
	}

	/// <summary>
	/// Initializes FB only once and returns at once if it is already initialized; a failed init is
	/// only logged and never reaches callers.
	/// </summary>
	private IEnumerator InitFB() {
		if(FBManager.Instance.IsInitialized == false) {
			FBRequestResult result = new FBRequestResult();
			StartCoroutine(FBManager.Instance.InitFB(result));
			while(!result.IsCompleted) {
				yield return null;
			}
			if(result.Success) {
				Debug.Log("Successfully init FB");
			}
			else {
				Debug.Log("Failed to init FB");
			}
		}
		else {
			yield break;
		}
	}

	/// <summary>
	/// Logs out any FB session; callers start it alongside the next login step without waiting, and
	/// a failure is only logged.
	/// </summary>
	private IEnumerator LogoutPreviousFBUser() {
		if(FBManager.Instance.IsInitialized && FBManager.Instance.IsLoggedIn) {
			FBRequestResult r = new FBRequestResult();
			StartCoroutine(FBManager.Instance.LogoutFB(r));
			while(!r.IsCompleted) {
				yield return null;
			}
			if(r.Success) {
				Debug.Log("Successfully logout FB");
			}
			else {
				Debug.Log("Failed to logout FB");
			}
		}
	}

	/// <summary>
	/// Raises the naming panel to y 250 while the name input has focus and returns it to 0 when
	/// focus is lost; the flag limits writes to those changes.
	/// </summary>
	private void UpdateNameInputPosition() {
		if(m_nameInput.IsFocus) {
			if(!m_isNameInputMovedUp) {
				Vector3 pos = m_namingRoot.transform.localPosition;
				pos.y = 250f;
				m_namingRoot.transform.localPosition = pos;
				m_isNameInputMovedUp = true;
			}
		}
		else {
			if(m_isNameInputMovedUp) {
				Vector3 pos = m_namingRoot.transform.localPosition;
				pos.y = 0;
				m_namingRoot.transform.localPosition = pos;
				m_isNameInputMovedUp = false;
			}
		}
	}

	/// <summary>
	/// Shows the label, resets it to white and turns it red for errors, so the color always matches
	/// the latest message.
	/// </summary>
	private void SetInfoLabel(string msg, bool isError) {
		m_syncLabel.gameObject.SetActive(true);
		m_syncLabel.color = Color.white;
		if(isError) {
			m_syncLabel.color = Color.red;
		}
		m_syncLabel.text = msg;
	}
	
	/// <summary>
	/// Hides the previous panel and shows the one for the new state. In NAMING the portrait is the
	/// game-service one if either game service is linked, otherwise FB, otherwise guest.
	/// </summary>
	private void SwitchState(LOGIN_MENU_STATE state) {
		if(m_currentRoot != null) {
			m_currentRoot.SetActive(false);
		}
		
		switch(state) {
		case LOGIN_MENU_STATE.INTRO:
			m_currentRoot = m_introRoot;
			break;
		case LOGIN_MENU_STATE.LOGIN_OPTION:
			m_currentRoot = m_optionRoot;
			break;
		case LOGIN_MENU_STATE.NAMING:
			m_currentRoot = m_namingRoot;
			if(ParseManager.Instance.IsUserAccountLinked(LOGIN_TYPE.GAME_CENTER) || ParseManager.Instance.IsUserAccountLinked(LOGIN_TYPE.GOOGLE_PLAY)) {
				// Both game services use the portrait name for GAME_CENTER.
				m_portraitIcon.SetSprite(UIUtils.GetUserPortraitSpriteName(LOGIN_TYPE.GAME_CENTER));
			}
			else if(ParseManager.Instance.IsUserAccountLinked(LOGIN_TYPE.FACEBOOK)) {
				m_portraitIcon.SetSprite(UIUtils.GetUserPortraitSpriteName(LOGIN_TYPE.FACEBOOK));
			}
			else { // guest
				m_portraitIcon.SetSprite(UIUtils.GetUserPortraitSpriteName(LOGIN_TYPE.GUEST));
			}
			break;
		}
		
		m_currentRoot.SetActive(true);
		
		m_state = state;
	}

	#region button_callback
	/// <summary>
	/// The name must pass IsNameValid and then reach MIN_NAME_LENGTH characters; only then does
	/// StartGame(true) create the player.
	/// </summary>
	public void ConfirmNameButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		if(FileUtils.IsNameValid(m_nameInput.Text) == false) {
			m_popupManager.ShowBasicMessagePopup(Language.Get("msg_name_error", "Message"));
		}
		else if(m_nameInput.Text.Length < UIUtils.MIN_NAME_LENGTH) {
			m_popupManager.ShowBasicMessagePopup(Language.Get("msg_short_name_error", "Message"));
		}
		else {
			m_namingErrorLabel.gameObject.SetActive(false);
			StartCoroutine(StartGame(true));
		}
	}
	/// <summary>
	/// FB login runs only online, though ButtonClicked fires either way.
	/// </summary>
	public void FBButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		if(ParseManager.Instance.GetIsOnline()) {
			StartCoroutine(LoginWithFB());
		}
	}

	/// <summary>
	/// FB logout and game-service login run at the same time; neither waits for the other.
	/// </summary>
	public void GameServiceButtonClicked(tk2dUIItem item) {
		if(ParseManager.Instance.GetIsOnline()) {
			ButtonClicked(item);
			StartCoroutine(LogoutPreviousFBUser());
			StartCoroutine(LoginWithGameServices());
		}
	}

	public void ParseButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		PopupLoginUI ui = (PopupLoginUI)m_popupManager.GetPopup(POPUP_TYPE.LOGIN);
		m_popupManager.ShowPopup(ui);
	}

	/// <summary>
	/// Guest play asks for confirmation first. PopupUIButtonCallback receives the answer, creates
	/// the anonymous user on yes and unsubscribes.
	/// </summary>
	public void QuickPlayButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		StartCoroutine(LogoutPreviousFBUser());
		PopupMessageBox popup = (PopupMessageBox)m_popupManager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
		popup.PopupUIButtonCallback += PopupUIButtonCallback;
		popup.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO);
		popup.SetTitleLabel(Language.Get("msg_title_warning", "Message"));
		popup.SetDescriptionLabel(Language.Get("msg_guest_play_android", "Message"));
		m_popupManager.ShowPopup(popup);
	}

	/// <summary>
	/// Only the intro state reacts. Offline, the new-day check and debug functions run before the
	/// main menu loads; online, the login options are shown.
	/// </summary>
	public void TouchToStartClicked(tk2dUIItem item) {
		if(m_state == LOGIN_MENU_STATE.INTRO) {
			if(!ParseManager.Instance.GetIsOnline()) {
				TimeSpan ts = TimeManager.Instance.GetCurrentDate().Subtract(ParseManager.Instance.GetLastLoginDate());
				if (ts.Days > 0) { // day changed
					ParseManager.Instance.SetLastLoginDate(TimeManager.Instance.CreateNextDate(0));
					ParseManager.Instance.RefreshNewDay();
				}
				ParseManager.Instance._CheckForDebugFunctions();
				LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
			}
			else {
				SwitchState(LOGIN_MENU_STATE.LOGIN_OPTION);
			}
		}
	}
	#endregion

	private void OnAudioLoadedData() {
		AudioManager.Instance.ChangeBGM(Music.MAIN_MENU, 0.6f, 0.6f);
	}

	#region login_callback
	/// <summary>
	/// On success a named player goes to StartGame and an unnamed one to the naming panel; a
	/// failure is only logged.
	/// </summary>
	private IEnumerator LoginWithFB() {
		ShowProgressUI();
		ParseResult r = new ParseResult();
		StartCoroutine(ParseManager.Instance.LoginWithFB(r));
		while(!r.IsCompleted) {
			yield return null;
		}
		HideProgressUI();
		if(r.Success) {
			if(ParseManager.Instance.IsPlayerNameCreated()) {
				StartCoroutine(StartGame(false));
			}
			else {
				SwitchState(LOGIN_MENU_STATE.NAMING);
			}
		}
		else {
			Debug.Log("Failed to create FB user");
		}
	}

	private IEnumerator LoginWithGameServices() {
		ShowProgressUI();
		ParseResult r = new ParseResult();
		StartCoroutine(ParseManager.Instance.LoginWithGameService(r));
		while(!r.IsCompleted) {
			yield return null;
		}
		HideProgressUI();
		if(r.Success) {
			if(ParseManager.Instance.IsPlayerNameCreated()) {
				StartCoroutine(StartGame(false));
			}
			else {
				SwitchState(LOGIN_MENU_STATE.NAMING);
			}
		}
		else {
			Debug.Log("Failed to create GameService user");
		}
	}

	/// <summary>
	/// A new anonymous user always needs a name, so success goes straight to the naming panel.
	/// </summary>
	private IEnumerator CreateAnonymousUser() {
		ShowProgressUI();
		ParseResult result = new ParseResult();
		StartCoroutine(ParseManager.Instance.CreateAnonymousUser(result));
		while(!result.IsCompleted) {
			yield return null;
		}
		
		HideProgressUI();
		if(result.Success) {
			SwitchState(LOGIN_MENU_STATE.NAMING);
		}
		else {
			Debug.Log("Failed to create anonymous");
		}
	}

	/// <summary>
	/// The progress UI stays up when StartGame follows, since StartGame hides it itself; popups
	/// close after either success branch.
	/// </summary>
	private IEnumerator LoginUser(PopupLoginUI popup) {
		ShowProgressUI();
		ParseResult result = new ParseResult();
		StartCoroutine(ParseManager.Instance.LoginParseUser(popup.m_emailInput.Text, popup.m_pwdInput.Text, result));
		while(!result.IsCompleted) {
			yield return null;
		}
		
		if(result.Success) {
			if(ParseManager.Instance.IsPlayerNameCreated()) {
				StartCoroutine(StartGame(false));
			}
			else {
				HideProgressUI();
				SwitchState(LOGIN_MENU_STATE.NAMING);
			}
			m_popupManager.HidePopup(true, true);
		}
		else {
			popup.m_messageLabel.text = "Failed to login.";
			HideProgressUI();
		}
	}
	
	/// <summary>
	/// A newly registered user always goes to the naming panel; on failure the popup stays open
	/// with a message.
	/// </summary>
	private IEnumerator RegisterUser(PopupRegisterUI popup) {
		ShowProgressUI();
		
		ParseResult result = new ParseResult();
		StartCoroutine(ParseManager.Instance._RegisterParseUser(popup.m_emailInput.Text, popup.m_pwdInput.Text, result));
		while(!result.IsCompleted) {
			yield return null;
		}
		
		HideProgressUI();
		if(result.Success) {
			SwitchState(LOGIN_MENU_STATE.NAMING);
			m_popupManager.HidePopup(true, true);
		}
		else {
			popup.m_messageLabel.text = "Failed to register.";
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Success closes the popups; on failure the popup stays open with a message.
	/// </summary>
	private IEnumerator ResetPassword(PopupResetPasswordUI popup) {
		ShowProgressUI();		
		ParseResult result = new ParseResult();
		StartCoroutine(ParseManager.Instance.ResetPassword(popup.m_emailInput.Text, result));
		while(!result.IsCompleted) {
			yield return null;
		}
		
		HideProgressUI();
		
		if(result.Success) {
			m_popupManager.HidePopup(true, true);
		}
		else {
			popup.m_messageLabel.text = "Failed to send.";
		}
		yield return null;
	}
	#endregion

	#region callback

	/// <summary>
	/// Handles only message-box answers. It unsubscribes each time, because QuickPlayButtonClicked
	/// subscribes again on every press.
	/// </summary>
	private void PopupUIButtonCallback(PopupUIBase popup, bool yes) {
		if(popup.PopupUIType == POPUP_TYPE.MESSAGE_BOX) {
			if(yes) {
				// continue with anonymous
				StartCoroutine(CreateAnonymousUser());
			}
			m_popupManager.HidePopup(true, true);
			popup.PopupUIButtonCallback -= PopupUIButtonCallback;
		}
	}

	/// <summary>
	/// Releases the wait loop in InitGameData once the maintenance notice is dismissed.
	/// </summary>
	private void OnMaintenanceNoticeCallback() {
		m_isProcessOnHold = false;
	}

	/// <summary>
	/// Sends the submitted popup to its coroutine by type; other popup types are ignored.
	/// </summary>
	public void PopupUIUpdateCallback(PopupUIBase popup) {
		switch(popup.PopupUIType) {
		case POPUP_TYPE.LOGIN:
			PopupLoginUI lpopup = (PopupLoginUI)popup;
			StartCoroutine(LoginUser(lpopup));
			break;
		case POPUP_TYPE.REGISTER:
			PopupRegisterUI rpopup = (PopupRegisterUI)popup;
			StartCoroutine(RegisterUser(rpopup));
			break;
		case POPUP_TYPE.RESET_PASSWORD:
			PopupResetPasswordUI pPopup = (PopupResetPasswordUI)popup;
			StartCoroutine(ResetPassword(pPopup));
			break;
		}
	}
	#endregion
	/// <summary>
	/// Quits when the base class does not handle the back press, and always reports the press as
	/// handled.
	/// </summary>
	protected override bool AndroidBackButtonClicked() {
		if(base.AndroidBackButtonClicked() == false) {
			LoadingManager.Instance.QuitGame();
		}
		
		return true;
	}
}
