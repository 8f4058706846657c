/*
 * Progress for DAILY_EVENT_COMPLETE is SessionManager's count of completed daily events, daily or
 * overall according to m_isDaily.
 */
using UnityEngine;

public class AchievementDailyEventComplete : AchievementBase
{
	public AchievementDailyEventComplete()
	{
		m_achievementType = ACHIEVEMENT_TYPE.DAILY_EVENT_COMPLETE;
	}

	protected override int GetCurrentProgress()
	{
		return Singleton<SessionManager>.Instance.GetTotalDailyEventCompleted(m_isDaily);
	}
}
