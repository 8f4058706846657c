/*
 * Runs the end-of-level popup: it lays out icons for the session's loot, drives the daily bonus
 * plate, animates the experience bar through any level-ups and offers a video ad for bonus gold.
 * UpdateEndGameUI reads m_playerLevel, and StartExpBarAnimation reads the MinMax, so
 * SetPlayerLevel has to run before both; StartBonusRewardAnimation likewise depends on the status
 * stored by SetBonusReward. The exp animation is a single DOTween sequence held in m_levelSeq.
 * Each level-up pauses it, shows the level-up popup, and resumes it when that popup starts hiding.
 * While the sequence runs, the confirm button's collider is off, which also blocks the Android
 * back button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class PopupEndGameUI : PopupUIBase
{
    public delegate void PopupEndGameUIDelegate(PopupEndGameUI popup);
    /// <summary>
    /// Raised from SequenceCompleteCallback once the whole exp sequence has finished, just before
    /// the confirm button is re-enabled.
    /// </summary>
    public event PopupEndGameUIDelegate OnEndGameAnimationEnded;
    /// <summary>
    /// Raised each time the level-up popup starts hiding, before the paused exp sequence is
    /// resumed.
    /// </summary>
    public event PopupEndGameUIDelegate OnLevelUpAnimationEnded;

    /// <summary>
    /// Length of each fill tween. The drain to empty after a level-up uses a separate, much shorter
    /// 0.05 duration.
    /// </summary>
    private const float EXP_TWEEN_DURATION = 0.6f;

    /// <summary>
    /// Icon spacing: x is per column and y is per row in the loot grid. SetWinRewards uses only x,
    /// for its single row.
    /// </summary>
    public Vector2 m_itemOffset;
    /// <summary>
    /// Number of columns in the loot grid before AddItemToLootList wraps to a new row.
    /// </summary>
    public int m_itemPerRow = 6;
    public tk2dBaseSprite m_leftColorLightSprite;
    public tk2dBaseSprite m_rightColorLightSprite;
    public GameObject m_rewardPrefab;
    public tk2dBaseSprite m_victorySprite;
    public tk2dBaseSprite m_victoryLight;
    public tk2dTextMesh m_levelLabel;
    public tk2dClippedSprite m_expBar;
    public NumberLabelEffect m_goldLabel;
    public Transform m_itemRoot;
    public tk2dSlicedSprite m_itemContent;
    public GameObject m_sparkPrefab;
    public SequentialLightEffect m_leftLightEft;
    public SequentialLightEffect m_rightLightEft;

    //daily quest
    public GameTurnUI m_gameTurnUI;

    //rewards from net
    public GameObject m_rewardContent;

    public tk2dUIItem m_adsButton;

    public Transform m_rewardRoot;

    /// <summary>
    /// Null whenever no exp sequence is pending. It is cleared on completion so that a late
    /// level-up popup hide does not replay a finished sequence.
    /// </summary>
    private Sequence m_levelSeq;
    private Collider2D m_btnCollider;
    /// <summary>
    /// One-based level shown in the label. LevelUpCallback increments it once per level gained
    /// during the animation.
    /// </summary>
    private int m_playerLevel;
    /// <summary>
    /// Exp and cap for the level being animated. SetPlayerLevel builds it, and StartExpBarAnimation
    /// consumes and resets it.
    /// </summary>
    private MinMax m_playerExp;

    private BONUS_REWARD_STATUS m_bonusStatus;

    /// <summary>
    /// Ensures the level-up popup's hide handler is subscribed only once, even when several
    /// level-ups happen in one or more animations.
    /// </summary>
    private bool m_hasLeveledUp;

    /// <summary>
    /// Thirty reward icons built in Awake and handed out by GetRewardIconFromPool.
    /// </summary>
    private Stack<RewardIcon> m_rewardPool;
    /// <summary>
    /// Icons already placed in the loot grid. Its count decides which cell the next icon goes to.
    /// </summary>
    private List<RewardIcon> m_lootList;

    /// <summary>
    /// Rest position of the ads button, captured before PopupAboutToShow moves it off to the side.
    /// </summary>
    private Vector3 m_defaultAdsBtnPos;

    /// <summary>
    /// Instantiates thirty inactive reward icons under m_itemRoot up front, so showing loot only
    /// activates existing objects. It also records the ads button's rest position before any offset
    /// is applied.
    /// </summary>
    protected override void Awake()
    {
        m_levelSeq = null;

        // Enabling and disabling this collider is how the confirm button is locked during the exp
        // animation.
        m_btnCollider = m_confirmBtn.GetComponent<Collider2D>();

        // When the bonus plate finishes its reveal, OnPlateRevealedCallback plays the unlock
        // animation.
        m_gameTurnUI.OnPlateRevealedCallback += OnPlateRevealedCallback;

        m_lootList = new List<RewardIcon>(10);

        // prepare pool for reward icons
        m_rewardPool = new Stack<RewardIcon>(30);
        for(int i = 0; i < 30; ++i)
        {
            GameObject rewardObj = (GameObject)Instantiate(m_rewardPrefab, Vector3.zero, Quaternion.identity);
            rewardObj.transform.parent = m_itemRoot;
            RewardIcon iconUI = rewardObj.GetComponent<RewardIcon>();

            m_rewardPool.Push(iconUI);

            rewardObj.SetActive(false);
        }

        m_defaultAdsBtnPos = m_adsButton.transform.localPosition;
    }

    /// <summary>
    /// When the tutorial flag is met, the ads button is parked 600 units right of its stored rest
    /// position, so ShowAdsButton can slide it back in. Because the offset is taken from the stored
    /// default, repeated showings don't drift.
    /// </summary>
    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();

        if(ParseManager.Instance.IsTutorialCompleted(Global.KEY_AFTER_ALIEN_UPGRADE))
        {
            Vector3 localPos = m_defaultAdsBtnPos;
            localPos.x += 600f;
            m_adsButton.transform.localPosition = localPos;
            m_adsButton.gameObject.SetActive(true);
        }
        else
        {
            m_adsButton.gameObject.SetActive(false);
        }

        UpdateColorLightSprites();

        m_leftLightEft.PlayEffect();
        m_rightLightEft.PlayEffect();
    }

    public override void PopupAboutToHide()
    {
        base.PopupAboutToHide();

        m_leftLightEft.StopEffect();
        m_rightLightEft.StopEffect();
    }

    /// <summary>
    /// Only color levels show the side frame lights, and their tint follows the currently selected
    /// color world.
    /// </summary>
    private void UpdateColorLightSprites()
    {
        bool isColorLevel = Singleton<GameSession>.Instance.GetLevelData().m_levelType == LEVEL_TYPE.COLOR;

        if(isColorLevel)
        {
            string lightSpriteName = string.Empty;

            switch(ZoneManager.Instance.GetSelectedColorWorld())
            {
                case POWER_CARD_COLOR.BLUE:     lightSpriteName = "ui_plate_frm_01_blue"; break;
                case POWER_CARD_COLOR.GREEN:    lightSpriteName = "ui_plate_frm_01_green"; break;
                case POWER_CARD_COLOR.PURPLE:   lightSpriteName = "ui_plate_frm_01_purple"; break;
                case POWER_CARD_COLOR.RED:      lightSpriteName = "ui_plate_frm_01_red"; break;
                // Yellow worlds use the orange frame sprite.
                case POWER_CARD_COLOR.YELLOW:   lightSpriteName = "ui_plate_frm_01_orange"; break;
            }

            m_leftColorLightSprite.gameObject.SetActive(true);
            m_rightColorLightSprite.gameObject.SetActive(true);

            m_leftColorLightSprite.SetSprite(lightSpriteName);
            m_rightColorLightSprite.SetSprite(lightSpriteName);
        }
        else
        {
            m_leftColorLightSprite.gameObject.SetActive(false);
            m_rightColorLightSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// On a loss, only the level label is updated. On a win, the event ticket is added first so it
    /// takes the first grid cell, followed by small, big and supreme sparks. Each spark array is
    /// scanned by index, and only positive counts get an icon.
    /// </summary>
    public void UpdateEndGameUI(bool win)
    {
        UpdatePlayerLevelLabel();

        if(win)
        {
            m_goldLabel.SetValue(Singleton<GameSession>.Instance.GetGold());

            if(Singleton<GameSession>.Instance.GetLevelData().m_levelType == LEVEL_TYPE.EVENT)
            {
                RewardIcon rewardIcon = GetRewardIconFromPool();
                rewardIcon.SetEventTicket(Singleton<GameSession>.Instance.GetLevelData().m_ticketPoint);
                AddItemToLootList(rewardIcon);
            }

            int[] smallSparks = Singleton<GameSession>.Instance.GetSmallSparks();
            for(int i = 0; i < smallSparks.Length; ++i)
            {
                // The array index is cast straight to the enum, so array order must match the
                // enum's order.
                POWER_CARD_COLOR cardColor = (POWER_CARD_COLOR)i;

                if(smallSparks[i] > 0)
                {
                    RewardIcon rewardIcon = GetRewardIconFromPool();
                    rewardIcon.SetSmallSparkIcon(smallSparks[i], cardColor);
                    AddItemToLootList(rewardIcon);
                }
            }

            int[] bigSparks = Singleton<GameSession>.Instance.GetBigSparks();
            for(int i = 0; i < bigSparks.Length; ++i)
            {
                POWER_CARD_COLOR cardColor = (POWER_CARD_COLOR)i;

                if(bigSparks[i] > 0)
                {
                    RewardIcon rewardIcon = GetRewardIconFromPool();
                    rewardIcon.SetBigSparkIcon(bigSparks[i], cardColor);
                    AddItemToLootList(rewardIcon);
                }
            }

            int[] supremeSparks = Singleton<GameSession>.Instance.GetSupremeSparks();
            for(int i = 0; i < supremeSparks.Length; ++i)
            {
                SUPREME_SPARK_TYPE type = (SUPREME_SPARK_TYPE)i;

                if(supremeSparks[i] > 0)
                {
                    RewardIcon rewardIcon = GetRewardIconFromPool();
                    rewardIcon.SetSupremeSparkIcon(supremeSparks[i], type);
                    AddItemToLootList(rewardIcon);
                }
            }
        }
    }

    /// <summary>
    /// Pops and activates an icon. Once all thirty are in use, it logs a warning and returns null.
    /// </summary>
    private RewardIcon GetRewardIconFromPool()
    {
        if(m_rewardPool.Count > 0)
        {
            RewardIcon rewardIcon = m_rewardPool.Pop();
            rewardIcon.gameObject.SetActive(true);
            return rewardIcon;
        }
        else
        {
            Debug.LogWarning("Pool is depleted!");
            return null;
        }
    }

    /// <summary>
    /// Places the icon by its index n, at row n / perRow and column n % perRow. For example, with
    /// six per row, the seventh icon (count 6) lands at row 1, column 0, so x is 0 and y is
    /// m_itemOffset.y.
    /// </summary>
    private void AddItemToLootList(RewardIcon reward)
    {
        int row = m_lootList.Count / m_itemPerRow;
        int column = m_lootList.Count - row * m_itemPerRow;

        Vector3 iconPos = reward.transform.localPosition;
        iconPos.x = column * m_itemOffset.x;
        iconPos.y = row * m_itemOffset.y;
        reward.transform.localPosition = iconPos;

        m_lootList.Add(reward);
    }

    /// <summary>
    /// Daily games use the alternate victory art and lights and a shorter item panel (height 329
    /// rather than 490).
    /// </summary>
    public void SetEndGameStyle(bool isDaily)
    {
        var newDimensions = m_itemContent.dimensions;

        if(isDaily)
        {
            // Prefers a localized victory image and falls back to the default sprite when none is
            // found.
            if(!m_victorySprite.TryGetLocalizedAsset("ui_end_victory_2", "LocalizedImage"))
            {
                m_victorySprite.SetSprite("ui_end_victory_2");
            }

            m_victoryLight.SetSprite("ui_endgame_toplight_2");
            m_leftLightEft.SetLightSprite("ui_endgame_sidelight_2");
            m_rightLightEft.SetLightSprite("ui_endgame_sidelight_2");

            newDimensions.y = 329f;
        }
        else
        {
            if(!m_victorySprite.TryGetLocalizedAsset("ui_end_victory", "LocalizedImage"))
            {
                m_victorySprite.SetSprite("ui_end_victory");
            }

            m_victoryLight.SetSprite("ui_endgame_toplight");
            m_leftLightEft.SetLightSprite("ui_endgame_sidelight");
            m_rightLightEft.SetLightSprite("ui_endgame_sidelight");

            newDimensions.y = 490f;
        }

        m_itemContent.dimensions = newDimensions;
    }

    /// <summary>
    /// Shop-item rewards go in one row under m_rewardRoot at i * m_itemOffset.x. They are not added
    /// to m_lootList, so they don't shift the loot grid. A null notice hides the whole reward area.
    /// </summary>
    public void SetWinRewards(ShopNoticeData notice)
    {
        if(notice != null)
        {
            m_rewardContent.gameObject.SetActive(true);

            List<ShopItem> itemList = notice.GenerateShopItemList();

            for(int i = 0; i < itemList.Count; ++i)
            {
                RewardIcon rewardIcon = GetRewardIconFromPool();
                rewardIcon.transform.parent = m_rewardRoot;
                rewardIcon.SetShopItem(itemList[i]);

                Vector3 iconPos = Vector3.zero;
                iconPos.x = i * m_itemOffset.x;
                rewardIcon.transform.localPosition = iconPos;
            }
        }
        else
        {
            m_rewardContent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The stored status later decides whether StartBonusRewardAnimation does anything.
    /// </summary>
    public void SetBonusReward(BONUS_REWARD_STATUS status, ShopNoticeData notice)
    {
        m_bonusStatus = status;

        switch(status)
        {
            case BONUS_REWARD_STATUS.AVAILABLE:
                m_gameTurnUI.SetReward(notice);
                break;
            case BONUS_REWARD_STATUS.CLAIMED:
                m_gameTurnUI.Redeemed();
                break;
            case BONUS_REWARD_STATUS.LOCKED:
                m_gameTurnUI.Lock();
                break;
            // With no bonus at all, the plate is hidden, and the confirm button is widened to 495
            // and centered at x 0 to fill the space.
            case BONUS_REWARD_STATUS.NONE:
                // disable game turn ui since there are no rewards
                m_gameTurnUI.gameObject.SetActive(false);

                // change the size of the confirm button
                var confirmBtnBG = m_confirmBtn.GetComponent<tk2dSlicedSprite>();
                var newBGDim = confirmBtnBG.dimensions;
                newBGDim.x = 495f;
                confirmBtnBG.dimensions = newBGDim;

                // change the position of the confirm button
                var newPos = m_confirmBtn.transform.localPosition;
                newPos.x = 0f;
                m_confirmBtn.transform.localPosition = newPos;
                break;
        }
    }

    /// <summary>
    /// Only an available reward plays the reveal. Claimed, locked and hidden plates stay static.
    /// </summary>
    public void StartBonusRewardAnimation()
    {
        if(m_bonusStatus == BONUS_REWARD_STATUS.AVAILABLE)
            m_gameTurnUI.PlayRevealPlate(true);
    }

    /// <summary>
    /// levelIndex is zero-based, so the label shows one more. For example, exp 30 against a cap of
    /// 120 clips the bar to a width of 0.25.
    /// </summary>
    public void SetPlayerLevel(int levelIndex, int exp)
    {
        m_playerLevel = levelIndex + 1;
        int maxExp = Global.GetMaxExp();

        m_playerExp = new MinMax(exp, maxExp);
        float progressPercent = 1f;

        // At the max level, the bar is drawn full whatever the exp is.
        if(!ParseManager.Instance.IsMaxPlayerLevel())
        {
            progressPercent = (float)exp / (float)maxExp;
        }

        m_expBar.ClipRect = new Rect(0f, 0f, progressPercent, 1f);
    }

    /// <summary>
    /// Slides the button from its parked offset back to its rest position over 0.3, but only if
    /// PopupAboutToShow activated it.
    /// </summary>
    public void ShowAdsButton()
    {
        if(m_adsButton.gameObject.activeSelf)
        {
            AudioManager.Instance.PlaySoundEffect(Audio.UI_BUTTON_SLIDE_IN);
            m_adsButton.transform.DOLocalMove(m_defaultAdsBtnPos, 0.3f);
        }
    }

    /// <summary>
    /// At the max level, nothing animates and confirm is simply enabled. Otherwise, the earned exp
    /// is added to the MinMax, and tweens are queued into one sequence whose completion re-enables
    /// confirm.
    /// </summary>
    public void StartExpBarAnimation()
    {
        if(!ParseManager.Instance.IsMaxPlayerLevel())
        {
            SetConfirmButtonEnabled(false);

            m_levelSeq = DOTween.Sequence().OnComplete(SequenceCompleteCallback);

            // A negative overflow is treated as staying under the cap, so a single fill tween to
            // the new percent is enough.
            int expOverflow = m_playerExp.AddOver(Singleton<GameSession>.Instance.GetExpEarned());

            if(expOverflow < 0)
            {
                var curRect = new Rect(0f, 0f, m_playerExp.GetPercent(), 1f);

                m_levelSeq.Append(DOTween.To(() => m_expBar.ClipRect,
                                             x => m_expBar.ClipRect = x,
                                             curRect, EXP_TWEEN_DURATION).SetEase(Ease.InQuad));
            }
            else
            {
                // Each pass fills the bar to the current percent. If the cap was exceeded, it
                // queues a quick drain to empty that fires LevelUpCallback, then restarts the
                // MinMax at zero with the carried overflow and loops again.
                while(true)
                {
                    var curRect = new Rect(0f, 0f, m_playerExp.GetPercent(), 1f);
                    var endRect = new Rect(0f, 0f, 0f, 1f);

                    m_levelSeq.Append(DOTween.To(() => m_expBar.ClipRect,
                                                 x => m_expBar.ClipRect = x,
                                                 curRect, EXP_TWEEN_DURATION).SetEase(Ease.InQuad));

                    if(m_playerExp.IsExceeded())
                    {
                        var expTween = DOTween.To(() => m_expBar.ClipRect,
                                                  x => m_expBar.ClipRect = x,
                                                  endRect, 0.05f).SetEase(Ease.InQuad).OnComplete(LevelUpCallback);
                        m_levelSeq.Append(expTween);

                        // The level cap check stops the loop, leaving the bar drained after the
                        // last level-up.
                        if(!ParseManager.Instance.IsMaxPlayerLevel())
                        {
                            m_playerExp.Set(0, Global.GetMaxExp());
                            expOverflow = m_playerExp.AddOver(expOverflow);
                        }
                        else
                            break;
                    }
                    else
                        break;
                }
            }

            // Tweens were only appended above; nothing moves until this call.
            m_levelSeq.Play();
        }
        else
            SetConfirmButtonEnabled(true);
    }

    private void UpdatePlayerLevelLabel()
    {
        m_levelLabel.text = Language.Get("ui_level_short", "Common") + " " + m_playerLevel.ToString();
    }

    private void SetConfirmButtonEnabled(bool enabled)
    {
        m_btnCollider.enabled = enabled;
    }

    /// <summary>
    /// Clearing m_levelSeq first keeps the level-up hide handler from resuming a finished sequence.
    /// </summary>
    private void SequenceCompleteCallback()
    {
        m_levelSeq = null;

        if(OnEndGameAnimationEnded != null)
        {
            OnEndGameAnimationEnded(this);
        }

        SetConfirmButtonEnabled(true);
    }

    /// <summary>
    /// Stamina lookups take a zero-based index, hence m_playerLevel - 1. For example, at level 5
    /// the previous stamina uses index 4; after the increment, the label shows 6 and the current
    /// stamina uses index 5.
    /// </summary>
    private void LevelUpCallback()
    {
        int prevMaxStamina = Global.PlayerExpData.GetMaxStamina((m_playerLevel - 1));

        ++m_playerLevel;

        UpdatePlayerLevelLabel();
        AudioManager.Instance.PlaySoundEffect(Audio.LEVEL_UP);

        int curMaxStamina = Global.PlayerExpData.GetMaxStamina((m_playerLevel - 1));

        // The sequence stays paused until the level-up popup starts hiding and
        // OnPopupLevelUIAboutToHideCallback resumes it.
        m_levelSeq.Pause();

        PopupLevelUpUI popup = (PopupLevelUpUI)m_manager.GetPopup(POPUP_TYPE.LEVEL_UP);
        popup.SetLevelUpUI(
            m_playerLevel,
            prevMaxStamina,
            curMaxStamina,
            Global.PlayerExpData.GetLevelUpGold(ParseManager.Instance.GetPlayerLevelIndex()));

        // Subscribes only on the first level-up, so multiple level-ups don't stack duplicate
        // handlers.
        if(!m_hasLeveledUp)
        {
            popup.PopupUIAboutToHideCallback += OnPopupLevelUIAboutToHideCallback;
            m_hasLeveledUp = true;
        }

        m_manager.ShowAutoPopup(popup, 2.5f);
    }

    void OnPlateRevealedCallback(GameTurnUI ui)
    {
        ui.PlayUnlockReward();
    }

    /// <summary>
    /// The bonus is half the session gold, rounded up. For example, 25 gold gives ceil(12.5) = 13.
    /// </summary>
    IEnumerator ReceiveVideoAdsCoroutine()
    {
        ShowProgressUI();

        int bonusGold = Mathf.CeilToInt(Singleton<GameSession>.Instance.GetGold() * 0.5f);
        ParseManager.Instance.SetGold(bonusGold, true);

        ParseResult r = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(r));

        // Polls once per frame until the save reports completion.
        while(!r.IsCompleted)
            yield return null;

        HideProgressUI();

        if(r.Success)
        {
            // The label only rises by the bonus when the save succeeded.
            m_goldLabel.UpdateValue(Singleton<GameSession>.Instance.GetGold() + bonusGold);
        }
    }

    /// <summary>
    /// When no video can be shown, a no-ads message appears instead, and no callback follows from
    /// this call.
    /// </summary>
    public void WatchAdsButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        if(!AdSupplyManager.Instance.ShowVideoAds("endGameZone", OnVideoAdsCallback))
        {
            m_manager.ShowNoVideoAdsMessagePopup();
        }
    }

    public void RewardButtonClicked(tk2dUIItem item)
    {
        if(m_gameTurnUI.IsLocked)
            m_manager.ShowBasicMessagePopup(Language.Get("msg_bonus_reward_locked", "Message"));
    }

    void OnPopupLevelUIAboutToHideCallback(PopupUIBase popup)
    {
        if(OnLevelUpAnimationEnded != null)
        {
            OnLevelUpAnimationEnded(this);
        }

        if(m_levelSeq != null)
        {
            m_levelSeq.Play();
        }
    }

    /// <summary>
    /// After a watched video, the gold reward starts and the ads button is greyed out so it can't
    /// be pressed again.
    /// </summary>
    void OnVideoAdsCallback(bool success)
    {
        if(success)
        {
            StartCoroutine(ReceiveVideoAdsCoroutine());
            UIUtils.SetButtonEnabled(m_adsButton, false, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
        }
        else
        {
            Debug.LogWarning("Failed to watch video");
        }
    }

    /// <summary>
    /// Back acts as confirm only while the confirm collider is enabled, so it is ignored during the
    /// exp animation.
    /// </summary>
    public override void HandleAndroidBackButton()
    {
        if(m_btnCollider.enabled)
            ConfirmButtonClicked(null);
    }
}
