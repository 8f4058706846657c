/*
 * Reports progress for CARD_IMBUE achievements from SessionManager, choosing by m_isImbueLevel.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementCardImbue : AchievementBase
{
	public bool m_isImbueLevel;

	public AchievementCardImbue()
	{
		m_achievementType = ACHIEVEMENT_TYPE.CARD_IMBUE;
	}

	protected override int GetCurrentProgress()
	{
		// The highest imbue level when the flag is set, otherwise the number of imbues.
		if (m_isImbueLevel)
		{
			return Singleton<SessionManager>.Instance.GetTopCardImbueLevel(m_isDaily);
		}
		return Singleton<SessionManager>.Instance.GetCardImbue(m_isDaily);
	}
}
