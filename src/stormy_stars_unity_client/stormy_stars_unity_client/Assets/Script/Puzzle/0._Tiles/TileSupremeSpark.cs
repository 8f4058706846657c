/*
 * Supreme spark tile whose subtype selects the sprite and is returned as its tile tag.
 * InitTileProperties picks a random subtype, SetSupremeType redraws, and collecting plays the
 * spark sound with the supreme spark effect. GetSpriteName gives the same sprite names for callers
 * that have only a subtype, plus an unknown-spark icon for TOTAL.
 */
using UnityEngine;

public class TileSupremeSpark : Tile
{
	protected SUPREME_SPARK_TYPE m_supremeType;

	protected override void Awake()
	{
		base.Awake();
		// Default subtype until InitTileProperties or SetSupremeType changes it.
		m_supremeType = SUPREME_SPARK_TYPE.ARROW_SPARK;
		m_type = TILE_TYPE.SUPREME_SPARK;
	}

	public SUPREME_SPARK_TYPE SupremeType
	{
		get{ return m_supremeType;}
	}

	public override int TileTag
	{
		get{ return (int)m_supremeType;}
	}

	public void SetSupremeType(SUPREME_SPARK_TYPE type)
	{
		m_supremeType = type;
		UpdateSprite();
	}

	public override void Reset ()
	{
		base.Reset ();
	}

	public override void InitTileProperties(BoardManager boardManager, int tag, bool tagBool)
	{
		// The integer Random.Range excludes its maximum, so TOTAL is never rolled.
		SetSupremeType((SUPREME_SPARK_TYPE)Random.Range(0, (int)SUPREME_SPARK_TYPE.TOTAL));
	}

	public override void UpdateSprite()
	{
		// Subtypes without a case, such as TOTAL, leave the current sprite unchanged.
		switch(m_supremeType)
		{
		case SUPREME_SPARK_TYPE.ARROW_SPARK : m_sprite.SetSprite("tile_spark_sp_arrow");break;
		case SUPREME_SPARK_TYPE.ATTACK_SPARK : m_sprite.SetSprite("tile_spark_sp_atk");break;
		case SUPREME_SPARK_TYPE.CRYSTAL_SPARK : m_sprite.SetSprite("tile_spark_sp_crystal");break;
		case SUPREME_SPARK_TYPE.ENERGY_SPARK : m_sprite.SetSprite("tile_spark_sp_energy");break;
		case SUPREME_SPARK_TYPE.HP_SPARK : m_sprite.SetSprite("tile_spark_sp_hp");break;
		case SUPREME_SPARK_TYPE.POTION_SPARK : m_sprite.SetSprite("tile_spark_sp_potion");break;
		case SUPREME_SPARK_TYPE.WEAPON_SPARK : m_sprite.SetSprite("tile_spark_sp_spore");break;
		}
	}

	public static string GetSpriteName(SUPREME_SPARK_TYPE type)
	{
		switch(type)
		{
		case SUPREME_SPARK_TYPE.ARROW_SPARK : return "tile_spark_sp_arrow";
		case SUPREME_SPARK_TYPE.ATTACK_SPARK : return "tile_spark_sp_atk";
		case SUPREME_SPARK_TYPE.CRYSTAL_SPARK : return "tile_spark_sp_crystal";
		case SUPREME_SPARK_TYPE.ENERGY_SPARK : return "tile_spark_sp_energy";
		case SUPREME_SPARK_TYPE.HP_SPARK : return "tile_spark_sp_hp";
		case SUPREME_SPARK_TYPE.POTION_SPARK : return "tile_spark_sp_potion";
		// WEAPON_SPARK uses the spore sprite name both here and in UpdateSprite.
		case SUPREME_SPARK_TYPE.WEAPON_SPARK : return "tile_spark_sp_spore";
		// TOTAL gets an icon name here, unlike UpdateSprite, which has no case for it.
		case SUPREME_SPARK_TYPE.TOTAL : return "icon_spark_sp_unknown";
		default : 
			Debug.LogWarning("TileSupremeSpark: SpriteName not found!");
			return string.Empty;
		}
	}

	public override void PlayDeadAnimation(DESTROYED_EFFECT_TYPE type)
	{
		if(type == DESTROYED_EFFECT_TYPE.COLLECT)
		{
			AudioManager.Instance.PlaySoundEffect(Audio.TILE_SPARK);
			EffectManager.Instance.ShowFX(FX.COLLECT_SPARK_SUPREME, (Vector2)this.transform.localPosition);
		}
		else
			base.PlayDeadAnimation(type);
	}
}
