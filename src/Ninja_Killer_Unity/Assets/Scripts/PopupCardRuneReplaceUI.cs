/*
 * Shows how a rune turns out. When the old and new rune compare equal, it centers one rune under
 * the keep texts; otherwise it shows the old rune offset to the left, an arrow and the new rune
 * under the replace texts. The confirm button plays the rune-selected sound before the base
 * confirm handling.
 */
using UnityEngine;

public class PopupCardRuneReplaceUI : PopupUIBase
{
    /// <summary>
    /// Horizontal distance the old rune moves left in the two-rune layout.
    /// </summary>
    const float RUNE_OFFSET_X = 120f;

    public tk2dTextMesh m_titleLabel;
    public tk2dTextMesh m_descLabel;

    public GameObject m_arrowObj;
    public RuneContentUI m_defaultRuneContent;
    public RuneContentUI m_newRuneContent;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();
    }

    /// <summary>
    /// Equal runes give the one-rune layout, so only the old entry gets data.
    /// </summary>
    public void SetRunes(RuneData oldRune, RuneData newRune, PowerCardData card)
    {
        if(oldRune == newRune)
        {
            SetLayout(1);
            m_defaultRuneContent.SetRuneData(oldRune, card);
        }
        else
        {
            SetLayout(2);
            m_defaultRuneContent.SetRuneData(oldRune, card);
            m_newRuneContent.SetRuneData(newRune, card);
        }
    }

    /// <summary>
    /// Only the old entry is repositioned; the new entry keeps its position in the scene. Any count
    /// other than 1 uses the two-rune layout.
    /// </summary>
    void SetLayout(int runeCount)
    {
        if(runeCount == 1)
        {
            m_titleLabel.text = Language.Get("msg_keep_rune_title", "Message");
            m_descLabel.text = Language.Get("msg_keep_rune_desc", "Message");
            
            Vector3 defaultPos = m_defaultRuneContent.transform.localPosition;
            defaultPos.x = 0;
            m_defaultRuneContent.transform.localPosition = defaultPos;

            m_newRuneContent.gameObject.SetActive(false);
            m_arrowObj.SetActive(false);
        }
        else
        {
            m_titleLabel.text = Language.Get("msg_replace_rune_title", "Message");
            m_descLabel.text = Language.Get("msg_replace_rune_desc", "Message");

            Vector3 defaultPos = m_defaultRuneContent.transform.localPosition;
            defaultPos.x = -RUNE_OFFSET_X;
            m_defaultRuneContent.transform.localPosition = defaultPos;
            
            m_newRuneContent.gameObject.SetActive(true);
            m_arrowObj.SetActive(true);
        }
    }

    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        AudioManager.Instance.PlaySoundEffect(Audio.UI_RUNE_SELECTED);
        base.ConfirmButtonClicked(item);
    }

    public override void CancelButtonClicked(tk2dUIItem item)
    {
        base.CancelButtonClicked(item);
    }
}
