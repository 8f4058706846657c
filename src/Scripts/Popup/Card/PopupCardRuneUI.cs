/*
 * Runs the rune screen for a single power card, with two views: a main list of the card's rune
 * slots and a reroll panel that slides in over it. SetTargetPowerCard loads the card into the
 * preview and slots. Picking a filled slot opens the reroll view. Paying the gem cost rolls three
 * candidate runes. Picking one opens a replace confirmation, and a yes writes that rune into the
 * chosen slot, saves the user and slides back to the main view. m_isAnimating is shared by the
 * slide tweens and every button handler, so input is ignored while a slide is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class PopupCardRuneUI : PopupUIBase
{
	/// <summary>
	/// Resting local Y positions of the title bar and the reroll panel while the reroll view is
	/// shown. The hard-coded 315 and -1005 in SetCardRuneView are their off-screen positions.
	/// </summary>
	private const float DEFAULT_REROLL_TITLE_BAR_POS_Y = 15.0f;
	private const float DEFAULT_REROLL_CONTENT_POS_Y = -205.0f;

    public GameObject m_modifyTitleBar;
    public PowerCard m_previewCard;

    public GameObject m_runeContentRoot;
    public RuneContentUI[] m_runeContents;

    public GameObject m_rerollContentRoot;
    public GameObject m_rerollResultRoot;
    public RuneContentUI m_rerollDefaultContent;
    public RuneContentUI[] m_rerollRuneContents;
    public tk2dTextMesh m_rerollPriceLabel;

    /// <summary>
    /// Set only by SetCardRuneView. CancelButtonClicked reads it to choose between closing the
    /// popup and going back to the main view.
    /// </summary>
    private CARD_RUNE_VIEW_TYPE m_view = CARD_RUNE_VIEW_TYPE.MAIN;
    private PowerCardData m_targetCard = null;
    /// <summary>
    /// Index shared by m_runeContents and the target card's Runes. SetTargetPowerCard sets it to -1
    /// until a slot is clicked. ConfirmRuneReplaceRoutine writes the new rune at this index.
    /// </summary>
    private int m_selectedRuneContentIndex = 0;
    private RuneContentUI m_selectedRuneContent = null;
    private RuneContentUI m_selectedRerollRuneContent = null;
    /// <summary>
    /// The candidate rune the player picked from the reroll results. ConfirmRuneReplaceRoutine
    /// copies its RuneData onto the card.
    /// </summary>
    private RuneContentUI m_newRuneContent = null;

    /// <summary>
    /// True from the start of a slide tween until OnTweeningCompleted runs. While it is set, the
    /// click handlers return before doing any work.
    /// </summary>
    private bool m_isAnimating = false;


    protected override void Awake()
    {
        base.Awake();
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();

        // The price is read again on each show, so a changed balance value appears the next time
        // the popup opens.
        m_rerollPriceLabel.text = Global.CardBalanceData.m_runeRerollCost.ToString();

        // Without animation this calls OnTweeningCompleted(false) at once, so every show starts
        // with the reroll panel and title bar hidden.
        SetCardRuneView(CARD_RUNE_VIEW_TYPE.MAIN);
    }



    public void SetTargetPowerCard(PowerCardData card)
    {
        m_targetCard = card;

        m_previewCard.SetPowerCardData(card);

        m_selectedRuneContent = null;
        // Clears the slot choice left over from an earlier card so that no stale index reaches
        // ConfirmRuneReplaceRoutine.
        m_selectedRuneContentIndex = -1;
        m_newRuneContent = null;
        UpdatePowerCardRuneContents();
    }

    private void UpdatePowerCardRuneContents()
    {
        if(m_targetCard != null)
        {
            // Slot i shows the card's rune i, so Runes must have at least m_runeContents.Length
            // entries. A null rune shows as an empty slot, which RuneContentButtonClicked refuses
            // to open.
            for (int i = 0; i < m_runeContents.Length; ++i)
            {
                m_runeContents[i].SetRuneData(m_targetCard.Runes[i], m_targetCard);
            }
        }
    }

    public void SetCardRuneView(CARD_RUNE_VIEW_TYPE view, bool animated = false)
    {
        m_view = view;

        switch(view)
        {
            // main view
            case CARD_RUNE_VIEW_TYPE.MAIN:
            {
                // The main list and cancel button are turned on before the reroll panel slides
                // away, so they are already visible underneath it.
                m_cancelBtn.gameObject.SetActive(true);
                m_runeContentRoot.SetActive(true);

                if (animated)
                {
                    m_isAnimating = true;

                    float titleBarPosY = 315.0f;

                    // Moves the title bar up to 315 and the reroll panel down to -1005 over 0.3
                    // seconds. Only the panel's tween completes the transition, and it then hides
                    // both objects.
                    m_modifyTitleBar.transform.DOLocalMoveY(titleBarPosY, 0.3f);

                    float rerollContentPosY = -1005.0f;

                    m_rerollContentRoot.transform.DOLocalMoveY(rerollContentPosY, 0.3f)
                        .OnComplete(delegate()
                        {
                            OnTweeningCompleted(false);
                            
                        });
                }
                else
                {
                    OnTweeningCompleted(false);
                }
                break;
            }
            // reroll view
            case CARD_RUNE_VIEW_TYPE.RUNE_REROLL:
            {
                // Hides the results of any earlier roll, so each visit starts with only the
                // selected rune and the reroll button.
                m_rerollResultRoot.SetActive(false);
                m_rerollContentRoot.SetActive(true);
                m_modifyTitleBar.SetActive(true);
                if(animated)
                {
                    m_isAnimating = true;

                    float titleBarPosY = 315.0f;
                    // Each object is snapped to its off-screen position before it tweens to its
                    // resting position, so the slide-in always starts from the same place whatever
                    // the earlier layout was.
                    UIUtils.SetLocalPositionY(m_modifyTitleBar.transform, titleBarPosY);
                    m_modifyTitleBar.transform.DOLocalMoveY(DEFAULT_REROLL_TITLE_BAR_POS_Y, 0.3f);

                    float rerollContentPosY = -1005.0f;
                    UIUtils.SetLocalPositionY(m_rerollContentRoot.transform, rerollContentPosY);
                    m_rerollContentRoot.transform.DOLocalMoveY(DEFAULT_REROLL_CONTENT_POS_Y, 0.3f)
                        .OnComplete(delegate()
                        {
                            // Passing true hides the main list and cancel button. They stay
                            // visible during the slide and are only hidden once the panel covers
                            // them.
                            OnTweeningCompleted(true);
                        });

					AudioManager.Instance.PlaySoundEffect(Audio.UI_RUNE_PLATE_SLIDE_IN);
                }
                else
                {
                    OnTweeningCompleted(true);
                }
                break;
            }
        }
    }

    public override void ButtonDownScaleDown(tk2dUIItem item)
    {
        // A press shrinks the button to 90% and a release restores it to full size, both over
        // BTN_SCALE_DURATION.
        item.transform.DOScale(0.9f, BTN_SCALE_DURATION);
    }

    public override void ButtonUpScaleDown(tk2dUIItem item)
    {
        item.transform.DOScale(1.0f, BTN_SCALE_DURATION);
    }

    /// <summary>
    /// appear=false finishes the return to the main view by hiding the reroll panel and title bar.
    /// appear=true finishes the reroll view by hiding the main list and cancel button.
    /// </summary>
    private void OnTweeningCompleted(bool appear)
    {
        m_isAnimating = false;

        if(!appear)
        {
            m_modifyTitleBar.SetActive(false);
            m_rerollContentRoot.gameObject.SetActive(false);
        }
        else
        {
            m_cancelBtn.gameObject.SetActive(false);
            m_runeContentRoot.gameObject.SetActive(false);
        }
    }


    public void RuneContentButtonClicked(tk2dUIItem item)
    {
        // The base click handling runs even when the click is then ignored because a slide is in
        // progress.
        ButtonClicked(item);

        if(m_isAnimating)
        {
            return;
        }

        m_selectedRuneContent = item.GetComponent<RuneContentUI>();

        // The clicked slot is found by reference. If it is not in m_runeContents, the index keeps
        // its previous value.
        for (int i = 0; i < m_runeContents.Length; ++i)
        {
            if(m_selectedRuneContent == m_runeContents[i])
            {
                m_selectedRuneContentIndex = i;
                break;
            }
        }

        if(m_selectedRuneContent.RuneData != null)
        {
            // The rune to be replaced is copied into the reroll panel's default display.
            // RerollRuneContentButtonClicked later reads it as the "old" rune.
            m_rerollDefaultContent.SetRuneData(m_selectedRuneContent.RuneData, m_targetCard);

            SetCardRuneView(CARD_RUNE_VIEW_TYPE.RUNE_REROLL, true);
        }
        else
        {
            Debug.Log("Empty rune");
        }
    }

    public void RerollRuneContentButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        if (m_isAnimating)
        {
            return;
        }

        m_newRuneContent = item.GetComponent<RuneContentUI>();

        // confirm roll action
        if(m_rerollResultRoot.activeSelf)
        {
            PopupCardRuneReplaceUI popup = (PopupCardRuneReplaceUI)m_manager.GetPopup(POPUP_TYPE.CARD_RUNE_REPLACE);
            popup.SetRunes(m_rerollDefaultContent.RuneData, m_newRuneContent.RuneData, m_targetCard);
            // RunePopupButtonCallback removes itself after it runs, so each confirmation popup
            // calls back only once.
            popup.PopupUIButtonCallback += RunePopupButtonCallback;
            m_manager.ShowPopup(popup, true, true, float.MaxValue);
        }
    }

    public void RerollButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        if (m_isAnimating)
        {
            return;
        }

        // Gems are checked on the client before the coroutine runs. If the player has too few, the
        // gem shop opens with the shortfall's target price instead.
        if(ParseManager.Instance.GetGem() >= Global.CardBalanceData.m_runeRerollCost)
        {
            StartCoroutine(RerollRuneCoroutine());
        }
        else
        {
            m_manager.ShowGemShop(Global.CardBalanceData.m_runeRerollCost);
        }
    }

    public void BackButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);

        if (m_isAnimating)
        {
            return;
        }

        // reroll
        if(m_rerollResultRoot.gameObject.activeSelf)
        {
            PopupMessageBox popup = (PopupMessageBox)m_manager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
            popup.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO, false, false);
            popup.SetContentLabels(Language.Get("msg_title_warning", "Message"), Language.Get("msg_replace_rune_cancel", "Message"));
            popup.SetYesNoLabels(Language.Get("ui_yes", "Common"), Language.Get("ui_no", "Common"));
            popup.PopupUIButtonCallback += new PopupUIBase.PopupUIButtonDelegate(MessageBoxButtonCallback);
            m_manager.ShowPopup(popup, true, true, float.MaxValue);
        }
        else
        {
            SetCardRuneView(CARD_RUNE_VIEW_TYPE.MAIN, true);
        }
    }

    public override void CancelButtonClicked(tk2dUIItem item)
    {
        // During a slide, the cancel press still gets click feedback but has no other effect.
        if (m_isAnimating)
        {
            ButtonClicked(item);
            return;
        }

        if(m_view == CARD_RUNE_VIEW_TYPE.MAIN)
        {
            base.CancelButtonClicked(item);
        }
        else
        {
            // Outside the main view, cancel acts like the back button, including the confirmation
            // when results are showing.
            BackButtonClicked(item);
        }
    }

    private void MessageBoxButtonCallback(PopupUIBase popup, bool yes)
    {
        if(yes)
        {
            SetCardRuneView(CARD_RUNE_VIEW_TYPE.MAIN, true);
        }

        // The handler is removed whatever the answer, so a later use of the shared message box
        // does not call back here.
        popup.PopupUIButtonCallback -= MessageBoxButtonCallback;
    }

    // called when replace rune confirmation popup button is clicked
    private void RunePopupButtonCallback(PopupUIBase popup, bool yes)
    {
        if (yes)
        {
            // Closes the confirmation popup before the save starts.
            m_manager.HidePopup(true, true);
            StartCoroutine(ConfirmRuneReplaceRoutine());
        }

        popup.PopupUIButtonCallback -= RunePopupButtonCallback;
    }

    private IEnumerator ConfirmRuneReplaceRoutine()
    {
        m_manager.ShowProgressUI();

        // change target card's rune
        m_targetCard.SetRuneData(m_newRuneContent.RuneData, m_selectedRuneContentIndex);

        // sync with parse
        ParseManager.Instance.UpdateCardFromInventory(m_targetCard);

        if(GuildManager.Instance.IsUserAssignedGuildCard(m_targetCard))
        {
            GuildManager.Instance.UpdateAssignedGuildCard(m_targetCard);
        }

        ParseResult result = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(result));
        // Polls once per frame until SaveUser marks the shared ParseResult complete.
        while (!result.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        if (result.Success)
        {
            // Reloading the same card refreshes the preview and slots with the new rune, and it
            // also resets the slot selection to -1.
            SetTargetPowerCard(m_targetCard);
            m_manager.NotifyPopupUIUpdate(this);
            SetCardRuneView(CARD_RUNE_VIEW_TYPE.MAIN, true);
        }
    }

    private IEnumerator RerollRuneCoroutine()
    {
        m_manager.ShowProgressUI();

        // The cost is deducted locally before the save. If the save fails, the else branch adds it
        // back.
        ParseManager.Instance.SetGem(-Global.CardBalanceData.m_runeRerollCost, true);

        ParseResult result = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(result));
        while (!result.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        if (result.Success)
        {
            // show results
            List<RuneData> resultDataList = Global.CardBalanceData.GetRandomRuneDataList(m_targetCard, 3);

            for (int i = 0; i < m_rerollRuneContents.Length; ++i)
            {
                m_rerollRuneContents[i].SetRuneData(resultDataList[i], m_targetCard);
            }

            m_rerollResultRoot.SetActive(true);

            float duration = 0.3f;

            // animate
            for (int i = 0; i < m_rerollRuneContents.Length; ++i)
            {
                // Staggers the items by half the duration. With three items the delays are 0, 0.15
                // and 0.3 seconds, and each item fades in while rising 40 units to y = 0.
                float delay = i * duration * 0.5f;

                DOTweenUtils.FadeInAll(m_rerollRuneContents[i].gameObject, duration, delay);

                UIUtils.SetLocalPositionY(m_rerollRuneContents[i].transform, -40.0f);
                m_rerollRuneContents[i].transform.DOLocalMoveY(0.0f, duration).SetDelay(delay)
                    .OnStart(delegate()
                    {
                        // OnStart fires after each item's delay, so the sound plays once per
                        // candidate as it appears.
                        OnRuneContentShow();
                    });
            }
        }
        else
        {
            // restore the gems when the save did not go through
            ParseManager.Instance.SetGem(Global.CardBalanceData.m_runeRerollCost, true);
        }
    }

    private void OnRuneContentShow()
    {
		AudioManager.Instance.PlaySoundEffect(Audio.UI_RUNE_CONTENT_SHOW);
    }
}
