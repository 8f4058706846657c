/*
 * Plain data records for board tiles. A base TileData holds the type, bounce count, disabled flag,
 * size and status effects, and subclasses add direction, grid position, monster, potion, portal or
 * jumper-link fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileData
{
	public TILE_TYPE m_tileType;
	public int m_bubbleBounces;
	public bool m_isDisabled;
	public Vector2 m_size;
	public List<StatusEffect> m_effectList;

	/// <summary>
	/// Every subclass constructor runs this one, explicitly or implicitly, so each new tile starts
	/// with size (1, 1) and an empty effect list.
	/// </summary>
	public TileData()
	{
		m_size = Vector2.one;
		m_effectList = new List<StatusEffect>();
	}

	public TileData(TILE_TYPE type)
	{
		m_tileType = type;
		m_bubbleBounces = 0;
		m_isDisabled = false;
		m_size = Vector2.one;
		m_effectList = new List<StatusEffect>();
	}

}

public class TileDirectionData : TileData
{
	public DIRECTION m_dir;
	public bool m_isHover;
}

public abstract class TileUnitData : TileData
{
	public int m_x;
	public int m_y;
}

public class TileAlienData : TileUnitData
{
}

public class TileMonsterData : TileUnitData
{
	public TileMonster m_monster;
	public int m_uniqueObjectId;

	public TileMonsterData() : base()
	{
		m_monster = null;
		m_uniqueObjectId = -1;
	}
}

public class TilePotionData : TileData
{
	public POTION_TYPE m_potionType;
	public int m_powerBonus;
}

public class TilePortalData : TileData
{
	public Vector2 m_linkedPortalGrid;
	public int m_pair;

	/// <summary>
	/// Starts with m_pair -1 and a linked grid of (-1, -1), and TileJumperData uses the same
	/// starting values.
	/// </summary>
	public TilePortalData() : base()
	{
		m_pair = -1;
		m_linkedPortalGrid = new Vector2(-1, -1);
	}
}

public class TileJumperData : TileData
{
	public Vector2 m_linkedJumperGrid;
	public int m_pair;

	public TileJumperData() : base()
	{
		m_pair = -1;
		m_linkedJumperGrid = new Vector2(-1, -1);
	}
}
