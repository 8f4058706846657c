/*
 * Reports progress for COMBO achievements from one of three SessionManager combo counters.
 */
using UnityEngine;

public class AchievementCombo : AchievementBase
{
	public bool m_isByCount;
	public bool m_isAccumulated;

	public AchievementCombo()
	{
		m_achievementType = ACHIEVEMENT_TYPE.COMBO;
	}

	protected override int GetCurrentProgress()
	{
		// m_isByCount wins over m_isAccumulated; with neither flag set, GetTopCombo is used.
		if (m_isByCount)
		{
			return Singleton<SessionManager>.Instance.GetTotalComboCount(m_isDaily);
		}
		else if (m_isAccumulated)
		{
			return Singleton<SessionManager>.Instance.GetTotalCombo(m_isDaily);
		}
		return Singleton<SessionManager>.Instance.GetTopCombo(m_isDaily);
	}
}
