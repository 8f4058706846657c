/*
 * Reports progress for ALIEN_HATCH achievements by choosing one SessionManager counter according
 * to its flags.
 */
using UnityEngine;

public class AchievementAlienHatch : AchievementBase
{
	public bool m_isAlienStar;
	public bool m_isSpecificAlien;
	public bool m_isDifferentAlien;
	public string m_alienId;

	public AchievementAlienHatch()
	{
		m_achievementType = ACHIEVEMENT_TYPE.ALIEN_HATCH;
	}

	protected override int GetCurrentProgress()
	{
		// m_isAlienStar wins over m_isDifferentAlien; the star level of a specific alien reads
		// m_alienId and ignores m_isDaily; with no flag set, the hatch count is used.
		if (m_isAlienStar)
		{
			if (!m_isSpecificAlien)
			{
				return Singleton<SessionManager>.Instance.GetTopAlienStar(m_isDaily);
			}
			else
			{
				return Singleton<SessionManager>.Instance.GetAlienStarLevel(m_alienId);
			}
		}
		else if (m_isDifferentAlien)
		{
			return Singleton<SessionManager>.Instance.GetNewAlienType(m_isDaily);
		}
		return Singleton<SessionManager>.Instance.GetAlienHatch(m_isDaily);
	}
}
