/*
 * Badge that shows "!" while total DNA is above zero and hides itself otherwise. It follows
 * ParseManager DNA updates from Start until OnDestroy.
 */
using UnityEngine;

public class NotificatorHatchUI : NotificatorUI
{
    /// <summary>
    /// Replaces the base Awake without calling it, so this badge never subscribes to the
    /// NotificationManager and sets its parent object itself.
    /// </summary>
    protected override void Awake()
    {
        m_label.text = "!";
        m_parentObj = m_label.transform.parent.gameObject;
    }

    private void Start()
    {
        ParseManager.Instance.DNASetUpdatedCallback += DNASetUpdatedCallback;

        UpdateCountLabel(ParseManager.Instance.GetDNA(ALIEN_DNA.TOTAL));
    }

    private void OnDestroy()
    {
        if (ParseManager.Instance != null)
        {
            ParseManager.Instance.DNASetUpdatedCallback -= DNASetUpdatedCallback;
        }
    }

    /// <summary>
    /// Only visibility changes; the label keeps the "!" set in Awake.
    /// </summary>
    public override void UpdateCountLabel(int count)
    {
        if (count > 0)
        {
            m_parentObj.SetActive(true);
        }
        else
        {
            m_parentObj.SetActive(false);
        }
    }

    private void DNASetUpdatedCallback(int count)
    {
        UpdateCountLabel(count);
    }
}
