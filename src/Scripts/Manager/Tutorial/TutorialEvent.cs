/*
 * Describes one serialized step of a tutorial script. m_type selects which of the other fields
 * TutorialManager reads: tile coordinates, direction, HUD type, message, path or highlight list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TutorialEvent {

	public TUTORIAL_EVENT_TYPE m_type;
	public bool m_isRefillEvent;
	public int m_step;
	public bool m_isWave;
	public TILE_TYPE m_tileType;
	public TUTORIAL_NEW_TILE_TYPE m_newTileType;
	public DIRECTION m_direction;
	public HUD_TYPE m_hudType;
	public bool m_showOverlay;
	public int m_monsterTag;
	public int m_targetX;
	public int m_targetY;
	public string m_msg;
	public bool m_isMsgOnTop;
	public DIRECTION m_initialPathDir;
	public bool m_isPathBlockByRobot;
	public bool m_indicatorUp;
	public List<Vector2> m_highlightList;

	private Tile m_targetTile;
	private int m_msgIndex;

	/// <summary>
	/// TOTAL marks a field as unset. TutorialManager draws no path when m_initialPathDir is TOTAL.
	/// </summary>
	public TutorialEvent() {
		m_initialPathDir = DIRECTION.TOTAL;
		m_tileType = TILE_TYPE.TOTAL;
		m_direction = DIRECTION.TOTAL;
	} // end TutorialEvent

	public void SetTargetTile( Tile tile ) {
		m_targetTile = tile;
	} // end SetTargetTile

	public bool HasHighlightTiles() {
		// This needs a non-null m_highlightList, because it is read without a null check.
		return m_highlightList.Count > 0;
	} // end HasHighlightTiles

	public Tile GetTargetTile() {
		return m_targetTile;
	} // end GetTargetTile

} // end TutorialEvent
