/*
 * Holds the flight state of one dagger: its direction, damage, boost flag, a step counter, a
 * resting position, an integer state and the monsters it has struck. Setting the direction also
 * rotates the transform to match. A caller sets the total steps, calls Step once per move and
 * checks IsStepEnded to see when the run is over. Reset clears all of this and runs once from
 * Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dagger : TileBase 
{
	DIRECTION m_moveDir;
	int m_totalSteps;
	Vector3 m_defaultPos;
	int m_damage;
	int m_steps;
	bool m_isBoosted;
	int m_state;

	List<TileMonster> m_hitList;

	/// <summary>
	/// Does not call base.Awake, so it fetches the sprite itself. The list has to exist before
	/// Reset, because Reset clears it.
	/// </summary>
	protected override void Awake() 
	{
        m_sprite = GetComponent<tk2dSprite>();
		m_hitList = new List<TileMonster>();
		Reset();
    }

	public override void Reset()
	{
		base.Reset ();
		m_isBoosted = false;
		m_hitList.Clear();
		m_state = 0;
		m_steps = 0;
		m_x = 0;
		m_y = 0;
		m_damage = 0;
		m_totalSteps = 0;
		m_defaultPos = Vector3.zero;
	}

	public override void UpdateSprite()
	{
	}

	public void SetDamage(int damage)
	{
		m_damage = damage;
	}

	public void SetIsBoosted(bool value)
	{
		m_isBoosted = value;
	}

	public bool IsMonsterInHitList(TileMonster monster)
	{
		// A linear search over the monsters recorded since the last Reset.
		return m_hitList.IndexOf(monster) >= 0;
	}

	public void AddMonsterToHitList(TileMonster monster)
	{
		m_hitList.Add(monster);
	}

	public void SetMoveDirection(DIRECTION dir)
	{
		m_moveDir = dir;
		// Rotates about z: UP is 0, RIGHT -90, DOWN -180, LEFT 90. Any other value is still stored
		// but leaves the rotation unchanged.
		switch(dir)
		{
		case DIRECTION.UP:
			transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			break;
		case DIRECTION.DOWN:
			transform.localEulerAngles = new Vector3(0f, 0f, -180f);
			break;
		case DIRECTION.LEFT:
			transform.localEulerAngles = new Vector3(0f, 0f, 90f);
			break;
		case DIRECTION.RIGHT:
			transform.localEulerAngles = new Vector3(0f, 0f, -90f);
			break;
		}
	}

	public void SetDaggerState(int state)
	{
		m_state = state;
	}

	public void SetDefaultPosition(Vector3 pos)
	{
		m_defaultPos = pos;
	}

	public void SetTotalSteps(int steps)
	{
		m_totalSteps = steps;
	}

	public Vector3 DefaultPosition
	{
		get{ return m_defaultPos; }
	}

	public bool IsStepEnded
	{
		// With a total of 3, this turns true after the third Step. With a total of 0, it is true
		// at once.
		get{ return m_steps >= m_totalSteps; }
	}

	public void Step()
	{
		m_steps ++;
	}

	public int DaggerState
	{
		get{ return m_state; }
	}

	public bool IsBoosted
	{
		get{ return m_isBoosted; }
	}

	public int Damage
	{
		get{ return m_damage; }
	}

	public DIRECTION MoveDirection
	{
		get{ return m_moveDir; }
	}

	public int TotalSteps
	{
		get{ return m_totalSteps; }
	}

	public int Steps
	{
		get{ return m_steps; }
	}
}
