/*
 * Represents a robot monster on the map, built on TileUnit, and drives its visuals: body sprite,
 * red-eye warning, status icons, weapon blockers, dash trail and poison particles. SetMonsterData
 * sets it up: it stores ids and loot, turns a percent attack into a number, then calls SetStat,
 * UpdateSprite and SetMonsterType. SetActivePower and SetPassivePower attach powers and link each
 * one back to this unit through SetUser. AddStatusEffect and ResetStatusEffect map effects the
 * base class does not handle onto flags, and each flag setter shows or hides an icon taken from
 * m_iconSprites and keyed in m_iconDict. Reset clears the flags, effects and power links.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// IComparable is implemented explicitly; ordering by health goes through the comparers returned by
/// SortByHealth.
/// </summary>
public class TileMonster : TileUnit, System.IComparable<TileMonster>
{
	/// <summary>
	/// Eye overlay that Awake hides and dereferences, so it must be assigned beforehand. It appears
	/// when the active power is about to fire, or for half a second when a passive power triggers.
	/// </summary>
	public tk2dSprite m_redEyeSprite = null;
	/// <summary>
	/// Status icon slots. UpdateIconSpritesPosition indexes slots 0 to 2, so at least three are
	/// needed. GetNextIcon hands out the first inactive one.
	/// </summary>
	public List<tk2dSprite> m_iconSprites = null;
	
	protected MONSTER_TYPE m_monsterType;
    protected MONSTER_POWER_SHOOT_TYPE m_shootType;
	protected int m_monsterId;
	
	protected bool m_isConfused;
	protected bool m_isRobotLinked;
    protected bool m_isDeadShock;
	protected bool m_isTargetedByWeapon;
	protected bool m_isInvincible;
	protected bool m_isStunned;
	protected bool m_isDamageReduced;

	protected int m_bonusDamage;
	protected int m_cooldown;

	protected bool m_isLifeCore;

    protected LootSet m_loot;
    protected int m_goldModifier;

    /// <summary>
    /// Stays -1 from Awake until SetMonsterTag assigns a value.
    /// </summary>
    protected int m_monsterTag;

    /// <summary>
    /// One-shot pending move; DIRECTION.TOTAL means no move is pending. The MoveDirection getter
    /// consumes it.
    /// </summary>
    protected DIRECTION m_moveDirection;
	
	/// <summary>
	/// Count of blocking charges, set to 2 by InitWeaponBlocker and changed through
	/// SetWeaponBlockerCount. It is kept apart from m_weaponBlockers, which tracks only the
	/// sprites.
	/// </summary>
	protected int m_blockerCount;
    protected int m_uniqueObjectId;
	
	protected bool m_isValidatedByDejavu;
	
	protected tk2dSprite m_equipSprite = null;
	
	protected tk2dSpriteAnimator m_spriteAnim;
	protected MonsterActivePower m_activePower;
	protected MonsterPassivePower m_passivePower;
	/// <summary>
	/// Handle of the pending hide coroutine, kept so that a later passive trigger or Reset can stop
	/// it.
	/// </summary>
	private Coroutine m_redEyeCoroutine;
	/// <summary>
	/// Set by whichever of SetActivePower or SetPassivePower ran last; each overwrites it.
	/// </summary>
	private bool m_hasRedEye;
	
	/// <summary>
	/// Facing saved when a stun or freeze forces DIRECTION.TOTAL, then restored when that state
	/// ends. Stun and freeze share this single slot.
	/// </summary>
	private DIRECTION m_oldFacing;
	/// <summary>
	/// Maps the keys "target", "stun", "confuse" and "enfeebler" to the icon slot each one
	/// occupies. A key is added only when its flag turns on and removed only when it turns off, so
	/// a key is never added twice.
	/// </summary>
	private Dictionary<string, tk2dSprite> m_iconDict;
	private RobotQuantumEffect m_effectQuantum;
	private ParticleSystem m_trailParticle;
	/// <summary>
	/// Two slots, left and right. A removed slot becomes null, and the whole array becomes null
	/// once both are gone; ResetPowers relies on that to end its loop.
	/// </summary>
	private tk2dBaseSprite[] m_weaponBlockers;

	/// <summary>
	/// Runs base.Awake first, then sets every monster field to its default. A new unit starts as a
	/// 1x1 BASIC type with no powers and no pending move.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		m_spriteName = "robot";
		m_bonusDamage = 0;
		m_activePower = null;
		m_passivePower = null;
		m_redEyeCoroutine = null;
		m_isConfused = false;
		m_isInvincible = false;
		m_isRobotLinked = false;
		m_isLifeCore = false;
		m_hasRedEye = false;
		m_cooldown = 0;
		m_blockerCount = 0;
		m_goldModifier = 0;
        m_isDeadShock = false;
		m_loot = null;
        m_monsterTag = -1;
		m_isTargetedByWeapon = false;
        m_moveDirection = DIRECTION.TOTAL;
        m_effectQuantum = null;
        m_trailParticle = null;
        m_isDamageReduced = false;
        m_equipSprite = null;
		
		m_type = TILE_TYPE.MONSTER;
		m_monsterType = MONSTER_TYPE.BASIC;
        m_shootType = MONSTER_POWER_SHOOT_TYPE.NONE;
		m_redEyeSprite.gameObject.SetActive(false);

		m_iconDict = new Dictionary<string, tk2dSprite>();
		
		m_oldFacing = DIRECTION.TOTAL;
		m_weaponBlockers = null;
	}

    /// <summary>
    /// Reading this consumes the value. The stored direction is returned and reset to TOTAL, so
    /// SetMoveDirection(LEFT) followed by two reads gives LEFT and then TOTAL.
    /// </summary>
    public DIRECTION MoveDirection
    {
        get
        {
            if (m_moveDirection == DIRECTION.TOTAL)
                return m_moveDirection;

            DIRECTION dir = m_moveDirection;
            m_moveDirection = DIRECTION.TOTAL;
            return dir;
        }
    }

    /// <summary>
    /// A boss moves SizeX cells per step, for example 2 for a 2x2 boss. Every other type moves one
    /// cell.
    /// </summary>
    public int MoveSteps
    {
        get
        {
            if (m_monsterType == MONSTER_TYPE.BOSS)
                return SizeX;
            return 1;
        }
    }

    public tk2dSprite EquipmentSprite
    {
        get { return m_equipSprite; }
    }

    /// <summary>
    /// Spawners are the only type that cannot be selected.
    /// </summary>
    public bool IsSelectable
    {
        get { return m_monsterType != MONSTER_TYPE.SPAWNER; }
    }
    public bool IsValidatedByDejavu
    {
        get { return m_isValidatedByDejavu; }
    }

    public MONSTER_POWER_SHOOT_TYPE PowerShootType
    {
        get { return m_shootType; }
    }

    public string RobotSpriteName
    {
        get { return m_spriteName; }
    }
    public int GoldModifier
    {
        get { return m_goldModifier; }
    }
    public bool IsLifeCore
    {
        get { return m_isLifeCore; }
    }
    public int MonsterTag
    {
        get { return m_monsterTag; }
    }
    public int Cooldown
    {
        get { return m_cooldown; }
    }
    public int WeaponBlockerCount
    {
        get { return m_blockerCount; }
    }
    public bool IsStunned
    {
        get { return m_isStunned; }
    }
    public bool IsTargetedByWeapon
    {
        get { return m_isTargetedByWeapon; }
    }
    /// <summary>
    /// Adds the bonus on top of the base value; a base of 10 with SetBonusDamage(5) gives 15.
    /// </summary>
    public override int Damage
    {
        get { return base.Damage + m_bonusDamage; }
    }
    public int BonusDamage
    {
        get { return m_bonusDamage; }
    }
    public bool IsInvincible
    {
        get { return m_isInvincible; }
    }
    public bool IsConfused
    {
        get { return m_isConfused; }
    }
    public bool IsDeadShock
    {
        get { return m_isDeadShock; }
    }
	public bool IsRobotLinked
	{
		get { return m_isRobotLinked; }
	}
	public MONSTER_TYPE MonsterType
	{
		get { return m_monsterType; }
	}
	public MonsterActivePower ActivePower
	{
		get { return m_activePower; }
	}
    public bool IsActivePowerCharged
    {
        get
        {
            if (m_activePower == null)
                return false;

            return m_activePower.IsCharged();
        }
    }
	public MonsterPassivePower PassivePower
	{
		get { return m_passivePower; }
	}
	public bool HasPower
	{
		get { return m_activePower != null || m_passivePower != null; }
	}

	public int MonsterId
	{
		get { return m_monsterId; }
	}
	
	public string MonsterName
	{
		get { return Language.Get(m_spriteName, "Robot"); }
	}

    public int UniqueObjectId
    {
        get { return m_uniqueObjectId; }
    }
	
	/// <summary>
	/// An invincible monster reports that it was not hit. Every other monster reports a hit.
	/// </summary>
	public override bool IsHit()
	{
		if (m_isInvincible)
			return false;
		
		return true;
	}
	
	/// <summary>
	/// A life core never counts as died, whatever the base class reports.
	/// </summary>
	public override bool IsDied
	{
		get 
		{
            if (m_isLifeCore)
                return false;

            return base.IsDied;
		}
	}

    /// <summary>
    /// True only when the monster is not confused, frozen or stunned.
    /// </summary>
    public bool IsNormal
    {
        get { return !m_isConfused && !m_isFrozen && !m_isStunned; }
    }

    public LootSet Loot
    {
        get { return m_loot; }
    }

	public void SetIsValidatedByDejavu(bool value)
	{
		m_isValidatedByDejavu = value;
	}

    /// <summary>
    /// Scans the slots in order, activates the first one that is not active and enabled, and
    /// returns it. When every slot is in use it logs an error and returns null.
    /// </summary>
    private tk2dSprite GetNextIcon()
    {
        for (int i = 0; i < m_iconSprites.Count; ++i)
        {
            if (!m_iconSprites[i].isActiveAndEnabled)
            {
                m_iconSprites[i].gameObject.SetActive(true);
                return m_iconSprites[i];
            }
        }

        Debug.LogError("Status Icon not enough!");
        return null;
    }

    public void SetMonsterTag(int tag)
    {
        m_monsterTag = tag;
    }
	
	/// <summary>
	/// Decrements the cooldown and returns true only on the call that brings it to exactly 0. A
	/// cooldown of 3 returns false, false, then true.
	/// </summary>
	public bool StepLifeCore()
	{
		m_cooldown--;
		if (m_cooldown == 0)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Does not refresh the sprite. The life-core frame and the hidden HP bar appear on the next
	/// UpdateSprite call.
	/// </summary>
	public void SetIsLifeCore(bool value, int cooldown)
	{
		m_isLifeCore = value;
		m_cooldown = cooldown;
	}

    public void SetMoveDirection(DIRECTION dir)
    {
        m_moveDirection = dir;
    }
	
	public void SetBonusDamage(int damage)
	{
		m_bonusDamage = damage;
	}

    /// <summary>
    /// Slot 1 is centred, slot 0 is shifted right and slot 2 left. With an offset of 28 the x
    /// positions are 28, 0 and -28.
    /// </summary>
    private void UpdateIconSpritesPosition(float offset)
    {
        Vector3 normal = Vector3.zero;
        m_iconSprites[1].transform.localPosition = normal;

        Vector3 rightPos = normal;
        rightPos.x += offset;
        m_iconSprites[0].transform.localPosition = rightPos;

        Vector3 leftPos = normal;
        leftPos.x -= offset;
        m_iconSprites[2].transform.localPosition = leftPos;
    }

    /// <summary>
    /// BASIC and ELITE are 1x1 with an icon offset of 28; every other type is 2x2 with an offset of
    /// 55. The HP bar is sized from the resulting m_size: scale 1 at y -38 for 1x1, stretched to x2
    /// at y -79 otherwise. A spawner instead becomes invincible and loses its HP bar. UpdateSprite
    /// runs before the size change, and m_isInvincible is set directly here without another sprite
    /// refresh.
    /// </summary>
    public void SetMonsterType(MONSTER_TYPE type)
    {
        m_monsterType = type;
        UpdateSprite();
        float offset = 28;
        if (type == MONSTER_TYPE.BASIC || type == MONSTER_TYPE.ELITE)
        {
            SetSize(Vector2.one);
        }
        else
        {
            offset = 55;
            SetSize(new Vector2(2, 2));
        }

        if (type != MONSTER_TYPE.SPAWNER)
        {
            tk2dSprite spr = m_hpBar.GetComponentInChildren<tk2dSprite>();
            if (spr != null)
            {
                if (m_size.x == 1 && m_size.y == 1)
                {
                    m_hpBar.scale = Vector3.one;
                    spr.scale = m_hpBar.scale;
                    m_defaultHpBarPos.y = -38;
                }
                else
                {
                    m_hpBar.scale = new Vector3(2, 1, 1);
                    spr.scale = m_hpBar.scale;
                    m_defaultHpBarPos.y = -79;
                }

                m_hpBar.transform.localPosition = m_defaultHpBarPos;
            }
        }
        else
        {
            m_isInvincible = true;
            m_hpBar.gameObject.SetActive(false);
        }

        UpdateIconSpritesPosition(offset);
    }

    /// <summary>
    /// Parents the sprite to this unit at its local origin. Passing null only clears the reference.
    /// </summary>
    public void SetEquipmentSprite(tk2dSprite sprite)
    {
        m_equipSprite = sprite;
        if (m_equipSprite != null)
        {
            m_equipSprite.transform.parent = transform;
            m_equipSprite.transform.localPosition = Vector3.zero;
        }
    }
	
	/// <summary>
	/// When the power has red eyes, loads the "&lt;spriteName&gt;_eye" frame into the eye overlay.
	/// SetUser then links the power back to this unit. m_spriteName must already be set, which
	/// SetMonsterData does.
	/// </summary>
	public void SetActivePower(MonsterActivePower active)
	{
		m_activePower = active;
		if (m_activePower != null)
		{
			m_hasRedEye = active.HasRedEyes ();
			if (m_hasRedEye)
				m_redEyeSprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_eye");
			m_activePower.SetUser(this);
		}
	}
	
	/// <summary>
	/// Works like SetActivePower. A BLOCK_WEAPON passive also creates the two blocker sprites
	/// before it is linked through SetUser.
	/// </summary>
	public void SetPassivePower(MonsterPassivePower passive)
	{
		m_passivePower = passive;
		if (m_passivePower != null)
		{
			m_hasRedEye = passive.HasRedEyes();
			if (m_hasRedEye)
				m_redEyeSprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_eye");
			
			if (m_passivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.BLOCK_WEAPON)
			{
				InitWeaponBlocker();
			}
			
			m_passivePower.SetUser(this);
		}
	}

    /// <summary>
    /// Needs an active power, because it is dereferenced without a check. It steps the power, then
    /// shows the eyes with a warning sound if the power now reports that it is preparing to
    /// activate. It returns the result of StepActivePower.
    /// </summary>
    public bool ChargeActivePower()
    {
        bool ret = m_activePower.StepActivePower();
        UpdateRedEyeSprite();

        return ret;
    }
	
	/// <summary>
	/// Sets the count absolutely, or adds to it when relative is true; a count of 2 with (-1, true)
	/// gives 1.
	/// </summary>
	public void SetWeaponBlockerCount(int value, bool relative)
	{
		if (relative == false)
			m_blockerCount = value;
		else
			m_blockerCount += value;	
	}
	
	/// <summary>
	/// Fetches blocker sprites 0 and 1 from EffectManager and gives them the left and right part
	/// frames. Each is parented at the local origin and sorted two above the body, the same +2 that
	/// SetSortingLayer uses.
	/// </summary>
	public void InitWeaponBlocker()
	{
		m_blockerCount = 2;
		m_weaponBlockers = new tk2dBaseSprite[m_blockerCount];
		for (int i = 0; i < m_weaponBlockers.Length; i++)
		{
			m_weaponBlockers[i] = EffectManager.Instance.GetRobotWeaponBlocker(i);
			if (i == 0)
			{
				m_weaponBlockers[i].SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), "robot_defusermega_part_left");
			}
			else
			{
				m_weaponBlockers[i].SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), "robot_defusermega_part_right");
			}
			m_weaponBlockers[i].transform.parent = transform;
			m_weaponBlockers[i].SortingOrder = Sprite.SortingOrder + 2;
			m_weaponBlockers[i].transform.localPosition = Vector3.zero;
			m_weaponBlockers[i].transform.localRotation = Quaternion.identity;
		}
	}
	
	/// <summary>
	/// Removes one blocker per call. When both remain, Random.Range(0, 2) picks index 0 or 1 and
	/// that sprite goes back to the pool. Otherwise the one still present is removed. The array is
	/// dropped after the second removal, so a non-null array always holds at least one sprite.
	/// </summary>
	public void RemoveWeaponBlocker(bool animated = true)
	{
		if (m_weaponBlockers != null)
		{
			if (m_weaponBlockers[0] != null && m_weaponBlockers[1] != null)
			{
				int random = Random.Range(0, 2);
				
				EffectManager.Instance.AddRobotWeaponBlockerToPool(m_weaponBlockers[random]);
				m_weaponBlockers[random] = null;
			}
			else
			{
				int index = 0;
				if (m_weaponBlockers[1] != null)
					index = 1;
				
				EffectManager.Instance.AddRobotWeaponBlockerToPool(m_weaponBlockers[index]);
				m_weaponBlockers[index] = null;
			}
			
			if (animated)
				EffectManager.Instance.ShowFX(FX.WEAPON_BLOCKER, transform.localPosition);
			
			if (m_weaponBlockers[0] == null && m_weaponBlockers[1] == null)
				m_weaponBlockers = null;
		}
	}

    /// <summary>
    /// Only ever shows the eyes. Hiding is done by ActivatingPower, Reset, ResetPowers and the
    /// directional facings of dash and drill robots.
    /// </summary>
    private void UpdateRedEyeSprite()
    {
        if (m_activePower != null && m_activePower.IsPrepareToActivate())
        {
            AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_WARNING);
            m_redEyeSprite.gameObject.SetActive(true);
        }
    }
	
	/// <summary>
	/// Waits for the delay, hides the eyes and clears the handle so that no later call stops a
	/// coroutine that has already finished.
	/// </summary>
	private IEnumerator HideRedEyeSpriteCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		m_redEyeSprite.gameObject.SetActive(false);
		
		m_redEyeCoroutine = null;
	}
	
	/// <summary>
	/// Stops any pending hide first, so a second trigger within the window restarts the full 0.5
	/// second display instead of being cut short by the earlier timer.
	/// </summary>
	public void ActivatingPassivePower()
	{
		if (m_redEyeCoroutine != null)
			StopCoroutine(m_redEyeCoroutine);
		
		if (m_hasRedEye)
		{
			m_redEyeSprite.gameObject.SetActive(true);
			m_redEyeCoroutine = StartCoroutine(HideRedEyeSpriteCoroutine(0.5f));
		}
	}
	
	/// <summary>
	/// When deactivating, resets the active power and hides the eyes. UpdateRedEyeSprite then shows
	/// them again with the warning sound if the reset power still reports that it is preparing to
	/// activate.
	/// </summary>
	public void ActivatingPower(bool activate)
	{
		if (activate)
		{
		}
		else
		{
			if (m_activePower != null)
				m_activePower.Reset();
			m_redEyeSprite.gameObject.SetActive(false);
            UpdateRedEyeSprite();
		}
	}
	
	/// <summary>
	/// The trail particle is fetched once and reused afterwards. It sits behind the direction of
	/// motion at 45 units per cell of width, so a 2x2 boss moving UP gets y = -90. Other directions
	/// leave the offset at zero.
	/// </summary>
	public void SetDashTrail(bool visible, DIRECTION dir)
	{
		if (visible)
		{
			if (m_trailParticle == null)
			{
				m_trailParticle = EffectManager.Instance.GetFXObject(FX.DASH_TRAIL);
				m_trailParticle.transform.parent = transform;
            }

            float offsetDistance = 45;
            Vector3 offset = Vector3.zero;
            switch (dir)
            {
                case DIRECTION.UP:
                    offset.y -= offsetDistance * m_size.x;
                    break;
                case DIRECTION.DOWN:
                    offset.y += offsetDistance * m_size.x;
                    break;
                case DIRECTION.LEFT:
                    offset.x += offsetDistance * m_size.x;
                    break;
                case DIRECTION.RIGHT:
                    offset.x -= offsetDistance * m_size.x;
                    break;
            }

            m_trailParticle.gameObject.SetActive(true);
            m_trailParticle.transform.localPosition = offset;
            m_trailParticle.Play();
		}
        else
        {
            if (m_trailParticle != null)
            {
                m_trailParticle.Stop(true);
                m_trailParticle.gameObject.SetActive(false);
            }
        }
	}

    /// <summary>
    /// With isAtkPercent, atk is a percentage of the player's HP, rounded up: player HP 255 and atk
    /// 10 give ceil(25.5) = 26. Sprite name and stats are stored before UpdateSprite, because that
    /// method picks sprite data by name. SetMonsterType then refreshes the sprite again for the new
    /// type.
    /// </summary>
    public void SetMonsterData(int monsterId, string spriteName, int hp, int atk, bool isAtkPercent,
        MONSTER_TYPE type, MONSTER_POWER_SHOOT_TYPE eftType, LootSet loot, int goldValue,
        int uniqueObjectId)
	{
		m_monsterId = monsterId;
        m_shootType = eftType;
		m_spriteName = spriteName;
        m_loot = loot;
        m_goldModifier = goldValue;
        m_uniqueObjectId = uniqueObjectId;

        if (isAtkPercent)
        {
            atk = Mathf.CeilToInt(Singleton<UserPlayer>.Instance.UnitStat.m_hp * atk * 0.01f);
        }

        SetStat(hp, atk);
        UpdateSprite();
        SetMonsterType(type);
	}

    /// <summary>
    /// The animator is added only once, but its library is reloaded from the current sprite name on
    /// every call, so a changed robot gets the matching clips.
    /// </summary>
    public void SetMonsterAnim(string clip)
    {
        if (m_spriteAnim == null)
        {
            m_spriteAnim = gameObject.AddComponent<tk2dSpriteAnimator>();
        }
        m_spriteAnim.Library = GameSpriteManager.Instance.GetRobotAnimation(m_spriteName);

        m_spriteAnim.enabled = true;
        m_spriteAnim.Play(clip);
    }
	
	/// <summary>
	/// Clears the flags through their setters rather than the fields, so that status icons, the
	/// quantum effect and the titanium sprite are released too. The eye coroutine is stopped before
	/// m_hasRedEye is cleared, and the powers are detached last.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

        transform.rotation = Quaternion.identity;
		
		m_bonusDamage = 0;
		m_blockerCount = 0;
		m_redEyeSprite.gameObject.SetActive(false);
		if (m_redEyeCoroutine != null)
		{
			StopCoroutine(m_redEyeCoroutine);
			m_redEyeCoroutine = null;
		}
		m_hasRedEye = false;
		SetIsLifeCore(false, 0);
		SetIsConfused(false);
		SetIsRobotLinked(false);
        SetIsDeadShock(false);
		SetIsStunned(false);
		SetIsInvincible(false);
        SetIsDamageReduced(false);
		SetIsTargetedByWeapon(false);

        if (m_spriteAnim != null)
        {
            m_spriteAnim.StopAndResetFrame();
            m_spriteAnim.enabled = false;
        }
		
		ResetPowers();
	}

    /// <summary>
    /// Removes blockers without FX until the array is null, which takes at most two passes. It then
    /// resets each power and unlinks it from this unit. The power fields themselves stay assigned.
    /// </summary>
    public void ResetPowers()
    {
        if (m_passivePower != null)
        {
            while (m_weaponBlockers != null)
            {
                RemoveWeaponBlocker(animated: false);
            }
            m_passivePower.Reset();
            m_passivePower.SetUser(null);
        }
        if (m_activePower != null)
        {
            m_redEyeSprite.gameObject.SetActive(false);
            m_activePower.Reset();
            m_activePower.SetUser(null);
        }
    }
	
	/// <summary>
	/// The healing FX plays only when the heal is animated.
	/// </summary>
	public override void Heal(int value, bool animated)
	{
		base.Heal(value, animated);
		if (animated)
			EffectManager.Instance.ShowFX(FX.ROBOT_HEALING, transform.localPosition);
	}

    /// <summary>
    /// For a TRAPPER passive, the equipment sprite is placed on the edge the robot faces, 20 units
    /// inside half the body bounds, and rotated to match. For a body 100 tall facing UP that gives
    /// y = 30 and z = 180. LEFT reuses the "_right" frame mirrored through scale.x = -1. TOTAL
    /// hides the equipment and restores the base frame.
    /// </summary>
    override public void SetSpriteFacing(DIRECTION facing)
    {
        base.SetSpriteFacing(facing);

        if (m_passivePower != null && m_passivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.TRAPPER)
        {
            if (m_equipSprite != null)
            {
                Vector3 scale = Vector3.one;
                m_equipSprite.gameObject.SetActive(true);
                Vector3 localPos = m_equipSprite.transform.localPosition;
                Vector3 mainEulerAngle = m_sprite.transform.localEulerAngles;
                switch (facing)
                {
                    case DIRECTION.UP:
                        localPos.x = 0;
                        localPos.y = m_sprite.GetBounds().size.y * 0.5f - 20;
                        mainEulerAngle.z = 180;
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_up");
                        break;
                    case DIRECTION.DOWN:
                        localPos.x = 0;
                        localPos.y = -(m_sprite.GetBounds().size.y * 0.5f - 20);
                        mainEulerAngle.z = 0;
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_down");
                        break;
                    case DIRECTION.LEFT:
                        localPos.x = -(m_sprite.GetBounds().size.x * 0.5f - 20);
                        localPos.y = 0;
                        mainEulerAngle.z = -90;
                        scale.x = -1;
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_right");
                        break;
                    case DIRECTION.RIGHT:
                        localPos.x = m_sprite.GetBounds().size.x * 0.5f - 20;
                        localPos.y = 0;
                        mainEulerAngle.z = 90;
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_right");
                        break;
                    case DIRECTION.TOTAL:
                        m_equipSprite.gameObject.SetActive(false);
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName);
                        break;
                }
                m_equipSprite.transform.localPosition = localPos;
                m_equipSprite.transform.localEulerAngles = mainEulerAngle;
                m_sprite.scale = scale;
            }
            else
            {
                Debug.Log("Effect sprite is NULL");
            }
        }

        if (m_activePower != null)
        {
            // Dash and drill robots switch to directional frames and hide their eyes while facing
            // a direction. LEFT again mirrors the "_right" frame, and TOTAL restores the base
            // frame.
            if (m_activePower.m_activeType == ACTIVE_MONSTER_POWER_TYPE.DASH || m_activePower.m_activeType == ACTIVE_MONSTER_POWER_TYPE.DRILL)
            {
                Vector3 scale = Vector3.one;
                switch (facing)
                {
                    case DIRECTION.TOTAL:
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName);
                        break;
                    case DIRECTION.UP:
                        m_redEyeSprite.gameObject.SetActive(false);
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_up");
                        break;
                    case DIRECTION.DOWN:
                        m_redEyeSprite.gameObject.SetActive(false);
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_down");
                        break;
                    case DIRECTION.LEFT:
                        m_redEyeSprite.gameObject.SetActive(false);
                        scale.x = -1;
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_right");
                        break;
                    case DIRECTION.RIGHT:
                        m_redEyeSprite.gameObject.SetActive(false);
                        m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName + "_right");
                        break;
                }
                m_sprite.scale = scale;
            }
        }
    }
	
	public override bool TakeDamage(int damage, TileUnit attacker, DAMAGE_TYPE type, DAMAGE_EFFECT_TYPE eftType, float hitDelay = 0)
	{
        // Weapon damage becomes 0 for a BLOCK_WEAPON passive while m_blockerCount is at least 0.
        // The base call still runs, so hit handling happens with zero damage.
        if (type == DAMAGE_TYPE.WEAPON && m_passivePower != null && m_passivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.BLOCK_WEAPON && m_blockerCount >= 0)
		{
			damage = 0;
		}
		
		return base.TakeDamage(damage, attacker, type, eftType, hitDelay);
	}
	
	protected override void PlayTakeDamageAnimation(DAMAGE_EFFECT_TYPE type, bool shake)
	{
		// An invincible monster shows a shield flash, with the larger variant when SizeX > 1, plus
		// the titanium sound and shield FX, and skips the base hit animation.
		if (m_isInvincible)
		{
            tk2dSprite spr = EffectManager.Instance.GetTitaniumShield(SizeX > 1);
            spr.transform.localPosition = transform.localPosition;
            EffectManager.Instance.FlashSprite(spr, 0.12f, 0.1f, 0.2f);
            AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_TITANIUM);

            EffectManager.Instance.ShowFX(FX.HIT_SHIELD, transform.localPosition);
		}
		else
		{
            // Weapon hits show FX that depend on the passive power: a shield for WEAKEN_WEAPON,
            // and for ABSORB_WEAPON a damage-increase marker 50 units below the unit.
            if (m_passivePower != null && type == DAMAGE_EFFECT_TYPE.WEAPON)
            {
                if (m_passivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.WEAKEN_WEAPON)
                {
                    EffectManager.Instance.ShowFX(FX.HIT_SHIELD, transform.localPosition);
                }
                else if (m_passivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.ABSORB_WEAPON)
                {
                    Vector3 pos = transform.localPosition;
                    pos.y -= 50;
                    EffectManager.Instance.ShowFX(FX.INCREASE_DAMAGE, pos);
                }
                else if (m_passivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.BLOCK_WEAPON)
                {

                }
            }

			// Picks one of three hit sound variations before the base animation plays.
			AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.HIT_ROBOT_1, 3));
			
			base.PlayTakeDamageAnimation(type, shake);
		}
	}
	
	public override void PlayDeadAnimation(DESTROYED_EFFECT_TYPE type)
	{
		// DESTROY is handled here with the death sound, an ice break if the unit is frozen, and
		// the robot or boss FX chosen by type. Other destroy types go to the base class.
		if (type == DESTROYED_EFFECT_TYPE.DESTROY)
		{
			AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_DIED);
			
			if (m_isFrozen)
			{
				AudioManager.Instance.PlaySoundEffect(Audio.ICE_BREAK);
				EffectManager.Instance.ShowFX(FX.BREAK_ICE, transform.localPosition);
			}
			
			if (m_monsterType == MONSTER_TYPE.BASIC || m_monsterType == MONSTER_TYPE.ELITE)
				EffectManager.Instance.ShowFX(FX.ROBOT_DESTROYED, transform.localPosition);
			else
				EffectManager.Instance.ShowFX(FX.BOSS_DESTROYED, transform.localPosition);
		}
		else
		{
			base.PlayDeadAnimation(type);
		}
	}

	public override void UpdateSprite ()
	{
		// The HP bar is switched on first and hidden again only for a life core. Priority is
		// invincible, then life core, then the normal frame. An invincible type that is not BASIC,
		// ELITE or BOSS keeps its current frame.
		m_hpBar.gameObject.SetActive(true);

		if (m_isInvincible)
		{
			if (m_monsterType == MONSTER_TYPE.BASIC || m_monsterType == MONSTER_TYPE.ELITE)
				m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), "robot_titanium_bold");
			else if (m_monsterType == MONSTER_TYPE.BOSS)
				m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), "robot_b_titanium_bold");

		}
		else if (m_isLifeCore)
		{
			m_hpBar.gameObject.SetActive(false);
			m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), "robot_lifecore");
		}
		else
		{
			m_sprite.SetSprite(GameSpriteManager.Instance.GetRobotSpriteData(m_spriteName), m_spriteName);
		}
	}
	
	public override void SetSortingLayer(int order)
	{
		// Layering is body at order, eyes at +1, blockers at +2 and status icons at +6.
		base.SetSortingLayer(order);
		if (m_redEyeSprite != null)
			m_redEyeSprite.SortingOrder = order+1;
		
		if (m_weaponBlockers != null)
		{
			for (int i = 0; i < m_weaponBlockers.Length; i++)
			{
				if (m_weaponBlockers[i] != null)
					m_weaponBlockers[i].SortingOrder = order+2;
			}
		}

        for (int i = 0; i < m_iconSprites.Count; ++i)
        {
            m_iconSprites[i].SortingOrder = order + 6;
		}
	}
	
	//GamePlay
	public override bool AddStatusEffect(StatusEffect effect, bool stackable = false)
	{
		// When the base class does not take the effect, the types handled here set their flag, and
		// the effect is added to m_statusEffectList. Any other type returns false. When the base
		// class does take it, a DAMAGE_MODIFIER also shows the enfeebler icon.
		bool add = base.AddStatusEffect(effect, stackable);
		if (!add)
		{
			if (effect.StatusEffectType == STATUS_EFFECT_TYPE.CONFUSE)
			{
				SetIsConfused(true);
			}
			else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.ROBOT_LINKED)
			{
				SetIsRobotLinked(true);
			}
			else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.STUN)
			{
				SetIsStunned(true);
			}
            else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.DEAD_SHOCK)
            {
                SetIsDeadShock(true);
            }
			else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.INVINCIBLE)
			{
				SetIsInvincible(true);
			}
			else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.TARGETED_BY_WEAPON)
			{
				SetIsTargetedByWeapon(true);
			}
			else
				return false;
			
			m_statusEffectList.Add(effect);
		}
        else
        {
            if (effect.StatusEffectType == STATUS_EFFECT_TYPE.DAMAGE_MODIFIER)
            {
                SetIsDamageReduced(true);
            }
        }
		
		return true;
	}
	
	public override bool ResetStatusEffect(StatusEffect effect)
	{
		// Mirrors AddStatusEffect: clears the flag for the types handled here and returns false
		// for any other type the base class did not reset.
		bool reset = base.ResetStatusEffect(effect);
		if (!reset)
		{
			if (effect.StatusEffectType == STATUS_EFFECT_TYPE.CONFUSE)
			{
				SetIsConfused(false);
			}
			else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.ROBOT_LINKED)
			{
				SetIsRobotLinked(false);
			}
			else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.STUN)
			{
				SetIsStunned(false);
			}
            else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.DEAD_SHOCK)
            {
                SetIsDeadShock(false);
            }
			else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.INVINCIBLE)
			{
				SetIsInvincible(false);
			}
			else if (effect.StatusEffectType == STATUS_EFFECT_TYPE.TARGETED_BY_WEAPON)
			{
				SetIsTargetedByWeapon(false);
			}
			else
				return false;
		}
        else
        {
            if (effect.StatusEffectType == STATUS_EFFECT_TYPE.DAMAGE_MODIFIER)
            {
                SetIsDamageReduced(false);
            }
        }
		
		return true;
	}
    /// <summary>
    /// Refreshes the sprite so that the titanium frame appears or disappears with the flag.
    /// </summary>
    protected void SetIsInvincible(bool value)
    {
        m_isInvincible = value;
        UpdateSprite();
    }

    protected void SetIsRobotLinked(bool value)
    {
        m_isRobotLinked = value;
    }

    protected void SetIsTargetedByWeapon(bool value)
    {
        // Acts only when the value changes. This guarantees that the "target" key exists when it
        // is removed and is absent when it is added.
        if (m_isTargetedByWeapon != value)
        {
            if (value)
            {
                var icon = GetNextIcon();
                icon.SetSprite("eft_icon_aim");
                m_iconDict.Add("target", icon);
            }
            else
            {
                var icon = m_iconDict["target"];
                icon.gameObject.SetActive(false);
                m_iconDict.Remove("target");
            }

            m_isTargetedByWeapon = value;
        }
    }

    protected void SetIsStunned(bool value)
    {
        if (m_isStunned != value)
        {
            if (value)
            {
                var icon = GetNextIcon();
                icon.SetSprite("eft_icon_stunner");
                m_iconDict.Add("stun", icon);

                // Saves the facing and forces TOTAL so that the directional frame drops while
                // stunned. Clearing the stun restores m_oldFacing, which keeps its earlier value
                // if the facing was already TOTAL.
                if (m_facing != DIRECTION.TOTAL)
                {
                    m_oldFacing = m_facing;
                    SetSpriteFacing(DIRECTION.TOTAL);
                }
            }
            else
            {
                var icon = m_iconDict["stun"];
                icon.gameObject.SetActive(false);
                m_iconDict.Remove("stun");

                SetSpriteFacing(m_oldFacing);
            }

            m_isStunned = value;
        }
    }

    protected void SetIsConfused(bool value)
    {
        if (m_isConfused != value)
        {
            if (value)
            {
                var icon = GetNextIcon();
                icon.SetSprite("eft_icon_hypnotist");
                m_iconDict.Add("confuse", icon);
            }
            else
            {
                var icon = m_iconDict["confuse"];
                icon.gameObject.SetActive(false);
                m_iconDict.Remove("confuse");
            }
            m_isConfused = value;
        }
    }

    protected void SetIsDamageReduced(bool value)
    {
        if (m_isDamageReduced != value)
        {
            if (value)
            {
                var icon = GetNextIcon();
                icon.SetSprite("eft_icon_enfeebler");
                m_iconDict.Add("enfeebler", icon);
            }
            else
            {
                var icon = m_iconDict["enfeebler"];
                icon.gameObject.SetActive(false);
                m_iconDict.Remove("enfeebler");
            }
            m_isDamageReduced = value;
        }
    }
	
	protected void SetIsDeadShock(bool value)
	{
        if (m_isDeadShock != value)
        {
            if (value)
            {
                // The quantum effect is fetched once, parented to this unit and shown. Clearing
                // the flag stops its light animation and returns it to the EffectManager pool.
                if (m_effectQuantum == null)
                {
                    if (m_monsterType == MONSTER_TYPE.BASIC || m_monsterType == MONSTER_TYPE.ELITE)
                    {
                        m_effectQuantum = EffectManager.Instance.GetRobotQuantum();
                    }
                    else if (m_monsterType == MONSTER_TYPE.BOSS)
                    {
                        m_effectQuantum = EffectManager.Instance.GetRobotQuantum();
                    }
                    m_effectQuantum.transform.parent = this.transform;
                    m_effectQuantum.ShowEffect();
                }
            }
            else
            {
                if (m_effectQuantum != null)
                {
                    m_effectQuantum.StopLightAnim();
                    EffectManager.Instance.AddRobotQuantumToPool(m_effectQuantum);
                    m_effectQuantum = null;
                }
            }
            m_isDeadShock = value;
        }
	}

    protected override void SetIsPoisoned(bool value)
    {
        base.SetIsPoisoned(value);
        if (value)
        {
            // Tints the body and attaches a poison particle at the local origin, widened to x1.5
            // for units larger than one cell. Clearing the poison fades the body back to white,
            // detaches and stops the particle, and drops the reference.
            if (m_poisonParticle == null)
            {
                EffectManager.Instance.FadeToColor(m_sprite, 249, 178, 255);

                m_poisonParticle = EffectManager.Instance.GetFXObject(FX.POISON_ROBOT);
                m_poisonParticle.transform.parent = this.transform;

                m_poisonParticle.transform.localPosition = Vector3.zero;
                if (SizeX == 1)
                {
                    m_poisonParticle.transform.localScale = Vector3.one;
                }
                else
                {
                    m_poisonParticle.transform.localScale = new Vector3(1.5f, 1f, 1f);
                }
            }
        }
        else
        {
            if (m_poisonParticle != null)
            {
                EffectManager.Instance.FadeToColor(m_sprite, Color.white);
                m_poisonParticle.transform.parent = null;
                m_poisonParticle.Stop();
                m_poisonParticle = null;
            }
        }

    }

    protected override void SetIsFrozen(bool value)
    {
        base.SetIsFrozen(value);
        if (value)
        {
            // Uses the same facing save and restore as SetIsStunned, through the shared
            // m_oldFacing slot.
            if (m_facing != DIRECTION.TOTAL)
            {
                m_oldFacing = m_facing;
                SetSpriteFacing(DIRECTION.TOTAL);
            }
        }
        else
        {
            SetSpriteFacing(m_oldFacing);
        }
    }


	//IComparable
	int System.IComparable<TileMonster>.CompareTo (TileMonster obj)
	{
		return 0;
	}
	private class SortByHealthAscending : IComparer<TileMonster>
	{
		/// <summary>
		/// Compares two objects and returns a value indicating whether one is 
		/// less than, equal to, or greater than the other.
		/// </summary>
		/// <param name="a">The first object to compare.</param>
		/// <param name="b">The second object to compare.</param>
		/// <filterpriority>2</filterpriority>
		public int Compare(TileMonster a, TileMonster b)
		{
			// Orders by integer HP percentage, lowest first. 30 against 80 gives -1, and equal
			// percentages give 0.
			if (a.HP.GetPercentInt() < b.HP.GetPercentInt())
				return -1;
			else if (a.HP.GetPercentInt() > b.HP.GetPercentInt())
				return 1;

			return 0;
		}
	}

	private class SortByHealthDescending : IComparer<TileMonster>
	{
		/// <summary>
		/// Compares two objects and returns a value indicating whether one is 
		/// less than, equal to, or greater than the other.
		/// </summary>
		/// <param name="a">The first object to compare.</param>
		/// <param name="b">The second object to compare.</param>
		/// <filterpriority>2</filterpriority>
		public int Compare(TileMonster a, TileMonster b)
		{
			// The reverse of the ascending comparer, highest first: 30 against 80 gives 1.
			if (a.HP.GetPercentInt() < b.HP.GetPercentInt())
				return 1;
			else if (a.HP.GetPercentInt() > b.HP.GetPercentInt())
				return -1;
			
			return 0;
		}
	}

	/// <summary>
	/// Returns a new comparer for List.Sort or similar calls: ascending puts the most damaged
	/// monsters first, descending the healthiest.
	/// </summary>
	public static IComparer<TileMonster> SortByHealth(bool ascending)
	{
		if (ascending)
			return (IComparer<TileMonster>)(new SortByHealthAscending());
		else
			return (IComparer<TileMonster>)(new SortByHealthDescending());
	}
}
