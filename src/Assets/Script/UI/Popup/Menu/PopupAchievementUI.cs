/*
 * Shows daily missions and quests as two tabbed, scrollable lists inside a popup. Awake builds one
 * row per entry in Global.DailyMissionList and Global.QuestList, stacks the rows downward by
 * m_contentGap, and subscribes to the next-day countdown. Picking a tab recolors the tab buttons
 * and switches the visible root and the timer label. It then sorts the matching global list in
 * place by status and rebinds each row by index to the entry now at that position. A reward
 * claimed from a row is counted and opens the reward popup. The claim also refreshes notification
 * counts, plays a particle at the row's star, and rebinds the rows without sorting.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupAchievementUI : PopupUIBase 
{
	public GameObject m_achievementContentPrefab;
	public tk2dTextMesh m_timerLabel;
	public tk2dTextMesh m_countLabel;
	public tk2dUIScrollableArea m_scrollArea;
	public Transform m_dailyRoot;
	public Transform m_questRoot;
	public tk2dUIToggleButtonGroup m_tabGroup;
	public ParticleSystem m_achievedParticle;
	public float m_contentGap = 100;
	
	private List<AchievementContentUI> m_dailyContentList;
	private List<AchievementContentUI> m_questContentList;
	private ACHIEVEMENT_MENU_VIEW_TYPE m_view;
	private ACHIEVEMENT_MENU_VIEW_TYPE m_defaultView;
	private int m_rewardClaimedCount = 0;
	
	protected override void Awake()
	{
		base.Awake();
		
		m_defaultView = ACHIEVEMENT_MENU_VIEW_TYPE.DAILY;
		
		// Rows are created once, here. UpdateAchievementMenuUI reads m_dailyContentList[i] with
		// the same index as Global.DailyMissionList[i].
		m_dailyContentList = new List<AchievementContentUI>(Global.DailyMissionList.Count);
		for (int i=0 ; i<Global.DailyMissionList.Count ; ++i)
			m_dailyContentList.Add(InstantiateContent(i, m_dailyRoot));

		m_questContentList = new List<AchievementContentUI>(Global.QuestList.Count);
		for (int i = 0; i < Global.QuestList.Count; ++i)
			m_questContentList.Add(InstantiateContent(i, m_questRoot));
		
		// OnDestroy removes this subscription. The handler writes only while the timer label is
		// active in the hierarchy, so the quest tab ignores ticks.
		TimeManager.Instance.NextDayCountdownTimerCallback += HandleCountdownTimerCallback;
	}
	
	private void OnDestroy()
	{
		if(TimeManager.Instance != null)
		{
			TimeManager.Instance.NextDayCountdownTimerCallback -= HandleCountdownTimerCallback;
		}
	}
	
	/// <summary>
	/// Rows stack from local y 0 downward. With m_contentGap 100, index 0 sits at y 0 and index 2
	/// at y -200.
	/// </summary>
	private AchievementContentUI InstantiateContent(int posIndex, Transform parent)
	{
		GameObject content = (GameObject)Instantiate(m_achievementContentPrefab, Vector3.zero, Quaternion.identity);
		content.transform.parent = parent;
		
		Vector3 pos = Vector3.zero;
		pos.y = posIndex * -m_contentGap;
		content.transform.localPosition = pos;
		
		AchievementContentUI script = content.GetComponent<AchievementContentUI>();
		script.SetMenuController(this);
		
		// Every row reports a claim through OnAchievementClaimedCallback on this popup.
		script.OnAchievementClaimedCallback += OnAchievementClaimedCallback;
		
		return script;
	}
	
	public override void PopupAboutToShow ()
	{
		base.PopupAboutToShow ();
		// RewardClaimedCount counts claims since the most recent showing.
		m_rewardClaimedCount = 0;
		
		int defaultIndex = (int)m_defaultView;
		
		// If the default tab is already selected, the view is refreshed directly through
		// SetTabButtons. Otherwise the refresh is left to the tab group's selection change.
		if(m_tabGroup.SelectedIndex == defaultIndex){
			SetTabButtons(m_tabGroup.ToggleBtns, defaultIndex);
		}else{
			m_tabGroup.SelectedIndex = defaultIndex;
		}

		// The reset means a view set through SetDefaultViewType applies to one showing only, so it
		// must be set before PopupAboutToShow.
		m_defaultView = ACHIEVEMENT_MENU_VIEW_TYPE.DAILY;

		m_scrollArea.Value = 0;
		m_timerLabel.text = TimeManager.Instance.GetNextDayTimer().ToString();
	}
	
	public void SetDefaultViewType(ACHIEVEMENT_MENU_VIEW_TYPE view)
	{
		m_defaultView = view;
	}
	
	private void SetViewType(ACHIEVEMENT_MENU_VIEW_TYPE view)
	{
		m_view = view;
		switch(view)
		{
			case ACHIEVEMENT_MENU_VIEW_TYPE.DAILY:
				m_dailyRoot.gameObject.SetActive(true);
				m_questRoot.gameObject.SetActive(false);
				m_timerLabel.gameObject.SetActive(true);
				break;
			case ACHIEVEMENT_MENU_VIEW_TYPE.QUEST:
				m_dailyRoot.gameObject.SetActive(false);
				m_questRoot.gameObject.SetActive(true);
				m_timerLabel.gameObject.SetActive(false);
				break;
		}
		
		UpdateAchievementMenuUI();
	}
	
	/// <summary>
	/// Claims pass sort false, so rows keep their order right after a claim. Entries whose status
	/// is not INCOMPLETE count as cleared; for example, 2 such entries out of 5 missions gives
	/// "2/5".
	/// </summary>
	private void UpdateAchievementMenuUI(bool sort = true)
	{
		if(sort){
			SortAchievementList();
		}
		
		int count = 0, clearCount = 0;
		switch(m_view)
		{
			case ACHIEVEMENT_MENU_VIEW_TYPE.DAILY:
				for(int i=0 ; i<Global.DailyMissionList.Count ; ++i){
					if(Global.DailyMissionList[i].GetAchievementStatus() != ACHIEVEMENT_STATUS.INCOMPLETE){
						clearCount++;
					}
					m_dailyContentList[i].SetContentUIObject(Global.DailyMissionList[i]);
				}
				count = Global.DailyMissionList.Count;
				break;
			case ACHIEVEMENT_MENU_VIEW_TYPE.QUEST:
				for (int i = 0; i < Global.QuestList.Count; i++) {
					if(Global.QuestList[i].GetAchievementStatus() != ACHIEVEMENT_STATUS.INCOMPLETE){
						clearCount++;
					}
					m_questContentList[i].SetContentUIObject(Global.QuestList[i]);
				}
				count = Global.QuestList.Count;
				break;
		}
		
		m_countLabel.text = clearCount + "/" + count;
		
		UpdateScrollerLength(count);
	}
	
	private void UpdateScrollerLength(int count)
	{
		// With a gap of 100 and 8 rows, the length is 800 plus the shared scrolling offset. Abs
		// keeps the length positive for a negative gap.
		m_scrollArea.ContentLength = Mathf.Abs(m_contentGap * count) + UIUtils.GetScrollingOffset();
	}
	
	private void SetTabButtonToggleUI(tk2dUIToggleButton btn, bool isToggled)
	{
		// The selected tab is drawn white and the others gray, on both the button sprite and its
		// first child text mesh.
		Color color = Color.white;
		if(!isToggled){
			color = Color.gray;
		}
		
		tk2dBaseSprite sprite = btn.GetComponent<tk2dBaseSprite>();
		sprite.color = color;
		
		tk2dTextMesh textMesh = btn.GetComponentInChildren<tk2dTextMesh>();
		textMesh.color = color;
	}
	
	private void ShowRewardUINotice(ShopNoticeData data)
	{
		PopupRewardUI popup = (PopupRewardUI)m_manager.GetPopup(POPUP_TYPE.REWARD);
		popup.SetRewardItem(data, 64f);
		// Each showing adds this handler, and OnNoticeBoxAboutToHideCallback removes it again when
		// the popup hides.
		popup.PopupUIAboutToHideCallback += OnNoticeBoxAboutToHideCallback;
		m_manager.ShowTouchPopup(popup, true);
	}
	
	public int RewardClaimedCount
	{
		get {  return m_rewardClaimedCount; }
	}
	
	private void SortAchievementList()
	{
		switch(m_view){
			case ACHIEVEMENT_MENU_VIEW_TYPE.DAILY:
				Global.DailyMissionList.Sort(AchievementBase.SortByAchievementStatus());
				break;
			case ACHIEVEMENT_MENU_VIEW_TYPE.QUEST:
				Global.QuestList.Sort(AchievementBase.SortByAchievementStatus());
				break;
		}
	}
	
	public void OnAchievementTabButtonsToggle(tk2dUIToggleButtonGroup group)
	{
		// Toggles are ignored while the popup is inactive.
		if(m_isActive){
			m_scrollArea.Value = 0;
			SetTabButtons(group.ToggleBtns, group.SelectedIndex);
		}
	}
	
	private void SetTabButtons(tk2dUIToggleButton[] buttons, int index)
	{
		for(int i=0 ; i<buttons.Length ; ++i){
			SetTabButtonToggleUI(buttons[i], index==i);
		}
		// The tab index is cast straight to ACHIEVEMENT_MENU_VIEW_TYPE, so the button order in the
		// group must match the enum values. PopupAboutToShow relies on the same mapping in
		// reverse.
		SetViewType((ACHIEVEMENT_MENU_VIEW_TYPE)index);
	}

	private void HandleCountdownTimerCallback(CountdownTimer timer)
	{
		if(m_timerLabel.gameObject.activeInHierarchy)
		{
			m_timerLabel.text = timer.ToString();
		}
	}
	
	private void OnNoticeBoxAboutToHideCallback(PopupUIBase popup)
	{
		if(popup.PopupUIType == POPUP_TYPE.REWARD)
		{
			PopupRewardUI reward = (PopupRewardUI)popup;
			List<PowerCardData> list = reward.GetPowerCardRewardList();
			// Power cards in the reward are collected into the game session, and then the card
			// menu scene loads additively.
			if(list != null && list.Count > 0)
			{
				Singleton<GameSession>.Instance.CollectPowerCards(list);
				Singleton<GameSession>.Instance.SetIsSelfUnload(true);
				LoadingManager.Instance.LoadCardMenuSceneAdditive();
			}	
		}
		
		popup.PopupUIAboutToHideCallback -= OnNoticeBoxAboutToHideCallback;
	}

	private void OnAchievementClaimedCallback(AchievementContentUI content, ShopNoticeData notice)
	{
		m_rewardClaimedCount ++;
		ShowRewardUINotice(notice);
		
		if(content.ContentType == ACHIEVEMENT_CONTENT_TYPE.QUEST)
		{
			Singleton<AchievementManager>.Instance.CheckQuestAchievement(content.AchievementData);
			Singleton<AchievementManager>.Instance.UpdateQuestNotificationCount();
		}
		else
		{
			Singleton<AchievementManager>.Instance.UpdateDailyAchievementNotificationCount();
		}

		// The particle moves only in x and y to the star, keeping its own z.
		Transform star = content.CurrentStar;
		if(star != null)
		{
			Vector3 pos = m_achievedParticle.transform.position;
			pos.x = star.position.x;
			pos.y = star.position.y;
			m_achievedParticle.transform.position = pos;
			
			m_achievedParticle.Play();
		}

		// The view is not switched here, so the rows are rebound only for the current tab.
		UpdateAchievementMenuUI(false);
	}
}
