/*
 * Count badge that registers itself with the NotificationManager on Awake. It shows the count and
 * hides the label's parent for zero or negative counts.
 */
using UnityEngine;

public class NotificatorUI : MonoBehaviour
{
    public tk2dTextMesh m_label;
    [HideInInspector]
    public NOTIF_TYPE m_notifType;

    /// <summary>
    /// The label's parent, toggled as the whole badge.
    /// </summary>
    protected GameObject m_parentObj;

    protected virtual void Awake()
    {
        m_parentObj = m_label.transform.parent.gameObject;
        Singleton<NotificationManager>.Instance.SubscribeNotification(this);
    }

    public virtual void UpdateCountLabel(int count)
    {
        if (count > 0)
        {
            m_parentObj.SetActive(true);
            m_label.text = count.ToString();
        }
        else
        {
            m_parentObj.SetActive(false);
        }
    }
}
