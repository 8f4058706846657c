/*
 * Progress for SPEED_REWARD is SessionManager's total of speed rewards, daily or overall according
 * to m_isDaily.
 */
using UnityEngine;

public class AchievementSpeedReward : AchievementBase
{
	public AchievementSpeedReward()
	{
		m_achievementType = ACHIEVEMENT_TYPE.SPEED_REWARD;
	}

	protected override int GetCurrentProgress()
	{
		return Singleton<SessionManager>.Instance.GetTotalSpeedRewards(m_isDaily);
	}
}
