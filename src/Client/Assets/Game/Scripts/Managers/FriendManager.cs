/*
 * Caches a player's social data from a Parse backend (friends, Facebook-matched players, suggested
 * players, pending sent and received friend requests, gifts and notices), plus Facebook profile
 * pictures, for other game code to read. Each fetch is a coroutine that starts a Parse query or
 * Facebook call, polls it one frame at a time until it completes, refills one cached list, and
 * then raises FriendManagerCallback or MailboxCallback with a content type and an error flag. The
 * Facebook and suggested-player fetches filter out ids from m_requestSentList, so sent requests
 * should be fetched before them, as InitFriendManager does before the friend list. The gift,
 * notice and received-request fetches also push the three badge counts to NotificationManager.
 * Reset empties every cache, flag and event subscriber and stops coroutines running on this
 * behaviour.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

/// <summary>
/// Scene-level singleton: the first instance to run Awake becomes Instance and survives scene
/// loads, and later copies destroy their own GameObject.
/// </summary>
public class FriendManager : MonoBehaviour {
    public delegate void FriendManagerDelegate(FRIEND_CONTENT_TYPE type, bool hasError);
    public delegate void FriendManagerCommonDelegate();
    public delegate void FBProfilePictureDelegate(string fbId, Texture2D tex);

    private static FriendManager m_instance;
    private List<ParseUser> m_friendList;
    private List<ParseUser> m_fbFriendList;
    private List<ParseUser> m_suggestedList;
    private List<ParseObject> m_requestSentList;
    private List<ParseObject> m_requestReceivedList;
    private List<ParseObject> m_giftList;
    private List<ParseObject> m_noticeList;
    /// <summary>
    /// Facebook friends returned by FBManager; this reference is replaced wholesale, not refilled,
    /// on each successful Facebook fetch.
    /// </summary>
    private List<FBFriend> m_fbList;
    /// <summary>
    /// Facebook user ids copied from m_fbList, used as the FBID filter when matching Facebook
    /// friends to game users.
    /// </summary>
    private List<string> m_fbIdList;
    /// <summary>
    /// Downloaded profile pictures keyed by Facebook id; an entry appears only after FBManager
    /// answers a picture request.
    /// </summary>
    private Dictionary<string, Texture2D> m_picDict;

    /// <summary>
    /// Once set by a successful suggested-player query, later FetchSuggestedFriendList calls reuse
    /// the cache; only Reset clears it.
    /// </summary>
    private bool m_fetchedSuggestedList;
    /// <summary>
    /// Guards FetchNoticeRequest against a second run starting while one is still waiting on its
    /// queries.
    /// </summary>
    private bool m_isFetchingNotice;

    /// <summary>
    /// Row limit for the suggested-player query; filtering after the query can leave fewer users
    /// than this in the cache.
    /// </summary>
    public int m_maxSuggestedFriends = 100;

    public event FriendManagerDelegate FriendManagerCallback;
    public event FBProfilePictureDelegate FBProfilePictureCallback;

    public static FriendManager Instance {
        get {
            // Lazily finds an existing component in the scene; it never creates one, so this
            // returns null when no FriendManager exists.
            if (m_instance == null) {
                m_instance = GameObject.FindObjectOfType<FriendManager>();
                if (m_instance != null) {
                    DontDestroyOnLoad(m_instance.gameObject);
                }
            }
            return m_instance;
        }
    }

    private void Awake() {
        // The m_instance == this case covers Instance having been read before Awake ran; without
        // it the lists would stay null for the real singleton.
        if (m_instance == null || m_instance == this) {
            m_instance = this;

            m_friendList = new List<ParseUser>();
            m_fbFriendList = new List<ParseUser>();
            m_suggestedList = new List<ParseUser>();
            m_requestSentList = new List<ParseObject>();
            m_requestReceivedList = new List<ParseObject>();
            m_giftList = new List<ParseObject>();
            m_noticeList = new List<ParseObject>();
            m_fbList = new List<FBFriend>();
            m_fbIdList = new List<string>();
            m_picDict = new Dictionary<string, Texture2D>();

            DontDestroyOnLoad(this);
            Debug.Log("FriendManager initialized");
        } else if (this != m_instance) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Subscribers are dropped too, so any listener must subscribe again after a reset.
    /// </summary>
    public void Reset() {
        m_friendList.Clear();
        m_fbFriendList.Clear();
        m_suggestedList.Clear();
        m_requestSentList.Clear();
        m_requestReceivedList.Clear();
        m_giftList.Clear();
        m_noticeList.Clear();
        m_fbList.Clear();
        m_fbIdList.Clear();
        m_picDict.Clear();

        m_fetchedSuggestedList = false;
        // Cleared here because StopAllCoroutines can halt a notice fetch before it resets the flag
        // itself, which would block every later notice fetch.
        m_isFetchingNotice = false;
        MailboxCallback = null;
        FriendManagerCallback = null;
        FBProfilePictureCallback = null;
        FriendManagerNotificationCallback = null;

        // Also stops the Facebook and Parse helper coroutines, since they were started on this
        // behaviour.
        StopAllCoroutines();
    }

    /// <summary>
    /// Fetches run one after another, and only once the NPC social tutorial is complete; the
    /// notification event fires either way.
    /// </summary>
    public IEnumerator InitNotificationList() {
        if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_SOCIAL_ADD_NPC)) {
            yield return StartCoroutine(FetchFriendRequestReceived());
            yield return StartCoroutine(FetchGiftRequest());
            yield return StartCoroutine(FetchNoticeRequest());
        }

        if (FriendManagerNotificationCallback != null) {
            FriendManagerNotificationCallback();
        }
    }

    public IEnumerator InitFriendManager() {
        yield return StartCoroutine(FetchFBIDList());

        yield return StartCoroutine(FetchFriendRequestSent());
        yield return StartCoroutine(FetchFriendList());
    }

	/// <summary>
	/// UpdateFriendRequests runs first so that approvals and removals are written into
	/// ParseManager's friend ids before they are used as the query filter.
	/// </summary>
	public IEnumerator FetchFriendList() {
        yield return StartCoroutine(UpdateFriendRequests());

        List<object> friendIdList = GetFriendIdList();
        ParseQuery<ParseUser> query = ParseUser.Query.WhereContainedIn("objectId", friendIdList);
        // Select limits the returned users to the fields the friend UI reads.
        query = query.Select("PlayerLevel").Select("PlayerName").Select("EquippedAlien").Select("IsNPC");

        Task<IEnumerable<ParseUser>> task  = query.FindAsync();

        Debug.Log("Querying friendlist...");
        // Polls the task once per frame instead of blocking the main thread.
        while (!task.IsCompleted) { yield return null; }
        if (!task.IsFaulted) {
            // The list is cleared only on success, so a failed query leaves the previous friends
            // in place.
            m_friendList.Clear();
            foreach (ParseUser d in task.Result) {
                m_friendList.Add(d);
            }

            // Once the NPC tutorial is done, a locally built NPC user is placed first;
            // TotalFriends subtracts it again under the same condition.
            if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_SOCIAL_ADD_NPC)) {
                ParseUser npcUser = ParseUtils.CreateNPCUser();
                if (m_friendList.Count > 0) {
                    m_friendList.Insert(0, npcUser);
                } else {
                    m_friendList.Add(npcUser);
                }
            }
            Debug.Log("Successfully query friend list");

            // The count passed here includes the NPC entry when one was inserted.
            SessionManager.Instance.SetTotalFriendCount(m_friendList.Count);
        } else {
            var ex = ParseManager.GetParseError(task.Exception);
            // Only ObjectNotFound is logged; other failures just surface as hasError in the
            // callback.
            if (ex.Code == ParseException.ErrorCode.ObjectNotFound) {
                Debug.LogWarning("FetchFriendList: ObjectNotFound");
            }
        }

        if (FriendManagerCallback != null) { FriendManagerCallback(FRIEND_CONTENT_TYPE.FRIENDLIST, task.IsFaulted); }
    }

    /// <summary>
    /// Refreshes the Facebook id lists without matching them to game users; it does nothing when
    /// not logged in and keeps the old lists when the call fails.
    /// </summary>
    IEnumerator FetchFBIDList() {
        if (FBManager.Instance.IsLoggedIn) {
            FBFriendResult fbR = new FBFriendResult();
            StartCoroutine(FBManager.Instance.GetFriends(fbR));
            while (!fbR.IsCompleted) { yield return null; }
            if (fbR.Success) {
				m_fbIdList.Clear();
				for (int i = 0; i < fbR.FriendIDList.Count; i++) {
					m_fbIdList.Add(fbR.FriendIDList[i].UserId);
				}
				m_fbList = fbR.FriendIDList;
			}
		}
    }

    /// <summary>
    /// Unlike FetchFBIDList this does not check IsLoggedIn; a failed or unavailable Facebook call
    /// shows up only as hasError.
    /// </summary>
    public IEnumerator FetchFBFriendList() {
        Debug.Log("Querying FB friends...");

        FBFriendResult fbR = new FBFriendResult();
        StartCoroutine(FBManager.Instance.GetFriends(fbR));
        while (!fbR.IsCompleted) { yield return null; }
        bool hasError = false;
        if (fbR.Success) {

            m_fbIdList.Clear();
            for (int i = 0; i < fbR.FriendIDList.Count; i++) {
                m_fbIdList.Add(fbR.FriendIDList[i].UserId);
            }
            m_fbList = fbR.FriendIDList;

            // Current friends and players with a pending sent request are excluded so they are not
            // offered again.
            List<object> filterIdList = new List<object>();
            filterIdList.AddRange(GetFriendIdList());
            filterIdList.AddRange(GetInvitedFriendIdList());

            // Matches game users whose FBID is one of the player's Facebook friends, excluding the
            // player, capped at 50 rows.
            ParseQuery<ParseUser> query = ParseUser.Query
                .WhereNotEqualTo("objectId", ParseUser.CurrentUser.ObjectId).WhereNotContainedIn("objectId", filterIdList)
                .WhereContainedIn("FBID", m_fbIdList).Limit(50);
            query = query.Select("PlayerLevel").Select("PlayerName").Select("EquippedAlien").Select("IsNPC").Select("FBID");

            Task<IEnumerable<ParseUser>> task = query.FindAsync();

            while (!task.IsCompleted) { yield return null; }
            hasError = task.IsFaulted;
            if (!task.IsFaulted) {
                m_fbFriendList.Clear();
                foreach (ParseUser obj in task.Result) {
                    m_fbFriendList.Add(obj);
                };
                Debug.Log("Successfully query FB friend list");
            } else {
                var ex = ParseManager.GetParseError(task.Exception);
                if (ex.Code == ParseException.ErrorCode.ObjectNotFound) {
                    Debug.LogWarning("FetchFBFriendList: ObjectNotFound");
                }
            }

        } else {
            // Facebook failure is reported with the same FB_FRIEND callback as a query failure.
            hasError = true;
            Debug.Log("ERROR retrieving FB friendlist");
        }

        if (FriendManagerCallback != null) { FriendManagerCallback(FRIEND_CONTENT_TYPE.FB_FRIEND, hasError); }
    }

    public IEnumerator FetchSuggestedFriendList() {
        Debug.Log("Querying suggested friends...");
        bool hasError = false;

        // On a cache hit no query runs and the callback reports hasError false.
        if (m_fetchedSuggestedList == false) {
            ParseQuery<ParseUser> query = ParseUser.Query
                .WhereNotEqualTo("objectId", ParseUser.CurrentUser.ObjectId)
                .OrderByDescending("updatedAt").Limit(m_maxSuggestedFriends);
            query = query.Select("PlayerLevel").Select("PlayerName").Select("EquippedAlien").Select("IsNPC");

            Task<IEnumerable<ParseUser>> task = query.FindAsync();

            while (!task.IsCompleted) { yield return null; }
            hasError = task.IsFaulted;
            if (!task.IsFaulted) {
                m_fetchedSuggestedList = true;

                m_suggestedList.Clear();
                foreach (ParseUser user in task.Result) {
					// Users without a created name are skipped, as are current friends and invited
					// players, judged against the lists as they stand at this moment.
					if (ParseUtils.GetIsUserNameCreated(user)) {
                        if (IsUserInFriendList(user.ObjectId) == false && IsUserInvited(user.ObjectId) == false) {
							m_suggestedList.Add(user);
						}
					} else {
						Debug.LogWarning("User: " + user.ObjectId + " doesn't has valid name");
					}
				}
                Debug.Log("Successfully query suggested friend list");
            } else {
                var ex = ParseManager.GetParseError(task.Exception);
                if (ex.Code == ParseException.ErrorCode.ObjectNotFound) {
                    Debug.LogWarning("FetchSuggestedFriendList: ObjectNotFound");
                }
            }
        } else {
            Debug.Log("Get from cache suggested list");
        }

        if (FriendManagerCallback != null) { FriendManagerCallback(FRIEND_CONTENT_TYPE.SUGGESTED_FRIEND, hasError); }
    }

    /// <summary>
    /// Loads up to 50 of the player's newest pending outgoing requests, with the Receiver user
    /// included so GetReceiver can resolve it locally.
    /// </summary>
    public IEnumerator FetchFriendRequestSent() {
        Debug.Log("Querying friend request sent...");

        ParseQuery<ParseObject> query = ParseObject.GetQuery("FriendRequest")
            .WhereEqualTo("Sender", ParseUser.CurrentUser)
            .WhereEqualTo("RequestState", (int)REQUEST_STATE.PENDING).Include("Receiver")
            .OrderByDescending("createdAt").Limit(50);

        Task<IEnumerable<ParseObject>> task = query.FindAsync();

        while (!task.IsCompleted) { yield return null; }
        if (!task.IsFaulted) {
            // Cleared only on success, so a failed query keeps the previous list.
            m_requestSentList.Clear();

            List<ParseObject> brokenRequestList = new List<ParseObject>();

            foreach (ParseObject r in task.Result) {
                if (ParseUtils.GetReceiver(r) != null) {
                    m_requestSentList.Add(r);
                } else {
                    brokenRequestList.Add(r);
                }
            }

            // Requests whose receiver cannot be resolved are deleted in a background coroutine
            // that is not awaited and whose result is not read.
            if (brokenRequestList.Count > 0) {
                ParseResult result = new ParseResult();
                StartCoroutine(ParseManager.Instance.DeleteAllObjects(result, brokenRequestList, false));
                Debug.Log("Deleting broken request lists: " + brokenRequestList.Count);
            }
            Debug.Log("Successfully query friend request sent");
        } else {
            var ex = ParseManager.GetParseError(task.Exception);
            if (ex.Code == ParseException.ErrorCode.ObjectNotFound) {
                Debug.LogWarning("FetchFriendRequestSent: ObjectNotFound");
            }
        }
        if (FriendManagerCallback != null) { FriendManagerCallback(FRIEND_CONTENT_TYPE.FRIEND_INVITED, task.IsFaulted); }
    }

    /// <summary>
    /// Loads up to 50 of the newest pending incoming requests, with the Sender user included.
    /// </summary>
    public IEnumerator FetchFriendRequestReceived() {
        Debug.Log("Querying friend request received...");
        ParseQuery<ParseObject> query = ParseObject.GetQuery("FriendRequest")
            .WhereEqualTo("Receiver", ParseUser.CurrentUser)
            .WhereEqualTo("RequestState", (int)REQUEST_STATE.PENDING).Include("Sender")
            .OrderByDescending("createdAt").Limit(50);

        Task<IEnumerable<ParseObject>> task = query.FindAsync();

        while (!task.IsCompleted) { yield return null; }
        // Cleared before the fault check, so a failed query leaves this list empty rather than
        // stale.
        m_requestReceivedList.Clear();
        if (!task.IsFaulted) {
            foreach (ParseObject r in task.Result) {
                // Requests without a Sender field are dropped from the cache but not deleted.
                if (r.ContainsKey("Sender")) {
                    m_requestReceivedList.Add(r);
                }
            }

            // A local NPC request is offered only between the go-social and add-NPC tutorial
            // steps; after the latter, the NPC appears in the friend list instead.
            if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_GO_SOCIAL) == true &&
                ParseManager.Instance.IsTutorialCompleted(Global.KEY_SOCIAL_ADD_NPC) == false) {
                ParseObject request = ParseUtils.CreateNPCFriendRequest();
                if (m_requestReceivedList.Count > 0) {
                    m_requestReceivedList.Insert(0, request);
                } else {
                    m_requestReceivedList.Add(request);
                }
            }

            Debug.Log("Successfully query friend request received");
        } else {
            var ex = ParseManager.GetParseError(task.Exception);
            if (ex.Code == ParseException.ErrorCode.ObjectNotFound) {
                Debug.LogWarning("FetchFriendRequestReceived: ObjectNotFound");
            }
        }
        if (FriendManagerCallback != null) { FriendManagerCallback(FRIEND_CONTENT_TYPE.FRIEND_RECEIVED, task.IsFaulted); }

        // Runs after the callback, with whatever gift and notice counts are currently cached.
        NotificationManager.Instance.NotiftySocialUpdate(GetFriendReceivedCount(), GetGiftCount(), GetNoticeCount());
    }

    /// <summary>
    /// Applies the outcomes of finished requests to the player's friend set, then deletes those
    /// request rows so each outcome is applied once.
    /// </summary>
    IEnumerator UpdateFriendRequests() {
        Debug.Log("Querying friend request result...");
        // First half: requests the player sent whose state has reached APPROVED or a higher value.
        ParseQuery<ParseObject> query1 = ParseObject.GetQuery("FriendRequest")
            .WhereEqualTo("Sender", ParseUser.CurrentUser)
            .WhereGreaterThanOrEqualTo("RequestState", (int)REQUEST_STATE.APPROVED);

        // Second half: requests sent to the player that the other side marked DELETED.
        ParseQuery<ParseObject> query2 = ParseObject.GetQuery("FriendRequest")
            .WhereEqualTo("Receiver", ParseUser.CurrentUser)
            .WhereEqualTo("RequestState", (int)REQUEST_STATE.DELETED);

        // Ordered by updatedAt ascending so older outcomes are applied before newer ones.
        ParseQuery<ParseObject> finalQuery = query1.Or(query2).Include("Sender").Include("Receiver").OrderBy("updatedAt");

        Task<IEnumerable<ParseObject>> task = finalQuery.FindAsync();

        while (!task.IsCompleted) { yield return null; }
        if (!task.IsFaulted) {
            int deletedFriend = 0;
            int rejected = 0;
            int newFriend = 0;
            List<ParseObject> requestList = new List<ParseObject>();

            foreach (ParseObject r in task.Result) {
                REQUEST_STATE state = ParseUtils.GetRequestState(r);
                // A non-deleted row with a receiver adds the receiver on APPROVED and counts any
                // other state as rejected; a DELETED row removes its sender from the friends.
                if (state != REQUEST_STATE.DELETED) {
                    ParseUser receiver = ParseUtils.GetReceiver(r);
                    if (receiver != null) {
                        if (state == REQUEST_STATE.APPROVED) {
                            ParseManager.Instance.AddFriend(receiver);
                            newFriend++;
                        } else {
                            rejected++;
                        }
                    }
                } else if (state == REQUEST_STATE.DELETED) {
                    ParseUser sender = ParseUtils.GetSender(r);
                    if (sender != null) {
                        ParseManager.Instance.RemoveFriend(sender);
                        deletedFriend++;
                    }
                }
                // Every returned row is queued for deletion, including ones whose user could not
                // be resolved.
                requestList.Add(r);
            }

            // The user is saved only when the friend set changed, and the save is awaited before
            // deletion starts; for example 2 approved, 1 rejected and 1 deleted rows give counts
            // 2, 1, 1, one save, and 4 rows deleted.
            if (deletedFriend > 0 || newFriend > 0) {
                Debug.Log("NEW FRIENDS: " + newFriend + " | REJECTED: " + rejected + " | DELETED: " + deletedFriend);
                ParseResult result = new ParseResult();
                StartCoroutine(ParseManager.Instance.SaveUser(result));
                while (!result.IsCompleted) { yield return null; }
            } else {
                Debug.Log("No new friend accepted request");
            }

            if (requestList.Count > 0) {
                ParseResult deleteResult = new ParseResult();
                // Deletion runs in the background and is not awaited.
                StartCoroutine(ParseManager.Instance.DeleteAllObjects(deleteResult, requestList, false));
            }
            Debug.Log("Successfully query friend request result");
        } else {
            var ex = ParseManager.GetParseError(task.Exception);
            if (ex.Code == ParseException.ErrorCode.ObjectNotFound) {
                Debug.LogWarning("UpdateFriendRequest: ObjectNotFound");
            }
        }
    }

    /// <summary>
    /// Lets callers drop a user from the cached suggestions without refetching, since the cache is
    /// otherwise reused until Reset.
    /// </summary>
    public void RemoveSuggestedList(ParseUser user) {
        m_suggestedList.Remove(user);
    }

    /// <summary>
    /// Loads up to 50 newest pending gift requests to the player, with Sender included, and reports
    /// through MailboxCallback.
    /// </summary>
    public IEnumerator FetchGiftRequest() {
        Debug.Log("Querying gift request...");
        ParseQuery<ParseObject> query = ParseObject.GetQuery("GiftRequest")
            .WhereEqualTo("Receiver", ParseUser.CurrentUser)
            .WhereEqualTo("RequestState", (int)REQUEST_STATE.PENDING).Include("Sender")
            .OrderByDescending("createdAt").Limit(50);

        Task<IEnumerable<ParseObject>> task = query.FindAsync();

        while (!task.IsCompleted) { yield return null; }
        if (!task.IsFaulted) {
            List<ParseObject> deleteList = new List<ParseObject>();
            List<string> senderIdList = new List<string>();

            m_giftList.Clear();
            foreach (ParseObject r in task.Result) {
                ParseUser sender = ParseUtils.GetSender(r);
                // Rows with an unresolvable sender are neither kept nor deleted.
                if (sender != null) {
                    // Keeps one gift per sender that ParseManager does not already record as
                    // received; newest-first order means, for rows A1, A2, B1 from two new
                    // senders, A1 and B1 are kept and A2 is deleted.
                    if (ParseManager.Instance.IsGiftReceivedFromUser(sender) == false && senderIdList.Contains(sender.ObjectId) == false) {
                        m_giftList.Add(r);
                        senderIdList.Add(sender.ObjectId);
                    } else {
                        deleteList.Add(r);
                    }
                }
            }

            // A local NPC gift is put first until ParseManager records it as received, once the
            // NPC tutorial is complete.
            if (ParseManager.Instance.IsNPCGiftReceived() == false && ParseManager.Instance.IsTutorialCompleted(Global.KEY_SOCIAL_ADD_NPC)) {
                ParseObject gift = ParseUtils.CreateNPCGiftRequest((int)Global.GameData.SEND_SPIRITS_COUNT);
                if (m_giftList.Count > 0) {
                    m_giftList.Insert(0, gift);
                } else {
                    m_giftList.Add(gift);
                }
            }

            if (deleteList.Count > 0) {
                ParseResult result = new ParseResult();
                StartCoroutine(ParseManager.Instance.DeleteAllObjects(result, deleteList, false));
            }
            Debug.Log("Successfully query gift request: " + m_giftList.Count);
        } else {
            var ex = ParseManager.GetParseError(task.Exception);
            if (ex.Code == ParseException.ErrorCode.ObjectNotFound) {
                Debug.LogWarning("FetchGiftRequest: ObjectNotFound");
            }
        }
        if (MailboxCallback != null) { MailboxCallback(MAILBOX_CONTENT_TYPE.GIFT, task.IsFaulted); }

        NotificationManager.Instance.NotiftySocialUpdate(GetFriendReceivedCount(), GetGiftCount(), GetNoticeCount());
    }

    /// <summary>
    /// Collects currently active notices and unclaimed GM gifts for the player into one list; a
    /// call made while another is running returns at once without raising any callback.
    /// </summary>
    public IEnumerator FetchNoticeRequest() {
        if (m_isFetchingNotice == true) {
            yield break;
        }
        m_isFetchingNotice = true;

        Debug.Log("Querying notice request...");
        // Both date filters use UTC taken from TimeManager, so a notice shows while AvailableDate
        // <= now < ExpiryDate.
        DateTime currentUTC = TimeManager.Instance.GetCurrentDate().ToUniversalTime();

        // receive notice
        ParseQuery<ParseObject> query = ParseObject.GetQuery("NoticeRequest")
            .WhereGreaterThan("ExpiryDate", currentUTC).WhereLessThanOrEqualTo("AvailableDate", currentUTC)
            .OrderByDescending("createdAt");

        // receive gm notice
        ParseQuery<ParseObject> gmQuery = ParseObject.GetQuery("GMGiftRequest")
            .WhereContains("ReceiverId", ((ParseObject)ParseUser.CurrentUser).ObjectId)
            .WhereEqualTo("IsClaimed", false)
            .OrderByDescending("createdAt");

        // Both queries start before either is awaited, so they run at the same time.
        Task<IEnumerable<ParseObject>> task = query.FindAsync();
        Task<IEnumerable<ParseObject>> gmTask = gmQuery.FindAsync();

        while (!task.IsCompleted) { yield return null; }
        // Cleared before the fault check; GM gifts are then appended after the notices, so the GM
        // log line reports the combined count.
        m_noticeList.Clear();
        if (!task.IsFaulted) {
            foreach (ParseObject r in task.Result) {
                m_noticeList.Add(r);
            }
            Debug.Log("Successfully query notice request: " + m_noticeList.Count);
        } else {
            var ex = ParseManager.GetParseError(task.Exception);
            if (ex.Code == ParseException.ErrorCode.ObjectNotFound) {
                Debug.LogWarning("FetchNoticeRequest: ObjectNotFound");
            }
        }

        while (!gmTask.IsCompleted) { yield return null; }
        if (!gmTask.IsFaulted) {
            foreach (ParseObject r in gmTask.Result) {
                m_noticeList.Add(r);
            }

            Debug.Log("Successfully query gm gift request: " + m_noticeList.Count);
        } else {
            var ex = ParseManager.GetParseError(gmTask.Exception);
            if (ex.Code == ParseException.ErrorCode.ObjectNotFound) {
                Debug.LogWarning("FetchGMNoticeRequest: ObjectNotFound");
            }
        }

        // Reset before the callbacks so a listener can start another fetch from within its
        // handler.
        m_isFetchingNotice = false;

        // The error flag reflects only the notice query; a failed GM query is not reported here.
        if (MailboxCallback != null) { MailboxCallback(MAILBOX_CONTENT_TYPE.NOTICE, task.IsFaulted); }
        NotificationManager.Instance.NotiftySocialUpdate(GetFriendReceivedCount(), GetGiftCount(), GetNoticeCount());
    }

    /// <summary>
    /// Linear scan over a freshly built list of invited ids; elements are cast to string, so every
    /// id must be a string.
    /// </summary>
    public bool IsUserInvited(string objectId) {
        List<object> friendIdList = GetInvitedFriendIdList();
        for (int i = 0; i < friendIdList.Count; i++) {
            string id = (string)friendIdList[i];
            if (id == objectId) {
                return true;
            }
        }
        return false;
    }

    public bool IsUserInFriendList(string objectId) {
        List<object> friendIdList = GetFriendIdList();
        for (int i = 0; i < friendIdList.Count; i++) {
            string id = (string)friendIdList[i];
            if (id == objectId) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Friend ids live in ParseManager, not in m_friendList, so they can be read before
    /// FetchFriendList has run.
    /// </summary>
    public List<object> GetFriendIdList() {
        return ParseManager.Instance.GetFriendIdList();
    }

    /// <summary>
    /// Built fresh from the pending sent requests on each call, skipping those whose receiver
    /// cannot be resolved.
    /// </summary>
    public List<object> GetInvitedFriendIdList() {
        List<object> objectIdList = new List<object>(m_requestSentList.Count);
        for (int i = 0; i < m_requestSentList.Count; i++) {
            ParseUser receiver = ParseUtils.GetReceiver(m_requestSentList[i]);
            if (receiver != null) {
                objectIdList.Add(receiver.ObjectId);
            }
        }
        return objectIdList;
    }

    /// <summary>
    /// Pending sent requests count toward the friend cap alongside current friends; m_friendList
    /// can include the NPC entry.
    /// </summary>
    public int GetTotalFriendCount() {
        return m_friendList.Count + m_requestSentList.Count;
    }

    public bool IsMaxFriendCount() {
        return GetTotalFriendCount() >= (int)Global.GameData.MAX_FRIEND_COUNT;
    }

	/// <summary>
	/// Returns the cached picture, or null after starting a download; the texture arrives later
	/// through FBProfilePictureCallback.
	/// </summary>
	public Texture2D GetProfilePicture(string fbId) {
		if (m_picDict.ContainsKey (fbId)) {
			return m_picDict [fbId];
		} else {
			FetchFBProfilePicture(fbId);
		}
		return null;
	}

    /// <summary>
    /// Linear search of the cached Facebook friends by UserId; returns null when none matches.
    /// </summary>
    public FBFriend GetFBFriend(string fbId) {
        for (int i = 0; i < m_fbList.Count; i++) {
            if (m_fbList[i].UserId.Equals(fbId)) {
                return m_fbList[i];
            }
        }
        return null;
    }

	/// <summary>
	/// When count covers the whole cache, the cached list itself is returned, so changes by the
	/// caller alter the cache.
	/// </summary>
	public List<ParseUser> GetSuggestedList(int count) {
		if (m_suggestedList.Count <= count) {
			return m_suggestedList;
		} else {
			List<ParseUser> userList = new List<ParseUser>();
			// Random distinct picks with at most 1000 draws; for 10 users and count 3, indexes
			// come from 0 to 9 (the upper bound is exclusive) and repeats are skipped, so an
			// unlucky run can return fewer than count.
			for (int i = 0; (userList.Count < count) && (i < 1000); i++) {
				int index  = UnityEngine.Random.Range(0, m_suggestedList.Count);
				if (userList.IndexOf(m_suggestedList[index]) < 0) {
					userList.Add(m_suggestedList[index]);
				}
			}
			return userList;
		}
	}

    /// <summary>
    /// Subtracts the NPC entry that FetchFriendList inserts under the same tutorial condition.
    /// </summary>
    public int TotalFriends {
        get {
            if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_SOCIAL_ADD_NPC)) {
                return m_friendList.Count - 1;
            } else {
                return m_friendList.Count;
            }
        }
    }

    /// <summary>
    /// These properties expose the live cached lists, which the next fetch clears and refills.
    /// </summary>
    public List<ParseUser> FriendList {
        get { return m_friendList; }
    }
    public List<ParseUser> FBFriendList {
        get { return m_fbFriendList; }
    }
    public List<ParseObject> SentList {
        get { return m_requestSentList; }
    }

    public List<ParseObject> ReceivedList {
        get { return m_requestReceivedList; }
    }

    public List<FBFriend> FBList {
        get { return m_fbList; }
    }

    public List<ParseObject> GiftList {
        get { return m_giftList; }
    }

    public List<ParseObject> NoticeList {
        get { return m_noticeList; }
    }

	/// <summary>
	/// The picture is delivered through FBManagerPictureCallback rather than through fbR, which is
	/// not read here.
	/// </summary>
	void FetchFBProfilePicture(string fbId) {
		FBRequestResult fbR = new FBRequestResult();
		StartCoroutine(FBManager.Instance.FetchProfilePicture(fbR, fbId, FBManagerPictureCallback));
	}

    public int GetGiftCount() {
        return m_giftList.Count;
    }

    public int GetFriendReceivedCount() {
        return m_requestReceivedList.Count;
    }

    /// <summary>
    /// Notices ParseManager already holds in its own notice list are not counted; 5 cached notices
    /// with 2 of them known to ParseManager give 3.
    /// </summary>
    public int GetNoticeCount() {
        int count = m_noticeList.Count;
        for (int i = 0; i < m_noticeList.Count; i++) {
            if (ParseManager.Instance.IsInNoticeList(m_noticeList[i])) {
                count--;
            }
        }
        return count;
    }

    /// <summary>
    /// Adds or replaces the cached texture, then notifies listeners each time, including on
    /// replacement.
    /// </summary>
    void FBManagerPictureCallback(Texture2D tex, string fbId) {	
		if (!m_picDict.ContainsKey (fbId)) {
			m_picDict.Add(fbId, tex);
		} else {
			m_picDict[fbId] = tex;
		}
		if (FBProfilePictureCallback != null) { FBProfilePictureCallback(fbId, tex); }
	}


    /// <summary>
    /// Raised by the gift and notice fetches, separately from FriendManagerCallback.
    /// </summary>
    public delegate void MailboxDelegate(MAILBOX_CONTENT_TYPE type, bool hasError);
    public event MailboxDelegate MailboxCallback;
    /// <summary>
    /// Raised at the end of InitNotificationList, whether or not any fetch ran.
    /// </summary>
    public event FriendManagerCommonDelegate FriendManagerNotificationCallback;
}
