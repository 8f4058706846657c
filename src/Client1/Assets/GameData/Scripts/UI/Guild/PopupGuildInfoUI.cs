/*
 * Shows one guild's details from a ParseObject and turns the confirm button into leave, join,
 * request-to-join or a disabled state, depending on the user's membership. SetGuildInfo must run
 * before the popup is shown, because showing starts a coroutine that reads the stored guild at
 * once to count friends among its members. While visible, the popup listens for guild updates and
 * redraws if the updated guild is the one on screen. Join and leave run as coroutines that poll a
 * result object, raise the matching event on success and close the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using UnityEngine.UI;

public class PopupGuildInfoUI : PopupUIBase
{
    public delegate void PopupGuildInfoDelegate(PopupGuildInfoUI popup);

    // avatar
    public GuildAvatarUI m_avatarUI;
    public Text m_nameLabel;
    public Text m_descLabel;
    public GameObject m_editButton;
    public GameObject m_friendButton;
    public tk2dUIItem m_scoreButton;

    public tk2dTextMesh m_friendCountLabel;

    public tk2dBaseSprite m_tierIcon;
    public tk2dTextMesh m_scoreLabel;
    public tk2dTextMesh m_memberCountLabel;
    public tk2dTextMesh m_lastActiveDateLabel;
    public tk2dTextMesh m_guildTypeLabel;

    public tk2dTextMesh m_coinMissionLabel;
    public tk2dTextMesh m_killMissionLabel;
    public tk2dTextMesh m_killLabel;
    public tk2dTextMesh m_coinLabel;

    public tk2dTextMesh m_createdDateLabel;
    public tk2dTextMesh m_lastRankLabel;

    // button
    public tk2dUIItem m_okButton;
    public tk2dTextMesh m_okButtonLabel;

    /// <summary>
    /// Set by SetGuildInfo and read by every button handler, the friend fetch and the update
    /// callback.
    /// </summary>
    private ParseObject m_guildData;
    private List<string> m_friendNameList;

    protected override void Awake()
    {
        base.Awake();

        m_friendNameList = new List<string>();
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();
        // StartCoroutine runs the coroutine up to its first yield right away, so m_guildData must
        // already be set here.
        StartCoroutine(FetchFriendNameCoroutine());

        // Paired with the removal in PopupAboutToHide, so each show adds exactly one handler.
        GuildManager.Instance.OnGuildUpdatedCallback += OnGuildUpdatedCallback;
    }

    public override void PopupAboutToHide()
    {
        base.PopupAboutToHide();
        // Clears the subscribers that opener popups attach on each use, so handlers do not pile up
        // across repeated openings.
        OnJoinGuildCallback = null;
        OnLeaveGuildCallback = null;

        GuildManager.Instance.OnGuildUpdatedCallback -= OnGuildUpdatedCallback;
    }

    public void SetGuildInfo(ParseObject obj, bool editable = true, bool isThisWeekScore = true)
    {
        m_guildData = obj;

        // Hidden by default. It is shown only to a member who leads this guild, and only when the
        // caller allows editing.
        m_editButton.gameObject.SetActive(false);

        if (GuildUtils.IsUserInGuild(GuildManager.Instance.User, obj) == true)
        {
            if(editable == true && GuildUtils.GetGuildLeaderId(obj) == GuildUtils.GetUserId(GuildManager.Instance.User))
            {
                m_editButton.gameObject.SetActive(true);
            }

            // Member of this guild: an enabled red leave button, plus the scoreboard button when
            // the caller passes isThisWeekScore.
            UIUtils.SetButtonEnabled(m_okButton, true, BUTTON_STYLE.RED, BUTTON_STYLE.DARK_GREY);
            m_okButtonLabel.text = Language.Get("ui_leave_guild", "Common");

            m_scoreButton.gameObject.SetActive(isThisWeekScore);
        }
        else
        {           
            // The user already belongs to another guild, so joining is shown but disabled.
            if (GuildManager.Instance.GetHasGuild() == true)
            {
                UIUtils.SetButtonEnabled(m_okButton, false, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
                m_okButtonLabel.text = Language.Get("ui_join_guild", "Common");
            }
            else
            {
                // A join request to this guild is pending, so the button is disabled and labelled
                // as sent.
                if (GuildManager.Instance.IsGuildRequestSent(GuildUtils.GetGuildId(obj)))
                {
                    UIUtils.SetButtonEnabled(m_okButton, false, BUTTON_STYLE.RED, BUTTON_STYLE.DARK_GREY);
                    m_okButtonLabel.text = Language.Get("ui_request_sent", "Common");
                }
                else
                {
                    UIUtils.SetButtonEnabled(m_okButton, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
                    
                    // Public guilds can be joined directly; any other type needs a request, and
                    // JoinGuildCoroutine branches the same way.
                    if (GuildUtils.GetGuildType(obj) == GUILD_TYPE.PUBLIC)
                    {
                        m_okButtonLabel.text = Language.Get("ui_join_guild", "Common");
                    }
                    else
                    {
                        m_okButtonLabel.text = Language.Get("ui_request_to_join", "Common");
                    }
                                       
                }
            }

            m_scoreButton.gameObject.SetActive(false);
        }

        int tier = GuildUtils.GetGuildTier(obj);
        m_tierIcon.SetSprite(GuildUtils.GetGuildTierIconSpriteName(tier));
        
        m_avatarUI.SetGuildAvatarUI(GuildUtils.GetGuildAvatar(obj));
        m_nameLabel.text = GuildUtils.GetGuildName(obj);
        m_descLabel.text = GuildUtils.GetGuildDescription(obj);
        m_killLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetGuildTotalKillCount(obj));
        m_coinLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetGuildTotalCoinCount(obj));

        // new reward
        int weeklyCoinCount = 0;
        int weeklyKillCount = 0;

        // Weekly counts stay 0 unless the guild's score counts for this week, so a label reads,
        // for example, "0 / 50".
        if (GuildManager.Instance.IsThisWeekGuildScore(obj) == true)
        {
            weeklyCoinCount = GuildUtils.GetGuildWeeklyCoinRewardCount(obj);
            weeklyKillCount = GuildUtils.GetGuildWeeklyKillRewardCount(obj);            
        }

        m_coinMissionLabel.text = weeklyCoinCount.ToString() + " / " + UIUtils.ConvertToValueLabel(GuildUtils.GetGuildCoinRewardCount(obj));
        m_killMissionLabel.text = weeklyKillCount.ToString() + " / " + UIUtils.ConvertToValueLabel(GuildUtils.GetGuildKillRewardCount(obj));

        m_memberCountLabel.text = GuildUtils.GetGuildMemberCount(obj).ToString() + "/" + GuildManager.Instance.GetMaxMemberCount(tier);
        m_guildTypeLabel.text = GuildUtils.GetGuildTypeLabel(obj);
        m_lastActiveDateLabel.text = TimeManager.Instance.GetTimePassedText(GuildUtils.GetGuildLastActiveDate(obj).ToLocalTime(), false);
        m_createdDateLabel.text = GuildUtils.GetGuildCreatedDate(obj).ToLocalTime().ToString("d");

        if (GuildManager.Instance.IsThisWeekGuildScore(obj) == true)
        {
            m_scoreLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetGuildTotalScore(obj));
        }
        else
        {
            m_scoreLabel.text = "0";
        }

        int lastRank = GuildManager.Instance.GetGuildLast1000Ranking(GuildUtils.GetGuildId(obj));
        // Example: rank 42 shows "42", rank 1500 shows ">1000", and 0 or a negative value shows
        // the localized no-rank text.
        if (lastRank > 0)
        {
            if (lastRank <= 1000)
                m_lastRankLabel.text = lastRank.ToString();
            else
                m_lastRankLabel.text = ">1000";
        }
        else
        {
            m_lastRankLabel.text = Language.Get("ui_no_rank", "Common");
        }
    }

    private void UpdateFriendNameList()
    {
        m_friendCountLabel.text = m_friendNameList.Count.ToString();
    }

    public ParseObject GuildData
    {
        get { return m_guildData; }
    }

    public event PopupGuildInfoDelegate OnJoinGuildCallback;
    public event PopupGuildInfoDelegate OnLeaveGuildCallback;

    private void OnGuildUpdatedCallback(GuildManager manager)
    {
        if (m_guildData != null && manager.Guild != null)
        {
            if (GuildUtils.GetGuildId(m_guildData) == GuildUtils.GetGuildId(manager.Guild))
            {
                // Redraws with the default arguments, so editable and isThisWeekScore revert to
                // true whatever the first call passed.
                SetGuildInfo(manager.Guild);
            }
        }
    }

    private void OnPopupMessageBoxCallback(PopupUIBase popup, bool yes)
    {
        if (popup.PopupUIType == POPUP_TYPE.MESSAGE_BOX && yes == true)
        {
            StartCoroutine(LeaveGuildCoroutine());
        }
        // Unsubscribes after any answer, so a later use of the message box does not start another
        // leave.
        popup.PopupUIButtonCallback -= OnPopupMessageBoxCallback;
    }

    

    // guild info ui
    public void ScoreButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        PopupGuildScoreboardUI popup = (PopupGuildScoreboardUI)m_manager.GetPopup(POPUP_TYPE.GUILD_SCOREBOARD);
        popup.SetGuildObject(m_guildData);
        m_manager.ShowPopup(popup);
    }

    public void EditButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        PopupGuildEditUI popup = (PopupGuildEditUI)m_manager.GetPopup(POPUP_TYPE.GUILD_EDIT);
        // Subscribes on each click.
        popup.OnEditGuildCallback += OnEditGuildCallback;
        popup.SetGuildInfo(m_guildData);
        m_manager.ShowPopup(popup);
    }

    void OnEditGuildCallback(PopupGuildEditUI popup)
    {
        // The query's result is not inspected here. The display changes only through
        // OnGuildUpdatedCallback.
        StartCoroutine(FetchCurrentGuild());
    }

    // fetch new data of guild
    IEnumerator FetchCurrentGuild()
    {
        m_manager.ShowProgressUI();

        ParseResult r = new ParseResult();
        // Waits on the nested coroutine directly, unlike the other coroutines here, which poll a
        // result object.
        yield return StartCoroutine(GuildManager.Instance.QueryCurrentGuild(r));

        m_manager.HideProgressUI();		
    }

    public void FriendButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        PopupGuildFriendListUI popup = (PopupGuildFriendListUI)m_manager.GetPopup(POPUP_TYPE.GUILD_FRIEND_LIST);
        popup.SetFriendNameList(m_friendNameList);
        m_manager.ShowPopup(popup);
    }

    IEnumerator FetchFriendNameCoroutine()
    {
        // Cleared first, so a failed or skipped query leaves the count at 0 rather than showing
        // stale names.
        m_friendNameList.Clear();

        List<object> memberIdList = GuildUtils.GetGuildMemberIdList(m_guildData);
        List<object> friendIdList = new List<object>();
        
        // filter the friend id
        for (int i = 0; i < memberIdList.Count; ++i )
        {
            // Member ids arrive as objects. They are converted to strings for the friendship
            // check, but the original objects are passed to the query.
            string id = Convert.ToString(memberIdList[i]);
            if (ParseManager.Instance.IsFriendWithUser(id))
            {
                friendIdList.Add(memberIdList[i]);
            }
        }

        // run fetch friend
        if(friendIdList.Count > 0)
        {
            m_manager.ShowProgressUI();

            ParseGuildQueryResult r = new ParseGuildQueryResult();
            StartCoroutine(GuildManager.Instance.QueryGuildUsers(r, friendIdList));
            // Polls once per frame until the query finishes; the progress UI covers the wait.
            while (!r.IsCompleted)
                yield return null;

            m_manager.HideProgressUI();

            if (r.Success)
            {
                m_friendNameList.Clear();

                for (int i = 0; i < r.ResultList.Count; ++i)
                {
                    string name = GuildUtils.GetUserName(r.ResultList[i]);
                    m_friendNameList.Add(name);
                }
            }

            // Runs on success and failure alike, so the count label is always refreshed.
            UpdateFriendNameList();
        }
        else
        {
            UpdateFriendNameList();
        }        
    }

    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        base.ConfirmButtonClicked(item);

        // Membership decides the action: members get a yes/no confirmation before leaving, and
        // everyone else goes straight to the join coroutine.
        if (GuildUtils.IsUserInGuild(GuildManager.Instance.User, m_guildData) == true)
        {
            PopupMessageBox popup = (PopupMessageBox)m_manager.GetPopup(POPUP_TYPE.MESSAGE_BOX);
            popup.SetMessageBoxType(MESSAGE_BOX_TYPE.YES_NO);
            popup.SetTitleLabel(Language.Get("msg_title", "Message"));
            popup.SetDescriptionLabel(Language.Get("msg_leave_guild", "Message"));
            popup.SetYesNoLabels(Language.Get("ui_yes", "Common"), Language.Get("ui_no", "Common"));
            popup.PopupUIButtonCallback += OnPopupMessageBoxCallback;
            m_manager.ShowPopup(popup);
        }
        else
        {
            StartCoroutine(JoinGuildCoroutine());
        }
    }

    public IEnumerator JoinGuildCoroutine()
    {
        GUILD_TYPE type = GuildUtils.GetGuildType(m_guildData);
        ParseGuildResult r = new ParseGuildResult();
        // Both calls report into the same result object, so the waiting and handling below serve
        // both public joins and join requests.
        if(type == GUILD_TYPE.PUBLIC)
        {
            StartCoroutine(GuildManager.Instance.JoinGuild(r, GuildUtils.GetGuildId(m_guildData)));
        }
        else
        {
            StartCoroutine(GuildManager.Instance.SendJoinGuildRequest(r, GuildUtils.GetGuildId(m_guildData)));
        }

        m_manager.ShowProgressUI();
        while (!r.IsCompleted)
            yield return null;
        m_manager.HideProgressUI();

        // The join event is raised before HidePopup, so the opener's handler runs while this popup
        // is still the one being closed.
        if (r.Success)
        {
            if (OnJoinGuildCallback != null)
            {
                OnJoinGuildCallback(this);
            }
            m_manager.HidePopup();
        }
        else
        {
            // On failure the popup stays open and the error text from the result is shown.
            m_manager.ShowBasicMessagePopup(r.GetGuildErrorMessage());
        }
    }

    public IEnumerator LeaveGuildCoroutine()
    {
        m_manager.ShowProgressUI();

        ParseGuildResult r = new ParseGuildResult();
        StartCoroutine(GuildManager.Instance.LeaveGuild(r));
        while (!r.IsCompleted)
            yield return null;

        m_manager.HideProgressUI();

        // Same pattern as joining: a successful leave raises its event and closes the popup, while
        // a failure shows the error and keeps it open.
        if (r.Success)
        {
            if (OnLeaveGuildCallback != null)
            {
                OnLeaveGuildCallback(this);
            }
            m_manager.HidePopup();
        }
        else
        {
            m_manager.ShowBasicMessagePopup(r.GetGuildErrorMessage());
        }
    }
}
