/*
 * Reports progress for ALIEN_UPGRADE achievements by choosing one SessionManager counter according
 * to its flags.
 */
using UnityEngine;

public class AchievementAlienUpgrade : AchievementBase
{
	public bool m_isAlienLevel;
	public bool m_isSpecificAlien;
	public string m_alienId;

	public AchievementAlienUpgrade()
	{
		m_achievementType = ACHIEVEMENT_TYPE.ALIEN_UPGRADE;
	}

	protected override int GetCurrentProgress()
	{
		if (m_isAlienLevel)
		{
			// The level of a specific alien reads m_alienId and ignores m_isDaily; without
			// m_isAlienLevel, the upgrade count is used.
			if (!m_isSpecificAlien)
			{
				return Singleton<SessionManager>.Instance.GetTopAlienLevel(m_isDaily);
			}
			else
			{
				return Singleton<SessionManager>.Instance.GetAlienLevel(m_alienId);
			}
		}
		return Singleton<SessionManager>.Instance.GetAlienUpgrade(m_isDaily);
	}
		
}
