/*
 * Reports progress for monster kills under the ROBOT_KILL type, for either one MONSTER_TYPE or all
 * monsters.
 */
using UnityEngine;

public class AchievementMonsterKill : AchievementBase
{
	public bool m_isSpecificMonster;
	public MONSTER_TYPE m_monsterType;

	public AchievementMonsterKill()
	{
		m_achievementType = ACHIEVEMENT_TYPE.ROBOT_KILL;
	}

	protected override int GetCurrentProgress()
	{
		// Only this branch uses m_monsterType.
		if (m_isSpecificMonster)
		{
			return Singleton<SessionManager>.Instance.GetMonsterKills(m_monsterType, m_isDaily);
		}
		return Singleton<SessionManager>.Instance.GetTotalMonsterKills(m_isDaily);
	}
}
