/*
 * Shows the player's mailbox in two tabs, gifts and notices, using a fixed pool of 50 pre-created
 * row objects under a scroll area. Selecting a tab switches the view, starts a FriendManager fetch
 * and redraws from FriendManager's cached lists; when the fetch reports back, MailboxCallback
 * hides the progress UI and redraws again. Claiming a single row goes through
 * MailboxContentCallback, which drops the item from the cached list and shows a reward popup.
 * Claim All sums all spirit gifts into one reward, deletes the claimed gifts on the server and
 * saves the user before updating the list. The FriendManager subscription exists only while this
 * object is enabled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class PopupMailboxUI : PopupUIBase 
{
	public GameObject m_mailboxContentPrefab;
	public float m_contentGap = 100.0f;
	public tk2dUIScrollableArea m_scrollArea;
	public tk2dUIToggleButtonGroup m_tabGroup;
	public GameObject m_btmObject;

	/// <summary>
	/// Pooled rows; the list holds 50 entries after Awake, so at most 50 items are ever shown for a
	/// tab.
	/// </summary>
	private List<MailboxContentUI> m_contentList;
	private MAILBOX_MENU_VIEW_TYPE m_view;

    protected override void Awake()
    {
        base.Awake();

        // populated the contentList with empty prefab
        m_contentList = new List<MailboxContentUI>(50);
        // Rows are parented to the scroll content and start inactive; UpdateMailboxMenuUI
        // positions and activates only as many as there are items.
        Transform contentContainer = m_scrollArea.contentContainer.transform;

        for (int a = 0; a < 50; a++)
        {
            GameObject createContent = (GameObject)Instantiate(m_mailboxContentPrefab,
                Vector3.zero, Quaternion.identity);
            createContent.transform.parent = contentContainer;
            createContent.transform.localPosition = Vector3.zero;

            MailboxContentUI content = createContent.GetComponent<MailboxContentUI>();
            content.SetMenuController(this);
            // Each row reports its own claim through this event.
            content.MailboxContentCallback += MailboxContentCallback;
            m_contentList.Add(content);
            createContent.gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        FriendManager.Instance.MailboxCallback += MailboxCallback;
    }

    private void OnDisable()
    {
        FriendManager.Instance.MailboxCallback -= MailboxCallback;
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();

        // When tab 0 is already selected it is re-applied directly, which also refetches;
        // otherwise only the group's selection is moved to tab 0.
        if (m_tabGroup.SelectedIndex == 0)
        {
            SetTabButtons(m_tabGroup.ToggleBtns, 0);
        }
        else
        {
            m_tabGroup.SelectedIndex = 0;
        }
    }

    private void SetViewType(MAILBOX_MENU_VIEW_TYPE view, bool update)
    {
        // With update true the progress UI stays up until MailboxCallback hides it after the
        // fetch; with update false it is hidden at the end of this method.
        ShowProgressUI();
        m_view = view;

        switch (view)
        {
            case MAILBOX_MENU_VIEW_TYPE.GIFT:
                if (update == true)
                {
                    StartCoroutine(FriendManager.Instance.FetchGiftRequest());
                }

                m_btmObject.SetActive(true);
                break;
            case MAILBOX_MENU_VIEW_TYPE.NOTICE:
                if (update == true)
                {
                    StartCoroutine(FriendManager.Instance.FetchNoticeRequest());
                }

                m_btmObject.SetActive(false);
                break;
        }

        // Redraws right away from whatever the lists currently hold, before the fetch started
        // above reports back.
        UpdateMailboxMenuUI();

        if (update == false)
        {
            HideProgressUI();
        }
    }

    private void UpdateMailboxMenuUI()
    {
        if (m_contentList == null)
        {
            return;
        }

        // Number of rows to show: the item count capped at the pool size, e.g. 60 gifts give 50.
        int cc = 0;
        switch (m_view)
        {
            case MAILBOX_MENU_VIEW_TYPE.GIFT:
                for (int a = 0; a < FriendManager.Instance.GiftList.Count; a++)
                {
                    if (a < m_contentList.Count)
                    {
                        m_contentList[a].SetContentUIObject(FriendManager.Instance.GiftList[a], 
                            MAILBOX_CONTENT_TYPE.GIFT);
                    }
                    else
                    {
                        break;
                    }
                }

                cc = Mathf.Min(FriendManager.Instance.GiftList.Count, m_contentList.Count);
                break;
            case MAILBOX_MENU_VIEW_TYPE.NOTICE:
                for (int a = 0; a < FriendManager.Instance.NoticeList.Count; a++)
                {
                    if (a < m_contentList.Count)
                    {
                        m_contentList[a].SetContentUIObject(FriendManager.Instance.NoticeList[a], 
                            MAILBOX_CONTENT_TYPE.NOTICE);
                    }
                    else
                    {
                        break;
                    }
                }

                cc = Mathf.Min(FriendManager.Instance.NoticeList.Count, m_contentList.Count);
                break;
        }

        // re-organize the content list
        for (int a = 0; a < m_contentList.Count; a++)
        {
            if (a < cc)
            {
                m_contentList[a].gameObject.SetActive(true);
                Vector3 pos = m_contentList[a].transform.localPosition;
                // Rows stack downward from zero: with the default gap of 100, row 3 sits at y =
                // -300.
                pos.y = a * -m_contentGap;
                m_contentList[a].transform.localPosition = pos;   
            }
            else
            {
                // Unused rows are reset before hiding, so they keep no data from a previous view.
                m_contentList[a].Reset();
                m_contentList[a].gameObject.SetActive(false);
            }
        }

        // update the scroll container size
        UpdateScrollerLength(cc);
    }

    private void UpdateScrollerLength(int count)
    {
        // The length covers one gap per shown row plus the shared scrolling offset; Abs keeps it
        // positive even if the gap is set negative.
        m_scrollArea.ContentLength = Mathf.Abs(m_contentGap * count) + UIUtils.GetScrollingOffset();   
    }

    private void SetTabButtonToggle(tk2dUIToggleButton btn, bool isToggled)
    {
        Color color = Color.white;
        // The selected tab is white and the others gray, applied to both the button sprite and its
        // label.
        if (isToggled == false)
        {
            color = Color.gray;
        }

        // modify button
        tk2dBaseSprite sprite = btn.GetComponent<tk2dBaseSprite>();
        sprite.color = color;

        tk2dTextMesh label = btn.GetComponentInChildren<tk2dTextMesh>();
        label.color = color;
    }

    public void ClaimAllButtonClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        
        if (FriendManager.Instance.GiftList.Count > 0)
        {
            StartCoroutine(ClaimAllGiftCoroutine());   
        }
        else
        {
            m_manager.ShowBasicMessagePopup(Language.Get("msg_claimed_all", "Message"), null, true);
        }
    }

    public void OnFriendTabButtonsToggle(tk2dUIToggleButtonGroup group)
    {
        // Ignores toggles while the popup is not active; otherwise scrolls back to the top before
        // switching.
        if (m_isActive == true)
        {
            m_scrollArea.Value = 0;
            SetTabButtons(group.ToggleBtns, group.SelectedIndex);
        }
    }

    private void SetTabButtons(tk2dUIToggleButton[] buttons, int index)
    {
        for (int a = 0; a < buttons.Length; a++)
        {
            SetTabButtonToggle(buttons[a], (index == a));
        }

        // The tab index is cast straight to the view type, so the tab order has to match the
        // enum's values.
        SetViewType((MAILBOX_MENU_VIEW_TYPE)index, true);
    }

    private IEnumerator ClaimAllGiftCoroutine()
    {
        ShowProgressUI();

        // sort out the spirit stuff
        ShopItem reward = new ShopItem(SHOP_ITEM_TYPE.SPIRIT, 0);
        int totalSpiritRequest = 0;
        List<ParseObject> claimedGifts = new List<ParseObject>();
        // Only SPIRIT gifts are claimed; other types are logged and left in the list. Player gifts
        // are queued for server deletion and their senders recorded. NPC gifts are removed from
        // the list at once, and a-- keeps the next element, shifted into this index, from being
        // skipped. E.g. NPC spirit 5, player spirit 1 and player spirit 1 give totalSpiritRequest
        // 3, a reward of 7 and two claimed gifts.
        for (int a = 0; a < FriendManager.Instance.GiftList.Count; a++)
        {
            ShopItem item = ParseUtils.GetGiftItem(FriendManager.Instance.GiftList[a]);
            if (item.ItemType == SHOP_ITEM_TYPE.SPIRIT)
            {
                bool isNPC = ParseUtils.IsNPC(FriendManager.Instance.GiftList[a]);

                if (isNPC == false)
                {
                    claimedGifts.Add(FriendManager.Instance.GiftList[a]);
                    ParseUser user = ParseUtils.GetSender(FriendManager.Instance.GiftList[a]);
                    if (user != null)
                    {
                        ParseManager.Instance.AddGiftReceivedUser(user);
                    }
                }

                totalSpiritRequest++;
                reward.Value += item.Value;

                if (isNPC == true)
                {
                    FriendManager.Instance.GiftList.RemoveAt(a);
                    a--;
                }
            }
            else
            {
                Debug.LogWarning("CLAIM ALL doesn't support other than SPIRIT type!");
            }
        }

        ParseManager.Instance.SetNPCGiftReceived(true);

        // call delete API
        ParseResult rS = new ParseResult();
        // The delete coroutine runs on its own; only the user save below is waited on.
        StartCoroutine(ParseManager.Instance.DeleteAllObjects(rS, 
            claimedGifts, false));
        Singleton<SessionManager>.Instance.SetTotalSpiritReceived(totalSpiritRequest);

        // save on cloud
        ParseResult r = new ParseResult();
        ShopNoticeData data = ParseManager.Instance.ReceiveItem(reward);
        StartCoroutine(ParseManager.Instance.SaveUser(r));
        // Polls once per frame until the save coroutine marks its result completed.
        while (r.IsCompleted == false)
        {
            yield return null;
        }
        HideProgressUI();

        // Claimed player gifts leave the local list only after a successful save. On failure they
        // stay listed, while the NPC gifts were already removed in the loop above.
        if (r.Success == true)
        {
            FriendManager.Instance.GiftList.RemoveAll(g => claimedGifts.Contains(g));
            Singleton<NotificationManager>.Instance.NotiftySocialUpdate(
                FriendManager.Instance.GetFriendReceivedCount(),
                FriendManager.Instance.GetGiftCount(),
                FriendManager.Instance.GetNoticeCount());

            UpdateMailboxMenuUI();

            PopupRewardUI popup = (PopupRewardUI)m_manager.GetPopup(POPUP_TYPE.REWARD);
            popup.SetRewardItem(data, 64);
            m_manager.ShowTouchPopup(popup, true);
        }
    }

    private void MailboxCallback(MAILBOX_CONTENT_TYPE type, bool hasError)
    {
        HideProgressUI();

        if (hasError == false)
        {
            UpdateMailboxMenuUI();
        }
        else
        {
            Debug.LogError("ERROR CALLBACK");
        }
    }

    private void MailboxContentCallback(MailboxContentUI content, 
        ParseObject obj, ShopNoticeData data)
    {
        if (content.ContentType == MAILBOX_CONTENT_TYPE.GIFT)
        {
            // Gifts are always removed after a claim, but notices only when they are GM gifts, so
            // other notices stay listed.
            FriendManager.Instance.GiftList.Remove(obj);
        }
        else
        {
            if (ParseUtils.IsGMGift(obj) == true)
            {
                FriendManager.Instance.NoticeList.Remove(obj);
            }
        }

        Singleton<NotificationManager>.Instance.NotiftySocialUpdate(
            FriendManager.Instance.GetFriendReceivedCount(),
            FriendManager.Instance.GetGiftCount(),
            FriendManager.Instance.GetNoticeCount());

        // popup claim item and update the view
        PopupRewardUI popup = (PopupRewardUI)m_manager.GetPopup(POPUP_TYPE.REWARD);
        // Subscribes for this claim only; the handler unsubscribes itself when the reward popup
        // hides.
        popup.PopupUIAboutToHideCallback += PopupRewardAboutToHideCallback;
        popup.SetRewardItem(data, 64);
        m_manager.ShowTouchPopup(popup, true);

        // Redraws after the popup is shown, so the claimed row disappears from the list.
        UpdateMailboxMenuUI();
    }

    private void PopupRewardAboutToHideCallback(PopupUIBase popup)
    {
        if (popup.PopupUIType == POPUP_TYPE.REWARD)
        {
            // cast the popup
            PopupRewardUI rewPopup = (PopupRewardUI)popup;

            // get power card rewards and cache into session
            // if power card reward is granted, this will return list of power cards
            List<PowerCardData> rewards = rewPopup.GetPowerCardRewardList();
            // When the reward included power cards, they are stored in the session and the card
            // scene is loaded additively, with the session flagged to unload itself.
            if (rewards != null && rewards.Count > 0)
            {
                Singleton<GameSession>.Instance.CollectPowerCards(rewards);

                // unload the popup UI scene and goto power card scene
                Singleton<GameSession>.Instance.SetIsSelfUnload(true);
                LoadingManager.Instance.LoadCardMenuSceneAdditive();
            }
        }

        // clean up
        popup.PopupUIAboutToHideCallback -= PopupRewardAboutToHideCallback;
    }
}
