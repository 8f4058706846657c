/*
 * A configurable message popup with a basic one-button layout and a yes/no layout. Callers set the
 * layout, labels and an action. On confirm, the popup runs that action's effect once (such as
 * restarting the game or hiding the popup), fires an optional one-shot callback and resets the
 * action to NONE. Confirm with no action simply hides the popup. An optional countdown label
 * follows TimeManager's next-day timer through a subscription made once and removed on destroy.
 */
using UnityEngine;
using System;

public class PopupMessageBox : PopupUIBase 
{
	public GameObject m_basicType;
	public GameObject m_yesNoType;

	public tk2dTextMesh m_yesLabel;
	public tk2dTextMesh m_noLabel;
	public tk2dTextMesh m_titleLabel;
	public tk2dTextMesh m_description;
	public tk2dTextMesh m_timerLabel;

	private MESSAGE_BOX_TYPE m_messageType;
	private MESSAGE_BOX_ACTION m_messageAction;
	/// <summary>
	/// Prevents subscribing the timer callback twice across repeated SetMessageBoxType calls, and
	/// tells OnDestroy whether there is anything to remove.
	/// </summary>
	private bool m_isTimeCallbackAssigned = false;
	private Action m_dynamicCallback = null;

    protected override void Awake()
    {
        base.Awake();
    }

    void OnDestroy()
    {
        // TimeManager may already be gone when this object is destroyed, so it is checked before
        // unsubscribing.
        if (TimeManager.Instance != null && m_isTimeCallbackAssigned == true)
        {
            m_isTimeCallbackAssigned = false;
            TimeManager.Instance.NextDayCountdownTimerCallback -= TimeManagerCountdownTimerCallback;
        }
    }

    public void SetMessageBoxType(MESSAGE_BOX_TYPE type, bool confirmButtonOnLeft = false, bool showCountdownTimer = false)
    {
        m_messageType = type;

        m_timerLabel.gameObject.SetActive(showCountdownTimer);
        if (showCountdownTimer == true)
        {
            // Shows the current value immediately; later ticks arrive through the callback.
            m_timerLabel.text = TimeManager.Instance.GetNextDayTimer().ToString();

            if (m_isTimeCallbackAssigned == false)
            {
                m_isTimeCallbackAssigned = true;
                TimeManager.Instance.NextDayCountdownTimerCallback += TimeManagerCountdownTimerCallback;
            }
        }

        switch (type)
        {
            case MESSAGE_BOX_TYPE.BASIC:
                m_basicType.SetActive(true);
                m_yesNoType.SetActive(false);
                break;
            case MESSAGE_BOX_TYPE.YES_NO:
                // The labels are reset to confirm/cancel on every YES_NO setup, so custom labels
                // from SetYesNoLabels must be set after this call.
                SetYesNoLabels(Language.Get("ui_confirm", "Common"), Language.Get("ui_cancel", "Common"));

                m_basicType.SetActive(false);
                m_yesNoType.SetActive(true);

                // The buttons are swapped only when confirm is on the wrong side, so repeated
                // calls leave them in place. With confirmButtonOnLeft, confirm at x = 120 swaps
                // with cancel; at x = -120 nothing changes.
                if (confirmButtonOnLeft == true)
                {
                    if (m_confirmBtn.transform.localPosition.x > 0)
                    {
                        Vector3 pos = m_confirmBtn.transform.localPosition;
                        m_confirmBtn.transform.localPosition = m_cancelBtn.transform.localPosition;
                        m_cancelBtn.transform.localPosition = pos;
                    }
                }
                else
                {
                    if (m_confirmBtn.transform.localPosition.x < 0)
                    {
                        Vector3 pos = m_confirmBtn.transform.localPosition;
                        m_confirmBtn.transform.localPosition = m_cancelBtn.transform.localPosition;
                        m_cancelBtn.transform.localPosition = pos;
                    }
                }
                break;
        }
    }

    public void SetYesNoLabels(string yes, string no)
    {
        m_yesLabel.text = yes;
        m_noLabel.text = no;
    }

    public void SetMessageAction(MESSAGE_BOX_ACTION action, Action dynamicCallback = null)
    {
        m_messageAction = action;
        m_dynamicCallback = dynamicCallback;
    }

    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        if (m_messageAction != MESSAGE_BOX_ACTION.NONE)
        {
            // This branch does not call the base confirm handler; each action decides whether the
            // popup is hidden.
            ButtonClicked(item);

            if (m_messageAction == MESSAGE_BOX_ACTION.QUIT_GAME)
            {
                Global.RestartGame();
            }
            else if (m_messageAction == MESSAGE_BOX_ACTION.UPDATE_GAME)
            {
                Global.OpenUpdatePage();
                Global.RestartGame();
            }
            else if (m_messageAction == MESSAGE_BOX_ACTION.RETRY_SAVE)
            {
                m_manager.HidePopup(true, true);
            }
            else if (m_messageAction == MESSAGE_BOX_ACTION.MAINTENANCE_NOTICE)
            {
                m_manager.HidePopup(true, true);
            }

            if (m_dynamicCallback != null)
            {
                // Cleared after running, so the callback fires once per SetMessageAction.
                m_dynamicCallback();
                m_dynamicCallback = null;
            }

            // reset
            m_messageAction = MESSAGE_BOX_ACTION.NONE;
        }
        else
        {
            m_manager.HidePopup(true, true);
            base.ConfirmButtonClicked(item);
        }
    }

    public override void CancelButtonClicked(tk2dUIItem item)
    {
        base.CancelButtonClicked(item);

        // Cancelling a RETRY_SAVE message restarts the game; any other action is just cleared.
        if (m_messageAction == MESSAGE_BOX_ACTION.RETRY_SAVE)
        {
            Global.RestartGame();
        }

        m_messageAction = MESSAGE_BOX_ACTION.NONE;
    }

    public void SetTitleLabel(string title)
    {
        m_titleLabel.text = title;
    }

    public void SetDescriptionLabel(string description)
    {
        m_description.gameObject.SetActive(true);
        m_description.text = description;
    }

    public void SetConfirmLabel(string label)
    {
    }

    public void SetContentLabels(string title, string description)
    {
        m_titleLabel.text = title;
        SetDescriptionLabel(description);
    }

    public MESSAGE_BOX_TYPE MessageBoxType
    {
        get     { return m_messageType; }
    }

    private void TimeManagerCountdownTimerCallback(CountdownTimer timer)
    {
        // Ticks keep arriving while the popup is hidden, but the label is updated only while it is
        // active in the hierarchy.
        if (m_timerLabel.gameObject.activeInHierarchy == true)
        {
            m_timerLabel.text = timer.ToString();
        }
    }
}
