/*
 * Reports progress for POWER_CARDS achievements by choosing one SessionManager power card counter.
 */
using UnityEngine;

public class AchievementPowerCard : AchievementBase
{
	public bool m_isSpecificColor;
	public bool m_isDifferentColor;
	public bool m_isSpecificRarity;
	public bool m_isDifferentRarity;
	public bool m_isDifferentPower;
	public POWER_CARD_COLOR m_color;
	public POWER_CARD_RARITY m_rarity;

	public AchievementPowerCard()
	{
		m_achievementType = ACHIEVEMENT_TYPE.POWER_CARDS;
	}

	protected override int GetCurrentProgress()
	{
		// The flags are tested in order, color, then rarity, then different power, and the first
		// one set wins. None of the calls passes m_isDaily, so daily and quest entries read the
		// same counts; only the specific color and specific rarity counters take a parameter.
		if (m_isSpecificColor)
		{
			return Singleton<SessionManager>.Instance.GetPowerCardsColor(m_color);
		}
		else if (m_isDifferentColor)
		{
			return Singleton<SessionManager>.Instance.GetPowerCardsDifferentColor();
		}
		else if (m_isSpecificRarity)
		{
			return Singleton<SessionManager>.Instance.GetPowerCardsRarity(m_rarity);
		}
		else if (m_isDifferentRarity)
		{
			return Singleton<SessionManager>.Instance.GetPowerCardsDifferentRarity();
		}
		else if (m_isDifferentPower)
		{
			return Singleton<SessionManager>.Instance.GetPowerCardsDifferentPower();
		}
		return Singleton<SessionManager>.Instance.GetPowerCards();
	}
}
