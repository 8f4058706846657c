/*
 * Draws a path across the board starting from m_boardManager.Alien's grid position in a given
 * direction, using pooled tiled sprites that share one material whose texture offset scrolls.
 * InitPathEffect must run first; it creates m_maxPool inactive sprites under this object.
 * ShowPathEffects walks the grid tile by tile, turns at direction tiles, stops at the board edge
 * or at a monster when blockedByRobot is set, and lays one stretched sprite along each straight
 * run. Update then scrolls the texture for as long as the effect is animating.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathEffect : MonoBehaviour
{	
	public int m_maxPool = 5;
	
	public GameObject m_prefab;

	public Material m_material;

	public float m_moveDuration;

	List<tk2dTiledSprite> m_sprites;
	List<Renderer> m_spriteRenderers;

	bool m_animating;
	float m_time;

	Vector2 m_texOffset;

	BoardManager m_boardManager;

	void Awake () {
		m_texOffset = Vector2.zero;
		m_boardManager = null;
		m_animating = false;
		m_time = 0;
		m_sprites = null;
		m_spriteRenderers = null;
	}
	
	void Update () {
		if (m_animating) {
			m_time += Time.deltaTime / m_moveDuration;
			if(m_time > 1f){
				m_time--;
			}
			
			// The offset slides from 0 to -1 over m_moveDuration and then wraps, which makes the
			// texture scroll endlessly.
			float offset = Mathf.Lerp(0, -1, m_time);
			for(int i = 0; i < m_sprites.Count; i++){
				if (m_sprites[i].gameObject.activeSelf) {
					// The shared material is put back on any active sprite whose renderer holds a
					// different one.
					if (m_spriteRenderers [i].sharedMaterial != m_material) {
						m_spriteRenderers [i].sharedMaterial = m_material;
					}
				}
			}
			
			SetTextureOffset (offset);									
		}
	}
	
	public void InitPathEffect( BoardManager manager ){
		
		m_boardManager = manager;
		
		m_sprites = new List<tk2dTiledSprite> (m_maxPool);
		m_spriteRenderers = new List<Renderer> (m_maxPool);
		for(int i = 0; i < m_maxPool; i++){
			GameObject obj =  (GameObject) Instantiate (m_prefab, Vector3.zero, Quaternion.identity); 
			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;
			tk2dTiledSprite sprite = obj.GetComponent<tk2dTiledSprite>();
			m_sprites.Add(sprite);
			Renderer sr = m_sprites [i].gameObject.GetComponent<Renderer> ();
			m_spriteRenderers.Add ( sr);
			obj.SetActive(false);
		}
	}

	/// <summary>
	/// The walk state is 0 to keep going, 1 when it turned at a new direction tile, and 2 to stop.
	/// pathTileCount counts the tiles in the current straight run, and targetPivot is the grid
	/// position that run is drawn from.
	/// </summary>
	public void ShowPathEffects( DIRECTION startDir, bool blockedByRobot ){
		
		ResetPathEffect ();
		
		Vector2 moveDir = GameUtils.GetMoveFromDirection (startDir); 
		Vector2 targetPivot = m_boardManager.Alien.Grid;
		Vector2 currentGrid = targetPivot;
		
		int pathTileCount = 0;
		int state = 0;
		DIRECTION targetDir = startDir;

		bool firstPivot = true;

		List<Tile> pivotDirectionList = new List<Tile> ();

		while(true){
			Vector2 nextGrid = currentGrid + moveDir;
			
			if(GameUtils.IsTileWithinBoundary( nextGrid) ){
				Tile nextTile = m_boardManager.GetTile( nextGrid );
				if(nextTile != null){
					if(nextTile.TileType == TILE_TYPE.DIRECTION){
						// A direction tile that was already visited is passed straight through, so
						// each direction tile turns the walk at most once and a loop of arrows is
						// not followed forever.
						if(pivotDirectionList.IndexOf( nextTile ) >= 0){
							++pathTileCount;
						}
						else {
							state = 1;
							TileDirection td = (TileDirection)nextTile;
							moveDir = GameUtils.GetMoveFromDirection( td.Direction );

							pivotDirectionList.Add (nextTile);
						}
						
					} else if(nextTile.TileType == TILE_TYPE.MONSTER){ 
						if(blockedByRobot){
							state = 2;
						} else {
							++pathTileCount;
						}
					} else {
						++pathTileCount;
					}
				} else {
					++pathTileCount;
				}
			} else {
				state = 2;
			}
			
			// When a run ends, one sprite is placed half a tile back from the run's pivot tile,
			// against targetDir, and its length is set to pathTileCount tiles, so a 3-tile run
			// gets dimensions.y = 3 * TILE_SIZE. targetDir then switches to the new moveDir for
			// the next run. If the pool is empty, the run is not drawn.
			if(state > 0){
				if(pathTileCount > 0){
					tk2dTiledSprite s = GetNextTileSprite();

					if(s != null){
						Tile t = m_boardManager.GetTile( targetPivot);
						Vector3 pos = t.transform.position;
						Vector3 addPos = -GameUtils.GetMoveFromDirection( targetDir ) * GameUtils.TILE_SIZE * 0.5f;
						s.transform.position = pos + addPos;
						
						Vector2 dim = s.dimensions;
						dim.y = pathTileCount * GameUtils.TILE_SIZE;
						s.dimensions = dim;
						
						float z = GameUtils.GetEulerAngleByDirection( targetDir );
						Vector3 eulerAngle = s.transform.localEulerAngles;
						eulerAngle.z = z;
						s.transform.localEulerAngles = eulerAngle;

						targetDir = GameUtils.GetMoveDirection( moveDir );
					}
				} else {
					// A run with no tiles draws nothing but still picks up the new direction.
					targetDir = GameUtils.GetMoveDirection( moveDir );
				}
			}
			
			// After a turn, firstPivot is set again so the first tile reached on the next run
			// becomes that run's pivot.
			if(state == 1){
				pathTileCount = 0;
				state = 0;
				firstPivot = true;
			} else if(state == 2){ 
				break;
			}else if(firstPivot){
				targetPivot = nextGrid;
				firstPivot = false;
			}
			
			// Replace
			currentGrid = nextGrid;
		}		
		
		// The scroll only resets when it is not already animating, so calling this again keeps the
		// scrolling smooth.
		if(!m_animating){	
			m_animating = true;
			m_time = 0;
			
			SetTextureOffset( 0 );
		}	
	}
	
	public void HidePathEffect(){
		m_animating = false;
		ResetPathEffect ();
	}

	void ResetPathEffect(){
		for(int i = 0; i < m_sprites.Count; i++){
			m_sprites[i].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Returns the first inactive sprite, after switching it on. When all m_maxPool sprites are in
	/// use it logs a warning and returns null, so a path with more runs than the pool holds is cut
	/// short.
	/// </summary>
	tk2dTiledSprite GetNextTileSprite(){
		for(int i = 0; i < m_sprites.Count; i++){
			if(!m_sprites[i].gameObject.activeSelf){
				m_sprites[i].gameObject.SetActive(true);
				return m_sprites[i];
			}
		}
		
		Debug.LogWarning("No more available TileSprite");
		return null;
	}

	void SetTextureOffset( float value){
		m_texOffset.y = value;
		// Because the material is shared, this one call moves the texture on every renderer that
		// uses m_material.
		m_material.SetTextureOffset("_MainTex", m_texOffset);
	}
}
