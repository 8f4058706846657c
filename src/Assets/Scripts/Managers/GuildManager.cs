/*
 * Holds the signed-in player's guild state in one persistent Unity object and keeps it in step
 * with a Parse backend through class queries and cloud functions. Most network methods are
 * coroutines that start a Parse task and poll it once per frame, then write IsCompleted, Success
 * and usually Exception into a result object the caller supplies. Many of them also refill a
 * cached list and raise a matching event. InitGuildManager sets the load order: first the
 * GuildUser row, then the week ids, grace dates and last week's ranking, then the guild, its
 * members and its leader, sub-leads and warriors. The getters answer rank, role, chest and tier
 * questions from these caches and from the constants that GetGuildConstants loads. ClearGuildData
 * drops membership data, and Reset also drops week data and every event subscriber.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MiniJSON;
using UnityEngine;
using Parse;

public class GuildManager : MonoBehaviour
{
    /// <summary>
    /// Default limit for QueryFirstGuildMessages, which returns at most this many of the newest
    /// GuildChat rows for a guild.
    /// </summary>
    public const int MAX_MSG_COUNT = 200;

    /// <summary>
    /// Passed to the ISec constructor in Awake. The resulting m_isec turns the JSON payloads of
    /// winGame, purchaseGems and sendCardPoints into the single "Value" parameter those cloud
    /// functions receive.
    /// </summary>
    public const string CIPHER_KEY = "YOUR_CIPHER_KEY";

    private static GuildManager m_instance = null;
    /// <summary>
    /// Lazily looks up a GuildManager in the loaded scenes when Awake has not yet assigned one, and
    /// marks its GameObject to survive scene loads. The getter returns null if no instance exists
    /// anywhere, so callers running before any GuildManager is loaded get nothing back.
    /// </summary>
    public static GuildManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<GuildManager>();

                if (m_instance != null)
                    DontDestroyOnLoad(m_instance.gameObject);
            }

            return m_instance;
        }
    }

    /// <summary>
    /// Handlers receive this manager as their argument. Each event fires only on a success path:
    /// guild updates from QueryCurrentGuild and LeaveGuild, user updates from QueryCurrentUser, and
    /// the others from the query with the matching name. Reset removes all subscribers, so
    /// listeners must subscribe again after a reset.
    /// </summary>
    public event GuildManagerDelegate OnGuildUpdatedCallback;
    public event GuildManagerDelegate OnUserUpdatedCallback;
    public event GuildManagerDelegate OnMemberUpdatedCallback;
    public event GuildManagerDelegate OnSpecialMemberUpdatedCallback;
    public event GuildManagerDelegate OnJoinRequestUpdatedCallback;
    public event GuildManagerDelegate OnGuildRewardsUpdatedCallback;
    public event GuildManagerDelegate OnFriendGuildsUpdatedCallback;    

    /// <summary>
    /// These are public, so Unity serializes them and they are filled in the Inspector.
    /// GetRandomGuildIconColorIndex and GetRandomGuildBgColorIndex return indices into these two
    /// arrays.
    /// </summary>
    public Color[] m_guildBgColors;
    public Color[] m_guildIconColors;

    /// <summary>
    /// Cached result of GetPopupManager. OnSceneLoadedCallback and Reset set it back to null, so
    /// the next lookup searches the scene that is current at that time.
    /// </summary>
    private PopupManager m_popupManager;

    /// <summary>
    /// Guild row whose objectId equals m_user's GuildId, set by QueryCurrentGuild. It stays null
    /// when the user has no guild or no row matched, and ClearGuildData sets it back to null. Many
    /// getters check it before use.
    /// </summary>
    private ParseObject m_guild;
    /// <summary>
    /// GuildUser row whose UserId is the current player, set by QueryCurrentUser. Its GuildId
    /// decides GetHasGuild, and its join date decides IsNewGuildMember.
    /// </summary>
    private ParseObject m_user;

    private List<ParseObject> m_suggestedGuildList;
    private List<ParseObject> m_guildUserList;
    private List<ParseObject> m_friendGuildList;
    private List<ParseObject> m_joinGuildRequestList;
    private List<ParseObject> m_joinGuildRequestSentList;
    private List<ParseObject> m_guildRewardList;
    private List<ParseObject> m_guildSpecialUserList;
    /// <summary>
    /// Live Guild rows for the current week, sorted by TotalScore descending (QueryTop100Ranking).
    /// The list after it holds last week's top guilds rebuilt in snapshot order
    /// (QueryPrev100Ranking).
    /// </summary>
    private List<ParseObject> m_top100GuildList;
    private List<ParseObject> m_prev100GuildList;

    //Invitations
    private List<ParseObject> m_receivedGuildList;
    /// <summary>
    /// Received GuildInvite rows, at most one per guild and never one for the player's own guild;
    /// QueryReceivedGuilds applies both filters.
    /// </summary>
    private List<ParseObject> m_receivedInvitationList;
    /// <summary>
    /// Receiver ids of GuildInvite rows this player sent, filled by QueryFriendUsers and extended
    /// by InviteFriend; IsFriendInvited searches it.
    /// </summary>
    private List<string> m_invitedFriendIdList;
    private List<ParseUser> m_friendList;

    //Special Guild Members
    private List<PowerCardData> m_guildCardList;

    //Chest
    private List<ParseObject> m_chestTicketList;
    /// <summary>
    /// Chest points summed per player name over the GuildChestTicket rows of the week that
    /// InitGuildChest chose.
    /// </summary>
    private Dictionary<string, int> m_chestContributorDict;

    /// <summary>
    /// Reference point for every tier-indexed array below; a tier maps to index m_defaultTier -
    /// tier.
    /// </summary>
    private int m_defaultTier;
    private int m_memberInactiveDays;
    /// <summary>
    /// Four arrays from getGuildConstants, indexed by m_defaultTier - tier through
    /// GetTierRequirement, GetMaxMemberCount, GetMaxWarriorCount and GetMaxSubLeadCount.
    /// </summary>
    private int[] m_tierExpRequirements;
    private int[] m_maxMemberCounts;
    private int[] m_MaxWarriorCounts;
    private int[] m_maxSubLeadCounts;
    private int m_coinMissionRequirement;
    private int m_killMissionRequirement;
    private int m_coinContributionPercent;
    private int m_coinRewardCount;
    private int m_killRewardCount;
    /// <summary>
    /// Indexed by the GUILD_CHEST_TYPE value that GetRankingRewardIndex returns, so the server's
    /// arrays must follow that enum's order.
    /// </summary>
    private int[] m_rankExtraGems;
    private int[] m_rankExtraCoins;

    /// <summary>
    /// Points needed to pass each chest level, used in order by CalculateChestProgress.
    /// GetChestRequirement reads only the first four entries.
    /// </summary>
    private int[] m_chestRequirements;
    /// <summary>
    /// When this equals m_lastWeekId, InitGuildChest treats last week as having no chest to claim
    /// and shows the current week instead.
    /// </summary>
    private string m_chestLaunchWeekId;
    /// <summary>
    /// Reward lists kept as the raw deserialized JSON lists. GetChestRewards selects one of them by
    /// chest type.
    /// </summary>
    private List<object> m_chestDiamondRewards;
    private List<object> m_chestTitaniumRewards;
    private List<object> m_chestPlatinumRewards;
    private List<object> m_chestGoldRewards;
    private List<object> m_chestSilverRewards;
    private List<object> m_chestBronzeRewards;
    private List<object> m_chestLuckyRewards;

    /// <summary>
    /// Set by InitGuildChest. False only on the path where last week's chest is still open to
    /// claim; on that path the ticket data loaded is last week's rather than this week's.
    /// </summary>
    private bool m_isChestClaimed;

    /// <summary>
    /// True from the start of QueryCurrentUser until its task completes, so callers can tell that
    /// m_user may be about to change.
    /// </summary>
    private bool m_isQueryingUser;

    /// <summary>
    /// Cache for the parameterless GetUserRole. QueryCurrentGuild and ClearGuildData clear the
    /// flag, so the role is worked out again for a new guild row.
    /// </summary>
    private bool m_isUserRoleUpdated;
    private GUILD_ROLE m_userRole;

    /// <summary>
    /// Week ids from the serverweekids cloud function. They filter the ranking, chest and top-100
    /// queries, and they stay null until QueryWeekIds succeeds or after Reset.
    /// </summary>
    private string m_weekId;
    private string m_lastWeekId;
    private string m_lastTwoWeekId;
    /// <summary>
    /// Ranking snapshots from GuildLastRanking. Each entry is a dictionary with at least a
    /// "guildId" key, and an entry's list position plus one is that guild's rank.
    /// </summary>
    private List<object> m_last1000Guilds;
    private List<object> m_lastTwoWeek100Guilds;

    /// <summary>
    /// Dates from servergracedate. m_mondayDate separates members who joined this week from older
    /// members in IsNewGuildMember.
    /// </summary>
    private DateTime m_graceDate;
    private DateTime m_mondayDate;
    private DateTime m_sundayDate;

    public DateTime GraceDate { get { return m_graceDate; } }
    public DateTime MondayDate { get { return m_mondayDate; } }
    public DateTime SundayDate { get { return m_sundayDate; } }
    public string LastWeekId { get { return m_lastWeekId; } }
    public string LastTwoWeekId { get { return m_lastTwoWeekId; } }
    public string WeekId { get { return m_weekId; } }

    public delegate void GuildManagerDelegate(GuildManager manager);

    private ISec m_isec;


    #region Unity Functions

    /// <summary>
    /// Singleton setup. The first instance to wake, or the one Instance already found, keeps
    /// itself, allocates every list and subscribes to scene loads. Any later copy destroys its own
    /// GameObject, so only one manager survives scene changes. The list capacities are only initial
    /// sizes and set no limit.
    /// </summary>
    protected void Awake()
    {
        if (m_instance == null || m_instance == this)
        {
            m_instance = this;

            m_suggestedGuildList = new List<ParseObject>(100);
            m_guildUserList = new List<ParseObject>(50);
            m_friendGuildList = new List<ParseObject>(50);

            m_joinGuildRequestList = new List<ParseObject>(15);
            m_joinGuildRequestSentList = new List<ParseObject>(15);

            m_guildRewardList = new List<ParseObject>(20);
            m_guildSpecialUserList = new List<ParseObject>(10);

            m_top100GuildList = new List<ParseObject>(100);
            m_prev100GuildList = new List<ParseObject>(100);

            m_guildCardList = new List<PowerCardData>(8);

            m_last1000Guilds = new List<object>(100);

            m_lastTwoWeek100Guilds = new List<object>(100);

            m_friendList = new List<ParseUser>(50);
            m_invitedFriendIdList = new List<string>(50);
            m_receivedInvitationList = new List<ParseObject>(50);
            m_receivedGuildList = new List<ParseObject>(50);

            m_chestTicketList = new List<ParseObject>(50);
            m_chestContributorDict = new Dictionary<string, int>();

            // Built once here so every encrypted payload in this class goes through the same
            // m_isec.
            m_isec = new ISec(CIPHER_KEY);

            DontDestroyOnLoad(this);

            // Needs LoadingManager.Instance to resolve during Awake. The subscription clears the
            // cached PopupManager whenever a scene loads.
            LoadingManager.Instance.OnSceneLoadedCallback += OnSceneLoadedCallback;

            Debug.Log("GuildManager initialized");
        }
        else if (this != m_instance)
        {
            // A second GuildManager, for example one placed in a scene loaded later, removes
            // itself so the persistent instance stays the only one.
            Destroy(gameObject);
        }
    }

    #endregion //Unity Functions


    #region Public Scene Callback Functions

    /// <summary>
    /// The cached PopupManager came from the previous scene, so it is dropped here and
    /// GetPopupManager searches again on its next call.
    /// </summary>
    private void OnSceneLoadedCallback(SCENE_TYPE index)
    {
        m_popupManager = null;
    }

    #endregion //Public Scene Callback Functions


    #region Public Query Functions

    /// <summary>
    /// Finds the PopupManager once per scene and caches it. It may return null if the current scene
    /// has none, and HandleGuildParseError uses the result without a null check.
    /// </summary>
    private PopupManager GetPopupManager()
    {
        if (m_popupManager == null)
        {
            m_popupManager = FindObjectOfType<PopupManager>();

            Debug.Log("Found PopupManager: " + m_popupManager);
        }

        return m_popupManager;
    }

    /// <summary>
    /// Calls the getGuildConstants cloud function and copies each constant into a field. Nothing
    /// else in this class loads these fields, so the tier, chest and rank getters only return real
    /// values after this coroutine succeeds. On a fault the fields keep their previous values, and
    /// r.Exception holds the task's exception.
    /// </summary>
    public IEnumerator GetGuildConstants(ParseResult r)
    {
        var task = ParseCloud.CallFunctionAsync<string>("getGuildConstants", null);

        // The Parse task runs off the main thread; yielding null once per frame lets Unity keep
        // running until it completes. The same polling loop appears in every coroutine below.
        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
        }
        else
        {
            // Every key read below must be present in the JSON. A missing key throws
            // KeyNotFoundException, and a value that is not a JSON array fails the List<object>
            // cast, which stops the coroutine after r is already marked successful.
            var dict = (Dictionary<string, object>)Json.Deserialize(task.Result);
            m_defaultTier = Convert.ToInt32(dict["DefaultTier"]);
            m_memberInactiveDays = Convert.ToInt32(dict["MemberInactiveDays"]);
            m_killMissionRequirement = Convert.ToInt32(dict["KillRequirement"]);
            m_coinMissionRequirement = Convert.ToInt32(dict["CoinRequirement"]);
            m_coinContributionPercent = Convert.ToInt32(dict["CoinContributionPercent"]);
            m_coinRewardCount = Convert.ToInt32(dict["CoinRewardCount"]);
            m_killRewardCount = Convert.ToInt32(dict["KillRewardCount"]);

            var rankExtraGems = (List<object>)dict["RankExtraGems"];
            m_rankExtraGems = ParseUtils.CastToIntArray(rankExtraGems);

            var rankExtraCoins = (List<object>)dict["RankExtraCoins"];
            m_rankExtraCoins = ParseUtils.CastToIntArray(rankExtraCoins);
            
            var tiers = (List<object>)dict["TierRequirements"];
            m_tierExpRequirements = ParseUtils.CastToIntArray(tiers);
            
            var maxMembers = (List<object>)dict["MaxMemberCounts"];
            m_maxMemberCounts = ParseUtils.CastToIntArray(maxMembers);

            var maxWarriors = (List<object>)dict["MaxWarriorCounts"];
            m_MaxWarriorCounts = ParseUtils.CastToIntArray(maxWarriors);

            var maxSubLeads = (List<object>)dict["MaxSubLeadCounts"];
            m_maxSubLeadCounts = ParseUtils.CastToIntArray(maxSubLeads);

            var chestRequirements = (List<object>)dict["ChestRequirements"];
            m_chestRequirements = ParseUtils.CastToIntArray(chestRequirements);

            m_chestLaunchWeekId = Convert.ToString(dict["ChestLaunchWeekId"]);

            m_chestDiamondRewards = (List<object>)dict["ChestDiamondRewards"];
            m_chestTitaniumRewards = (List<object>)dict["ChestTitaniumRewards"];
            m_chestPlatinumRewards = (List<object>)dict["ChestPlatinumRewards"];
            m_chestGoldRewards = (List<object>)dict["ChestGoldRewards"];
            m_chestSilverRewards = (List<object>)dict["ChestSilverRewards"];
            m_chestBronzeRewards = (List<object>)dict["ChestBronzeRewards"];
            m_chestLuckyRewards = (List<object>)dict["ChestLuckyRewards"];

            Debug.Log("Guild constants fetched completed");
        }
    }

    /// <summary>
    /// The order of steps matters. GetHasGuild reads the m_user that QueryCurrentUser sets, and
    /// QueryGuildLast1000Rank filters on the m_lastWeekId that QueryWeekIds sets.
    /// QueryGuildSpecialMembers needs the m_guild that QueryCurrentGuild sets. One ParseResult is
    /// reused, and the Reset calls between steps clear it. Failures are not checked, so a later
    /// step runs on whatever state the earlier one left.
    /// </summary>
    public IEnumerator InitGuildManager()
    {
        ParseResult r = new ParseResult();
        yield return StartCoroutine(QueryCurrentUser(r));

        // Week ids, grace dates and last week's ranking are fetched only while a week id is still
        // null, so running init again after a success skips these three calls. Reset sets the ids
        // back to null.
        if (m_lastWeekId == null || m_weekId == null)
        {
            r.Reset();
            yield return StartCoroutine(QueryWeekIds(r));

            r.Reset();
            yield return StartCoroutine(QueryRankingGraceDate(r));

            r.Reset();
            yield return StartCoroutine(QueryGuildLast1000Rank(r));
        }

        if (GetHasGuild())
        {
            r.Reset();
            yield return StartCoroutine(QueryCurrentGuild(r));

            // QueryCurrentGuild can finish with m_guild still null when no Guild row matches.
            // Member and special-member loading is then skipped.
            if (m_guild != null)
            {
                r.Reset();
                yield return StartCoroutine(QueryGuildMembers(r));

                r.Reset();
                yield return StartCoroutine(QueryGuildSpecialMembers(r));

                Debug.Log("Guild Manager initialized");
            }
        }
        else
        {
            Debug.Log("Guild User Not Found!");
        }
    }

    /// <summary>
    /// Drops everything tied to the current membership: lists, chest data, the user and guild rows
    /// and the cached role. Week ids, ranking snapshots, constants and event subscribers are kept.
    /// LeaveGuild calls this method, and Reset calls it too.
    /// </summary>
    private void ClearGuildData()
    {
        m_suggestedGuildList.Clear();
        m_friendGuildList.Clear();
        m_guildUserList.Clear();
        m_joinGuildRequestList.Clear();
        m_joinGuildRequestSentList.Clear();
        m_guildRewardList.Clear();
        m_guildSpecialUserList.Clear();
        m_top100GuildList.Clear();
        m_prev100GuildList.Clear();
        m_guildCardList.Clear();

        m_invitedFriendIdList.Clear();
        m_friendList.Clear();
        m_receivedInvitationList.Clear();
        m_receivedGuildList.Clear();

        m_chestTicketList.Clear();
        m_chestContributorDict.Clear();
        m_isChestClaimed = false;

        m_isQueryingUser = false;

        m_user = null;
        m_guild = null;

        m_isUserRoleUpdated = false;
        // The role falls back to MEMBER, which is also what GetUserRole returns when no user or
        // guild is loaded.
        m_userRole = GUILD_ROLE.MEMBER;
    }

    /// <summary>
    /// Full logout-style reset. Beyond ClearGuildData, it forgets the week ids and ranking
    /// snapshots, which makes the next InitGuildManager fetch them again. It also removes all event
    /// handlers and the cached PopupManager.
    /// </summary>
    public void Reset()
    {
        m_popupManager = null;

        ClearGuildData();

        m_lastWeekId = null;
        m_weekId = null;
        m_lastTwoWeekId = null;

        m_last1000Guilds.Clear();
        m_lastTwoWeek100Guilds.Clear();

        // Setting an event to null is allowed inside the declaring class, and it removes every
        // subscriber at once.
        OnFriendGuildsUpdatedCallback = null;
        OnGuildUpdatedCallback = null;
        OnUserUpdatedCallback = null;
        OnMemberUpdatedCallback = null;
        OnSpecialMemberUpdatedCallback = null;
        OnJoinRequestUpdatedCallback = null;
        OnGuildRewardsUpdatedCallback = null;
    }

    #endregion


    #region Getter Functions

    public ParseObject User { get { return m_user; } }
    public ParseObject Guild { get { return m_guild; } }

    public List<ParseObject> SuggestedGuildList { get { return m_suggestedGuildList; } }
    public List<ParseObject> GuildUserList { get { return m_guildUserList; } }
    public List<ParseObject> JoinGuildRequestList { get { return m_joinGuildRequestList; } }
    public List<ParseObject> GuildRewardList { get { return m_guildRewardList; } }
    public List<ParseObject> Top100GuildList { get { return m_top100GuildList; } }
    public List<ParseObject> Prev100GuildList { get { return m_prev100GuildList; } }
    
    public List<ParseObject> FriendGuildList { get { return m_friendGuildList; } }
    public List<PowerCardData> GuildCardList { get { return m_guildCardList; } }
    public List<string> InvitedFriendIdList { get { return m_invitedFriendIdList; } }
    public List<ParseUser> FriendList { get { return m_friendList; } }
    public List<ParseObject> ReceivedGuildList { get { return m_receivedGuildList; } }
    public List<ParseObject> ReceivedInvitationList { get { return m_receivedInvitationList; } }

    public bool IsChestClaimed { get { return m_isChestClaimed; } }
    public List<ParseObject> ChestTicketList { get { return m_chestTicketList; } }
    public Dictionary<string, int> ChestContributorDict { get { return m_chestContributorDict; } }

    /// <summary>
    /// Returns the 1-based position of the current guild in the two-weeks-ago snapshot. For
    /// example, a guild at index 4 is rank 5. It returns 1001 when the guild is missing from the
    /// snapshot or the snapshot is empty, and 0 when the player has no guild loaded.
    /// </summary>
    public int GetGuildLastTwoWeekRank()
    {
        if (m_guild != null)
        {
            for (int i = 0; i < m_lastTwoWeek100Guilds.Count; ++i)
            {
                var dict = (Dictionary<string, object>)m_lastTwoWeek100Guilds[i];
                string id = (string)dict["guildId"];

                if (id == m_guild.GetGuildId())
                {
                    return i + 1;
                }
            }

            return 1001;
        }

        return 0;
    }

    /// <summary>
    /// Same lookup as GetGuildLastTwoWeekRank, over last week's snapshot. It gives 1001 for a guild
    /// that is not in the list, including when the list is empty, and 0 without a guild.
    /// </summary>
    public int GetGuildLastRank()
    {
        if (m_guild != null)
        {
            for (int i = 0; i < m_last1000Guilds.Count; ++i)
            {
                var dict = (Dictionary<string, object>)m_last1000Guilds[i];
                string id = (string)dict["guildId"];

                if (id == m_guild.GetGuildId())
                {
                    return i + 1;
                }
            }

            return 1001;
        }

        return 0;
    }

    /// <summary>
    /// Shop variant of GetGuildLastRank. A member who joined on or after this week's Monday gets 0,
    /// like a player without a guild, so last week's rank of a guild they were not in does not
    /// count for them.
    /// </summary>
    public int GetGuildLastRankForShop()
    {
        if (m_guild != null)
        {
            if (!IsNewGuildMember(m_user))
            {
                for (int i = 0; i < m_last1000Guilds.Count; ++i)
                {
                    var dict = (Dictionary<string, object>)m_last1000Guilds[i];
                    string id = (string)dict["guildId"];

                    if (id == m_guild.GetGuildId())
                    {
                        return i + 1;
                    }
                }

                return 1001;
            }

            return 0;
        }

        return 0;
    }

    /// <summary>
    /// Linear search for the special-member card with this owner and collection index. It returns
    /// null when no card matches, including before QueryGuildSpecialMembers has filled the list.
    /// </summary>
    public PowerCardData GetGuildCard(string userId, int collectedIndex)
    {
        for (int i = 0; i < m_guildCardList.Count; ++i)
        {
            if (m_guildCardList[i].GetUserId() == userId && m_guildCardList[i].m_collectedIndex == collectedIndex)
            {
                return m_guildCardList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// True only when the current user's stored guild card has the same collection index as card.
    /// It returns false with no user row or no assigned card, and logs a warning in the second
    /// case.
    /// </summary>
    public bool IsUserAssignedGuildCard(PowerCardData card)
    {
        if (m_user != null)
        {
            PowerCardData guildCard = m_user.GetUserGuildCardData();

            if (guildCard != null)
            {
                return (guildCard.m_collectedIndex == card.m_collectedIndex);
            }
            else
            {
                Debug.LogWarning("Guild User Assigned Card not found!");
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the current player's entry in the guild card list that has the same collection index
    /// as card, and copies card's stats into it. It then restarts the assignment so the server
    /// stores the new stats. Only the first match is updated, and nothing happens when there is no
    /// match.
    /// </summary>
    public void UpdateAssignedGuildCard(PowerCardData card)
    {
        for (int i = 0; i < GuildManager.Instance.GuildCardList.Count; ++i)
        {
            if (ParseManager.Instance.GetUserId() == GuildManager.Instance.GuildCardList[i].GetUserId() &&
                GuildManager.Instance.GuildCardList[i].m_collectedIndex == card.m_collectedIndex)
            {
                GuildManager.Instance.GuildCardList[i].CopyCardStats(card);

                ParseGuildResult r = new ParseGuildResult();
                // The coroutine runs unattended and r is never read, so a failure here only shows
                // up in AssignGuildCard's own handling. On success, AssignGuildCard also rewrites
                // the card data stored on m_user.
                StartCoroutine(AssignGuildCard(r, ParseManager.Instance.GetUserId(), card));

                break;
            }
        }
    }

    /// <summary>
    /// Removes the current player's matching card from the local list, then clears the assignment
    /// on the server by sending a null card. The local removal happens whether or not the server
    /// call later succeeds.
    /// </summary>
    public void RemoveAssignedGuildCard(PowerCardData card)
    {
        for (int i = 0; i < GuildManager.Instance.GuildCardList.Count; ++i)
        {
            if (ParseManager.Instance.GetUserId() == GuildManager.Instance.GuildCardList[i].GetUserId() &&
                GuildManager.Instance.GuildCardList[i].m_collectedIndex == card.m_collectedIndex)
            {
                GuildManager.Instance.GuildCardList.RemoveAt(i);

                ParseGuildResult r = new ParseGuildResult();
                StartCoroutine(AssignGuildCard(r, ParseManager.Instance.GetUserId(), null));

                break;
            }
        }
    }

    /// <summary>
    /// Levels 1 to 4 map to m_chestRequirements[0..3]. For example, level 2 reads index 1. Any
    /// other level, including 0 and 5, returns 0.
    /// </summary>
    public int GetChestRequirement(int level)
    {
        if (level >= 1 && level < 5)
        {
            return m_chestRequirements[level - 1];
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Tiers count down from the default tier. For example, with m_defaultTier 5, tier 5 reads
    /// index 0 and tier 3 reads index 2. A tier above the default, or one further below it than the
    /// array is long, gives an index out of range. The next three getters use the same mapping.
    /// </summary>
    public int GetTierRequirement(int tier)
    {
        int index = m_defaultTier - tier;
        return m_tierExpRequirements[index];
    }

    public int GetMaxMemberCount(int tier)
    {
        int index = m_defaultTier - tier;
        return m_maxMemberCounts[index];
    }

    public int GetMaxWarriorCount(int tier)
    {
        int index = m_defaultTier - tier;
        return m_MaxWarriorCounts[index];
    }

    public int GetMaxSubLeadCount(int tier)
    {
        int index = m_defaultTier - tier;
        return m_maxSubLeadCounts[index];
    }

    public int GetKillMissionRequirement()
    {
        return m_killMissionRequirement;
    }

    public int GetCoinMissionRequirement()
    {
        return m_coinMissionRequirement;
    }

    public int GetCoinRewardCount()
    {
        return m_coinRewardCount;
    }

    public int GetKillRewardCount()
    {
        return m_killRewardCount;
    }

    public int GetDefaultTier()
    {
        return m_defaultTier;
    }

    public int GetMemberInactiveDays()
    {
        return m_memberInactiveDays;
    }

    public int GetCoinContributionPercent()
    {
        return m_coinContributionPercent;
    }

    /// <summary>
    /// Maps the rank to a chest type index and reads that slot. For example, rank 7 falls in the
    /// GOLD band. Ranks outside 1 to 100 give 0 percent. GetRankExtraCoinPercent below works the
    /// same way on the coin array.
    /// </summary>
    public int GetRankExtraGemPercent(int rank)
    {
        int index = GetRankingRewardIndex(rank);

        if (index >= 0)
        {
            return m_rankExtraGems[index];
        }

        return 0;
    }

    public int GetRankExtraCoinPercent(int rank)
    {
        int index = GetRankingRewardIndex(rank);

        if (index >= 0)
        {
            return m_rankExtraCoins[index];
        }

        return 0;
    }

    /// <summary>
    /// The index from GetRankingRewardIndex is itself a GUILD_CHEST_TYPE value cast to int, so
    /// casting it back gives the chest type. Ranks with no band get LUCKY.
    /// </summary>
    public GUILD_CHEST_TYPE GetChestType(int rank)
    {
        int index = GetRankingRewardIndex(rank);

        if (index >= 0)
        {
            return (GUILD_CHEST_TYPE)index;
        }

        return GUILD_CHEST_TYPE.LUCKY;
    }

    /// <summary>
    /// Picks a localisation key from the Common table for the chest type. LUCKY, and any value not
    /// listed, uses the lucky key.
    /// </summary>
    public string GetChestName(GUILD_CHEST_TYPE type)
    {
        string nameId = "ui_guild_chest_lucky";

        switch (type)
        {
            case GUILD_CHEST_TYPE.DIAMOND:
                {
                    nameId = "ui_guild_chest_diamond";
                    break;
                }
            case GUILD_CHEST_TYPE.TITANIUM:
                {
                    nameId = "ui_guild_chest_titanium";
                    break;
                }
            case GUILD_CHEST_TYPE.PLATINUM:
                {
                    nameId = "ui_guild_chest_platinum";
                    break;
                }
            case GUILD_CHEST_TYPE.GOLD:
                {
                    nameId = "ui_guild_chest_gold";
                    break;
                }
            case GUILD_CHEST_TYPE.SILVER:
                {
                    nameId = "ui_guild_chest_silver";
                    break;
                }
            case GUILD_CHEST_TYPE.BRONZE:
                {
                    nameId = "ui_guild_chest_bronze";
                    break;
                }
        }

        return Language.Get(nameId, "Common");
    }

    /// <summary>
    /// Returns the body and lid sprite names for a chest type, from guild_chest_07 for DIAMOND down
    /// to 02 for BRONZE. LUCKY and unlisted values use 01.
    /// </summary>
    public void GetChestSpriteNames(GUILD_CHEST_TYPE type, out string bodyName, out string capName)
    {
        bodyName = "guild_chest_01_a";
        capName = "guild_chest_01_b";

        switch (type)
        {
            case GUILD_CHEST_TYPE.DIAMOND:
                {
                    bodyName = "guild_chest_07_a";
                    capName = "guild_chest_07_b";
                    break;
                }
            case GUILD_CHEST_TYPE.TITANIUM:
                {
                    bodyName = "guild_chest_06_a";
                    capName = "guild_chest_06_b";
                    break;
                }
            case GUILD_CHEST_TYPE.PLATINUM:
                {
                    bodyName = "guild_chest_05_a";
                    capName = "guild_chest_05_b";
                    break;
                }
            case GUILD_CHEST_TYPE.GOLD:
                {
                    bodyName = "guild_chest_04_a";
                    capName = "guild_chest_04_b";
                    break;
                }
            case GUILD_CHEST_TYPE.SILVER:
                {
                    bodyName = "guild_chest_03_a";
                    capName = "guild_chest_03_b";
                    break;
                }
            case GUILD_CHEST_TYPE.BRONZE:
                {
                    bodyName = "guild_chest_02_a";
                    capName = "guild_chest_02_b";
                    break;
                }
        }
    }

    /// <summary>
    /// Returns the stored list itself, with no copy, so changes by the caller affect later calls.
    /// Every list is null until GetGuildConstants succeeds. LUCKY and unlisted values get the lucky
    /// list.
    /// </summary>
    public List<object> GetChestRewards(GUILD_CHEST_TYPE type)
    {
        List<object> rewards = m_chestLuckyRewards;

        switch (type)
        {
            case GUILD_CHEST_TYPE.DIAMOND:
                {
                    rewards = m_chestDiamondRewards;
                    break;
                }
            case GUILD_CHEST_TYPE.TITANIUM:
                {
                    rewards = m_chestTitaniumRewards;
                    break;
                }
            case GUILD_CHEST_TYPE.PLATINUM:
                {
                    rewards = m_chestPlatinumRewards;
                    break;
                }
            case GUILD_CHEST_TYPE.GOLD:
                {
                    rewards = m_chestGoldRewards;
                    break;
                }
            case GUILD_CHEST_TYPE.SILVER:
                {
                    rewards = m_chestSilverRewards;
                    break;
                }
            case GUILD_CHEST_TYPE.BRONZE:
                {
                    rewards = m_chestBronzeRewards;
                    break;
                }
        }

        return rewards;
    }

    /// <summary>
    /// Rank bands: 1 gives DIAMOND, 2 gives TITANIUM, 3 gives PLATINUM, 4 to 10 give GOLD, 11 to 50
    /// give SILVER and 51 to 100 give BRONZE. Anything else, including 0, negative ranks and the
    /// 1001 not-ranked value, returns -1. For example, rank 37 gives SILVER.
    /// </summary>
    private int GetRankingRewardIndex(int rank)
    {
        if (rank > 0)
        {
            if (rank == 1)
            {
                return (int)GUILD_CHEST_TYPE.DIAMOND;
            }
            else if (rank == 2)
            {
                return (int)GUILD_CHEST_TYPE.TITANIUM;
            }
            else if (rank == 3)
            {
                return (int)GUILD_CHEST_TYPE.PLATINUM;
            }
            else if (rank >= 4 && rank <= 10)
            {
                return (int)GUILD_CHEST_TYPE.GOLD;
            }
            else if (rank >= 11 && rank <= 50)
            {
                return (int)GUILD_CHEST_TYPE.SILVER;
            }
            else if (rank >= 51 && rank <= 100)
            {
                return (int)GUILD_CHEST_TYPE.BRONZE;
            }
        }

        return -1;
    }

    /// <summary>
    /// The id of the last guild chat message the player saw, stored in PlayerPrefs. When nothing
    /// was stored, the empty string comes back.
    /// </summary>
    public string GetLastSeenMsgId()
    {
        return PlayerPrefs.GetString("guild_last_seen", string.Empty);
    }

    public void SetLastSeenMsgId(string id)
    {
        PlayerPrefs.SetString("guild_last_seen", id);
        PlayerPrefs.Save();
    }

    public string GetWinnerNotificationWeekId()
    {
        return PlayerPrefs.GetString("winner_notif_week_id", string.Empty);
    }

    /// <summary>
    /// Stores the week id that the winner notification refers to. The getter above returns the
    /// empty string until this has been called once.
    /// </summary>
    public void SetWinnerNotificationWeekId(string weekId)
    {
        PlayerPrefs.SetString("winner_notif_week_id", weekId);
    }

    /// <summary>
    /// Stores the guild id of the last invitation the player saw, and saves PlayerPrefs at once.
    /// </summary>
    public void SetInvitationLastSeenGuildId(string id)
    {
        PlayerPrefs.SetString("guild_invite_seen", id);
        PlayerPrefs.Save();
    }

    public string GetInvitationLastSeenGuildId()
    {
        return PlayerPrefs.GetString("guild_invite_seen", string.Empty);
    }

    /// <summary>
    /// Walks the requirements in order, spending points on each level until one cannot be paid. For
    /// example, with requirements [100, 200] and 250 points, the first step gives level 2 with 150
    /// left, and 150 &lt; 200 stops there, so the result is level 2 with 150 exp. Zero points give
    /// level 1 with 0 exp. If every requirement is met, the level becomes the array length plus
    /// one.
    /// </summary>
    public void CalculateChestProgress(int totalPoints, out int chestLevel, out int chestExp)
    {
        chestLevel = 1;
        chestExp = totalPoints;

        for (int i = 0; i < m_chestRequirements.Length; ++i)
        {
            if (chestExp >= m_chestRequirements[i])
            {
                ++chestLevel;
                chestExp -= m_chestRequirements[i];
            }
            else
            {
                break;
            }
        }
    }

    public bool IsQueryingUser()
    {
        return m_isQueryingUser;
    }

    /// <summary>
    /// Unity's integer Random.Range excludes the upper bound, so the result is a valid index from 0
    /// to Length - 1.
    /// </summary>
    public int GetRandomGuildIconColorIndex()
    {
        return UnityEngine.Random.Range(0, m_guildIconColors.Length);
    }

    public int GetRandomGuildBgColorIndex()
    {
        return UnityEngine.Random.Range(0, m_guildBgColors.Length);
    }

    /// <summary>
    /// A player has a guild when the loaded GuildUser row carries a non-empty GuildId. It returns
    /// false before QueryCurrentUser finds a row.
    /// </summary>
    public bool GetHasGuild()
    {
        if (m_user != null)
        {
            return !string.IsNullOrEmpty(m_user.GetUserGuildId());
        }

        return false;
    }

    /// <summary>
    /// Counts a member as new when their join date is on or after this week's Monday converted to
    /// UTC. A null user also counts as new. This decides whether last week's rank, last week's
    /// chest and gem rewards apply to them.
    /// </summary>
    public bool IsNewGuildMember(ParseObject user)
    {
        if (user != null)
        {
            return (user.GetUserJoinDate() >= m_mondayDate.ToUniversalTime());
        }

        return true;
    }

    /// <summary>
    /// Compares whole days since the user was last active with MemberInactiveDays. For example, 3
    /// days and 23 hours gives ts.Days = 3, which is inactive only when the limit is 3 or less. The
    /// user must not be null.
    /// </summary>
    public bool IsUserInactive(ParseObject user)
    {
        var lastActiveDate = user.GetUserLastActiveDate();
        TimeSpan ts = TimeManager.Instance.GetCurrentDate().ToUniversalTime().Subtract(lastActiveDate);

        return (ts.Days >= GuildManager.Instance.GetMemberInactiveDays());
    }

    /// <summary>
    /// Checks in priority order: leader, then sub-lead, then warrior, and MEMBER otherwise. A user
    /// listed in two places gets the higher role. Both m_user and m_guild must be loaded, otherwise
    /// every id is treated as MEMBER.
    /// </summary>
    public GUILD_ROLE GetUserRole(string userId)
    {
        if (m_user != null && m_guild != null)
        {
            string leaderId = m_guild.GetGuildLeaderId();

            if (userId == leaderId)
            {
                return GUILD_ROLE.LEADER;
            }

            var subLeadIdList = m_guild.GetSubLeadIdList();

            for (int i = 0; i < subLeadIdList.Count; ++i)
            {
                string id = Convert.ToString(subLeadIdList[i]);

                if (userId == id)
                {
                    return GUILD_ROLE.SUB_LEAD;
                }
            }

            var warriorIdList = m_guild.GetWarriorIdList();

            for (int i = 0; i < warriorIdList.Count; ++i)
            {
                string id = Convert.ToString(warriorIdList[i]);

                if (userId == id)
                {
                    return GUILD_ROLE.WARRIOR;
                }
            }
        }

        return GUILD_ROLE.MEMBER;
    }

    /// <summary>
    /// Computes the current player's role once per guild load and caches it. The cache is only set
    /// when both the user and guild rows exist, so before then each call returns MEMBER without
    /// caching.
    /// </summary>
    public GUILD_ROLE GetUserRole()
    {
        if (m_isUserRoleUpdated)
        {
            return m_userRole;
        }

        if (m_user != null && m_guild != null)
        {
            string userId = m_user.GetUserId();
            m_userRole = GetUserRole(userId);

            m_isUserRoleUpdated = true;
            return m_userRole;
        }

        return GUILD_ROLE.MEMBER;
    }

    /// <summary>
    /// Only leaders, sub-leads and warriors can hold a guild card. The card is read from the
    /// special-member row loaded by QueryGuildSpecialMembers, not from m_user, so it is null until
    /// that list is filled.
    /// </summary>
    public PowerCardData GetUserAssignedCard()
    {
        if (GetUserRole() == GUILD_ROLE.LEADER ||
            GetUserRole() == GUILD_ROLE.SUB_LEAD ||
            GetUserRole() == GUILD_ROLE.WARRIOR)
        {
            ParseObject user = GetGuildSpecialUser(ParseManager.Instance.GetUserId());

            if (user != null)
            {
                return user.GetUserGuildCardData();
            }

            return null;
        }

        return null;
    }

    /// <summary>
    /// Linear search of the special members by user id. It returns null when the id is not a
    /// leader, sub-lead or warrior of the loaded guild.
    /// </summary>
    public ParseObject GetGuildSpecialUser(string id)
    {
        for (int i = 0; i < m_guildSpecialUserList.Count; ++i)
        {
			if (m_guildSpecialUserList[i].GetUserId() == id)
            {
                return m_guildSpecialUserList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// True when a pending join request to this guild is in the list that QueryGuildRequestsSent
    /// last loaded.
    /// </summary>
    public bool IsGuildRequestSent(string guildId)
    {
        for (int i = 0; i < m_joinGuildRequestSentList.Count; ++i)
        {
			if (guildId == m_joinGuildRequestSentList[i].GetGuildRequestGuildId())
			{
				return true;
			}
		}

        return false;
    }

    /// <summary>
    /// Returns false with a warning when no guild is loaded. Otherwise the check is left to
    /// GuildUtils.IsUserInGuild.
    /// </summary>
    public bool IsUserInGuild(string userId)
    {
        if (m_guild != null)
        {
            return GuildUtils.IsUserInGuild(userId, m_guild);
        }

        Debug.LogWarning("Guild is NULL!");
        return false;
    }

    public bool IsFriendInvited(string friendId)
    {
        var index = m_invitedFriendIdList.IndexOf(friendId);

        return (index >= 0);
    }

    /// <summary>
    /// Returns the guild's 1-based position in last week's snapshot, or 1001 when it is not in the
    /// list. Unlike GetGuildLastRank, it returns -1 when the snapshot is empty, so callers can tell
    /// that no ranking was loaded.
    /// </summary>
    public int GetGuildLast1000Ranking(string guildId)
    {
        if (m_last1000Guilds.Count > 0)
        {
            for (int i = 0; i < m_last1000Guilds.Count; ++i)
            {
                var dict = (Dictionary<string, object>)m_last1000Guilds[i];
                string id = (string)dict["guildId"];

                if (id == guildId)
                {
                    return i + 1;
                }
            }

            return 1001;
        }

        return -1;
    }

    /// <summary>
    /// True only when the guild's score week id is non-empty and equals the current week id. Scores
    /// stamped with an older week belong to a past ranking.
    /// </summary>
    public bool IsThisWeekGuildScore(ParseObject guild)
    {
        if (guild != null)
        {
            string weekId = guild.GetGuildScoreWeekId();

            if (!string.IsNullOrEmpty(weekId))
            {
                return (m_weekId == weekId);
            }

            return false;
        }

        return false;
    }

    #endregion //Getter Functions


    #region Query Parse Functions

    /// <summary>
    /// Calls queryMyGuildRanking and turns each returned dictionary into a guild object in
    /// r.ResultList. On a fault, the server message is mapped to a GuildErrorCode.
    /// </summary>
    public IEnumerator QueryMyGuildRankingList(ParseGuildQueryResult r, string guildId)
    {
        Debug.Log("Querying guild rank list");

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("GuildId", guildId);

        var task = ParseCloud.CallFunctionAsync<string>("queryMyGuildRanking", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
            Debug.Log(r.GetGuildErrorMessage());
        }
        else
        {
            var list = (List<object>)Json.Deserialize(task.Result);

            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    ParseObject guild = ((Dictionary<string, object>)list[i]).ConvertToGuildObject();
                    r.ResultList.Add(guild);
                }
            }
            else if (m_guild != null)
            {
                // When the server returns no entries, the loaded guild is still shown. It gets
                // rank 1001 if it scored this week, meaning ranked but outside the list, and 0 if
                // it did not. The value is written into m_guild itself, not into a copy.
                if (IsThisWeekGuildScore(m_guild) && m_guild.GetGuildTotalScore() > 0)
                {
                    m_guild["Rank"] = 1001;
                }
                else
                {
                    m_guild["Rank"] = 0;
                }

                r.ResultList.Add(m_guild);
            }
        }
    }

    /// <summary>
    /// Loads every GuildNotice row for the current player, newest first, into r.Results. It stores
    /// nothing on the manager.
    /// </summary>
    public IEnumerator QueryUserNotice(ParseQueryResults r)
    {
        Debug.Log("Querying user notice");

        var query = ParseObject.GetQuery("GuildNotice").WhereEqualTo("UserId", ParseManager.Instance.GetUserId())
            .OrderByDescending("createdAt");

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            r.Results = task.Result;
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Loads the player's GuildUser row. FirstOrDefaultAsync gives null when no row exists, and
    /// that still counts as success: m_user becomes null, GetHasGuild turns false and
    /// OnUserUpdatedCallback still fires.
    /// </summary>
    public IEnumerator QueryCurrentUser(ParseResult r)
    {
        Debug.Log("Querying current user");
        m_isQueryingUser = true;

        var query = ParseObject.GetQuery("GuildUser").WhereEqualTo("UserId",
            ParseManager.Instance.GetUserId());

        var task = query.FirstOrDefaultAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;
        m_isQueryingUser = false;

        if (r.Success)
        {
            m_user = task.Result;

            if (OnUserUpdatedCallback != null)
            {
                OnUserUpdatedCallback(this);
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Needs m_user. Without it, the coroutine reports failure at once and makes no query. A found
    /// guild replaces m_guild and clears the role cache before OnGuildUpdatedCallback runs, so
    /// handlers see the new role.
    /// </summary>
    public IEnumerator QueryCurrentGuild(ParseResult r)
    {
        Debug.Log("Querying current user guild");

        if (m_user == null)
        {
            r.Success = false;
            r.IsCompleted = true;

            Debug.LogWarning("Guild User not found!");
            yield break;
        }

        var query = ParseObject.GetQuery("Guild").WhereEqualTo("objectId", m_user.GetUserGuildId());

        var task = query.FirstOrDefaultAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_isUserRoleUpdated = false;
            m_guild = task.Result;

            if (OnGuildUpdatedCallback != null)
            {
                OnGuildUpdatedCallback(this);
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Guilds offered for joining: the leader field is non-empty, the guild is not full, and the
    /// most recently active come first, up to 100. The cached list is replaced only on success.
    /// </summary>
    public IEnumerator QuerySuggestedGuilds(ParseResult r)
    {
        Debug.Log("Querying suggested guild list");

        //Query Conditions
        var query = ParseObject.GetQuery("Guild").WhereNotEqualTo("LeaderId", string.Empty)
            .WhereEqualTo("IsFull", false)
            .OrderByDescending("LastActiveDate").Limit(100);

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_suggestedGuildList.Clear();

            foreach (var guild in task.Result)
            {
                m_suggestedGuildList.Add(guild);
            }

            Debug.Log(m_suggestedGuildList.Count);
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Replaces m_guildUserList with every GuildUser row that shares the current user's GuildId,
    /// then raises OnMemberUpdatedCallback. Without a user row it fails at once.
    /// </summary>
    public IEnumerator QueryGuildMembers(ParseResult r)
    {
        Debug.Log("Querying guild member list");

        if (m_user == null)
        {
            r.Success = false;
            r.IsCompleted = true;

            Debug.LogWarning("Guild User not found!");
            yield break;
        }

        //Query Conditions
        var guildId = m_user.GetUserGuildId();
        var query = ParseObject.GetQuery("GuildUser").WhereEqualTo("GuildId", guildId);

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_guildUserList.Clear();

            foreach (var user in task.Result)
            {
                m_guildUserList.Add(user);
            }

            if (OnMemberUpdatedCallback != null)
            {
                OnMemberUpdatedCallback(this);
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    public IEnumerator QueryGuildRewards(ParseResult r)
    {
        Debug.Log("Querying guild reward list");

        if (m_user == null)
        {
            r.Success = false;
            r.IsCompleted = true;

            Debug.LogWarning("Guild User not found!");
            yield break;
        }

        // Only rewards created after the player joined and not yet expired count, newest first.
        // This keeps a new member from seeing rewards earned before they arrived.
        var query = ParseObject.GetQuery("GuildReward").WhereEqualTo("GuildId", m_user.GetUserGuildId())
            .WhereGreaterThan("createdAt", m_user.GetUserJoinDate())
            .WhereGreaterThan("ExpiryDate", TimeManager.Instance.GetCurrentUTC())
            .OrderByDescending("createdAt");

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_guildRewardList.Clear();

            foreach (var reward in task.Result)
            {
                bool isContributed = false;
                bool isClaimed = false;                

                // A reward with no IAP id is open only to players listed in its contributed list.
                // A reward with an IAP id counts as contributed by everyone. Either kind is then
                // dropped if the player's id is in its claimed list.
                if (reward.GetGuildRewardIAPId() == string.Empty)
                {
                    var list = reward.GetGuildRewardContributedList();

                    for (int i = 0; i < list.Count; ++i)
                    {
						if (ParseManager.Instance.GetUserId() == (string)list[i])
                        {
                            isContributed = true;
                            break;
                        }
                    }
                }
                else
                {
                    isContributed = true;
                }

                if (isContributed)
                {
                    var list = reward.GetGuildRewardClaimedList();

                    for (int i = 0; i < list.Count; ++i)
                    {
						if (ParseManager.Instance.GetUserId() == (string)list[i])
                        {
                            isClaimed = true;
                            break;
                        }
                    }
                }

                if (isContributed && !isClaimed)
                {
                    // New members keep non-gem rewards, with ExtraValue forced to 0, and get no
                    // gem rewards at all. The change is written into the reward object itself.
                    if (IsNewGuildMember(m_user))
                    {                       
                        reward["ExtraValue"] = 0;

                        GUILD_REWARD_TYPE type = reward.GetGuildRewardType();
                        if (type == GUILD_REWARD_TYPE.GEM)
                        {
                            continue;
                        }
                    }

                    m_guildRewardList.Add(reward);
                }
            }

            if (OnGuildRewardsUpdatedCallback != null)
            {
                OnGuildRewardsUpdatedCallback(this);
            }

            Debug.Log("Reward count: " + m_guildRewardList.Count);
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Loads the GuildUser rows of the leader, sub-leads and warriors in one query. Each row that
    /// carries card data adds a card to m_guildCardList, tagged with its owner, marked as a guild
    /// card and set to VIEWED. Every row, with or without a card, goes into m_guildSpecialUserList.
    /// </summary>
    public IEnumerator QueryGuildSpecialMembers(ParseResult r)
    {
        Debug.Log("Querying guild special members");

        if (m_guild == null)
        {
            r.Success = false;
            r.IsCompleted = true;

            Debug.LogWarning("Guild not found!");
            yield break;
        }

        var warriorIdList = m_guild.GetWarriorIdList();
        var subleadIdList = m_guild.GetSubLeadIdList();
        var leaderId = m_guild.GetGuildLeaderId();

        var totalIdList = new List<object>();
        totalIdList.Add(leaderId);
        totalIdList.AddRange(subleadIdList);
        totalIdList.AddRange(warriorIdList);

        var query = ParseObject.GetQuery("GuildUser").WhereContainedIn("UserId", totalIdList);

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_guildCardList.Clear();
            m_guildSpecialUserList.Clear();

            foreach (var user in task.Result)
            {
                PowerCardData card = user.GetUserGuildCardData();
                                
                if (card != null)
                {
                    card.SetUserId(user.GetUserId());
                    card.SetIsGuildCard(true);
                    card.m_cardState = CARD_STATE.VIEWED;
                    m_guildCardList.Add(card);
                }
                
                m_guildSpecialUserList.Add(user);
            }

            if (OnSpecialMemberUpdatedCallback != null)
            {
                OnSpecialMemberUpdatedCallback(this);
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Pending join requests sent to the player's guild. Include("GuildUser") asks Parse to return
    /// the linked GuildUser object together with each request, so the UI needs no extra fetch.
    /// </summary>
    public IEnumerator QueryGuildRequests(ParseResult r)
    {
        Debug.Log("Querying guild request list");

        if (m_user == null)
        {
            r.Success = false;
            r.IsCompleted = true;

            Debug.LogWarning("Guild User not found!");
            yield break;
        }

        //Query Conditions
        var guildId = m_user.GetUserGuildId();
        var query = ParseObject.GetQuery("GuildRequest")
            .WhereEqualTo("GuildId", guildId)
            .WhereEqualTo("RequestState", (int)REQUEST_STATE.PENDING)
            .Include("GuildUser");

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_joinGuildRequestList.Clear();

            foreach (var guildRequest in task.Result)
            {
                m_joinGuildRequestList.Add(guildRequest);
            }

            if (OnJoinRequestUpdatedCallback != null)
            {
                OnJoinRequestUpdatedCallback(this);
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Pending requests this player has sent to other guilds, used by IsGuildRequestSent. Nothing
    /// is raised on success.
    /// </summary>
    public IEnumerator QueryGuildRequestsSent(ParseResult r)
    {
        Debug.Log("Querying guild request sent list");

        if (m_user == null)
        {
            r.Success = false;
            r.IsCompleted = true;

            Debug.LogWarning("Guild User not found!");
            yield break;
        }

        //Query Conditions
        var query = ParseObject.GetQuery("GuildRequest")
            .WhereEqualTo("UserId", m_user.GetUserId())
            .WhereEqualTo("RequestState", (int)REQUEST_STATE.PENDING);

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_joinGuildRequestSentList.Clear();

            foreach (var guildRequest in task.Result)
            {
                m_joinGuildRequestSentList.Add(guildRequest);
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Loads the GuildUser rows for the given user ids into r.ResultList, replacing what was there.
    /// Cached state is not touched.
    /// </summary>
    public IEnumerator QueryGuildUsers(ParseGuildQueryResult r, List<object> idList)
    {
        Debug.Log("Querying guild user list");

        //Query Conditions
        var query = ParseObject.GetQuery("GuildUser").WhereContainedIn("UserId", idList);

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            r.ResultList.Clear();

            foreach (var user in task.Result)
            {
                r.ResultList.Add(user);
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Exact mode matches GuildName exactly. Otherwise the exact query is replaced by a
    /// case-insensitive "contains" regex, capped at 20 results. Both modes skip guilds with an
    /// empty leader field.
    /// </summary>
    public IEnumerator QueryGuild(ParseGuildQueryResult r, string id, bool isExact = true)
    {
        Debug.Log("Querying guild ID: " + id);

        //Query Conditions
        var query = ParseObject.GetQuery("Guild").WhereNotEqualTo("LeaderId", string.Empty)
            .WhereEqualTo("GuildName", id);

        if (!isExact)
        {
            // Regex.Escape makes the search text literal. For example, "a.b" becomes "a\.b", so
            // the dot no longer matches any character. A null id gives an empty pattern, which
            // matches every name.
            string pattern = (id != null) ? Regex.Escape(id) : string.Empty;

            query = ParseObject.GetQuery("Guild")
                .WhereNotEqualTo("LeaderId", string.Empty)
                .WhereMatches("GuildName", "(" + pattern + ")", "i")
                .Limit(20);
        }

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            r.ResultList.Clear();

            foreach (var guild in task.Result)
            {
                r.ResultList.Add(guild);
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Newest-first page of chat for a guild, used for the first load. The caller puts the rows in
    /// display order itself.
    /// </summary>
    public IEnumerator QueryFirstGuildMessages(ParseQueryResults r, string guildId, int limit = MAX_MSG_COUNT)
    {
        Debug.Log("Querying first guild messages");

        var query = ParseObject.GetQuery("GuildChat").WhereEqualTo("GuildId", guildId)
            .OrderByDescending("createdAt").Limit(limit);

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            r.Results = task.Result;
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Messages created after minDate in oldest-first order, up to 1000. The caller can append them
    /// after the newest message it already has.
    /// </summary>
    public IEnumerator QueryGuildMessages(ParseQueryResults r, string guildId, DateTime minDate)
    {
        Debug.Log("Querying guild messages since " + minDate);

        var query = ParseObject.GetQuery("GuildChat").WhereEqualTo("GuildId", guildId)
            .WhereGreaterThan("createdAt", minDate)
            .OrderBy("createdAt").Limit(1000);

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            r.Results = task.Result;
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// The reply must carry lastWeekId and weekId, and lastTwoWeekId is optional. When it is
    /// missing, m_lastTwoWeekId keeps its previous value, which can be null.
    /// </summary>
    public IEnumerator QueryWeekIds(ParseResult r)
    {
        Debug.Log("Querying Week Ids");

        var task = ParseCloud.CallFunctionAsync<string>("serverweekids", null);        

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!task.IsFaulted)
        {
            var dict = (Dictionary<string, object>)Json.Deserialize(task.Result);

            m_lastWeekId = Convert.ToString(dict["lastWeekId"]);
            m_weekId = Convert.ToString(dict["weekId"]);

            if (dict.ContainsKey("lastTwoWeekId"))
            {
                m_lastTwoWeekId = Convert.ToString(dict["lastTwoWeekId"]);
                Debug.Log("This week: " + m_weekId + " | Last week: " + m_lastWeekId + " | Last 2 week: " + m_lastTwoWeekId);
            }
            else
            {
                Debug.Log("This week: " + m_weekId + " | Last week: " + m_lastWeekId);
            }
        }
        else
        {
            r.Exception = task.Exception;
            Debug.Log("Error querying WeekIds");
        }
    }

    /// <summary>
    /// Loads the snapshot only once: a non-empty list counts as loaded and returns success without
    /// a query. Only Reset empties it again.
    /// </summary>
    public IEnumerator QueryGuildLastTwoWeek100Rank(ParseResult r)
    {
        if (m_lastTwoWeek100Guilds.Count > 0)
        {
            r.Success = true;
            r.IsCompleted = true;
            yield break;
        }

        Debug.Log("Querying guild last two week rank");

        //Query Conditions       
        var query = ParseObject.GetQuery("GuildLastRanking")
            .WhereEqualTo("WeekId", m_lastTwoWeekId)
            .OrderByDescending("createdAt");       

        var task = query.FirstOrDefaultAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            if (task.Result != null)
            {
                m_lastTwoWeek100Guilds.Clear();

                var list = (List<object>)task.Result["Guilds"];

                for (int i = 0; i < list.Count; ++i)
                {
                    var dict = (Dictionary<string, object>)list[i];
                    m_lastTwoWeek100Guilds.Add(dict);
                }
            }
            else
            {
                Debug.Log("No Last Two Week 1000 Guilds");
            }
        }
        else
        {
            r.Exception = task.Exception;
            Debug.Log("Error querying last Two Week 1000 Guilds");
        }
    }

    /// <summary>
    /// Takes the newest GuildLastRanking record for last week and copies its Guilds entries in
    /// order, so list position follows rank. No record leaves the old list in place and still
    /// reports success.
    /// </summary>
    public IEnumerator QueryGuildLast1000Rank(ParseResult r)
    {
        Debug.Log("Querying guild last rank");

        //Query Conditions       
        var query = ParseObject.GetQuery("GuildLastRanking")
            .WhereEqualTo("WeekId", m_lastWeekId)
            .OrderByDescending("createdAt");

        var task = query.FirstOrDefaultAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            if (task.Result != null)
            {
                m_last1000Guilds.Clear();

                var list = (List<object>)task.Result["Guilds"];

                for (int i = 0; i < list.Count; ++i)
                {
                    var dict = (Dictionary<string, object>)list[i];
                    m_last1000Guilds.Add(dict);
                }
            }
            else
            {
                Debug.Log("No Last 1000 Guilds");
            }
        }
        else
        {
            r.Exception = task.Exception;
            Debug.Log("Error querying last 1000 Guilds");
        }
    }

    /// <summary>
    /// Guilds that scored this week, highest TotalScore first, up to 100. The WeekId filter leaves
    /// out guilds whose score belongs to an older week.
    /// </summary>
    public IEnumerator QueryTop100Ranking(ParseResult r)
    {
        Debug.Log("Querying top 100 ranking");

        //Query Conditions       
        var query = ParseObject.GetQuery("Guild").WhereNotEqualTo("LeaderId", string.Empty)
            .WhereGreaterThan("TotalScore", 0)
            .WhereEqualTo("WeekId", m_weekId)
            .OrderByDescending("TotalScore").Limit(100);

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_top100GuildList.Clear();

            foreach (var guild in task.Result)
            {
                m_top100GuildList.Add(guild);
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Rebuilds last week's top 100 as Guild rows in two steps: the snapshot gives the ordered ids
    /// and scores, and a second query fetches the current Guild rows for those ids. A week with no
    /// snapshot reports success and leaves the list as it was.
    /// </summary>
    public IEnumerator QueryPrev100Ranking(ParseResult r)
    {
        Debug.Log("Querying last 100 Guilds");

        //Query Conditions       
        var query = ParseObject.GetQuery("GuildLastRanking")
            .WhereEqualTo("WeekId", m_lastWeekId)
            .OrderByDescending("createdAt");

        var task = query.FirstOrDefaultAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        if (!task.IsFaulted)
        {
            if (task.Result != null)
            {
                var lastTop100GuildIds = new List<object>(100);
                var last100Guilds = (List<object>)task.Result["Guilds"];

                // Only the first 100 snapshot entries are used, since the snapshot can hold up to
                // 1000.
                for (int i = 0; i < last100Guilds.Count; ++i)
                {
                    if (i < 100)
                    {
                        var dict = (Dictionary<string, object>)last100Guilds[i];
                        lastTop100GuildIds.Add(dict["guildId"]);
                    }
                    else
                    {
                        break;
                    }
                }

                var query2 = ParseObject.GetQuery("Guild")
                                .WhereContainedIn("objectId", lastTop100GuildIds);

                var task2 = query2.FindAsync();

                while (!task2.IsCompleted)
                {
                    yield return null;
                }

                r.IsCompleted = true;
                r.Success = !task2.IsFaulted;

                if (!task2.IsFaulted)
                {
                    m_prev100GuildList.Clear();

                    // The second query returns rows in no fixed order, so for each ranked id the
                    // matching row is looked up and appended. This restores the snapshot order.
                    // Ids with no Guild row left are skipped.
                    for (int i = 0; i < lastTop100GuildIds.Count; ++i)
                    {
                        foreach (var guild in task2.Result)
                        {
                            if ((string)lastTop100GuildIds[i] == guild.GetGuildId())
                            {
                                var dict = (Dictionary<string, object>)last100Guilds[i];
                                // The live TotalScore is overwritten on the fetched object with
                                // last week's snapshot score, so the list shows the score the rank
                                // was based on.
                                guild["TotalScore"] = Convert.ToInt32(dict["totalScore"]);
                                m_prev100GuildList.Add(guild);
                                break;
                            }
                        }
                    }

                    Debug.Log("Success retrieved last 100 Guilds");
                }
                else
                {
                    Debug.Log("Error retrieving last 100 Guilds");
                }
            }
            else
            {
                r.IsCompleted = true;
                r.Success = true;
                Debug.Log("No last week record found");
            }           
        }
        else
        {
            r.IsCompleted = true;
            r.Success = false;
        }
    }

    /// <summary>
    /// Finds the guilds of the player's friends in two steps: first the GuildId of each friend's
    /// GuildUser row, then the Guild rows with those ids. Friends without a guild are skipped.
    /// </summary>
    public IEnumerator QueryFriendGuilds(ParseResult r)
    {
        Debug.Log("Querying friend guild list");

        //Query Conditions
        var query = ParseObject.GetQuery("GuildUser").WhereContainedIn("UserId", ParseManager.Instance.GetFriendIdList());

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        if (!task.IsFaulted)
        {
            List<object> guildIdList = new List<object>();

            foreach (var user in task.Result)
            {
                string guildId = user.GetUserGuildId();

                if (!string.IsNullOrEmpty(guildId))
                {
                    guildIdList.Add(guildId);
                }
            }

            // With no friend in a guild, the second query is skipped. The list is emptied and the
            // event still fires, so listeners can show an empty state.
            if (guildIdList.Count > 0)
            {
                var query2 = ParseObject.GetQuery("Guild").WhereContainedIn("objectId", guildIdList);

                var task2 = query2.FindAsync();

                while (!task2.IsCompleted)
                {
                    yield return null;
                }

                r.IsCompleted = true;
                r.Success = !task2.IsFaulted;

                if (r.Success)
                {
                    m_friendGuildList.Clear();

                    foreach (var guild in task2.Result)
                    {
                        m_friendGuildList.Add(guild);
                    }

                    if (OnFriendGuildsUpdatedCallback != null)
                    {
                        OnFriendGuildsUpdatedCallback(this);
                    }
                }
            }
            else
            {
                r.IsCompleted = true;
                r.Success = true;

                m_friendGuildList.Clear();

                if (OnFriendGuildsUpdatedCallback != null)
                {
                    OnFriendGuildsUpdatedCallback(this);
                }
            }
        }
        else
        {
            r.IsCompleted = true;
            r.Success = false;
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Runs two queries one after the other. First it loads up to 50 invites this player sent and
    /// records each receiver id. Then it loads the given friends' user records, highest PlayerLevel
    /// first. Only the second query decides r.
    /// </summary>
    public IEnumerator QueryFriendUsers(ParseResult r, List<object> friendIdList)
    {
        //Invited Friend
        var queryInvite = ParseObject.GetQuery("GuildInvite")
            .WhereEqualTo("SenderId", ParseManager.Instance.GetUserId()).Limit(50);
        var taskInvite = queryInvite.FindAsync();

        while (!taskInvite.IsCompleted)
        {
            yield return null;
        }

        // A failed invite query is not reported; the earlier invited list is simply kept.
        if (!taskInvite.IsFaulted)
        {           
            m_invitedFriendIdList.Clear();

            foreach (var invite in taskInvite.Result)
            {
                m_invitedFriendIdList.Add(invite.GetGuildInviteReceiverId());
            }
        }

        //Friend
        var query = ParseUser.Query.
            WhereContainedIn("objectId", friendIdList)
            .OrderByDescending("PlayerLevel");

        var task = query.FindAsync();

        Debug.Log("Querying friendlist...");

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_friendList.Clear();

            foreach (var user in task.Result)
            {
                m_friendList.Add(user);
            }
        }
        else
        {
            var e = ParseManager.GetParseError(task.Exception);

            if (e.Code == ParseException.ErrorCode.ObjectNotFound)
            {
                Debug.LogWarning("FetchFriendList: ObjectNotFound");
            }
        }
    }

    /// <summary>
    /// Loads unexpired invitations sent to this player, newest first, up to 50. With includeGuilds
    /// it also fetches the inviting guilds into m_receivedGuildList. When includeGuilds is set, r
    /// reflects only the second query.
    /// </summary>
    public IEnumerator QueryReceivedGuilds(ParseResult r, bool includeGuilds)
    {
        //query received invitations
        var query = ParseObject.GetQuery("GuildInvite")
            .WhereEqualTo("ReceiverId", ParseManager.Instance.GetUserId())
            .WhereGreaterThan("ExpiryDate", TimeManager.Instance.GetCurrentUTC())
            .OrderByDescending("createdAt").Limit(50);

        var task = query.FindAsync();

        Debug.Log("Querying received guilds...");

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!task.IsFaulted)
        {
            string myGuildId = string.Empty;

            if (m_guild != null)
            {
                myGuildId = m_guild.GetGuildId();
            }

            m_receivedInvitationList.Clear();
            List<string> guildIds = new List<string>();

            foreach (var invite in task.Result)
            {
                string guildId = invite.GetGuildInviteGuildId();

                // Invites from the player's own guild are dropped. Because results arrive newest
                // first, only the newest invite from each guild is kept.
                if (myGuildId != guildId)
                {
                    if (guildIds.IndexOf(guildId) < 0)
                    {
                        guildIds.Add(guildId);
                        m_receivedInvitationList.Add(invite);
                    }
                }
            }

            if (includeGuilds)
            {
                r.Reset();

                //query invited guilds
                var queryGuild = ParseObject.GetQuery("Guild").WhereContainedIn("objectId", guildIds);

                var taskGuild = queryGuild.FindAsync();

                while (!taskGuild.IsCompleted)
                {
                    yield return null;
                }

                r.IsCompleted = true;
                r.Success = !taskGuild.IsFaulted;

                if (!taskGuild.IsFaulted)
                {
                    m_receivedGuildList.Clear();

                    foreach (var guild in taskGuild.Result)
                    {
                        m_receivedGuildList.Add(guild);
                    }
                }
                else
                {
                    r.Exception = taskGuild.Exception;
                }
            }
        }
        else
        {
            r.Exception = task.Exception;
        }
    }

    /// <summary>
    /// Creates a GuildInvite that expires three days after the current UTC time. For example, an
    /// invite sent Monday 10:00 UTC expires Thursday 10:00 UTC. m_guild must be loaded, because its
    /// id is read without a check.
    /// </summary>
    public IEnumerator InviteFriend(ParseResult r, ParseUser friend)
    {
        var expiryDate = TimeManager.Instance.GetCurrentUTC();
        expiryDate = expiryDate.AddDays(3);

        var request = GuildUtils.CreateInviteFriendRequest(ParseManager.Instance.GetUserId(), friend.ObjectId, m_guild.GetGuildId(), expiryDate);

        var task = request.SaveAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            m_invitedFriendIdList.Add(friend.ObjectId);
        }
    }

    /// <summary>
    /// Starts deleting the first received invitation from this guild on the server without waiting
    /// for it. The entry stays in m_receivedInvitationList until the next QueryReceivedGuilds.
    /// </summary>
    public void DeleteFriendInvitation(string guildId)
    {
        for (int i = 0; i < m_receivedInvitationList.Count; ++i)
        {
            var gId = m_receivedInvitationList[i].GetGuildInviteGuildId();

            if (gId == guildId)
            {
                m_receivedInvitationList[i].DeleteAsync();
                break;
            }
        }
    }

    /// <summary>
    /// Decides which week's chest to show and whether it can still be claimed, then loads that
    /// week's ticket data. Without a user row, r is handed to Cancel and nothing is queried.
    /// </summary>
    public IEnumerator InitGuildChest(ParseResult r)
    {
        if (m_user == null)
        {
            r.Cancel();
            yield break;
        }

        // Only members who were in the guild before this Monday can have a chest from last week. A
        // claim record for last week means it was already taken, so this week's progress is shown
        // instead.
        if (!IsNewGuildMember(m_user))
        {
            var query = ParseObject.GetQuery("GuildChestReward")
                .WhereEqualTo("UserId", ParseManager.Instance.GetUserId())
                .WhereEqualTo("WeekId", m_lastWeekId);

            var task = query.FirstOrDefaultAsync();

            while (!task.IsCompleted)
            {
                yield return null;
            }

            if (!task.IsFaulted)
            {
                if (task.Result != null)
                {
                    m_isChestClaimed = true;

                    yield return StartCoroutine(QueryGuildChestProgress(r, m_weekId));
                }
                else
                {
                    //Prevent showing the first week's rewards chest
                    if (m_lastWeekId != m_chestLaunchWeekId)
                    {
                        m_isChestClaimed = false;

                        //Query Last 100 Guild Rank for chest reward
                        ParseResult r2 = new ParseResult();
                        // The two-weeks-ago ranking is loaded before the chest progress, and its
                        // result r2 is ignored. The tickets shown are last week's, because that is
                        // the chest still to be claimed.
                        yield return StartCoroutine(QueryGuildLastTwoWeek100Rank(r2));

                        yield return StartCoroutine(QueryGuildChestProgress(r, m_lastWeekId));
                    }
                    else
                    {
                        m_isChestClaimed = true;
                        yield return StartCoroutine(QueryGuildChestProgress(r, m_weekId));
                    }
                }
            }
            else
            {
                // When the claim lookup fails, the chest counts as claimed so no claim is offered,
                // and the error goes to the caller through r.
                m_isChestClaimed = true;

                r.IsCompleted = true;
                r.Success = false;
                r.Exception = task.Exception;
            }
        }
        else
        {
            // New members only see the current week's chest filling up.
            m_isChestClaimed = true;
            yield return StartCoroutine(QueryGuildChestProgress(r, m_weekId));
        }
    }

    /// <summary>
    /// Loads up to 1000 ticket rows for the loaded guild and week, newest first, and rebuilds both
    /// chest caches from them. m_guild must be loaded.
    /// </summary>
    private IEnumerator QueryGuildChestProgress(ParseResult r, string weekId)
    {
        var query = ParseObject.GetQuery("GuildChestTicket")
            .WhereEqualTo("GuildId", m_guild.GetGuildId())
            .WhereEqualTo("WeekId", weekId)
            .OrderByDescending("createdAt").Limit(1000);

        var task = query.FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!task.IsFaulted)
        {
            m_chestTicketList.Clear();
            m_chestContributorDict.Clear();

            Dictionary<string, string> userIdNameDict = new Dictionary<string, string>();

            foreach (var ticket in task.Result)
            {
                int chestPoint = ticket.GetGuildChestPoint();
                string userId = ticket.GetGuildChestUserId();
                string playerName = ticket.GetGuildChestPlayerName();

                //Ensure contributor does not change name
                if (!userIdNameDict.ContainsKey(userId))
                {
                    // Rows arrive newest first, so the first name seen for each user id, which is
                    // their newest name, is used for all of that user's tickets.
                    userIdNameDict.Add(userId, playerName);
                }
                else
                {
                    playerName = userIdNameDict[userId];
                }

                // Points are summed per player name rather than per user id, so two users who
                // share a name end up in one entry.
                if (m_chestContributorDict.ContainsKey(playerName))
                {
                    m_chestContributorDict[playerName] += chestPoint;
                }
                else
                {
                    m_chestContributorDict.Add(playerName, chestPoint);
                }

                m_chestTicketList.Add(ticket);
            }

            Debug.Log("Success fetch guild chest progress");
        }
        else
        {
            r.Exception = task.Exception;
            Debug.Log("Failed to fetch Guild Chest");
        }
    }

    #endregion //Query Parse Functions


    #region Parse Cloud Code

    //Create Unique Guild
    public IEnumerator CreateGuild(ParseGuildResult r, string guildName, string guildDesc, GuildAvatarUI avatar, GUILD_TYPE type)
    {
        // All the cloud-function wrappers from here on share one shape. They build a parameter
        // dictionary, call the function, wait, and set Success from whether the task faulted. A
        // failure fills Exception and GuildErrorCode, and most only log the reply on success
        // without changing local state, so callers refresh with the Query methods afterwards.
        var avatarDict = avatar.GetSerializedDictionary();

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("GuildName", guildName);
        dict.Add("GuildDesc", guildDesc);
        dict.Add("Avatar", avatarDict);
        dict.Add("GuildType", (int)type);

        var task = ParseCloud.CallFunctionAsync<string>("createGuild", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log("Guild: " + task.Result + " created");
        }
    }

    //Edit Guild
    public IEnumerator EditGuild(ParseGuildResult r,
        string guildId, string guildDesc, GuildAvatarUI avatar, GUILD_TYPE type)
    {
        // Sends no guild name, so the name stays the same and only the description, avatar and
        // type are sent.
        var avatarDict = avatar.GetSerializedDictionary();

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("GuildId", guildId);        
        dict.Add("GuildDesc", guildDesc);
        dict.Add("Avatar", avatarDict);
        dict.Add("GuildType", (int)type);

        var task = ParseCloud.CallFunctionAsync<string>("editGuild", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    //Leave Guild
    public IEnumerator LeaveGuild(ParseGuildResult r)
    {
        // The server finds the player's guild itself, so no parameters are sent. On success all
        // local membership data is cleared before OnGuildUpdatedCallback fires, so handlers see a
        // player without a guild.
        var task = ParseCloud.CallFunctionAsync<string>("leaveGuild", null);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            ClearGuildData();

            if (OnGuildUpdatedCallback != null)
            {
                OnGuildUpdatedCallback(this);
            }

            Debug.Log(task.Result);
        }
    }

    //Join Guild
    public IEnumerator JoinGuild(ParseGuildResult r, string guildId)
    {
        // Join, join request, accept, delete, kick, transfer and the warrior and sub-lead role
        // calls below pass a single id and leave cached lists untouched. Cached roles stay as they
        // were until QueryCurrentGuild runs again.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("GuildId", guildId);

        var task = ParseCloud.CallFunctionAsync<string>("joinGuild", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    //Send Join Request
    public IEnumerator SendJoinGuildRequest(ParseGuildResult r, string guildId)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("GuildId", guildId);

        var task = ParseCloud.CallFunctionAsync<string>("createJoinGuildRequest", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    //Accept Join Request
    public IEnumerator AcceptJoinGuildRequest(ParseGuildResult r, string requestId)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("RequestId", requestId);

        var task = ParseCloud.CallFunctionAsync<string>("acceptJoinGuildRequest", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    //Delete Join Request
    public IEnumerator DeleteJoinGuildRequest(ParseGuildResult r, string requestId)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("RequestId", requestId);

        var task = ParseCloud.CallFunctionAsync<string>("deleteJoinGuildRequest", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }    

    public IEnumerator KickPlayer(ParseGuildResult r, string userId)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("UserId", userId);

        var task = ParseCloud.CallFunctionAsync<string>("kickPlayer", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    public IEnumerator TransferGuildLeader(ParseGuildResult r, string userId)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("UserId", userId);

        var task = ParseCloud.CallFunctionAsync<string>("transferGuildLeader", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    public IEnumerator AssignWarrior(ParseGuildResult r, string userId)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("UserId", userId);

        var task = ParseCloud.CallFunctionAsync<string>("assignWarrior", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    public IEnumerator RemoveWarrior(ParseGuildResult r, string userId)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("UserId", userId);

        var task = ParseCloud.CallFunctionAsync<string>("removeWarrior", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    public IEnumerator AssignSubLead(ParseGuildResult r, string userId)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("UserId", userId);

        var task = ParseCloud.CallFunctionAsync<string>("assignSubLead", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    public IEnumerator RemoveSubLead(ParseGuildResult r, string userId)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("UserId", userId);

        var task = ParseCloud.CallFunctionAsync<string>("removeSubLead", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    /// <summary>
    /// A null card sends a null CardIndex and clears the assignment. A non-null card sends its
    /// collection index, boxed to object so both branches of the conditional have one type.
    /// </summary>
    public IEnumerator AssignGuildCard(ParseGuildResult r, string userId, PowerCardData card)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("UserId", userId);
        dict.Add("CardIndex", card != null ? (object)card.m_collectedIndex : null);

        var task = ParseCloud.CallFunctionAsync<string>("assignGuildCard", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            // After the server accepts, the local user row gets the card's serialized data, or
            // null, so IsUserAssignedGuildCard agrees with the server without another query.
            if (m_user != null)
            {
                m_user.SetUserGuildCardData(card != null ? card.GetSerializedString() : null);
            }

            Debug.Log(task.Result);
        }
    }

    /// <summary>
    /// Fetches the game token dictionary that SendEndGameResult later needs. A null reply still
    /// counts as success but leaves r.Result null.
    /// </summary>
    public IEnumerator RequestGameToken(ParseGuildDictResult r)
    {
        var task = ParseCloud.CallFunctionAsync<string>("requestGameToken", null);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            if (task.Result != null)
            {
                r.Result = (Dictionary<string, object>)Json.Deserialize(task.Result);
            }
            else
            {
                r.Result = null;
                Debug.LogWarning("Game Token not found!");
            }
        }
    }

    /// <summary>
    /// Sends only the object ids of the chosen rewards to claimRewards. A failure also goes to
    /// HandleGuildParseError, which shows a quit-game popup when an update is required.
    /// </summary>
    public IEnumerator ClaimGuildRewards(ParseGuildResult r, List<ParseObject> rewards)
    {
        List<string> rewardIdList = new List<string>();

        for (int i = 0; i < rewards.Count; ++i)
        {
            rewardIdList.Add(rewards[i].ObjectId);
        }

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("RewardList", rewardIdList);

        var task = ParseCloud.CallFunctionAsync<string>("claimRewards", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
            HandleGuildParseError(r.GuildErrorCode);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    public IEnumerator SendGuildChat(ParseGuildResult r, string msg)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("Message", msg);

        var task = ParseCloud.CallFunctionAsync<string>("sendChat", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
            Debug.Log(GetGuildErrorCode(r.Exception));
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    /// <summary>
    /// Reports a finished game. A missing token dictionary fails at once. The token and the two
    /// index values come from the dictionary that RequestGameToken returned, so the token
    /// dictionary must contain those three keys.
    /// </summary>
    public IEnumerator SendEndGameResult(ParseGuildResult r, Dictionary<string, object> gameTokenDict,
        int killCount, int coinCount, int staminaCount)
    {
        Debug.Log("Sending end game result...");

        if (gameTokenDict == null)
        {
            r.IsCompleted = true;
            r.Success = false;
            Debug.Log("Game Ticket not found!");

            yield break;
        }

        // Returns before any server call.
        if (ParseManager.Instance.IsCheater)
        {
            yield break;
        }

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("GameToken", gameTokenDict["GameToken"]);
        dict.Add("KillIndex", gameTokenDict["KillIndex"]);
        dict.Add("CoinIndex", gameTokenDict["CoinIndex"]);

        dict.Add("KillCount", killCount);

        // Replaces the raw coin count with the GameUtils.GetValueByPercentage result for
        // m_coinContributionPercent, which comes from getGuildConstants.
        coinCount = GameUtils.GetValueByPercentage(coinCount, m_coinContributionPercent);
        
        dict.Add("CoinCount", coinCount);

        dict.Add("Stamina", staminaCount);
        dict.Add("PlayerLevel", ParseManager.Instance.GetPlayerLevelIndex() + 1);
        dict.Add("PlayerName", ParseManager.Instance.GetPlayerName());
        dict.Add("EquippedAlien", ParseManager.Instance.GetEquippedAlienName());
        dict.Add("PowerSuit", ParseManager.Instance.GetHasAlienPowerSuit());

        // All fields are serialized into one JSON string, passed through m_isec.EncryptS, and sent
        // as the single Value parameter.
        string jsonDict = Json.Serialize(dict);
        string encryptedText = m_isec.EncryptS(jsonDict);

        var param = new Dictionary<string, object>();
        param.Add("Value", encryptedText);
        var task = ParseCloud.CallFunctionAsync<string>("winGame", param);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
            Debug.Log(GetGuildErrorCode(r.Exception));
        }
        else
        {
            Debug.Log("Success sent end game result");
        }
    }

    /// <summary>
    /// With no guild loaded, it reports success without calling the server, so a purchase by a
    /// player without a guild finishes normally.
    /// </summary>
    public IEnumerator PurchaseGems(ParseGuildResult r, string iapId)
    {
        if (m_guild == null)
        {
            r.Success = true;
            r.IsCompleted = true;
            yield break;
        }

        Dictionary<string, object> dictPurchase = new Dictionary<string, object>();
        dictPurchase.Add("IAPId", iapId);

        string jsonDict = Json.Serialize(dictPurchase);
        string encryptedText = m_isec.EncryptS(jsonDict);

        var param = new Dictionary<string, object>();
        param.Add("Value", encryptedText);
        var task = ParseCloud.CallFunctionAsync<string>("purchaseGems", param);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
            Debug.Log(r.GetGuildErrorMessage());
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    /// <summary>
    /// Reads the grace, Monday and Sunday dates of the current ranking week. On failure the old
    /// dates stay and r.Exception is not set. Until this succeeds, m_mondayDate is DateTime's
    /// default.
    /// </summary>
    public IEnumerator QueryRankingGraceDate(ParseResult r)
    {
        Debug.Log("Querying server grace date");
        var task = ParseCloud.CallFunctionAsync<string>("servergracedate", null);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (r.Success)
        {
            var dict = (Dictionary<string, object>)Json.Deserialize(task.Result);

            m_graceDate = Convert.ToDateTime(dict["grace"]);
            m_mondayDate = Convert.ToDateTime(dict["monday"]);
            m_sundayDate = Convert.ToDateTime(dict["sunday"]);
        }
        else
        {
            Debug.Log("Error getting grace date");
        }
    }

    /// <summary>
    /// Sends card points using the same JSON, m_isec.EncryptS and Value pattern as
    /// SendEndGameResult.
    /// </summary>
    public IEnumerator SendCardPoints(ParseGuildResult r, int points)
    {
        Debug.Log("Sending card points");

        if (ParseManager.Instance.IsCheater)
        {
            yield break;
        }

        Dictionary<string, object> dictPoints = new Dictionary<string, object>();
        dictPoints.Add("CardPoint", points);

        string jsonDict = Json.Serialize(dictPoints);
        string encryptedText = m_isec.EncryptS(jsonDict);

        var param = new Dictionary<string, object>();
        param.Add("Value", encryptedText);
        var task = ParseCloud.CallFunctionAsync<string>("sendCardPoints", param);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
            Debug.Log(r.GetGuildErrorMessage());
        }
        else
        {
            Debug.Log("Success send card points");
        }
    }

    /// <summary>
    /// Claims the chest through claimChest. An empty reply succeeds with r.Result null, while a
    /// non-empty reply is parsed as the reward dictionary. Failures go through
    /// HandleGuildParseError.
    /// </summary>
    public IEnumerator ClaimGuildChest(ParseGuildDictResult r)
    {
        Debug.Log("Claim guild chest");

        var task = ParseCloud.CallFunctionAsync<string>("claimChest", null);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
            HandleGuildParseError(r.GuildErrorCode);
        }
        else
        {
            if (!string.IsNullOrEmpty(task.Result))
            {
                r.Result = (Dictionary<string, object>)Json.Deserialize(task.Result);
                Debug.Log("Success claimed");
            }
            else
            {
                r.Result = null;
                Debug.LogWarning("Chest reward not found!");
            }
        }
    }

    #endregion //Parse Cloud Code


    #region Error Handling Functions

    /// <summary>
    /// Only UpdateRequired is handled here: a localised error popup appears whose action quits the
    /// game. Every other code is left to the caller.
    /// </summary>
    private void HandleGuildParseError(GUILD_ERROR_CODE code)
    {
        if (code == GUILD_ERROR_CODE.UpdateRequired)
        {
            PopupManager popManager = GetPopupManager();
            popManager.ShowErrorMessagePopup(Language.Get("msg_error_parse", "Message"), null, MESSAGE_BOX_ACTION.QUIT_GAME);
        }
    }

    /// <summary>
    /// The enum name itself is the localisation key in the Message table.
    /// </summary>
    public static string GetGuildErrorMessage(GUILD_ERROR_CODE code)
    {
        return Language.Get(code.ToString(), "Message");
    }

    /// <summary>
    /// Maps the error message text from the backend to a GUILD_ERROR_CODE. A few names differ
    /// between the two: ERR_NO_GUILD_NAME becomes ERR_INVALID_GUILD_NAME and ERR_NO_CHEST becomes
    /// ERR_NO_CHEST_TO_CLAIM. A null error, an empty message or unknown text gives ERR_UNKNOWN.
    /// </summary>
    public static GUILD_ERROR_CODE GetGuildErrorCode(AggregateException e)
    {
        var error = ParseManager.GetParseError(e);

        if (error != null && !string.IsNullOrEmpty(error.Message))
        {
            if (error.Message == "ERR_NO_GUILD_NAME")
            {
                return GUILD_ERROR_CODE.ERR_INVALID_GUILD_NAME;
            }
            else if (error.Message == "ERR_NO_USER")
            {
                return GUILD_ERROR_CODE.ERR_NO_USER_FOUND;
            }
            else if (error.Message == "ERR_NO_GUILD")
            {
                return GUILD_ERROR_CODE.ERR_NO_GUILD_FOUND;
            }
            else if (error.Message == "ERR_YOU_HAVE_GUILD")
            {
                return GUILD_ERROR_CODE.ERR_YOU_HAVE_GUILD;
            }
            else if (error.Message == "ERR_USER_HAS_OTHER_GUILD")
            {
                return GUILD_ERROR_CODE.ERR_USER_HAS_OTHER_GUILD;
            }
            else if (error.Message == "ERR_GUILD_LEADER_LEAVE")
            {
                return GUILD_ERROR_CODE.ERR_GUILD_LEADER_LEAVE;
            }
            else if (error.Message == "ERR_MAX_MEMBER_COUNT")
            {
                return GUILD_ERROR_CODE.ERR_MAX_MEMBER_COUNT;
            }
            else if (error.Message == "ERR_NO_REQUEST")
            {
                return GUILD_ERROR_CODE.ERR_NO_REQUEST_FOUND;
            }
            else if (error.Message == "ERR_MAX_WARRIOR_COUNT")
            {
                return GUILD_ERROR_CODE.ERR_MAX_WARRIOR_COUNT;
            }
            else if (error.Message == "ERR_MAX_SUBLEAD_COUNT")
            {
                return GUILD_ERROR_CODE.ERR_MAX_SUBLEAD_COUNT;
            }
            else if (error.Message == "ERR_INVALID_GAME_TOKEN")
            {
                return GUILD_ERROR_CODE.ERR_INVALID_GAME_TOKEN;
            }
            else if (error.Message == "ERR_INVALID_PERMISSION")
            {
                return GUILD_ERROR_CODE.ERR_INVALID_PERMISSION;
            }
            else if (error.Message == "ERR_MAX_JOIN_REQUEST")
            {
                return GUILD_ERROR_CODE.ERR_MAX_JOIN_REQUEST;
            }
            else if (error.Message == "ERR_NO_REWARDS")
            {
                return GUILD_ERROR_CODE.ERR_NO_REWARDS;
            }
            else if (error.Message == "ERR_BLOCK_JOIN")
            {
                return GUILD_ERROR_CODE.ERR_BLOCK_JOIN_GUILD;
            }
            else if (error.Message == "ERR_CHEST_CLAIMED")
            {
                return GUILD_ERROR_CODE.ERR_CHEST_CLAIMED;
            }
            else if (error.Message == "ERR_NO_CHEST")
            {
                return GUILD_ERROR_CODE.ERR_NO_CHEST_TO_CLAIM;
            }
            else if (error.Message == "ERR_NO_LAST_RANKING")
            {
                return GUILD_ERROR_CODE.ERR_LAST_RANKING_NOT_FOUND;
            }
            else if (error.Message == "UpdateRequired")
            {
                return GUILD_ERROR_CODE.UpdateRequired;
            }
        }

        return GUILD_ERROR_CODE.ERR_UNKNOWN;
    }

    #endregion //Error Handling Functions


    #region Debug Functions

    /// <summary>
    /// Creates a test guild through createDummyGuild. The integer Random.Range excludes its upper
    /// bound, so the totem is 1 to 18, written as totem_01 to totem_18, the frame is 1 to 12, and
    /// TotalScore is 1000 to 99999. Name, description and leader id all carry count, so each call
    /// with a different count gives a distinct guild.
    /// </summary>
    public IEnumerator _CreateDummyGuild(ParseGuildResult r, int count)
    {
        var avatarDict = new Dictionary<string, object>();

        int randomTotem = UnityEngine.Random.Range(0, 18);
        randomTotem += 1;

        avatarDict.Add("Icon", "totem_" + randomTotem.ToString("00"));
        avatarDict.Add("IconColor", "1,1,1");

        int randomFrame = UnityEngine.Random.Range(0, 12);
        randomFrame += 1;

        avatarDict.Add("Frame", "frame_" + randomFrame.ToString("00"));
        avatarDict.Add("FrameColor", "0,0,1");

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("GuildName", "Dummy_" + count);
        dict.Add("GuildDesc", "This is dummy guild " + count);
        dict.Add("Avatar", avatarDict);
        dict.Add("LeaderId", "Leader_" + count);
        dict.Add("TotalScore", UnityEngine.Random.Range(1000, 100000));

        var task = ParseCloud.CallFunctionAsync<string>("createDummyGuild", dict);

        while (!task.IsCompleted)
        {
            yield return null;
        }

        r.IsCompleted = true;
        r.Success = !task.IsFaulted;

        if (!r.Success)
        {
            r.Exception = task.Exception;
            r.GuildErrorCode = GetGuildErrorCode(task.Exception);
        }
        else
        {
            Debug.Log(task.Result);
        }
    }

    #endregion //Debug Functions
}
