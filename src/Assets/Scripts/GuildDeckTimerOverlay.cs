/*
 * Shows a countdown for the guild deck and lets the player spend gems to refresh it early. Start
 * fills the cost label and subscribes to the TimeManager guild-deck tick. Each tick redraws the
 * label and raises OnGuildDeckRefreshCallback when the timer has ended. A click on an unlocked
 * overlay opens either a yes/no box or the gem shop. A yes starts a coroutine that takes the gems,
 * stamps the refresh time and saves the user; on success it restarts the timer and runs the tick
 * handler once by hand. InitGuildDeckTimerOverlay must run before any click, because clicks use
 * the popup manager it stores.
 */
using System;
using System.Collections;
using UnityEngine;

public class GuildDeckTimerOverlay : UIBase
{
    public tk2dTextMesh m_timerLabel;
    public tk2dTextMesh m_gemLabel;
    public GameObject m_timerObject;
    public tk2dTextMesh m_msgLabel;

    public delegate void GuildDeckTimerOverlayDelegate(GuildDeckTimerOverlay overlay);
    /// <summary>
    /// Raised each time the tick handler gets a timer that reports ended, not only on the first
    /// such tick.
    /// </summary>
    public event GuildDeckTimerOverlayDelegate OnGuildDeckRefreshCallback;

    private PopupManager m_popupManager;

    /// <summary>
    /// Set only through SetIsGuildDeckAvailable; while false, OverlayButtonClicked returns before
    /// doing anything.
    /// </summary>
    private bool m_isUnlocked = false;

    private void Start()
    {
        m_gemLabel.text = Global.GameData.GUILD_DECK_REFRESH_COST.ToString();
        TimeManager.Instance.GuildDeckCountdownTimerCallback += GuildDeckCountdownTimerCallback;
        UpdateTimerLabel();
    }

    private void OnDestroy()
    {
        // The null check covers teardown when the TimeManager instance is already gone.
        if (TimeManager.Instance != null)
        {
            TimeManager.Instance.GuildDeckCountdownTimerCallback -= GuildDeckCountdownTimerCallback;
        }
    }
    
    public void InitGuildDeckTimerOverlay(PopupManager manager)
    {
        m_popupManager = manager;
    }

    public void SetIsGuildDeckAvailable(bool unlocked)
    {
        m_isUnlocked = unlocked;
        m_timerObject.SetActive(unlocked);
        m_msgLabel.gameObject.SetActive(!unlocked);
    }

    private void UpdateTimerLabel()
    {
        // Once the timer has ended the label is hidden rather than showing a finished time.
        if (TimeManager.Instance.GetGuildDeckTimer().IsTimerEnded())
        {
            m_timerLabel.gameObject.SetActive(false);
        }
        else
        {
            m_timerLabel.gameObject.SetActive(true);
            m_timerLabel.text = TimeManager.Instance.GetGuildDeckTimer().ToString();
        }
    }

    private void GuildDeckCountdownTimerCallback(CountdownTimer timer)
    {
        UpdateTimerLabel();
        if (timer.IsTimerEnded() && OnGuildDeckRefreshCallback != null)
        {
            OnGuildDeckRefreshCallback(this);
        }
    }

    private IEnumerator RefreshGuildDeckCoroutine()
    {
        m_popupManager.ShowProgressUI();

        // The cost is negated so SetGem subtracts it; for example, a cost of 50 passes -50. Gems
        // and refresh time are set before the save starts.
        ParseManager.Instance.SetGem(-(int)Global.GameData.GUILD_DECK_REFRESH_COST, true);
        ParseManager.Instance.SetGuildDeckRefreshTime(TimeManager.Instance.GetCurrentDate());

        ParseResult r = new ParseResult();

        // The loop below polls once per frame until SaveUser marks the result completed; the
        // progress UI stays up for the whole wait.
        StartCoroutine(ParseManager.Instance.SaveUser(r));

        while (!r.IsCompleted) yield return null;

        m_popupManager.HideProgressUI();

        if (r.Success)
        {
            AnalyticManager.Instance.SendGuildDeckRefresh();
            TimeManager.Instance.InitGuildDeckTimer();
            // Calling the tick handler directly redraws the label now instead of waiting for the
            // next tick.
            GuildDeckCountdownTimerCallback(TimeManager.Instance.GetGuildDeckTimer());
        }
    }

    public void OverlayButtonClicked(tk2dUIItem item)
    {
        if (!m_isUnlocked)
        {
            return;
        }

        ButtonClicked(item);

        if (ParseManager.Instance.GetGem() >= (int)Global.GameData.GUILD_DECK_REFRESH_COST)
        {
            PopupMessageBox popup = (PopupMessageBox)m_popupManager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
            popup.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO, false, false);
            popup.SetTitleLabel(Language.Get("msg_title", "Message"));
            string desc = Language.Get("msg_guild_deck_refresh", "Message");
            // Every underscore in the localized text is replaced by the cost.
            desc = desc.Replace("_", Global.GameData.GUILD_DECK_REFRESH_COST.ToString());
            popup.SetDescriptionLabel(desc);
            popup.SetYesNoLabels(Language.Get("ui_yes", "Common"), Language.Get("ui_no", "Common"));
            // The handler removes itself when the box is answered, so one subscription is added
            // per shown box.
            popup.PopupUIButtonCallback += OnPopupMessageBoxCallback;
            m_popupManager.ShowPopup(popup, true, true, float.MaxValue, false);
        }
        else
        {
            m_popupManager.ShowGemShop((int)Global.GameData.GUILD_DECK_REFRESH_COST);
        }
    }

    private void OnPopupMessageBoxCallback(PopupUIBase popup, bool yes)
    {
        if (popup.PopupUIType == POPUP_TYPE.MESSAGE_BOX && yes)
        {
            StartCoroutine(RefreshGuildDeckCoroutine());
        }
        // Runs for both answers, so a "no" also detaches the handler.
        popup.PopupUIButtonCallback -= OnPopupMessageBoxCallback;
    }
}
