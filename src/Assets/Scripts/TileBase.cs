/*
 * Base for sprites placed on a cell grid. It stores an origin cell, a footprint size in cells, a
 * facing and the tk2dSprite found at Awake. Awake sets the defaults: origin 0,0, size 1x1 and
 * facing TOTAL. The grid setters can also move the transform through GameUtils.GetTilePosition.
 * LastGrid gives the far corner of the footprint.
 */
using UnityEngine;

public abstract class TileBase : MonoBehaviour 
{
    protected tk2dSprite m_sprite;
	protected int m_x, m_y;
    protected Vector2 m_grid;
	protected Vector2 m_size;
	protected DIRECTION m_facing;

    protected TileBase() { }

	public abstract void UpdateSprite();

	protected virtual void Awake()
	{
        m_sprite = GetComponent<tk2dSprite>();
		m_x = m_y = 0;
		m_grid = Vector2.zero;
		m_size = Vector2.one;
		m_facing = DIRECTION.TOTAL;
	}

	protected virtual void Start()
	{}

	public int X
	{
		get{ return m_x; }
	}

	public int Y
	{
		get{ return m_y; }
	}

	public Vector2 Grid
	{
		get{ 
			// Refreshes the cached field from the current coordinates and returns it. Because
			// Vector2 is a struct, the caller gets a copy.
			m_grid.x = m_x;
			m_grid.y = m_y;
			return m_grid; 
		}
	}

    public virtual bool IsGameTile
    {
        get{ return false; }
    }

	public tk2dSprite Sprite
	{
		get{ return m_sprite; }
	}
	
	public DIRECTION Facing
	{
		get{ return m_facing; }
	}

	public int LastX
	{
		get{ return (int)LastGrid.x; }
	}

	public int LastY
	{
		get{ return (int)LastGrid.y; }
	}

	public Vector2 LastGrid
	{
		// The far corner is origin + size - 1. For example, origin (2,3) with size (2,1) gives
		// (3,3).
		get{
			Vector2 v = new Vector2(m_x, m_y);
			v.x += m_size.x - 1f;
			v.y += m_size.y - 1f;
			return v;
		}
	}

	public bool IsOnSameGrid(Vector2 grid)
	{
		// Checks the origin cell only, not the whole footprint. Float coordinates are truncated
		// toward zero first.
		return (int)grid.x == m_x && (int)grid.y == m_y;
	}

	public Vector2 Size
	{
		get{ return m_size; }
	}

	public int SizeX
	{
		get{ return (int)m_size.x; }
	}

	public int SizeY
	{
		get{ return (int)m_size.y; }
	}

	public int SortingOrder
	{
		get{ return m_sprite.SortingOrder; }
	}

	public void SetSpriteFacing(int x, int y)
	{
		// Turns a move offset into a DIRECTION through GameUtils.
		SetSpriteFacing(GameUtils.GetMoveDirection(x, y));
	}

	public virtual void SetSpriteFacing(DIRECTION facing)
	{
		m_facing = facing;
	}

	public virtual void Reset()
	{}

	public void SetSize(Vector2 size)
	{
		m_size = size;
	}

	public void SetSize(int x, int y)
	{
		m_size.x = x;
		m_size.y = y;
	}

	public void SetSizeX(int x)
	{
		m_size.x = x;
	}

	public void SetSizeY(int y)
	{
		m_size.y = y;
	}

	public void SetGridX(int x)
	{
		m_x = x;
	}

	public void SetGridY(int y)
	{
		m_y = y;
	}

	public void SetGrid(int x, int y)
	{
		// This int overload does not move the transform, but the Vector2 overload below does by
		// default.
		SetGrid(x,y,false);
	}

	public void SetGrid(int x, int y, bool updatePosition)
	{
		m_x = x;
		m_y = y;

		if (updatePosition)
		{
			// The position depends on m_size, so set the size before calling this if it changes.
			transform.localPosition = GameUtils.GetTilePosition(x, y, m_size);
		}
	}

	public void SetGrid(Vector2 grid, bool updatePosition = true)
	{
		SetGrid((int)grid.x, (int)grid.y, updatePosition);
	}

	public virtual void SetSortingLayer(int order)

	{
		m_sprite.SortingOrder = order;
	}

	public virtual void EnterPortal()
	{}
}
