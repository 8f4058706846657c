/*
 * Shared base for spark tiles holding a power-card color that serves as the tile tag and picks the
 * collect effect. InitTileProperties ignores the tag and picks a random color, and SetSparkColor
 * redraws through the subclass's UpdateSprite.
 */
using UnityEngine;

public abstract class TileSparkBase : Tile
{
	protected POWER_CARD_COLOR m_sparkColor;
	
	public POWER_CARD_COLOR SparkColor
	{
		get{ return m_sparkColor;}
	}

	public override int TileTag
	{
		get{ return (int)m_sparkColor;}
	}
	
	public void SetSparkColor(POWER_CARD_COLOR color)
	{
		m_sparkColor = color;
		UpdateSprite();
	}

	public override void Reset ()
	{
		base.Reset ();
	}

	public override void InitTileProperties(BoardManager boardManager, int tag, bool tagBool)
	{
		// Unity's integer Random.Range excludes its maximum, so TOTAL itself is never chosen.
		SetSparkColor((POWER_CARD_COLOR)Random.Range(0, (int)POWER_CARD_COLOR.TOTAL));
	}

	public override void PlayDeadAnimation (DESTROYED_EFFECT_TYPE type)
	{
		if(type == DESTROYED_EFFECT_TYPE.COLLECT)
		{
			// FX.TOTAL stays as the effect for a color with no case below.
			FX fx = FX.TOTAL;
			switch(m_sparkColor)
			{
			case POWER_CARD_COLOR.BLUE : fx = FX.COLLECT_SPARK_BLUE;break;
			case POWER_CARD_COLOR.GREEN : fx = FX.COLLECT_SPARK_GREEN;break;
			case POWER_CARD_COLOR.PURPLE : fx = FX.COLLECT_SPARK_PURPLE;break;
			case POWER_CARD_COLOR.RED : fx = FX.COLLECT_SPARK_RED;break;
			case POWER_CARD_COLOR.YELLOW : fx = FX.COLLECT_SPARK_YELLOW;break;
			}
			AudioManager.Instance.PlaySoundEffect(Audio.TILE_SPARK);
			EffectManager.Instance.ShowFX(fx, (Vector2)this.transform.localPosition);
		}
		else
			base.PlayDeadAnimation(type);
	}
}
