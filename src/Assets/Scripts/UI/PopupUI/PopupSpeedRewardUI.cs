/*
 * Shows a progress meter toward an unlock in one of two modes: an informational speed reward with
 * only an OK button, or the second-world gate with Unlock and Cancel buttons. Unlocking sets the
 * gate flag and the world progress locally, saves the user, and closes the popup only if the save
 * succeeds.
 */
using UnityEngine;
using System.Collections;

public class PopupSpeedRewardUI : PopupUIBase
{
    #region public_variables
    public tk2dTextMesh m_titleLabel;
    public tk2dTextMesh m_descLabel;
    public tk2dClippedSprite m_meterBar;
    public tk2dTextMesh m_countLabel;
	public tk2dUIItem m_okButton;
    public tk2dUIItem m_unlockButton;
    #endregion

    #region public_functions
	public void SetSpeedRewardUI(string title, int currentCount, int required)
    {
        m_titleLabel.text = title;
        m_descLabel.text = Language.Get("msg_unlock_parallel");
        UpdateRewardBar(currentCount, required);
        m_okButton.gameObject.SetActive(true);
        m_unlockButton.gameObject.SetActive(false);
        m_cancelBtn.gameObject.SetActive(false);
    }

    public void SetSecondWorldUI(int currentCount, int required)
    {
        m_titleLabel.text = Language.Get("msg_second_world_title");
        UpdateRewardBar(currentCount, required);
        m_unlockButton.gameObject.SetActive(true);
        m_cancelBtn.gameObject.SetActive(true);
        m_okButton.gameObject.SetActive(false);

        // The Unlock button stays visible in both cases but is disabled until the count reaches
        // the requirement.
        if (currentCount < required)
        {
            m_descLabel.text = Language.Get("msg_second_world_desc_locked");
            UIUtils.SetButtonEnabled(m_unlockButton, false, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
        }
        else
        {
            m_descLabel.text = Language.Get("msg_second_world_desc_unlocked");
            UIUtils.SetButtonEnabled(m_unlockButton, true, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
        }
    }

    void UpdateRewardBar(int currentCount, int required)
    {
        // The fill is the completed fraction capped at 1, e.g. 3 of 4 gives a 0.75 clip width; 6
        // of 4 fills the bar fully while the label still reads "6 / 4".
        float meterValue = (currentCount*1.0f) / (required*1.0f);
        if (meterValue > 1)
        {
            meterValue = 1;
        }

        Rect clipRect = m_meterBar.ClipRect;
        clipRect.width = meterValue;
        m_meterBar.ClipRect = clipRect;

        m_countLabel.text = currentCount + " / " + required;
    }

	public void UnlockSecondWorldButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        StartCoroutine(UnlockSecondWorldCoroutine());
    }
    #endregion

    #region private_functions
    /// <summary>
    /// Polls the save result once per frame; on failure the progress overlay is hidden and the
    /// popup stays open with the local changes already made.
    /// </summary>
    IEnumerator UnlockSecondWorldCoroutine()
    {
        m_manager.ShowProgressUI();
        ParseManager.Instance.SetIsPlanetGateUnlocked(true);
        ParseManager.Instance.UnlockSecondWorldLevelProgresses();        
        ParseResult r = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(r));
        while (!r.IsCompleted)
        {
            yield return null;
        }
        m_manager.HideProgressUI();
        if (r.Success)
        {
            m_manager.NotifyPopupUIUpdate(this);
            CancelButtonClicked(null);
        }
    }
    #endregion
}
