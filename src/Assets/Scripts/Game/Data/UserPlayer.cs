/*
 * Holds one shared player record: the chosen alien, three power card slots and the combat stats
 * derived from them, and rebuilds those stats when the alien or cards change. UpdatePlayerStat
 * starts from the alien's base stat and applies alien passives in two passes. Between those passes
 * it adds each card's flat stat, then gathers card percentages, a same-color card bonus and the
 * late passive values into one stat that it hands to ApplyPercentage. An optional comparison card
 * set previews another loadout: while it is non-null, the paired query methods read it instead of
 * the equipped set, and CreateNewPlayerStat runs the same steps on it. SetAlienData must come
 * before any stat update, since every update reads the alien's base stat.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UserPlayer : Singleton<UserPlayer> 
{
	// Unit Stat
	private PlayerUnitStat m_unitStat;

	// Equipped Power
	private PowerCardData[] m_equippedPowers;

	// Alien Passive Bonus
	private AlienPassiveBonusStat m_bonusStat;

	/// <summary>
	/// When non-null, this set replaces the equipped set in every paired query method below.
	/// </summary>
	private PowerCardData[] m_comparisonPowers;

	/// <summary>
	/// Separate bonus record for the comparison set, so previewing passives does not overwrite the
	/// live m_bonusStat.
	/// </summary>
	private AlienPassiveBonusStat m_compareBonusStat;

	private AlienData m_alienData;

	// ===============================================================
	public UserPlayer()
	{
		// Registers the instance as soon as it is built, so a later construction replaces the
		// shared instance.
		Singleton<UserPlayer>.m_instance = this;

		Reset ();
	}

	public override void Reset ()
	{
		// The alien stays null after a reset, so SetAlienData must run before UpdatePlayerStat,
		// BaseUnitStat or CreateNewPlayerStat.
		m_unitStat = null;
		m_alienData = null;

		m_bonusStat = new AlienPassiveBonusStat ();

		// Three equip slots; SetEquippedPower writes into them by index, and the color and rarity
		// checks treat an empty slot as a failed match.
		m_equippedPowers = new PowerCardData[ 3 ];

		for(int i=0; i<m_equippedPowers.Length; ++i)
		{
			m_equippedPowers[i] = null;
		}

		m_comparisonPowers = null;
		m_compareBonusStat = null;
	}

	public void SetComparisonData( PowerCardData[] powers )
	{
		// Keeps the caller's array reference; passing null leaves comparison mode and clears its
		// bonus record.
		m_comparisonPowers = powers;

		if( m_comparisonPowers != null )
		{
			m_compareBonusStat = new AlienPassiveBonusStat();
		}
		else
		{
			m_compareBonusStat = null;
		}
	}

	/// <summary>
	/// With update false the alien is only stored and the stats keep their old values until
	/// UpdatePlayerStat runs.
	/// </summary>
	public void SetAlienData( AlienData alien, bool update = true )
	{
		m_alienData = alien;

		if( update )
		{
			UpdatePlayerStat();
		}

		Debug.Log("Setting Alien Data: "+alien.m_alienId);
	}

	/// <summary>
	/// Returns true when the alien has a passive and either that passive has no condition or its
	/// condition currently holds; it returns false when there is no passive.
	/// </summary>
	private bool IsAlienPassiveConditionFulfilled()
	{
		bool fulfilled = true;

		if( m_alienData.m_hasPassive )
		{
			if( m_alienData.m_alienPassive.m_hasCondition )
			{
				fulfilled = m_alienData.m_alienPassive.m_condition.IsConditionFulfilled();
			}
		}
		else
		{
			fulfilled = false;
		}

		return fulfilled;
	}

	/// <summary>
	/// isFinalStat picks which passive values this pass handles. Rate-type passives assign straight
	/// to m_bonusStat, so among several of one type the last one wins. ALIEN_STAT values add up in
	/// the returned stat, which stays empty when the condition fails.
	/// </summary>
	private PlayerUnitStat UpdateAlienPassive( bool isFinalStat )
	{
		PlayerUnitStat returnValue = new PlayerUnitStat();

		if( IsAlienPassiveConditionFulfilled() )
		{
			List<AlienPassiveValue> listPassiveValue = m_alienData.m_alienPassive.GetAlienPassiveValues();

			for( int i=0; i<listPassiveValue.Count; ++i)
			{
				// Each passive value belongs to just one of the two passes, according to
				// IsApplyAfterFinalStat.
				if( listPassiveValue[i].IsApplyAfterFinalStat() != isFinalStat )
				{
					continue; //next i
				}

				switch( listPassiveValue[i].m_passiveType)
				{
					case ALIEN_PASSIVE_TYPE.ALIEN_CRITICAL:
					{
						// Targeting all sets both the boss and normal rate, a BOSS target sets
						// only the boss rate, and any other target sets only the normal rate; the
						// cases below follow the same pattern.
						if(listPassiveValue[i].m_targetAll)
						{
							m_bonusStat.CriticalRate = listPassiveValue[i].GetValue();
							m_bonusStat.BossCriticalRate = listPassiveValue[i].GetValue();
						}
						else if( listPassiveValue[i].m_targetType == MONSTER_TYPE.BOSS )
						{
							m_bonusStat.BossCriticalRate = listPassiveValue[i].GetValue();
						}
						else
						{
							m_bonusStat.CriticalRate = listPassiveValue[i].GetValue();
						}
					}
					break;

					case ALIEN_PASSIVE_TYPE.ALIEN_DODGE:
					{
						if(listPassiveValue[i].m_targetAll)
						{
							m_bonusStat.BossDodgeRate = listPassiveValue[i].GetValue();
							m_bonusStat.DodgeRate = listPassiveValue[i].GetValue();
						}
						else if( listPassiveValue[i].m_targetType == MONSTER_TYPE.BOSS )
						{
							m_bonusStat.BossDodgeRate = listPassiveValue[i].GetValue();
						}
						else
						{
							m_bonusStat.DodgeRate = listPassiveValue[i].GetValue();
						}
					}
					break;

					case ALIEN_PASSIVE_TYPE.ALIEN_STAT:
					{
						// Stat types not listed here are ignored. CRYSTAL adds to the mana potion
						// value and POTION to the HP potion value.
						switch( listPassiveValue[i].m_statType )
						{
							case UNIT_STAT_TYPE.ARROW_DAMAGE:
								returnValue.m_arrowDamage += listPassiveValue[i].GetValue();
								break;
								
							case UNIT_STAT_TYPE.CRYSTAL:
								returnValue.m_manaPotionValue += listPassiveValue[i].GetValue();
								break;
								
							case UNIT_STAT_TYPE.HP:
								returnValue.m_hp += listPassiveValue[i].GetValue();
								break;
								
							case UNIT_STAT_TYPE.MANA:
								returnValue.m_mana += listPassiveValue[i].GetValue();
								break;
								
							case UNIT_STAT_TYPE.MELEE_DAMAGE:
								returnValue.m_baseDamage += listPassiveValue[i].GetValue();
								break;
								
							case UNIT_STAT_TYPE.POTION:
								returnValue.m_hpPotionValue += listPassiveValue[i].GetValue();
								break;
								
							case UNIT_STAT_TYPE.WEAPON_DAMAGE:
								returnValue.m_weaponDamage += listPassiveValue[i].GetValue();
								break;					
						}
					}
					break;


					case ALIEN_PASSIVE_TYPE.BONUS_MELEE_DAMAGE:
					{
						if( listPassiveValue[i].m_targetAll )
						{
							m_bonusStat.BossMeleeDamageRate = listPassiveValue[i].GetValue();
							m_bonusStat.MeleeDamageRate = listPassiveValue[i].GetValue();
						}
						else if( listPassiveValue[i].m_targetType == MONSTER_TYPE.BOSS )
						{
							m_bonusStat.BossMeleeDamageRate = listPassiveValue[i].GetValue();
						}
						else
						{
							m_bonusStat.MeleeDamageRate = listPassiveValue[i].GetValue();
						}
					}
					break;

					case ALIEN_PASSIVE_TYPE.BONUS_WEAPON_DAMAGE:
					{
						if( listPassiveValue[i].m_targetAll )
						{
							m_bonusStat.BossWeaponDamageRate = listPassiveValue[i].GetValue();
							m_bonusStat.WeaponDamageRate = listPassiveValue[i].GetValue();
						}
						else if( listPassiveValue[i].m_targetType == MONSTER_TYPE.BOSS )
						{
							m_bonusStat.BossWeaponDamageRate = listPassiveValue[i].GetValue();
						}
						else
						{
							m_bonusStat.WeaponDamageRate = listPassiveValue[i].GetValue();
						}
					}
					break;

					case ALIEN_PASSIVE_TYPE.COIN_DROP:
					{
						if( listPassiveValue[i].m_targetAll )
						{
							m_bonusStat.BossCoinRate = listPassiveValue[i].GetValue();
							m_bonusStat.CoinRate = listPassiveValue[i].GetValue();
						}
						else if( listPassiveValue[i].m_targetType == MONSTER_TYPE.BOSS )
						{
							m_bonusStat.BossCoinRate = listPassiveValue[i].GetValue();
						}
						else
						{
							m_bonusStat.CoinRate = listPassiveValue[i].GetValue();
						}
					}
					break;


					case ALIEN_PASSIVE_TYPE.REDUCE_DAMAGE:
					{
						if( listPassiveValue[i].m_targetAll )
						{
							m_bonusStat.BossArmorRate = listPassiveValue[i].GetValue();
							m_bonusStat.ArmorRate = listPassiveValue[i].GetValue();
						}
						else if( listPassiveValue[i].m_targetType == MONSTER_TYPE.BOSS )
						{
							m_bonusStat.BossArmorRate = listPassiveValue[i].GetValue();
						}
						else
						{
							m_bonusStat.ArmorRate = listPassiveValue[i].GetValue();
						}
					}
					break;

						
					case ALIEN_PASSIVE_TYPE.ROBOT_SKILL_FAIL:
					{
						if( listPassiveValue[i].m_targetAll )
						{
							m_bonusStat.BossRobotSkillFailRate = listPassiveValue[i].GetValue();
							m_bonusStat.RobotSkillFailRate = listPassiveValue[i].GetValue();
						}
						else if( listPassiveValue[i].m_targetType == MONSTER_TYPE.BOSS )
						{
							m_bonusStat.BossRobotSkillFailRate = listPassiveValue[i].GetValue();
						}
						else
						{
							m_bonusStat.RobotSkillFailRate = listPassiveValue[i].GetValue();
						}
					}
					break;
						
					case ALIEN_PASSIVE_TYPE.STAMINA:
					{
						// STAMINA passives only log a warning and change no stat.
						Debug.LogWarning("STAMINA ALIEN PASSIVE not implemented yet!");
					}
					break;


					case ALIEN_PASSIVE_TYPE.SAME_COLOR_CARD_BONUS:
					{
						// This bonus has no boss variant; CalculateCardBonusValue adds it to the
						// base same-color bonus.
						m_bonusStat.SameColorCardBonus = listPassiveValue[i].GetValue();
					}
					break;
				}
			}
		}

		return returnValue;
	}

	public void SetEquippedPower( PowerCardData power, int index )
	{
		// An index outside the array's bounds throws. The slot change is sent to ParseManager, but
		// mana reduction and stats are not recomputed here.
		m_equippedPowers [index] = power;

		ParseManager.Instance.SetEquippedPowers (m_equippedPowers);
	}
		
	public void SetEquippedPowers( PowerCardData[] powers )
	{
		// Adopts the caller's array. Card passives are initialized first because
		// UpdateTotalManaReduction reads them, and stats are rebuilt last.
		m_equippedPowers = powers;

		for(int i=0; i<m_equippedPowers.Length; ++i)
		{
			if( m_equippedPowers[i] != null )
			{
				m_equippedPowers[i].InitCardPassive();
			}
		}

		UpdateTotalManaReduction ();

		UpdatePlayerStat ();
	}

	/// <summary>
	/// Sums the flat REDUCE_MANA_ALL values across all equipped cards and gives the same total to
	/// every card. For example, two cards with 2 and 3 give each card a reduction of 5. Percentage
	/// passives only log a warning and add nothing.
	/// </summary>
	public void UpdateTotalManaReduction()
	{
		int totalReduct = 0;
		
		for( int i=0; i<m_equippedPowers.Length; ++i )
		{
			if( m_equippedPowers[i] != null )
			{
				if( m_equippedPowers[i].HasCardPassive() )
				{
					CardPassive passive = m_equippedPowers[i].GetCardPassive();
					
					if( passive.m_passiveType == CARD_PASSIVE_TYPE.REDUCE_MANA_ALL )
					{
						if( passive.m_isPercentage )
						{
							Debug.LogWarning("REDUCE MANA by PERCENTAGE IS NOT IMPLEMENTED YET");
						}
						else
						{
							totalReduct+=passive.GetPassiveValue();
						}
					}
				}
			}
		}

		for( int i=0; i<m_equippedPowers.Length; ++i )
		{
			if( m_equippedPowers[i] != null )
			{
				m_equippedPowers[i].SetManaReduction( totalReduct );
			}
		}
	}

	public bool IsPowerCardsDifferentRarity()
	{
		// The comparison set, when present, takes priority over the equipped set.
		if( m_comparisonPowers == null )
		{
			return IsPowerCardsDifferentRarity(m_equippedPowers);
		}

		return IsPowerCardsDifferentRarity(m_comparisonPowers);
	}

	/// <summary>
	/// True only when every slot holds a card and no rarity repeats; an empty slot returns false,
	/// and an empty array returns true.
	/// </summary>
	public bool IsPowerCardsDifferentRarity( PowerCardData[] powers )
	{
		List< POWER_CARD_RARITY > usedRarity = new List<POWER_CARD_RARITY> ();
		
		for(int i=0; i<powers.Length; ++i)
		{
			if( powers[i] != null )
			{
				if( usedRarity.IndexOf(powers[i].m_rarity) < 0 )
				{
					usedRarity.Add( powers[i].m_rarity );
				}
				else
				{
					//Duplicate
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		return true;
	}

	public bool IsPowerCardsDifferentColor()
	{
		if( m_comparisonPowers == null )
		{
			return IsPowerCardsDifferentColor(m_equippedPowers);
		}
		
		return IsPowerCardsDifferentColor(m_comparisonPowers);
	}

	/// <summary>
	/// Same rule as the rarity check, applied to card colors.
	/// </summary>
	public bool IsPowerCardsDifferentColor( PowerCardData[] powers )
	{
		List< POWER_CARD_COLOR > usedColor = new List<POWER_CARD_COLOR> ();
		
		for(int i=0; i<powers.Length; ++i)
		{
			if( powers[i] != null )
			{
				if( usedColor.IndexOf(powers[i].m_color) < 0 )
				{
					usedColor.Add( powers[i].m_color );
				}
				else
				{
					//Duplicate
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		
		return true;
	}

	public POWER_CARD_COLOR GetPowerCardsMatchingColor()
	{
		if( m_comparisonPowers == null )
		{
			return GetPowerCardsMatchingColor(m_equippedPowers);
		}
		
		return GetPowerCardsMatchingColor(m_comparisonPowers);
	}

	/// <summary>
	/// TOTAL serves as the no-match result. For example, BLUE, BLUE, RED returns TOTAL at the third
	/// card, and any empty slot returns TOTAL at once.
	/// </summary>
	public POWER_CARD_COLOR GetPowerCardsMatchingColor( PowerCardData[] powers )
	{
		POWER_CARD_COLOR color = POWER_CARD_COLOR.TOTAL;

		for(int i=0; i<powers.Length; ++i)
		{
			if( powers[i] != null )
			{
				if( color == POWER_CARD_COLOR.TOTAL )
				{
					color = powers[i].m_color;
				}
				else
				{
					if( color != powers[i].m_color )
					{
						return POWER_CARD_COLOR.TOTAL;
					}
				}
			}
			else
			{
				return POWER_CARD_COLOR.TOTAL;
			}
		}

		return color;
	}

	public POWER_CARD_RARITY GetPowerCardsMatchingRarity()
	{
		if( m_comparisonPowers == null )
		{
			return GetPowerCardsMatchingRarity(m_equippedPowers);
		}
		
		return GetPowerCardsMatchingRarity(m_comparisonPowers);
	}

	/// <summary>
	/// Same rule as the color match, applied to rarity.
	/// </summary>
	public POWER_CARD_RARITY GetPowerCardsMatchingRarity( PowerCardData[] powers )
	{
		POWER_CARD_RARITY rarity = POWER_CARD_RARITY.TOTAL;
		
		for(int i=0; i<powers.Length; ++i)
		{
			if( powers[i] != null )
			{
				if( rarity == POWER_CARD_RARITY.TOTAL )
				{
					rarity = powers[i].m_rarity;
				}
				else
				{
					if( rarity != powers[i].m_rarity )
					{
						return POWER_CARD_RARITY.TOTAL;
					}
				}
			}
			else
			{
				return POWER_CARD_RARITY.TOTAL;
			}
		}
		
		return rarity;
	}

	public bool IsPowerCardsVoid()
	{
		if( m_comparisonPowers == null )
		{
			return IsPowerCardsVoid(m_equippedPowers);
		}
		
		return IsPowerCardsVoid(m_comparisonPowers);
	}

	/// <summary>
	/// True only when every slot holds a card whose power index is VOID.
	/// </summary>
	public bool IsPowerCardsVoid( PowerCardData[] powers )
	{
		for(int i=0; i<powers.Length; ++i)
		{
			if( powers[i] == null )
			{
				return false;
			}

			if( powers[i].m_powerIndex != (int)POWER_CARD_INDEX.VOID )
			{
				return false;
			}
		}

		return true;
	}

	public int CalculateCardBonusValue( POWER_CARD_COLOR color )
	{
		if( m_comparisonPowers == null )
		{
			// In comparison mode the alien's same-color bonus comes from the comparison bonus
			// record instead.
			return CalculateCardBonusValue(color, m_equippedPowers, m_bonusStat.SameColorCardBonus);
		}
		
		return CalculateCardBonusValue(color, m_comparisonPowers, m_compareBonusStat.SameColorCardBonus);
	}

	private int CalculateCardBonusValue( POWER_CARD_COLOR color, PowerCardData[] powers, int bonus )
	{
		// Total bonus is the balance table's value for the color plus the alien's same-color
		// bonus.
		int baseBonus = Global.CardBalanceData.GetCardBonusValue (color);
		
		return baseBonus + bonus;
	}

	private PlayerUnitStat GetEquippedCardsBonus()
	{
		PlayerUnitStat stat = new PlayerUnitStat ();
		
		// Uses the public overload, so the comparison set is checked whenever it is non-null.
		POWER_CARD_COLOR color = GetPowerCardsMatchingColor();
		
		if( color != POWER_CARD_COLOR.TOTAL )
		{
			int value = CalculateCardBonusValue(color);
			
			// Blue adds mana, green weapon damage, purple base damage, red HP and yellow arrow
			// damage; the value goes into the percentage stat built by the caller.
			switch( color )
			{
			case POWER_CARD_COLOR.BLUE:
				stat.m_mana += value;
				break;
				
			case POWER_CARD_COLOR.GREEN:
				stat.m_weaponDamage += value;
				break;
				
			case POWER_CARD_COLOR.PURPLE:
				stat.m_baseDamage += value;
				break;
				
			case POWER_CARD_COLOR.RED:
				stat.m_hp += value;
				break;
				
			case POWER_CARD_COLOR.YELLOW:
				stat.m_arrowDamage += value;
				break;
			}
		}
		
		return stat;
	}

	public void UpdatePlayerStat()
	{
		// Cleared first because passives only assign the rates that apply, so stale rates from an
		// earlier alien would otherwise remain.
		m_bonusStat.Reset ();

		m_unitStat = new PlayerUnitStat (m_alienData.m_baseStat);

		// The returned stat from this early pass is discarded, so only its rate changes on
		// m_bonusStat take effect.
		UpdateAlienPassive (false);

		PlayerUnitStat stat = new PlayerUnitStat ();

		for(int i=0; i<m_equippedPowers.Length; ++i)
		{
			if( m_equippedPowers[i] != null )
			{
				// Flat card stats go straight into the unit stat, while card percentages are
				// gathered separately and applied at the end.
				PlayerUnitStat oneStat = PlayerUnitStat.CreatePlayerUnitStatFromPowerCardData( m_equippedPowers[i] );

				m_unitStat.Add (oneStat);
				
				PlayerUnitStat statPercent = PlayerUnitStat.CreatePlayerUnitStatPercentFromPowerCardData( m_equippedPowers[i] );

				stat.Add( statPercent );
			}
		}

		PlayerUnitStat colorStat = GetEquippedCardsBonus ();

		// Late-pass ALIEN_STAT values join the percentage stat instead of being added as flat
		// values.
		PlayerUnitStat lastStat = UpdateAlienPassive (true);

		stat.Add (colorStat);
		stat.Add (lastStat);

		m_unitStat.ApplyPercentage (stat);
	}

	public bool IsCardEquipped( PowerCardData card )
	{
		for(int i=0; i<m_equippedPowers.Length; ++i)
		{
			if( m_equippedPowers[i] != null )
			{
				// Compares references, so an equal but separate card object does not count as
				// equipped.
				if( m_equippedPowers[i] == card )
				{
					return true;
				}
			}
		}

		return false;
	}

	// =============================================================
	public AlienData AlienData
	{
		get
		{
			return m_alienData;
		}
	}

	public bool IsInventoryExceedsLimit()
	{
		// Reaching the cap exactly does not count as exceeding it.
		return ParseManager.Instance.GetTotalCards() > ParseManager.Instance.GetInventoryCap ();
	}

	public PowerCardData[] ComparisonPowers
	{
		get
		{
			return m_comparisonPowers;
		}
	}

	public PowerCardData[] EquippedPowers
	{
		get
		{
			return m_equippedPowers;
		}
	}

	public PlayerUnitStat BaseUnitStat
	{
		get
		{
			// Returns the alien's unmodified base stat, not the computed m_unitStat.
			return m_alienData.m_baseStat;
		}
	}

	public PlayerUnitStat UnitStat
	{
		get
		{
			return m_unitStat;
		}
	}

	public AlienPassiveBonusStat BonusStat
	{
		get
		{
			return m_bonusStat;
		}
	}

	/// <summary>
	/// Builds a preview stat for the comparison set by the same steps as UpdatePlayerStat. When no
	/// comparison set exists, it returns a stat built only from the base stat.
	/// </summary>
	public PlayerUnitStat CreateNewPlayerStat()
	{
		PlayerUnitStat stat = new PlayerUnitStat (m_alienData.m_baseStat);

		if( m_comparisonPowers != null )
		{
			m_compareBonusStat.Reset();
			AlienPassiveBonusStat savedBonusStat = m_bonusStat;
			// Swapping the record makes UpdateAlienPassive write, and CalculateCardBonusValue
			// read, the comparison bonus while the preview is built.
			m_bonusStat = m_compareBonusStat;
			
			UpdateAlienPassive(false);
			
			PlayerUnitStat statPercent = new PlayerUnitStat();
			
			for(int i=0; i<m_comparisonPowers.Length; ++i)
			{
				if( m_comparisonPowers[i] != null )
				{
					PlayerUnitStat oneStat = PlayerUnitStat.CreatePlayerUnitStatFromPowerCardData( m_comparisonPowers[i] );

					stat.Add (oneStat);
					
					PlayerUnitStat statPercent1 = PlayerUnitStat.CreatePlayerUnitStatPercentFromPowerCardData( m_comparisonPowers[i] );

					statPercent.Add(statPercent1);
				}
			}
			
			PlayerUnitStat colorStat = GetEquippedCardsBonus ();
			
			PlayerUnitStat lastStat = UpdateAlienPassive (true);

			statPercent.Add(colorStat);
			statPercent.Add(lastStat);
			// Restores the live bonus record so previewing leaves the equipped stats' bonuses
			// unchanged.
			m_bonusStat = savedBonusStat;

			stat.ApplyPercentage (statPercent);
		}
		else
		{
			Debug.Log("Comparison Powers is NULL");
		}
		
		return stat;
	}
}
