/*
 * Progress for CARD_DISENCHANT is SessionManager's total disenchant count, daily or overall
 * according to m_isDaily.
 */
using System;

[Serializable]
public class AchievementCardDisenchant : AchievementBase 
{
	public AchievementCardDisenchant()
	{
		m_achievementType = ACHIEVEMENT_TYPE.CARD_DISENCHANT;
	}

	protected override int GetCurrentProgress()
	{
		return Singleton<SessionManager>.Instance.GetTotalCardDisenchant(m_isDaily);
	}
}
