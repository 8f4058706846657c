/*
 * Holds a scene-configured list of menu tutorial events and hands out those matching a menu state
 * and step in list order. Each event handed out is removed from the list, so it is returned at
 * most once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class TutorialMenuScript : MonoBehaviour
{
    public List<TutorialMenuEvent> m_eventList;

    public Queue<TutorialMenuEvent> GetEventQueue(TUTORIAL_MENU_STATE state, int step)
    {
        Queue<TutorialMenuEvent> queue = new Queue<TutorialMenuEvent>();
        for (int i = 0; i < m_eventList.Count; i++)
        {
            if (m_eventList[i].IsTriggerStateMatched(state) == true && m_eventList[i].m_step == step)
            {
                queue.Enqueue(m_eventList[i]);
                m_eventList.RemoveAt(i);
                i--;
            }
        }
        return queue;
    }

    public bool IsEventListEmpty()
    {
        return m_eventList.Count == 0;
    }
}
