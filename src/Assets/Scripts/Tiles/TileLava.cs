/*
 * Lava tile that plays the LavaTile animation instead of setting a static sprite. It stores a
 * damage percentage used to scale a reference value.
 */
using UnityEngine;

public class TileLava : Tile {
	
	private int m_percent;
	tk2dSpriteAnimator m_animator;
	
	protected override void Awake() {
		base.Awake();
		m_type = TILE_TYPE.LAVA;
		
		m_animator = GetComponent<tk2dSpriteAnimator>();
	}
	
	public override void Reset() {
		base.Reset();
	}
	
	/// <summary>
	/// Scales refValue by m_percent through GameUtils.GetValueByPercentage.
	/// </summary>
	public int GetLavaDamage(int refValue) {
		return GameUtils.GetValueByPercentage(refValue, m_percent);
	}
	
	public void SetLavaDamagePercent(int percent) {
		m_percent = percent;
	}
	
	public int GetLavaDamagePercent() {
		return m_percent;
	}
	
	/// <summary>
	/// Needs a tk2dSpriteAnimator on the same object, fetched in Awake. Without one, only a log
	/// message is written.
	/// </summary>
	public override void UpdateSprite() {
		
		if (m_animator != null) {
			m_animator.enabled = true;
			m_animator.Play("LavaTile");
		} else {
			Debug.Log("Animator is NULL");
		}
	}

	public override void PlayDeadAnimation (DESTROYED_EFFECT_TYPE type) {
		if (type == DESTROYED_EFFECT_TYPE.COLLECT) {
			EffectManager.Instance.ShowFX(FX.COLLECT_LAVA, transform.localPosition);
		} else {
			base.PlayDeadAnimation(type);
		}
	}
}
