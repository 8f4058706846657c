/*
 * Tower tile that stores a damage value and an activation flag set by callers. TakeDamage only
 * plays hit effects and reports true, and death plays the robot-destroyed effects whatever the
 * destroy type.
 */
using UnityEngine;

public class TileTower : Tile
{
	private int m_damage;
	private bool m_isActivated;

	protected override void Awake()
	{
		base.Awake();
		m_type = TILE_TYPE.TOWER;
	}

	public void SetTowerProperties(int dmg)
	{
		m_damage = dmg;
	}

	public bool TakeDamage(int dmg)
	{
		EffectManager.Instance.ShowFX(FX.MELEE_HIT, (Vector2)this.transform.localPosition);
		AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.HIT_ROBOT_1, 3));
		return true;
	}

	public void SetIsActivated(bool value)
	{
		m_isActivated = value;
	}
	
	/// <summary>
	/// Does not call the base, so the default destroy animation is skipped for every type.
	/// </summary>
	public override void PlayDeadAnimation (DESTROYED_EFFECT_TYPE type)
	{
		EffectManager.Instance.ShowFX(FX.ROBOT_DESTROYED, (Vector2)this.transform.localPosition);
		AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.ROBOT_DIED, 1));
	}
	
	public override void UpdateSprite()
	{
		m_sprite.SetSprite("robot_builder_tower");
	}

	public bool IsActivated
	{
		get{ return m_isActivated;}
	}

	public int Damage
	{
		get{ return m_damage;}
	}
}
