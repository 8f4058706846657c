/*
 * Rocket tile that carries a damage value and two explosion ranges set by SetRocketProperties,
 * which also attaches a smoke particle from EffectManager. The sprite is turned to face its
 * direction and plays the Drill animation, and when the tile dies the smoke is stopped and hidden.
 */
using UnityEngine;

public class TileRocket : Tile
{
	private int m_damage;
	private RangeExtend m_range;
	private RangeExtend m_range2;
	private tk2dSpriteAnimator m_animator;
	private ParticleSystem m_particle;

	protected override void Awake()
	{
		base.Awake();
		m_type = TILE_TYPE.ROCKET;
		m_animator = this.GetComponent<tk2dSpriteAnimator>();
	}

	public void SetRocketProperties(int damage, RangeExtend range, RangeExtend range2)
	{
		m_damage = damage;
		m_range = range;
		m_range2 = range2;
		m_particle = EffectManager.Instance.GetFXObject(FX.ROCKET_SMOKE);
		m_particle.transform.parent = this.transform;
		Vector3 pos = Vector3.zero;
		// Places the smoke 40 units below the tile's center in local space.
		pos.y = -40f;
		m_particle.transform.localPosition = pos;
		m_particle.Play();
	}

	public override void SetSpriteFacing(DIRECTION facing)
	{
		base.SetSpriteFacing(facing);
		Vector3 euler = m_sprite.transform.localEulerAngles;
		euler.z = GameUtils.GetEulerAngleByDirection(facing);
		m_sprite.transform.localEulerAngles = euler;
	}

	public override void UpdateSprite()
	{
		// Draws the rocket at sorting order 100 and animates it instead of setting a sprite name.
		this.SetSortingLayer(100);
		if(m_animator != null)
		{
			m_animator.enabled = true;
			m_animator.Play("Drill");
		}
		else
			Debug.Log("Animator is NULL");
	}

	public override void PlayDeadAnimation (DESTROYED_EFFECT_TYPE type)
	{
		base.PlayDeadAnimation (type);
		if(m_particle != null)
		{
			m_particle.Stop(true);
			m_particle.gameObject.SetActive(false);
			m_particle = null;
		}
	}

	public int Damage
	{
		get{ return m_damage;}
	}

	public RangeExtend ExplosionRange
	{
		get{ return m_range;}
	}

	public RangeExtend ExplosionRange2
	{
		get{ return m_range2;}
	}
}
