/*
 * Event map screen. Awake builds one row per event level, sets the daily color sparks and prints
 * the event dates. InitEventMapUI hides the sections, fetches the ticket count from the server,
 * then refreshes the rows and the reward-box progress. When progress is complete, the box is
 * enlarged and a claim button shown. Claiming opens the chest, claims on the server, grants the
 * items, saves the user and shows a reward popup; closing that popup or unloading the card scene
 * re-runs the init. m_lastRewardBoxColor carries across refreshes to decide whether the chest
 * slides in as a new box.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class EventMapUI : UIBaseController {

    /// <summary>
    /// Vertical spacing between level rows: row i sits at y = i * -96, so the third row (i = 2) is
    /// at -192.
    /// </summary>
    private const float CONTENT_GAP_Y = -96f;

    public delegate void EventMapContentUIDelegate(EventMapUI map, EventMapContentUI content);
    /// <summary>
    /// Raised with this map and the clicked row whenever a row's play button fires.
    /// </summary>
    public EventMapContentUIDelegate OnEventPlayButtonClicked;

    public GameObject m_contentPrefab;
    public Transform m_contentRoot;

    public tk2dBaseSprite[] m_sparkList;
    public tk2dBaseSprite m_sparkSelection;

    public tk2dTextMesh m_timeLabel;

    public EventMapRewardBox m_rewardBox;
    public tk2dTextMesh m_rewardProgressLabel;
    public tk2dClippedSprite m_rewardProgressBar;

    public EventMapRewardInfoUI m_rewardInfo;
    public GameObject m_boxRoot;

    public tk2dTextMesh m_allClaimLabel;
    public tk2dUIItem m_infoButton;
    public tk2dUIItem m_claimButton;

    private List<EventMapContentUI> m_contentList;
    /// <summary>
    /// Box color shown at the last refresh. TOTAL means none yet, which makes the next refresh
    /// reset the chest in place instead of sliding it in.
    /// </summary>
    private POWER_CARD_COLOR m_lastRewardBoxColor;
    private bool m_isAnimating;





    protected override void Awake() {
        base.Awake();

        // Add listener for events.
        LoadingManager.Instance.OnCardSceneUnloadedCallback += OnCardSceneUnloaded;

        // Breadcrumb list.
        List<LevelData> breadcrumbList = EventLevelManager.Instance.GetEventLevelList();

        // Init content list.
        m_contentList = new List<EventMapContentUI>(breadcrumbList.Count);
        for(int i = 0; i < breadcrumbList.Count; i++) {

            GameObject contentPrefab = Instantiate(m_contentPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            contentPrefab.transform.parent = m_contentRoot;
            Vector3 localPos = Vector3.zero;
            localPos.y = i * CONTENT_GAP_Y;
            contentPrefab.transform.localPosition = localPos;

            EventMapContentUI contentObject = contentPrefab.GetComponent<EventMapContentUI>();
            contentObject.OnPlayButtonClicked += OnPlayButtonClicked;
            m_contentList.Add(contentObject);

            // Fraction of the list reached at row i. With 5 levels, row 0 gets 0.2 and the last
            // row gets 1.0.
            float completionPercentage = (float)(i + 1) / (float)breadcrumbList.Count;
            m_contentList[i].SetEventMapContentUI(breadcrumbList[i], EventLevelManager.Instance.GetEventDayColor(), completionPercentage);
        }

        // Init spark.
        POWER_CARD_COLOR todayRewardColor = EventLevelManager.Instance.GetEventDayColor();
        List<POWER_CARD_COLOR> colorsPerDay = EventLevelManager.Instance.GetColorsPerDay();
        for(int i = 0; i < m_sparkList.Length; i++) {

            if(i < colorsPerDay.Count) {
                m_sparkList[i].SetSprite(TileSmallSpark.GetSpriteName(colorsPerDay[i]));

                // Moves the selection marker onto the spark matching today's color. If several
                // match, the last one wins; if none match, the marker stays where it was.
                if(colorsPerDay[i] == todayRewardColor) {
                    m_sparkSelection.transform.localPosition = m_sparkList[i].transform.localPosition;
                }
            }
            else {
                // Spark slots beyond the number of day colors are hidden.
                m_sparkList[i].gameObject.SetActive(false);
            }
        }

        // Time
        m_timeLabel.text = string.Format("{0} {1} - {2}", Language.Get("ui_event_time"), 
            TimeManager.ConvertToFullDateTimeString(EventLevelManager.Instance.GetEventStartDate(), true),
            TimeManager.ConvertToFullDateTimeString(EventLevelManager.Instance.GetEventEndDate(), true));
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        // Unsubscribes only when a manager instance still exists, so teardown does not dereference
        // null.
        if(LoadingManager.Instance != null) {
            LoadingManager.Instance.OnCardSceneUnloadedCallback -= OnCardSceneUnloaded;
        }
    }


    


    // INTERFACE

    public void InitEventMapUI(bool resetBoxColor = true) {

        m_isAnimating = false;

        // Passing false, as the claim flow does, keeps the previous box color so a newly earned
        // box slides in.
        if(resetBoxColor) {
            m_lastRewardBoxColor = POWER_CARD_COLOR.TOTAL;
        }

        // Hide First
        m_contentRoot.gameObject.SetActive(false);
        m_boxRoot.gameObject.SetActive(false);
        m_allClaimLabel.gameObject.SetActive(false);
        m_rewardInfo.gameObject.SetActive(false);

        StartCoroutine(InitEventMapUICoroutine());
    }

    private void UpdateEventMapUI() {

        // Content
        for(int i = 0; i < m_contentList.Count; i++) {

            // Each row's status is looked up by the level index stored in its data.
            LEVEL_STATUS status = EventLevelManager.Instance.GetEventLevelStatus(m_contentList[i].LevelData.m_levelIndex);
            m_contentList[i].UpdateLevelCompletionStatus(status);
        }


        // Reward Box.
        if(EventLevelManager.Instance.GetIsAllRewardClaimed() == false) {
            m_boxRoot.gameObject.SetActive(true);

            // Box Color.
            POWER_CARD_COLOR rewardBoxColor = EventLevelManager.Instance.GetRewardBoxColor();
            m_rewardBox.SetRewardColor(rewardBoxColor);

            // Progress Bar.
            int ticketPoint = EventLevelManager.Instance.GetEventTicketPoint();
            int ticketRequired = EventLevelManager.Instance.GetTicketRequiredCount();
            m_rewardProgressLabel.text = string.Format("{0}/{1}", ticketPoint, ticketRequired);

            // Clamped so surplus tickets do not overfill the bar: 12 points of 10 required gives
            // 1.2, shown as 1.
            float barPercentage = Mathf.Min(((float)ticketPoint / (float)ticketRequired), 1f);
            UIUtils.SetClippedWidth(m_rewardProgressBar, barPercentage);

            // Complete: full-size box raised to y = 350, rows hidden, claim button shown.
            // Otherwise: 0.7 scale at y = 0, rows and info button shown, and the info panel filled
            // with the same label and fraction.
            if(EventLevelManager.Instance.GetIsRewardBoxProgressCompleted()) {
                UIUtils.SetScale(m_rewardBox.transform, 1f);
                UIUtils.SetLocalPositionY(m_boxRoot.transform, 350f);
                m_contentRoot.gameObject.SetActive(false);
                m_claimButton.gameObject.SetActive(true);
                m_infoButton.gameObject.SetActive(false);
            }
            else {
                UIUtils.SetScale(m_rewardBox.transform, 0.7f);
                UIUtils.SetLocalPositionY(m_boxRoot.transform, 0f);
                m_contentRoot.gameObject.SetActive(true);
                m_rewardInfo.UpdateRewardInfoUI(m_rewardProgressLabel.text, barPercentage);
                m_infoButton.gameObject.SetActive(true);
                m_claimButton.gameObject.SetActive(false);
            }

            // Reset chest.
            if(m_lastRewardBoxColor == POWER_CARD_COLOR.TOTAL) {
                m_rewardBox.ResetChest();
                UIUtils.SetLocalPositionX(m_boxRoot.transform, 0f);
            }
            else if(m_lastRewardBoxColor != rewardBoxColor) {
                m_rewardBox.gameObject.SetActive(true);
                m_rewardBox.ResetChest();
                UIUtils.SetLocalPositionX(m_boxRoot.transform, 1000f);
                m_boxRoot.transform.DOLocalMoveX(0f, 0.4f);
            }

            m_lastRewardBoxColor = rewardBoxColor;
        }
        else {
            m_contentRoot.gameObject.SetActive(true);
            m_boxRoot.gameObject.SetActive(false);
            m_allClaimLabel.gameObject.SetActive(true);
        }
    }

    public bool IsAnimating {
        get { return m_isAnimating; }
    }





    // COROUTINES

    private IEnumerator InitEventMapUICoroutine() {

        // Shows the progress overlay and polls each frame until the ParseResult reports
        // completion.
        m_popupManager.ShowProgressUI();
        ParseResult r = new ParseResult();
        StartCoroutine(EventLevelManager.Instance.FetchEventTicket(r, EventLevelManager.Instance.GetEventId()));
        while(r.IsCompleted == false) {
            yield return null;
        }
        m_popupManager.HideProgressUI();

        // Only a successful fetch refreshes the map.
        if(r.Success) {
            UpdateEventMapUI();
        }
    }

    private IEnumerator ClaimRewardBoxCoroutine() {

        // Set before anything else so IsAnimating reads true for the whole claim.
        m_isAnimating = true;

        // The chest opens at once, before the server answers.
        m_rewardBox.PlayOpenChestAnimation();

        // Call cloud code.
        m_popupManager.ShowProgressUI();
        ParseResult r = new ParseResult();
        StartCoroutine(EventLevelManager.Instance.ClaimEventChest(r));
        while(r.IsCompleted == false) {
            yield return null;
        }

        if(r.Success) {

            // Receive reward.
            List<ShopItem> itemList = EventLevelManager.Instance.GetRewardBoxItemList();
            // Items are granted from the current reward list, and the returned notice later feeds
            // the popup.
            ShopNoticeData notice = ParseManager.Instance.ReceiveItems(itemList);

            // Save user.
            r.Reset();
            StartCoroutine(ParseManager.Instance.SaveUser(r));
            while(r.IsCompleted == false) {
                yield return null;
            }

            if(r.Success) {
                m_popupManager.HideProgressUI();

                PopupRewardUI popupReward = (PopupRewardUI)m_popupManager.GetPopup(POPUP_TYPE.REWARD);
                // Subscribed just before showing; the handler removes itself when it runs.
                popupReward.PopupUIAboutToHideCallback += PopupRewardAboutToHideCallback;
                popupReward.SetRewardItem(notice);
                m_popupManager.ShowTouchPopup(popupReward);
            }
            else {
                m_isAnimating = false;
                m_popupManager.HideProgressUI();
                Debug.LogError("Failed to save user after claiming reward box");
            }
        }
        else {

            // Reset the animation.
            m_isAnimating = false;
            m_popupManager.HideProgressUI();
            Debug.LogError("Failed to claim reward box");
        }
    }

    // CALLBACKS

    private void PopupRewardAboutToHideCallback(PopupUIBase popup) {

        if(popup.PopupUIType == POPUP_TYPE.REWARD) {
            PopupRewardUI reward = (PopupRewardUI)popup;

            List<PowerCardData> cardList = reward.GetPowerCardRewardList();
            // If power cards were won, they are collected, the session flags are set and the card
            // menu scene is loaded additively, and OnCardSceneUnloaded refreshes the map
            // afterward. Otherwise the map re-inits now and keeps the last box color.
            if(cardList != null && cardList.Count > 0) {
                GameSession.Instance.CollectPowerCards(cardList);

                GameSession.Instance.SetIsSelfUnload(true);
                GameSession.Instance.SetIsGoldPack(true);
                LoadingManager.Instance.LoadCardMenuSceneAdditive();
            }
            else {
                m_boxRoot.gameObject.SetActive(false);
                InitEventMapUI(false);
            }

            popup.PopupUIAboutToHideCallback -= PopupRewardAboutToHideCallback;
        }
    }


    // LISTENERS

    private void OnCardSceneUnloaded(SCENE_TYPE scene) {

        // Reacts only while this map is active and only to the card menu scene unloading.
        if(gameObject.activeSelf && scene == SCENE_TYPE.CARD_MENU_SCENE) {

            m_boxRoot.gameObject.SetActive(false);
            InitEventMapUI(false);
        }
    }





    // BUTTON CALLBACK


    
    public void InfoButtonClicked(tk2dUIItem item) {
        // The info panel and the box view are shown one at a time; CloseInfoButtonClicked swaps
        // them back.
        ButtonClicked(item);

        m_rewardInfo.gameObject.SetActive(true);
        m_boxRoot.gameObject.SetActive(false);
    }

    public void CloseInfoButtonClicked(tk2dUIItem item) {
        ButtonClicked(item);

        m_boxRoot.gameObject.SetActive(true);
        m_rewardInfo.gameObject.SetActive(false);
    }

    public void ClaimButtonClicked(tk2dUIItem item) {
        ButtonClicked(item);

        // The claim flow runs as a coroutine on this object.
        StartCoroutine(ClaimRewardBoxCoroutine());
    }

    // CONTENT CALLBACK

    public void OnPlayButtonClicked(EventMapContentUI content) {
        // Forwards row clicks only when something has subscribed.
        if(OnEventPlayButtonClicked != null) {
            OnEventPlayButtonClicked(this, content);
        }
    }
}
