/*
 * Holds in-game tutorial events in three scene-configured lists: player, monster and tile refill.
 * Callers ask for events by step, wave or tile type. Tile refill events and wave-based player
 * events are removed when handed out, so they are returned once; step-based player events and
 * monster events stay in their lists and can be returned again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class TutorialScript : MonoBehaviour
{
    public List<TutorialEvent> m_playerEventList;
    public List<TutorialEvent> m_monsterEventList;
    public List<TutorialEvent> m_tileRefillEventList;

    /// <summary>
    /// Returns the type of the first refill event whose flag is set in states, indexed by the tile
    /// type's int value, or TILE_TYPE.TOTAL when none is set. states must cover every listed type's
    /// index.
    /// </summary>
    public TILE_TYPE IsTileRefillEventExist(bool[] states)
    {
        for (int i = 0; i < m_tileRefillEventList.Count; i++)
        {
            int type = (int)m_tileRefillEventList[i].m_tileType;
            if (states[type] == true)
            {
                return m_tileRefillEventList[i].m_tileType;
            }
        }
        return TILE_TYPE.TOTAL;
    }

    /// <summary>
    /// Removes every matching event as it is queued; the index steps back after RemoveAt so the
    /// next item is not skipped.
    /// </summary>
    public Queue<TutorialEvent> GetTileRefillEventQueue(TILE_TYPE type)
    {
        Queue<TutorialEvent> queue = new Queue<TutorialEvent>();
        for (int i = 0; i < m_tileRefillEventList.Count; i++)
        {
            if (m_tileRefillEventList[i].m_tileType == type)
            {
                queue.Enqueue(m_tileRefillEventList[i]);
                m_tileRefillEventList.RemoveAt(i);
                i--;
            }
        }
        return queue;
    }

    /// <summary>
    /// Player events use step or wave depending on m_isWave. Only wave events are removed, so a
    /// step event can be queued again for the same step.
    /// </summary>
    public Queue<TutorialEvent> GetPlayerEventQueue(int step, int wave)
    {
        Queue<TutorialEvent> queue = new Queue<TutorialEvent>();
        for (int i = 0; i < m_playerEventList.Count; i++)
        {
            if (m_playerEventList[i].m_isWave == false && m_playerEventList[i].m_step == step)
            {
                queue.Enqueue(m_playerEventList[i]);
            }
            else if (m_playerEventList[i].m_isWave == true && m_playerEventList[i].m_step == wave)
            {
                queue.Enqueue(m_playerEventList[i]);
                m_playerEventList.RemoveAt(i);
                i--;
            }
        }
        return queue;
    }

    /// <summary>
    /// Builds a new list and leaves the monster list unchanged.
    /// </summary>
    public List<TutorialEvent> GetMonsterEventList(int step)
    {
        List<TutorialEvent> eventList = new List<TutorialEvent>();
        for (int i = 0; i < m_monsterEventList.Count; i++)
        {
            if (m_monsterEventList[i].m_step == step)
            {
                eventList.Add(m_monsterEventList[i]);
            }
        }
        return eventList;
    }
}
