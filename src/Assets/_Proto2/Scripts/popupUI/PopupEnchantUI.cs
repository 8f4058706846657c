/*
 * Runs the popup that spends one supreme spark and a gold cost to imbue a power card.
 * SetTargetCard enables only the rows whose supreme type matches a stat on the card, and sets the
 * preview and the imbue bar. EnchantButtonClicked selects a row, moves the marker, enables confirm
 * and raises OnSupremeButtonClicked. ConfirmButtonClicked checks the max imbue, the spark count
 * and the gold. If all pass, ConfirmCoroutine changes player data, saves it and, on success, plays
 * the animation, which ends by notifying the manager. m_animating blocks cancel and further
 * confirms while it plays.
 */
using UnityEngine;
using DG.Tweening;

public class PopupEnchantUI : PopupUIBase
{
    public delegate void PopupEnchantUIDelegate(PopupEnchantUI popup);
    /// <summary>
    /// Raised after each row selection, with this popup as the argument.
    /// </summary>
    public event PopupEnchantUIDelegate OnSupremeButtonClicked;

    public EnchantContentUI[] m_enchantContents;
    public EnchantStatToggleUI m_enchantStatToggleUI;
    public PowerCard m_previewCard;
    public tk2dTextMesh m_imbueCountLabel;
    public tk2dTextMesh m_maxLabel;
    public tk2dTextMesh m_instructionLabel;
    public tk2dClippedSprite m_imbueBar;
    public CardSlotGlowEffect m_cardSlotGlow;
    public tk2dBaseSprite m_select;
    public tk2dTextMesh m_priceLabel;
    public tk2dBaseSprite m_priceIcon;
    public tk2dBaseSprite m_sparkObj;
    public ParticleSystem m_sparkObjParticle;

    /// <summary>
    /// Set by EnchantButtonClicked and reset to null on each show; confirming does nothing but log
    /// while it is null.
    /// </summary>
    private EnchantContentUI m_selectedContent;
    private PowerCardData m_selectedCardData;
    /// <summary>
    /// Flipped by ToggleImbueStatClicked; when true, the stat toggle panel replaces the card's
    /// stats.
    /// </summary>
    private bool m_isShowSupremeStat;
    private bool m_animating;
    /// <summary>
    /// The last imbue bar tween; UpdateEnchantUI pauses it if it is still playing.
    /// </summary>
    private Tweener m_imbueBarTweener;
    /// <summary>
    /// Cached button state, so SetConfirmButtonEnabled acts only when the state changes.
    /// </summary>
    private bool m_isConfirmBtnEnabled;

    protected override void Awake()
    {
        base.Awake();
        m_imbueBarTweener = null;
        m_sparkObj.gameObject.SetActive(false);
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();
        // The stat view is reset only if it was on, which shows the card's stats again.
        if (m_isShowSupremeStat)
        {
            m_isShowSupremeStat = false;
            UpdateSupremeStatInfo();
        }

        // Forced to true so that the call below sees a change and really disables the button and
        // swaps the labels.
        m_isConfirmBtnEnabled = true;
        SetConfirmButtonEnabled(false);
        UpdateSparkCountLabels();
        m_select.gameObject.SetActive(false);
        m_selectedContent = null;
        m_cardSlotGlow.Reset();
    }

