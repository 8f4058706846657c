/*
 * Runs the card evolve popup in two views: a main view that lists the gold, big spark and bolt
 * costs for the target card's rarity, and a rune select view that offers new runes.
 * SetTargetPowerCard must be called first to load the costs and fill the requirement icons.
 * EvolveButtonClicked then checks each cost against the player's balances and starts
 * EvolveCardCoroutine, which spends the costs, evolves the card, saves, and plays
 * PlayEvolveCardAnimation, which ends in the rune view. Picking a rune through RuneButtonDown
 * enables the confirm button, and ConfirmRuneCoroutine stores the rune, saves and closes the
 * popup. While animations play, m_isAnimating and disabled input block the buttons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class PopupCardEvolveUI : PopupUIBase
{
    public PowerCard m_previewCard;
    public SequentialLightEffect m_leftSeqLight;
    public SequentialLightEffect m_rightSeqLight;
    public tk2dTextMesh m_titleLabel;

    public GameObject m_evolveContentRoot;
    public tk2dTextMesh m_goldLabel;
    public RewardIcon[] m_reqIcons;
    public tk2dBaseSprite[] m_animReqIcons;
    public ParticleSystem m_animReqIconParticle;

    public ParticleSystem m_shineParticle;
    public ParticleSystem m_shakeParticle;   

    public GameObject m_runeContentRoot;
    public RuneContentUI[] m_runeContents;
    public tk2dBaseSprite m_runeSelectSprite;
    public tk2dUIItem m_confirmButton;
    public tk2dTextMesh m_confirmButtonLabel;

    /// <summary>
    /// Which view is showing; CancelButtonClicked reads it to decide between closing directly and
    /// asking first.
    /// </summary>
    CARD_EVOLVE_VIEW_TYPE m_view;
    PowerCardData m_targetCard;
    /// <summary>
    /// Slot on the target card that the chosen rune is written to; it is set by SetSelectRunePopup
    /// or from the value EvolveCard returns.
    /// </summary>
    int m_runeIndex;
    /// <summary>
    /// Costs for the target card's rarity, filled by SetTargetPowerCard; m_reqOtherSparks is
    /// charged once for every color other than the card's own.
    /// </summary>
    int m_reqGold, m_reqCoreSparks, m_reqOtherSparks, m_reqBolts;
    /// <summary>
    /// Rune entry the player tapped; it stays null until a rune is picked, and while it is null the
    /// confirm button stays disabled.
    /// </summary>
    RuneContentUI m_selectedRuneContent;
    /// <summary>
    /// True while an evolve or confirm animation runs; the button handlers return early while it is
    /// set.
    /// </summary>
    bool m_isAnimating;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();

        m_leftSeqLight.PlayEffect();
        m_rightSeqLight.PlayEffect();     
   
        // Parks each flying icon on top of its matching requirement icon and hides it, so the
        // evolve animation starts from where the cost icons are drawn.
        for(int i = 0; i < m_animReqIcons.Length; i++)
        {
            m_animReqIcons[i].transform.position = m_reqIcons[i].m_icon.transform.position;
            m_animReqIcons[i].scale = m_reqIcons[i].m_icon.scale;

            m_animReqIconParticle.gameObject.SetActive(false);
            m_animReqIcons[i].gameObject.SetActive(false);
        }

        // Clears any earlier rune pick so the confirm button starts disabled each time the popup
        // opens.
        m_selectedRuneContent = null;
        m_runeSelectSprite.gameObject.SetActive(false);
        UpdateConfirmButton();
    }

    public override void PopupAboutToHide()
    {
        base.PopupAboutToHide();

        m_leftSeqLight.StopEffect();
        m_rightSeqLight.StopEffect();
    }

    protected override void UpdateUILabelsCallback()
    {
        base.UpdateUILabelsCallback();
        
        // Recolors the gold cost whenever the labels refresh, since the player's gold may have
        // changed after the cost was set.
        UpdateGoldRequiredLabelColor();
    }

    public void SetTargetPowerCard(PowerCardData card)
    {
        m_targetCard = card;
        m_previewCard.SetPowerCardData(card);

        // Fills the four cost fields from the balance table for the card's rarity; everything
        // below reads them.
        Global.CardBalanceData.GetEvolveRequirements(card.m_rarity, out m_reqGold, out m_reqCoreSparks, out m_reqOtherSparks, out m_reqBolts);

        m_goldLabel.text = UIUtils.ConvertToValueLabel(m_reqGold);
        UpdateGoldRequiredLabelColor();

        // Slot 0 shows the card's own color. The label reads required then owned, e.g. "3(5)", and
        // turns red when owned is below required.
        int coreSpark = ParseManager.Instance.GetBigColorSparks(card.m_color);
        m_reqIcons[0].SetBigSparkIcon(m_reqCoreSparks, card.m_color);
        m_reqIcons[0].m_label.text = string.Format("{0}({1})", m_reqCoreSparks, coreSpark);
        if(coreSpark < m_reqCoreSparks)   m_reqIcons[0].m_label.color = Color.red;
        else                        m_reqIcons[0].m_label.color = Color.white;

        // Next free icon slot. Other colors and bolts are packed after slot 0, so the active icons
        // form a prefix of m_reqIcons; the animation loops rely on this when they stop at the
        // first inactive icon.
        int otherReqIndex = 1;
        if(m_reqOtherSparks > 0)
        {
            // Walks the five color values and skips the card's own, so when the card's color is
            // among them, slots 1 to 4 are used.
            for(int i = 0; i < 5; i++)
            {
                POWER_CARD_COLOR color = (POWER_CARD_COLOR)i;
                if(color != card.m_color)
                {
                    int otherSpark = ParseManager.Instance.GetBigColorSparks(color);
                    m_reqIcons[otherReqIndex].gameObject.SetActive(true);
                    m_reqIcons[otherReqIndex].SetBigSparkIcon(m_reqOtherSparks, color);
                    m_reqIcons[otherReqIndex].m_label.text = string.Format("{0}({1})", m_reqOtherSparks, otherSpark);
                    if(otherSpark < m_reqOtherSparks)   m_reqIcons[otherReqIndex].m_label.color = Color.red;
                    else                                m_reqIcons[otherReqIndex].m_label.color = Color.white;
                    otherReqIndex++;
                }
            }
        }

        // Bolts take the next slot after the colors, e.g. slot 5 when four other colors were
        // placed, otherwise slot 1.
        if(m_reqBolts > 0)
        {
            int bolt = ParseManager.Instance.GetBoltSpark();
            m_reqIcons[otherReqIndex].gameObject.SetActive(true);
            m_reqIcons[otherReqIndex].SetBoltSparkIcon(m_reqBolts);
            m_reqIcons[otherReqIndex].m_label.text = string.Format("{0}({1})", m_reqBolts, bolt);
            if(bolt < m_reqBolts)       m_reqIcons[otherReqIndex].m_label.color = Color.red;
            else                        m_reqIcons[otherReqIndex].m_label.color = Color.white;
            otherReqIndex++;
        }

        // Hides trailing slots left over from a card that had more requirements.
        for(int i = otherReqIndex; i < m_reqIcons.Length; i++)
            m_reqIcons[i].gameObject.SetActive(false);

        m_selectedRuneContent = null;
        m_runeSelectSprite.gameObject.SetActive(false);
        UpdateConfirmButton();

        SetCardEvolveView(CARD_EVOLVE_VIEW_TYPE.MAIN);
    }

    /// <summary>
    /// Prepares the rune view for an existing card and slot without loading costs or switching the
    /// view; the caller chooses the view.
    /// </summary>
    public void SetSelectRunePopup(PowerCardData card, int runeIndex, List<RuneData> runeList)
    {
        m_previewCard.SetPowerCardData(card);
        m_targetCard = card;
        m_runeIndex = runeIndex;
        SetRuneContents(runeList, card);
    }

    public void SetCardEvolveView(CARD_EVOLVE_VIEW_TYPE view)
    {
        m_view = view;   
        
        switch(view)
        {
        case CARD_EVOLVE_VIEW_TYPE.MAIN:
            m_evolveContentRoot.SetActive(true);
            m_runeContentRoot.SetActive(false);
            m_titleLabel.text = Language.Get("ui_evolve", "Common");
            break;
        case CARD_EVOLVE_VIEW_TYPE.RUNE_SELECT:
            m_evolveContentRoot.SetActive(false);
            m_runeContentRoot.SetActive(true);
            m_titleLabel.text = Language.Get("ui_rune", "Common");
            break;
        }        
    }

    void UpdateGoldRequiredLabelColor()
    {
        // Red marks a gold shortfall; the same check is repeated at click time in
        // EvolveButtonClicked.
        if(ParseManager.Instance.GetGold() < m_reqGold)
            m_goldLabel.color = Color.red;
        else
            m_goldLabel.color = Color.white;
    }

    void UpdateConfirmButton()
    {
        // The button stays disabled until RuneButtonDown records a pick.
        if(m_selectedRuneContent == null)
        {
            m_confirmButtonLabel.text = Language.Get("ui_select_rune", "Common");
            UIUtils.SetButtonEnabled(m_confirmButton, false, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
        }
        else
        {
            m_confirmButtonLabel.text = Language.Get("ui_confirm", "Common");
            UIUtils.SetButtonEnabled(m_confirmButton, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
        }
    }

    void SetRuneContents(List<RuneData> runeList, PowerCardData card)
    {
        // Fills one rune entry per list item, so the list can be no longer than m_runeContents;
        // entries past the end of the list keep their old data.
        for(int i = 0; i < runeList.Count; i++)
        {
            m_runeContents[i].SetRuneData(runeList[i], card);
            m_runeContents[i].ResetRuneIcon();
        }
    }

    /// <summary>
    /// Checks the costs in the order core sparks, other colors, bolts, gold, and reports only the
    /// first one that falls short; the same missing-spark message covers both spark checks.
    /// </summary>
    public void EvolveButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        if(m_isAnimating)
            return;

        // 큰 문양 체크

        int coreSpark = ParseManager.Instance.GetBigColorSparks(m_targetCard.m_color);
        if(coreSpark >= m_reqCoreSparks)
        {
            bool allHaveSparks = true;
            if(m_reqOtherSparks > 0)
            {
                for(int i = 0; i < 5; i++)
                {
                    POWER_CARD_COLOR color = (POWER_CARD_COLOR)i;
                    if(color != m_targetCard.m_color)
                    {
                        int otherSpark = ParseManager.Instance.GetBigColorSparks(color);
                        if(otherSpark < m_reqOtherSparks)
                        {
                            allHaveSparks = false;
                            break;
                        }
                    }
                }
            }

            if(allHaveSparks)
            {
                // 볼트 체크

                if(ParseManager.Instance.GetBoltSpark() >= m_reqBolts)
                {
                    // 골드 체크
                    if(ParseManager.Instance.GetGold() >= m_reqGold)
                    {
                        StartCoroutine(EvolveCardCoroutine());
                    }
                    else
                    {
                        // Opens the gold shop with the shortfall; for example, 5000 required and
                        // 3200 held gives 1800.
                        m_manager.ShowGoldShop(m_reqGold - ParseManager.Instance.GetGold());
                    }
                }
                else
                {
                    m_manager.ShowBasicMessagePopup(Language.Get("msg_no_bolts", "Message"), null);
                }
            }
            else
            {
                m_manager.ShowBasicMessagePopup(Language.Get("msg_no_big_sparks", "Message"), null);
            }
        }
        else
        {
            m_manager.ShowBasicMessagePopup(Language.Get("msg_no_big_sparks", "Message"), null);
        }
    }

    /// <summary>
    /// Moves the shared highlight sprite under the tapped entry, centered on it, and records that
    /// entry's RuneContentUI as the pick.
    /// </summary>
    public void RuneButtonDown(tk2dUIItem item)
    {
        ButtonClicked(item);
        if(m_isAnimating)
            return;

        // Rune Select
        m_runeSelectSprite.gameObject.SetActive(true);
        m_runeSelectSprite.transform.parent = item.transform;
        m_runeSelectSprite.transform.localPosition = Vector3.zero;

        m_selectedRuneContent = item.GetComponent<RuneContentUI>();
        UpdateConfirmButton();
    }

    public void ConfirmRuneButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        if(m_isAnimating)
            return;
        
        StartCoroutine(ConfirmRuneCoroutine());
    }

    /// <summary>
    /// While an animation plays, the click is consumed without closing. In the rune view a yes/no
    /// box is shown, and the popup closes only from MessageBoxButtonCallback.
    /// </summary>
    public override void CancelButtonClicked(tk2dUIItem item)
    {
        if(m_isAnimating)
        {
            ButtonClicked(item);
            return;
        }

        if(m_view == CARD_EVOLVE_VIEW_TYPE.RUNE_SELECT)
        {
            ButtonClicked(item);

            PopupMessageBox popup = (PopupMessageBox)m_manager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
            popup.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO);
            popup.SetContentLabels(Language.Get("msg_title_warning", "Message"), Language.Get("msg_auto_select_rune_desc", "Message"));
            popup.SetYesNoLabels(Language.Get("ui_yes", "Common"), Language.Get("ui_no", "Common"));
            popup.PopupUIButtonCallback += MessageBoxButtonCallback;
            m_manager.ShowPopup(popup);
        }
        else
        {
            base.CancelButtonClicked(item);
        }
    }

    /// <summary>
    /// Yes writes the first rune entry into slot m_runeIndex of the target card and closes through
    /// the base cancel. The handler is removed in both cases, so the shared message box does not
    /// call it again later.
    /// </summary>
    void MessageBoxButtonCallback(PopupUIBase popup, bool yes)
    {
        if(yes)
        {
            RuneContentUI content = m_runeContents[0];
            
            m_targetCard.SetRuneData(content.RuneData, m_runeIndex);

            base.CancelButtonClicked(null);
        }

        popup.PopupUIButtonCallback -= MessageBoxButtonCallback;
    }

    /// <summary>
    /// Spends the costs as negative deltas before saving, then draws three random runes; the card
    /// is evolved with the first one.
    /// </summary>
    IEnumerator EvolveCardCoroutine()
    {
        m_manager.ShowProgressUI();

        // 재화 및 스파크 소모
        ParseManager.Instance.SetGold(-m_reqGold, true);
        ParseManager.Instance.SetBigColorSparks(-m_reqCoreSparks, m_targetCard.m_color, true);
        ParseManager.Instance.SetBoltSpark(-m_reqBolts, true);
        if(m_reqOtherSparks > 0)
        {
            for(int i = 0; i < 5; i ++)
            {
                POWER_CARD_COLOR color = (POWER_CARD_COLOR)i;
                if(color != m_targetCard.m_color)
                    ParseManager.Instance.SetBigColorSparks(-m_reqOtherSparks, color, true);
            }
        }

        // 룬 추가
        List<RuneData> runeList = Global.CardBalanceData.GetRandomRuneDataList(m_targetCard, 3);
        // The index returned here is the slot that ConfirmRuneCoroutine and
        // MessageBoxButtonCallback later write the chosen rune into.
        m_runeIndex = m_targetCard.EvolveCard(runeList[0]);
        ParseManager.Instance.UpdateCardFromInventory(m_targetCard);

        // 저장
        ParseResult r = new ParseResult();
        // SaveUser runs as its own coroutine and reports through r; this loop polls once per frame
        // until it completes.
        StartCoroutine(ParseManager.Instance.SaveUser(r));
        while(!r.IsCompleted)
            yield return null;

        m_manager.HideProgressUI();

        // If the save fails, the progress UI is hidden and the popup stays on the main view
        // without the animation.
        if(r.Success)
        {
            // Loads the three drawn runes into the rune entries that are shown at the end of the
            // animation.
            SetRuneContents(runeList, m_targetCard); // 결과 셋팅
            StartCoroutine(PlayEvolveCardAnimation());
        }
    }

    /// <summary>
    /// Timeline with fadeDuration 0.3: the icons scale up for 0.3 s, then fly to the card over the
    /// next 0.3 s, which matches the 0.6 s wait. The card grows to 1.2 over 0.5 s and holds until
    /// 1.5 s, snaps back in 0.06 s, and then the popup shakes and the rune view appears.
    /// </summary>
    IEnumerator PlayEvolveCardAnimation()
    {
        tk2dUIManager.Instance.InputEnabled = false;
        m_isAnimating = true;

        float fadeDuration          = 0.3f;
        float cardScaleUpDuration   = 0.5f;
        float cardScaleDownDuration = 0.06f;
        float cardStayDuration      = 1;

        float shakeDuration         = 0.25f;
        float shakeOffset           = 60;

        // 소모품 아이콘 날아가기
        for(int i = 0; i < m_animReqIcons.Length; i++)
        {
            // Stops at the first inactive icon, relying on the prefix layout built in
            // SetTargetPowerCard.
            if(m_reqIcons[i].gameObject.activeSelf)
            {
                m_animReqIcons[i].gameObject.SetActive(true);
                m_animReqIcons[i].SetSprite(m_reqIcons[i].m_icon.spriteId);
                m_animReqIcons[i].ScaleTo(1, fadeDuration).SetEase(Ease.Linear);
                m_animReqIcons[i].transform.DOMove(m_previewCard.m_icon.transform.position, fadeDuration).SetDelay(fadeDuration);
            }
            else
                break;
        }
        
        AudioManager.Instance.PlaySoundEffect(Audio.CARD_EVOLVE_MATERIAL_FLY);
        m_evolveContentRoot.FadeOutAll(fadeDuration);

        yield return new WaitForSeconds(fadeDuration * 2);

        // 소모품 빨려들어가는 이펙트
        for(int i = 0; i < m_animReqIcons.Length; i ++)
        {
            if(m_reqIcons[i].gameObject.activeSelf)
            {
                m_animReqIconParticle.gameObject.SetActive(true);
                m_animReqIconParticle.Play();
                m_animReqIcons[i].ScaleTo(0, fadeDuration).SetEase(Ease.Linear);
            }
            else
            {
                break;
            }
        }
        AudioManager.Instance.PlaySoundEffect(Audio.CARD_EVOLVE_MATERIAL_CONSUME);

        AudioManager.Instance.PlaySoundEffect(Audio.CARD_EVOLVE_FLOAT);
        m_shineParticle.gameObject.SetActive(true);
        m_shineParticle.Play();
        m_previewCard.transform.DOScale(1.2f, cardScaleUpDuration).SetEase(Ease.OutQuad);
        
        yield return new WaitForSeconds(cardStayDuration + cardScaleUpDuration);
        
        m_shineParticle.Stop();
        m_previewCard.transform.DOScale(1.0f, cardScaleDownDuration).SetEase(Ease.OutQuart);
        
        yield return new WaitForSeconds(cardScaleDownDuration);

        AudioManager.Instance.PlaySoundEffect(Audio.CARD_EVOLVE_SMASH);
        m_shakeParticle.gameObject.SetActive(true);
        m_shakeParticle.Play();
        // Shakes the whole popup for 0.25 s by up to 60 units on x and y.
        transform.DOShakePosition(shakeDuration, new Vector3(shakeOffset, shakeOffset, 0), 60, 90, false, true);        
        
        m_previewCard.ShowRuneSlotsAnimation(fadeDuration);

        SetCardEvolveView(CARD_EVOLVE_VIEW_TYPE.RUNE_SELECT);

        // 룬 선택 창
        for(int i = 0; i < m_runeContents.Length; i ++)
        {
            // Staggers the entries by half a fade, e.g. delays of 0, 0.15 and 0.3 s for the first
            // three; each entry starts 40 units low and slides up to its laid-out y while fading
            // in.
            float delay = i * fadeDuration * 0.5f;
            m_runeContents[i].gameObject.FadeInAll(fadeDuration, delay);

            float targetY = m_runeContents[i].transform.localPosition.y;
            UIUtils.SetLocalPositionY(m_runeContents[i].transform, targetY - 40);
            m_runeContents[i].transform.DOLocalMoveY(targetY, fadeDuration).SetDelay(delay).OnStart(delegate
            {
                // Plays the show sound once per entry, when that entry's delayed slide actually
                // starts.
                OnRuneContentShow();
            });
        }

        // Restores the main content's alpha after the earlier fade-out. That content is hidden
        // now, so this only matters the next time the main view is shown.
        m_evolveContentRoot.FadeInAll(0.01f, 0f);
        // Input is re-enabled right after the tweens are started, so the entries may still be
        // sliding in.
        tk2dUIManager.Instance.InputEnabled = true;
        m_isAnimating = false;
    }

    /// <summary>
    /// Writes the picked rune into the card slot and pushes the card to the inventory, and also to
    /// the guild if it is the assigned guild card, then saves. Only a successful save plays the
    /// animation that closes the popup.
    /// </summary>
    IEnumerator ConfirmRuneCoroutine()
    {
        m_manager.ShowProgressUI();
        
        m_targetCard.SetRuneData(m_selectedRuneContent.RuneData, m_runeIndex);
        ParseManager.Instance.UpdateCardFromInventory(m_targetCard);

        if(GuildManager.Instance.IsUserAssignedGuildCard(m_targetCard))
            GuildManager.Instance.UpdateAssignedGuildCard(m_targetCard);
        
        ParseResult r = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(r));
        while(!r.IsCompleted)
            yield return null;
        
        m_manager.HideProgressUI();

        if(r.Success)
        {
            StartCoroutine(PlayConfirmRuneAnimation());
        }
    }

    IEnumerator PlayConfirmRuneAnimation()
    {
        tk2dUIManager.Instance.InputEnabled = false;
        m_isAnimating = true;

        AudioManager.Instance.PlaySoundEffect(Audio.UI_RUNE_SELECTED);

        // The 0.5 s wait lets the rune icon animation run before the card's rune slot is
        // refreshed, and the 1 s wait lets the slot update show before the popup closes.
        m_selectedRuneContent.PlayRuneIconAnimation();

        yield return new WaitForSeconds(0.5f);

        m_previewCard.UpdateRuneSlot();

        yield return new WaitForSeconds(1f);

        // Input and the animating flag are restored before hiding, so neither is left blocked
        // after the popup closes.
        tk2dUIManager.Instance.InputEnabled = true;
        m_isAnimating = false;

        m_manager.NotifyPopupUIUpdate(this);
        m_manager.HidePopup();
    }

    void OnRuneContentShow()
    {
        AudioManager.Instance.PlaySoundEffect(Audio.UI_RUNE_CONTENT_SHOW);
    }
}
