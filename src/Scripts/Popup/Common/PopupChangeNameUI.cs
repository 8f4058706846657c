/*
 * A popup for renaming the player. Awake shows the current name and clears the input. Confirm
 * checks the entered text, shows a localized error or saves the new name through ParseManager, and
 * refreshes the label on success.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupChangeNameUI : PopupUIBase
{
    public tk2dUITextInput m_input = null;
    public Text m_nameLabel = null;
    public tk2dTextMesh m_errorLabel = null;

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();

        UpdateNameLabel();
    }

    private void UpdateNameLabel()
    {
        m_nameLabel.text = ParseManager.Instance.GetPlayerName();
        m_input.Text = string.Empty;
    }

    /// <summary>
    /// The codes match ConfirmButtonClicked's checks: 0 is an invalid name, 1 is the current name
    /// and 2 is shorter than MIN_NAME_LENGTH. Any other code shows the label with its previous
    /// text.
    /// </summary>
    private void ShowErrorLabel(int errorCode)
    {
        m_errorLabel.gameObject.SetActive(true);

        if (errorCode == 0)
        {
            m_errorLabel.text = Language.Get("msg_name_error", "Message");
        }
        else if (errorCode == 1)
        {
            m_errorLabel.text = Language.Get("msg_same_name_error", "Message");
        }
        else if (errorCode == 2)
        {
            m_errorLabel.text = Language.Get("msg_short_name_error", "Message");
        }
    }

    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        base.ConfirmButtonClicked(item);

        // The checks run in a fixed order, so input that is both invalid and too short reports the
        // invalid-name error.
        if(!FileUtils.IsNameValid(m_input.Text))
        {
            ShowErrorLabel(0);
        }
        else if (m_input.Text == ParseManager.Instance.GetPlayerName())
        {
            ShowErrorLabel(1);
        }
        else if (m_input.Text.Length < UIUtils.MIN_NAME_LENGTH)
        {
            ShowErrorLabel(2);
        }
        else
        {
            m_errorLabel.gameObject.SetActive(false);
            StartCoroutine(ConfirmCoroutine());
        }
    }

    private IEnumerator ConfirmCoroutine()
    {
        m_manager.ShowProgressUI();

        ParseManager.Instance.SetPlayerName(m_input.Text);

        ParseResult result = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(result));
        // Waits frame by frame for the save. On failure, the label and input are left as they
        // were.
        while(!result.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        if(result.Success)
        {
            UpdateNameLabel();
        }
    }
}
