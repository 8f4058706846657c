/*
 * Abstract base for board units with hit points, attack damage and frozen or poisoned states, plus
 * the HP bar and attack label that show them. TakeDamage subtracts HP at once but plays hit
 * effects, damage numbers and the bar update after an optional delay through a coroutine. Status
 * effects update the frozen and poisoned flags and a damage modifier, and attached hit particles
 * are tracked so Reset can hide them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public abstract class TileUnit : Tile
{
	public tk2dClippedSprite	m_hpBar;
	public tk2dBaseSprite		m_hpBarEmpty;
	/// <summary>
	/// Dereferenced without a null check in UpdateAttackLabel, which Awake already calls, so it
	/// must be assigned before Awake.
	/// </summary>
	public tk2dTextMesh			m_atkLabel;
	protected string			m_spriteName;

	protected MinMax			m_hp;
	protected int				m_damage;
	protected int				m_damageModifier;
	protected bool				m_beingPushed;
	protected bool				m_isFrozen;
	protected bool				m_isPoisoned;
	protected tk2dSprite		m_frozenSprite;
	protected ParticleSystem	m_poisonParticle;
	protected Sequence			m_hitSequence;
	protected Tweener			m_hitTweener;
	protected List<ParticleSystem>	m_attachedParticleList;
	/// <summary>
	/// HP bar local position captured in Start and restored when SetHPBarParent reattaches the bar.
	/// </summary>
	protected Vector3			m_defaultHpBarPos;

	protected override void Awake()
	{
		base.Awake();
		m_hp = new MinMax(0);
		m_hp.m_negative = true;
		m_damage = 0;
		m_damageModifier = 0;
		UpdateHPLabel(false);
		UpdateAttackLabel();
		m_frozenSprite = null;
		m_poisonParticle = null;
		m_hitSequence = null;
		m_hitTweener = null;
		m_beingPushed = false;
		m_facing = DIRECTION.TOTAL;
		m_attachedParticleList = new List<ParticleSystem>();
	}

	protected override void Start()
	{
		base.Start();
		if(m_hpBar != null)
			m_defaultHpBarPos = m_hpBar.transform.localPosition;
	}

	//GETTER
	public virtual int BaseDamage
	{
		get{ return m_damage; }
	}

	public virtual int Damage
	{
		// Effective damage including modifiers, e.g. base 10 with a +3 modifier gives 13.
		get{ return m_damage + m_damageModifier; }
	}

	public MinMax HP
	{
		get{ return m_hp;  }
	}

	public int Health
	{
		get{ return m_hp.GetMin(false);}
	}

	public int MaxHealth
	{
		get{ return m_hp.m_max; }
	}

	public bool IsFrozen
	{
		get{ return m_isFrozen; }
	}

	public bool IsPoisoned
	{
		get{ return m_isPoisoned; }
	}

	public virtual bool IsDied
	{
		get{ return m_hp.IsZero();}
	}

	public virtual void SetStat(int hp, int dmg)
	{
		m_hp.Set(hp);
		m_damage = dmg;
		UpdateHPLabel(false);
		UpdateAttackLabel();
	}

	public virtual void SetDamage(int damage)
	{
		m_damage = damage;
		UpdateAttackLabel();
	}
	
	public virtual void SetIsBeingPushed(bool value)
	{
		m_beingPushed = value;
	}

	public override void Reset()
	{
		base.Reset();
		if(m_hitSequence != null)
		{
			// Finishes any running shake and kills the red flash so neither tween keeps changing
			// the sprite after its color is set back to white below.
			m_hitSequence.Complete();
			m_hitSequence = null;
		}
		
		if(m_hitTweener != null)
		{
			m_hitTweener.Kill();
			m_hitTweener = null;
		}
		
		m_sprite.color = Color.white;
		this.SetIsBeingPushed(false);
		m_hp.Reset();
		this.SetIsFrozen(false);
		this.SetIsPoisoned(false);
		this.UpdateHPLabel(false);
		this.UpdateAttackLabel();

		for(int i = 0;i < m_attachedParticleList.Count;++i)
		{
			m_attachedParticleList[i].gameObject.SetActive(false);
		}
		m_attachedParticleList.Clear();
	}

	public virtual void Heal(int value, bool animated = false)
	{
		EffectManager.Instance.ShowDamageLabel(this.transform.localPosition, "+", value, Color.green);
		m_hp.Add(value);
		this.UpdateHPLabel(true);
	}

	public void SetHPBarParent(bool removeParent)
	{
		// Detaching moves the bar to the tile's parent so it no longer follows the tile;
		// reattaching also restores the position saved in Start.
		if(removeParent)
			m_hpBar.transform.parent = this.transform.parent;
		else
		{
			m_hpBar.transform.parent = this.transform;
			m_hpBar.transform.localPosition = m_defaultHpBarPos;
		}		
	}
	
	public virtual bool IsHit()
	{
		return true;
	}

	public virtual bool TakeDamage(int damage, TileUnit attacker, DAMAGE_TYPE type, DAMAGE_EFFECT_TYPE eftType, float hitDelay = 0f)
	{
		bool isHit = false;
		// Direct damage always lands; otherwise IsHit decides, and a miss zeroes the damage so HP
		// is untouched and no damage label appears.
		if(IsHit() || type == DAMAGE_TYPE.DIRECT)
			isHit = true;
		else
			damage = 0;

		if(isHit)
		{
			if(m_isFrozen)
				damage = GameUtils.GetFrozenDamage(damage);

			//GAME SESSION RECORD
			if(attacker != null && attacker.TileType == TILE_TYPE.ALIEN && type == DAMAGE_TYPE.MELEE)
			{
				// Only melee hits by an ALIEN attacker feed the session's top melee damage record.
				Singleton<GameSession>.Instance.SetTopMeleeDamage(damage);
			}

			m_hp.Substract(damage);
		}

		// HP is already reduced here; the delay only postpones the effects, the damage label and
		// the HP bar update, so IsDied can be true before the bar shows it.
		StartCoroutine(PlayTakeDamageAnimationCoroutine(eftType, true, damage, hitDelay));

		return isHit;
	}

	private IEnumerator PlayTakeDamageAnimationCoroutine(DAMAGE_EFFECT_TYPE type, bool shake, int damage, float delay)
	{
		if(delay > 0)
			yield return new WaitForSeconds(delay);
		
		PlayTakeDamageAnimation(type, shake);
		// Zero damage, as from a miss, still shakes and flashes but shows no label.
		if(damage > 0)
		{
			EffectManager.Instance.ShowDamageLabel(this.transform.localPosition, "-", damage, Color.red);
			UpdateHPLabel(true);
		}		
	}
	
	protected virtual void PlayTakeDamageAnimation(DAMAGE_EFFECT_TYPE type, bool shake)
	{
		switch(type)
		{
		case DAMAGE_EFFECT_TYPE.MELEE :
			EffectManager.Instance.ShowFX(FX.MELEE_HIT, (Vector2)this.transform.localPosition);
			break;
		
		case DAMAGE_EFFECT_TYPE.WEAPON :
			EffectManager.Instance.ShowFX(FX.ROBOT_HIT_BY_WEAPON, (Vector2)this.transform.localPosition);
			break;
		
		case DAMAGE_EFFECT_TYPE.ELECTRIC :
			ParticleSystem elEft = EffectManager.Instance.GetFXObject(FX.ELECTRIC_HIT);
			elEft.transform.parent = this.transform;
			elEft.transform.localPosition = Vector3.zero;
			// The same particle object may come back on a later hit, so it is added at most once.
			if(m_attachedParticleList.IndexOf(elEft) < 0)
				m_attachedParticleList.Add(elEft);
			break;
		
		case DAMAGE_EFFECT_TYPE.BURN :
			ParticleSystem fireEft = EffectManager.Instance.GetFXObject(FX.FIRE_BURN);
			fireEft.transform.parent = this.transform;
			fireEft.transform.localPosition = Vector3.zero;
			if(m_attachedParticleList.IndexOf(fireEft) < 0)
				m_attachedParticleList.Add(fireEft);			
			AudioManager.Instance.PlaySoundEffect(Audio.TILE_FIRE);
			break;
		}

		if(shake)
		{
			// A running shake is completed before its reference is replaced by the new one; the
			// red flash below is handled the same way.
			if(m_hitSequence != null && m_hitSequence.IsPlaying())
				m_hitSequence.Complete();
				
			m_hitSequence = EffectManager.Instance.ShakeUnitSprite(this);
		}
		
		if(m_hitTweener != null && m_hitTweener.IsPlaying())
			m_hitTweener.Complete();
		
		m_hitTweener = EffectManager.Instance.FlashToColor(m_sprite, Color.red);
	}
	
	public virtual void UpdateHPLabel(bool animated)
	{
		if(m_hpBar != null)
		{
			Rect tmp = m_hpBar.ClipRect;
			tmp.width = m_hp.GetPercent();
			m_hpBar.ClipRect = tmp;
		}
	}

	public virtual void UpdateAttackLabel()
	{
		// Shows base damage only; m_damageModifier is not included.
		m_atkLabel.text = m_damage.ToString();
	}

	//=======================================================================================
	//															OVERRIDE FUNCTIONS
	public override void SetMovingEffects (bool value)
	{
		base.SetMovingEffects (value);
		if(!value)
			this.SetIsBeingPushed(false);
	}

	public override void SetSortingLayer (int order)
	{
		base.SetSortingLayer (order);
		if(m_hpBar != null)
		{
			// Stacks the bar fill above its empty frame and both above the frozen overlay, all
			// above the unit sprite at order.
			m_hpBar.SortingOrder = order + 5;
			m_hpBarEmpty.SortingOrder = order + 4;
		}

		if(m_frozenSprite != null)
		{
			m_frozenSprite.SortingOrder = order + 3;
		}
	}

	public override bool AddStatusEffect (StatusEffect effect, bool stackable = false)
	{
		// When the base call returns true, nothing below runs and true is returned.
		bool dupEffect = base.AddStatusEffect(effect, stackable);

		if(!dupEffect)
		{
			switch(effect.StatusEffectType)
			{
			case STATUS_EFFECT_TYPE.FREEZE : 
				this.SetIsFrozen(true);
				break;
			
			case STATUS_EFFECT_TYPE.POISON : 
				this.SetIsPoisoned(true);
				break;
			
			case STATUS_EFFECT_TYPE.DAMAGE_MODIFIER :
				m_damageModifier += effect.Value;
				UpdateAttackLabel();
				break;

			// Types other than freeze, poison and damage modifier return false and are not added
			// to m_statusEffectList.
			default : return false;
			}
			m_statusEffectList.Add(effect);
		}

		return true;
	}

	public override bool ResetStatusEffect (StatusEffect effect)
	{
		// Mirrors AddStatusEffect: only when the base call returns false are the flags and
		// modifier undone, e.g. a +3 modifier taking 13 damage back to 10.
		bool success = base.ResetStatusEffect(effect);
		if(!success)
		{
			switch(effect.StatusEffectType)
			{
			case STATUS_EFFECT_TYPE.FREEZE : 
				this.SetIsFrozen(false);
				break;
			
			case STATUS_EFFECT_TYPE.POISON : 
				this.SetIsPoisoned(false);
				break;
				
			case STATUS_EFFECT_TYPE.DAMAGE_MODIFIER :
				m_damageModifier -= effect.Value;
				UpdateAttackLabel();
				break;
				
			default : return false;
			}
		}
		return true;
	}

	protected virtual void SetIsPoisoned(bool value)
	{
		m_isPoisoned = value;
	}

	protected virtual void SetIsFrozen(bool value)
	{
		m_isFrozen = value;
		if(value)
		{
			bool isBig = false;
			// Units with m_size.x above 1 get the big frozen overlay.
			if(m_size.x > 1) isBig = true;
			m_frozenSprite = EffectManager.Instance.GetFrozen(isBig);
			m_frozenSprite.transform.parent = this.transform;
			m_frozenSprite.transform.localPosition = Vector3.zero;
			DOTweenUtils.FadeIn(m_frozenSprite, 0.3f);
			// Re-applies the current order so the new overlay gets order + 3 above the sprite.
			this.SetSortingLayer(m_sprite.SortingOrder);
		}
		else
		{
			if(m_frozenSprite != null)
			{
				// Fades the overlay out and drops the reference, so a second unfreeze does
				// nothing.
				EffectManager.Instance.FadeOutSprite(m_frozenSprite, true);
				m_frozenSprite = null;
			}
		}
	}
}
