/*
 * Mimic tile that plays the Mimic animation and tests whether a given grid cell sits orthogonally
 * next to its own grid position.
 */
using UnityEngine;

public class TileMimic : Tile {
	public tk2dBaseSprite m_glowSprite;
	tk2dSpriteAnimator m_animator;
	
	protected override void Awake() {
		base.Awake();
		m_type = TILE_TYPE.MIMIC;
		m_animator = GetComponent<tk2dSpriteAnimator>();
	}
	
	public override void Reset() {
		base.Reset();
	}
	
	public override void UpdateSprite() {
		if (m_animator != null) {
			m_animator.enabled = true;
			m_animator.Play("Mimic");
		} else {
			Debug.Log("Animator is NULL");
		}
	}

	/// <summary>
	/// A null tile gives false, with dir set to TOTAL.
	/// </summary>
	public bool IsTileNearby(Tile tile, out DIRECTION dir){
		if (tile != null) {
			return IsTileNearby(tile.Grid, out dir);
		}
		dir = DIRECTION.TOTAL;
		return false;
	}
	
	public bool IsTileNearby(int x, int y, out DIRECTION dir) {
		return IsTileNearby(new Vector2(x, y), out dir);
	}
	
	/// <summary>
	/// A cell counts as adjacent only at Manhattan distance exactly 1. For example, cell (3,4)
	/// against own grid (3,5) gives a dist of (0,-1), so dir comes from GetMoveDirection(0,-1).
	/// Otherwise dir is TOTAL.
	/// </summary>
	public bool IsTileNearby(Vector2 nearbyGrid, out DIRECTION dir) {
		Vector2 dist = nearbyGrid - Grid;
		if(Mathf.Abs(dist.x) + Mathf.Abs(dist.y) == 1) {
			dir = GameUtils.GetMoveDirection((int)dist.x, (int)dist.y);
			return true;
		}
		dir = DIRECTION.TOTAL;
		return false;
	}

	public override void PlayDeadAnimation(DESTROYED_EFFECT_TYPE type) {
		base.PlayDeadAnimation(type);
	}
}
