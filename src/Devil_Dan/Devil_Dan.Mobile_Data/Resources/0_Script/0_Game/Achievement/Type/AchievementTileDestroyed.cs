/*
 * Reports progress for TILE_DESTROYED achievements from one of four SessionManager counters.
 */
using UnityEngine;

public class AchievementTileDestroyed : AchievementBase
{
	public bool m_isSpecificTile;
	public TILE_TYPE m_tileType;
	public bool m_isAccumulated;

	public AchievementTileDestroyed()
	{
		m_achievementType = ACHIEVEMENT_TYPE.TILE_DESTROYED;
	}

	protected override int GetCurrentProgress()
	{
		// m_isAccumulated picks a total versus a best value, and m_isSpecificTile then narrows it
		// to m_tileType, so the two flags combine into four cases.
		if (m_isAccumulated)
		{
			if (m_isSpecificTile)
			{
				return Singleton<SessionManager>.Instance.GetTotalTilesDestroyed(m_tileType, m_isDaily);
			}
			return Singleton<SessionManager>.Instance.GetTotalAllTilesDestroyed(m_isDaily);
		}
		
		if (m_isSpecificTile)
		{
			return Singleton<SessionManager>.Instance.GetTopTilesDestroyed(m_tileType, m_isDaily);
		}
		return Singleton<SessionManager>.Instance.GetTopAllTilesDestroyed(m_isDaily);
	}
}
