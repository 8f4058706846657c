/*
 * Caches badge counts per notification type and pushes them to subscribed NotificatorUI labels.
 * Each Notify method stores the raw counts plus derived totals, then updates every subscriber
 * whose type belongs to that group. A label that subscribes later gets the cached value at once.
 * Reset, which LoadingManager.LoadScene calls on every scene change, clears both the subscribers
 * and the counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : Singleton<NotificationManager>
{
    private List<NotificatorUI> m_notifList;
    /// <summary>
    /// Keyed by the int value of NOTIF_TYPE.
    /// </summary>
    private Dictionary<int, int> m_cacheDict;

    public NotificationManager()
    {
        m_notifList = new List<NotificatorUI>();
        m_cacheDict = new Dictionary<int, int>();
    }

    public override void Reset()
    {
        m_notifList.Clear();
        m_cacheDict.Clear();
    }

    public void SubscribeNotification(NotificatorUI notif)
    {
        // The new label shows the last known count right away instead of waiting for the next
        // Notify call.
        m_notifList.Add(notif);

        // Update notific as soon as it's subscribed
        int val = GetCacheValue(notif.m_notifType);
        notif.UpdateCountLabel(val);
    }

    public void UnsubscribeNotification(NotificatorUI notif)
    {
        // List.Remove takes out only the first matching entry.
        m_notifList.Remove(notif);
    }

    /// <summary>
    /// ACHIEVEMENT_COMPLETE holds the sum, e.g. 2 daily and 1 quest give a badge of 3. Labels of
    /// other types are left untouched.
    /// </summary>
    public void NotifyAchievementUpdate(int daily, int quest)
    {
        StoreCacheValue(NOTIF_TYPE.DAILY_COMPLETE, daily);
        StoreCacheValue(NOTIF_TYPE.QUEST_COMPLETE, quest);
        StoreCacheValue(NOTIF_TYPE.ACHIEVEMENT_COMPLETE, daily+quest);

        for (int i = 0; i < m_notifList.Count; ++i)
        {
            bool modified = false;

            switch (m_notifList[i].m_notifType)
            {
                case NOTIF_TYPE.DAILY_COMPLETE: modified = true; break;
                case NOTIF_TYPE.QUEST_COMPLETE: modified = true; break;
                case NOTIF_TYPE.ACHIEVEMENT_COMPLETE: modified = true; break;
            }

            if (modified)
            {
                m_notifList[i].UpdateCountLabel(GetCacheValue(m_notifList[i].m_notifType));
            }
        }

    }


    /// <summary>
    /// Derived totals: with 1 friend, 2 gifts and 3 notices, GIFT_AND_NOTICE_RECEIVED shows 5 and
    /// ALL_SOCIAL_NOTIFS_RECEIVED shows 6.
    /// </summary>
    public void NotiftySocialUpdate(int friends, int gift, int notice)
    {
        StoreCacheValue(NOTIF_TYPE.FRIEND_RECEIVED, friends);
        StoreCacheValue(NOTIF_TYPE.GIFT_RECEIVED, gift);
        StoreCacheValue(NOTIF_TYPE.NOTICE_RECEIVED, notice);
        StoreCacheValue(NOTIF_TYPE.GIFT_AND_NOTICE_RECEIVED, notice+gift);
        StoreCacheValue(NOTIF_TYPE.ALL_SOCIAL_NOTIFS_RECEIVED, friends+gift+notice);

        for (int i = 0; i < m_notifList.Count; ++i)
        {
            bool modified = false;

            switch (m_notifList[i].m_notifType)
            {
                case NOTIF_TYPE.FRIEND_RECEIVED: modified = true; break;
                case NOTIF_TYPE.GIFT_RECEIVED: modified = true; break;
                case NOTIF_TYPE.NOTICE_RECEIVED: modified = true; break;
                case NOTIF_TYPE.GIFT_AND_NOTICE_RECEIVED: modified = true; break;
                case NOTIF_TYPE.ALL_SOCIAL_NOTIFS_RECEIVED: modified = true; break;
            }

            if (modified)
            {
                m_notifList[i].UpdateCountLabel(GetCacheValue(m_notifList[i].m_notifType));   
            }
        }
    }

    void StoreCacheValue(NOTIF_TYPE type, int value)
    {
        // Inserts the first value for a type and overwrites it afterwards.
        if (m_cacheDict.ContainsKey((int)type))
        {
            m_cacheDict[(int)type] = value;
        }
        else
        {
            m_cacheDict.Add((int)type, value);
        }
    }

    int GetCacheValue(NOTIF_TYPE type)
    {
        int val = 0;
        // TryGetValue leaves val at 0 when the type was never stored, so missing counts read as
        // zero.
        m_cacheDict.TryGetValue((int)type, out val);
        return val;
    }
}
