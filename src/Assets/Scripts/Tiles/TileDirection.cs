/*
 * Arrow tile whose direction and hover flag pick its sprite and its collect sound. The direction
 * comes from the tag passed to InitTileProperties, or is random. RotateClockwise steps through
 * DIRECTION in declaration order and wraps at TOTAL. Disabling the tile also clears hover, and the
 * freeze sprite then takes over.
 */
using UnityEngine;

public class TileDirection : Tile {
	
	protected DIRECTION m_dir;
	protected bool m_isHover;
	
	protected override void Awake() {
		base.Awake();
		
		m_type = TILE_TYPE.DIRECTION;
		m_dir = DIRECTION.UP;
	}
	
	public bool IsHover {
		get { return m_isHover; }
	}
	
	public DIRECTION Direction {
		get { return m_dir; }
	}
	
	public override int TileTag {
		get { return (int)m_dir; }
	}
	
	/// <summary>
	/// Incrementing the enum to TOTAL wraps back to UP, so the cycle visits every value before
	/// TOTAL.
	/// </summary>
	public void RotateClockwise() {
		DIRECTION dir = m_dir;
		dir++;
		if(dir == DIRECTION.TOTAL) dir = DIRECTION.UP;
		SetDirection(dir);
		AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.TILE_DIRETION_CHANGE_1, 3), 1f);
	}
	
	public void SetRandomDirection() {
		// Random.Range with int arguments excludes the upper bound, so TOTAL is never picked.
		SetDirection((DIRECTION)Random.Range(0, (int)DIRECTION.TOTAL));
	}
	
	public override void SetIsDisabled(bool value) {
		if(value) {
			m_isHover = false;
		}
		
		base.SetIsDisabled(value);
	}
	
	public void SetDirection(DIRECTION dir) {
		m_dir = dir;
		UpdateSprite();
	}
	
	public void SetIsHover(bool value) {
		m_isHover = value;
		UpdateSprite();
	}	
	
	public override void Reset() {
		base.Reset();
		
		m_isHover = false;
	}
	
	/// <summary>
	/// A tag of 0 or more is cast to DIRECTION and applied. TOTAL or a negative tag gives a random
	/// direction instead. tagBool then sets hover, which also redraws the sprite.
	/// </summary>
	public override void InitTileProperties(BoardManager boardManager , int tag, bool tagBool) {
		if(tag >= 0) {
			DIRECTION dir = (DIRECTION)tag;
			if(dir != DIRECTION.TOTAL) {
				SetDirection((DIRECTION)tag);
			} else {
				SetRandomDirection();
			}
		} else {
			SetRandomDirection();
		}
		SetIsHover(tagBool);
	}
	
	/// <summary>
	/// Collecting plays the air arrow sound when hovering and the normal direction sound otherwise.
	/// The arrow FX plays in both cases.
	/// </summary>
	public override void PlayDeadAnimation (DESTROYED_EFFECT_TYPE type) {
		if (type == DESTROYED_EFFECT_TYPE.COLLECT) {
			if(!m_isHover) {
				AudioManager.Instance.PlaySoundEffect(Audio.TILE_DIRECTION, 1f);
			} else {
				AudioManager.Instance.PlaySoundEffect(Audio.TILE_AIR_ARROW, 1f);
			}
			
			EffectManager.Instance.ShowFX(FX.COLLECT_ARROW, transform.localPosition);
		} else {
			base.PlayDeadAnimation(type);
		}
	}
	
	/// <summary>
	/// Any direction other than DOWN, LEFT or RIGHT uses "up". The freeze sprite takes priority
	/// over the flash sprite used for hover.
	/// </summary>
	public override void UpdateSprite() {
		string dir = "up";
		switch(m_dir) {
		case DIRECTION.DOWN:
			dir = "down";
			break;
		case DIRECTION.LEFT:
			dir = "left";
			break;
		case DIRECTION.RIGHT:
			dir = "right";
			break;
		}
		
		if(m_isDisabled) {
			m_sprite.SetSprite(string.Format("tile_arrow_{0}_freeze", dir));		
		} else if(m_isHover) {
			m_sprite.SetSprite(string.Format("tile_arrow_flash_{0}", dir));
		} else {
			m_sprite.SetSprite(string.Format("tile_arrow_{0}", dir));
		}
	}
}
