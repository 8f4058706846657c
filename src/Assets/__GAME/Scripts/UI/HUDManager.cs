/*
 * Runs the in-game HUD: it wires itself to the power slots, the game turn plate, the rocket
 * effect, the combo label, the GameSession gold and spark events and the collectible fly-out
 * events, then turns these into its own events and into calls back to GameManager. Gold and spark
 * totals from GameSession are only cached, and the labels change when a flying collectible sprite
 * arrives, so the counters move in step with the animation. A power slot press runs in order:
 * button down picks the slot and fires PowerSelectedCallback, button up makes Update fire
 * PowerUpdateCallback every frame, and release fires activation and release, then clears the
 * selection. On game over, the no-more-turn panel slides in and the turn plate is revealed, which
 * reports a loss to GameManager, and a landed rocket makes it explode the board. SetReferences
 * must run before any input handler, since they read game state from m_gameManager.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class HUDManager : UIBase {
    /// <summary>
    /// Fired by _NextPowerClicked and _PrevPowerClicked with the new zero-based page after
    /// wrap-around.
    /// </summary>
    public delegate void NextPowerPageDelegate(int page);
    public event NextPowerPageDelegate NextPowerPageCallback;

    public delegate void PauseButtonDelegate(bool isPaused);
    public event PauseButtonDelegate PauseButtonCallback;

    public delegate void ContinueButtonDelegate();
    public event ContinueButtonDelegate ContinueButtonCallback;

    /// <summary>
    /// For every power event, index is the slot's position in m_powerSlotList, and used is that
    /// slot's IsUsed flag; PowerReleasedCallback always passes false and may pass -1 when nothing
    /// was selected.
    /// </summary>
    public delegate void PowerButtonDelegate(int index, bool used);
    public event PowerButtonDelegate PowerSelectedCallback;
    public event PowerButtonDelegate PowerReleasedCallback;
    public event PowerButtonDelegate PowerActivatedCallback;
    public event PowerButtonDelegate PowerUpdateCallback;

    public delegate void PowerSlotDelegate(int index, bool show);
    public event PowerSlotDelegate PowerSlotShowInfoCallback;

    public PopupManager m_popupManager;
    public ComboLabelEffect m_comboEffect;

    //Game Turn
    public GameTurnUI m_gameTurnUI;
    public tk2dBaseSprite m_noMoreTurnOverlay;
    public tk2dTextMesh m_noMoreTurnLabel;

    //Powers GUI
    public Transform m_powerGUIRoot;
    public tk2dTextMesh m_powerLabel;
    public tk2dTextMesh m_waveLabel;
    public NumberLabelEffect m_goldLabel;
    public tk2dTextMesh m_sparkLabel;
    public tk2dTextMesh m_itemLabel;
    public tk2dTextMesh m_cardLabel;

    public List<PowerSlot> m_powerSlotList;

    public tk2dBaseSprite[] m_powerHLs;

    public tk2dSprite m_endGameSprite;
    public tk2dBaseSprite m_endGameOverlay;
    public tk2dSprite m_warningSprite;
    public tk2dTextMesh m_gameOverInstruction;

    public tk2dSprite m_coinInfoIcon;
    public tk2dSprite m_sparkInfoIcon;

    public tk2dUIItem m_pauseButton;

    public RocketEffect m_rocketEffect;
    public tk2dBaseSprite m_lowHPIndicatorSprite;
    public tk2dBaseSprite m_lowManaIndicatorSprite;
    public tk2dBaseSprite m_nearDeadSprite;

    //GM
    public GameObject m_testPowerUI;

    /// <summary>
    /// Latest totals pushed by GameSession; they wait here until a matching collectible sprite
    /// finishes flying in OnSpriteDidFlyOutCallback.
    /// </summary>
    private int m_nextGoldValue;
    private int m_nextSparkValue;
    /// <summary>
    /// Set on button up and cleared on release; while true and a slot is selected, Update streams
    /// PowerUpdateCallback each frame.
    /// </summary>
    private bool m_startUpdate;
    /// <summary>
    /// Zero-based page index that wraps in both directions.
    /// </summary>
    private int m_powerPage;
    /// <summary>
    /// -1 means no slot is currently held.
    /// </summary>
    private int m_selectedIndex;
    private GameManager m_gameManager;
    private Tweener m_nearDeadTweener;
    /// <summary>
    /// One reusable highlight sequence per slot, built lazily in ShowPowerReminderEffects; it is
    /// sized from m_powerSlotList while the loops that use it run over m_powerHLs, so m_powerHLs
    /// must have no more entries than there are slots.
    /// </summary>
    private Sequence[] m_powerHLSeqs;

    void Start() {
        m_powerPage = 0;
        m_nearDeadTweener = null;
        m_selectedIndex = -1;
        m_startUpdate = false;

        m_nearDeadSprite.gameObject.SetActive(false);
        m_goldLabel.SetValue(0);
        m_sparkLabel.text = "0";

        for (int i = 0; i < m_powerSlotList.Count; ++i) {
            m_powerSlotList[i].PowerSlotButtonDownCallback += PowerSlotButtonDownCallback;
            m_powerSlotList[i].PowerSlotButtonUpCallback += PowerSlotButtonUpCallback;
            m_powerSlotList[i].PowerSlotButtonReleaseCallback += PowerSlotButtonReleaseCallback;
            m_powerSlotList[i].PowerSlotShowInfoCallback += PowerShowInfoCallback;
        }

        // The array has to exist before HidePowerReminderEffects, which reads it for every
        // highlight sprite.
        if (null == m_powerHLSeqs) {
            m_powerHLSeqs = new Sequence[m_powerSlotList.Count];
        }
        HidePowerReminderEffects();

        m_rocketEffect.OnRocketLandedCallback += OnRocketLandedCallback;
        m_rocketEffect.gameObject.SetActive(false);

        // Picks the plate look from whether the session has a time limit.
        m_gameTurnUI.SetPlateType(Singleton<GameSession>.Instance.GetIsTimeLimit());
        m_gameTurnUI.OnPlateRevealedCallback += OnGameTurnPlateRevealedCallback;
        m_gameTurnUI.OnPlateClosedCallback += OnGameTurnPlateClosedCallback;

        Singleton<GameSession>.Instance.GoldChangedCallback += GoldChangedCallback;
        Singleton<GameSession>.Instance.SparkChangedCallback += SparkChangedCallback;

        m_comboEffect.ComboLabelEffectCallback += ComboLabelEffectCallback;

        //Collectible Effect
        EffectManager.Instance.OnSpriteDidFlyOutCallback += OnSpriteDidFlyOutCallback;
    }

    /// <summary>
    /// GameSession is a singleton, so these handlers are removed to keep it from calling into a
    /// destroyed HUD.
    /// </summary>
    void OnDestroy() {
        Singleton<GameSession>.Instance.GoldChangedCallback -= GoldChangedCallback;
        Singleton<GameSession>.Instance.SparkChangedCallback -= SparkChangedCallback;
    }

    /// <summary>
    /// When the app goes to the background, this opens the pause popup as if the button were
    /// pressed, but only if the back button is allowed, no popup is already on top and the pause
    /// collider is enabled; PauseButtonClicked then also requires GAMEPLAY state.
    /// </summary>
    void OnApplicationPause(bool pause) {
        if (pause && !Global.IsBackButtonDisabled && null == m_popupManager.GetTopPopup()) {
            //application deactivated
			Collider2D collider = m_pauseButton.GetComponent<Collider2D>();
			if (collider.enabled) {
				PauseButtonClicked(null);
			}
        }
    }

    // Update is called once per frame
    void Update() {
        // Runs only between button up and release, reporting the held slot every frame.
        if (m_startUpdate && m_selectedIndex >= 0) {
            if (null != PowerUpdateCallback) {
                PowerUpdateCallback(m_selectedIndex, m_powerSlotList[m_selectedIndex].IsUsed);
            }
        }

    }

    public void SetReferences(GameManager manager) {
        m_gameManager = manager;
    }

    /// <summary>
    /// Returns the seconds the warning takes: 0.26 to appear plus 0.5 shake plus 1.0 display plus
    /// 0.26 to hide, 2.02 in total. The hide tween starts after 1.76 seconds, so it ends at the
    /// same moment.
    /// </summary>
    public float ShowLastWave() {

        AudioManager.Instance.StopBGM(true, 2.5f);
        AudioManager.Instance.PlayLoopSound(LoopAudio.FINAL_WAVE_WARNING, 1.0f);

        float appearDuration = 0.26f;
        float displayDuration = 1.0f;
        float shakeDuration = 0.5f;


        m_warningSprite.gameObject.SetActive(true);
        m_warningSprite.transform.localScale = new Vector3(10, 10, 10);
        m_warningSprite.transform.DOScale(Vector3.one, appearDuration);
        StartCoroutine(EffectManager.Instance.ShakeCameraCoroutine(120, 60, shakeDuration, appearDuration));
        // The exit tween flattens the sprite to zero height; its start stops the warning loop and
        // its end deactivates the sprite.
        m_warningSprite.transform.DOScale(new Vector3(10, 0, 0), appearDuration).SetDelay(appearDuration + shakeDuration + displayDuration).OnStart(() => {
			WarningSpriteAboutToHide();
        }).OnComplete(() => {
            WarningSpriteDidShown();
        });

        float totalDuration = appearDuration + shakeDuration + appearDuration + displayDuration;

        return totalDuration;
    }

    /// <summary>
    /// Returns how long the caller should wait: 2.5 seconds on a win, where the zoom-out starts at
    /// 1.5 and lasts 0.3, and 1.3 seconds on a loss.
    /// </summary>
    public float PlayEndGameAnimation(bool win) {

        AudioManager.Instance.TuneDownBgm(0.3f, 0.4f);

        if (win) {
            AudioManager.Instance.PlaySoundEffect(Audio.WIN_GAME, 1f);
            // A localized image is used when found, and otherwise the default sprite of the same
            // name.
            if (!m_endGameSprite.TryGetLocalizedAsset("ui_end_clear", "LocalizedImage")) {
                m_endGameSprite.SetSprite("ui_end_clear");
            }
        } else {
            AudioManager.Instance.PlaySoundEffect(Audio.GAME_OVER, 1f);
            if (!m_endGameSprite.TryGetLocalizedAsset("ui_end_gameover", "LocalizedImage")) {
                m_endGameSprite.SetSprite("ui_end_gameover");
            }
        }

        float appearDuration = 0.3f;
        float scale = 10;

        m_endGameSprite.gameObject.SetActive(true);
        // The sprite starts at ten times size, 300 units above its current spot and fully
        // transparent. It fades in over 0.15 seconds while shrinking and dropping to y = 0 over
        // 0.3 seconds.
        m_endGameSprite.scale = new Vector3(scale, scale, scale);
        Vector3 position = m_endGameSprite.transform.localPosition;
        position.y += 300;
        m_endGameSprite.transform.localPosition = position;

        Color color = m_endGameSprite.color;
        color.a = 0;
        m_endGameSprite.color = color;
        // The same colour value is reused as the fade-in target with alpha 1.
        color.a = 1.0f;

        DOTween.To(() => m_endGameSprite.color, x => m_endGameSprite.color = x, color, appearDuration * 0.5f).SetEase(Ease.Linear);
        DOTween.To(() => m_endGameSprite.scale, x => m_endGameSprite.scale = x, Vector3.one, appearDuration).SetEase(Ease.OutQuad);

        position.y = 0;
        m_endGameSprite.transform.DOLocalMove(position, appearDuration).SetEase(Ease.OutQuad);

        // On a win, after 1.5 seconds the sprite stretches to zero height and fades out again.
        if (win) {
            Vector3 zoomTarget = new Vector3(10, 0, 1);
            DOTween.To(() => m_endGameSprite.scale, x => m_endGameSprite.scale = x, zoomTarget, appearDuration).SetEase(Ease.OutQuad).SetDelay(1.5f);

            color.a = 0;
            DOTween.To(() => m_endGameSprite.color, x => m_endGameSprite.color = x, color, appearDuration * 0.5f).SetEase(Ease.Linear).SetDelay(1.5f);


            return 2.5f;
        } else {
            // On a loss, the sprite stays and the overlay behind it fades to 60 percent opacity.
            m_endGameOverlay.gameObject.SetActive(true);
            color = m_endGameOverlay.color;
            color.a = 0.6f;
            DOTween.To(() => m_endGameOverlay.color, x => m_endGameOverlay.color = x, color, appearDuration).SetEase(Ease.Linear);

            return appearDuration + 1;
        }
    }

    /// <summary>
    /// Lock state is refreshed from the equipped index before cards are assigned. Entry i goes to
    /// slot i, so equipPowers must not be longer than the slot list, and slots past its end keep
    /// their old data. A null entry disables its slot and clears its card, while a null array
    /// clears every slot.
    /// </summary>
    public void InitPowerButtons(PowerCardData[] equipPowers) {

        //for checking powerslot
        UIUtils.UpdatePowerSlotsLockState(m_powerSlotList, ParseManager.Instance.GetEquippedIndex());

        if (null != equipPowers) {

            for (int i = 0; i < equipPowers.Length; ++i) {
                if (null == equipPowers[i]) {
                    m_powerSlotList[i].SetEnabled(false);
                }
                m_powerSlotList[i].SetPowerCardData(equipPowers[i]);
            }
        } else {
            //Reset all power slots
            for (int i = 0; i < m_powerSlotList.Count; ++i) {
                m_powerSlotList[i].SetPowerCardData(null);
            }
        }
    }

    public void SetStageLabels(int currentWave, int maxWave) {
        // currentWave is zero-based, so wave 2 of 5 shows as "3/5".
        m_waveLabel.text = (currentWave + 1).ToString() + "/" + maxWave.ToString();
    }

    public void SetLowHPManaIndicatorVisible(bool hpVisible, bool manaVisible) {
        m_lowHPIndicatorSprite.gameObject.SetActive(hpVisible);
        m_lowManaIndicatorSprite.gameObject.SetActive(manaVisible);
    }

    public void HideTurnReward() {
        m_gameTurnUI.gameObject.SetActive(false);
    }

    public void UnlockTurnReward() {
        m_gameTurnUI.Redeemed();
    }

    public void PlayCloseGameTurnPlate() {
        m_gameTurnUI.PlayClosePlate();
    }

    public void PlayRevealGameTurnPlate(float delay = 1.0f) {
        StartCoroutine(PlayRevealPlateCoroutine(delay));
    }

    public void PlayGameOverRocketEffect() {
        StartCoroutine(PlayRocketEffectCoroutine(0.1f));
    }

    /// <summary>
    /// Reaching zero turns locks the plate unless autoLock is false.
    /// </summary>
    public void SetTurnLabel(int turn, bool autoLock = true, bool animated = true) {
        m_gameTurnUI.SetTurnLabel(turn, animated);
        if (0 == turn && autoLock) {
            m_gameTurnUI.Lock();
        }
    }

    /// <summary>
    /// Non-spawner monsters open the monster popup and spawners only log a warning. Any alien tile
    /// shows the player's own AlienData, and other tile types do nothing.
    /// </summary>
    public void ShowUnitInfoUI(Tile tile, bool showExtraInfo) {
        if (TILE_TYPE.MONSTER == tile.TileType) {
            TileMonster m = (TileMonster)tile;

            if (MONSTER_TYPE.SPAWNER != m.MonsterType) {
                PopupMonsterInfoUI ui = (PopupMonsterInfoUI)m_popupManager.GetPopup(POPUP_TYPE.MONSTER_INFO);
                ui.SetUnitInfo((TileUnit)tile, showExtraInfo);
                m_popupManager.ShowTouchPopup(ui, true);
            } else {
                Debug.LogWarning("Spawner has no info!");
            }
        } else if (TILE_TYPE.ALIEN == tile.TileType) {
            PopupAlienInfoUI ui = (PopupAlienInfoUI)m_popupManager.GetPopup(POPUP_TYPE.ALIEN_INFO);
            ui.SetAlienInfo(Singleton<UserPlayer>.Instance.AlienData, true);
            m_popupManager.ShowTouchPopup(ui, true);
        }
    }

    /// <summary>
    /// Only slots holding a card change, and both blocked and used get the same value.
    /// </summary>
    public void SetIsPowerSlotLocked(bool value) {
        for (int i = 0; i < m_powerSlotList.Count; ++i) {
            if (null != m_powerSlotList[i].PowerCardData) {
                m_powerSlotList[i].SetIsBlocked(value);
                m_powerSlotList[i].SetIsUsed(value);
            }
        }
    }

    public void SetPowerButtonsEnabled(bool value) {
        for (int i = 0; i < m_powerSlotList.Count; ++i) {
            if (null != m_powerSlotList[i].PowerCardData) {
                m_powerSlotList[i].SetEnabled(value);
            }
        }
    }

    /// <summary>
    /// Blocked slots keep their used flag, so a lock set by SetIsPowerSlotLocked survives the
    /// reset.
    /// </summary>
    public void ResetPowerIsUsed() {
        for (int i = 0; i < m_powerSlotList.Count; ++i) {
            if (null != m_powerSlotList[i].PowerCardData) {
                if (!m_powerSlotList[i].IsBlocked) {
                    m_powerSlotList[i].SetIsUsed(false);
                }
            }
        }
    }

    public void SetPowerIsUsed(int index, bool value) {
        if (null != m_powerSlotList[index].PowerCardData) {
            m_powerSlotList[index].SetIsUsed(value);
        }
    }

    /// <summary>
    /// A slot lights up only if it has a card, isn't blocked or used, and is affordable: with 5
    /// mana a cost-5 card lights and a cost-6 card doesn't. Its sequence is built once with
    /// auto-kill off, so it can be restarted on every call.
    /// </summary>
    public void ShowPowerReminderEffects(int playerMana) {
        for (int i = 0; i < m_powerSlotList.Count; ++i) {
            if (null != m_powerSlotList[i].PowerCardData && !m_powerSlotList[i].IsBlocked && !m_powerSlotList[i].IsUsed) {
                if (playerMana >= m_powerSlotList[i].PowerCardData.GetManaCost()) {
                    m_powerHLs[i].gameObject.SetActive(true);
                    if (null == m_powerHLSeqs[i]) {
                        m_powerHLSeqs[i] = DOTweenUtils.FlashColorLoop(m_powerHLs[i], 0.4f, 1.0f, 0.5f, 0.5f).SetAutoKill(false);
                    }
                    m_powerHLSeqs[i].Restart(true);
                }
            }
        }
    }

    /// <summary>
    /// Sequences are paused rather than killed, so ShowPowerReminderEffects can restart them.
    /// </summary>
    public void HidePowerReminderEffects() {
        for (int i = 0; i < m_powerHLs.Length; ++i) {
            if (null != m_powerHLSeqs[i]) {
                m_powerHLSeqs[i].Pause();
            }
            m_powerHLs[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The label effect later reports back through ComboLabelEffectCallback, which works out the
    /// gold and starts the fly-outs.
    /// </summary>
    public void ShowCombo(int goldValue, int combo, bool perfectCombo, int sparkReward, POWER_CARD_COLOR sparkColor) {
        m_comboEffect.ShowCombo(combo, perfectCombo, sparkReward, sparkColor);
    }

    /// <summary>
    /// Disabling the collider also stops OnApplicationPause from pausing automatically.
    /// </summary>
    public void SetPauseButtonEnabled(bool value) {
        Collider2D collider = m_pauseButton.GetComponent<Collider2D>();
        collider.enabled = value;
    }

    /// <summary>
    /// The pulsing tween is built on first use and then only played or paused.
    /// </summary>
    public void SetNearDeadVisible(bool value) {
        if (value) {
            if (null == m_nearDeadTweener) {
                Vector3 scaleTarget = new Vector3(1.2f, 1.2f, 1.2f);
                m_nearDeadTweener = DOTweenUtils.ScaleBackForth(m_nearDeadSprite, scaleTarget, 0.5f);
            }

            m_nearDeadTweener.Play();
        } else {
            if (null != m_nearDeadTweener) {
                m_nearDeadTweener.Pause();
            }

        }

        m_nearDeadSprite.gameObject.SetActive(value);
    }

    /// <summary>
    /// Matches by reference and returns -1 for a slot that isn't in the list.
    /// </summary>
    int GetPowerSlotIndex(PowerSlot slot) {
        for (int i = 0; i < m_powerSlotList.Count; ++i) {
            if (m_powerSlotList[i] == slot) {
                return i;
            }
        }

        return -1;
    }

    public bool IsGameTurnPlateRevealed() {
        return m_gameTurnUI.IsPlateRevealed;
    }

    /// <summary>
    /// item is null when called from OnApplicationPause; clicks outside GAMEPLAY are ignored.
    /// </summary>
    public void PauseButtonClicked(tk2dUIItem item) {
        if (m_gameManager.GetGameState() != GAME_STATE.GAMEPLAY) {
            return;
        }

        ButtonClicked(item);
        PopupUIBase popup = m_popupManager.GetPopup(POPUP_TYPE.PAUSE_GAME);
        m_popupManager.ShowPopup(popup, true, true, float.MaxValue, false);

        if (null != PauseButtonCallback) {
            PauseButtonCallback(true);
        }
    }

    void PowerSlotButtonDownCallback(PowerSlot slot) {
        if (m_gameManager.GetGameState() != GAME_STATE.GAMEPLAY) {
            return;
        }

        m_selectedIndex = GetPowerSlotIndex(slot);

        if (null != PowerSelectedCallback) {
            PowerSelectedCallback(m_selectedIndex, slot.IsUsed);
        }
    }

    void PowerSlotButtonUpCallback(PowerSlot slot) {
        if (m_gameManager.GetGameState() != GAME_STATE.GAMEPLAY) {
            return;
        }

        m_startUpdate = true;
    }

    /// <summary>
    /// A null slot (sent from PowerShowInfoCallback) skips activation, but the release event still
    /// fires with the current index, and the selection is always cleared.
    /// </summary>
    void PowerSlotButtonReleaseCallback(PowerSlot slot) {
        if (slot != null && m_selectedIndex >= 0) {
            if (null != PowerActivatedCallback) {
                PowerActivatedCallback(m_selectedIndex, slot.IsUsed);
            }
        }

        if (null != PowerReleasedCallback) {
            PowerReleasedCallback(m_selectedIndex, false);
        }

        m_startUpdate = false;
        m_selectedIndex = -1;
    }

    /// <summary>
    /// Only a show request is reported; releasing afterwards cancels the press, so showing info
    /// never activates the power.
    /// </summary>
    void PowerShowInfoCallback(PowerSlot slot, bool show) {
        if (null != PowerSlotShowInfoCallback && show) {
            int index = GetPowerSlotIndex(slot);
            PowerSlotShowInfoCallback(index, show);

            //hide too
            PowerSlotButtonReleaseCallback(null);
        }
    }

    void WarningSpriteAboutToHide() {
        // Uses the base class button duration as the loop fade-out time.
        AudioManager.Instance.StopLoopSound(LoopAudio.FINAL_WAVE_WARNING, BTN_SCALE_DURATION);
    }

    void WarningSpriteDidShown() {
        m_warningSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// A revealed plate hides the no-more-turn panel and reports the game as lost.
    /// </summary>
    void OnGameTurnPlateRevealedCallback(GameTurnUI ui) {
        m_noMoreTurnLabel.transform.parent.gameObject.SetActive(false);
        m_gameManager.GameOverCallback(false);
    }

    void OnGameTurnPlateClosedCallback(GameTurnUI ui) {

    }

    /// <summary>
    /// The overlay slides in from the left and the label from the right over 0.5 seconds. After the
    /// delay the rocket object is activated, ready for PlayGameOverRocketEffect, and the plate
    /// reveal starts.
    /// </summary>
    IEnumerator PlayRevealPlateCoroutine(float delay) {
        m_noMoreTurnLabel.transform.parent.gameObject.SetActive(true);
        m_noMoreTurnOverlay.transform.localPosition = new Vector3(-2000, 0, 0);
        m_noMoreTurnLabel.transform.localPosition = new Vector3(2000, 0, 0);

        m_noMoreTurnOverlay.transform.DOLocalMove(Vector3.zero, 0.5f);
        m_noMoreTurnLabel.transform.DOLocalMove(Vector3.zero, 0.5f);

        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        m_rocketEffect.gameObject.SetActive(true);
        m_gameTurnUI.PlayRevealPlate(false);
    }

    IEnumerator PlayRocketEffectCoroutine(float delay) {
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        m_rocketEffect.PlayRocketAnimation();
    }

    /// <summary>
    /// The landing drives the board explosion in GameManager.
    /// </summary>
    void OnRocketLandedCallback(RocketEffect rocket) {
        m_gameManager.ExplodeBoard();
    }

    /// <summary>
    /// The gold reward grows with the combo: combo 3 gives 10 + 3 × 10 = 40. Both fly-outs start
    /// from tile (3, 3). A spark reward needs a real colour, since TOTAL is treated as unspecified.
    /// </summary>
    void ComboLabelEffectCallback(int combo, int sparks, POWER_CARD_COLOR sparkColor) {
        Vector3 start = GameUtils.GetTilePosition(3, 3);
        Vector3 goldPos = m_gameManager.m_boardManager.GetUITargetPos(COLLECTIBLE_TYPE.BIG_GOLD);
        int goldValue = 10 + combo * 10;

        EffectManager.Instance.FlyCollectibleToUI(start, goldPos, COLLECTIBLE_TYPE.BIG_GOLD, 0, goldValue, 100, 220);

        if (sparks > 0) {
            if (sparkColor != POWER_CARD_COLOR.TOTAL) {
                Vector3 sparkPos = m_gameManager.m_boardManager.GetUITargetPos(COLLECTIBLE_TYPE.SMALL_SPARK);
                EffectManager.Instance.FlyCollectibleToUI(start, sparkPos, COLLECTIBLE_TYPE.SMALL_SPARK, (int)sparkColor, sparks, 80, 150);
            } else {
                Debug.LogWarning("Combo Spark Reward but COLOR wasn't specified!");
            }
        }
    }

    #region signal control

    /// <summary>
    /// Only stores the value; the label is updated when a gold sprite lands.
    /// </summary>
    public void GoldChangedCallback(int value) {
        m_nextGoldValue = value;
    }

    public void SparkChangedCallback(int value) {
        m_nextSparkValue = value;
    }

    public void CollectionItemChangedCallback(int value) {
        m_itemLabel.text = value.ToString();
    }

    public void ComboUpdatedCallback(int value, bool reset) {
    }

    /// <summary>
    /// Gold types count the number label up to the cached total with a coin bounce and sound; spark
    /// types set their label text directly; other types leave the HUD unchanged.
    /// </summary>
    public void OnSpriteDidFlyOutCallback(COLLECTIBLE_TYPE type) {
        switch (type) {
            case COLLECTIBLE_TYPE.SMALL_GOLD:
            case COLLECTIBLE_TYPE.MEDIUM_GOLD:
            case COLLECTIBLE_TYPE.BIG_GOLD:
                m_goldLabel.UpdateValue(m_nextGoldValue);
                EffectManager.Instance.JumpSprite(m_coinInfoIcon);
                AudioManager.Instance.PlaySoundEffect(Audio.TILE_GOLD_COLLECTED);
                break;
            case COLLECTIBLE_TYPE.SMALL_SPARK:
            case COLLECTIBLE_TYPE.BIG_SPARK:
            case COLLECTIBLE_TYPE.SUPREME_SPARK:
                m_sparkLabel.text = m_nextSparkValue.ToString();
                EffectManager.Instance.JumpSprite(m_sparkInfoIcon);
                break;
            case COLLECTIBLE_TYPE.COLLECTION:
                // do nothing
                break;
            case COLLECTIBLE_TYPE.CRYSTAL:
                // do nothing
                break;
            case COLLECTIBLE_TYPE.POTION:
                // do nothing
                break;
        }
    }

    #endregion

    #region custom function
    /// <summary>
    /// Page count is Count / 3, plus one when there is a remainder and more than three powers: 7
    /// powers give 2 + 1 = 3 pages. Going past the last page wraps to 0.
    /// </summary>
    public void _NextPowerClicked(tk2dUIItem item) {
        ButtonClicked(item);

        int additional = 0;
        if ((Global.PlayerPowerList.Count % 3 > 0) && (Global.PlayerPowerList.Count > 3)) {
            additional = 1;
        }
        int result = Global.PlayerPowerList.Count / 3 + additional;

        if (++m_powerPage >= result) {
            m_powerPage = 0;
        }
        _UpdatePowerPageLabel();
        if (null != NextPowerPageCallback) {
            NextPowerPageCallback(m_powerPage);
        }
    }

    /// <summary>
    /// Uses the same page count; stepping back from page 0 wraps to the last page, so with 7 powers
    /// 0 becomes 2.
    /// </summary>
    public void _PrevPowerClicked(tk2dUIItem item) {
        ButtonClicked(item);

        int additional = 0;
        if ((Global.PlayerPowerList.Count % 3 > 0) && (Global.PlayerPowerList.Count > 3)) {
            additional = 1;
        }
        int result = Global.PlayerPowerList.Count / 3 + additional;

        if (--m_powerPage < 0) {
            m_powerPage = result - 1;
        }
        _UpdatePowerPageLabel();
        if (null != NextPowerPageCallback) {
            NextPowerPageCallback(m_powerPage);
        }
    }

    /// <summary>
    /// Shown one-based, so page 0 reads "1".
    /// </summary>
    void _UpdatePowerPageLabel() {
        m_powerLabel.text = (m_powerPage + 1).ToString();    
    }

    public void _UnlockAllPowerSlots() {
        for (int i = 0; i < m_powerSlotList.Count; ++i) {
            m_powerSlotList[i].UnlockPowerSlot();
        }
    }

    /// <summary>
    /// powers is indexed by slot position and must have at least as many entries as there are
    /// slots.
    /// </summary>
    public void _UpdatePowerSlotsImage(Power[] powers) {
        for (int i = 0; i < m_powerSlotList.Count; ++i) {
            m_powerSlotList[i]._SetSlotIcon(powers[i]);
        }
    }
    #endregion
}
