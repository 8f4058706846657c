/*
 * Reports progress for SPIRIT achievements from SessionManager.
 */
using UnityEngine;

public class AchievementSpirit : AchievementBase 
{
	public bool m_isReceived;

	public AchievementSpirit()
	{
		m_achievementType = ACHIEVEMENT_TYPE.SPIRIT;
	}

	protected override int GetCurrentProgress()
	{
		// Counts spirit received when m_isReceived is set, otherwise spirit sent.
		if (m_isReceived)
		{
			return Singleton<SessionManager>.Instance.GetTotalSpiritReceived(m_isDaily);
		}
		return Singleton<SessionManager>.Instance.GetTotalSpiritSent(m_isDaily);
	}
}
