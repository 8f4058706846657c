/*
 * Gold tile variant that sets type BIG_GOLD and shows the tile_coin_b sprite.
 */
using UnityEngine;

public class TileBigGold : TileGoldBase {
	protected override void Awake() {
		base.Awake();
		
		m_type = TILE_TYPE.BIG_GOLD;
	}
	
	public override void UpdateSprite() {
		m_sprite.SetSprite("tile_coin_b");
	}
}
