/*
 * Reports progress for LEVEL_COMPLETE achievements, as either a count of completed levels or a
 * yes/no check on one level.
 */
using UnityEngine;

public class AchievementLevelComplete : AchievementBase
{
	public bool m_anyPlanet;
	public WORLD_TYPE m_planetType;
	public ZONE_TYPE m_zone;
	public ZONE_DIFFICULTY_TYPE m_difficulty;
	public bool m_isSpecificLevel;

	public AchievementLevelComplete()
	{
		m_achievementType = ACHIEVEMENT_TYPE.LEVEL_COMPLETE;
	}

	public override int GetRequiredProgress()
	{
		// A specific level needs a progress of only 1.
		if (m_isSpecificLevel) 
		{
			return 1;
		}
		return base.GetRequiredProgress();
	}

	protected override int GetCurrentProgress()
	{
		if (m_planetType == WORLD_TYPE.EARTH)
		{
			if (m_isSpecificLevel) 
			{
				// Here the current threshold is passed as a level: with m_valueList [5] at level
				// 0, level 5 in m_zone and m_difficulty is checked, giving 1 or 0.
				if (Singleton<SessionManager>.Instance.GetIsLevelCompleted(GetValue(), m_zone, m_difficulty)) 
				{
					return 1;
				}
				return 0;
			}
			return Singleton<SessionManager>.Instance.GetTotalLevelComplete(m_zone, m_difficulty, m_isDaily);
		}

		return Singleton<SessionManager>.Instance.GetTotalLevelComplete(m_planetType, m_anyPlanet, m_isDaily);
	}
}
