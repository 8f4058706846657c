/*
 * Shared base for gold tiles. Collecting plays the gold sound and the coin FX, and other destroy
 * types fall back to Tile's handling.
 */
using UnityEngine;

public abstract class TileGoldBase : Tile {
	protected override void Awake() {
		base.Awake();
	}
	
	public override void Reset() {
		base.Reset();
	}

	public override void PlayDeadAnimation (DESTROYED_EFFECT_TYPE type) {
		if (type == DESTROYED_EFFECT_TYPE.COLLECT) {
			AudioManager.Instance.PlaySoundEffect(Audio.TILE_GOLD, 1f);
			EffectManager.Instance.ShowFX(FX.COLLECT_COIN, transform.localPosition);
		} else {
			base.PlayDeadAnimation(type);
		}
	}
}
