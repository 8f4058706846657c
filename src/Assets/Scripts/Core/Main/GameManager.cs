/*
 * Runs one play session of the board scene. It builds the equipped powers and subscribes to touch,
 * board, HUD, popup and power-manager events, then drives a game-state machine from intro through
 * gameplay to the end-game and score screens. Touch input and power dragging become alien moves
 * and power targeting only while the state is GAMEPLAY. Board events advance the state, open
 * popups and toggle HUD buttons, and popup exit events feed back into the state. A win writes
 * rewards, level unlocks, experience and currencies to the user save and then saves; a loss saves
 * and waits for a tap before returning to the main menu.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Derives from UIBaseController and uses its popup manager (m_popupManager) and its Awake,
/// OnDestroy and back-button hooks.
/// </summary>
public class GameManager : UIBaseController
{
    /// <summary>
    /// Signature for PowerActivatedSuccessCallback; the int is the power slot index.
    /// </summary>
    public delegate void PowerDelegate(int index);
    /// <summary>
    /// Raised from PowerActivatedCallback with the slot index, after a power passes the phase,
    /// target, bounds and mana checks and its activation coroutine has started.
    /// </summary>
    public event PowerDelegate PowerActivatedSuccessCallback;

    public TutorialMenuManager m_tutorialMenuManager;
    public Camera m_camera;
    public SpriteRenderer m_bgSprite;
    public TouchInputUI m_inputUI;
    public BoardManager m_boardManager;
    public LevelManager m_levelManager;
    public PowerManager m_powerManager;
    public HUDManager m_hudManager;
    public tk2dSprite m_powerDragIcon;
    public LightningController m_lightningController;
    public tk2dSprite m_tutorial;
    public PowerCardEffect m_powerCardEffect;

    public float m_distThreshold = 45f;

    /// <summary>
    /// Current state. SetGameState stores it only after its switch, and the INTRO case returns
    /// before that, so INTRO is never stored here.
    /// </summary>
    private GAME_STATE m_gameState;
    /// <summary>
    /// True while power target highlights are on the board; PowerUpdateCallback passes its negation
    /// as the first-highlight flag and checks it to know whether anything must be hidden when the
    /// finger leaves the board.
    /// </summary>
    private bool m_highlightShown;
    private bool m_guaranteeSpeedReward;
    /// <summary>
    /// One power instance per HUD slot, indexed like the power buttons; an entry stays null when
    /// that slot has no equipped card.
    /// </summary>
    private Power[] m_powers;
    /// <summary>
    /// Last board cell seen during a power drag; it starts at (-1, -1), so the first in-bounds cell
    /// always counts as a change.
    /// </summary>
    private Vector2 m_lastGrid;
    /// <summary>
    /// Set when INTRO starts a wave after the first one; it skips board-state tutorials until
    /// GAMEPLAY fires the upkeep tutorial once and clears it.
    /// </summary>
    private bool m_isNewWave = false;
    /// <summary>
    /// Set when new monsters appear mid-wave; board-state tutorials are held until the new-monster
    /// popup is about to close.
    /// </summary>
    private bool m_holdTutorial = false;
    /// <summary>
    /// Outcome given by GameOverCallback; it picks the win or lose branch in END_GAME and
    /// SCORE_MENU.
    /// </summary>
    private bool m_winGame = false;
    /// <summary>
    /// While true, Update moves the drag icon and the lightning target to the touch point every
    /// frame.
    /// </summary>
    private bool m_showLightning = false;
    /// <summary>
    /// Set after a lost game has been saved; the next mouse-button press seen in Update loads the
    /// main menu.
    /// </summary>
    private bool m_readyToExit;
    /// <summary>
    /// Tile under the finger at touch down, compared with the tile at release so a tap only counts
    /// when both match.
    /// </summary>
    private Tile m_touchDownTile;
    private bool m_showInfoForNewMonsterPopup;
    /// <summary>
    /// Rotation tween for the drag icon, created on the first power selection and restarted on
    /// later ones.
    /// </summary>
    private Tweener m_powerDragTweener;
    private const float SHOW_TILE_INFO_DELAY = 0.4f;

    /// <summary>
    /// Seconds of unscaled time before the power reminder effects appear.
    /// </summary>
    private const float SHOW_POWER_HL_DELAY = 8f;
    /// <summary>
    /// Reminder timer as a fraction of SHOW_POWER_HL_DELAY: -1 means stopped, 0 restarts it, and
    /// reaching 1 shows the reminder.
    /// </summary>
    private float m_gameTime = -1f;

    /// <summary>
    /// Builds the power slots and their card effects, subscribes to every manager event,
    /// initialises the level and board, and loads the background.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_popupManager.InitPopupManager(SCENE_TYPE.GAME_SCENE);
        // Fixed three slots; the loop fills the slot of each non-null equipped card and leaves the
        // others null.
        m_powers = new Power[3];
        POWER_CARD_RARITY[] pcrs = new POWER_CARD_RARITY[Singleton<UserPlayer>.Instance.EquippedPowers.Length];
        bool meetPowerRequirement = true;
        m_hudManager.m_testPowerUI.gameObject.SetActive(false);
        meetPowerRequirement = false;
        // The requirement flag ends up true once any equipped power passes IsPowerDejavu; after
        // that, later powers are not checked. The result goes to InitBoardManager.
        for (int i = 0; i < Singleton<UserPlayer>.Instance.EquippedPowers.Length; i++)
        {
            if (Singleton<UserPlayer>.Instance.EquippedPowers[i] != null)
            {
                m_powers[i] = PowerFactory.CreatePower(Singleton<UserPlayer>.Instance.EquippedPowers[i]);
                pcrs[i] = Singleton<UserPlayer>.Instance.EquippedPowers[i].m_rarity;
                if (!meetPowerRequirement)
                {
                    meetPowerRequirement = m_powerManager.IsPowerDejavu(m_powers[i]);
                }
            }
        }
        m_hudManager.InitPowerButtons(Singleton<UserPlayer>.Instance.EquippedPowers);
        m_powerCardEffect.InitPowerCardResources(m_powers, pcrs);
        // All handlers are attached before InitBoardManager runs and before Start begins the first
        // turn, so events raised from then on reach this class.
        m_inputUI.TouchInputDownCallback += OnTouchDown;
        m_inputUI.TouchInputHardDownCallback += OnTouchHardDown;
        m_inputUI.TouchInputClickCallback += OnTouchClick;
        m_inputUI.TouchInputSwipeCallback += OnTouchSwiped;

        m_boardManager.GameOverCallback += GameOverCallback;
        m_boardManager.NewWaveCallback += NewWaveCallback;
        m_boardManager.NewTurnCallback += NewTurnCallback;
        m_boardManager.ShowTileInfoCallback += ShowTileInfoCallback;
        m_boardManager.StateChangedCallback += StateChangedCallback;
        m_boardManager.NotEnoughManaCallback += NotEnoughManaCallback;
        m_boardManager.MonstersSpawnedCallback += MonstersSpawnedCallback;
        m_boardManager.BoardRefillCallback += BoardRefillCallback;

        m_hudManager.PowerSelectedCallback += PowerSelectedCallback;
        m_hudManager.PowerReleasedCallback += PowerReleasedCallback;
        m_hudManager.PowerActivatedCallback += PowerActivatedCallback;
        m_hudManager.PowerSlotShowInfoCallback += PowerShowInfoCallback;
        m_hudManager.PowerUpdateCallback += PowerUpdateCallback;
        m_hudManager.PauseButtonCallback += PauseButtonCallback;
        m_hudManager.ContinueButtonCallback += ContinueButtonCallback;

        m_popupManager.PopupUIAboutToExitCallback += PopupUIAboutExitCallback;
        m_popupManager.PopupUIDidExitCallback += PopupUIDidExitCallback;

        m_powerManager.PowerActivatedCallback += PowerManagerActivatedCallback;

        m_levelManager.InitLevelManager();

        // The board gets its references to this manager and the level manager before it is
        // initialised.
        m_boardManager.SetManagerReferences(this, m_levelManager);
        m_boardManager.InitBoardManager(meetPowerRequirement);


        m_hudManager.SetReferences(this);

        // The stage label starts at wave 0 of TotalWaves; NewWaveCallback updates it on every
        // wave.
        m_hudManager.SetStageLabels(0, m_levelManager.TotalWaves);

        // Sentinel cell, so the first drag position is always treated as new.
        m_lastGrid = new Vector2(-1, -1);

        m_winGame = false;
        m_readyToExit = false;
        m_powerDragTweener = null;
        m_gameTime = -1f;


        // The background sprite is loaded from Resources by the name the zone manager gives for
        // the current zone.
        m_bgSprite.sprite = Resources.Load<Sprite>(ZoneManager.Instance.GetInGameBackgroundSpriteName());

        m_tutorialMenuManager.InitTutorialMenuManager(-1);

        // The alien-use analytic is sent only when the session reports a hatch count above zero.
        if (Singleton<SessionManager>.Instance.GetAlienHatch(false) > 0)
        {
            AnalyticManager.Instance.SendAlienUse(Singleton<UserPlayer>.Instance.AlienData.m_alienId);
        }
    }

    private void Start()
    {
        // Turn reward widget: CLAIMED unlocks it, NONE hides it, and other statuses leave it
        // unchanged.
        if (Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.CLAIMED)
            m_hudManager.UnlockTurnReward();
        else if (Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.NONE)
            m_hudManager.HideTurnReward();


        // In color levels the power slots are locked unless the player's matching power-card color
        // equals the selected color world.
        if (Singleton<GameSession>.Instance.GetLevelData().m_levelType == LEVEL_TYPE.COLOR)
        {
            POWER_CARD_COLOR colorWorld = Singleton<UserPlayer>.Instance.GetPowerCardsMatchingColor();
            if(colorWorld != ZoneManager.Instance.GetSelectedColorWorld())
                m_hudManager.SetIsPowerSlotLocked(true);
        }

        // On the first wave INTRO does nothing and stores no state, so this NewTurn starts play;
        // GAMEPLAY follows later through MonstersSpawnedCallback or the new-monster popup closing.
        SetGameState(GAME_STATE.INTRO);
        m_boardManager.NewTurn(true, true);

    }

    protected override void OnDestroy()
    {
        for (int i = 0; i < m_powers.Length; i++)
        {
            m_powers[i] = null;
        }
    }

    private void Update()
    {
        // The reminder timer only runs while it is non-negative. Dividing unscaled time by
        // SHOW_POWER_HL_DELAY makes it reach 1 after 8 real seconds, about 480 frames at 60 fps,
        // whatever the time scale.
        if (m_gameTime >= 0f)
        {
            m_gameTime += Time.unscaledDeltaTime / SHOW_POWER_HL_DELAY;

            if (m_gameTime >= 1f)
            {
                // The alien's minimum mana value goes to the HUD, then the timer stops until a
                // player phase or a power use restarts it.
                m_hudManager.ShowPowerReminderEffects(m_boardManager.Alien.m_mana.m_min);
                m_gameTime = -1f;
            }
        }

        if (m_showLightning)
        {
            // The offset position is used, so the icon and the lightning end sit on the point that
            // PowerUpdateCallback targets.
            Vector2 targetPos = GetTouchPositionInWorld(true);
            m_powerDragIcon.transform.localPosition = targetPos;
            m_lightningController.SetTarget(targetPos);
            m_lightningController.ShowLightning();
        }

        if (m_readyToExit)
        {
            // Any left-button press, which also covers a touch, leaves the scene; the flag is
            // cleared first so the load is requested once.
            if (Input.GetMouseButtonDown(0))
            {
                m_readyToExit = false;
                LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
            }
        }

        // Touch input is enabled or disabled every frame to follow Global.IsBackButtonDisabled.
        if (Global.IsBackButtonDisabled)
            m_inputUI.gameObject.SetActive(false);
        else
            m_inputUI.gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs the entry action for a state and then records it; callers rely on these side effects,
    /// not only on the stored value.
    /// </summary>
    private void SetGameState(GAME_STATE state)
    {
        switch (state)
        {
            case GAME_STATE.INTRO:
                // On the first wave nothing happens here. Later waves set m_isNewWave, spawn
                // monsters and start a fresh turn, and on the last wave they switch to boss music
                // unless its warning is hidden.
                if (!m_levelManager.IsFirstWave())
                {
                    m_isNewWave = true;
                    m_boardManager.GenerateMonsters(true);
                    m_boardManager.NewTurn(true, true);
                    if (m_levelManager.IsLastWave() && m_levelManager.HideWarning == false)
                        AudioManager.Instance.ChangeBGM(Music.GAMEPLAY_BOSS_1, 0f, 0.6f);
                }
                // Returns instead of breaking, so m_gameState keeps its previous value after an
                // INTRO.
                return;

            case GAME_STATE.GAMEPLAY:
                // The upkeep tutorial for a new wave fires here once, when play actually resumes
                // after the intro.
                if (m_isNewWave)
                {
                    TutorialManager.Instance.ActivateTutorial(BOARD_STATE.UPKEEP, m_levelManager.CurrentWave);
                    m_isNewWave = false;
                }
                break;
            case GAME_STATE.PAUSE:
                Debug.Log("Pause!");
                break;
            case GAME_STATE.END_GAME:
                // A win goes straight to the end animation; a loss opens the revive popup, whose
                // exit handler decides what follows.
                if(m_winGame)
                    ShowEndGameAnimation(m_winGame);
                else
                    ShowRevivePopup();
                break;

            // Reached from NewTurnCallback when a time-limited level runs out of turns.
            case GAME_STATE.END_ANIMATION_1:
                m_hudManager.PlayRevealGameTurnPlate(1f);
                break;
            // Reached when a revive is declined in a time-limited level whose turn plate is
            // already revealed.
            case GAME_STATE.END_ANIMATION_2:
                m_hudManager.PlayGameOverRocketEffect();
                break;

            // Score screen: restores the music, sends session analytics, then branches on
            // m_winGame into reward collection or the lose flow, both run as coroutines.
            case GAME_STATE.SCORE_MENU:
                AudioManager.Instance.TuneUpBgm(1f, 0.5f);

                AnalyticManager.Instance.SendTotalRevive(Singleton<GameSession>.Instance.GetReviveCount());
                AnalyticManager.Instance.SendTotalPowerUsed(Singleton<GameSession>.Instance.GetTotalPowerUseCount());
                AnalyticManager.Instance.SendEquippedPowerTypeUse(Singleton<GameSession>.Instance.GetPowerUseCounts());

                if (ParseManager.Instance.GetEquippedIndex() == 0)
                    AnalyticManager.Instance.SendGuildDeckUse();
				
			
				ParseManager.Instance.RefreshIAPExpiryDate();
				
                if (m_winGame)
                {
                    LevelData data = Singleton<GameSession>.Instance.GetLevelData();
                    // Normal levels report progression only when the level was still UNLOCKED,
                    // meaning not cleared before. This reads the status before CollectRewards,
                    // started below, overwrites it with COMPLETED or BEST_COMPLETED.
                    if (data.m_levelType == LEVEL_TYPE.NORMAL)
                    {
                        LEVEL_STATUS status = ParseManager.Instance.GetLevelStatus(ZoneManager.Instance.GetZone(), ZoneManager.Instance.GetZoneDifficulty(), data.m_levelIndex);
                        if (status == LEVEL_STATUS.UNLOCKED)
                        {
                            AnalyticManager.Instance.SendLevelProgression(true);
                        }
                    }
                    else
                    {
                        AnalyticManager.Instance.SendLevelProgression(true);
                    }

                    if (data.m_levelType == LEVEL_TYPE.EVENT && EventLevelManager.Instance.GetIsEventRunning())
                    {
                        // The speed bonus counts only while the bonus is still AVAILABLE.
                        bool speedBonus = Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.AVAILABLE;
                        ParseResult pr = new ParseResult();
                        StartCoroutine(EventLevelManager.Instance.SendEventWinTicket(pr, speedBonus, data.m_levelIndex, data.m_ticketPoint));
                    }

                    // The guild result is sent only when the player has a guild and the session
                    // holds a game token dictionary.
                    if(GuildManager.Instance.GetHasGuild() && Singleton<GameSession>.Instance.GameTokenDict != null)
                    {
                        ParseGuildResult guildPr = new ParseGuildResult();
                        StartCoroutine(GuildManager.Instance.SendEndGameResult(guildPr, Singleton<GameSession>.Instance.GameTokenDict, 
                            Singleton<GameSession>.Instance.GetTotalMonsterKills(), Singleton<GameSession>.Instance.GetGold(), data.m_staminaCost));
                    }

                    Global.IncreaseSessionWinGameCount();
                    StartCoroutine(CollectRewards());
                }
                else
                {
                    Global.IncreaseSessionLoseGameCount();
                    AnalyticManager.Instance.SendLevelProgression(false);
                    StartCoroutine(LoseGame());
                }
                break;
        }
        m_gameState = state;
    }

    /// <summary>
    /// Lose flow: records the loss and saves the user behind a progress overlay. After a successful
    /// save it shows the tap-to-exit instruction and sets m_readyToExit.
    /// </summary>
    private IEnumerator LoseGame()
    {
        ShowProgressUI();

        Singleton<SessionManager>.Instance.AddTotalLevelLost();

        ParseResult pr = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(pr));
        // Polls the ParseResult each frame until the save coroutine marks it completed.
        while (pr.IsCompleted == false)
        {
            yield return null;
        }

        HideProgressUI();

        // On a failed save the instruction stays hidden and m_readyToExit stays false.
        if (pr.Success)
        {
            Global.ShowGameOverHint = true;
            m_readyToExit = true;
            m_hudManager.m_gameOverInstruction.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Win flow: grants level-type rewards, updates unlock progress, applies experience with
    /// level-ups, and adds currencies and cards. It then shows the end-game popup and saves; the
    /// popup's animations start only after the save succeeds.
    /// </summary>
    private IEnumerator CollectRewards()
    {
        TutorialManager.Instance.CompleteTutorial();

        // Player level and experience are read before any change, so the popup can animate from
        // the old values.
        int levelIndex = ParseManager.Instance.GetPlayerLevelIndex();
        int playerExp = ParseManager.Instance.GetExp();
        PopupEndGameUI popup = (PopupEndGameUI)m_popupManager.GetPopup(POPUP_TYPE.END_GAME);
        // Popup events send the exit button and the end of its animations back to this class.
        popup.PopupUIButtonCallback += PopupUIButtonCallback;
        popup.OnEndGameAnimationEnded += OnEndGameAnimationEnded;
        popup.OnLevelUpAnimationEnded += OnLevelUpAnimationEnded;
        popup.SetPlayerLevel(levelIndex, playerExp);

        ShopNoticeData notice = null;

        // Normal levels grant the level's bonus reward only while the speed bonus is AVAILABLE; a
        // LOCKED bonus sends a failed speed-bonus analytic.
        if (ZoneManager.Instance.GetCurrentLevelType() == LEVEL_TYPE.NORMAL )
        {
            if (Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.AVAILABLE)
            {
                notice = ParseManager.Instance.ReceiveItem(m_levelManager.GetBonusReward());
                AnalyticManager.Instance.SendSpeedBonusProgression(true);
            }
            else if (Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.LOCKED)
            {
                AnalyticManager.Instance.SendSpeedBonusProgression(false);
            }

            popup.SetBonusReward(Singleton<GameSession>.Instance.GetBonusStatus(), notice);
            popup.SetEndGameStyle(false);
            popup.SetWinRewards(null);
        }
        else if (ZoneManager.Instance.GetCurrentLevelType() == LEVEL_TYPE.DAILY)
        {
            // Daily rewards depend on how many daily events the player has cleared and on the
            // weekday.
            int nthDailyEvent = ParseManager.Instance.GetDailyEventLevel();
            List<ShopItem> rewards = Singleton<GameSession>.Instance.GetLevelData().GetDailyRewards(nthDailyEvent, TimeManager.Instance.GetDayOfWeek());
            notice = ParseManager.Instance.ReceiveItems(rewards);

            popup.SetBonusReward(BONUS_REWARD_STATUS.NONE, null);
            popup.SetEndGameStyle(true);
            popup.SetWinRewards(notice);
        }
        else if (ZoneManager.Instance.GetCurrentLevelType() == LEVEL_TYPE.COLOR)
        {
            popup.SetBonusReward(BONUS_REWARD_STATUS.NONE, null);
            popup.SetEndGameStyle(false);
            popup.SetWinRewards(null);
        }
        else if (ZoneManager.Instance.GetCurrentLevelType() == LEVEL_TYPE.EVENT)
        {
            if (Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.AVAILABLE)
            {
                notice = ParseManager.Instance.ReceiveItem(m_levelManager.GetBonusReward());
            }

            popup.SetBonusReward(Singleton<GameSession>.Instance.GetBonusStatus(), notice);
            popup.SetEndGameStyle(false);
            popup.SetWinRewards(null);
        }
        else
        {
            Debug.LogWarning(ZoneManager.Instance.GetCurrentLevelType() + " reward hasn't defined yet!");
        }

        //update level unlock status

        if (ZoneManager.Instance.GetCurrentLevelType() == LEVEL_TYPE.NORMAL)
        {
            ZONE_TYPE zoneType = ZoneManager.Instance.GetZone();
            ZONE_DIFFICULTY_TYPE difficulty = ZoneManager.Instance.GetZoneDifficulty();
            LEVEL_STATUS status = LEVEL_STATUS.COMPLETED;
            // An AVAILABLE or CLAIMED bonus marks the level BEST_COMPLETED; otherwise it is
            // COMPLETED.
            if (Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.AVAILABLE
                || Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.CLAIMED)
            {
                status = LEVEL_STATUS.BEST_COMPLETED;
            }

            ParseManager.Instance.SetLevelProgress(zoneType, difficulty, Singleton<GameSession>.Instance.GetLevelData().m_levelIndex, status);
            Singleton<SessionManager>.Instance.SetTotalLevelComplete(zoneType, difficulty);

            Debug.Log("Completed Lvl: " + (Singleton<GameSession>.Instance.GetLevelData().m_levelIndex + 1));

            // If this is not the last level of the zone and difficulty, the next level is unlocked
            // only while it is still LOCKED, so a better status is kept. Example: clearing index 4
            // of 10 unlocks index 5.
            if (Singleton<GameSession>.Instance.GetLevelData().m_levelIndex < ZoneManager.Instance.GetZoneTotalLevels(zoneType, difficulty) - 1)
            {
                //unlock next level
                if (ParseManager.Instance.GetLevelStatus(zoneType, difficulty, Singleton<GameSession>.Instance.GetLevelData().m_levelIndex + 1) == LEVEL_STATUS.LOCKED)
                {
                    ParseManager.Instance.SetLevelProgress(zoneType, difficulty, Singleton<GameSession>.Instance.GetLevelData().m_levelIndex + 1, LEVEL_STATUS.UNLOCKED);
                    Debug.Log("Unlocked Lvl: " + (Singleton<GameSession>.Instance.GetLevelData().m_levelIndex + 2));
                }
            }
            else
            {
                //unlock next zone difficulty
                #region Unlock Zone
                if (zoneType != ZONE_TYPE.ZONE_1)
                {
                    // On the last level outside ZONE_1, the next difficulty of the same zone is
                    // unlocked when it exists and is not already unlocked.
                    ZONE_DIFFICULTY_TYPE unlockedDifficulty = difficulty + 1;
                    if (unlockedDifficulty < ZONE_DIFFICULTY_TYPE.TOTAL && ParseManager.Instance.IsZoneUnlocked(zoneType, unlockedDifficulty) == false)
                    {
                        ParseManager.Instance.SetLevelProgress(zoneType, unlockedDifficulty, 0, LEVEL_STATUS.UNLOCKED);
                        ZoneManager.Instance.SetNewUnlockZoneDifficulty(unlockedDifficulty);
                        Debug.Log("Unlocked: " + zoneType + " - " + unlockedDifficulty);
                    }
                }

                //unlock normal difficulty in next zone
                if (difficulty == ZONE_DIFFICULTY_TYPE.NORMAL)
                {
                    // Clearing the last NORMAL level also unlocks NORMAL of the next zone, except
                    // when that would be ZONE_4 or past the last zone. Example: the last ZONE_2
                    // NORMAL level unlocks ZONE_2's next difficulty and ZONE_3 NORMAL.
                    ZONE_TYPE unlockedZone = zoneType + 1;
                    if (unlockedZone != ZONE_TYPE.ZONE_4 && unlockedZone != ZONE_TYPE.TOTAL && ParseManager.Instance.IsZoneUnlocked(unlockedZone, ZONE_DIFFICULTY_TYPE.NORMAL) == false)
                    {
                        ParseManager.Instance.SetLevelProgress(unlockedZone, ZONE_DIFFICULTY_TYPE.NORMAL, 0, LEVEL_STATUS.UNLOCKED);

                        ZoneManager.Instance.SetNewUnlockZone(unlockedZone);
                        Debug.Log("Unlocked: " + unlockedZone);
                    }
                }
                #endregion
            }
        }
        else if (ZoneManager.Instance.GetCurrentLevelType() == LEVEL_TYPE.DAILY)
        {
            // Daily levels advance the player's daily event counter by one.
            int nthDailyEvent = ParseManager.Instance.GetDailyEventLevel();
            ParseManager.Instance.SetDailyEventLevel(nthDailyEvent + 1);
        }
        else if (ZoneManager.Instance.GetCurrentLevelType() == LEVEL_TYPE.COLOR)
        {
            // Color levels are marked completed with the current date, and the color map timer is
            // restarted.
            ParseManager.Instance.SetIsColorPlanetCompleted(true, TimeManager.Instance.GetCurrentDate());
            TimeManager.Instance.InitColorMapTimer();
        }
        else if (ZoneManager.Instance.GetCurrentLevelType() == LEVEL_TYPE.EVENT)
        {
        }
        else
        {
            Debug.LogWarning(ZoneManager.Instance.GetCurrentLevelType() + " not implemented yet");
        }


        // Earned experience is added first; the loop then turns it into levels while it reaches
        // the threshold and the player is not at max level.
        ParseManager.Instance.SetExp(Singleton<GameSession>.Instance.GetExpEarned(), true);
        playerExp = ParseManager.Instance.GetExp();

        int maxExp = Global.GetMaxExp();
        bool lvlUp = false;
        // Each pass raises the level, subtracts the old threshold, refills stamina if below the
        // new maximum, reads the next threshold and grants level-up gold. Example: 80 exp plus 50
        // earned with a threshold of 100 gives one level-up and leaves 30.
        while (playerExp >= maxExp && !ParseManager.Instance.IsMaxPlayerLevel())
        {
            lvlUp = true;
            ParseManager.Instance.IncreasePlayerLevel();
            ParseManager.Instance.SetExp(-maxExp, true);

            int maxStamina = ParseManager.Instance.GetMaxStamina();
            if (ParseManager.Instance.GetStamina() < maxStamina)
            {
                ParseManager.Instance.SetStamina(maxStamina, false);
            }

            playerExp = ParseManager.Instance.GetExp();
            maxExp = Global.GetMaxExp();

            // Level-up gold is looked up by the new level index.
            ParseManager.Instance.SetGold(Global.PlayerExpData.GetLevelUpGold(ParseManager.Instance.GetPlayerLevelIndex()), true);
            AnalyticManager.Instance.SendPlayerLevel(ParseManager.Instance.GetPlayerLevelIndex() + 1);
        }

        // Session gold, sparks and power cards are added to the user after the level-up gold.
        ParseManager.Instance.SetGold(Singleton<GameSession>.Instance.GetGold(), true);

        ParseManager.Instance.SetSmallColorSparks(Singleton<GameSession>.Instance.GetSmallSparks(), true);
        ParseManager.Instance.SetBigColorSparks(Singleton<GameSession>.Instance.GetBigSparks(), true);
        ParseManager.Instance.SetSupremeSparks(Singleton<GameSession>.Instance.GetSupremeSparks(), true);

        ParseManager.Instance.AddCardsToInventory(Singleton<GameSession>.Instance.GetPowerCards());

        Singleton<SessionManager>.Instance.UpdateFromGameSession();

        m_tutorialMenuManager.UpdateMenuTutorialScript();
        // The menu tutorial is told whether a bonus notice exists.
        m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.END_GAME_MENU, notice != null ? true : false, false);
        popup.UpdateEndGameUI(m_winGame);
        // Cards inside the bonus notice are also collected into the session, so
        // PopupUIButtonCallback sees them and routes to the card menu.
        if (notice != null)
        {
            Singleton<GameSession>.Instance.CollectPowerCards(notice.m_powerCardList);
        }

        // The popup is shown before saving and with no timeout; its experience bar and bonus
        // animations wait for the save result.
        m_popupManager.ShowPopup(popup, true, true, float.MaxValue);
        ShowProgressUI();

        ParseResult result = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(result));
        while (result.IsCompleted == false)
        {
            yield return null;
        }

        HideProgressUI();

        if (result.Success)
        {
            popup.ShowAdsButton();
            popup.StartExpBarAnimation();
            popup.StartBonusRewardAnimation();
            // Without a level-up the next menu event shows now; with one, OnLevelUpAnimationEnded
            // shows it instead.
            if(lvlUp == false)
                m_tutorialMenuManager.ShowNextEvent();
            Debug.Log("Success");
        }
        else
        {
            Debug.Log("Failed");
        }
    }

    /// <summary>
    /// Opens the revive popup with no timeout and tells it whether the alien has died;
    /// PopupUIDidExitCallback handles the choice.
    /// </summary>
    public void ShowRevivePopup()
    {
        PopupReviveUI popup = (PopupReviveUI)m_popupManager.GetPopup(POPUP_TYPE.REVIVE_PLAYER);
        popup.UpdateReviveUI(m_boardManager.Alien.IsDied);
        m_popupManager.ShowPopup(popup, true, true, float.MaxValue);
    }

    /// <summary>
    /// Converts the mouse or touch position through the game camera. With offset true the point is
    /// raised by 41 world units on y; power dragging and targeting use that raised point.
    /// </summary>
    public Vector3 GetTouchPositionInWorld(bool offset)
    {
        Vector3 tP = m_camera.ScreenToWorldPoint(Input.mousePosition);
        if (offset)
        {
            tP.y += 41;
        }
        return tP;
    }

    /// <summary>
    /// An empty slot reports true; otherwise the alien is asked about that power's mana cost.
    /// </summary>
    public bool IsAlienManaEnough(int powerIndex)
    {
        if (m_powers[powerIndex] != null)
        {
            return m_boardManager.Alien.IsManaEnough(m_powers[powerIndex].GetManaCost());
        }
        return true;
    }

    /// <summary>
    /// Plays the HUD end animation and switches to SCORE_MENU after the duration it returns.
    /// </summary>
    private void ShowEndGameAnimation(bool win)
    {
        float delay = m_hudManager.PlayEndGameAnimation(win);
        StartCoroutine(SetGameStateCoroutine(GAME_STATE.SCORE_MENU, delay));
    }

    #region Public Method
    public GAME_STATE GetGameState()
    {
        return m_gameState;
    }

    public void SetShowInfoForNewMonsterPopup(bool value)
    {
        m_showInfoForNewMonsterPopup = value;
    }

    /// <summary>
    /// Destroys all tiles and plays the alien death animation, then plays the end animation for the
    /// stored outcome 0.5 s later.
    /// </summary>
    public void ExplodeBoard()
    {
        StartCoroutine(ExplodeBoardCoroutine());
    }

    private IEnumerator ExplodeBoardCoroutine()
    {
        m_boardManager.DestroyAllTiles();
        m_boardManager.PlayAlienDeadAnimation();


        yield return new WaitForSeconds(0.5f);
        ShowEndGameAnimation(m_winGame);
    }
    #endregion

    #region Input callback
    /// <summary>
    /// Touch handlers act only in GAMEPLAY. Touch down records the tile under the finger for
    /// OnTouchClick.
    /// </summary>
    public void OnTouchDown(TouchInputUI input)
    {
        if (m_gameState == GAME_STATE.GAMEPLAY)
        {
            Vector3 pos = GetTouchPositionInWorld(false);
            m_touchDownTile = m_boardManager.GetTouchTile(pos);
        }
    }

    /// <summary>
    /// A real swipe, anything other than DIRECTION.TOTAL, hides the power reminder, stops its timer
    /// and moves the alien.
    /// </summary>
    public void OnTouchSwiped(DIRECTION dir)
    {
        if (m_gameState == GAME_STATE.GAMEPLAY)
        {
            if (dir != DIRECTION.TOTAL)
            {
                m_hudManager.HidePowerReminderEffects();
                m_gameTime = -1f;
                m_boardManager.MoveAlien(dir);
            }
        }
    }

    /// <summary>
    /// A hard press releases on the tile under the finger with the flag true; a normal tap passes
    /// false in OnTouchClick.
    /// </summary>
    public void OnTouchHardDown(TouchInputUI input)
    {
        if (m_gameState == GAME_STATE.GAMEPLAY)
        {
            Vector3 pos = GetTouchPositionInWorld(false);
            m_boardManager.TouchUpTile(pos, true);
        }
    }

    public void OnTouchClick(TouchInputUI input)
    {
        if (m_gameState == GAME_STATE.GAMEPLAY)
        {

            Vector3 pos = GetTouchPositionInWorld(false);
            Tile touchTile = m_boardManager.GetTouchTile(pos);
            // A click counts only when it ends on the tile it began on; dragging off the tile
            // cancels it.
            if (m_touchDownTile == touchTile)
                m_boardManager.TouchUpTile(pos, false);
        }
    }
    #endregion

    #region BoardManager callback

    /// <summary>
    /// Delays a state change; a delay of zero or less changes the state as soon as the coroutine
    /// starts.
    /// </summary>
    private IEnumerator SetGameStateCoroutine(GAME_STATE state, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        SetGameState(state);
    }

    /// <summary>
    /// Runs when the power manager reports a finished activation. It undoes the lock set in
    /// PowerActivatedCallback: alien highlight off, board actions and power buttons back on.
    /// </summary>
    private void PowerManagerActivatedCallback(Power power)
    {
        m_boardManager.m_alien.SetHighlightVisible(false);
        m_boardManager.SetIsOtherActionGoing(false);
        m_hudManager.SetPowerButtonsEnabled(true);
    }

    /// <summary>
    /// Ignored once the level is ending. New monsters open the info popup and block the board until
    /// it closes; an empty list goes straight to GAMEPLAY.
    /// </summary>
    public void MonstersSpawnedCallback(List<TileMonster> newMonsterList)
    {

        if (!m_levelManager.IsLevelEnding())
        {
            if (newMonsterList.Count > 0)
            {
                // Mid-wave spawns hold board-state tutorials until the popup is about to close;
                // new waves get their tutorial through GAMEPLAY instead.
                if (!m_isNewWave)
                {
                    m_holdTutorial = true;
                }

                PopupNewMonsterUI popup = (PopupNewMonsterUI)m_popupManager.GetPopup(POPUP_TYPE.NEW_MONSTER_INFO);
                popup.SetMonsterData(newMonsterList);
                m_popupManager.ShowPopup(popup, true, true, float.MaxValue);

                m_boardManager.SetIsOtherActionGoing(true);
            }
            else
            {
                SetGameState(GAME_STATE.GAMEPLAY);
            }
            m_hudManager.SetPauseButtonEnabled(true);
            m_hudManager.SetPowerButtonsEnabled(true);
        }
    }

    /// <summary>
    /// Shows the localized no-energy message; PowerActivatedCallback also calls it when mana is
    /// short.
    /// </summary>
    public void NotEnoughManaCallback()
    {
        m_popupManager.ShowBasicMessagePopup(Language.Get("msg_no_energy", "Message"), null);
    }

    /// <summary>
    /// Handles board phase changes: tutorials, HUD buttons, the reminder timer and the combo payout
    /// for the turn that just ended.
    /// </summary>
    public void StateChangedCallback(BOARD_STATE state)
    {
        // During a new-wave intro, tutorials and the button enable are skipped, but any non-player
        // phase still disables the pause and power buttons.
        if (!m_isNewWave)
        {
            if (!m_holdTutorial)
            {
                TutorialManager.Instance.ActivateTutorial(state, m_levelManager.CurrentWave);
            }

            if (state == BOARD_STATE.PLAYER)
            {
                m_hudManager.SetPauseButtonEnabled(true);
                m_hudManager.SetPowerButtonsEnabled(true);
            }
        }

        if (state != BOARD_STATE.PLAYER)
        {
            m_hudManager.SetPauseButtonEnabled(false);
            m_hudManager.SetPowerButtonsEnabled(false);
        }

        // Each player phase restarts the reminder timer and clears the per-turn used flags on the
        // power buttons.
        if (state == BOARD_STATE.PLAYER)
        {
            m_gameTime = 0f;
            m_hudManager.ResetPowerIsUsed();
        }

        // Combos of 2 or more pay gold from the combo size and the monsters' gold loot; a combo
        // equal to DefaultTotalMonsters counts as perfect.
        if (Singleton<GameSession>.Instance.GetCombo() > 1)
        {
            bool isPerfectCombo = m_boardManager.m_monsterManager.DefaultTotalMonsters == Singleton<GameSession>.Instance.GetCombo();
            int goldEarned = Global.GameData.GetComboGoldValue(Singleton<GameSession>.Instance.GetCombo(), Singleton<GameSession>.Instance.GetTotalMonsterGoldLoot(), isPerfectCombo);
            Singleton<GameSession>.Instance.CollectGold(goldEarned);

            Singleton<GameSession>.Instance.AddTotalCombo(Singleton<GameSession>.Instance.GetCombo());
            Singleton<GameSession>.Instance.AddTotalComboCount();

            int sparksEarned = 0;
            POWER_CARD_COLOR sparkColor = Singleton<GameSession>.Instance.GetFixedColorSpark();

            if (Singleton<GameSession>.Instance.GetLevelData().m_levelType == LEVEL_TYPE.COLOR)
            {
                if (!isPerfectCombo)
                {
                    // Color levels add sparks. Combo 2 uses index 0 of the reward table, and
                    // larger combos clamp to the last entry, so combo 9 with a 5-entry table uses
                    // index 4. Perfect combos use their own value.
                    int comboIndex = Singleton<GameSession>.Instance.GetCombo() - 2;
                    if (comboIndex >= Global.GameData.COLOR_WORLD_COMBO_SPARKS_REWARDS.Length)
                        comboIndex = Global.GameData.COLOR_WORLD_COMBO_SPARKS_REWARDS.Length - 1;
                    sparksEarned = Global.GameData.COLOR_WORLD_COMBO_SPARKS_REWARDS[comboIndex];
                }
                else
                {
                    sparksEarned = Global.GameData.COLOR_WORLD_PERFECT_COMBO_SPARKS;
                }

                if (sparksEarned > 0)
                {             
                    Singleton<GameSession>.Instance.CollectSmallSpark(sparkColor, sparksEarned);
                }
            }

            m_hudManager.ShowCombo(goldEarned, Singleton<GameSession>.Instance.GetCombo(), isPerfectCombo, sparksEarned, sparkColor);
        }

        // The combo is reset on every state change, whether or not it paid out.
        Singleton<GameSession>.Instance.ResetCombo();
    }

    /// <summary>
    /// Forwards the refill states to the tutorial manager from inside the loop, once for each
    /// refilled tile; with no refilled tiles nothing is sent.
    /// </summary>
    public void BoardRefillCallback(bool[] tileStates)
    {
        for (int i = 0; i < tileStates.Length; i++)
        {
            if (tileStates[i])
            {
                TutorialManager.Instance.SetTileRefillStates(tileStates);
            }
        }
    }


    /// <summary>
    /// Tile info shows only in GAMEPLAY, with the flag set through SetShowInfoForNewMonsterPopup.
    /// </summary>
    public void ShowTileInfoCallback(Tile tile)
    {
        if (m_gameState == GAME_STATE.GAMEPLAY)
        {
            m_hudManager.ShowUnitInfoUI(tile, m_showInfoForNewMonsterPopup);
        }

    }

    /// <summary>
    /// Stores the outcome and enters END_GAME, which plays the win animation or opens the revive
    /// popup.
    /// </summary>
    public void GameOverCallback(bool win)
    {
        m_winGame = win;
        bool hasRespawn = true;
        if (win || hasRespawn)
        {
            SetGameState(GAME_STATE.END_GAME);
        }
        else
        {
            ShowEndGameAnimation(win);
        }
    }

    /// <summary>
    /// Updates the stage label. On the last wave the board is blocked and INTRO is delayed by the
    /// warning's duration, which is zero when the warning is hidden.
    /// </summary>
    public void NewWaveCallback(int wave, bool isLastWave)
    {
        m_hudManager.SetStageLabels(wave, m_levelManager.TotalWaves);
        if (isLastWave)
        {
            m_boardManager.SetIsOtherActionGoing(true);

            float delay = 0f;
            if (m_levelManager.HideWarning == false)
            {
                m_hudManager.SetPowerButtonsEnabled(false);
                delay = m_hudManager.ShowLastWave();
            }

            StartCoroutine(SetGameStateCoroutine(GAME_STATE.INTRO, delay));
        }
        else
        {
            SetGameState(GAME_STATE.INTRO);
        }
    }

    public void NewTurnCallback()
    {
        // Turns left including the current one: with MaxTurns 10, turn 1 gives 10, turn 10 gives 1
        // and turn 11 gives 0. A guaranteed speed reward keeps it at 1 or more.
        int counter = m_levelManager.MaxTurns - m_levelManager.CurrentTurn + 1;

        if (m_levelManager.IsGuaranteeSpeedReward && counter <= 0)
        {
            counter = 1;
        }

        // The turn label changes only while the bonus is AVAILABLE. Without a time limit, reaching
        // 0 locks the bonus. evaluateToZero is false only when the counter equals MaxTurns, which
        // is the first turn.
        if(Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.AVAILABLE && counter >= 0)
        {
            bool evaluateToZero = counter != m_levelManager.MaxTurns;
            m_hudManager.SetTurnLabel(counter, !Singleton<GameSession>.Instance.GetIsTimeLimit(), evaluateToZero);

            if (!Singleton<GameSession>.Instance.GetIsTimeLimit() && counter == 0)
            {
                Singleton<GameSession>.Instance.SetBonusStatus(BONUS_REWARD_STATUS.LOCKED);
            }
        }   

        // Turns spent counts the turns before the current one.
        Singleton<GameSession>.Instance.SetTotalGameTurnSpent(m_levelManager.CurrentTurn - 1);

        // Time-limited levels end when the counter reaches 0: the board is blocked and the first
        // end animation plays.
        if (Singleton<GameSession>.Instance.GetIsTimeLimit() && counter == 0)
        {
            m_boardManager.SetIsOtherActionGoing(true);
            SetGameState(GAME_STATE.END_ANIMATION_1);
        }
    }

    #endregion

    #region Popup callback
    /// <summary>
    /// After the end-game popup animation, a zone unlocked by CollectRewards (anything other than
    /// TOTAL) is announced in a planet unlock popup that closes after 3 s.
    /// </summary>
    private void OnEndGameAnimationEnded(PopupEndGameUI popup)
    {
        if(ZoneManager.Instance.GetNewUnlockedZone() != ZONE_TYPE.TOTAL)
        {
            PopupUnlockUI unlockPopup = (PopupUnlockUI)m_popupManager.GetPopup(POPUP_TYPE.UNLOCK_PLANET);
            unlockPopup.SetUnlockViewType(POPUP_UNLOCK_VIEW_TYPE.PLANET_VIEW);
            unlockPopup.SetUnlockedPlanet(ZoneManager.Instance.GetNewUnlockedZone());
            m_popupManager.ShowAutoPopup(unlockPopup, 3f, true);
        }
    }

    /// <summary>
    /// After the level-up animation the next menu event shows. Reaching a level that unlocks a
    /// power slot shows that popup; otherwise reaching UNLOCK_GUILD_LEVEL shows the guild one. The
    /// +1 turns the zero-based index into the level number.
    /// </summary>
    private void OnLevelUpAnimationEnded(PopupEndGameUI popup)
    {
        m_tutorialMenuManager.ShowNextEvent();

        if (Global.GameData.IsPowerSlotUnlocked(ParseManager.Instance.GetPlayerLevelIndex() + 1))
        {
            PopupUnlockUI unlockPopup = (PopupUnlockUI)m_popupManager.GetPopup(POPUP_TYPE.UNLOCK_PLANET);
            unlockPopup.SetUnlockViewType(POPUP_UNLOCK_VIEW_TYPE.POWER_SLOT_VIEW);
            m_popupManager.ShowAutoPopup(unlockPopup, 3f, true);
        }
        else if(ParseManager.Instance.GetPlayerLevelIndex() + 1 == Global.UNLOCK_GUILD_LEVEL)
        {
             PopupUnlockUI unlockPopup = (PopupUnlockUI)m_popupManager.GetPopup(POPUP_TYPE.UNLOCK_PLANET);
            unlockPopup.SetUnlockViewType(POPUP_UNLOCK_VIEW_TYPE.GUILD_UNLOCK);
            m_popupManager.ShowAutoPopup(unlockPopup, 3f, true);
        }
    }

    /// <summary>
    /// Exit goes to the card menu when the session holds power cards, otherwise to the main menu; a
    /// no answer does nothing.
    /// </summary>
    public void PopupUIButtonCallback(PopupUIBase popup, bool yes)
    {
        // clicked end_game from popup_end_game_ui
        if (yes)
        {
            if (Singleton<GameSession>.Instance.GetPowerCards().Count > 0)
            {
                LoadingManager.Instance.LoadScene(SCENE_TYPE.CARD_MENU_SCENE, true);
            }
            else
            {
                LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
            }
        }
    }

    /// <summary>
    /// Fires the held upkeep tutorial as the new-monster popup starts to close.
    /// </summary>
    public void PopupUIAboutExitCallback(PopupUIBase popup)
    {
        if (popup.PopupUIType == POPUP_TYPE.NEW_MONSTER_INFO)
        {
            if (m_holdTutorial)
            {
                TutorialManager.Instance.ActivateTutorial(BOARD_STATE.UPKEEP, m_levelManager.CurrentWave);
                m_holdTutorial = false;
            }
        }
    }

    /// <summary>
    /// Sends popup exits back into the state machine.
    /// </summary>
    public void PopupUIDidExitCallback(PopupUIBase popup)
    {
        if (popup.PopupUIType == POPUP_TYPE.PAUSE_GAME)
        {
            // Closing the pause popup resumes GAMEPLAY through PauseButtonCallback.
            PauseButtonCallback(false);
        }
        else if (popup.PopupUIType == POPUP_TYPE.NEW_MONSTER_INFO)
        {
            m_boardManager.SetIsOtherActionGoing(false);
            SetGameState(GAME_STATE.GAMEPLAY);
        }
        else if (popup.PopupUIType == POPUP_TYPE.REVIVE_PLAYER)
        {
            PopupReviveUI revivePopup = (PopupReviveUI)popup;
            if (revivePopup.IsRevived)
            {
                // In time-limited levels a revive adds DAILY_WORLD_EXTRA_TURNS and shows the new
                // counter. Example: MaxTurns 10 on turn 11 plus 5 extra gives 15 - 11 + 1 = 5.
                if (Singleton<GameSession>.Instance.GetIsTimeLimit())
                {
                    m_levelManager.AddMaxTurns(Global.GameData.DAILY_WORLD_EXTRA_TURNS);
                    int counter = m_levelManager.MaxTurns - m_levelManager.CurrentTurn + 1;
                    m_hudManager.SetTurnLabel(counter, false, false);
                    m_hudManager.PlayCloseGameTurnPlate();
                }

                // The state goes back to GAMEPLAY before the alien is revived.
                SetGameState(GAME_STATE.GAMEPLAY);
                m_boardManager.ReviveAlien();
                Debug.Log("Reviving...");
            }
            else
            {
                // Declined revive: without a time limit the end animation plays. With a time
                // limit, a revealed turn plate plays END_ANIMATION_2; otherwise the end animation
                // plays.
                if (!Singleton<GameSession>.Instance.GetIsTimeLimit())
                {
                    ShowEndGameAnimation(m_winGame);
                    Debug.Log("Cancel Revive");
                }
                else
                {
                    if (m_hudManager.IsGameTurnPlateRevealed())
                    {
                        SetGameState(GAME_STATE.END_ANIMATION_2);
                    }
                    else
                    {
                        ShowEndGameAnimation(m_winGame);
                    }
                }
            }
        }
    }

    #endregion

    #region Button callback

    public void ContinueButtonCallback()
    {
        LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
    }
    public void PauseButtonCallback(bool isPaused)
    {
        // Pausing and resuming apply only in GAMEPLAY or PAUSE, so end-game states can't be left
        // this way.
        if (m_gameState == GAME_STATE.GAMEPLAY ||
            m_gameState == GAME_STATE.PAUSE)
        {
            if (isPaused)
                SetGameState(GAME_STATE.PAUSE);
            else
                SetGameState(GAME_STATE.GAMEPLAY);
        }
    }

    /// <summary>
    /// Starts a power drag for an unused, non-empty slot. It shows the spinning drag icon at the
    /// offset touch point, anchors the lightning at the slot, clears any old target and starts the
    /// drag sound.
    /// </summary>
    public void PowerSelectedCallback(int index, bool used)
    {
        if (m_powers[index] != null)
        {
            if (!used)
            {
                Vector2 targetPos = GetTouchPositionInWorld(true);
                m_showLightning = true;
                m_powerDragIcon.gameObject.SetActive(true);
                m_powerDragIcon.transform.localPosition = targetPos;
                if (m_powerDragTweener == null)
                {
                    // Rotates by -30 degrees every BTN_SCALE_DURATION with endless incremental
                    // loops, so the icon keeps turning; the tween is kept and reused.
                    m_powerDragTweener = m_powerDragIcon.transform.DOLocalRotate(new Vector3(0, 0, -30), BTN_SCALE_DURATION).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);

                }
                else
                {
                    m_powerDragTweener.Restart();
                    m_powerDragTweener.Play();
                }

                // The lightning starts at the selected slot's world position.
                m_lightningController.m_startPosList[0] = m_hudManager.m_powerSlotList[index].transform.position;

                m_powers[index].SetPowerTarget(null);

                AudioManager.Instance.PlaySoundEffect(Audio.HUD_POWER_CARD_BUTTON);
                AudioManager.Instance.PlayLoopSound(LoopAudio.HUD_POWER_CARD_DRAG);
            }
        }
    }

    /// <summary>
    /// Ends a drag if one is showing. The tweener exists here because m_showLightning is set only
    /// in PowerSelectedCallback, which creates it.
    /// </summary>
    public void PowerReleasedCallback(int index, bool used)
    {
        if (m_showLightning)
        {
            m_powerDragTweener.Pause();
            m_powerDragIcon.gameObject.SetActive(false);
            m_lightningController.HideLightning();
            m_showLightning = false;
            m_boardManager.HidePowerSelection();
            AudioManager.Instance.StopLoopSound(LoopAudio.HUD_POWER_CARD_DRAG, 0.3f);
        }
    }

    /// <summary>
    /// Called while dragging: converts the offset touch to a board cell and rebuilds highlights and
    /// the power target only when the cell changes. Example: moving within cell (2,3) does nothing;
    /// entering (2,4) clears the old highlights and targets (2,4).
    /// </summary>
    public void PowerUpdateCallback(int index, bool used)
    {
        if (m_powers[index] != null && m_gameState == GAME_STATE.GAMEPLAY && !used)
        {
            if (!m_boardManager.IsPlayerPhase)
            {
                Debug.LogWarning("Not player phase!");
                return;
            }

            Vector3 touchPos = GetTouchPositionInWorld(true);
            touchPos = m_boardManager.GetTouchOnBoardPosition(touchPos);

            int x, y;

            GameUtils.ConvertPositionToTile(touchPos, out x, out y);
            if (GameUtils.IsTileWithinBoundary(x, y))
            {
                if (x != (int)m_lastGrid.x || y != (int)m_lastGrid.y)
                {
                    Power power = m_powers[index];
                    m_powers[index].SetUser(m_boardManager.Alien);
                    power.SetTargetGrid(x, y);

                    m_lastGrid.x = x;
                    m_lastGrid.y = y;

                    m_boardManager.ClearPowerHighlights(false);

                    PowerTarget powerTarget = m_boardManager.ShowPowerHighlights(power, !m_highlightShown);
                    power.SetPowerTarget(powerTarget);

                    m_highlightShown = true;
                }
            }
            else if (m_highlightShown)
            {
                // Leaving the board hides the selection once and clears the target, so a release
                // there cancels.
                m_boardManager.HidePowerSelection();
                m_boardManager.ClearPowerHighlights(true);
                m_highlightShown = false;

                m_powers[index].SetPowerTarget(null);
            }

            // Stored even out of bounds, so re-entering any cell counts as a change.
            m_lastGrid.x = x;
            m_lastGrid.y = y;
        }
    }

    /// <summary>
    /// Handles the release of a dragged power. It checks the phase, target, board bounds and mana,
    /// then locks the board and buttons and starts activation after the card effect; any failed
    /// check clears the highlights.
    /// </summary>
    public void PowerActivatedCallback(int index, bool used)
    {
        if (m_powers[index] != null && m_gameState == GAME_STATE.GAMEPLAY && !used)
        {
            if (!m_boardManager.IsPlayerPhase)
            {
                Debug.LogWarning("Not player phase!");
                m_boardManager.ClearPowerHighlights(true);
                m_highlightShown = false;
                return;
            }

            Vector3 touchPos = GetTouchPositionInWorld(true);
            touchPos = m_boardManager.GetTouchOnBoardPosition(touchPos);

            int x, y;
            GameUtils.ConvertPositionToTile(touchPos, out x, out y);

            bool success = true;

            if (m_powers[index].GetPowerTarget() != null)
            {
                if (GameUtils.IsTileWithinBoundary(x, y) &&
                     m_powers[index].GetPowerTarget().HasTarget())
                {
                    // Mana is checked here, before the card effect, but it is spent only after the
                    // effect delay in ActivatePowerCoroutine.
                    if (!IsAlienManaEnough(index))
                    {
                        NotEnoughManaCallback();
                        m_boardManager.ClearPowerHighlights(true);
                        m_highlightShown = false;
                        return;
                    }

                    float delay = m_powerCardEffect.ShowEffect(index);

                    m_boardManager.SetIsOtherActionGoing(true);
                    m_hudManager.SetPowerButtonsEnabled(false);
                    m_boardManager.ClearPowerHighlights(true);
                    m_boardManager.ResetLastActivatedTile();

                    m_highlightShown = false;

                    // Only limited-use powers mark their slot as used, until the next player phase
                    // resets the flags.
                    if (m_powers[index].m_powerInfo.m_isLimitedUse)
                    {
                        m_hudManager.SetPowerIsUsed(index, true);
                    }

                    m_hudManager.HidePowerReminderEffects();
                    // Restarts the reminder timer from zero.
                    m_gameTime = 0f;

                    Singleton<GameSession>.Instance.AddPowerUseCount(index);

                    StartCoroutine(ActivatePowerCoroutine(m_powers[index], x, y, delay));


                    Debug.Log("Activating : " + PowerFactory.GetPowerName(m_powers[index].m_powerInfo.m_powerIndex));
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }

            if (!success)
            {
                m_boardManager.ClearPowerHighlights(true);
                m_highlightShown = false;
                Debug.Log("Cancel power");
            }
            else
            {
                if (PowerActivatedSuccessCallback != null)
                    PowerActivatedSuccessCallback(index);
            }
        }
    }

    /// <summary>
    /// After the effect delay, spends mana, applies any POWER_REGEN_HP passives and sets the user
    /// and target. It records the board unless that is disabled and hands the power to the power
    /// manager, whose activation event later re-enables input.
    /// </summary>
    public IEnumerator ActivatePowerCoroutine(Power power, int x, int y, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        m_boardManager.Alien.ConsumeMana(power.GetManaCost());

        List<CardPassive> passiveList = m_boardManager.Alien.FindCardPassives(CARD_PASSIVE_TYPE.POWER_REGEN_HP);
        if (passiveList.Count > 0)
        {
            bool isPercent = false;
            int passiveValue = 0;

            CardPassive.CalculateTotalValues(passiveList, out passiveValue, out isPercent);

            if (passiveValue > 0)
            {
                // Percent passives heal a share of the mana cost, rounded up: a cost of 25 at 10%
                // heals ceil(2.5) = 3. Flat values heal as given.
                if (isPercent)
                {
                    passiveValue = Mathf.CeilToInt(power.GetManaCost() * (passiveValue / 100f));
                }

                m_boardManager.Alien.Heal(passiveValue, true);
            }
        }
        

        power.SetUser(m_boardManager.Alien);
        power.SetTargetGrid(x, y);

        // The board is recorded before activation unless the power opts out.
        if (!power.GetIsBoardRecordDisabled())
            m_boardManager.RecordBoard();
        m_powerManager.ActivatePower(power);
    }

    /// <summary>
    /// Shows the equipped card's preview as a touch popup when info is requested during GAMEPLAY.
    /// </summary>
    public void PowerShowInfoCallback(int index, bool show)
    {
        if (show && m_gameState == GAME_STATE.GAMEPLAY)
        {
            PopupPowerCardPreview powerCardInfoPopup = (PopupPowerCardPreview)m_popupManager.GetPopup(POPUP_TYPE.POWER_CARD_PREVIEW);
            powerCardInfoPopup.SetPowerCard(Singleton<UserPlayer>.Instance.EquippedPowers[index], 0);
            m_popupManager.ShowTouchPopup(powerCardInfoPopup, true);
        }
    }
    #endregion

    #region Android back button
    /// <summary>
    /// Back button: base handling first, then any open popup, else the pause button. The event is
    /// always reported as handled.
    /// </summary>
    protected override bool AndroidBackButtonClicked()
    {
        if (!base.AndroidBackButtonClicked())
        {
            if (m_popupManager == null || !m_popupManager.HandleAndroidBackButtonClicked())
            {
                m_hudManager.PauseButtonClicked(null);
            }
        }
        return true;
    }
    #endregion


    private void _NextPowerPageCallback(int page)
    {
        // Loads a page of the player's power list into the three slots: page 1 reads entries 3, 4
        // and 5. Slots past the end of the list keep their previous power.
        int powerListIndex = page * 3;
        POWER_CARD_RARITY[] pcrs = new POWER_CARD_RARITY[3];
        for (int i = 0; i < 3; i++)
        {
            if (powerListIndex < Global.PlayerPowerList.Count)
            {
                int powerType = Global.PlayerPowerList[powerListIndex].m_powerInfo.m_powerIndex;
                m_powers[i] = PowerFactory.CreatePower(powerType);
            }
            powerListIndex += 1;
        }
        m_powerCardEffect.InitPowerCardResources(m_powers, pcrs);
        m_hudManager._UpdatePowerSlotsImage(m_powers);
    }
}
