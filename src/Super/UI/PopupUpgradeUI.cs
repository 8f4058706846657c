/*
 * Drives the popup that levels up one power card, from showing its stats to saving the result and
 * playing the reveal effects. SetTargetCard fills the view from the card's data: upgrade bars for
 * the existing stats, locked slots for bonus and evolve stages not yet reached, and the price
 * labels. ConfirmButtonClicked checks the resources and runs ConfirmCoroutine, which charges the
 * player, applies the bar results to the stats and saves the user. On success it hands off to
 * ShowUpgradeTrailEffectsCoroutine, and NextLevelButtonClicked then resets the view for the
 * following level. m_animating is set while these coroutines run, and most button handlers return
 * early while it is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

public class PopupUpgradeUI : PopupUIBase
{
    /// <summary>
    /// Local y given to the bonus row when the card is evolved, so the evolve row can show beneath
    /// it; for cards that are not evolved the row sits at 0.
    /// </summary>
    private const float NORMAL_BONUS_OFFSET_Y = 14f;

    public PowerCard m_previewCard;

    public CardSlotGlowEffect m_cardSlotGlow;

    public tk2dBaseSprite m_nextLevelButton;
    public tk2dTextMesh m_nextLevelLabel;

    public tk2dBaseSprite m_toLevelSprite;
    public tk2dBaseSprite m_toLevelGlow;
    public tk2dTextMesh m_toLevelLabel;
    public tk2dBaseSprite m_fromLevelSprite;
    public tk2dTextMesh m_fromLevelLabel;

    public Transform m_bonusContentRoot;
    public Transform m_evolveContentRoot;
    /// <summary>
    /// Indexed together with the card's stat list: bar i shows stat i, so these bars hold the stats
    /// gained before any bonus content is used.
    /// </summary>
    public UpgradeBarUI[] m_upgradeBars;
    /// <summary>
    /// Bonus content i shows stat m_bonusStages.Length + i, the stats that come after those on the
    /// upgrade bars.
    /// </summary>
    public UpgradeBonusContentUI[] m_bonusContents;
    /// <summary>
    /// Index 0 unlocks at displayed level 30 and index 1 at max level; both are shown only for
    /// evolved cards.
    /// </summary>
    public UpgradeBonusContentUI[] m_evolveContents;
    /// <summary>
    /// Read by index in Awake for each upgrade bar, so it needs at least as many entries as
    /// m_upgradeBars.
    /// </summary>
    public float[] m_upgradeBarDurations;

    public tk2dTextMesh m_priceLabel;
    public tk2dSprite m_sparkIcon;
    public tk2dTextMesh m_sparkLabel;

    public tk2dTextMesh m_boltLabel;
    public tk2dBaseSprite m_selectedBolt;

    public float m_maxUpgradeBarLength = 295f;

    /// <summary>
    /// Runes rolled when an upgrade reaches displayed level 30 or max level; null otherwise, which
    /// tells the trail coroutine whether to open the rune selection popup.
    /// </summary>
    private List<RuneData> m_runeList;
    /// <summary>
    /// Slot returned by EvolveCard for the first rolled rune; it is cleared again after a
    /// successful save and passed to the rune popup.
    /// </summary>
    private int m_runeIndex;
    private PowerCardData m_targetCardData;
    /// <summary>
    /// Stage levels still ahead of the card, consumed in order first by locked upgrade bars and
    /// then by bonus contents in SetTargetCard.
    /// </summary>
    private Queue<int> m_evoQueue;
    /// <summary>
    /// True while a level-up coroutine runs; confirm, cancel, next-level and bolt input are ignored
    /// during that time.
    /// </summary>
    private bool m_animating;
    /// <summary>
    /// When set, the bars are pushed to their maximum and the next confirm spends one bolt spark.
    /// </summary>
    private bool m_isBoltSparkSelected;

    protected override void Awake()
    {
        base.Awake();

        m_targetCardData = null;
        m_evoQueue = new Queue<int>(4);

        // Each bar gets the same maximum length but its own fill duration.
        for (int i = 0; i < m_upgradeBars.Length; i++)
        {
            m_upgradeBars[i].InitUpgradeBar(m_maxUpgradeBarLength, m_upgradeBarDurations[i]);
        }
    }

    /// <summary>
    /// Returns the popup to its pre-upgrade state each time it opens: confirm visible, next-level
    /// hidden, glows off, bolt deselected.
    /// </summary>
    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();

        m_confirmBtn.gameObject.SetActive(true);
        m_nextLevelButton.gameObject.SetActive(false);

        m_cardSlotGlow.Reset();
        UIUtils.SetSpriteOpacity(m_toLevelGlow, 0f);

        m_animating = false;

        UpdateBoltSparkSelection(false);
    }

    /// <summary>
    /// Card levels are zero-based, so the labels show m_level + 1 as the current level and m_level
    /// + 2 as the target; a card at m_level 4 reads "5" to "6".
    /// </summary>
    public void SetTargetCard(PowerCardData card)
    {
        m_targetCardData = card;

        UpdatePowerCard();
        m_cardSlotGlow.SetFrontLightColor(card.m_color);

        m_fromLevelLabel.text = ((int)card.m_level + 1).ToString();
        m_toLevelLabel.text = ((int)card.m_level + 2).ToString();

        // Built before the bar loop because locked bars dequeue from it, and whatever remains is
        // consumed by the bonus loop below.
        UpdateEvolutionQueue((int)card.m_level + 1);

        // update upgrade bars
        for (int i = 0; i < m_upgradeBars.Length; i++)
        {
            // Bars beyond the card's current stat count are locked and labelled with the next
            // stage level at which a stat would be gained.
            if (i < card.m_statList.Count)
            {
                Vector2 incRange = PowerCardFactory.GetIncrementRange(card.m_rarity, (int)card.m_level, card.m_statList[i].GetStatType());
                m_upgradeBars[i].SetStat(card.m_statList[i], incRange);
                m_upgradeBars[i].StartUpgradeBar();
            }
            else
            {
                int nextEvo = m_evoQueue.Dequeue();
                m_upgradeBars[i].Lock(nextEvo);
            }
        }

        // Runs before the bonus loop so the layout and active states are set first; the loop then
        // fills, locks or hides each content.
        UpdateBonusContentType();

        for (int i = 0; i < m_bonusContents.Length; i++)
        {
            // With three bonus stages, bonus content 0 shows stat index 3, the first stat past the
            // upgrade bars.
            int statIndex = Global.CardBalanceData.m_bonusStages.Length + i;
            if (statIndex < card.m_statList.Count)
            {
                m_bonusContents[i].SetStat(card.m_statList[statIndex]);
            }
            else if (m_evoQueue.Count > 0)
            {
                m_bonusContents[i].gameObject.SetActive(true);
                int evoLevel = m_evoQueue.Dequeue();

                // The evolve stage slot shows as unlocked once the card is past level 20, and as
                // locked with its level before that.
                if (evoLevel == Global.CardBalanceData.m_evolveLevel)
                {
                    if (card.GetIsExceededLevel20())
                    {
                        m_bonusContents[i].UnlockLastContent(false);
                    }
                    else
                    {
                        m_bonusContents[i].Lock(evoLevel);
                    }
                }
                else
                {
                    m_bonusContents[i].Lock(evoLevel);
                }
            }
            else
            {
                m_bonusContents[i].gameObject.SetActive(false);
            }
        }

        // The two evolve slots are updated only for evolved cards; otherwise
        // UpdateBonusContentType has hidden their root.
        if (card.GetIsCardEvolved())
        {
            if ((int)card.m_level + 1 >= 30)
            {
                m_evolveContents[0].UnlockEvolvedContent(false);
            }
            else
            {
                m_evolveContents[0].Lock(30);
            }

            if (card.GetIsMaxLevel())
            {
                m_evolveContents[1].UnlockEvolvedContent(false);
            }
            else
            {
                m_evolveContents[1].Lock(40);
            }
        }

        UpdateRequirementLabels();
    }

    private void UpdatePowerCard()
    {
        if (m_targetCardData != null)
        {
            m_previewCard.SetPowerCardData(m_targetCardData);
        }
        else
        {
            Debug.LogWarning("Power Card Data is NULL!");
        }
    }

    /// <summary>
    /// Swaps confirm for the next-level button after a successful save, and labels it "done" when
    /// no further upgrade follows from this screen.
    /// </summary>
    private void UpgradeSuccess()
    {
        m_nextLevelButton.gameObject.SetActive(true);
        m_confirmBtn.gameObject.SetActive(false);

        // The same test NextLevelButtonClicked uses to close the popup instead of advancing.
        if (m_targetCardData.GetIsMaxLevel() || (m_targetCardData.GetIsEvolveLevel() && !m_targetCardData.GetIsCardEvolved()))
        {
            m_nextLevelLabel.text = Language.Get("ui_done", "Common");
        }
        else
        {
            m_nextLevelLabel.text = Language.Get("ui_next_level", "Common");
        }

        m_boltLabel.text = ParseManager.Instance.GetBoltSpark().ToString();
    }

    /// <summary>
    /// Lays out the bonus row by rarity and toggles the evolve row for evolved cards.
    /// </summary>
    private void UpdateBonusContentType()
    {
        // Common and rare cards use only two bonus slots, sized and placed exactly on the two
        // evolve slots; the rest are hidden.
        if (m_targetCardData.m_rarity == POWER_CARD_RARITY.COMMON || m_targetCardData.m_rarity == POWER_CARD_RARITY.RARE)
        {
            for (int i = 0; i < m_bonusContents.Length; i++)
            {
                if (i < 2)
                {
                    m_bonusContents[i].SetContentWidth(m_evolveContents[0].GetContentWidth());
                }
                else
                {
                    m_bonusContents[i].gameObject.SetActive(false);
                }
            }

            m_bonusContents[0].transform.localPosition = m_evolveContents[0].transform.localPosition;
            m_bonusContents[1].transform.localPosition = m_evolveContents[1].transform.localPosition;
        }
        else
        {
            // Other rarities spread every bonus slot 160 units apart starting at -160, so three
            // slots sit at -160, 0 and 160, each 154 wide.
            float posX = -160f;
            float stepX = 160f;

            for (int i = 0; i < m_bonusContents.Length; i++)
            {
                m_bonusContents[i].gameObject.SetActive(true);
                m_bonusContents[i].SetContentWidth(154f);

                Vector3 contentPos = m_bonusContents[i].transform.localPosition;
                contentPos.x = posX;
                m_bonusContents[i].transform.localPosition = contentPos;

                posX += stepX;
            }
        }

        if (m_targetCardData.GetIsCardEvolved())
        {
            Vector3 contentRootPos = m_bonusContentRoot.localPosition;
            contentRootPos.y = NORMAL_BONUS_OFFSET_Y;
            m_bonusContentRoot.localPosition = contentRootPos;

            m_evolveContentRoot.gameObject.SetActive(true);
        }
        else
        {
            Vector3 contentRootPos = m_bonusContentRoot.localPosition;
            contentRootPos.y = 0f;
            m_bonusContentRoot.localPosition = contentRootPos;

            m_evolveContentRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called after a successful level-up to play the unlock animation on whatever the new level
    /// revealed.
    /// </summary>
    private void UpdateNewCardStatContent()
    {
        // update new stat
        if (Global.CardBalanceData.IsCardReadyToGainBonus((int)m_targetCardData.m_level + 1))
        {
            // EvolvePowerCardData has already appended the new stat, so it is the last entry in
            // the list.
            int newStatIndex = m_targetCardData.m_statList.Count - 1;

            // Stats up to the number of bonus stages live on upgrade bars; later ones map to bonus
            // contents, so with three stages a new stat at index 3 lands on bonus content 0.
            if (m_targetCardData.m_statList.Count <= Global.CardBalanceData.m_bonusStages.Length)
            {
                m_upgradeBars[newStatIndex].UnlockNewStat(m_targetCardData.m_statList[newStatIndex]);
            }
            else
            {
                int bonusContentIndex = newStatIndex - Global.CardBalanceData.m_bonusStages.Length;
                m_bonusContents[bonusContentIndex].UnlockNewStat(m_targetCardData.m_statList[newStatIndex]);
            }
        }

        if (m_targetCardData.GetIsEvolveLevel())
        {
            // The evolve slot follows the bonus stats in the bonus row, so its index is the count
            // of stats already placed there.
            int evoContentIndex = m_targetCardData.m_statList.Count - Global.CardBalanceData.m_bonusStages.Length;
            m_bonusContents[evoContentIndex].UnlockLastContent(true);
        }

        if ((int)m_targetCardData.m_level + 1 == 30)
        {
            m_evolveContents[0].UnlockEvolvedContent(true);
        }

        if (m_targetCardData.GetIsMaxLevel())
        {
            m_evolveContents[1].UnlockEvolvedContent(true);
        }
    }

    protected override void UpdateUILabelsCallback()
    {
        base.UpdateUILabelsCallback();

        UpdateRequirementLabels();
    }

    /// <summary>
    /// Refreshes the gold, spark and bolt labels for the card's current level, colouring each cost
    /// red when the player owns less than it.
    /// </summary>
    public void UpdateRequirementLabels()
    {
        int goldPrice, smallPrice, bigPrice;

        PowerCardFactory.GetLevelUpResources(m_targetCardData.m_rarity, (int)m_targetCardData.m_level, out goldPrice, out smallPrice, out bigPrice);
        if (goldPrice <= ParseManager.Instance.GetGold())
        {
            m_priceLabel.color = Color.white;
        }
        else
        {
            m_priceLabel.color = Color.red;
        }

        // When any spark is needed the gold label moves left to -150 to make room for the spark
        // icon; with gold only it is centred at -40.
        if (smallPrice > 0 || bigPrice > 0)
        {
            Vector3 pricePos = m_priceLabel.transform.parent.localPosition;
            pricePos.x = -150f;
            m_priceLabel.transform.parent.localPosition = pricePos;

            m_priceLabel.text = UIUtils.ConvertToValueLabel(goldPrice);

            // Small sparks are checked first, so when both costs are positive only the small spark
            // cost is shown.
            if (smallPrice > 0)
            {
                int playerSparkCount = ParseManager.Instance.GetSmallColorSparks(m_targetCardData.m_color);

                m_sparkIcon.SetSprite(TileSmallSpark.GetSpriteName(m_targetCardData.m_color));
                // Shown as cost followed by the amount owned in brackets, for example "3(5)".
                m_sparkLabel.text = smallPrice.ToString() + "(" + playerSparkCount.ToString() + ")";

                if (smallPrice <= playerSparkCount)
                {
                    m_sparkLabel.color = Color.white;
                }
                else
                {
                    m_sparkLabel.color = Color.red;
                }
            }
            else if (bigPrice > 0)
            {
                int playerSparkCount = ParseManager.Instance.GetBigColorSparks(m_targetCardData.m_color);

                m_sparkIcon.SetSprite(TileBigSpark.GetSpriteName(m_targetCardData.m_color));
                m_sparkLabel.text = bigPrice.ToString() + "(" + playerSparkCount.ToString() + ")";

                if (bigPrice <= playerSparkCount)
                {
                    m_sparkLabel.color = Color.white;
                }
                else
                {
                    m_sparkLabel.color = Color.red;
                }
            }

            UIUtils.SetSpriteOpacity(m_sparkIcon, 1f);
            UIUtils.SetLabelOpacity(m_sparkLabel, 1f);

            m_sparkIcon.gameObject.SetActive(true);
        }
        else
        {
            m_sparkIcon.gameObject.SetActive(false);

            Vector3 pricePos = m_priceLabel.transform.parent.localPosition;
            pricePos.x = -40f;
            m_priceLabel.transform.parent.localPosition = pricePos;

            m_priceLabel.text = UIUtils.ConvertToValueLabel(goldPrice);
        }

        m_boltLabel.text = ParseManager.Instance.GetBoltSpark().ToString();
    }

    /// <summary>
    /// Stages at or below the given displayed level are skipped; the evolve level is always added
    /// last, so the queue is never empty after this call.
    /// </summary>
    private void UpdateEvolutionQueue(int cardLevel)
    {
        m_evoQueue.Clear();

        int[] bonusStages = Global.CardBalanceData.m_bonusStages;

        for (int i = 0; i < bonusStages.Length; i++)
        {
            if (cardLevel < bonusStages[i])
            {
                m_evoQueue.Enqueue(bonusStages[i]);
            }
        }

        m_evoQueue.Enqueue(Global.CardBalanceData.m_evolveLevel);
    }

    /// <summary>
    /// Opens the evolve popup in rune selection view with the rolled runes and listens for it
    /// closing.
    /// </summary>
    private void ShowSelectRunePopup()
    {
        PopupCardEvolveUI cardEvolvePopup = (PopupCardEvolveUI)m_manager.GetPopup(POPUP_TYPE.CARD_EVOLVE);

        cardEvolvePopup.SetSelectRunePopup(m_targetCardData, m_runeIndex, m_runeList);
        cardEvolvePopup.SetCardEvolveView(CARD_EVOLVE_VIEW_TYPE.RUNE_SELECT);
        // Subscribed here and removed in EvolvePopupAboutToHide, so the handler runs once per rune
        // popup.
        cardEvolvePopup.PopupUIAboutToHideCallback += EvolvePopupAboutToHide;
        m_manager.ShowPopup(cardEvolvePopup);
    }

    private void UpdateBoltSparkSelection(bool selected)
    {
        m_isBoltSparkSelected = selected;
        m_selectedBolt.gameObject.SetActive(m_isBoltSparkSelected);
    }

    /// <summary>
    /// Refreshes the preview card after the rune popup closes, since the rune choice changes the
    /// card's data.
    /// </summary>
    private void EvolvePopupAboutToHide(PopupUIBase popup)
    {
        if (popup.PopupUIType == POPUP_TYPE.CARD_EVOLVE)
        {
            UpdatePowerCard();
        }

        popup.PopupUIAboutToHideCallback -= EvolvePopupAboutToHide;
    }

    /// <summary>
    /// Toggles the bolt boost, which drives every bar to its maximum roll or returns it to its
    /// previous value.
    /// </summary>
    public void BoltSparkButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        // Ignored after a successful upgrade until the next level is started, since the bars are
        // already stopped.
        if (m_animating || m_nextLevelButton.gameObject.activeSelf)
        {
            return;
        }

        // Nothing happens when the player has no bolt sparks, so the boost cannot be turned on
        // without one.
        if (ParseManager.Instance.GetBoltSpark() > 0)
        {
            UpdateBoltSparkSelection(!m_isBoltSparkSelected);

            for (int i = 0; i < m_upgradeBars.Length; i++)
            {
                if (m_isBoltSparkSelected)
                {
                    m_upgradeBars[i].SetToMax();
                }
                else
                {
                    m_upgradeBars[i].RevertToPrevious();
                }
            }
        }
    }

    /// <summary>
    /// Advances to the next level: refreshes costs, clears the bolt boost, animates the level
    /// numbers and restores the confirm button.
    /// </summary>
    public void NextLevelButtonClicked(tk2dUIItem item)
    {
        if (m_animating)
        {
            return;
        }

        // At max level, or at the evolve level before the card has evolved, the button acts as
        // "done" and closes the popup.
        if (m_targetCardData.GetIsMaxLevel() || (m_targetCardData.GetIsEvolveLevel() && !m_targetCardData.GetIsCardEvolved()))
        {
            CancelButtonClicked(item);
            return;
        }

        ButtonClicked(item);

        UpdateRequirementLabels();
        UpdateBoltSparkSelection(false);
        
        StartCoroutine(ShowNextLevelEffectCoroutine((int)m_targetCardData.m_level));

        m_nextLevelButton.gameObject.SetActive(false);
        m_confirmBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// Checks the sparks first and then the gold, and starts ConfirmCoroutine only when the player
    /// has enough of both.
    /// </summary>
    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        if (m_animating)
        {
            return;
        }

        ButtonDown(item);

        base.ConfirmButtonClicked(item);

        if (m_targetCardData != null)
        {
            int gold, small, big;

            PowerCardFactory.GetLevelUpResources(m_targetCardData.m_rarity, (int)m_targetCardData.m_level, out gold, out small, out big);

            if (ParseManager.Instance.GetSmallColorSparks(m_targetCardData.m_color) >= small &&
                ParseManager.Instance.GetBigColorSparks(m_targetCardData.m_color) >= big)
            {
                if (ParseManager.Instance.GetGold() >= gold)
                {
                    StartCoroutine(ConfirmCoroutine(gold, small, big));
                }
                else
                {
                    // Missing gold opens the gold shop with the required amount; missing sparks
                    // only shows a message.
                    m_manager.ShowGoldShop(gold);
                }
            }
            else
            {
                // When both kinds of spark are short, the big spark message is the one shown.
                if (big > 0)
                {
                    m_manager.ShowBasicMessagePopup(Language.Get("msg_no_big_sparks", "Message"));
                }
                else
                {
                    m_manager.ShowBasicMessagePopup(Language.Get("msg_no_small_sparks", "Message"));
                }
            }
        }
        else
        {
            m_manager.HidePopup();
        }
    }

    /// <summary>
    /// Clears the target card and pauses every bar so they stop rolling while the popup is hidden.
    /// </summary>
    public override void CancelButtonClicked(tk2dUIItem item)
    {
        if (m_animating)
        {
            return;
        }

        m_targetCardData = null;

        for (int i = 0; i < m_upgradeBars.Length; i++)
        {
            m_upgradeBars[i].PauseUpgradeBar();
        }

        base.CancelButtonClicked(item);
    }

    /// <summary>
    /// Slides the current level number out to the left and the target number into its place, then
    /// brings a new target number in from the right.
    /// </summary>
    private IEnumerator ShowNextLevelEffectCoroutine(int upgradedLevel)
    {
        m_animating = true;

        // The argument is the zero-based level after the upgrade, so adding one gives the
        // displayed level; for m_level 4 it becomes 5, and the labels end as "5" and "6".
        upgradedLevel++;

        Vector3 fromPos = m_fromLevelSprite.transform.localPosition;
        Vector3 toPos = m_toLevelSprite.transform.localPosition;

        DOTweenUtils.FadeOut(m_fromLevelSprite, 0.3f, true, 0f, Ease.OutQuad);
        m_fromLevelSprite.transform.DOLocalMoveX(-200f, 0.3f).SetRelative();

        m_toLevelSprite.transform.DOLocalMove(fromPos, 0.3f).SetEase(Ease.InOutQuart);
        m_toLevelSprite.transform.DOScale(1.8f, 0.15f).SetEase(Ease.InQuart);
        m_toLevelSprite.transform.DOScale(1f, 0.15f).SetDelay(0.15f).SetEase(Ease.OutQuart);

        yield return new WaitForSeconds(0.3f);

        DOTweenUtils.FadeOut(m_toLevelGlow, 0.3f, false, 0f, Ease.OutQuad);

        m_fromLevelLabel.text = (upgradedLevel + 1).ToString();
        Vector3 pos = toPos;
        pos.x += 200f;
        m_fromLevelSprite.transform.localPosition = pos;

        DOTweenUtils.FadeIn(m_fromLevelSprite, 0.3f, true, 1f);
        m_fromLevelSprite.transform.DOLocalMoveX(-200f, 0.3f).SetRelative();

        yield return new WaitForSeconds(0.3f);

        m_toLevelLabel.text = m_fromLevelLabel.text;
        m_fromLevelLabel.text = upgradedLevel.ToString();

        // Both sprites go back to their starting positions so the next animation starts from the
        // same layout.
        m_fromLevelSprite.transform.localPosition = fromPos;
        m_toLevelSprite.transform.localPosition = toPos;

        // Rebuilds every bar, lock and price for the new level; it also rewrites both level labels
        // with the same values.
        SetTargetCard(m_targetCardData);

        m_animating = false;
    }

    /// <summary>
    /// Plays the trail particles from the first count bars, then reveals the new content and
    /// notifies the manager.
    /// </summary>
    private IEnumerator ShowUpgradeTrailEffectsCoroutine(int count)
    {
        m_animating = true;

        float duration = 0f;
        float passed = 0f;

        for (int i = 0; i < count; i++)
        {
            duration = m_upgradeBars[i].ShowTrailParticle(m_previewCard.m_icon.transform.position);
            AudioManager.Instance.PlaySoundEffect(Audio.CARD_UPGRADE_TRAIL);

            // Trails start 0.12 s apart but 0.1 s is counted per bar; with three bars and a last
            // duration of 0.8 s, passed is 0.3 and a further 0.5 s is waited.
            passed += 0.1f;
            yield return new WaitForSeconds(0.12f);
        }

        if (passed < duration)
        {
            yield return new WaitForSeconds(duration - passed);
        }

        m_cardSlotGlow.PlayEffect();

        UpdateNewCardStatContent();
        UpdatePowerCard();

        DOTweenUtils.FadeIn(m_toLevelGlow, 0.3f, false, 1f);

        // play success sfx
        AudioManager.Instance.PlaySoundEffect(Audio.CARD_UPGRADE);

        // update card item ui
        m_manager.NotifyPopupUIUpdate(this);

        m_animating = false;

        // Only the level-30 and max-level upgrades roll runes, so only those open the rune popup
        // after the effects.
        if (m_runeList != null)
        {
            ShowSelectRunePopup();
        }
    }

    /// <summary>
    /// Applies one level-up: charges the resources, adds the bar results to the stats, gains a
    /// bonus stat or evolves the card when due, then saves the user.
    /// </summary>
    private IEnumerator ConfirmCoroutine(int gold, int smallSparks, int bigSparks)
    {
        m_manager.ShowProgressUI();

        ParseManager.Instance.SetGold(-gold, true);
        ParseManager.Instance.SetSmallColorSparks(-smallSparks, m_targetCardData.m_color, true);
        ParseManager.Instance.SetBigColorSparks(-bigSparks, m_targetCardData.m_color, true);

        // Incremented before the checks below, so each later use of m_level + 1 refers to the new
        // displayed level.
        m_targetCardData.m_level++;

        if (m_isBoltSparkSelected)
        {
            ParseManager.Instance.SetBoltSpark(-1, true);
            AnalyticManager.Instance.SendUpgradeCardWithBolt((int)m_targetCardData.m_level + 1);
        }

        int totalUpgradeCount = 0;

        for (int i = 0; i < m_upgradeBars.Length; i++)
        {
            // Stopping a bar returns the amount it rolled; each stat gains that much, and every
            // bar with a positive roll counts toward the trail count.
            int upgradeCount = m_upgradeBars[i].StopUpgradeBar();

            if (upgradeCount > 0)
            {
                totalUpgradeCount++;

                int newStatValue = m_targetCardData.m_statList[i].GetBaseValue() + upgradeCount;
                m_targetCardData.m_statList[i].SetBaseValue(newStatValue);
            }
        }

        AudioManager.Instance.PlaySoundEffect(Audio.CARD_UPGRADE_START);

        yield return new WaitForSeconds(1f);

        // A stage level reached here appends a new stat through EvolvePowerCardData, which
        // UpdateNewCardStatContent then reveals.
        if (Global.CardBalanceData.IsCardReadyToGainBonus((int)m_targetCardData.m_level + 1))
        {
            PowerCardFactory.EvolvePowerCardData(m_targetCardData);
        }

        SessionManager.Instance.SetTopCardLevel((int)m_targetCardData.m_level);
        SessionManager.Instance.AddCardUpgrade();

        // Reaching displayed level 30 or max level rolls three runes and applies the first one to
        // the card.
        if ((int)m_targetCardData.m_level + 1 == 30 || m_targetCardData.GetIsMaxLevel())
        {
            m_runeList = Global.CardBalanceData.GetRandomRuneDataList(m_targetCardData, 3);
            m_runeIndex = m_targetCardData.EvolveCard(m_runeList[0]);
        }
        else
        {
            m_runeList = null;
        }

        // The inventory copy is updated before the save, and a card assigned to the guild is
        // updated there as well.
        ParseManager.Instance.UpdateCardFromInventory(m_targetCardData);

        if (GuildManager.Instance.IsUserAssignedGuildCard(m_targetCardData))
        {
            GuildManager.Instance.UpdateAssignedGuildCard(m_targetCardData);
        }

        ParseResult result = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(result));

        // Waits frame by frame until the save reports that it has completed.
        while (!result.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        // On failure only the progress UI is hidden; the success view and trail effects are
        // skipped.
        if (result.Success)
        {
            if (m_runeList != null)
            {
                // Clears the rune slot that EvolveCard filled, leaving the choice to the rune
                // selection popup.
                m_targetCardData.SetRuneData(null, m_runeIndex);
            }

            UpgradeSuccess();
            StartCoroutine(ShowUpgradeTrailEffectsCoroutine(totalUpgradeCount));
        }
    }
}