    /// <summary>
    /// Enabling shows the price and hides the instruction; disabling shows the instruction, unless
    /// the card is at max imbue, in which case both are hidden.
    /// </summary>
    private void SetConfirmButtonEnabled(bool value)
    {
        if (m_isConfirmBtnEnabled != value)
        {
            m_priceLabel.gameObject.SetActive(value);
            m_instructionLabel.gameObject.SetActive(!value);
            if (value)
            {
                UpdateEnchantButtonLabel();
            }
            else if (m_selectedCardData.GetIsMaxImbue())
            {
                m_instructionLabel.gameObject.SetActive(false);
            }
            UIUtils.SetButtonEnabled(m_confirmBtn, value, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
            m_isConfirmBtnEnabled = value;
        }
    }

    public void SetTargetCard(PowerCardData card)
    {
        m_selectedCardData = card;
        m_cardSlotGlow.SetFrontLightColor(card.m_color);

        // Every row is disabled first, so rows enabled for a previously shown card do not stay on.
        for (int j = 0; j < m_enchantContents.Length; j++)
        {
            m_enchantContents[j].SetIsEnabled(false);
        }

        for (int i = 0; i < card.m_statList.Count; i++)
        {
            CardStatData stat = card.m_statList[i];
            for (int j = 0; j < m_enchantContents.Length; j++)
            {
                // A row is enabled when any stat on the card has the stat type of the row's
                // supreme type; a second matching stat just enables it again.
                if (stat.GetStatType() == GameUtils.GetStatTypeBySupremeType(m_enchantContents[j].m_supremeType))
                {
                    m_enchantContents[j].SetIsEnabled(true);
                }
            }
        }

        UpdateImbueCountLabel(card);
        m_sparkObj.gameObject.SetActive(false);
        m_previewCard.SetPowerCardData(card);
        UpdateEnchantButtonLabel();
    }

    /// <summary>
    /// Refreshes the popup after an imbue; a running bar tween is paused first, so it does not
    /// drive ClipRect alongside the new one.
    /// </summary>
    public void UpdateEnchantUI()
    {
        if (m_imbueBarTweener != null && m_imbueBarTweener.IsPlaying())
        {
            m_imbueBarTweener.Pause();
        }

        m_previewCard.UpdateCardStatList();
        UpdateSupremeStatInfo();
        UpdateEnchantButtonLabel();
        UpdateSparkCountLabels();
        UpdateImbueCountLabel(m_selectedCardData, true);
    }

    /// <summary>
    /// The clip width is the imbue count divided by the max, for example 3 of 10 gives 0.3. When
    /// animated, it tweens from the current ClipRect over 0.3 seconds.
    /// </summary>
    private void UpdateImbueCountLabel(PowerCardData card, bool animated = false)
    {
        m_imbueCountLabel.text = m_selectedCardData.GetImbueCount() + " / " + m_selectedCardData.GetMaxImbueCount();
        Rect clipRect = m_imbueBar.ClipRect;
        if (!animated)
        {
            clipRect.width = (float)card.GetImbueCount() / (float)card.GetMaxImbueCount();
            m_imbueBar.ClipRect = clipRect;
        }
        else
        {
            clipRect.width = (float)m_selectedCardData.GetImbueCount() / (float)m_selectedCardData.GetMaxImbueCount();
            m_imbueBarTweener = DOTween.To(() => m_imbueBar.ClipRect, (x) => m_imbueBar.ClipRect = x, clipRect, 0.3f);
        }
    }

    public void UpdateSparkCountLabels()
    {
        for (int i = 0; i < m_enchantContents.Length; i++)
        {
            m_enchantContents[i].UpdateCountLabel();
        }
    }

    /// <summary>
    /// At max imbue, the max label replaces the price; otherwise the price turns red when gold is
    /// below the cost, for example a cost of 500 with 400 gold.
    /// </summary>
    public void UpdateEnchantButtonLabel()
    {
        if (m_selectedCardData.GetIsMaxImbue())
        {
            m_maxLabel.gameObject.SetActive(true);
            m_priceLabel.gameObject.SetActive(false);
        }
        else
        {
            m_maxLabel.gameObject.SetActive(false);
            m_priceLabel.gameObject.SetActive(true);
            m_priceLabel.text = UIUtils.ConvertToValueLabel(Global.CardBalanceData.GetImbueGold());
            if (Global.CardBalanceData.GetImbueGold() <= ParseManager.Instance.GetGold())
                m_priceLabel.color = Color.white;
            else
                m_priceLabel.color = Color.red;
        }
    }

    private void UpdateSupremeStatInfo()
    {
        if (m_isShowSupremeStat)
        {
            m_previewCard.SetCardStatVisible(false);
            m_enchantStatToggleUI.gameObject.SetActive(true);
            m_enchantStatToggleUI.UpdateStatUI(m_selectedCardData);
        }
        else
        {
            m_previewCard.SetCardStatVisible(true);
            m_enchantStatToggleUI.gameObject.SetActive(false);
        }
    }

    // Override
    protected override void UpdateUILabelsCallback()
    {
        base.UpdateUILabelsCallback();
        // Refreshes the price and its color whenever the base class updates its labels.
        UpdateEnchantButtonLabel();
    }

    public void ToggleImbueStatClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        m_isShowSupremeStat = !m_isShowSupremeStat;
        UpdateSupremeStatInfo();
    }

    public void EnchantButtonClicked(tk2dUIItem item)
    {
        AudioManager.Instance.PlaySoundEffect(Audio.POPUP_ENCHANT_SELECT, 1f);
        m_selectedContent = item.GetComponent<EnchantContentUI>();
        m_select.gameObject.SetActive(true);
        Vector3 newPos = m_select.transform.position;
        // The marker keeps its own x and takes the selected row's y.
        newPos.y = m_selectedContent.transform.position.y;
        m_select.transform.position = newPos;
        SetConfirmButtonEnabled(true);

        if (OnSupremeButtonClicked != null)
        {
            OnSupremeButtonClicked(this);
        }

        if (m_selectedContent == null)
        {
            Debug.LogWarning("Error Content Not found!");
        }
    }

