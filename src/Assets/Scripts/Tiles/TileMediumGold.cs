/*
 * Gold tile variant that sets type MEDIUM_GOLD and shows the tile_coin_m sprite.
 */
using UnityEngine;

public class TileMediumGold : TileGoldBase {
	protected override void Awake() {
		base.Awake();
		
		m_type = TILE_TYPE.MEDIUM_GOLD;
	}
	
	public override void UpdateSprite() {
		m_sprite.SetSprite("tile_coin_m");
	}
}
