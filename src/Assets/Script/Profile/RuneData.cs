/*
 * Holds a rune as parallel lists of stats and integer values. It converts the rune to and from a
 * comma-separated "stat:value" string, with each stat written as its integer enum value, and maps
 * the first stat to icon sprite names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class RuneData
{
	/// <summary>
	/// Entry i of this list pairs with entry i of m_valueList, and GetSerializedString reads both
	/// lists at each index.
	/// </summary>
	public List<CARD_STAT_TYPE> m_statList;
	public List<int> m_valueList;

	/// <summary>
	/// count only reserves capacity, so both lists start empty.
	/// </summary>
	public RuneData(int count)
	{
		m_statList = new List<CARD_STAT_TYPE>(count);
		m_valueList = new List<int>(count);
	}

	/// <summary>
	/// Example: "2:15,0:8" yields stats 2 and 0 with values 15 and 8. Non-numeric text throws, and
	/// so does an empty string. An entry without ':' also throws, because it has no subSplit[1].
	/// </summary>
	public RuneData(string data)
	{
		string[] split   = data.Split(new char[] { ',' });
		m_statList       = new List<CARD_STAT_TYPE>(split.Length);
		m_valueList      = new List<int>(split.Length);

		for (int i = 0; i < split.Length; i++)
		{
			string[] subSplit = split[i].Split(new char[] { ':' });
			CARD_STAT_TYPE stat = (CARD_STAT_TYPE) Convert.ToInt32(subSplit[0]);
			int value = Convert.ToInt32(subSplit[1]);

			m_statList.Add(stat);
			m_valueList.Add(value);
		}
	}

	public string GetSerializedString()
	{
		StringBuilder builder = new StringBuilder(64);
		for (int i = 0; i < m_statList.Count; i++)
		{
			// No comma follows the last entry, and an empty rune gives an empty string.
			if (i != m_statList.Count - 1)
			{
				builder.AppendFormat("{0}:{1},", (int)m_statList[i], m_valueList[i]);
			}
			else
			{
				builder.AppendFormat("{0}:{1}", (int)m_statList[i], m_valueList[i]);
			}
		}
		return builder.ToString();
	}

	public bool HasCompatibleStat(CARD_STAT_TYPE type)
	{
		return m_statList.IndexOf(type) >= 0;
	}

	/// <summary>
	/// Only the first stat picks the icon. A null or empty list logs a warning and uses the HP
	/// icon.
	/// </summary>
	public string GetIconName()
	{
		if (m_statList != null && m_statList.Count > 0)
		{
			return GetRuneIconName(m_statList[0]);
		}
		else
		{
			Debug.LogWarning("This rune contains no stat!");
			return GetRuneIconName(CARD_STAT_TYPE.HP);
		}
	}

	public string GetMiniIconName()
	{
		if (m_statList != null && m_statList.Count > 0)
		{
			return GetRuneMiniIconName(m_statList[0]);
		}
		else
		{
			Debug.LogWarning("This rune contains no stat!");
			return GetRuneMiniIconName(CARD_STAT_TYPE.HP);
		}
	}

	public static string GetRuneIconName(CARD_STAT_TYPE stat)
	{
		switch (stat)
		{
			case CARD_STAT_TYPE.HP: return "ui_rune_hp";
			case CARD_STAT_TYPE.BASE_DAMAGE: return "ui_rune_atk";
			case CARD_STAT_TYPE.ARROW_DAMAGE: return "ui_rune_arrow";
			case CARD_STAT_TYPE.WEAPON_DAMAGE: return "ui_rune_spore";
			case CARD_STAT_TYPE.ENERGY: return "ui_rune_energy";
		}
		Debug.LogWarning(stat + " doesn't has a RUNE!");
		return string.Empty;
	}

	public static string GetRuneMiniIconName(CARD_STAT_TYPE stat)
	{
		switch (stat)
		{
			case CARD_STAT_TYPE.HP: return "ui_runemini_hp";
			case CARD_STAT_TYPE.BASE_DAMAGE: return "ui_runemini_atk";
			case CARD_STAT_TYPE.ARROW_DAMAGE: return "ui_runemini_arrow";
			case CARD_STAT_TYPE.WEAPON_DAMAGE: return "ui_runemini_pod";
			case CARD_STAT_TYPE.ENERGY: return "ui_runemini_energy";
		}
		Debug.LogWarning(stat + " doesn't has a RUNE!");
		return string.Empty;
	}
}
