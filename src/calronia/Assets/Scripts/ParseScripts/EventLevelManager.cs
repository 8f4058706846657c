/*
 * Holds the state of a time-limited event: whether it is running, its id and dates, the event
 * definition, its levels and the player's ticket record, all fetched from Parse.
 * InitEventLevelManager decides from the current UTC time whether the event is live. The fetch
 * coroutines then fill the event data, level list and ticket, each waiting frame by frame on a
 * Parse task and reporting into a ParseResult. UpdateEventDay needs the event data loaded, and the
 * per-day getters need the index it sets. Progress getters derive reward level, ticket points and
 * level status from the ticket, and win tickets and chest claims go to Parse cloud functions as an
 * encrypted JSON payload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

using Parse;
using MiniJSON;

public class EventLevelManager : MonoBehaviour
{
    static private EventLevelManager m_instance = null;

    // Event Info
    private bool m_isEventRunning;
    private string m_eventId;
    private DateTime m_eventStartDate;
    private DateTime m_eventEndDate;

    private EventData m_eventData;
    private int m_dayIndex;

    /// <summary>
    /// The player's EventTicket row. It stays null when none exists, and every progress getter
    /// reads null as no progress.
    /// </summary>
    private ParseObject m_eventTicket;

    /// <summary>
    /// Event levels in LevelIndex order. FetchEventLevelData appends to this list and Reset empties
    /// it.
    /// </summary>
    private List<LevelData> m_eventLevelList;

    /// <summary>
    /// Encrypts the JSON payloads sent to the cloud functions.
    /// </summary>
    private ISec m_isec;


    static public EventLevelManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                // On first access this finds the scene's manager and marks it to survive scene
                // loads. It returns null if none exists.
                m_instance = (EventLevelManager)FindObjectOfType(typeof(EventLevelManager));
                if (m_instance != null)
                {
                    DontDestroyOnLoad(m_instance .gameObject);
                }
            }
            return m_instance;
        }
    }

    protected void Awake()
    {
        // The first instance creates the encryptor and an empty level list. Any later copy
        // destroys its GameObject.
        if (m_instance == null)
        {
            m_instance = this;

            m_isec = new ISec("EVENT_LEVEL_KEY_PLACEHOLDER");

            m_eventLevelList = new List<LevelData>();

            DontDestroyOnLoad(this);

            Debug.Log("EventLevelManager initialized");
        }
        else if (this != m_instance)
        {
            Destroy(gameObject);
        }
    }

    public void Reset()
    {
        // Clears the running flag, id, event data, day index and levels. The start and end dates
        // and the ticket are kept.
        m_isEventRunning = false;
        m_eventId = string.Empty;
        m_eventData = null;
        m_dayIndex = 0;
        m_eventLevelList.Clear();
    }

    public void InitEventLevelManager(string id, DateTime startDate, DateTime endDate)
    {
        // The event counts as running only when start <= now < end in UTC, so the end instant
        // itself is outside. Id and dates are stored only in that case, and otherwise earlier
        // values stay in place.
        m_isEventRunning = (TimeManager.Instance.GetCurrentUTC() >= startDate && TimeManager.Instance.GetCurrentUTC() < endDate);

        if (m_isEventRunning)
        {
            m_eventId = id;
            m_eventStartDate = startDate;
            m_eventEndDate = endDate;
        }
    }

    public void UpdateEventDay()
    {
        // The day index is the number of whole days since the start (truncated), wrapped into the
        // length of the color list. For example, with 7 colors and 9.5 days elapsed, 9 becomes 2.
        // This needs m_eventData, so it must run after FetchEventData, and the promo, bundle and
        // color getters read the index it sets.
        TimeSpan diff = TimeManager.Instance.GetCurrentUTC().Subtract(m_eventStartDate);
        m_dayIndex = (int)diff.TotalDays;

        while (m_dayIndex >= m_eventData.m_dayColors.Count)
        {
            // Loop it
            m_dayIndex -= m_eventData.m_dayColors.Count;
        }

        Debug.Log("EVENT DAY INDEX: " + m_dayIndex);
    }

    public bool RefreshEventBundlePurchase()
    {
        bool result = false;

        // Runs only for a running event and a player whose name is created. Every event bundle is
        // attempted, and the method returns true if at least one reset was reported.
        if (m_isEventRunning && ParseManager.Instance.IsPlayerNameCreated())
        {
            DateTime utc = TimeManager.Instance.GetCurrentUTC();

            for (int i = 0; i < Global.ShopCollectionData.m_eventBundleList.Count; i++)
            {
                bool isRefreshed = ParseManager.Instance.ResetEventBundlePurchaseDate(Global.ShopCollectionData.m_eventBundleList[i].m_bundleId, utc);
                if (isRefreshed)
                {
                    result = true;
                }
            }
        }

        return result;
    }

    //==================
    // Parse Operation
    //==================

    public IEnumerator FetchEventData(ParseResult r)
    {
        // Get the event info
        Debug.Log("Querying Event Data...");

        // Create the query.
        var query = ParseObject.GetQuery("EventData")
            .WhereEqualTo("EventId", m_eventId);

        // Start the query.
        Task<ParseObject> query_Task = query.FirstOrDefaultAsync();

        // Polls the Parse task once per frame instead of blocking the main thread.
        while (!query_Task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !query_Task.IsFaulted;

        // No matching row is not a fault: Success is true, m_eventData keeps its previous value
        // and only a warning is logged.
        if (query_Task.IsFaulted)
        {
            r.Exception = query_Task.Exception;
        } else if (query_Task.Result != null)
        {
            // The row's Data column holds JSON for the EventData definition.
            string data = (string)query_Task.Result["Data"];
            m_eventData = FileUtils.ParseDataFromJSON<EventData>(data);

            Debug.Log("Successfully Querying Event Data");
        } else
        {
            Debug.LogWarning("Failed to query Event Data");
        }
    }

    public IEnumerator FetchEventLevelData(ParseResult r)
    {
        // Get the event info
        Debug.Log("Querying Event Level...");

        // Create the query.
        var query = ParseObject.GetQuery("ZONE_EVENT")
            .WhereEqualTo("EventId", m_eventId)
            .OrderBy("LevelIndex");

        // Start the query.
        Task<IEnumerable<ParseObject>> query_Task = query.FindAsync();

        while (!query_Task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !query_Task.IsFaulted;

        if (query_Task.IsFaulted)
        {
            r.Exception = query_Task.Exception;
        }
        else 
        {
            // Each row's Data JSON becomes one LevelData, in LevelIndex order. Rows are appended,
            // so a second fetch without Reset adds to the existing entries.
            foreach (ParseObject result in query_Task.Result)
            {
                string data = (string)result["Data"];
                LevelData levelData = FileUtils.ParseDataFromJSON<LevelData>(data);

                m_eventLevelList.Add(levelData);
            }

            Debug.Log("Successfully Querying Event Level: " + m_eventLevelList.Count);
        }
    }

    public IEnumerator FetchEventTicket(ParseResult r, string eventId)
    {
        Debug.Log("Querying Event Ticket...");

        // Create the query.
        var query = ParseObject.GetQuery("EventTicket")
            .WhereEqualTo("UserId", ParseManager.Instance.GetUserId())
            .WhereEqualTo("EventId", eventId);

        // Start the query.
        Task<ParseObject> query_Task = query.FirstOrDefaultAsync();

        while (!query_Task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !query_Task.IsFaulted;

        if (query_Task.IsFaulted)
        {
            r.Exception = query_Task.Exception;
        } 
        else
        {
            // This may be null when the player has no ticket yet for this event, and it still
            // counts as a success.
            m_eventTicket = query_Task.Result;

            Debug.Log("Successfully Querying Event Ticket");
        }
    }

    public IEnumerator SendEventWinTicket(ParseResult r, bool completedBonus, int levelIndex, int ticketCount)
    {
        // Builds JSON with the event id, level index, ticket count and a 1/0 completed flag. It is
        // encrypted and sent as the single Value parameter of sendEventTicket, and the string
        // returned is not read: only the task's fault state decides Success.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("EventId", m_eventId);
        dict.Add("LevelIndex", levelIndex);
        dict.Add("TicketCount", ticketCount);

        if (completedBonus)
        {
            dict.Add("IsCompleted", 1);
        }
        else
        {
            dict.Add("IsCompleted", 0);
        }

        string jsonDict = Json.Serialize(dict);
        string encryptedText = m_isec.EncryptS(jsonDict);

        var param = new Dictionary<string, object>();
        param.Add("Value", encryptedText);

        Task<string> callTask = ParseCloud.CallFunctionAsync<string>("sendEventTicket", param);

        while (!callTask.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !callTask.IsFaulted;

        if (!r.Success)
        {
            r.Exception = callTask.Exception;
        }
        else
        {
            Debug.Log("Successfully sent event ticket");
        }
    }

    public IEnumerator ClaimEventChest(ParseResult r)
    {
        // Takes the same encrypted-payload path as SendEventWinTicket, carrying only the event id,
        // for the claimEventReward function.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("EventId", m_eventId);

        string jsonDict = Json.Serialize(dict);
        string encryptedText = m_isec.EncryptS(jsonDict);

        var param = new Dictionary<string, object>();
        param.Add("Value", encryptedText);

        Task<string> callTask = ParseCloud.CallFunctionAsync<string>("claimEventReward", param);

        while (!callTask.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !callTask.IsFaulted;

        if (!r.Success)
        {
            r.Exception = callTask.Exception;
        }
    }

    //=============
    // Get Method
    //=============

    public ShopItem GetRandomEventShopItem()
    {
        if (m_eventData != null)
        {
            return m_eventData.GetRandomEventBoxReward();
        }

        // Without event data this falls back to a single gold item, so callers always get an item.
        Debug.LogWarning("Event Data is NULL!");
        return new ShopItem(SHOP_ITEM_TYPE.GOLD, 1);
    }

    public List<POWER_CARD_COLOR> GetColorsPerDay()
    {
        return m_eventData.m_dayColors;
    }

    public string GetEventTicketLabel(int count = 1)
    {
        string label = string.Empty;

        if (count == 1)
        {
            // Chooses the singular or plural localization key, each suffixed with the event id,
            // and looks it up in the Common sheet.
            label = string.Format("ui_event_ticket_{0}", m_eventId);
        }
        else
        {
            label = string.Format("ui_event_tickets_{0}", m_eventId);
        }

        return Language.Get(label, "Common");
    }

    public POWER_CARD_COLOR GetRewardBoxColor()
    {
        // These reward getters index the event data by the ticket's reward level, so they need
        // FetchEventData to have succeeded.
        return m_eventData.GetRewardBoxColor(GetEventRewardLevel());
    }

    public POWER_CARD_COLOR GetNextRewardBoxColor()
    {
        return m_eventData.GetNextRewardBoxColor(GetEventRewardLevel());
    }

    public int GetTicketRequiredCount()
    {
        return m_eventData.GetTicketRequiredCount(GetEventRewardLevel());
    }

    public List<ShopItem> GetRewardBoxItemList()
    {
        return m_eventData.GetRewardBoxItemList(GetEventRewardLevel());
    }

    public bool GetIsAllRewardClaimed()
    {
        // All rewards count as claimed once the reward level reaches the total, for example level
        // 3 of 3.
        return GetEventRewardLevel() >= m_eventData.GetTotalRewardCount();
    }

    public bool GetIsRewardBoxProgressCompleted()
    {
        // Compares the points earned inside the current box with that box's requirement.
        return GetEventTicketPoint() >= m_eventData.GetTicketRequiredCount(GetEventRewardLevel());
    }

    public int GetEventTicketPoint()
    {
        if (m_eventTicket != null)
        {
            // Points are counted within the current reward box: the ticket's total minus what
            // earlier boxes required. For example, 25 total with 20 needed before gives 5.
            int ticketPoints = EventLevelUtils.GetEventTicketPoint(m_eventTicket);
            int previousRequiredCount = m_eventData.GetPreviousTicketRequiredCount(GetEventRewardLevel());

            return ticketPoints - previousRequiredCount;
        }
        else {
            return 0;
        }
    }

    public int GetEventRewardLevel()
    {
        if (m_eventTicket != null)
        {
            return EventLevelUtils.GetEventTicketRewardLevel(m_eventTicket);
        }
        else
        {
            return 0;
        }
    }

    public LEVEL_STATUS GetEventLevelStatus(int levelIndex)
    {
        if (m_eventTicket != null)
        {
            // Get Completed
            List<object> eventCompleteList = EventLevelUtils.GetEventTicketCompletedLevelList(m_eventTicket);
            List<object> eventBonusList = EventLevelUtils.GetEventTicketSpeedBonusLevelList(m_eventTicket);

            // Level 0 always starts unlocked. A level in the bonus list becomes BEST_COMPLETED;
            // otherwise it is unlocked when it or the level before it is in the completed list.
            // Example: completed {0, 1} and bonus {1} give level 1 BEST_COMPLETED, level 2
            // UNLOCKED and level 3 LOCKED.
            LEVEL_STATUS status = LEVEL_STATUS.LOCKED;

            // Always unlock first level
            if (levelIndex == 0)
            {
                status = LEVEL_STATUS.UNLOCKED;
            }

            // Check for Bonus Complete
            for (int i = 0; i < eventBonusList.Count; i++)
            {
                // Entries are untyped objects, so Convert.ToInt32 turns whatever numeric form they
                // hold into an int.
                int index = Convert.ToInt32(eventBonusList[i]);
                if (levelIndex == index)
                {
                    status = LEVEL_STATUS.BEST_COMPLETED;
                    break;
                }
            }

            // Check for Normal Complete
            if (status != LEVEL_STATUS.BEST_COMPLETED)
            {
                for (int i = 0; i < eventCompleteList.Count; i++)
                {
                    int index = Convert.ToInt32(eventCompleteList[i]);
                    // Compare the PREVIOUS LEVEL
                    if (index == levelIndex - 1 || index == levelIndex)
                    {
                        status = LEVEL_STATUS.UNLOCKED;
                        break;
                    }
                }
            }

            return status;
        } else
        {
            // Event Ticket is NULL, meaning only first level is unlocked
            if (levelIndex == 0)
            {
                return LEVEL_STATUS.UNLOCKED;
            } else
            {
                return LEVEL_STATUS.LOCKED;
            }
        }
    }

    public List<LevelData> GetEventLevelList()
    {
        return m_eventLevelList;
    }

    public int GetEventDayIndex()
    {
        return m_dayIndex;
    }

    public string GetEventDayPromoId()
    {
        if (m_isEventRunning)
        {
            // Indexed by m_dayIndex, so UpdateEventDay must have run, and the promo and bundle
            // lists need an entry for every day index.
            return m_eventData.m_promoIdList[m_dayIndex];
        }

        return null;
    }

    public string GetEventDayBundleId()
    {
        if (m_isEventRunning)
        {
            return m_eventData.m_bundleIdList[m_dayIndex];
        }

        return null;
    }

    public POWER_CARD_COLOR GetEventDayColor()
    {
        // Unlike the other per-day getters, this checks online state rather than whether the event
        // is running. Offline it returns RED.
        if (ParseManager.Instance.GetIsOnline())
        {
            return m_eventData.m_dayColors[m_dayIndex];
        } 

        return POWER_CARD_COLOR.RED;
    }

    public bool GetIsEventRunning()
    {
        return m_isEventRunning;
    }

    public string GetEventId()
    {
        if (m_isEventRunning)
        {
            return m_eventId;
        }

        return string.Empty;
    }

    public DateTime GetEventStartDate()
    {
        // When no event is running, both date getters return the current local time.
        if (m_isEventRunning)
        {
            return m_eventStartDate;
        }

        return DateTime.Now;
    }

    public DateTime GetEventEndDate()
    {
        if (m_isEventRunning)
        {
            return m_eventEndDate;
        }

        return DateTime.Now;
    }
}
