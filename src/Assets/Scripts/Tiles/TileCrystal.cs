/*
 * Crystal tile that carries a value and a full-crystal flag. InitTileProperties sets the value
 * from the player's mana potion stat and disables the tile when the board has crystals disabled.
 * Disabling shows the crack sprite and turns the collect sound and FX off.
 */
using UnityEngine;

public class TileCrystal : Tile {
	protected int m_value;
	protected bool m_isFullCrystal;
	
	protected override void Awake() {
		base.Awake();
		m_isFullCrystal = false;
		m_value = 5;
		m_type = TILE_TYPE.CRYSTAL;
	}
	
	public bool IsFullCrystal {
		get { return m_isFullCrystal; }
	}
	
	public int Value {
		get { return m_value; }
	}
	
	/// <summary>
	/// Setting full forces the value to 999 before the flag is set. Clearing the flag leaves the
	/// value unchanged.
	/// </summary>
	public void SetIsFullCrystal(bool value) {
		if(value) SetValue(999);
		m_isFullCrystal = value;
		UpdateSprite();	
	}
	
	public void SetValue(int value) {
		m_value = value;
	}
	
	/// <summary>
	/// Unlike SetIsDisabled, this does not call UpdateSprite, so the sprite stays as it is.
	/// </summary>
	public void SetDisabledOnly(bool value) {
		m_isDisabled = value;
	}
	
	public override void Reset() {
		base.Reset();
		
		SetIsFullCrystal(false);
	}
	
	public override void InitTileProperties(BoardManager boardManager ,int tag, bool tagBool) {
		SetValue((int)Singleton<UserPlayer>.Instance.UnitStat.m_manaPotionValue);
		if(boardManager.IsCrystalDisabled) {
			SetIsDisabled(true);
		}
	}
	
	public override void PlayDeadAnimation (DESTROYED_EFFECT_TYPE type) {
		if (type == DESTROYED_EFFECT_TYPE.COLLECT) {
			if(!m_isDisabled) {
				AudioManager.Instance.PlaySoundEffect(Audio.TILE_CRYSTAL, 1f);
				EffectManager.Instance.ShowFX(FX.COLLECT_CRYSTAL, transform.localPosition);
			}
		} else {
			base.PlayDeadAnimation(type);
		}
	}
	
	public override void UpdateSprite() {
		if(m_isDisabled) {
			m_sprite.SetSprite("tile_crystal_crack");		
		} else if(m_isFullCrystal) {
			m_sprite.SetSprite("mana_potion");
		} else {
			m_sprite.SetSprite("mana_potion");
		}
	}
}
