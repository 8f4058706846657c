/*
 * Reports progress for MANA achievements from SessionManager when m_isManaDepleted is set.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementMana : AchievementBase 
{
	public bool m_isManaDepleted;

	public AchievementMana()
	{
		m_achievementType = ACHIEVEMENT_TYPE.MANA;
	}

	protected override int GetCurrentProgress()
	{
		if (m_isManaDepleted)
		{
			// The depleted value is used directly as an integer count.
			return Singleton<SessionManager>.Instance.GetIsManaDepleted(m_isDaily);
		}
		Debug.LogWarning("Achievement Not Mana Depleted Not implemented yet!");
		return 0;
	}
}
