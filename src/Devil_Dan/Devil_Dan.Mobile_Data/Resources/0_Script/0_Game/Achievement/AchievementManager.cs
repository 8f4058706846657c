/*
 * Keeps the daily mission and quest lists in Global in step with the statuses stored through
 * ParseManager, and turns them into notification counts. Initialization loads each entry's status,
 * level and list position. The check methods evaluate entries still at NONE and mark those that
 * reach their goal COMPLETED, both in memory and through ParseManager. They then count entries
 * that are COMPLETED or READY_TO_REFRESH. The daily and quest counts live in two fields, and every
 * notification sends both, so a quest pass reports whatever daily count the last daily pass left.
 */
using UnityEngine;

public class AchievementManager : Singleton<AchievementManager>
{ 
	private int m_questCompleted;
	private int m_dailyCompleted;

	public AchievementManager()
	{
		// Called with false, so building the singleton never reports claimed quests online.
		InitCompletedAchievementList(false);

		Debug.Log("Initialized AchievementManager");
	}

	public override void Reset()
	{
	}

	public void InitCompletedAchievementList(bool checkOnlineAchievement)
	{
		// Init daily achievement list
		for (int i = 0; i < Global.DailyMissionList.Count; ++i)
		{
			// Daily missions always start at level 0; the sorting index is the list position,
			// which the status sorter uses as its last tie breaker.
			ACHIEVEMENT_STATUS status = ParseManager.Instance.GetDailyMissionStatus(Global.DailyMissionList[i].m_id);
			Global.DailyMissionList[i].SetAchievementLevel(0);
			Global.DailyMissionList[i].SetSortingIndex(i);
			Global.DailyMissionList[i].SetAchievementStatus(status);
		}

		// Init quest list
		for (int i = 0; i < Global.QuestList.Count; ++i)
		{
			ACHIEVEMENT_STATUS status = ParseManager.Instance.GetQuestStatus(Global.QuestList[i].m_id);
			int level = ParseManager.Instance.GetQuestLevel(Global.QuestList[i].m_id);
			Global.QuestList[i].SetAchievementLevel(level);
			Global.QuestList[i].SetSortingIndex(i);
			Global.QuestList[i].SetAchievementStatus(status);
			// When asked, quests that are already claimed and have an online id are reported to
			// GameAgent with a value of 1.0.
			if (checkOnlineAchievement && status == ACHIEVEMENT_STATUS.CLAIMED && 
			    !string.IsNullOrEmpty(Global.QuestList[i].m_onlineId))
			{
				GameAgent.Instance.reportAchievement(Global.QuestList[i].m_onlineId, 1.0, null);
			}
		}
		
		Debug.Log("Initialized completed achievements");
	}

	public void CheckAllAchievements()
	{
		// Runs the daily pass first, so the quest pass notifies with a fresh daily count.
		CheckDailyAchievementList();
		CheckQuestAchievementList();
	}

	public void CheckAchievementsByType(ACHIEVEMENT_TYPE type)
	{
		bool checkDaily = false;
		bool checkQuest = false;

		// Only entries of the given type that are still at NONE are evaluated, so a true result
		// here means newly completed. The counts are then rebuilt from all statuses rather than
		// incremented.
		for (int i = 0; i < Global.DailyMissionList.Count; ++i)
		{
			if (Global.DailyMissionList[i].GetAchievementType() == type && 
			    !Global.DailyMissionList[i].GetIsAchievementCompleted()) 
			{
				bool updateCount = CheckDailyAchievement(Global.DailyMissionList[i]);
				if (updateCount)
				{
					checkDaily = true;
				}
			}
		}

		for (int i = 0; i < Global.QuestList.Count; ++i)
		{
			if (Global.QuestList[i].GetAchievementType() == type && 
			    !Global.QuestList[i].GetIsAchievementCompleted()) 
			{
				bool updateCount = CheckQuestAchievement(Global.QuestList[i]);
				if (updateCount)
				{
					checkQuest = true;
				}
			}
		}

		if (checkDaily)
		{
			UpdateDailyAchievementNotificationCount();
		}
		if (checkQuest)
		{
			UpdateQuestNotificationCount();
		}
	}

	public void CheckDailyAchievementList()
	{
		m_dailyCompleted = 0;

		AchievementBase dailyMissionComplete = null;
		for (int i = 0; i < Global.DailyMissionList.Count; ++i)
		{
			// ALL_DAILY_MISSION_COMPLETE entries are held back, because their progress counts the
			// other missions' statuses, which this loop may have just changed.
			if (Global.DailyMissionList[i].GetAchievementType() != ACHIEVEMENT_TYPE.ALL_DAILY_MISSION_COMPLETE) 
			{
				bool updateCount = CheckDailyAchievement(Global.DailyMissionList[i]);
				if (updateCount)
				{
					m_dailyCompleted += 1;
				}
			}
			else
			{
				dailyMissionComplete = Global.DailyMissionList[i];
			}
		}

		// Only update this if all the other achievement has been checked!
		if (dailyMissionComplete != null)
		{
			bool updateCount = CheckDailyAchievement(dailyMissionComplete);
			if (updateCount)
			{
				m_dailyCompleted += 1;
			}
		}

		Singleton<NotificationManager>.Instance.NotifyAchievementUpdate(m_dailyCompleted, m_questCompleted);
	}

