/*
 * Reports progress for POWER_USE achievements from SessionManager.
 */
using UnityEngine;

public class AchievementPowerUse : AchievementBase
{
	public bool m_isAccumulated;

	public AchievementPowerUse()
	{
		m_achievementType = ACHIEVEMENT_TYPE.POWER_USE;
	}

	protected override int GetCurrentProgress()
	{
		// The accumulated total when m_isAccumulated is set, otherwise the best single value.
		if (m_isAccumulated)
		{
			return Singleton<SessionManager>.Instance.GetTotalPowerUse(m_isDaily);
		}
		return Singleton<SessionManager>.Instance.GetTopPowerUse(m_isDaily);
	}
}
