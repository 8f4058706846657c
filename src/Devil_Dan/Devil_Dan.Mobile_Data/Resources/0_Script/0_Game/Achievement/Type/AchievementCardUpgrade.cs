/*
 * Reports progress for CARD_UPGRADE achievements from SessionManager, choosing by
 * m_isUpgradeLevel.
 */
using System;

[Serializable]
public class AchievementCardUpgrade : AchievementBase
{
	public bool m_isUpgradeLevel;

	public AchievementCardUpgrade()
	{
		m_achievementType = ACHIEVEMENT_TYPE.CARD_UPGRADE;
	}

	protected override int GetCurrentProgress()
	{
		// The highest card level when the flag is set, otherwise the number of upgrades.
		if (m_isUpgradeLevel)
		{
			return Singleton<SessionManager>.Instance.GetTopCardLevel(m_isDaily);
		}
		return Singleton<SessionManager>.Instance.GetCardUpgrade(m_isDaily);
	}
}