	public void CheckQuestAchievementList()
	{
		m_questCompleted = 0;

		for (int i = 0; i < Global.QuestList.Count; ++i)
		{
			bool updateCount = CheckQuestAchievement(Global.QuestList[i]);
			if (updateCount)
			{
				m_questCompleted += 1;
			}
		}
		
		Singleton<NotificationManager>.Instance.NotifyAchievementUpdate(m_dailyCompleted, m_questCompleted);
	}

	// Return true if this achievement will increase notification count
	public bool CheckDailyAchievement(AchievementBase ach)
	{
		// Returns true when the mission has just reached its goal or is already COMPLETED or
		// READY_TO_REFRESH; CLAIMED, or NONE with the goal unmet, returns false. A new completion
		// is stored through ParseManager as well as on the object.
		if (ach.GetAchievementStatus() == ACHIEVEMENT_STATUS.NONE)
		{
			if (ach.CheckAchievement())
			{
				ach.SetAchievementStatus(ACHIEVEMENT_STATUS.COMPLETED);
				ParseManager.Instance.SetDailyMissionStatus(ach.m_id, ACHIEVEMENT_STATUS.COMPLETED);
				return true;
			}
		}
		else if (ach.GetAchievementStatus() == ACHIEVEMENT_STATUS.COMPLETED || 
		         ach.GetAchievementStatus() == ACHIEVEMENT_STATUS.READY_TO_REFRESH)
		{
			return true;
		}
		return false;
	}

	public bool CheckQuestAchievement(AchievementBase ach)
	{
		// Follows the same rule as CheckDailyAchievement, but stores the status as a quest status.
		if (ach.GetAchievementStatus() == ACHIEVEMENT_STATUS.NONE)
		{
			if (ach.CheckAchievement())
			{
				ach.SetAchievementStatus(ACHIEVEMENT_STATUS.COMPLETED);
				ParseManager.Instance.SetQuestStatus(ach.m_id, ACHIEVEMENT_STATUS.COMPLETED);
				return true;
			}
		}
		else if (ach.GetAchievementStatus() == ACHIEVEMENT_STATUS.COMPLETED || 
		         ach.GetAchievementStatus() == ACHIEVEMENT_STATUS.READY_TO_REFRESH)
		{
			return true;
		}
		return false;
	}

	public void UpdateDailyAchievementNotificationCount()
	{
		// Recounts from statuses alone, without re-evaluating any progress.
		m_dailyCompleted = 0;

		for (int i = 0; i < Global.DailyMissionList.Count; ++i)
		{
			ACHIEVEMENT_STATUS status = Global.DailyMissionList[i].GetAchievementStatus();
			if (status == ACHIEVEMENT_STATUS.COMPLETED || status == ACHIEVEMENT_STATUS.READY_TO_REFRESH)
			{
				m_dailyCompleted += 1;
			}
		}

		Singleton<NotificationManager>.Instance.NotifyAchievementUpdate(m_dailyCompleted, m_questCompleted);
	}
	
	public void UpdateQuestNotificationCount()
	{
		m_questCompleted = 0;

		for (int i = 0; i < Global.QuestList.Count; ++i)
		{
			ACHIEVEMENT_STATUS status = Global.QuestList[i].GetAchievementStatus();
			if (status == ACHIEVEMENT_STATUS.COMPLETED || status == ACHIEVEMENT_STATUS.READY_TO_REFRESH)
			{
				m_questCompleted += 1;
			}
		}

		Singleton<NotificationManager>.Instance.NotifyAchievementUpdate(m_dailyCompleted, m_questCompleted);
	}

	public void ResetDailyAchievementList()
	{
		for (int i = 0; i < Global.DailyMissionList.Count; ++i)
		{
			// Clears only the in-memory status; nothing is stored through ParseManager and no
			// notification is sent.
			Global.DailyMissionList[i].SetAchievementStatus(ACHIEVEMENT_STATUS.NONE);
		}
	}

	public AchievementBase FindQuestAchievement(string achId)
	{
		// Linear search that returns the first entry whose m_id matches, or null if none does.
		for (int i = 0; i < Global.QuestList.Count; ++i)
		{
			if (Global.QuestList[i].m_id == achId)
			{
				return Global.QuestList[i];
			}
		}
		return null;
	}

	public AchievementBase FindDailyAchievement(string achId)
	{
		for (int i = 0; i < Global.DailyMissionList.Count; ++i)
		{
			if (Global.DailyMissionList[i].m_id == achId)
			{
				return Global.DailyMissionList[i];
			}
		}
		return null;
	}
}
