/*
 * Holds a power's mana cost, index, limited-use flag and tier; PowerCardData.GetManaCost reads the
 * cost as its base value.
 */
using UnityEngine;

[System.Serializable]
public class PowerInfo
{
	public int m_manaCost;
	public int m_powerIndex;
	public bool m_isLimitedUse;
	public POWER_TIER m_powerTier;
		
	public PowerInfo()
	{
		
	}
	
	/// <summary>
	/// The arguments take cost first and the limited-use flag before the index, which differs from
	/// the field order.
	/// </summary>
	public PowerInfo(int cost, bool isLimitedUse, int index, POWER_TIER tier)
	{
		this.m_manaCost = cost;
		this.m_powerIndex = index;
		this.m_isLimitedUse = isLimitedUse;
		this.m_powerTier = tier;
	}
	
	public PowerInfo(PowerInfo info)
	{
		this.m_manaCost = info.m_manaCost;
		this.m_powerIndex = info.m_powerIndex;
		this.m_isLimitedUse = info.m_isLimitedUse;
		this.m_powerTier = info.m_powerTier;
	}
}
