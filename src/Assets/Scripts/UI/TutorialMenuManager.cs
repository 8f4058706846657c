/*
 * Runs menu tutorials. It picks which configured TutorialMenuSet applies from saved progress and
 * game state, then, when a menu state is activated, takes that set's matching events and shows
 * them one at a time through a single tutorial popup. InitTutorialMenuManager clears state and
 * runs the selection, and it has to be called before ActivateMenuTutorial. Each shown event raises
 * a step counter that decides which events the next activation gets. Events move on after a popup
 * tap on a message, the end of a story, or an outside ShowNextEvent call. Unlock sets are checked
 * first, and a set is marked completed as soon as its events are fetched.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One scripted tutorial step set up in the scene; which fields matter depends on m_type, as
/// ShowNextEvent reads them.
/// </summary>
[System.Serializable]
public class TutorialMenuEvent
{
    public TUTORIAL_MENU_EVENT_TYPE m_type;
    /// <summary>
    /// Treated as bit flags: an event can be set to fire for several menu states at once.
    /// </summary>
    public TUTORIAL_MENU_STATE m_triggerState;
    /// <summary>
    /// Compared with the manager's running step count, so this event is only picked up when exactly
    /// this many events have been shown before it.
    /// </summary>
    public int m_step;

    // For message
    public string m_msg;
    public tk2dBaseSprite.Anchor m_msgAnchor = tk2dBaseSprite.Anchor.MiddleCenter;
    public Vector2 m_msgPos;

    // For indicator
    public Transform m_indicatorRelative;
    public bool m_showIndicator;
    public bool m_indiUp;

    public Vector2 m_indiPos;
    /// <summary>
    /// When set, the target is found by m_targetButtonTag at show time instead of through
    /// m_targetButton.
    /// </summary>
    public bool m_buttonByTag;
    public GameObject m_targetButton;
    public tk2dUIScrollableArea m_scrollArea;
    public float m_scrollValue;
    public GameObject m_dragToObject;
    public string m_targetButtonTag;
    /// <summary>
    /// When set, the popup's input blocking is turned off, so touches outside the target still
    /// reach the menu.
    /// </summary>
    public bool m_disableInputBlock;
    public bool m_showSlotHighlight;
    public bool m_forceToPlanetView;

    /// <summary>
    /// Every bit in state must also be set in the trigger: trigger 0b011 matches state 0b001 but
    /// not 0b100, and a state of 0 matches every trigger.
    /// </summary>
    public bool IsTriggerStateMatched(TUTORIAL_MENU_STATE state)
    {
        return (m_triggerState & state) == state;
    }
}

public class TutorialMenuManager : MonoBehaviour
{
    public PopupManager m_popupManager;
    /// <summary>
    /// All candidate sets, scanned in list order; when several non-unlock sets match, the last
    /// match becomes the current set.
    /// </summary>
    [HideInInspector]
    public List<TutorialMenuSet> m_tutorialSets;
    private TutorialMenuSet m_tutorialMenuSet;
    /// <summary>
    /// Null until the first unlock set matches; unlock sets are kept apart from m_tutorialMenuSet.
    /// </summary>
    private List<TutorialMenuSet> m_unlockingSets;
    private Queue<TutorialMenuEvent> m_eventQueue;
    private TutorialMenuEvent m_event;
    private PopupTutorialControlUI m_popup;
    /// <summary>
    /// Number of events shown since the last Init, across all queues, and passed to GetEventQueue
    /// to choose step-matched events.
    /// </summary>
    private int m_step;
    /// <summary>
    /// Layer forced onto the popup's whole hierarchy; a negative value leaves layers as they are.
    /// </summary>
    private int m_popupLayer;

    public void InitTutorialMenuManager(int popupLayer = -1)
    {
        m_tutorialMenuSet = null;
        m_eventQueue = null;
        m_event = null;
        m_popup = null;
        m_unlockingSets = null;
        // Resetting m_popup here means the next selection fetches the popup again and subscribes
        // to its callback again.
        m_step = 0;

        m_popupLayer = popupLayer;

        UpdateMenuTutorialScript();
    }

    public void HideMenuTutorial()
    {
        // Does nothing until a selection has created the popup.
        if (m_popup == null)
        {
            return;
        }

        // Hides only while an event is current; the remaining queue and the chosen set are kept,
        // so ShowNextEvent can carry on later.
        if (m_event != null)
        {
            m_popup.Reset();
            m_popup.gameObject.SetActive(false);
            m_event = null;

            Global.IsBackButtonDisabled = false;
        }
    }

    public bool HasTutorial()
    {
        // True only while a set is chosen and one of its events is on screen or waiting for an
        // action.
        return (m_tutorialMenuSet != null && m_event != null);
    }

    public string GetCurrentTutorialScriptKey()
    {
        if (m_tutorialMenuSet == null)
        {
            return null;
        }
        return m_tutorialMenuSet.m_tutorialKey;
    }

    /// <summary>
    /// A set is considered only when its own key is not completed and its disable key, if any, is
    /// not completed. m_tutorialMenuSet is not cleared first, so a set chosen by an earlier call
    /// stays unless a later match replaces or clears it.
    /// </summary>
    public void UpdateMenuTutorialScript()
    {
        for (int i = 0; i < m_tutorialSets.Count; i++)
        {
            bool completeMatch = false;
            if (ParseManager.Instance.IsTutorialCompleted(m_tutorialSets[i].m_tutorialKey) == false)
            {
                // check disable key
                if(string.IsNullOrEmpty(m_tutorialSets[i].m_disableKey)==false && ParseManager.Instance.IsTutorialCompleted(m_tutorialSets[i].m_disableKey)==true)
                {
                    continue;
                }

                switch (m_tutorialSets[i].m_matchType)
                {
                    case TUTORIAL_MATCH_TYPE.BY_TUTORIAL_KEY:
                        // An empty match key counts as met, so such a set matches whenever it is
                        // not yet completed.
                        if (ParseManager.Instance.IsTutorialCompleted(m_tutorialSets[i].m_matchKey) == true || string.Equals(m_tutorialSets[i].m_matchKey, string.Empty) == true)
                        {
                            completeMatch = true;
                        }
                        break;
                    case TUTORIAL_MATCH_TYPE.BY_LEVEL:
                        // The current zone, difficulty and level index must all equal the set's
                        // values.
                        if (ZoneManager.Instance.GetZone() == m_tutorialSets[i].m_zone && ZoneManager.Instance.GetZoneDifficulty() == m_tutorialSets[i].m_difficulty && Singleton<GameSession>.Instance.GetLevelData().m_levelIndex == m_tutorialSets[i].m_levelIndex)
                        {
                            completeMatch = true;
                        }
                        break;
                    case TUTORIAL_MATCH_TYPE.BY_COMPLETED_LEVEL:
                        if (ParseManager.Instance.IsLevelCompleted(m_tutorialSets[i].m_zone, m_tutorialSets[i].m_difficulty, m_tutorialSets[i].m_levelIndex) == true)
                        {
                            completeMatch = true;
                        }
                        break;
                    case TUTORIAL_MATCH_TYPE.BY_DAILY_EVENT:
                        if (Singleton<GameSession>.Instance.GetLevelData().m_levelType == LEVEL_TYPE.DAILY && ParseManager.Instance.GetDailyEventLevel() == m_tutorialSets[i].m_levelIndex)
                        {
                            completeMatch = true;
                        }
                        break;
                    case TUTORIAL_MATCH_TYPE.BY_RESOURCES:
                        // Only DNA_SET is checked here; any other item type logs a warning and
                        // never matches.
                        switch (m_tutorialSets[i].m_itemType)
                        {
                            case SHOP_ITEM_TYPE.DNA_SET:
                                if (ParseManager.Instance.GetDNA(ALIEN_DNA.TOTAL) >= m_tutorialSets[i].m_itemValue)
                                {
                                    completeMatch = true;
                                }
                                break;
                            default:
                                Debug.LogWarning(m_tutorialSets[i].m_itemType + " not implemented yet!");
                                break;
                        }
                        break;
                    case TUTORIAL_MATCH_TYPE.BY_PLAYER_LEVEL:
                        // Example: player level index 4 plus 1 is 5, which meets a set whose
                        // m_levelIndex is 5 or less.
                        if (ParseManager.Instance.GetPlayerLevelIndex() + 1 >= m_tutorialSets[i].m_levelIndex ) 
                        {
                            completeMatch = true;
                        }
                        break;
                    case TUTORIAL_MATCH_TYPE.BY_ALIEN_HATCHED:
                        // Counts aliens whose stored star value is above zero: values 2, 0 and 1
                        // give 2, which matches an m_itemValue of 2 or less.
                        Dictionary<string, object> dict = ParseManager.Instance.GetAliensStarDict();

                        int count = 0;
                        foreach (string key in dict.Keys)
                        {
                            int star = System.Convert.ToInt32(dict[key]);
                            if (star > 0)
                            {
                                count++;
                            }
                        }
                        if (count >= m_tutorialSets[i].m_itemValue)
                        {
                            completeMatch = true;
                        }

                        break;
                }
            }

            if (completeMatch == true)
            {
                // Unlock sets pile up here and do not replace the current set;
                // ActivateMenuTutorial tries them first.
                if (m_tutorialSets[i].m_isUnlockEvent == true)
                {
                    if (m_unlockingSets == null)
                    {
                        m_unlockingSets = new List<TutorialMenuSet>();
                    }
                    m_unlockingSets.Add(m_tutorialSets[i]);
                }
                else if (m_tutorialSets[i].m_isOnlineTutorial == true && ParseManager.Instance.GetIsOnline() == false)
                {
                    m_tutorialMenuSet = null;
                    ParseManager.Instance.AddCompletedTutorial(m_tutorialSets[i].m_tutorialKey);	// not allow offline
                }
                else if (m_tutorialSets[i].m_isEventTutorial == true && EventLevelManager.Instance.GetIsEventRunning() == false) {
                    m_tutorialMenuSet = null;
                }
                else
                {                 
                    m_tutorialMenuSet = m_tutorialSets[i];
                    Debug.Log("Tutorial: " + m_tutorialMenuSet.m_menuScript.name + " found!");
                }
            }
        }

        // Tutorial exists, and no popup?
        if ((m_tutorialMenuSet != null || m_unlockingSets != null) && m_popup == null)
        {
            m_popup = (PopupTutorialControlUI)m_popupManager.GetPopup(POPUP_TYPE.TUTORIAL_CONTROL);
            m_popup.PopupTutorialControlCallback += PopupTutorialControlCallback;

            // refactor the layer and set it to false
            if (m_popupLayer >= 0)
            {
                Transform[] transforms = m_popup.gameObject.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < transforms.Length; i++)
                {
                    transforms[i].gameObject.layer = m_popupLayer;
                }
            }

            // Kept hidden until ShowNextEvent displays an event.
            m_popup.gameObject.SetActive(false);

            Debug.Log("PopupTutorialControl has been initialized by TutorialMenuManager");
        }
    }

    /// <summary>
    /// Returns true when an event was shown. Unlock sets come first: the first one with events for
    /// this state and step is shown right away, marked completed and returns true, whatever
    /// showEvent says. Its events are removed from its script, so it cannot show them twice.
    /// </summary>
    public bool ActivateMenuTutorial(TUTORIAL_MENU_STATE state, bool eventFlag = true, bool showEvent = true)
    {
        bool show = false;
        if (m_unlockingSets != null)
        {
            for (int i = 0; i < m_unlockingSets.Count; i++)
            {
                Queue<TutorialMenuEvent> queue = m_unlockingSets[i].m_menuScript.GetEventQueue(state, m_step);
                if (queue.Count > 0)
                {
                    m_eventQueue = queue;
                    ShowNextEvent();
                    ParseManager.Instance.AddCompletedTutorial(m_unlockingSets[i].m_tutorialKey);
                    return true;
                }
            }
        }

        if (m_tutorialMenuSet != null)
        {
            // Clears any event still on screen before a new queue replaces the old one.
            HideMenuTutorial();

            // remove the event if not applicable (Speed Bonus)
            if (m_tutorialMenuSet.m_isSpeedBonusEvent == true && eventFlag == false)
            {
                m_tutorialMenuSet = null;
                m_eventQueue = null;
                m_event = null;
                return false;
            }

            // Fetching removes these events from the set's script. With showEvent false they stay
            // queued, and the set is still marked completed, so only a later ShowNextEvent call
            // will display them.
            m_eventQueue = m_tutorialMenuSet.m_menuScript.GetEventQueue(state, m_step);
            if (m_eventQueue.Count > 0)
            {
                ParseManager.Instance.AddCompletedTutorial(m_tutorialMenuSet.m_tutorialKey);

                if (showEvent)
                {
                    show = true;
                    ShowNextEvent();
                }
            }
        }
        else
        {
            // With no set chosen, the queue and current event are cleared but the popup is left as
            // it is.
            m_eventQueue = null;
            m_event = null;
        }

        return show;
    }

    public void ShowNextEvent()
    {
        // The back button stays disabled from here until the tutorial is hidden or an event type
        // re-enables it.
        if (m_eventQueue != null && m_eventQueue.Count > 0)
        {
            Global.IsBackButtonDisabled = true;
            m_event = m_eventQueue.Dequeue();
            // Runs before the event's own handling so the main menu is already showing the planet
            // view when the popup appears.
            if (m_event.m_forceToPlanetView == true)
            {
                MainMenuController mainCtrlr = FindObjectOfType<MainMenuController>();
                if (mainCtrlr != null)
                {
                    mainCtrlr.TutorialForceBackButtonCallback();	// generate a flag that prevent showing planet menu UI in the first place
                }
            }

            switch (m_event.m_type)
            {
                // Empty and reset events open no popup, and the popup callback does not advance
                // them, so the next event waits for another ShowNextEvent call.
                case TUTORIAL_MENU_EVENT_TYPE.EMPTY_EVENT:
                    Global.IsBackButtonDisabled = false;
                    Debug.Log("Empty event");
                    break;
                case TUTORIAL_MENU_EVENT_TYPE.RESET_DAILY_QUEST:
                    Global.IsBackButtonDisabled = false;

                    ParseManager.Instance.ResetDailyMissionDict(true);	// Reset Missions
                    AchievementManager.Instance.ResetDailyAchievementList();	// Reset Daily Missions

                    Debug.Log("Reset Daily Quest");
                    break;
                case TUTORIAL_MENU_EVENT_TYPE.SHOW_MESSAGE:
                    m_popup.gameObject.SetActive(true);
                    m_popup.Reset();
                    // The scroll position is set before the message appears, so the highlighted
                    // content is in view.
                    if (m_event.m_scrollArea != null)
                    {
                        m_event.m_scrollArea.Value = m_event.m_scrollValue;
                    }
                    // replace message if event tutorial
                    string key = m_event.m_msg;
                    // For event tutorials the message key gets the running event's id: key "msg"
                    // with event id 7 becomes "msg_7".
                    if(m_tutorialMenuSet != null && m_tutorialMenuSet.m_isEventTutorial == true) {
						key = string.Format("{0}_{1}", key, EventLevelManager.Instance.GetEventId());
					}

                    m_popup.SetShowMessageOnly(key, (Vector2)GetMessagePosition(m_event.m_msgPos, m_event.m_msgAnchor));
                    if (m_event.m_showIndicator == true)
                    {
                        m_popup.ShowIndicator(m_event.m_indicatorRelative, (Vector3)m_event.m_indiPos, m_event.m_indiUp);
                    }
                    break;
                case TUTORIAL_MENU_EVENT_TYPE.CLICK_BUTTON:
                    m_popup.gameObject.SetActive(true);
                    m_popup.Reset();
                    m_popup.SetMessageLabel(m_event.m_msg, false, (Vector2)GetMessagePosition(m_event.m_msgPos, m_event.m_msgAnchor));
                    if (m_event.m_showIndicator == true)
                    {
                        m_popup.ShowIndicator(m_event.m_indicatorRelative, (Vector3)m_event.m_indiPos, m_event.m_indiUp);
                    }
                    // Scrolling is turned off while the player has to press the target button.
                    if (m_event.m_scrollArea != null)
                    {
                        m_event.m_scrollArea.enabled = false;
                    }

                    GameObject button = FindTargetGameObject(m_event);
                    // A missing target found by tag is passed on as null after
                    // FindTargetGameObject logs an error.
                    m_popup.SetClickableButton(button, -30.0f);
                    m_popup.SetInputUIEnabled(!m_event.m_disableInputBlock);
                    break;
                case TUTORIAL_MENU_EVENT_TYPE.DRAG_OBJECT:
                    m_popup.gameObject.SetActive(true);
                    m_popup.Reset();
                    m_popup.SetMessageLabel(m_event.m_msg, false, (Vector2)GetMessagePosition(m_event.m_msgPos, m_event.m_msgAnchor));
                    if (m_event.m_showIndicator == true)
                    {
                        m_popup.ShowIndicator(m_event.m_indicatorRelative, (Vector3)m_event.m_indiPos, m_event.m_indiUp);
                    }

                    GameObject dragButton = FindTargetGameObject(m_event);
                    // With no target found, no draggable is set, but the popup is still shown with
                    // its message.
                    if (dragButton != null)
                    {
                        // The last argument differs depending on whether input blocking is on: -30
                        // when it is, 999 when m_disableInputBlock is set.
                        if (!m_event.m_disableInputBlock)
                        {
                            m_popup.SetDraggableButton(dragButton, m_event.m_dragToObject, m_event.m_showSlotHighlight, -30.0f);
                        }
                        else
                        {
                            m_popup.SetDraggableButton(dragButton, m_event.m_dragToObject, m_event.m_showSlotHighlight, 999f);
                        }
                    }

                    m_popup.SetInputUIEnabled(!m_event.m_disableInputBlock);

                    break;
                case TUTORIAL_MENU_EVENT_TYPE.SHOW_GUILD_STORY:
                    StoryController story = LoadingManager.Instance.InitStoryController();
                    story.gameObject.SetActive(true);
                    // The story's end callback moves the tutorial on to the next event.
                    story.OnStoryEndedCallback += OnStoryEndedCallback;
                    story.SetStoryType(STORY_TYPE.GUILD, false);

                    break;
            }
            // Counted for every dequeued event, including empty and reset events, which shifts the
            // step that later activations match.
            m_step++;
        }
        else
        {
            // An empty or missing queue ends the tutorial by hiding the popup and re-enabling the
            // back button.
            HideMenuTutorial();
            Debug.Log("No more events");
        }
    }

    /// <summary>
    /// A tag lookup, when enabled, overrides the direct reference; a failed lookup logs an error
    /// and returns null.
    /// </summary>
    private GameObject FindTargetGameObject(TutorialMenuEvent e)
    {
        GameObject target = e.m_targetButton;
        if (e.m_buttonByTag == true)
        {
            target = GameObject.FindWithTag(e.m_targetButtonTag);
            if (target == null)
            {
                Debug.LogError("GameObject not found | " + e.m_targetButtonTag);
            }
        }
        return target;
    }

    /// <summary>
    /// Moves a message anchored top or bottom by how far that anchor object sits from 480 or -480
    /// local Y. Example: TopAnchor at y 560 gives +80, so a message at y 100 moves to 180;
    /// BottomAnchor at -520 gives -40. Other anchors, or a missing anchor object, leave the
    /// position as it is.
    /// </summary>
    private Vector3 GetMessagePosition(Vector3 pos, tk2dBaseSprite.Anchor anchor)
    {
        if (anchor == tk2dBaseSprite.Anchor.UpperCenter)
        {
            GameObject anchorObject = GameObject.FindWithTag("TopAnchor");
            if (anchorObject != null)
            {
                float diff = anchorObject.transform.localPosition.y - 480.0f;
                pos.y += diff;
            }
            else
            {
                Debug.LogWarning("Failed to find TopAnchor object");
            }
        }
        else if (anchor == tk2dBaseSprite.Anchor.LowerCenter)
        {
            GameObject anchorObject = GameObject.FindWithTag("BottomAnchor");
            if (anchorObject != null)
            {
                float diff = anchorObject.transform.localPosition.y + 480.0f;
                pos.y += diff;
            }
            else
            {
                Debug.LogWarning("Failed to find BottomAnchor object");
            }
        }
        return pos;
    }

    private void OnStoryEndedCallback(StoryController story)
    {
        // Unsubscribes first, so this handler runs only once for this story.
        story.OnStoryEndedCallback -= OnStoryEndedCallback;
        story.gameObject.SetActive(false);

        ShowNextEvent();
    }

    private void PopupTutorialControlCallback(PopupTutorialControlUI popup)
    {
        // Only message events move on when the popup reports a tap; click, drag and other events
        // ignore it.
        if (m_event != null)
        {
            switch (m_event.m_type)
            {
                case TUTORIAL_MENU_EVENT_TYPE.SHOW_MESSAGE:
                    ShowNextEvent();
                    break;
                default:
                    break;
            }
        }
        else
        {
            Debug.Log("Event cannot be NULL!");
        }
    }
}
