/*
 * Stores one card stat: its type, a base value held in an ObscuredInt, a supreme count and a rune
 * percent. GetTotalValue builds the shown value from the base, adding a per-type supreme bonus
 * times the count and then the rune percent on that sum. GetSpriteName maps a stat type to an icon
 * name.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class CardStatData
{	
	private CARD_STAT_TYPE m_statType;
	private ObscuredInt m_value;
	private int m_supremeCount;
	private int m_runePercent;
		
	public CardStatData()
	{
	}

	/// <summary>
	/// Copies through the getters, so the copy receives the base value, not the total.
	/// </summary>
	public CardStatData(CardStatData data)
	{
		m_statType = data.GetStatType();
		m_value = data.GetBaseValue();
		m_supremeCount = data.GetSupremeCount();
		m_runePercent = data.GetRunePercent();
	}
	
	public CardStatData(CARD_STAT_TYPE type, int value, int supremeCount, int runePercent)
	{
		m_statType = type;
		m_value = value;
		m_supremeCount = supremeCount;
		m_runePercent = runePercent;
	}

	public override string ToString()
	{
		return m_statType.ToString() + ": " + m_value.ToString();
	}

	public CARD_STAT_TYPE GetStatType()
	{
		return m_statType;
	}
	
	public int GetBaseValue()
	{
		return m_value;
	}

	/// <summary>
	/// The supreme bonus is added first, then the rune percent applies to that sum, rounded up. For
	/// example, base 100 with a bonus of 5 and count 2 gives 110, and a 15 percent rune gives 110 +
	/// ceil(16.5) = 127. Types mapped to TOTAL skip the bonus.
	/// </summary>
	public int GetTotalValue()
	{
		int total = (int)m_value;

		SUPREME_SPARK_TYPE type = GameUtils.GetSupremeTypeByStatType(m_statType);
		int supremeValue = 0;
		if (type != SUPREME_SPARK_TYPE.TOTAL)
		{
			supremeValue = PowerCardFactory.GetSupremeBonusValue(type) * m_supremeCount;
			total += supremeValue;
		}
		
		if (m_runePercent > 0)
			total += Mathf.CeilToInt(total * m_runePercent / 100f);

		return total;
	}
	
	public int GetSupremeCount()
	{
		return m_supremeCount;
	}

	public int GetRunePercent()
	{
		return m_runePercent;
	}

	public void SetStatType(CARD_STAT_TYPE statType)
	{
		m_statType = statType;
	}

	public void SetBaseValue(int value)
	{
		m_value = value;
	}

	public void SetRunePercent(int value)
	{
		m_runePercent = value;
	}

	/// <summary>
	/// When relative is true the count is added to the current value, so a negative count lowers
	/// it.
	/// </summary>
	public void SetSupremeCount(int count, bool relative = false)
	{
		if (!relative)
			m_supremeCount = count;
		else
			m_supremeCount += count;
	}
	
	/// <summary>
	/// A type not listed here returns an empty string.
	/// </summary>
	static public string GetSpriteName(CARD_STAT_TYPE type)
	{
		string spriteName = string.Empty;

		switch (type)
		{
			case CARD_STAT_TYPE.ARROW_DAMAGE:
				spriteName = "icon_arrow";
				break;
			case CARD_STAT_TYPE.ARROW_PERCENT:
				spriteName = "icon_arrow_percent";
				break;
			case CARD_STAT_TYPE.BASE_DAMAGE:
				spriteName = "icon_melee";
				break;
			case CARD_STAT_TYPE.CRYSTAL_VALUE:
				spriteName = "icon_crystal";
				break;
			case CARD_STAT_TYPE.CRYSTAL_PERCENT:
				spriteName = "icon_crystal_percent";
				break;
			case CARD_STAT_TYPE.ENERGY:
				spriteName = "icon_energy";
				break;
			case CARD_STAT_TYPE.ENERGY_PERCENT:
				spriteName = "icon_energy_percent";
				break;
			case CARD_STAT_TYPE.HP:
				spriteName = "icon_hp";
				break;
			case CARD_STAT_TYPE.HP_PERCENT:
				spriteName = "icon_hp_percent";
				break;
			case CARD_STAT_TYPE.POTION_VALUE:
				spriteName = "icon_potion";
				break;
			case CARD_STAT_TYPE.POTION_PERCENT:
				spriteName = "icon_potion_percent";
				break;
			case CARD_STAT_TYPE.MELEE_PERCENT:
				spriteName = "icon_melee_percent";
				break;
			case CARD_STAT_TYPE.WEAPON_DAMAGE:
				spriteName = "icon_weapon";
				break;
			case CARD_STAT_TYPE.WEAPON_PERCENT:
				spriteName = "icon_weapon_percent";
				break;
		}
		
		return spriteName;
	}
}