    // Override
    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        base.ConfirmButtonClicked(item);
        if (m_animating) { return; }
        // The checks run in order: a row is chosen, the card is below max imbue, at least one
        // spark of that type is owned, and there is enough gold. A gold shortfall opens the gold
        // shop with the cost.
        if (m_selectedContent != null)
        {
            if (!m_selectedCardData.GetIsMaxImbue())
            {
                if (ParseManager.Instance.GetSupremeSparks(m_selectedContent.m_supremeType) > 0)
                {
                    if (ParseManager.Instance.GetGold() >= Global.CardBalanceData.GetImbueGold())
                    {
                        StartCoroutine(ConfirmCoroutine(m_selectedContent));
                    }
                    else
                    {
                        m_manager.ShowGoldShop(Global.CardBalanceData.GetImbueGold());
                    }
                }
                else
                {
                    m_manager.ShowBasicMessagePopup(Language.Get("msg_no_sup_sparks", "Message"), null, true, false);
                }
            }
            else
            {
                m_manager.ShowBasicMessagePopup(Language.Get("msg_max_imbue", "Message"), null, true, false);
            }
        }
        else
        {
            Debug.Log("NONE of the Supreme compatible with the selected card!");
        }
    }

    // Override
    public override void CancelButtonClicked(tk2dUIItem item)
    {
        if (m_animating) { return; }
        base.CancelButtonClicked(item);
    }

    /// <summary>
    /// The spark appears at the row icon, grows to 1.5 over 0.3 seconds, moves for 0.65 seconds to
    /// the card icon, then shrinks to zero. The three tweens start together and are staggered by
    /// SetDelay. The coroutine waits 0.95 seconds, then 0.3 more, so the whole sequence takes 1.25
    /// seconds.
    /// </summary>
    private System.Collections.IEnumerator PlayEnchantAnimationCoroutine()
    {
        m_animating = true;

        float scaleDuration = 0.3f;
        float moveDuration = 0.65f;
        if (m_selectedContent != null)
        {
            m_sparkObj.gameObject.SetActive(true);
            m_sparkObjParticle.Play();

            m_sparkObj.transform.localScale = Vector3.one;
            m_sparkObj.transform.position = m_selectedContent.m_supremeIcon.transform.position;
            m_sparkObj.SetSprite(m_selectedContent.m_supremeIcon.spriteId);

            m_sparkObj.transform.DOScale(1.5f, scaleDuration);
            m_sparkObj.transform.DOMove(m_previewCard.m_icon.transform.position, moveDuration).SetDelay(scaleDuration).SetEase(Ease.InOutBack);
            m_sparkObj.transform.DOScale(0f, scaleDuration).SetDelay(scaleDuration + moveDuration);
        }

        // The sound, glow and notification still run if no row is set; only the spark motion is
        // skipped.
        AudioManager.Instance.PlayLoopSound(LoopAudio.SUPREME_SPARK_MOVING, 1f);
        yield return new WaitForSeconds(scaleDuration + moveDuration);
        m_sparkObjParticle.Stop();
        AudioManager.Instance.StopLoopSound(LoopAudio.SUPREME_SPARK_MOVING, 0f);
        m_cardSlotGlow.PlayEffect();

        yield return new WaitForSeconds(scaleDuration);
        AudioManager.Instance.PlaySoundEffect(Audio.CARD_ENCHANT, 1f);
        m_manager.NotifyPopupUIUpdate(this);

        m_animating = false;
    }

    private System.Collections.IEnumerator ConfirmCoroutine(EnchantContentUI content)
    {
        m_manager.ShowProgressUI();
        // One spark of the row's type and the imbue cost are deducted before the save; then the
        // spark is applied to the card and the card is written back to the inventory.
        ParseManager.Instance.SetSupremeSparks(-1, content.m_supremeType, true);

        ParseManager.Instance.SetGold(-Global.CardBalanceData.GetImbueGold(), true);

        PowerCardFactory.ApplySupremeSpark(m_selectedCardData, content.m_supremeType);
        ParseManager.Instance.UpdateCardFromInventory(m_selectedCardData);

        // The card's new imbue count is passed to the session manager as the top imbue level.
        Singleton<SessionManager>.Instance.SetTopCardImbueLevel(m_selectedCardData.GetImbueCount());
        Singleton<SessionManager>.Instance.AddCardImbue();

        if (GuildManager.Instance.IsUserAssignedGuildCard(m_selectedCardData))
        {
            GuildManager.Instance.UpdateAssignedGuildCard(m_selectedCardData);
        }

        ParseResult parseResult = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(parseResult));

        // SaveUser runs as its own coroutine; the loop checks IsCompleted once per frame.
        while (!parseResult.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        // The animation and the analytics event happen only after a successful save.
        if (parseResult.Success)
        {
            StartCoroutine(PlayEnchantAnimationCoroutine());
            AnalyticManager.Instance.SendImbueType(content.m_supremeType);
        }
    }
}
