/*
 * Reports progress for ALL_DAILY_MISSION_COMPLETE achievements, counting finished daily missions.
 */
using UnityEngine;

public class AchievementDailyMissionComplete : AchievementBase
{
	public bool m_isAccumulated;

	public AchievementDailyMissionComplete()
	{
		m_achievementType = ACHIEVEMENT_TYPE.ALL_DAILY_MISSION_COMPLETE;
	}

	protected override int GetCurrentProgress()
	{
		int numCompleted = 0;
		// As a daily entry, it counts the other daily missions (skipping its own type) that are
		// COMPLETED or CLAIMED; for example, 3 of 4 finished gives 3. READY_TO_REFRESH is not
		// counted.
		if (m_isDaily)
		{
			for (int i = 0; i < Global.DailyMissionList.Count; ++i)
			{
				if (Global.DailyMissionList[i].m_achievementType != this.m_achievementType)
				{
					if (Global.DailyMissionList[i].GetAchievementStatus() == ACHIEVEMENT_STATUS.COMPLETED || 
					    Global.DailyMissionList[i].GetAchievementStatus() == ACHIEVEMENT_STATUS.CLAIMED)
					{
						numCompleted += 1;
					}
				}
			}
		}
		else 
		{
			numCompleted = Singleton<SessionManager>.Instance.GetTotalDailyMissionsCompleted();
		}
		return numCompleted;
	}
}
