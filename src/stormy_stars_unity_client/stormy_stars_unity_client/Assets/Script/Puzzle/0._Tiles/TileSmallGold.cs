/*
 * Small gold tile: sets its type and always shows the small coin sprite.
 */
using UnityEngine;

public class TileSmallGold : TileGoldBase
{
	protected override void Awake()
	{
		base.Awake();
		m_type = TILE_TYPE.SMALL_GOLD;
	}

	public override void UpdateSprite()
	{
		m_sprite.SetSprite("tile_coin_s");
	}
}
