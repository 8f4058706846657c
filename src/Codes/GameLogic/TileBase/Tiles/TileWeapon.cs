/*
 * A collectible weapon tile whose damage is a base value plus a flat bonus, with a percentage
 * power bonus added for some weapon types. SetWeaponType stores the type and power bonus and
 * refreshes the sprite from the type. Reset and InitTileProperties both return the tile to the
 * basic type.
 */
using UnityEngine;

public class TileWeapon : Tile
{
    // Tile properties
    protected int m_damage;
    protected int m_bonusDamage;
    protected int m_powerBonus;
    protected int m_secondValue;
    protected float m_duration;
    protected WEAPON_TYPE m_weaponType;

    protected override void Awake()
    {
        base.Awake();
        m_bonusDamage = 0;
        m_damage = 0;
        m_secondValue = 0;
        m_powerBonus = 0;
        // This Awake default is overridden to 0.2 by InitTileProperties.
        m_duration = 0.4f;
        m_weaponType = WEAPON_TYPE.BASIC;
        m_type = TILE_TYPE.WEAPON;
    }

    public int Damage { get {
            // The bonus damage caused by power bonus
            int powerBonus = Mathf.CeilToInt((m_damage * m_powerBonus) / 100f);
            switch (m_weaponType)
            {
                // These weapon types will apply percentage damage bonus to attack too
                case WEAPON_TYPE.WEAPON_BOOSTER:
                case WEAPON_TYPE.ULTIMATE:
                case WEAPON_TYPE.SPLIT_ATTACK:
                    return m_damage + powerBonus + m_bonusDamage;

                default:
                    return m_damage + m_bonusDamage;
            }
        } }
    public float Duration { get { return m_duration; }}
    public WEAPON_TYPE WeaponType {get{ return m_weaponType; }}
    public int PowerBonus { get { return m_powerBonus; } }
    public int SecondValue { get { return m_secondValue; } }

    public void SetDuration(float duration) { m_duration = duration; }

    public void SetWeaponType(WEAPON_TYPE type, int powerBonus = 0) { 
        m_weaponType = type; m_powerBonus = powerBonus;
        // Values above 100 lose 100 once: 130 becomes 30, but 250 becomes 150.
        if (m_powerBonus > 100)
        {
            m_powerBonus -= 100;
        }
        UpdateSprite();
    }

    public void SetWeaponSecondValue(int value)
    {
        m_secondValue = value;
    }

    public void SetBonusDamage(int damage) { m_bonusDamage = damage; }
    public void SetDamage(int damage) { m_damage = damage; }

    // ---------------------- Implementation of Tile's virtual functions ----------------------
    public override void Reset()
    {
        // m_damage and m_duration are left as they are. SetWeaponType also zeroes the power bonus
        // again and refreshes the sprite.
        base.Reset();
        m_bonusDamage = 0;
        m_powerBonus = 0;
        m_secondValue = 0;
        SetWeaponType(WEAPON_TYPE.BASIC);
    }

    /// <summary>
    /// The arguments are unused, and base.InitTileProperties is not called.
    /// </summary>
    public override void InitTileProperties(BoardManager boardManager, int tag, bool tagBool)
    {
        SetWeaponType(WEAPON_TYPE.BASIC);
        SetDuration(0.2f);
    }

    /// <summary>
    /// A COLLECT destruction plays the weapon sound and the pod effect instead of the base
    /// animation; every other type goes to the base animation.
    /// </summary>
    public override void PlayDeadAnimation(DESTROYED_EFFECT_TYPE type)
    {
        // Destroyed by user's attack, all tiles need to play pop out effect
        if (type == DESTROYED_EFFECT_TYPE.COLLECT)
        {
            AudioManager.Instance.PlaySoundEffect(Audio.TILE_WEAPON);
            EffectManager.Instance.ShowFX(FX.COLLECT_POD, transform.localPosition);
        }
        else
        {
            base.PlayDeadAnimation(type);
        }
    }

    public override void UpdateSprite()
    {
        // Types that have no case here leave the current sprite unchanged.
        switch (m_weaponType)
        {
            case WEAPON_TYPE.BASIC:
                m_sprite.SetSprite("tile_weapon");
                break;
            case WEAPON_TYPE.WEAPON_BOOSTER:
                m_sprite.SetSprite("tile_weapon_enhance");
                break;
            case WEAPON_TYPE.CHAIN_LIGHTNING:
                m_sprite.SetSprite("tile_weapon_lightning");
                break;
            case WEAPON_TYPE.SPLIT_ATTACK:
                m_sprite.SetSprite("tile_weapon_split");
                break;
            case WEAPON_TYPE.POISON:
                m_sprite.SetSprite("tile_weapon_acid");
                break;
            case WEAPON_TYPE.ULTIMATE:
                m_sprite.SetSprite("tile_weapon_fire");
                break;
        }
    }
}
