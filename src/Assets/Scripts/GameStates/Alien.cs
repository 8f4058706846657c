/*
 * Runs the player's alien game piece: it loads its stats, equipped card passives and bonus rates
 * from the player singleton, and then changes damage, mana and visuals as the game calls into it.
 * Incoming melee and weapon hits pass through a chain in order: power suit, dodge, armor and the
 * active power shell, and only then the base damage code. Temporary effects are applied and undone
 * by matching calls in pairs: passives through AddActiveCardPassive and RemoveActiveCardPassive,
 * alien powers through SetAlienPower and ClearAlienPower, and shells through status effects. Each
 * of these pairs relies on a stored delta so that the removal subtracts exactly what was added.
 * HP, mana and death changes are reported through the events, and the bars and labels are redrawn
 * alongside them.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class Alien : TileUnit {

	/// <summary>
	/// Length in seconds of the HP and mana bar clip tweens in UpdateHPLabel and UpdateManaLabel.
	/// </summary>
	private const float BAR_DURATION = 0.15f;

	public delegate void AlienDelegate();
	public delegate void HPManaDelegate( int mana, bool recover );
	public event HPManaDelegate ManaUpdatedCallback;
	public event HPManaDelegate HPUpdatedCallback;
	public event AlienDelegate AlienDiedCallback;

	// View
	public tk2dClippedSprite m_manaBar;
	public tk2dTextMesh m_extraAtkLabel;
	public NumberLabelEffect m_hpLabel;
	public NumberLabelEffect m_manaLabel;
	public tk2dTextMesh m_weaponLabel;
	public tk2dTextMesh m_arrowLabel;
	public tk2dTextMesh m_potionLabel;
    public tk2dTextMesh m_crystalLabel;
    public tk2dSprite m_highlight;
	public AlienTrailEffect m_trail;
	public AlienSuitEffect m_alienSuit;
	public AlienPowerSelectEffect m_powerSelect;

	// Data
	public MinMax m_mana;
	/// <summary>
	/// Increased only by animated GainBonusDamage calls, and set back to zero by ResetDamage.
	/// </summary>
	public int m_bonusCount;	// For Passive Skill Count
    
	/// <summary>
	/// Added on top of the base Damage property, and cleared by ResetDamage.
	/// </summary>
	private int m_bonusDamage;
	private int m_weaponDamage;
	private int m_arrowDamage;
	private int m_bonusWeaponDamage;
	private AlienPassiveBonusStat m_bonusStat;
	private bool m_isClone;
	private bool m_isInvisible;
	/// <summary>
	/// Number of melee or weapon hits the suit can still absorb; zero means no suit is active.
	/// </summary>
	private int m_powerSuitValue;

	// Alien Power Skill
	private AlienPowerAtt m_alienPower;
	/// <summary>
	/// The extra damage granted by DOUBLE_DAMAGE, kept so that ClearAlienPower can subtract exactly
	/// that amount.
	/// </summary>
	private int m_doubleDamageValue;

	// Alien Power Sheel
	protected POWER_SHELL_TYPE m_powerShell;

	// Sprite
	private tk2dSprite m_effectSprite;
	private tk2dSprite m_shellSprite;

	// Obstacle FX
	private ParticleSystem m_alienParticle;

	// Passive Skill
	private List<CardPassive> m_passiveList;
	private List<CardPassive> m_activePassiveList;
	/// <summary>
	/// Passives added with isTemporary set; ResetDamage removes them from the active list and then
	/// empties this list.
	/// </summary>
	private List<CardPassive> m_tempPassiveList;

	// -- Private ----------------
	// Data
	private PlayerUnitStat m_bonusUnitStat;

	// Tweener
	private Tweener m_hpBarTweener;
	private Tweener m_energyBarTweener;
	private Tweener m_wobbleTweener;

	// Sprite
	private string m_defaultSpriteName;

	// -- Function ---------------
	protected override void Awake() {
		base.Awake();

		m_type = TILE_TYPE.ALIEN;
		// m_spriteName must be set before UpdateAttackLabel and UpdateSprite run below, and the
		// default name is kept so that power and death sprites can revert to it.
		m_defaultSpriteName = m_spriteName = Singleton<UserPlayer>.Instance.AlienData.m_spriteName;

		m_mana = new MinMax();
		m_isClone = false;
		m_alienPower = null;

		m_powerShell = POWER_SHELL_TYPE.NONE;

		m_effectSprite = null;
		m_shellSprite = null;

		m_alienParticle = null;
		
		// Init Tweeners
		m_energyBarTweener = null;
		m_hpBarTweener = null;
		m_wobbleTweener = null;

		// Init Passive
		m_bonusStat = null;
		m_passiveList = new List<CardPassive>();
		m_activePassiveList = new List<CardPassive>();
		m_tempPassiveList = new List<CardPassive>();

		UpdateAttackLabel();
		UpdateSprite();

		if( m_highlight != null ) {
			m_highlight.SetSprite( Singleton<GameSpriteManager>.Instance.GetAlienSpriteData( m_defaultSpriteName ), "highlight_" + m_defaultSpriteName );
		}

		if( m_powerSelect != null ) {
			m_powerSelect.SetAlienName( m_defaultSpriteName );
		}
	}

	protected override void Start() {
		base.Start();

		if( m_manaLabel != null ) {
			// The mana label calls back after each update so that its colour can follow the
			// current mana.
			m_manaLabel.OnNumberLabelEffectUpdateCallback += OnNumberLabelEffectUpdateCallback;
		}
	}

	/// <summary>
	/// Builds the passive list from every equipped power that has a card passive. It also reports
	/// whether any stat condition needs a low HP or low mana indicator. Each flag is only checked
	/// while it is still false, so one passive that needs it is enough and later passives can't
	/// clear it.
	/// </summary>
	public void InitAlienCardPassives( out bool oRequireLowHPIndicator, out bool oRequireLowManaIndicator ) {
		oRequireLowHPIndicator = false;
		oRequireLowManaIndicator = false;

		for( int i = 0; i < Singleton<UserPlayer>.Instance.EquippedPowers.Length; ++i ) {
			if( Singleton<UserPlayer>.Instance.EquippedPowers[ i ] != null && Singleton<UserPlayer>.Instance.EquippedPowers[ i ].HasCardPassive() ) {
				var passives = Singleton<UserPlayer>.Instance.EquippedPowers[ i ].InitCardPassive();
				if( passives.m_hasCondition && passives.m_condition.m_conditionType == CONDITION_TYPE.STAT_CONDITION ) {
					var cond = (ConditionStat)passives.m_condition;
					if( !oRequireLowHPIndicator ) {
						oRequireLowHPIndicator = cond.IsConditionRequireLowIndicator( UNIT_STAT_TYPE.HP );
					}

					if( !oRequireLowManaIndicator ) {
						oRequireLowManaIndicator = cond.IsConditionRequireLowIndicator( UNIT_STAT_TYPE.MANA );
					}
				}

				m_passiveList.Add( passives );
			}
		}
	}

	public void InitAlienStat() {
		// Power Ability
		PlayerUnitStat power = Singleton<UserPlayer>.Instance.UnitStat;
		SetStat( (int)power.m_hp, (int)power.m_baseDamage );
		SetArrowDamage( (int)power.m_arrowDamage );
		SetWeaponDamage( (int)power.m_weaponDamage );

		// Replaces the mana container with one sized from the player's mana stat, then draws it
		// without animation.
		m_mana = new MinMax( (int)power.m_mana );
		UpdateManaLabel( false );

		// Passive Bonus
		m_bonusStat = new AlienPassiveBonusStat( Singleton<UserPlayer>.Instance.BonusStat );

		m_potionLabel.text = power.m_hpPotionValue.ToString();
		m_crystalLabel.text = power.m_manaPotionValue.ToString();
	}

	/// <summary>
	/// Turning the suit on refills its hit count from the game data constant and rebuilds the suit
	/// visual; turning it off sets the count to zero.
	/// </summary>
	public void SetPowerSuit( bool value ) {
		m_alienSuit.gameObject.SetActive( value );
		if( value ) {
			m_powerSuitValue = Global.GameData.POWER_SUIT_VALUE;
			m_alienSuit.InitSuitEffect();
		}
		else {
			m_powerSuitValue = 0;
		}

		Debug.Log( "Power Suit Left: " + m_powerSuitValue.ToString() );
	}

	/// <summary>
	/// Each call uses one suit charge and removes one random suit piece. At 0 the decrement gives
	/// -1, which is clamped back to 0, and no piece is removed. At 3 it drops to 2 and one piece is
	/// destroyed.
	/// </summary>
	public void DecreasePowerSuit() {
		if( (--m_powerSuitValue) < 0 ) {
			m_powerSuitValue = 0;
		}
		else {
            m_alienSuit.DestroyRandomSuit();
		}
	}

	/// <summary>
	/// A clone takes the source alien's bonus stat and base damage, so its rate getters and attacks
	/// match the original.
	/// </summary>
	public void InitCloneAlienStat( Alien alien ) {
		m_bonusStat = alien.m_bonusStat;
		m_damage = alien.BaseDamage;
	}

	// -- Property -------
	public POWER_SHELL_TYPE PowerShell { get { return m_powerShell; } }
	public AlienPowerAtt AlienPower { get { return m_alienPower; } }
	/// <summary>
	/// Temporary bonus damage from GainBonusDamage is added here, on top of the base damage.
	/// </summary>
	public override int Damage { get { return base.Damage + m_bonusDamage; } }
	public int ArrowDamage { get { return m_arrowDamage; } }
	public int WeaponDamage { get { return m_weaponDamage; } }
	public int BonusWeaponDamage { get { return m_bonusWeaponDamage; } }
	public bool IsInvisible { get { return m_isInvisible; } }
	public List<CardPassive> CardPassiveList { get { return m_passiveList; } }
	public bool IsClone { get { return m_isClone; } }

	/// <summary>
	/// Gives the extra weapon damage, rounded up. Example: damage 15, weapon rate 10 and boss rate
	/// 20 against a boss give 15*30/100 = 4.5, which rounds up to 5. Against a non-boss it is
	/// 15*10/100 = 1.5, which gives 2. A null target gets only the base rate.
	/// </summary>
	public int GetBonusWeaponDamage( int damage, TileUnit target ) {
		int bonus = m_bonusStat.WeaponDamageRate;

		if( target != null && target.TileType == TILE_TYPE.MONSTER ) {
			TileMonster monster = (TileMonster)target;
			if( monster.MonsterType == MONSTER_TYPE.BOSS ) {
				bonus += m_bonusStat.BossWeaponDamageRate;
			}
		}

		return Mathf.CeilToInt( damage * bonus / 100.0f );
	}

	/// <summary>
	/// Same rule as the weapon bonus but with the melee rates. For example, damage 8 at rate 25
	/// gives exactly 2.
	/// </summary>
	public int GetBonusMeleeDamage( int damage, TileUnit target ) {
		int bonus = m_bonusStat.MeleeDamageRate;

		if( target != null && target.TileType == TILE_TYPE.MONSTER ) {
			TileMonster monster = (TileMonster)target;
			if( monster.MonsterType == MONSTER_TYPE.BOSS ) {
				bonus += m_bonusStat.BossMeleeDamageRate;
			}
		}

		return Mathf.CeilToInt( damage * bonus / 100.0f );
	}

	/// <summary>
	/// The rate getters below all add the boss rate to the base rate only when the target is a boss
	/// monster.
	/// </summary>
	public int GetCriticalRate( TileUnit target ) {
		int rate = m_bonusStat.CriticalRate;

		if( target != null && target.TileType == TILE_TYPE.MONSTER ) {
			TileMonster monster = (TileMonster)target;
			if( monster.MonsterType == MONSTER_TYPE.BOSS ) {
				rate += m_bonusStat.BossCriticalRate;
			}
		}

		return rate;
	}

	public int GetDodgeRate( TileUnit target ) {
		int rate = m_bonusStat.DodgeRate;

		if( target != null && target.TileType == TILE_TYPE.MONSTER ) {
			TileMonster monster = (TileMonster)target;
			if( monster.MonsterType == MONSTER_TYPE.BOSS ) {
				rate += m_bonusStat.BossDodgeRate;
			}
		}

		return rate;
	}

	public int GetArmorRate( TileUnit target ) {
		int rate = m_bonusStat.ArmorRate;

		if( target != null && target.TileType == TILE_TYPE.MONSTER ) {
			TileMonster monster = (TileMonster)target;
			if( monster.MonsterType == MONSTER_TYPE.BOSS ) {
				rate += m_bonusStat.BossArmorRate;
			}
		}

		return rate;
	}

	public int GetExtraCoinRate( TileUnit target ) {
		int rate = m_bonusStat.CoinRate;

		if( target != null && target.TileType == TILE_TYPE.MONSTER ) {
			TileMonster monster = (TileMonster)target;
			if( monster.MonsterType == MONSTER_TYPE.BOSS ) {
				rate += m_bonusStat.BossCoinRate;
			}
		}

		return rate;
	}

	public int GetRobotSkillFailRate( TileUnit target ) {
		int rate = m_bonusStat.RobotSkillFailRate;

		if( target != null && target.TileType == TILE_TYPE.MONSTER ) {
			TileMonster monster = (TileMonster)target;
			if( monster.MonsterType == MONSTER_TYPE.BOSS ) {
				rate += m_bonusStat.BossRobotSkillFailRate;
			}
		}

		return rate;
	}

	/// <summary>
	/// Returns a new list on each call, which is empty when nothing matches, so callers can change
	/// it without touching m_passiveList.
	/// </summary>
	public List<CardPassive> FindCardPassives( CARD_PASSIVE_TYPE type ) {
		List<CardPassive> cardPassives = new List<CardPassive>();

		for( int i = 0; i < m_passiveList.Count; ++i ) {
			if( m_passiveList[ i ].m_passiveType == type ) {
				cardPassives.Add( m_passiveList[ i ] );
			}
		}

		return cardPassives;
	}

	public bool IsActiveCardPassiveExist( CardPassive passive ) {
		return ( m_activePassiveList.IndexOf( passive ) >= 0 );
	}
	
	public void SetHighlightVisible( bool visible ) {
		m_highlight.gameObject.SetActive( visible );
	}

	public void SetPowerSelectEffectVisible( bool visible ) {
		if( m_powerSelect != null ) {
			m_powerSelect.gameObject.SetActive( visible );
		}
	}
	
	public override void SetIsBeingPushed( bool value ) {
		base.SetIsBeingPushed( value );
		
		if( value ) {
			m_trail.gameObject.SetActive( false );
		}
	}
	
	public override void EnterPortal() {
		base.EnterPortal();
		
		ClearAlienTrail();
	}

	/// <summary>
	/// A passive that is already active is applied again only when it is repeatable, and then the
	/// list holds it more than once. The amount applied is stored on the passive with SetAddedValue
	/// so that RemoveActiveCardPassive can subtract the same amount later.
	/// </summary>
	public void AddActiveCardPassive( CardPassive passive, bool isTemporary = false ) {
		int index = m_activePassiveList.IndexOf( passive );
		if( index < 0 || passive.IsRepeatable() ) {
			switch( passive.m_passiveType ) {
			case CARD_PASSIVE_TYPE.BUFF_ALIEN_STAT:
				switch( passive.m_statType) {
				case UNIT_STAT_TYPE.MELEE_DAMAGE:
					// Determine if the passive's value is in fixed or percentage value
					int value = passive.GetPassiveValue();
					if( passive.m_isPercentage ) {
						// Percentage buffs are based on the player's base stat, not the current
						// buffed value, so stacked buffs don't compound. For example, base damage
						// 9 at 15% gives 1.35, which rounds up to 2.
						value = Mathf.CeilToInt( (int)Singleton<UserPlayer>.Instance.UnitStat.m_baseDamage * passive.GetPassiveValue() / 100.0f );
					}
					passive.SetAddedValue( value );

					SetDamage( m_damage + value );
					break;
				case UNIT_STAT_TYPE.WEAPON_DAMAGE:
					int value2 = passive.GetPassiveValue();
					if( passive.m_isPercentage ) {
						value2 = Mathf.CeilToInt( (int)Singleton<UserPlayer>.Instance.UnitStat.m_weaponDamage * passive.GetPassiveValue() / 100.0f );
					}
					passive.SetAddedValue( value2 );
					SetWeaponDamage( m_weaponDamage + value2 );
					break;
				case UNIT_STAT_TYPE.ARROW_DAMAGE:
					int value3 = passive.GetPassiveValue();
					if( passive.m_isPercentage ) {
						value3 = Mathf.CeilToInt( (int)Singleton<UserPlayer>.Instance.UnitStat.m_arrowDamage * passive.GetPassiveValue() / 100.0f );
					}
					passive.SetAddedValue( value3 );
					SetArrowDamage( m_arrowDamage + passive.GetAddedValue() );
					break;
				default:
					Debug.LogWarning( "Active passive BUFF ALIEN STAT doesn't implemented yet" );
					break;
				}
				break;
			case CARD_PASSIVE_TYPE.DODGE:
				// Dodge and armor take the passive value directly as a rate; passives without a
				// percentage value only log a warning and change nothing.
				if( passive.m_isPercentage ) {
					passive.SetAddedValue( passive.GetPassiveValue() );
					m_bonusStat.DodgeRate += passive.GetPassiveValue();

					Debug.Log( "ADD DODGE: " + m_bonusStat.DodgeRate );
				}
				else {
					Debug.LogWarning( "Dodge rate only works on percentage basis" );
				}
				break;
			case CARD_PASSIVE_TYPE.REDUCE_INCOMING_DAMAGE:
				if( passive.m_isPercentage ) {
					passive.SetAddedValue( passive.GetPassiveValue() );
					m_bonusStat.ArmorRate += passive.GetPassiveValue();

					Debug.Log( "ADD ARMOR: " + m_bonusStat.ArmorRate );
				}
				else {
					Debug.LogWarning( "Reduce incoming damage only works on percentage basis" );
				}
				break;
			default:
				Debug.LogWarning( "Active passive doesn't implemented yet" );
				break;
			}

			if( isTemporary ) {
				m_tempPassiveList.Add( passive );
			}
			// The passive is recorded as active even for types that aren't handled, so the
			// duplicate check still blocks it next time.
			m_activePassiveList.Add( passive );

			UpdateStatLabelsColor();
		}
		else {
			Debug.Log( "Passive existed in Alien Current Active Passive List" );
		}
	}

	/// <summary>
	/// Undoes the stored added value rather than recalculating it, so removal stays exact even if
	/// base stats changed in between. List.Remove drops only the first copy of a repeated passive.
	/// </summary>
	public void RemoveActiveCardPassive( CardPassive passive ) {
		int index = m_activePassiveList.IndexOf( passive );
		if( index >= 0 ) {
			switch( passive.m_passiveType ) {
			case CARD_PASSIVE_TYPE.BUFF_ALIEN_STAT:
				switch( passive.m_statType ) {
				case UNIT_STAT_TYPE.MELEE_DAMAGE:
					SetDamage( m_damage - passive.GetAddedValue() );
					break;
				case UNIT_STAT_TYPE.WEAPON_DAMAGE:
					SetWeaponDamage( m_weaponDamage - passive.GetAddedValue() );
					break;
				case UNIT_STAT_TYPE.ARROW_DAMAGE:
					SetArrowDamage( m_arrowDamage - passive.GetAddedValue() );
					break;
				default:
					Debug.LogWarning( "Active passive BUFF ALIEN STAT doesn't implemented yet" );
					break;
				}
				break;
			case CARD_PASSIVE_TYPE.DODGE:
				m_bonusStat.DodgeRate -= passive.GetAddedValue();

				Debug.Log( "REDUCE DODGE: " + m_bonusStat.DodgeRate );
				break;
			case CARD_PASSIVE_TYPE.REDUCE_INCOMING_DAMAGE:
				m_bonusStat.ArmorRate -= passive.GetAddedValue();

				Debug.Log( "REDUCE ARMOR: " + m_bonusStat.ArmorRate );
				break;
			default:
				Debug.LogWarning( "Active passive doesn't implemented yet" );
				break;
			}
			m_activePassiveList.Remove( passive );

			UpdateStatLabelsColor();
		}
		else {
			Debug.Log( "Passive doesn't exist in Alien Current Active Passive List" );
		}
	}

	/// <summary>
	/// The weapon label is only reset to white when there is no bonus weapon damage, so the green
	/// set by SetBonusWeaponDamage stays.
	/// </summary>
	private void UpdateStatLabelsColor() {
		// Melee Damage
		if( IsStatBuffByCardPassive( UNIT_STAT_TYPE.MELEE_DAMAGE ) ) {
			m_atkLabel.color = Color.green;
		}
		else {
			m_atkLabel.color = Color.white;
		}

		// Weapon Damage
		if( IsStatBuffByCardPassive( UNIT_STAT_TYPE.WEAPON_DAMAGE ) ) {
			m_weaponLabel.color = Color.green;
		}
		else if( m_bonusWeaponDamage == 0 ) {
			m_weaponLabel.color = Color.white;
		}

		// Arrow Damage
		if( IsStatBuffByCardPassive( UNIT_STAT_TYPE.ARROW_DAMAGE ) ) {
			m_arrowLabel.color = Color.green;
		}
		else {
			m_arrowLabel.color = Color.white;
		}
	}

	private bool IsStatBuffByCardPassive( UNIT_STAT_TYPE stat ) {
		for( int i = 0; i < m_activePassiveList.Count; ++i ) {
			if( m_activePassiveList[ i ].m_passiveType == CARD_PASSIVE_TYPE.BUFF_ALIEN_STAT && 
				m_activePassiveList[ i ].m_statType == stat ) {
				return true;
			}
		}

		return false;
	}

	// -- Alien Power Skill ----
	string GetAlienPowerSpriteName( ALIEN_POWER_TYPE type ) {
		switch( type ) {
		case ALIEN_POWER_TYPE.BLADE:
			return "pwr_alien_blade";

		case ALIEN_POWER_TYPE.BOLT:
			return "pwr_alien_bullet";

		case ALIEN_POWER_TYPE.BOMB:
			return "pwr_alien_spear";

		case ALIEN_POWER_TYPE.BOMB_ASSAULT:
			return "pwr_alien_bomb";

		case ALIEN_POWER_TYPE.COLLECTOR:
			return "pwr_alien_magnet";

		case ALIEN_POWER_TYPE.DOUBLE_DAMAGE:
			return "pwr_alien_bigfist";

		case ALIEN_POWER_TYPE.FROZEN:
			return "pwr_alien_ice";

		case ALIEN_POWER_TYPE.GHOST:
			return "pwr_alien_ghost";

		case ALIEN_POWER_TYPE.HEAL:
			return "pwr_alien_heal";

		case ALIEN_POWER_TYPE.HULK:
			return "pwr_alien_hulk";

		case ALIEN_POWER_TYPE.LIFE_STEAL:
			return "pwr_alien_life";

		default:
			return m_defaultSpriteName;
		}
	}

	public void SetAlienPower( AlienPowerAtt power ) {
		// Clears any current power first, so DOUBLE_DAMAGE can't stack. Without this, damage 6
		// would go to 12 and then to 24.
		ClearAlienPower( false );
		switch( power.m_alienPowerType ) {
		case ALIEN_POWER_TYPE.BLADE:
			break;

		case ALIEN_POWER_TYPE.BOLT:
			break;

		case ALIEN_POWER_TYPE.BOMB:
			break;

		case ALIEN_POWER_TYPE.BOMB_ASSAULT:
			break;

		case ALIEN_POWER_TYPE.COLLECTOR:
			break;

		case ALIEN_POWER_TYPE.DOUBLE_DAMAGE:
			// Doubles damage by adding its current value and keeping that amount for later
			// removal. For example, 6 becomes 12, and ClearAlienPower takes 6 off again.
			m_doubleDamageValue = m_damage;
			m_damage += m_doubleDamageValue;
			UpdateAttackLabel();
			break;

		case ALIEN_POWER_TYPE.FROZEN:
			break;

		case ALIEN_POWER_TYPE.GHOST:
			m_isInvisible = true;
			break;

		case ALIEN_POWER_TYPE.HEAL:
			break;

		case ALIEN_POWER_TYPE.HULK:
			break;

		case ALIEN_POWER_TYPE.LIFE_STEAL:
			break;
		}

		m_alienPower = power;
		m_spriteName = GetAlienPowerSpriteName( power.m_alienPowerType );
		UpdateSprite();

		m_trail.SetTrail( power.m_alienPowerType );
	}

	/// <summary>
	/// While moving, only COLLECTOR and FROZEN powers attach a walker particle. It is fetched once
	/// and parented at the alien's centre; when movement stops it is stopped and its reference
	/// dropped.
	/// </summary>
	public override void SetMovingEffects( bool value ) {
		base.SetMovingEffects( value );
		
		if( value ) {
			if( m_alienPower != null ) {
				FX type = FX.NONE;
				if( m_alienPower.m_alienPowerType == ALIEN_POWER_TYPE.COLLECTOR ) {
					type = FX.MAGNETIC_WALKER;
				}
				else if( m_alienPower.m_alienPowerType == ALIEN_POWER_TYPE.FROZEN ) {
					type = FX.FROZEN_WALKER;
				}
				
				if( type != FX.NONE && m_alienParticle == null ) {
					m_alienParticle = EffectManager.Instance.GetFXObject( type );
					m_alienParticle.transform.parent = transform;
					m_alienParticle.transform.localPosition = Vector3.zero;
				}
			}
		}
		else if( m_alienParticle != null ) {
			m_alienParticle.Stop( true );
			m_alienParticle = null;
		}
	}

	public void ClearAlienTrail() {
		m_trail.ClearTrail();
	}

	// -- Helper ---------------
	public override void UpdateSprite() {
		m_sprite.SetSprite( Singleton<GameSpriteManager>.Instance.GetAlienSpriteData( m_spriteName ), m_spriteName );
	}

	public void ClearAlienPower( bool animated ) {
		if( m_alienPower != null ) {
			if( m_alienPower.m_alienPowerType == ALIEN_POWER_TYPE.DOUBLE_DAMAGE ) {
				m_damage -= m_doubleDamageValue;
				m_doubleDamageValue = 0;
				UpdateAttackLabel();
			}

			// Finishes any hit tween first, then fades out a glow copy at the alien's position
			// while the real sprite fades in. The glow uses m_spriteName, which must still hold
			// the power sprite name here, before it is reset below.
			if( animated ) {
				if( m_hitTweener != null && m_hitTweener.IsPlaying() ) {
					m_hitTweener.Complete();
				}

				tk2dSprite sprite = EffectManager.Instance.GetAlienPowerSprite();
				sprite.SetSprite( Singleton<GameSpriteManager>.Instance.GetAlienSpriteData( m_spriteName ), m_spriteName + "_glow" );
				sprite.transform.localPosition = transform.localPosition;

				EffectManager.Instance.FadeOutSprite( sprite, false, 0.0f, 0.2f );
				EffectManager.Instance.FadeInSprite( m_sprite, false, 0.0f, 0.2f );
			}

			m_spriteName = m_defaultSpriteName;
			UpdateSprite();

			m_isInvisible = false;
			m_alienPower = null;

			m_trail.ResetTrail();
		}
	}

	/// <summary>
	/// Only melee and weapon hits pass through the suit, dodge, armor and shell steps; other damage
	/// types go straight to the base handling. The return value tells whether the hit landed.
	/// </summary>
	public override bool TakeDamage( int damage, TileUnit attacker, DAMAGE_TYPE type, DAMAGE_EFFECT_TYPE eftType, float hitDelay = 0.0f ) {
		bool isHit = true;

		switch( type ) {
		case DAMAGE_TYPE.MELEE:
		case DAMAGE_TYPE.WEAPON:
			// An active suit absorbs the whole hit and uses up one charge.
			if( m_powerSuitValue > 0 ) {
				isHit = false;

				DecreasePowerSuit();

				EffectManager.Instance.ShowFX( FX.HIT_SHIELD, transform.localPosition );
				AudioManager.Instance.PlaySoundEffect( Audio.ROBOT_TITANIUM );
			}
			else {

				isHit = !GameUtils.IsDodgeSucceed( GetDodgeRate( attacker ) );
				if( !isHit ) {
					EffectManager.Instance.ShowMissLabel( transform.localPosition );
				}
				else {
					// Reduce damage based on armor
					damage = damage - Mathf.CeilToInt( damage * GetArmorRate( attacker ) / 100.0f );
					if( damage < 0 ) damage = 0;

					if( m_powerShell == POWER_SHELL_TYPE.ABSORB_DAMAGE ) {
						// An absorb shell turns the damage taken into a stackable damage modifier
						// status for 2, while the alien still takes the hit.
						StatusEffect effect = new StatusEffect( STATUS_EFFECT_TYPE.DAMAGE_MODIFIER, 2, damage );
						AddStatusEffect( effect, true );
					}
					else if( m_powerShell == POWER_SHELL_TYPE.REFLECT_DAMAGE ) {
						// The halved value replaces damage, so the attacker and the alien each
						// take it. For example, 7 becomes 4 for both.
						damage = Mathf.CeilToInt( damage * 0.5f );
						attacker.TakeDamage( damage, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE );
					}
				}
				
			}
			break;
		}

		if( isHit ) {
			AudioManager.Instance.PlaySoundEffect( AudioManager.GetAudioVariation( Audio.HIT_ALIEN_1, 6 ) );
			// The base result replaces isHit, so the events fire from the final HP even when the
			// base code rejects the hit.
			isHit = base.TakeDamage( damage, attacker, type, eftType, hitDelay );

			if( HPUpdatedCallback != null ) {
				HPUpdatedCallback( m_hp.m_min, false );
			}

			if( IsDied ) {
				if( AlienDiedCallback != null ) {
					AlienDiedCallback();
				}
			}
		}

		return isHit;
	}

	/// <summary>
	/// Weapon hits always shake the sprite and show their own effect in place of the melee effect;
	/// every other type is forced not to shake, whatever the caller passed.
	/// </summary>
	protected override void PlayTakeDamageAnimation( DAMAGE_EFFECT_TYPE type, bool shake ) {
		// Shell Animation
		if( m_powerShell != POWER_SHELL_TYPE.NONE ) {
			EffectManager.Instance.ShowFX( FX.HIT_SHIELD, transform.localPosition );
			
			// Wobble shell
			if( m_wobbleTweener != null && m_wobbleTweener.IsPlaying() ) {
				m_wobbleTweener.Complete();
			}
			// A wobble that is still running is finished first, so that two wobbles don't overlap
			// on the shell.
			m_wobbleTweener = EffectManager.Instance.WobbleSprite( m_shellSprite );
		}

		if( type == DAMAGE_EFFECT_TYPE.WEAPON ) {
			shake = true;
			EffectManager.Instance.ShowFX( FX.ALIEN_HIT_BY_WEAPON, transform.localPosition );
			type = DAMAGE_EFFECT_TYPE.NONE; // Overwrite Melee effect
		}
		else {
			shake = false;
		}
		
		base.PlayTakeDamageAnimation( type, shake );
	}

	public void PlayAlienDeadAnimation() {
		SetHighlightVisible( false );
		m_sprite.SetSprite( Singleton<GameSpriteManager>.Instance.GetAlienSpriteData( m_defaultSpriteName ), m_defaultSpriteName + "_die" );
	}

	public void SetIsClone( bool value ) {
		m_isClone = value;
	}

	public void GainBonusDamage( int bonus ) {
		GainBonusDamage( bonus, true );
	}

	/// <summary>
	/// Only animated gains show the label and count toward m_bonusCount; the damage is added either
	/// way.
	/// </summary>
	public void GainBonusDamage( int bonus, bool animated ) {
		if( animated ) {
			EffectManager.Instance.ShowDamageLabel( transform.localPosition, "+", bonus, Color.yellow );
			m_bonusCount++;
		}

		m_bonusDamage += bonus;
	}

	public void SetWeaponDamage( int damage ) {
		m_weaponDamage = damage;
		m_weaponLabel.text = m_weaponDamage.ToString();
	}

	public void SetArrowDamage( int damage ) {
		m_arrowDamage = damage;
		m_arrowLabel.text = m_arrowDamage.ToString();
	}

	/// <summary>
	/// The label shows the sum, so 8 plus a bonus of 3 reads 11. The label turns green while any
	/// bonus is above 0, and goes back to white only if no passive still buffs weapon damage.
	/// </summary>
	public void SetBonusWeaponDamage( int bonus ) {
		m_bonusWeaponDamage = bonus;

		if( m_weaponLabel != null ) {
			m_weaponLabel.text = ( m_weaponDamage + m_bonusWeaponDamage ).ToString();
			if( m_bonusWeaponDamage > 0 ) {
				m_weaponLabel.color = Color.green;
			}
			else if(	!IsStatBuffByCardPassive( UNIT_STAT_TYPE.WEAPON_DAMAGE ) ) {
				m_weaponLabel.color = Color.white;
			}
		}
	}

	public bool IsManaEnough( int manaCost ) {
		// m_min holds the current mana throughout this class.
		return m_mana.m_min >= manaCost;
	}

	public void ConsumeMana( int value ) {
		m_mana.Substract( value );
		UpdateManaLabel( true );

		// The session is flagged only when mana reaches exactly 0 after the subtraction.
		if( m_mana.m_min == 0 ) {
			Singleton<GameSession>.Instance.SetIsManaDepleted( true );
		}

		if( ManaUpdatedCallback != null ) {
			ManaUpdatedCallback( m_mana.m_min, false );
		}
	}

	public void HealMana( int value ) {
		EffectManager.Instance.ShowDamageLabel( transform.localPosition, "+", value, Color.cyan );
		m_mana.Add( value );
		UpdateManaLabel( true );
		
		if( ManaUpdatedCallback != null ) {
			ManaUpdatedCallback( m_mana.m_min, true );
		}
	}
	
	public override void Heal( int value, bool animated = false ) {
		base.Heal( value, animated );

		if( animated ) {
			EffectManager.Instance.ShowFX( FX.ALIEN_HEALING, transform.localPosition );
		}

		if( HPUpdatedCallback != null ) {
			HPUpdatedCallback( m_hp.m_min, true );
		}
	}
	
	/// <summary>
	/// Temporary passives are removed through RemoveActiveCardPassive so that their stat deltas are
	/// undone before the list is emptied.
	/// </summary>
	public void ResetDamage() {
		m_bonusDamage = 0;
		m_bonusCount = 0;
		SetBonusWeaponDamage( 0 );
		UpdateAttackLabel();

		for( int i = 0; i < m_tempPassiveList.Count; ++i ) {
			RemoveActiveCardPassive( m_tempPassiveList[ i ] );
		}
		m_tempPassiveList.Clear();
	}

	public override void Reset() {
		base.Reset();

		ResetDamage();

		// A clone gets its sprite colour restored to opaque white and loses its clone flag; only a
		// non-clone resets mana and hides the power-select effect.
		if( !m_isClone ) {
			m_mana.Reset();
			SetPowerSelectEffectVisible( false );
		}
		else {
			m_sprite.color = new Color( 1, 1, 1, 1 );
			SetIsClone( false );
		}

		SetPowerShell( POWER_SHELL_TYPE.NONE );
		ClearAlienPower( false );
	}

	/// <summary>
	/// Stats are reset before the labels and sprite are redrawn, so the bars animate to full. Each
	/// status effect is reset first, which also drops its shell, and then the list is cleared.
	/// </summary>
	public void Revive() {
		m_mana.Reset();
		m_hp.Reset();
		ResetDamage();
		SetIsClone( false );
		SetPowerSelectEffectVisible( false );

		// Clear Power Shell and Alien Power
		SetPowerShell( POWER_SHELL_TYPE.NONE );
		ClearAlienPower( false );

		// Update States
		UpdateHPLabel( true );
		UpdateManaLabel( true );
		UpdateAttackLabel();
		UpdateSprite();

		// Remove and Reset All Status Effects
		for( int i = 0; i < m_statusEffectList.Count; ++i ) {
			ResetStatusEffect( m_statusEffectList[ i ] );
		}
		m_statusEffectList.Clear();
	}

	public override bool IsHit() {
		// Cannot be hit if invincible
		if( m_powerShell == POWER_SHELL_TYPE.INVINCIBLE ) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// A clone's HP display is never updated here. Animated updates tween the HP bar clip width to
	/// the HP percentage, and pause any tween that is still running first.
	/// </summary>
	public override void UpdateHPLabel( bool animated ) {
		if( !m_isClone ) {
			if( animated ) {
				Rect temp = m_hpBar.ClipRect;
				temp.width = m_hp.GetPercent();

				if( m_hpBarTweener != null && m_hpBarTweener.IsPlaying() ) {
					m_hpBarTweener.Pause();
				}
				m_hpBarTweener = DOTween.To( () => m_hpBar.ClipRect, x => m_hpBar.ClipRect = x, temp, BAR_DURATION )
					.SetEase( Ease.Linear );

				if( m_hpLabel != null ) {
					m_hpLabel.UpdateValue( m_hp.m_min );
				}
			}
			else {
				if( m_hpLabel != null ) {
					m_hpLabel.SetValue( m_hp.m_min, m_hp.m_max );
				}
				base.UpdateHPLabel( animated );
			}
		}
		else {
			// Clone HP Label always don't animate
		}
	}

	/// <summary>
	/// With no mana bar assigned, nothing is updated, not even the label.
	/// </summary>
	public void UpdateManaLabel( bool animated ) {
		if( m_manaBar != null ) {
			Rect temp = m_manaBar.ClipRect;
			temp.width = m_mana.GetPercent();

			if( animated ) {
				if( m_energyBarTweener != null && m_energyBarTweener.IsPlaying() ) {
					m_energyBarTweener.Pause();
				}
				m_energyBarTweener = DOTween.To( () => m_manaBar.ClipRect, x => m_manaBar.ClipRect = x, temp, BAR_DURATION )
					.SetEase( Ease.Linear );

				if( m_manaLabel != null ) {
					m_manaLabel.UpdateValue( m_mana.m_min );
				}
			}
			else {
				if( m_manaLabel != null ) {
					m_manaLabel.SetValue( m_mana.m_min, m_mana.m_max );
				}
				m_manaBar.ClipRect = temp;
			}
		}
	}

	public override void SetSpriteFacing( DIRECTION dir ) {
		base.SetSpriteFacing( dir );

		Vector3 scale = Vector3.one;
		string temp = m_spriteName;

		// Left and down reuse the right and up frames, mirrored on x or y. Pushed aliens use the
		// punch frames.
		switch( m_facing ) {
		case DIRECTION.UP:
			if( !m_beingPushed ) {
				temp = m_spriteName + "_up";
			}
			else {
				temp = m_spriteName + "_punch_up";
			}
			break;
		case DIRECTION.LEFT:
			if( !m_beingPushed ) {
				temp = m_spriteName + "_right";
				scale.x = -1;
			}
			else {
				temp = m_spriteName + "_punch_right";
				scale.x = -1;
			}
			break;
		case DIRECTION.RIGHT:
			if( !m_beingPushed ) {
				temp = m_spriteName + "_right";
			}
			else {
				temp = m_spriteName + "_punch_right";
			}
			break;
		case DIRECTION.DOWN:
			if( !m_beingPushed ) {
				temp = m_spriteName + "_up";
				scale.y = -1;
			}
			else {
				temp = m_spriteName + "_punch_up";
				scale.y = -1;
			}
			break;
		}

		m_sprite.SetSprite( Singleton<GameSpriteManager>.Instance.GetAlienSpriteData( m_spriteName ), temp );
		m_sprite.scale = scale;

		if( m_shellSprite != null ) {
			// The shell sprite is rotated to match the facing rather than swapped for another
			// sprite.
			float angle = GameUtils.GetEulerAngleByDirection( m_facing );
			m_shellSprite.transform.localEulerAngles = new Vector3( 0, 0, angle );
		}
	}

	public override void UpdateAttackLabel() {
		if( m_atkLabel != null ) {
			m_atkLabel.text = m_damage.ToString();
		}

		if( m_extraAtkLabel != null ) {
			// The extra attack label appears only while the damage modifier is positive, shown in
			// the form "+ 3".
			if( m_damageModifier > 0 ) {
				m_extraAtkLabel.gameObject.SetActive( true );
				m_extraAtkLabel.text = "+ " + m_damageModifier.ToString();
			}
			else {
				m_extraAtkLabel.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Draw order around the body: the suit sits 2 below, the highlight and trail 1 below, the
	/// effect sprite 1 above, the shell 2 above and the frozen sprite 3 above.
	/// </summary>
	public override void SetSortingLayer( int order ) {
		m_sprite.SortingOrder = order;
		if( m_highlight != null ) {
			m_highlight.SortingOrder = order - 1;
		}

		// The suit's order is only set while charges remain.
		if( m_powerSuitValue > 0 ) {
			m_alienSuit.SetSuitSortingOrder( order - 2 );
		}

		if( m_frozenSprite != null ) {
			m_frozenSprite.SortingOrder = order + 3;
		}

		if( m_effectSprite != null ) {
			m_effectSprite.SortingOrder = order + 1;
		}

		if( m_shellSprite != null ) {
			m_shellSprite.SortingOrder = order + 2;
		}

		if( m_trail != null ) {
			m_trail.SetSortingOrder( order - 1 );
		}
	}

	/// <summary>
	/// When the base call returns true, that value is passed back and nothing else happens.
	/// Otherwise, only the three shell statuses set a shell and are added to the status list; any
	/// other type returns false.
	/// </summary>
	public override bool AddStatusEffect( StatusEffect effect, bool stackable = false ) {
		bool skip = base.AddStatusEffect( effect, stackable );
		if( !skip ) {
			switch( effect.StatusEffectType ) {
			case STATUS_EFFECT_TYPE.INVINCIBLE:
				SetPowerShell( POWER_SHELL_TYPE.INVINCIBLE );
				break;
				
			case STATUS_EFFECT_TYPE.ABSORB_DAMAGE:
				SetPowerShell( POWER_SHELL_TYPE.ABSORB_DAMAGE );
				break;
				
			case STATUS_EFFECT_TYPE.REFLECT_DAMAGE:
				SetPowerShell( POWER_SHELL_TYPE.REFLECT_DAMAGE );
				break;
				
			default:
				return false;
			}

			m_statusEffectList.Add( effect );
		}
		return true;
	}

	/// <summary>
	/// Resetting any of the three shell statuses removes the shell entirely. When the base call
	/// returns true, true is returned here without further work.
	/// </summary>
	public override bool ResetStatusEffect( StatusEffect effect ) {
		bool skip = base.ResetStatusEffect( effect );
		if( !skip ) {
			switch( effect.StatusEffectType ) {
			case STATUS_EFFECT_TYPE.INVINCIBLE:
			case STATUS_EFFECT_TYPE.ABSORB_DAMAGE:
			case STATUS_EFFECT_TYPE.REFLECT_DAMAGE:
				SetPowerShell( POWER_SHELL_TYPE.NONE );
				break;
				
			default:
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A shell sprite is fetched and parented only when none is attached yet. Setting NONE fades
	/// out the attached sprite with its flag set to true, and drops the reference.
	/// </summary>
	protected void SetPowerShell( POWER_SHELL_TYPE type ) {
		m_powerShell = type;
		if( type != POWER_SHELL_TYPE.NONE ) {
			if( m_shellSprite == null ) {
				string temp = string.Empty;
				switch( type ) {
				case POWER_SHELL_TYPE.ABSORB_DAMAGE:
					temp = "eft_shell_assimilate";
					break;

				case POWER_SHELL_TYPE.INVINCIBLE:
					temp = "eft_shell_chrome";
					break;

				case POWER_SHELL_TYPE.REFLECT_DAMAGE:
					temp = "eft_shell_spiky";
					break;
				}
				m_shellSprite = EffectManager.Instance.GetEffectSprite( temp );
				m_shellSprite.transform.parent = transform;
				m_shellSprite.transform.localPosition = Vector3.zero;
			}
		}
		else if( m_shellSprite != null ) {
			EffectManager.Instance.FadeOutSprite( m_shellSprite, true, 0.0f, 0.2f );
			m_shellSprite = null;
		}
	}

	/// <summary>
	/// When poison ends, the particle is unparented and stopped, and its reference is cleared so
	/// that the next poisoning fetches a fresh one.
	/// </summary>
	protected override void SetIsPoisoned( bool value ) {
		base.SetIsPoisoned( value );

		if( value ) {
			if( m_poisonParticle == null ) {
				m_poisonParticle = EffectManager.Instance.GetFXObject( FX.POISON_ALIEN );
				m_poisonParticle.transform.parent = transform;
				m_poisonParticle.transform.localPosition = Vector3.zero;
			}
		}
		else if( m_poisonParticle != null ) {
			m_poisonParticle.transform.parent = null;
			m_poisonParticle.Stop();
			m_poisonParticle = null;
		}
	}

	/// <summary>
	/// Shows the mana number in red when mana is empty and in white otherwise.
	/// </summary>
	private void OnNumberLabelEffectUpdateCallback( NumberLabelEffect label ) {
		if( m_mana.m_min > 0 ) {
			label.SetColor( Color.white );
		}
		else {
			label.SetColor( Color.red );
		}
	}
}
