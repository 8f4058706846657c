/*
 * Models a stone obstacle tile whose subtype (normal, bounce or explosion) picks its sprite and
 * doubles as its integer tag, plus a flag for being marked by an explosion. InitTileProperties
 * sets the subtype from the board tag and clears that mark, and every subtype change redraws the
 * sprite.
 */
using UnityEngine;

public class TileObstacle : Tile
{
	protected TILE_TYPE m_hiddenTileType;
	protected OBSTACLE_TYPE m_obstacleType;
	protected bool m_isMarkByExplosion;

	protected override void Awake()
	{
		base.Awake();
		m_type = TILE_TYPE.OBSTACLE;
		m_hiddenTileType = TILE_TYPE.TILE;
	}
	
	public TILE_TYPE HiddenTileType
	{
		get{ return m_hiddenTileType;}
	}

	public OBSTACLE_TYPE ObstacleType
	{
		get{ return m_obstacleType;}
	}

	/// <summary>
	/// Reports the subtype cast to int, so a non-negative tag passed to InitTileProperties comes
	/// back unchanged here.
	/// </summary>
	public override int TileTag
	{
		get{ return (int)m_obstacleType;}
	}

	public bool IsMarkByExplosion
	{
		get{ return m_isMarkByExplosion;}
	}

	public override void InitTileProperties(BoardManager boardManager, int tag, bool tagBool)
	{
		m_isMarkByExplosion = false;
		// Negative tags fall back to NORMAL; e.g. tag -1 gives a plain stone.
		if(tag >= 0) SetObstacleType((OBSTACLE_TYPE)tag);
		else SetObstacleType(OBSTACLE_TYPE.NORMAL);
	}

	public void SetObstacleType(OBSTACLE_TYPE type)
	{
		m_obstacleType = type;
		UpdateSprite();
	}

	public void SetIsMarkedbyExplosion(bool value)
	{
		m_isMarkByExplosion = value;
	}

	public override void PlayDeadAnimation(DESTROYED_EFFECT_TYPE type)
	{
		if(type == DESTROYED_EFFECT_TYPE.COLLECT)
		{
			AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.TILE_OBSTACLE_1, 4), 1);
			EffectManager.Instance.ShowFX(FX.BREAK_STONE, (Vector2)this.transform.localPosition);
		}
		else
			base.PlayDeadAnimation(type);
	}

	public override void UpdateSprite()
	{
		if(m_obstacleType == OBSTACLE_TYPE.BOUNCE)
			m_sprite.SetSprite("tile_stone_bounce");
		else if(m_obstacleType == OBSTACLE_TYPE.EXPLOSION)
			m_sprite.SetSprite("tile_stone_dynamite");
		else
			m_sprite.SetSprite("tile_stone");
	}
}
