/*
 * Progress for HIT_ROBOT is SessionManager's top melee damage, daily or overall according to
 * m_isDaily.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementHitRobot : AchievementBase 
{
	public AchievementHitRobot()
	{
		m_achievementType = ACHIEVEMENT_TYPE.HIT_ROBOT;
	}

	protected override int GetCurrentProgress()
	{
		return Singleton<SessionManager>.Instance.GetTopMeleeDamage(m_isDaily);
	}
}
