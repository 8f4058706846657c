/*
 * Healing potion tile whose collected value depends on its potion type. InitTileProperties copies
 * the potion value from UserPlayer's unit stats, SetPotionType chooses the type and bonus percent
 * and redraws the sprite, and Value combines them each time it is read. Reset returns the tile to
 * a basic potion with no bonus.
 */
using UnityEngine;

public class TilePotion : Tile
{
	protected int m_value;
	protected int m_powerBonus;
	protected POTION_TYPE m_potionType;

	protected override void Awake()
	{
		base.Awake();
		m_value = 5;
		m_potionType = POTION_TYPE.BASIC;
		m_type = TILE_TYPE.POTION;
	}

	public int Value
	{
		get
		{
			switch(m_potionType)
			{
			case POTION_TYPE.POTION_BOOSTER :
				// The bonus is powerBonus percent of the value, rounded up: value 5 with bonus 30
				// gives 150/100 = 1.5, rounded to 2, so Value is 7. The product is formed in int
				// before the float cast.
				int bonus = Mathf.CeilToInt((float)(m_value * m_powerBonus)/100f);
				return m_value + bonus;
			case POTION_TYPE.ULTIMATE :
				// Ultimate returns a fixed 99999 regardless of the stored value.
				return 99999;
			default : return m_value;
			}
		}
	}

	public void SetPotionType(POTION_TYPE type, int powerBonus = 0)
	{
		m_potionType = type;
		m_powerBonus = powerBonus;
		UpdateSprite();
	}

	public POTION_TYPE PotionType
	{
		get{ return m_potionType;}
	}

	public int PowerBonus
	{
		get{ return m_powerBonus;}
	}

	public void SetValue(int value)
	{
		m_value = value;
	}

	public override void Reset ()
	{
		base.Reset ();
		m_powerBonus = 0;
		SetPotionType(POTION_TYPE.BASIC);
	}

	public override void InitTileProperties(BoardManager boardManager, int tag, bool tagBool)
	{
		SetValue((int)Singleton<UserPlayer>.Instance.UnitStat.m_hpPotionValue);
	}

	public override void PlayDeadAnimation(DESTROYED_EFFECT_TYPE type)
	{
		if(type == DESTROYED_EFFECT_TYPE.COLLECT)
		{
			FX fx = FX.COLLECT_POTION;
			Audio au = Audio.TILE_POTION;
			if(m_potionType == POTION_TYPE.POISON)
			{
				fx = FX.COLLECT_POTION_POISON;
				au = Audio.TILE_POTION_POISON;
			}
			AudioManager.Instance.PlaySoundEffect(au);
			EffectManager.Instance.ShowFX(fx, (Vector2)this.transform.localPosition);
		}
		else
			base.PlayDeadAnimation(type);
	}

	public override void UpdateSprite()
	{
		switch(m_potionType)
		{
		case POTION_TYPE.BASIC :
			m_sprite.SetSprite("tile_potion");
			break;

		case POTION_TYPE.POTION_BOOSTER :
			m_sprite.SetSprite("tile_potion_enhance");
			break;

		case POTION_TYPE.ULTIMATE :
			m_sprite.SetSprite("tile_potion_full");
			break;

		case POTION_TYPE.POISON :
			m_sprite.SetSprite("tile_potion_poison");
			break;		
		}
	}
}
