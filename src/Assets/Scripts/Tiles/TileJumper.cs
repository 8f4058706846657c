/*
 * Jump tile that can be linked to another jumper under a pair index, which selects its numbered
 * sprite. Collecting plays the jump sound and the portal FX.
 */
using UnityEngine;

public class TileJumper : Tile {
	public TileJumper m_linkedJumper;
	
	private bool m_isActivating;
	private int m_pairIndex;
	
	protected override void Awake() {
		base.Awake();

		m_type = TILE_TYPE.JUMP;
	}
	
	/// <summary>
	/// Stores the link and the index together, then redraws the sprite from them.
	/// </summary>
	public void SetLinkedJumper(TileJumper jumper, int pair) {
		m_linkedJumper = jumper;
		m_pairIndex = pair;
		UpdateSprite();
	}
	
	public override void Reset() {
		base.Reset();
		
		m_isActivating = false;
	}
	
	public void SetIsActivating(bool value) {
		m_isActivating = value;	
	}
	
	public TileJumper LinkedJumper {
		get { return m_linkedJumper; }
	}
	
	/// <summary>
	/// A linked jumper shows tile_jump_ followed by pairIndex + 1, so pair 0 shows tile_jump_1. An
	/// unlinked jumper shows tile_jump_0, unless it is activating, in which case the sprite is left
	/// unchanged.
	/// </summary>
	public override void UpdateSprite() {
		if(m_linkedJumper != null) {
			if(m_pairIndex < 0) {
				Debug.LogWarning("Something wrong with TileJumper! Contact Morgan! Pair Index shouldn't be less than 0");
			}
			m_sprite.SetSprite(string.Format("tile_jump_{0}", m_pairIndex + 1));
		} else if(!m_isActivating) {
			m_sprite.SetSprite("tile_jump_0");
		}
	}
	
	public override void PlayDeadAnimation (DESTROYED_EFFECT_TYPE type) {
		if (type == DESTROYED_EFFECT_TYPE.COLLECT) {
			AudioManager.Instance.PlaySoundEffect(Audio.TILE_JUMP, 1f);
			EffectManager.Instance.ShowFX(FX.ACTIVATE_PORTAL, transform.localPosition);
		} else {
			base.PlayDeadAnimation(type);
		}
	}

	public int PairIndex { get { return m_pairIndex; } }
}
