/*
 * CardPassive combines a passive's configuration (type, stat, tile, turn count, per-level value
 * ranges and an optional condition) with runtime state: a rolled value, an added value, a turn
 * counter and a triggered flag. CardPassiveData finds a level index from inclusive player-level
 * ranges. GetRandomPassiveValue uses that index to roll a value from the matching range.
 * CalculateTotalValues then sums the rolled values across a list of passives.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[System.Serializable]
public class CardPassive
{
	public int m_passiveIndex;
	public CARD_PASSIVE_TYPE m_passiveType;
	public UNIT_STAT_TYPE m_statType;
	public TILE_TYPE m_tileType;
	public int m_turns;
	public List<CardPassiveValue> m_values;
	
	public bool m_hasCondition;
	public bool m_isPercentage;
	public ConditionBase m_condition;
	
	private int m_passiveValue;
	private int m_addedValue;
	private int m_currentTurn;
	private bool m_isTriggered;

	public CardPassive()
	{
		m_turns = 0;
		m_values = new List<CardPassiveValue>();
		m_hasCondition = false;
		m_condition = null;
		m_isTriggered = false;
	}

	/// <summary>
	/// Copies configuration but not runtime state, which starts at its defaults. m_values ends up
	/// as the same list object as the source's. The condition is rebuilt through
	/// ConditionBase.CreateCondition and CopyFrom.
	/// </summary>
	public CardPassive(CardPassive passive)
	{
		m_passiveType = passive.m_passiveType;
		m_passiveIndex = passive.m_passiveIndex;
		m_statType = passive.m_statType;
		m_tileType = passive.m_tileType;
		m_turns = passive.m_turns;
		m_values = passive.m_values;
		m_hasCondition = passive.m_hasCondition;
		m_isPercentage = passive.m_isPercentage;

		if (passive.m_condition != null)
		{
			m_condition = ConditionBase.CreateCondition(passive.m_condition.m_conditionType);
			m_condition.CopyFrom(passive.m_condition);
		}
		else
			m_condition = null;
	}

	public bool IsRepeatable()
	{
		if (m_condition != null)
			return m_condition.IsRepeatable();

		return false;
	}
	
	public void SetAddedValue(int value)
	{
		m_addedValue = value;
	}

	public void SetPassiveValue(int value)
	{
		m_passiveValue = value;
	}
	
	public void ResetTurns()
	{
		m_currentTurn = 0;
	}

	public void SetIsTriggered(bool value)
	{
		m_isTriggered = value;
	}
	
	/// <summary>
	/// The post-increment compares the old counter. With m_turns 2 and a fresh counter, calls
	/// return false, false, true, and false after that, because the counter keeps rising until
	/// ResetTurns.
	/// </summary>
	public bool IncreaseTurns()
	{
		if (m_currentTurn++ == m_turns)
			return true;

		return false;
	}

	public bool GetIsTriggered()
	{
		return m_isTriggered;
	}
	
	public int GetAddedValue()
	{
		return m_addedValue;
	}
	
	public int GetPassiveValue()
	{
		return m_passiveValue;
	}

	/// <summary>
	/// Picks a step within [min,max]. For example, min 10, max 20 and increment 5 give range 2 and
	/// one of 10, 15 or 20. An increment of zero or less logs a message and returns 0.
	/// </summary>
	public int GetRandomPassiveValue(int levelIndex)
	{
		int val = 0;
		CardPassiveValue value = m_values[levelIndex];
		if (value.m_increment > 0)
		{
			int range = (value.m_max - value.m_min) / value.m_increment;
			int choice = UnityEngine.Random.Range(0, range + 1);
			val = value.m_min + (choice * value.m_increment);
		}
		else
			Debug.Log("Cannot be divided by 0");

		return val;
	}

	/// <summary>
	/// Both kinds of passive go into one sum; isPercentage becomes true when at least one passive
	/// is a percentage.
	/// </summary>
	static public void CalculateTotalValues(List<CardPassive> passiveList, out int value, out bool isPercentage)
	{
		isPercentage = false;
		value = 0;
		for (int i = 0; i < passiveList.Count; ++i)
		{
			if (passiveList[i].m_isPercentage)
			{
				isPercentage = true;
				value += passiveList[i].GetPassiveValue();
			}
			else
				value += passiveList[i].GetPassiveValue();
		}
	}
}

[System.Serializable]
public class CardPassiveData
{
	public List<CardPassive> m_passiveList;
	public List<Vector2> m_levelRange;

	public CardPassiveData()
	{
		m_passiveList = new List<CardPassive>();
		m_levelRange = new List<Vector2>();
	}

	/// <summary>
	/// Returns the first range that contains the level, with both bounds inclusive after truncation
	/// to int. When nothing matches it logs an error and falls back to index 0.
	/// </summary>
	public int GetLevelIndex(int playerLevel)
	{
		for (int i = 0; i < m_levelRange.Count; ++i)
		{
			if (playerLevel >= (int)m_levelRange[i].x && playerLevel <= (int)m_levelRange[i].y)
				return i;
		}

		Debug.LogError(playerLevel + " out of range");
		return 0;
	}
	
	public int GetRandomPassiveIndex()
	{
		return UnityEngine.Random.Range(0, m_passiveList.Count);
	}
}
