/*
 * Holds one power card's identity, level, stats, imbued spark counts and up to three rune slots,
 * and converts it to and from a semicolon-separated string. The string constructor reads the same
 * four sections that GetSerializedString writes: header, stats, sparks and runes. While parsing,
 * spark counts are applied to the matching stats and, through SetRuneData, rune bonuses are folded
 * into each stat's rune percent. Mana cost combines the cost looked up in PowerInfo, an optional
 * passive reduction and a reduction accumulated on the card. Static factories hand out comparers
 * for sorting card lists, and each comparer uses the collected index as its last key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class PowerCardData : System.IComparable<PowerCardData>
{
	/// <summary>
	/// Key passed to PowerFactory.GetPowerInfo to find the base mana cost, and the primary key of
	/// the power comparers.
	/// </summary>
	public ObscuredInt m_powerIndex;
	/// <summary>
	/// Balance lookups are always passed m_level+1, so the evolve check, for example, is true when
	/// m_level is one less than m_evolveLevel.
	/// </summary>
	public ObscuredInt m_level;
	public POWER_CARD_COLOR m_color;
	public POWER_CARD_RARITY m_rarity;
	public CARD_STATE m_cardState;

	/// <summary>
	/// Lookups return the first entry of a given type, and spark and rune totals are written into
	/// every entry whose type matches.
	/// </summary>
	public List<CardStatData> m_statList;
	/// <summary>
	/// Written for an empty rune slot when serializing and recognized when parsing, so slot
	/// positions stay aligned.
	/// </summary>
	private const string EMPTY_RUNE = "0";

	#region Card Status
	/// <summary>
	/// Final tie-break of every comparer and the only key of the date comparers.
	/// </summary>
	public int m_collectedIndex;
	/// <summary>
	/// A negative value means no passive; the default constructor sets -1, and HasCardPassive tests
	/// for &gt;= 0.
	/// </summary>
	public ObscuredInt m_cardPassiveIndex;
	public ObscuredInt m_cardPassiveValue;
	/// <summary>
	/// Count per SUPREME_SPARK_TYPE, indexed by the enum value; the default and string constructors
	/// create seven slots.
	/// </summary>
	public int[] m_imbueSparks;

	/// <summary>
	/// Null until the card is evolved, otherwise three slots of which some may be null.
	/// GetIsCardEvolved reports this null state, and it also decides whether a rune section is
	/// serialized.
	/// </summary>
	RuneData[] m_runes;
	/// <summary>
	/// Built by InitCardPassive, which GetManaCost calls; null until then.
	/// </summary>
	CardPassive m_cardPassive;
	/// <summary>
	/// Extra reduction subtracted in GetManaCost; IncreaseManaReduction adds to it,
	/// SetManaReduction replaces it and Reset clears it.
	/// </summary>
	int m_manaReduction;
	int m_cardIndex;
	string m_parseData;
	string m_userId;
	bool m_isGuildCard;
	#endregion

	public PowerCardData()
	{
		this.m_powerIndex = 0;
		this.m_level = 0;
		this.m_color = POWER_CARD_COLOR.BLUE;
		this.m_rarity = POWER_CARD_RARITY.COMMON;
		this.m_cardState = CARD_STATE.VIEWED;
		this.m_statList = new List<CardStatData>();

		this.m_collectedIndex = 0;
		this.m_manaReduction = 0;
		this.m_cardPassive = null;
		// Stays -1 until SetCardIndex assigns a value.
		this.m_cardIndex = -1;
		this.m_cardPassiveIndex = -1;
		this.m_cardPassiveValue = -1;

		this.m_parseData = null;

		this.m_runes = null;
		this.m_imbueSparks = new int[7];
	}

	/// <summary>
	/// Stats are copied entry by entry and sparks element by element. The passive object is shared
	/// with the source, and the rune array is a shallow clone, so the RuneData objects are shared
	/// too. User id, guild flag and mana reduction are not copied, so the copy starts with null,
	/// false and 0.
	/// </summary>
	public PowerCardData(PowerCardData data)
	{
		this.m_powerIndex = data.m_powerIndex;
		this.m_level = data.m_level;
		this.m_color = data.m_color;
		this.m_rarity = data.m_rarity;
		this.m_cardState = data.m_cardState;
		this.m_statList = data.m_statList.ConvertAll(s => new CardStatData(s));
		this.m_cardIndex = data.m_cardIndex;

		this.m_collectedIndex = data.m_collectedIndex;

		this.m_cardPassiveIndex = data.m_cardPassiveIndex;
		this.m_cardPassiveValue = data.m_cardPassiveValue;
		this.m_cardPassive = data.m_cardPassive;
		this.m_runes = data.m_runes != null ? (RuneData[])data.m_runes.Clone() : null;

		this.m_imbueSparks = new int[data.m_imbueSparks.Length];
		for(int i=0; i<data.m_imbueSparks.Length; i++)
		{
			this.m_imbueSparks[i] = data.m_imbueSparks[i];
		}

		this.m_parseData = null;
	}

	/// <summary>
	/// Expects 'power,level,color,rarity,state,collected,passiveIndex,passiveValue', optionally
	/// followed by ';'-separated stat, spark and rune sections. For example
	/// '5,2,1,0,3,17,-1,-1;0:100;0:1' gives power 5, level 2, no passive, one stat of type 0 with
	/// base 100 and one spark of type 0. A header with fewer than eight values throws
	/// IndexOutOfRangeException.
	/// </summary>
	public PowerCardData(string str)
	{
		string[] strArray = str.Split(';');
		string[] strInfo = strArray[0].Split(',');

		this.m_powerIndex = System.Convert.ToInt32(strInfo[0]);
		this.m_level = System.Convert.ToInt32(strInfo[1]);
		this.m_color = (POWER_CARD_COLOR)System.Convert.ToInt32(strInfo[2]);
		this.m_rarity = (POWER_CARD_RARITY)System.Convert.ToInt32(strInfo[3]);
		this.m_cardState = (CARD_STATE)System.Convert.ToInt32(strInfo[4]);
		this.m_collectedIndex = System.Convert.ToInt32(strInfo[5]);
		this.m_cardPassiveIndex = System.Convert.ToInt32(strInfo[6]);
		this.m_cardPassiveValue = System.Convert.ToInt32(strInfo[7]);
		// Capacity 1 is only the starting size; the list grows with each parsed stat.
		this.m_statList = new List<CardStatData>(1);

		if(strArray.Length > 1)
		{
			string[] statInfo = strArray[1].Split(',');
			for(int i=0; i<statInfo.Length; i++)
			{
				CardStatData stat = new CardStatData();

				// Each entry is 'type:baseValue'. Rune percent and supreme count are not stored
				// here; the spark and rune sections below rebuild them.
				string[] statValueInfo = statInfo[i].Split(':');
				stat.SetStatType((CARD_STAT_TYPE)System.Convert.ToInt32(statValueInfo[0]));
				stat.SetBaseValue(System.Convert.ToInt32(statValueInfo[1]));

				this.m_statList.Add(stat);
			}
		}

		this.m_imbueSparks = new int[7];
		// GetSerializedString always writes this section, even when it is empty. An empty section
		// splits into one empty entry, which the length check below skips.
		if(strArray.Length > 2)
		{
			int totalSpark = 0;
			string[] sparkInfo = strArray[2].Split(',');
			for(int i=0; i<sparkInfo.Length; i++)
			{
				string[] typeInfo = sparkInfo[i].Split(':');
				if(typeInfo.Length == 2)
				{
					SUPREME_SPARK_TYPE type = (SUPREME_SPARK_TYPE)System.Convert.ToInt32(typeInfo[0]);
					int count = System.Convert.ToInt32(typeInfo[1]);

					// The count is pushed into every stat whose type matches the stat type mapped
					// from the spark, with false as the second argument.
					CARD_STAT_TYPE statType = GameUtils.GetStatTypeBySupremeType(type);
					for(int j = 0; j < m_statList.Count; j++) 
					{
						if(m_statList[j].GetStatType() == statType)
						{
							m_statList[j].SetSupremeCount(count, false);
						}
					}

					this.m_imbueSparks[(int)type] = count;
					totalSpark += count;
				}
			}

			// When the total exceeds the cap for this level, every spark count and every stat
			// supreme count is set to zero rather than trimmed. For example, with a cap of 3,
			// sparks of 2 and 2 total 4 and both are cleared.
			if(totalSpark > Global.CardBalanceData.GetMaxImbueCount(this.m_level+1))
			{
				for(int i = 0; i < m_imbueSparks.Length; i++) 
				{
					this.m_imbueSparks[i] = 0;
					
					CARD_STAT_TYPE statType = GameUtils.GetStatTypeBySupremeType((SUPREME_SPARK_TYPE)i);
					for(int j = 0; j < m_statList.Count; j++) 
					{
						if(m_statList[j].GetStatType() == statType)
						{
							m_statList[j].SetSupremeCount(0, false);
						}
					}
				}
			}
		}

		if(strArray.Length > 3)
		{
			// Always three slots, whatever the number of '/' entries. Each non-empty entry goes
			// through SetRuneData, so rune percents are recomputed from the slots filled so far.
			this.m_runes = new RuneData[3];
			string[] runeInfo = strArray[3].Split('/');
			for(int i=0; i<runeInfo.Length; i++)
			{
				if(runeInfo[i] != EMPTY_RUNE)
				{
					RuneData data = new RuneData(runeInfo[i]);
					this.SetRuneData(data, i);
				}
				else
				{
					m_runes[i] = null;
				}
			}
		}
		else
		{
			// No rune section means the card is not evolved.
			m_runes = null;
		}

		this.m_parseData = null;
	}

	/// <summary>
	/// Overwrites only the level, the stats (as new copies) and the sparks; identity, color,
	/// rarity, passive and runes keep their values. The spark loop runs over this card's array, so
	/// the source array must be at least as long.
	/// </summary>
	public void CopyCardStats(PowerCardData card)
	{
		this.m_level = card.m_level;
		
		this.m_statList.Clear();
		for(int i=0; i<card.m_statList.Count; i++)
		{
			CardStatData data = new CardStatData(card.m_statList[i]);
			this.m_statList.Add(data);
		}

		for(int i = 0; i < this.m_imbueSparks.Length; i++) 
		{
			this.m_imbueSparks[i] = card.m_imbueSparks[i];
		}
	}

	/// <summary>
	/// Example: power 5, level 2, color 1, rarity 0, state 3, collected 17, no passive, stats 0:100
	/// and 2:40, two sparks of type 4 and no runes gives '5,2,1,0,3,17,-1,-1;0:100,2:40;4:2'.
	/// </summary>
	public string GetSerializedString()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder(256);

		sb.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7};", this.m_powerIndex, this.m_level, (int)this.m_color, (int)this.m_rarity, (int)this.m_cardState, this.m_collectedIndex, this.m_cardPassiveIndex, this.m_cardPassiveValue);

		for(int i=0; i<m_statList.Count; i++)
		{
			// The last stat gets no trailing comma, so the parser never sees an empty stat entry.
			if(i < m_statList.Count-1)
			{
				sb.AppendFormat("{0}:{1},", (int)m_statList[i].GetStatType(), m_statList[i].GetBaseValue());
			}
			else
			{
				sb.AppendFormat("{0}:{1}", (int)m_statList[i].GetStatType(), m_statList[i].GetBaseValue());
			}
		}

		// Imbue sparks
		sb.Append(";");

		// Only positive counts are written, as 'typeIndex:count' joined by commas. Zero counts
		// need no entry because a parsed array starts at zero.
		bool hasImbue = false;
		for(int i=0; i<this.m_imbueSparks.Length; i++)
		{
			if(this.m_imbueSparks[i] > 0)
			{
				if(hasImbue)
					sb.AppendFormat(",{0}:{1}", i, this.m_imbueSparks[i]);
				else
					sb.AppendFormat("{0}:{1}", i, this.m_imbueSparks[i]);

				hasImbue = true;
			}
		}

		// Rune data
		if(m_runes != null)
		{
			// Empty slots are written as EMPTY_RUNE and slots are joined by '/', so the parser
			// puts each rune back at its position.
			sb.Append(";");
			for(int i=0; i<m_runes.Length; i++)
			{
				string runeString = EMPTY_RUNE;
				if(m_runes[i] != null)
				{
					runeString = m_runes[i].GetSerializedString();
				}

				if(i != m_runes.Length - 1)
				{
					sb.AppendFormat("{0}/", runeString);
				}
				else
				{
					sb.AppendFormat("{0}", runeString);
				}
			}
		}

		return sb.ToString();
	}

	/// <summary>
	/// Clears only the accumulated mana reduction; all other state is kept.
	/// </summary>
	public void Reset()
	{
		this.m_manaReduction = 0;	
	}

	public void SetParseData(string data)
	{
		this.m_parseData = data;
	}

	public bool GetIsCardEvolved()
	{
		return m_runes != null;
	}

	public RuneData[] Runes
	{
		get { return m_runes; }
	}

	public string GetUserId()
	{
		return this.m_userId;
	}

	public bool GetIsGuildCard()
	{
		return this.m_isGuildCard;
	}

	public string GetParseData()
	{
		return this.m_parseData;
	}

	/// <summary>
	/// Starts from the PowerInfo cost, subtracts the passive value when the passive is a
	/// single-card mana reduction, then subtracts m_manaReduction. For example, cost 5, passive
	/// value 1 and reduction 2 give 2. Without PowerInfo the result is just -m_manaReduction, and
	/// no lower bound is applied.
	/// </summary>
	public int GetManaCost()
	{
		int powerCost = 0;
		PowerInfo info = GetPowerInfo();

		if(info != null)
		{
			powerCost = info.m_manaCost;

			if(m_cardPassiveIndex >= 0)
			{
				// Rebuilds the passive on every call, which also replaces m_cardPassive.
				InitCardPassive();
				if(m_cardPassive.m_passiveType == CARD_PASSIVE_TYPE.REDUCE_MANA_SINGLE)
				{
					powerCost -= m_cardPassive.GetPassiveValue();
				}
			}
		}
		
		return (powerCost-m_manaReduction);
	}

	public PowerInfo GetPowerInfo()
	{
		return PowerFactory.GetPowerInfo(m_powerIndex);
	}

	public bool HasCardPassive()
	{
		return m_cardPassiveIndex >= 0;
	}

	public bool HasCardStatType(CARD_STAT_TYPE type)
	{
		for(int i=0; i<m_statList.Count; i++)
		{
			if(m_statList[i].GetStatType() == type)
				return true;
		}

		return false;
	}

	public string GetCardPassiveDescription()
	{
		if(m_cardPassiveIndex >= 0)
		{
			return CardPassiveFactory.GetCardPassiveDescription(m_cardPassiveIndex, m_cardPassiveValue);
		}

		return null;
	}

	/// <summary>
	/// Creates a new CardPassive from the factory entry, sets this card's value on it and stores it
	/// in m_cardPassive. Without a passive it returns null and leaves m_cardPassive as it was.
	/// </summary>
	public CardPassive InitCardPassive()
	{
		if(m_cardPassiveIndex >= 0)
		{
			CardPassive passive = new CardPassive(CardPassiveFactory.GetCardPassive(m_cardPassiveIndex));
			passive.SetPassiveValue(m_cardPassiveValue);
			m_cardPassive = passive;

			return passive;
		}

		return null;
	}

	public void IncreaseManaReduction(int cost)
	{
		m_manaReduction += cost;
	}

	public void SetManaReduction(int cost)
	{
		m_manaReduction = cost;
	}

	public CardPassive GetCardPassive()
	{
		return m_cardPassive;
	}

	/// <summary>
	/// Returns the first stat of that type, or null if the card has none.
	/// </summary>
	public CardStatData GetCardStatData(CARD_STAT_TYPE type)
	{
		for(int i=0; i<m_statList.Count; i++)
		{
			if(m_statList[i].GetStatType() == type)
			{
				return m_statList[i];
			}
		}

		return null;
	}

	public void SetIsGuildCard(bool value)
	{
		this.m_isGuildCard = value;
	}

	public void SetUserId(string userId)
	{
		this.m_userId = userId;
	}

	public void SetCardIndex(int index)
	{
		this.m_cardIndex = index;
	}

	public int GetCardIndex()
	{
		return m_cardIndex;
	}

	/// <summary>
	/// Asks the player singleton, so the answer depends on that player's current equipment, not
	/// only on this object.
	/// </summary>
	public bool GetIsEquipped()
	{
		return Singleton<UserPlayer>.Instance.IsCardEquipped(this);
	}

	/// <summary>
	/// These level checks compare m_level+1 with balance values: the equality checks hold only at
	/// that exact level, while the exceeded check also holds above it.
	/// </summary>
	public bool GetIsEvolveLevel()
	{
		return (int)m_level+1 == Global.CardBalanceData.m_evolveLevel;
	}

	public bool GetIsExceededLevel20()
	{
		return (int)m_level+1 >= Global.CardBalanceData.m_evolveLevel;
	}

	public bool GetIsMaxLevel()
	{
		return (int)m_level+1 == Global.CardBalanceData.m_maxCardUpgrade;
	}

	/// <summary>
	/// True once the summed spark counts reach the cap for m_level+1.
	/// </summary>
	public bool GetIsMaxImbue()
	{
		return GetImbueCount() >= GetMaxImbueCount();
	}

	public int GetMaxImbueCount()
	{
		return Global.CardBalanceData.GetMaxImbueCount(m_level+1);
	}

	public int GetImbueCount()
	{
		int sum = 0;
		for(int i=0; i<m_imbueSparks.Length; i++)
		{
			sum += m_imbueSparks[i];
		}

		return sum;
	}

	public int GetSupremeSparkCount(SUPREME_SPARK_TYPE type)
	{
		return m_imbueSparks[(int)type];
	}

	/// <summary>
	/// Only the counter changes; neither the cap nor the supreme count of the matching stat is
	/// touched.
	/// </summary>
	public void AddSupremeSpark(SUPREME_SPARK_TYPE type)
	{
		m_imbueSparks[(int)type]++;
	}

	/// <summary>
	/// Creates the three slots on first use, puts the rune in the first empty slot and returns that
	/// slot's index; slots [rune, null, null] give 1. When all slots are full it logs a warning and
	/// returns -1.
	/// </summary>
	public int EvolveCard(RuneData runeData)
	{
		if(m_runes == null)
		{
			m_runes = new RuneData[3];
		}

		int index = -1;
		for(int i=0; i<m_runes.Length; i++)
		{
			if(m_runes[i] == null)
			{
				index = i;
				break;
			}
		}

		if(index >= 0)
		{
			SetRuneData(runeData, index);
		}
		else
		{
			Debug.LogWarning("This card cannot be evolved!");
		}

		return index;
	}

	/// <summary>
	/// Stores the rune, then recomputes each stat's rune percent from scratch by summing every
	/// rune's values per stat type across all slots. For example, runes giving type 3 +10 and +5
	/// set that stat to 15, and totals of zero or below set 0. Stat type values must be below 14 to
	/// index the totals array. When m_runes is null it only logs.
	/// </summary>
	public void SetRuneData(RuneData rune, int index)
	{
		if(m_runes != null)
		{
			m_runes[index] = rune; 

			int[] increasePercent = new int[14];
			
			for(int i=0; i<m_runes.Length; i++)
			{
				if(m_runes[i] != null)
				{
					for(int j=0; j<m_runes[i].m_statList.Count; j++)
					{
						int type = (int)m_runes[i].m_statList[j];
						increasePercent[type] += m_runes[i].m_valueList[j];
					}
				}
			}

			for(int i=0; i<m_statList.Count; i++)
			{
				int type = (int)m_statList[i].GetStatType();
				if(increasePercent[type] > 0)
				{
					m_statList[i].SetRunePercent(increasePercent[type]);
				}
				else
				{
					m_statList[i].SetRunePercent(0);
				}
			}
		}
		else
		{
			Debug.LogWarning("Runes is NULL!");
		}
	}

	#region IComparable<PowerCardData> Members

	/// <summary>
	/// Returns 0 for every pair, so any ordering comes from the comparers below.
	/// </summary>
	int System.IComparable<PowerCardData>.CompareTo(PowerCardData obj)
	{
		return 0;
	}

	/// <summary>
	/// Each factory returns a new comparer, and only the primary key flips with the direction.
	/// Higher rarity, or higher level in the rarity sorts, still comes first, and an earlier
	/// collected index still leads.
	/// </summary>
	public static IComparer<PowerCardData> SortByColor(bool ascending)
	{
		if (ascending) return new SortByColorAscendingHelper();
		else return new SortByColorDescendingHelper();
	}

	public static IComparer<PowerCardData> SortByPower(bool ascending)
	{
		if (ascending) return new SortByPowerAscendingHelper();
		else return new SortByPowerDescendingHelper();
	}

	public static IComparer<PowerCardData> SortByEnergy(bool ascending)
	{
		if (ascending) return new SortByEnergyAscendingHelper();
		else return new SortByEnergyDescendingHelper();
	}

	public static IComparer<PowerCardData> SortByLevel(bool ascending)
	{
		if (ascending) return new SortByLevelAscendingHelper();
		else return new SortByLevelDesendingHelper();
	}

	public static IComparer<PowerCardData> SortByRarity(bool ascending)
	{
		if (ascending) return new SortByRarityAscendingHelper();
		else return new SortByRarityDescendingHelper();
	}

	public static IComparer<PowerCardData> SortByDate(bool ascending)
	{
		if (ascending) return new SortByDateAscendingHelper();
		else return new SortByDateDescendingHelper();
	}

	public static IComparer<PowerCardData> SortByCommonRules()
	{ 
		return new SortByCommonRulesHelper();
	}

	private class SortByColorAscendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{ 
			if ((int)a.m_color > (int)b.m_color) return 1;
			if ((int)a.m_color < (int)b.m_color) return -1;
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;

			return 0;
		} 
	}

	private class SortByColorDescendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{
			if ((int)a.m_color > (int)b.m_color) return -1;
			if ((int)a.m_color < (int)b.m_color) return 1;
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;

			return 0;
		}
	}

	private class SortByPowerAscendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{ 
			if ((int)a.m_powerIndex > (int)b.m_powerIndex) return 1;
			if ((int)a.m_powerIndex < (int)b.m_powerIndex) return -1;
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;

			return 0;
		} 
	}

	private class SortByPowerDescendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{
			if ((int)a.m_powerIndex > (int)b.m_powerIndex) return -1;
			if ((int)a.m_powerIndex < (int)b.m_powerIndex) return 1;
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;

			return 0;
		}
	}

	private class SortByRarityAscendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{
			if ((int)a.m_rarity > (int)b.m_rarity) return 1;
			if ((int)a.m_rarity < (int)b.m_rarity) return -1;
			if ((int)a.m_level > (int)b.m_level) return -1;
			if ((int)a.m_level < (int)b.m_level) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;
			
			return 0;
		}
	}

	private class SortByRarityDescendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;
			if ((int)a.m_level > (int)b.m_level) return -1;
			if ((int)a.m_level < (int)b.m_level) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;

			return 0;
		}
	}

	/// <summary>
	/// Calls GetManaCost on both cards, which rebuilds each card's passive, so the order also
	/// follows each card's current mana reduction.
	/// </summary>
	private class SortByEnergyAscendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{
			if (a.GetManaCost() > b.GetManaCost()) return 1;
			if (a.GetManaCost() < b.GetManaCost()) return -1;
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;

			return 0;
		}
	}

	private class SortByEnergyDescendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{
			if (a.GetManaCost() > b.GetManaCost()) return -1;
			if (a.GetManaCost() < b.GetManaCost()) return 1;
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;

			return 0;
		}
	}

	private class SortByLevelAscendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{
			if ((int)a.m_level > (int)b.m_level) return 1;
			if ((int)a.m_level < (int)b.m_level) return -1;
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;

			return 0;
		}
	}

	private class SortByLevelDesendingHelper: IComparer<PowerCardData> 
	{
		public int Compare(PowerCardData a, PowerCardData b) 
		{
			if ((int)a.m_level > (int)b.m_level) return -1;
			if ((int)a.m_level < (int)b.m_level) return 1;
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;

			return 0;
		}
	}

	/// <summary>
	/// The only key is the collected index, highest first.
	/// </summary>
	private class SortByDateDescendingHelper: IComparer<PowerCardData>
	{
		public int Compare(PowerCardData a, PowerCardData b)
		{
			if(a.m_collectedIndex < b.m_collectedIndex) return 1;
			if(a.m_collectedIndex > b.m_collectedIndex) return -1;
			
			return 0;
		}
	}
	
	private class SortByDateAscendingHelper: IComparer<PowerCardData>
	{
		public int Compare(PowerCardData a, PowerCardData b)
		{
			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;
			
			return 0;
		}
	}

	/// <summary>
	/// Orders by higher rarity, then higher level, then more imbued sparks, then an earlier
	/// collected index.
	/// </summary>
	private class SortByCommonRulesHelper: IComparer<PowerCardData>
	{
		public int Compare(PowerCardData a, PowerCardData b)
		{
			if ((int)a.m_rarity > (int)b.m_rarity) return -1;
			if ((int)a.m_rarity < (int)b.m_rarity) return 1;
			if ((int)a.m_level > (int)b.m_level) return -1;
			if ((int)a.m_level < (int)b.m_level) return 1;

			if(a.GetImbueCount() > b.GetImbueCount()) return -1;
			if(a.GetImbueCount() < b.GetImbueCount()) return 1;

			if(a.m_collectedIndex < b.m_collectedIndex) return -1;
			if(a.m_collectedIndex > b.m_collectedIndex) return 1;
			
			return 0;
		}
	}

	#endregion IComparable<PowerCardData> Members
}
