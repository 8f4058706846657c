/*
 * Collection tile that sets type COLLECTION and always shows the tile_item_001 sprite.
 */
using UnityEngine;

public class TileCollection : Tile {
	
	protected override void Awake() {
		base.Awake();
		
		m_type = TILE_TYPE.COLLECTION;
	}
	
	public override void Reset() {
		base.Reset();
	}
	
	public override void UpdateSprite() {
		m_sprite.SetSprite("tile_item_001");
	}
}
