/*
 * Drives a two-tab popup: one tab lists friends to invite into the user's guild, the other lists
 * guilds that have sent the user invitations. Each tab recycles a pool of ten row objects, moving
 * and refilling them from GuildManager's lists as the view scrolls, while the scroll length covers
 * the full list. Data for a tab is fetched at most once per showing; flags reset on hide force a
 * refetch next time. Clicking a received guild opens the guild info popup, and a successful join
 * is forwarded to the PopupGuildUI set through SetPopupGuildUIController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;

public class PopupGuildInviteUI : PopupUIBase
{
    // derived classes need to fill out variables in inspector via prefab.
    public GameObject m_friendContentPrefab;
    public GameObject m_guildContentPrefab;

    public tk2dUIScrollableArea m_friendScrollArea;
    public tk2dUIScrollableArea m_guildScrollArea;
    public tk2dUIToggleButtonGroup m_tabGroup;

    public GameObject m_inviteMsgLabel;

    private List<GuildFriendContentUI> m_friendContentList;
    private List<GuildContentUI> m_guildContentList;

    private GUILD_INVITE_VIEW m_view;
    
    /// <summary>
    /// True after a successful fetch for the tab; reset to false on hide.
    /// </summary>
    private bool m_isFriendInitialized;
    private bool m_isReceivedInitialized;

    /// <summary>
    /// First data index shown by pool slot 0 in each tab. The scroll handlers compare against it to
    /// skip redundant relayouts.
    /// </summary>
    private int m_guildRowIndex;
    private int m_friendRowIndex;

    private Transform m_guildRoot;
    private Transform m_friendRoot;

    private PopupGuildUI m_popupGuildUI;

    protected override void Awake()
    {
        base.Awake();

        m_friendContentList = new List<GuildFriendContentUI>(50);
        m_guildContentList = new List<GuildContentUI>(50);

        m_guildRoot = m_guildScrollArea.contentContainer.transform;
        m_friendRoot = m_friendScrollArea.contentContainer.transform;

        // Only ten rows per tab are created. Longer lists are handled by repositioning these rows,
        // not by adding more.
        for (int i = 0; i < 10; ++i)
        {
            // create a row of contents for scroll view
            GameObject friendRow = (GameObject)Instantiate(m_friendContentPrefab, Vector3.zero, Quaternion.identity);
            friendRow.transform.parent = m_friendRoot;
            friendRow.transform.localPosition = new Vector3(0.0f, i * PopupGuildUI.m_scrollContentOffsetY, 0.0f);
            GuildFriendContentUI friendContent = friendRow.GetComponent<GuildFriendContentUI>();
            friendContent.OnInvitedCallback += OnInvitedCallback;
            
            m_friendContentList.Add(friendContent);
            friendRow.SetActive(false);

            // create a row of contents for scroll view
            GameObject guildRow = (GameObject)Instantiate(m_guildContentPrefab, Vector3.zero, Quaternion.identity);
            guildRow.transform.parent = m_guildRoot;
            // Guild rows share the friend rows' starting positions, since both tabs use the same
            // row offset.
            guildRow.transform.localPosition = friendRow.transform.localPosition;
            tk2dUIItem guildItem = guildRow.GetComponent<tk2dUIItem>();
            guildItem.OnClickUIItem += OnGuildContentClicked;
            GuildContentUI content = guildRow.GetComponent<GuildContentUI>();
            m_guildContentList.Add(content);
            guildRow.SetActive(false);
        }
    }

    // if scroller is initialized then do not update anymore.
    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();
        FetchData();
    }

    public override void PopupAboutToHide()
    {
        base.PopupAboutToHide();
        // Forces both tabs to refetch the next time the popup opens.
        m_isFriendInitialized = false;
        m_isReceivedInitialized = false;

        m_popupGuildUI = null;

        // update last seen guild id
        if(GuildManager.Instance.ReceivedInvitationList.Count > 0)
        {
            // Records the first received invitation's guild id as the last seen one.
            GuildManager.Instance.SetInvitationLastSeenGuildId(GuildUtils.GetGuildInviteGuildId(GuildManager.Instance.ReceivedInvitationList[0]));
        }
    }

    public void SetPopupGuildUIController(PopupGuildUI popup, GUILD_INVITE_VIEW view)
    {
        m_popupGuildUI = popup;
        // The view enum is cast to a tab index here and back to the enum in SetTabButtons, so its
        // order must match the tab buttons.
        m_tabGroup.SelectedIndex = (int)view;
    }

    private void FetchData()
    {
        switch (m_view)
        {
            case GUILD_INVITE_VIEW.INVITE:
                // The invite tab fetches only when the user has a guild. Otherwise SetViewType
                // shows the message label and there is nothing to invite to.
                if (m_isFriendInitialized == false && GuildManager.Instance.GetHasGuild() == true)
                {
                    StartCoroutine(FetchFriendUsersCoroutine());
                }
                break;
            case GUILD_INVITE_VIEW.RECEIVE:
                if (m_isReceivedInitialized == false)
                {
                    StartCoroutine(FetchReceivedGuildsCoroutine());
                }
                break;
        }
    }

    // set current tab view

    private void SetViewType(GUILD_INVITE_VIEW view)
    {
        switch (view)
        {
            case GUILD_INVITE_VIEW.INVITE:
                {
                    bool isGuilded = GuildManager.Instance.GetHasGuild();

                    m_friendScrollArea.Value = 0.0f;

                    m_guildScrollArea.gameObject.SetActive(false);
                    // Without a guild, the friend list is hidden and the message label is shown in
                    // its place.
                    m_friendScrollArea.gameObject.SetActive(isGuilded);

                    // guild has or guild not has
                    m_inviteMsgLabel.SetActive(!isGuilded);
                    UpdateFriendContents(0);                    
                }
                break;
            case GUILD_INVITE_VIEW.RECEIVE:
                {
                    m_guildScrollArea.Value = 0.0f;

                    m_inviteMsgLabel.gameObject.SetActive(false);
                    m_friendScrollArea.gameObject.SetActive(false);
                    m_guildScrollArea.gameObject.SetActive(true);
                    UpdateGuildContents(0);
                }
                break;
        }

        // Stored last, so FetchData, which OnTabButtonsToggle calls after this, sees the new tab.
        m_view = view;
    }

    // model handle

    private void UpdateFriendContents(int row)
    {
        Vector3 newPos = Vector3.zero;
        int updatedCount = 0;

        for (int i = 0; i < m_friendContentList.Count; ++i)
        {
            // Pool slot i shows item row + i. Example: with 12 friends and row 3, slots 0–8 show
            // items 3–11, each at y = index × offset, and slot 9 is hidden.
            int index = row + i;

            if (index < GuildManager.Instance.FriendList.Count)
            {
                m_friendContentList[i].gameObject.SetActive(true);
                newPos.y = index * PopupGuildUI.m_scrollContentOffsetY;
                m_friendContentList[i].transform.localPosition = newPos;

                m_friendContentList[i].SetUserData(GuildManager.Instance.FriendList[index]);

                updatedCount++;
            }
            else
            {
                m_friendContentList[i].gameObject.SetActive(false);
            }
        }

        // Content length is based on the full list count, not the ten pooled rows, so the scroll
        // range covers every item.
        m_friendScrollArea.ContentLength = CalculateScrollerContentLength(GuildManager.Instance.FriendList.Count);
        m_friendRowIndex = row;
    }

    private void UpdateGuildContents(int row)
    {
        Vector3 newPos = Vector3.zero;
        int updatedCount = 0;

        for (int i = 0; i < m_guildContentList.Count; ++i)
        {
            int index = row + i;

            if (index < GuildManager.Instance.ReceivedGuildList.Count)
            {
                m_guildContentList[i].gameObject.SetActive(true);
                newPos.y = index * PopupGuildUI.m_scrollContentOffsetY;
                m_guildContentList[i].transform.localPosition = newPos;

                m_guildContentList[i].SetGuildData(GuildManager.Instance.ReceivedGuildList[index]);

                updatedCount++;
            }
            else
            {
                m_guildContentList[i].gameObject.SetActive(false);
            }
        }

        m_guildScrollArea.ContentLength = CalculateScrollerContentLength(GuildManager.Instance.ReceivedGuildList.Count);
        m_guildRowIndex = row;
    }

    // toggle tab buttons
    private void SetTabButtons(tk2dUIToggleButton[] buttons, int index)
    {
        for (int i = 0; i < buttons.Length; ++i)
        {
            SetTabButtonToggle(buttons[i], index == i);
        }

        SetViewType((GUILD_INVITE_VIEW)index);
    }

    private void SetTabButtonToggle(tk2dUIToggleButton btn, bool isToggled)
    {
        Color color = Color.white;
        if (isToggled == false)
        {
            color = Color.gray;
        }

        tk2dBaseSprite sprite = btn.GetComponent<tk2dBaseSprite>();
        sprite.color = color;

        tk2dTextMesh label = btn.GetComponentInChildren<tk2dTextMesh>();
        label.color = color;
    }

    private float CalculateScrollerContentLength(int count)
    {
        return Mathf.Abs(count * PopupGuildUI.m_scrollContentOffsetY);
    }

    public void OnFriendScroll(tk2dUIScrollableArea scroller)
    {
        // Derives the first visible row from the content root's position; relayout happens only
        // when that row changes.
        int row = UIUtils.GetScrollingRowIndex(m_friendRoot, -50f, PopupGuildUI.m_scrollContentOffsetY);

        if (m_friendRowIndex != row)
        {
            UpdateFriendContents(row);
        }
    }

    public void OnGuildScroll(tk2dUIScrollableArea scroller)
    {
        int row = UIUtils.GetScrollingRowIndex(m_guildRoot, -50f, PopupGuildUI.m_scrollContentOffsetY);

        if (m_guildRowIndex != row)
        {
            UpdateGuildContents(row);
        }
    }

    public void OnTabButtonsToggle(tk2dUIToggleButtonGroup group)
    {
        SetTabButtons(group.ToggleBtns, group.SelectedIndex);

        // While the popup is hidden, the fetch waits for PopupAboutToShow.
        if (m_isActive)
        {
            FetchData();
        }
    }

    // content callback from guild scroll view
    private void OnGuildContentClicked(tk2dUIItem item)
    {
        GuildContentUI content = item.GetComponent<GuildContentUI>();

        PopupGuildInfoUI popup = (PopupGuildInfoUI)m_manager.GetPopup(POPUP_TYPE.GUILD_INFO);
        // Subscribes on each click. The info popup clears its events when hidden, so handlers do
        // not accumulate.
        popup.OnJoinGuildCallback += OnJoinGuildCallback;
        // Guild data is set before ShowPopup, because showing the info popup immediately reads it.
        popup.SetGuildInfo(content.GuildData, true);
        m_manager.ShowPopup(popup);
    }

    private void OnJoinGuildCallback(PopupGuildInfoUI popup)
    {        
        // A public guild is joined immediately, so this popup closes and friend invitations for
        // that guild are deleted. For other types only a request was sent, so the invitations
        // remain.
        if (GuildUtils.GetGuildType(popup.GuildData) == GUILD_TYPE.PUBLIC)
        {
            m_manager.HidePopup();

            // delete friend invitations
            GuildManager.Instance.DeleteFriendInvitation(GuildUtils.GetGuildId(popup.GuildData));
        }

        // Requires SetPopupGuildUIController to have been called since the last hide, which sets
        // this field to null.
        m_popupGuildUI.OnJoinGuildCallback(popup);
    }

    void OnInvitedCallback(GuildFriendContentUI content)
    {
        StartCoroutine(InviteFriendCoroutine(content));
    }

    private IEnumerator InviteFriendCoroutine(GuildFriendContentUI content)
    {
        m_manager.ShowProgressUI();

        ParseResult r = new ParseResult();
        StartCoroutine(GuildManager.Instance.InviteFriend(r, content.User));
        while (!r.IsCompleted)
            yield return null;

        m_manager.HideProgressUI();	

        // On failure the row is left unchanged and no message is shown.
        if (r.Success)
        {
            content.UpdateInviteButton();
        }
    }

    private IEnumerator FetchFriendUsersCoroutine()
    {
        m_manager.ShowProgressUI();

        ParseResult r = new ParseResult();
        StartCoroutine(GuildManager.Instance.QueryFriendUsers(r, ParseManager.Instance.GetFriendIdList()));
        while (!r.IsCompleted)
            yield return null;

        m_manager.HideProgressUI();

        if (r.Success)
        {
            // Set only on success, so a failed fetch is retried on the next tab switch or show.
            m_isFriendInitialized = true;

            // Resets to the top and rebuilds from index 0, since the list may have changed size.
            m_friendScrollArea.Value = 0.0f;
            UpdateFriendContents(0);
        }
    }

    private IEnumerator FetchReceivedGuildsCoroutine()
    {
        m_manager.ShowProgressUI();

        ParseResult r = new ParseResult();
        StartCoroutine(GuildManager.Instance.QueryReceivedGuilds(r, true));
        while (!r.IsCompleted)
            yield return null;

        m_manager.HideProgressUI();

        if (r.Success)
        {
            m_isReceivedInitialized = true;

            m_guildScrollArea.Value = 0.0f;
            UpdateGuildContents(0);
        }
    }
}
