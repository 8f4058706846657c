/*
 * Progress for LEVEL_LOST is SessionManager's count of lost levels, daily or overall according to
 * m_isDaily.
 */
using UnityEngine;

public class AchievementLevelLost : AchievementBase 
{
	public AchievementLevelLost()
	{
		m_achievementType = ACHIEVEMENT_TYPE.LEVEL_LOST;
	}

	protected override int GetCurrentProgress()
	{
		return Singleton<SessionManager>.Instance.GetTotalLevelLost(m_isDaily);
	}
}
