/*
 * Pools and places the bounce and portal walls that sit just outside the board edges. Awake builds
 * one stack per wall type, and the stacks are indexed by the WALL_TYPE value.
 * GetWallBounceFromPool and GetWallPortalFromPool pop a reused wall or instantiate the prefab,
 * then set it up and parent it to m_tileRoot. AddWallToPool hides a wall and parks it under
 * m_wallRoot. GetWallPosition maps a side and index to the cell one step past the board through
 * GetWallGrid, then shifts it by m_wallBounceOffset, which moves it toward the board when the
 * offset is positive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WallManager : MonoBehaviour
{
	
	public GameObject m_wallBouncePrefab;
	public GameObject m_wallPortalPrefab;
	public Transform m_wallRoot;
	public Transform m_tileRoot;
	public float m_wallBounceOffset;
	
	/// <summary>
	/// Awake creates exactly two stacks, so any WALL_TYPE whose integer value is 2 or more would
	/// index out of range.
	/// </summary>
	private List<Stack<WallBase>> m_wallPools;
	
	/// <summary>
	/// The first GetWallBounceFromPool call sets this, and nothing in this class clears it; portal
	/// walls never set it.
	/// </summary>
	private bool m_hasWall;
	public bool HasWall {
		get {
			return m_hasWall;
		}
	}
	
	// Use this for initialization
	void Awake() {
		
		m_hasWall = false;
		m_wallPools = new List<Stack<WallBase>>();
		for (int i = 0; i < 2; i++) {
			Stack<WallBase> wallPool = new Stack<WallBase>();
			
			m_wallPools.Add(wallPool);
		}
	}
	
	private WallBase GetWallFromPool(WALL_TYPE type) {
    	if (m_wallPools[(int)type].Count > 0) {
			WallBase wall = m_wallPools[(int)type].Pop();
			// Pooled walls wait under m_wallRoot, so a wall taken out is moved back under the tile
			// root with the board.
			wall.transform.parent = m_tileRoot;
			return wall;
		}
		return null;
	}
	
	public void AddWallToPool(WallBase wall) {
		wall.gameObject.SetActive(false);
		// The rotation is cleared so that a reused wall does not keep the angle it had before.
		wall.transform.localEulerAngles = Vector3.zero;
		wall.transform.parent = m_wallRoot;
		m_wallPools[(int)wall.WallType].Push(wall);
	}
	
	// Return wall from pool
    public WallBounce GetWallBounceFromPool(DIRECTION dir, int index, int wallCount) {
		
		m_hasWall = true;
		
		// Walls are pushed onto the stack chosen by their own WallType, so this cast only holds if
		// every wall reporting BOUNCE is a WallBounce.
		WallBounce wall = (WallBounce)GetWallFromPool(WALL_TYPE.BOUNCE);
		if (wall == null) {
			
			// create new if nothing is available from pool
			GameObject newWall = (GameObject)Instantiate(m_wallBouncePrefab, Vector2.zero, Quaternion.identity);
			
			newWall.transform.parent = m_tileRoot;
			wall = newWall.GetComponent<WallBounce>();
			wall.SetIndex(index);
			// SetSize runs only for new instances; a reused wall keeps the size it got when it was
			// first created.
			wall.SetSize(GameUtils.BOARD_WIDTH, GameUtils.BOARD_HEIGHT);
			wall.SetWallDirection(dir);
			wall.SetWallBounceCount(wallCount);
		}
		else {
			wall.SetIndex(index);
			wall.SetWallDirection(dir);
			wall.SetWallBounceCount(wallCount);
			wall.gameObject.SetActive(true);
		}
		
		return wall;
	}
	
	// Return wall from pool
    public WallPortal GetWallPortalFromPool(DIRECTION dir, int index) {
		
		WallPortal wall = (WallPortal)GetWallFromPool(WALL_TYPE.PORTAL);
		if (wall == null) {
			
			// create new if nothing is available from pool
			GameObject newWall = (GameObject)Instantiate(m_wallPortalPrefab, Vector2.zero, Quaternion.identity);
			
			newWall.transform.parent = m_tileRoot;
			wall = newWall.GetComponent<WallPortal>();
			wall.SetIndex(index);
			wall.SetWallDirection(dir);
			// Portals are marked unused both on creation and on reuse, so a recycled portal never
			// carries over its old used state.
			wall.SetIsPortalUsed(false);
			wall.SetSize(GameUtils.BOARD_WIDTH, GameUtils.BOARD_HEIGHT);
		}
		else {
			wall.SetIndex(index);
			wall.SetWallDirection(dir);
			wall.SetIsPortalUsed(false);
			wall.gameObject.SetActive(true);
		}
		
		return wall;
	}
	
	public Vector3 GetWallPosition(DIRECTION dir, int index, WALL_TYPE type) {
		int x = 0;
		int y = 0;
		
		GetWallGrid(dir, index, out x, out y);
		
		Vector3 pos = GameUtils.GetTilePosition(x, y);
		Vector3 offset = Vector3.zero;
		
		// Portal and bounce walls share the same offset; any other type gets no offset and sits on
		// the outside cell itself.
		switch (type) {
		case WALL_TYPE.PORTAL:
		case WALL_TYPE.BOUNCE:
			offset = ConvertWallOffset(dir, m_wallBounceOffset);
			break;
		}
		
		return pos + offset;
	}
	
	/// <summary>
	/// Each offset points back toward the board: for example UP with an offset of 0.5 gives (0,
	/// -0.5, 0), which pulls a wall at y = BOARD_HEIGHT down toward the top row.
	/// </summary>
	private Vector3 ConvertWallOffset(DIRECTION dir, float offset) {
		Vector3 pos = Vector3.zero;
		
		switch (dir) {
		case DIRECTION.UP:
			pos.y = -offset;
			break;
			
		case DIRECTION.RIGHT:
			pos.x = -offset;
			break;
			
		case DIRECTION.DOWN:
			pos.y = offset;
			break;
			
		case DIRECTION.LEFT:
			pos.x = offset;
			break;
			
		}
		
		return pos;
	}
	
	/// <summary>
	/// For example, RIGHT with index 3 gives x = BOARD_WIDTH, y = 3, the column just past the last
	/// one. A direction not listed leaves the cell at (0, 0).
	/// </summary>
	public void GetWallGrid(DIRECTION dir, int index, out int x, out int y) {
		x = 0;
		y = 0;
		
		switch (dir) {
		case DIRECTION.UP:
			x = index;
			y = GameUtils.BOARD_HEIGHT;
			break;
			
		case DIRECTION.DOWN:
			x = index;
			y = -1;
			break;
			
		case DIRECTION.LEFT:
			x = -1;
			y = index;
			break;
			
		case DIRECTION.RIGHT:
			x = GameUtils.BOARD_WIDTH;
			y = index;
			break;
			
		}
	}
	
}
