/*
 * Builds, snapshots and restores the game board. InitBoardManager must run after
 * SetManagerReferences, because it reads the level and game managers. It wires the callbacks of
 * the alien and the sub-managers, pools the highlight sprites, lays out base sprites and tiles,
 * places the monsters and then the edge bounce walls. RecordBoard copies every grid cell and wall
 * slot into data arrays. RevertToLastRecordedBoard later rebuilds tiles and walls from that copy.
 * Two flags gate the revert: m_isBoardReverted allows at most one revert per recording, and
 * m_isNewWave decides whether the monsters spawned since the recording are removed first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class BoardManager : MonoBehaviour
{
	///////////////////////////////////////
	///////////////  CONST  ///////////////
	///////////////////////////////////////

	// Delay <= 0.38 will lead to kill cam breaking crystal robot!
	private const float COLLISION_CHECKING_AT = 0.38f; // Alien location start looking for monsters at this % of move animation

	private const float TURN_DELAY = 0.3f; // Delay after alien dies, before game over menu shows!
	
	/// <summary>
	/// From the 0.16 start, stepping down by the 0.02 decrement reaches this 0.08 floor after four
	/// steps (0.14, 0.12, 0.10, 0.08).
	/// </summary>
	private const float ALIEN_MIN_DURATION = 0.08f; // Alien animation speed gets increased with each combo
	private const float ALIEN_START_DURATION = 0.16f;
	private const float ALIEN_DURATION_DECREMENT = 0.02f;
	
	private const float TILE_MOVE_DURATION = 0.12f; // Tile animation speed

	private const int MAX_KILL_CAM_SHAKE_MULTIPLIER = 2; // Kill cam gets stronger with each combo
 	
	private const int MAX_PORTAL_COUNT = 5;
	/// <summary>
	/// Evaluates to 2, so m_tileJumperPairStatus holds two entries, while the portal pair arrays
	/// hold five.
	/// </summary>
	private const int MAX_TILE_JUMPER_COUNT = MAX_PORTAL_COUNT - 3;

	private const float DAGGER_MOVE_DURATION = 0.02f;
	private const float DAGGER_STAY_DURATION = 0.5f;

	///////////////////////////////////////
	//////////////  MEMBERS  //////////////
	///////////////////////////////////////

	public MonsterManager m_monsterManager;
	public WallManager m_wallManager;
	public WeaponManager m_weaponManager;
	public PowerManager m_powerManager;

	private LevelManager m_levelManager;
	private GameManager m_gameManager;

	// Board
	private BOARD_STATE m_boardState;
	public Transform m_tileRoot;
	public GameObject m_basePrefab; // Base tile prefab
	public Alien m_alien;
	public tk2dSprite m_highlight;
	public GameObject m_powerHighlightPrefab;
	public GameObject m_powerTargetPrefab;
	
	public GameObject m_wallHighlight;
	public GameObject m_dropfillHighlight;
	public GameObject m_boardHighlight;

	private bool m_isNewWave;
	private int m_obstacleExplosionChain;
	private int m_obstacleTotalExploded;
	private bool m_isWallDaggerRefillTiles = false;
	private Tile[,] m_tiles;
	private TileData[,] m_recordedTilesData;
	/// <summary>
	/// Indexed [side, position along that side], with sides 0 to 3 and a second dimension the size
	/// of the longer board edge; empty slots are null.
	/// </summary>
	private WallBase[,] m_bounceWalls; // Wall Bounce list T-B-L-R
	/// <summary>
	/// Same shape as m_bounceWalls. Null marks a slot with no wall, or with a wall type RecordBoard
	/// does not snapshot.
	/// </summary>
	private WallData[,] m_recordedWallsData; // Wall Bounce list T-B-L-R
	private tk2dSprite[,] m_baseSprite;
	private List<TilePortal> m_portalList;
	private List<WallPortal> m_wallPortalList;
	private List<TileJumper> m_tileJumperList;
	private List<TileMimic> m_tileMimicList;
	private bool[] m_portalPairStatus;
	private bool[] m_wallPortalPairStatus;
	private bool[] m_tileJumperPairStatus;
	private List<TileMonster> m_hitMonsterList;
	private List<TileMonster> m_trapperList;
	private List<TileMonster> m_activePowerMonsterList;
	private List<TileTower> m_towerList;
	private int[] m_travelledTiles;
	private int m_lastDirectionX, m_lastDirectionY;
	private float m_monsterPowerDelay;
	private float m_monsterAttackDelay;
	private float m_towerAttackDelay;

	private List<MovingTile> m_movingTileList;
	private List<MovingObject> m_movingObjectList;

	private float m_time;

	// Refilling Stuff
	private int m_fillX, m_fillY; // Board coordinates of the tile removed (requiring filling)
	private float m_fillingTime;
	private int m_fillingCount;
	private bool m_isRefilling;
	private float m_tileFillingDelay;
	
	private bool[] m_refillTileStates;

	private TILE_TYPE m_dropTileType;

	private bool m_isPlayerMoved;
	private bool m_isOtherActionGoing;
	private bool m_isMonsterTurn;
	private bool m_isMonsterActionEnd;

	private bool m_recordBoard;
	private bool m_disableCrytals;
	private bool m_isBoardReverted;
	private Tile m_lastInteractedTile; // Used in combos to activate squishers and gluers
	private Tile m_lastActivatedTile; // Used in combos to show which tile casues combo

	private bool m_curePoison;
	private bool m_generatingMonster;

	private int m_weaponTileBonusDamage;
	private int m_potionTileBonus;
	private int m_endTurnBonusWeaponDamage;

	// Highlight power effects
	private List<tk2dSprite> m_tileHighlights;
	private List<tk2dSprite> m_targetHighlights;
	private List<Tile> m_targetedTiles;
	private List<Tweener> m_targetedTweeners;

	//////////////////////////////////////
	//////////////  Events  //////////////
	//////////////////////////////////////

	public event GameOverDelegate GameOverCallback;
	public event ShowTileInfoDelegate ShowTileInfoCallback;
	public event StateChangedDelegate StateChangedCallback;
	public event NewWaveDelegate NewWaveCallback;
	public event NewTurnDelegate NewTurnCallback;
	public event MonstersSpawnedDelegate MonstersSpawnedCallback;
	public event CommonBoardManagerDelegate NotEnoughManaCallback;
	public event BoardRefillDelegate BoardRefillCallback;

	//////////////////////////////////////
	//////////////  Getters //////////////
	//////////////////////////////////////

	public Tile[,] Tiles { get { return m_tiles; } }
	public BOARD_STATE BoardState { get { return m_boardState; } }
	public Alien Alien { get { return m_alien; } }
	public bool IsCrystalDisabled { get { return m_disableCrytals; } }
	
	/// <summary>
	/// True only in the PLAYER state while no spawn or other action has claimed the board through
	/// SetIsOtherActionGoing.
	/// </summary>
	public bool IsPlayerPhase { get { return m_boardState == BOARD_STATE.PLAYER && !m_isOtherActionGoing; } }

	public void SetManagerReferences( GameManager gameManager, LevelManager levelManager )
    {
		m_gameManager = gameManager;
		m_levelManager = levelManager;
    }
	
	public void SetIsOtherActionGoing(bool value)
    {
		m_isOtherActionGoing = value;
    }

	/// <summary>
	/// Initializes the board manager.
	/// </summary>
	public void InitBoardManager(bool recordBoard)
    {
		// The alien's own grid and stats are set before the managers are wired, so the callbacks
		// hooked up below see an alien that is already placed at (3, 3).
		m_tiles = new Tile[GameUtils.BOARD_WIDTH, GameUtils.BOARD_HEIGHT];
		bool poisonLowHP, poisonLowMana;
		m_alien.InitAlienCardPassives(out poisonLowHP, out poisonLowMana);
		m_alien.SetGrid(3, 3, true);
		m_alien.InitAlienStat();
		m_alien.SetPowerSuit( ParseManager.Instance.GetHasAlienPowerSuit() );

		m_gameManager.m_hudManager.SetLowHPManaIndicatorVisible(poisonLowHP, poisonLowMana);

		m_monsterManager.SetReferences(this);
		m_monsterManager.MonsterAttackAlienCallback += MonsterAttackAlienCallback;
		m_monsterManager.MonsterAttackMonsterCallback += MonsterAttackMonsterCallback;
		m_monsterManager.MonstersRemoveCallback += MonstersRemoveCallback;

		m_weaponManager.SetReferences(this, m_monsterManager);
		m_weaponManager.MonsterDestroyedCallback += MonsterDestroyedCallback;

		m_powerManager.SetReferences(this, m_monsterManager, m_weaponManager);

		m_alien.HPUpdatedCallback += HPUpdatedCallback;
		m_alien.ManaUpdatedCallback += ManaUpdatedCallback;
		m_alien.AlienDiedCallback += AlienDiedCallback;

		m_dropTileType = TILE_TYPE.ALL_TILES;

		m_endTurnBonusWeaponDamage = 0;
		m_weaponTileBonusDamage = 0;
		m_potionTileBonus = 0;

		// Callbacks
		m_lastActivatedTile = null;

		// Board
		m_recordedTilesData = null;
		m_lastInteractedTile = null;
		m_recordedWallsData = null;
		m_isRefilling = false;
		// Starts as true so RevertToLastRecordedBoard refuses to run until RecordBoard has taken a
		// snapshot.
		m_isBoardReverted = true;
		m_movingTileList = new List<MovingTile>(2);
		m_movingObjectList = new List<MovingObject>();
		m_hitMonsterList = new List<TileMonster>();
		m_trapperList = new List<TileMonster>();
		m_activePowerMonsterList = new List<TileMonster>();
		m_towerList = new List<TileTower>();

		// Portals
		m_portalList = new List<TilePortal>();
		m_wallPortalList = new List<WallPortal>();
		m_tileJumperList = new List<TileJumper>();
		m_tileMimicList = new List<TileMimic>();
		// Every portal and jumper pair starts as true (see the loops below); both portal arrays
		// share the length MAX_PORTAL_COUNT, so one loop fills them both.
		m_portalPairStatus = new bool[MAX_PORTAL_COUNT];
		m_wallPortalPairStatus = new bool[MAX_PORTAL_COUNT];
		m_tileJumperPairStatus = new bool[MAX_TILE_JUMPER_COUNT];

		// Warriors
		m_travelledTiles = new int[22];

		m_refillTileStates = new bool[22];

		for (int i = 0; i < m_portalPairStatus.Length; i++)
		{
			m_wallPortalPairStatus[i] = true;
			m_portalPairStatus[i] = true;
		}

		for (int i = 0; i < m_tileJumperPairStatus.Length; i ++ )
        {
			m_tileJumperPairStatus[i] = true;
        }

		m_isNewWave = false;
		m_time = 0f;

		// Order matters. Highlights and base sprites exist before any tile, and monsters are
		// placed inside GenerateInitialBoard before the plain tiles fill the remaining null cells.
		InitHighlightPrefabs();
		InitBackgroundBase();
		GenerateInitialBoard();
		InitWallBounce();

		m_highlight.gameObject.SetActive(false);

		// Iron armor has to get updated on the first turn
		HPUpdatedCallback( m_alien.HP.m_min, false );
		ManaUpdatedCallback ( m_alien.m_mana.m_min, false );

		SetRecordBoard( recordBoard );
	}

	private void InitHighlightPrefabs()
    {
		// Fifteen and twelve are only starting capacities for the lists; the loop below creates
		// exactly twelve target sprites and twelve highlight sprites.
		m_targetedTweeners = new List<Tweener>(15); // Highest target count between all powers
		m_targetedTiles = new List<Tile>(15);

		m_targetHighlights = new List<tk2dSprite>(12);
		m_tileHighlights = new List<tk2dSprite>(12);

		for ( int i = 0; i < 12; i++ )
        {
			GameObject powerTarget = Instantiate(m_powerTargetPrefab, Vector3.zero, Quaternion.identity);
			powerTarget.transform.parent = m_tileRoot;
			// The pulse tween is built once with auto-kill off and paused right away, so it stays
			// alive while the sprite is inactive and can be resumed whenever the target is shown.
			powerTarget.transform.DOScale(0.8f, 0.2f)
								   .SetAutoKill(false)
								   .SetEase(Ease.Linear)
								   .SetLoops(-1, LoopType.Yoyo);
			powerTarget.transform.DOPause();

			m_targetHighlights.Add( powerTarget.GetComponent< tk2dSprite >() );
			powerTarget.SetActive( false );


			GameObject powerHighlight = Instantiate(m_powerHighlightPrefab, Vector3.zero, Quaternion.identity);
			powerHighlight.transform.parent = m_tileRoot;

			m_tileHighlights.Add( powerHighlight.GetComponent< tk2dSprite >() );
			powerHighlight.SetActive( false );
        }
    }
	
	private void InitBackgroundBase()
    {
		m_baseSprite = new tk2dSprite[GameUtils.BOARD_WIDTH, GameUtils.BOARD_HEIGHT];
		// The loop runs row by row, but the array is indexed [x, y] to match m_tiles.
		for (int i = 0; i < GameUtils.BOARD_HEIGHT; i ++)
        {
			for(int k = 0; k < GameUtils.BOARD_WIDTH; k ++)
            {
				GameObject gameObject = Instantiate(m_basePrefab, Vector3.zero, Quaternion.identity);
				gameObject.transform.parent = m_tileRoot;
				gameObject.transform.localPosition = GameUtils.GetTilePosition(k, i);
				m_baseSprite[k, i] = gameObject.GetComponent<tk2dSprite>();
			}
			
        }
    }

	private void InitWallBounce()
    {
		// Init wall bounce
		var size = Mathf.Max(GameUtils.BOARD_WIDTH, GameUtils.BOARD_HEIGHT);
		m_bounceWalls = new WallBase[4, size];

		// A fixed layout from the level takes precedence; otherwise the level supplies only
		// counts, and the positions are picked at random.
		var fixedList = m_levelManager.GetFixedWallBouncesInfo();

		if ( fixedList == null )
		{ 
			List<int> bounceCounts = m_levelManager.GetWallBouncesInfo();
			// bounceCounts[i] is how many walls get a bounce count of i + 1. For example, [2, 1]
			// places two walls with count 1 and one wall with count 2.
			for (int i = 0; i < bounceCounts.Count; i++)
			{
				for (int k = 0; k < bounceCounts[i]; k++)
				{
					int direction, index;
					// Keeps re-rolling a random side and position until it finds a free slot, so
					// two walls never share one slot.
					while (true)
					{
						direction = (int)GameUtils.GetRandomDirection();
						index = UnityEngine.Random.Range(0, GameUtils.BOARD_WIDTH);
						if (m_bounceWalls[direction, index] == null)
						{
							break;
						}
					}

					WallBounce wallBounce = m_wallManager.GetWallBounceFromPool((DIRECTION)direction, index, (i + 1));
					wallBounce.transform.localPosition = m_wallManager.GetWallPosition((DIRECTION)direction, index, WALL_TYPE.BOUNCE);
					m_bounceWalls[direction, index] = wallBounce;
				}
			}
		}
		else
        {
			for ( int direction = 0; direction < fixedList.Count; direction++ )
            {
				for ( int index = 0; index < fixedList[ direction ].Count; index ++ )
                {
					// A value of 0 or less leaves the slot empty; a positive value is used
					// directly as that wall's bounce count.
					if ( fixedList[ direction ][ index ] > 0 )
                    {
						DIRECTION dir = ( DIRECTION )( direction );

						WallBounce wallBounce = m_wallManager.GetWallBounceFromPool(dir, index, fixedList[ direction ][ index ] );
						wallBounce.transform.localPosition = m_wallManager.GetWallPosition(dir, index, WALL_TYPE.BOUNCE);
						m_bounceWalls[ direction, index] = wallBounce;
					}
                }
            }
        }
    }

	/// <summary>
	/// Generates the inital board.
	/// </summary>
	private void GenerateInitialBoard()
	{
		// Monsters are placed first; each loop below fills only the cells that are still null, so
		// monster cells keep their monster.
		GenerateMonsters( false );
		
		// Create tiles.
		if ( !m_levelManager.HasPresetBoard() )
        {
			for (int j = 0; j < GameUtils.BOARD_HEIGHT; j++)
			{
				for (int i = 0; i < GameUtils.BOARD_WIDTH; i++)
				{
					if (m_tiles[i, j] == null)
					{
						if (i == m_alien.X && j == m_alien.Y)
						{
							m_tiles[i, j] = m_alien;
							m_alien.transform.localPosition = GameUtils.GetTilePosition(i, j);
						}
						else
						{
							m_tiles[i, j] = GetInitialTileFromTileManager();
							m_tiles[i, j].transform.parent = m_tileRoot;
							m_tiles[i, j].SetGrid(i, j, true);
						}
					}
				}
			}
		}
        else
        {
			List<DropTile> tileList = m_levelManager.InitPresetBoardTileList();
			for (int j = 0; j < GameUtils.BOARD_HEIGHT; j++)
			{
				for (int i = 0; i < GameUtils.BOARD_WIDTH; i++)
				{
					if (m_tiles[i, j] == null)
					{
						// The preset list is read row by row; with a board width of 6, cell (2, 1)
						// reads entry 8.
						int tileIndex = j * GameUtils.BOARD_WIDTH + i;

						if (tileList[tileIndex].TileType == TILE_TYPE.ALIEN)
						{
							m_tiles[i, j] = m_alien;
							m_alien.SetGrid(i, j, true);
						}
						else if ( tileList[ tileIndex ].TileType == TILE_TYPE.MONSTER )
						{
							// A preset monster entry is only logged, and its cell stays null,
							// because monsters come from GenerateMonsters.
							Debug.LogError("Monster shouldn't be here during initial board setup!");
						}
						else
						{
							m_tiles[i, j] = GetTileFromTileManager( tileList[ tileIndex ].TileType, tileList[ tileIndex ].Tag, false );
							m_tiles[i, j].transform.parent = m_tileRoot;
							m_tiles[i, j].SetGrid(i, j, true);
						}
					}
				}
			}
		}
	}

	private void DetermineMonsterGrid(out int x, out int y, Vector2 size)
    {
		x = 0; y = 0;
		
		int replayCounter = 0;
		// Rolls random cells up to 1000 times. If none qualifies, the warning is logged and x, y
		// keep the last rejected roll.
		while (true)
		{
			if (++replayCounter > 1000)
			{
				Debug.LogWarning("Couldn't determine monster position");
				break;
			}

			x = UnityEngine.Random.Range(0, GameUtils.BOARD_WIDTH);
			y = UnityEngine.Random.Range(0, GameUtils.BOARD_HEIGHT);

			// A suitable position must meet 3 conditions:
			//		1. Tile under the monster should be spawnable
			//		2. Tiles within the border of the monster should be empty
			//		3. Tiles surrounding the monster should not belong to alien
			if (GameUtils.IsSpawnableTile(m_tiles[x, y])
				&& GameUtils.IsTileWithinBoundary(x, y, size)
				&& IsMoveable(null, x, y, size)
				&& !IsTileNearAlien(x, y))
			{
				break;
			}
		}
	}

	/// <summary>
	/// Spawns every monster listed for the current level, clears its footprint, places it,
	/// registers it with MonsterManager, and collects the monsters flagged as new for
	/// MonstersSpawnedCallback.
	/// </summary>
	public void GenerateMonsters( bool animated = true )
    {
		List<TileMonster> newMonsterList = new List<TileMonster>();

		List< LevelMonsterData > monsterDataList = m_levelManager.GetLevelMonsterDataList();

		float totalWait = 0f;

		m_monsterManager.SetDefaultTotalMonsters( monsterDataList.Count );

		for ( int i = 0; i < monsterDataList.Count; i ++ )
        {
			TileMonster monster = ( TileMonster ) GetTileFromTileManager(TILE_TYPE.MONSTER, -1, false);

			int hp, attack;
			m_levelManager.CalculateMonsterStat(monsterDataList[i], out hp, out attack);
			m_monsterManager.AssignMonsterProperties(ref monster, monsterDataList[i], hp, attack, true);

			if ( monsterDataList[i].m_tag >= 0 )
            {
				monster.SetMonsterTag( monsterDataList[ i ].m_tag );
            }

			int x = 0, y = 0;
			if ( !monsterDataList[ i ].GetIsFixedPos() )
            {
				// Randomize position.
				DetermineMonsterGrid(out x, out y, monster.Size);
			}
			else if ( m_tiles[ monsterDataList[ i ].m_startX, monsterDataList[ i ].m_startY ] != m_alien )
            {
				// Assigned fixed position.
				x = monsterDataList[ i ].m_startX;
				y = monsterDataList[ i ].m_startY;
            }
			else
            {
				// Randomize position if the assigned position is alien's
				DetermineMonsterGrid(out x, out y, monster.Size);
			}

			// Clears the monster's whole footprint first, so the tiles under a multi-cell monster
			// are destroyed before PlaceTile takes over those cells.
			DestroyTile(x, y, monster.Size, null, DESTROYED_EFFECT_TYPE.DESTROY);

			PlaceTile(monster, x, y, !animated);

			if (animated)
            {
				// Overwritten on each monster rather than summed. Every call returns the same 0.27
				// seconds, so the wait covers one spawn animation, and it stays 0 when not
				// animated.
				totalWait = PlaySpawningAnimation(monster, x, y);
			}

			m_monsterManager.AddMonster(monster);
			m_monsterManager.UpdateMimicMonster( monster, m_alien.m_mana.m_min );

			// The spawn sound is skipped on wave 0, which includes the initial board setup.
			if (m_levelManager.CurrentWave > 0)
            {
				AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_SPAWN, 1);
			}

			if (ParseManager.Instance.GetIsNewMonster( monster.MonsterId ) )
            {
				newMonsterList.Add(monster);
			}
		}

		// Blocks the player phase (IsPlayerPhase) until the coroutine below has waited out the
		// spawn animation and cleared the flag again.
		SetIsOtherActionGoing(true);

		StartCoroutine(MonsterSpawnedCallbackCoroutine(newMonsterList, totalWait));

		UpdateTilesSortingOrder();

		m_generatingMonster = false;
	}

	public void SpawnMonsters( int count )
    {
		for (var i = 0; i < count; i++)
        {
        }
	}

	private float PlaySpawningAnimation( Tile tile, int x, int y )
    {
		float animationDelay = 0.22f;

		// The tile starts three rows away from its cell, squashed to 0.15 by 2.0 in scale. It
		// slides into place over 0.22 seconds and returns to normal scale during the second half
		// of that slide.
		Vector2 fromPos = GameUtils.GetTilePosition(x, y + 3, tile.Size);
		Vector2 toPos = GameUtils.GetTilePosition(x, y, tile.Size);

		tile.transform.localPosition = fromPos;
		tile.transform.localScale = new Vector3(0.15f, 2.0f, 1.0f);
		tile.transform.DOLocalMove(toPos, animationDelay);
		tile.transform.DOScale(Vector3.one, animationDelay * 0.5f).SetDelay(animationDelay * 0.5f);

		// The extra 0.05 seconds of margin makes the returned wait 0.27 seconds, a little longer
		// than the animation itself.
		animationDelay += 0.05f;

		return animationDelay;
	}

	private IEnumerator MonsterSpawnedCallbackCoroutine(List<TileMonster> newMonsterList, float delay)
	{
		// A delay of 0 (no animated spawn) skips the wait, but the flag reset and callback still
		// run after one coroutine start.
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		SetIsOtherActionGoing(false);

		if (MonstersSpawnedCallback != null)
		{
			MonstersSpawnedCallback(newMonsterList);
		}
	}

	/// <summary>
	/// Creates the tile data from tile.
	/// </summary>
	/// <returns>The tile data.</returns>
	/// <param name="tile">Tile.</param>
	private TileData CreateTileDataFromTile( Tile tile )
    {
		// Null cells stay null in the snapshot.
		if ( tile == null )
		{
			return null;
		}

		TileData tileData = null;

		switch ( tile.TileType )
        {
			case TILE_TYPE.DIRECTION:
				tileData = new TileDirectionData();
				( ( TileDirectionData ) tileData ).m_dir = ( ( TileDirection ) tile ).Direction;
				( ( TileDirectionData ) tileData ).m_isHover = ( ( TileDirection ) tile ).IsHover;
				break;
			case TILE_TYPE.POTION:
				tileData = new TilePotionData();
				( ( TilePotionData ) tileData ).m_potionType = ( ( TilePotion ) tile ).PotionType;
				( ( TilePotionData ) tileData ).m_powerBonus = ( ( TilePotion ) tile ).PowerBonus;
				break;
			case TILE_TYPE.WEAPON:
				tileData = new TileWeaponData();
				( ( TileWeaponData ) tileData ).m_weaponType = ( ( TileWeapon ) tile ).WeaponType;
				( ( TileWeaponData ) tileData ).m_powerBonus = ( ( TileWeapon ) tile ).PowerBonus;
				break;
			case TILE_TYPE.OBSTACLE:
				tileData = new TileObstacleData();
				( ( TileObstacleData ) tileData ).m_obstacleType = ( ( TileObstacle ) tile ).ObstacleType;
				break;
			case TILE_TYPE.MONSTER:
				tileData = new TileMonsterData();
				( ( TileMonsterData ) tileData ).m_monster = ( TileMonster ) tile;
				( ( TileMonsterData ) tileData ).m_x = tile.X;
				( ( TileMonsterData ) tileData ).m_y = tile.Y;
				( ( TileMonsterData ) tileData ).m_uniqueObjectId = ( ( TileMonster ) tile ).UniqueObjectId;
				break;
			case TILE_TYPE.ALIEN:
				tileData = new TileAlienData();
				( ( TileAlienData ) tileData ).m_x = tile.X;
				( ( TileAlienData ) tileData ).m_y = tile.Y;
				break;
			case TILE_TYPE.PORTAL:
				tileData = new TilePortalData();
				TilePortal portal = ( TilePortal ) tile;
				// Pair data is stored only when the portal is linked; an unlinked portal keeps the
				// default values of TilePortalData.
				if ( portal.LinkedPortal != null )
				{
					( ( TilePortalData ) tileData ).m_pair = portal.PortalPair;
					( ( TilePortalData ) tileData ).m_linkedPortalGrid = portal.LinkedPortal.Grid;
				}
				break;
			// Stone portals, and any type without a case, fall through to a plain TileData that
			// carries only the common fields set below.
			case TILE_TYPE.STONE_PORTAL:
				break;
			case TILE_TYPE.JUMP:
				tileData = new TileJumperData();
				TileJumper jumper = ( TileJumper ) tile;
				if ( jumper.LinkedJumper != null )
                {
					( ( TileJumperData ) tileData ).m_pair = jumper.PairIndex;
					( ( TileJumperData ) tileData ).m_linkedJumperGrid = jumper.LinkedJumper.Grid;
				}
				break;
			case TILE_TYPE.LAVA:
				tileData = new TileLavaData();
				TileLava lava = ( TileLava ) tile;
				( ( TileLavaData ) tileData ).m_dmgPercent = lava.GetLavaDamagePercent();
				break;
			case TILE_TYPE.SMALL_SPARK:
			case TILE_TYPE.BIG_SPARK:
				tileData = new TileColorSparkData();
				TileSparkBase sparkBase = ( TileSparkBase ) tile;
				( (TileColorSparkData)tileData ).m_sparkColor = sparkBase.SparkColor;
				break;
			case TILE_TYPE.SUPREME_SPARK:
				tileData = new TileSupremeSparkData();
				TileSupremeSpark supreme = ( TileSupremeSpark ) tile;
				( ( TileSupremeSparkData ) tileData ).m_supremeType = supreme.SupremeType;
				break;
			default:
				break;
		}

		if ( tileData == null )
        {
			tileData = new TileData();
		}

		// These common fields are written for every non-null tile, whatever subclass was created
		// above.
		tileData.m_tileType = tile.TileType;
		tileData.m_isDisabled = tile.IsDisabled;
		tileData.m_size = tile.Size;

		return tileData;
    }

	/// <summary>
	/// Records the current board.
	/// </summary>
	public void RecordBoard()
    {
		/// Note : If ever you want the board to be recorded even if IsCrystalDisabled is true, make sure that the monster manager has been set at this point. 
		if ( !m_recordBoard )
        {
			return;
        }

		// Does nothing unless recording is enabled. The snapshot replaces every cell, so only the
		// latest recording can be reverted to.
		for (int j = 0; j < GameUtils.BOARD_HEIGHT; j++)
		{
			for (int i = 0; i < GameUtils.BOARD_WIDTH; i++)
			{
				m_recordedTilesData [ i, j ] = CreateTileDataFromTile( m_tiles[i, j] );
			}
		}

		// Save the board.
		for (int i = 0; i < 4; i++)
		{
			for(int k = 0; k < m_bounceWalls.GetLength(1); k++)
            {
				WallBase wall = m_bounceWalls[i, k];
				WallData data = null;
				
				if (wall != null)
				{
					// Only bounce walls and wall portals are captured; for a portal, the bounce
					// count and boost come from its attached bounce wall, if that wall is a bounce
					// wall.
					if ( wall.WallType == WALL_TYPE.BOUNCE )
					{
						data = new WallData();
						WallBounce wallBounce = ( WallBounce ) wall;
						data.m_bounceCount = wallBounce.BounceCount;
						data.m_isBounceBoost = wallBounce.IsBounceBoost;
						data.m_thornDamage = wallBounce.ThornDamage;
					}
					else if (wall.WallType == WALL_TYPE.PORTAL)
					{
						data = new WallPortalData();
						WallPortalData portalData = ( WallPortalData )data;
						WallPortal wallPortal = ( WallPortal ) wall;
						portalData.m_pair = wallPortal.PortalPair;
						portalData.m_thornDamage = wallPortal.ThornDamage;
						if (wallPortal.AttachedWall != null)
						{
							if ( wallPortal.AttachedWall.WallType == WALL_TYPE.BOUNCE )
							{
								WallBounce wallBounce = ( WallBounce ) wallPortal.AttachedWall;
								portalData.m_bounceCount = wallBounce.BounceCount;
								portalData.m_isBounceBoost = wallBounce.IsBounceBoost;
							}
						}
					}
				}
				
				m_recordedWallsData [ i, k ] = data;
			}
		}
		
		// Clearing these flags starts a new recording window: a revert becomes allowed again, and
		// only monsters from a wave started after this point are removed on revert.
		m_isNewWave = false;
		m_isBoardReverted = false;
		Debug.Log("Board saved");
	}
		
	/// <summary>
	/// Removes the tile data which was at (tileX, tileY) position, it will be used when killing those tiles debring board revert.
	/// </summary>
	/// <param name="tileX">Tile x.</param>
	/// <param name="tileY">Tile y.</param>
	private void RemoveTileFromRecordedData( int tileX, int tileY )
    {
		// Note : If ever you want the board to be recorded even if IsCrystalDisabled is true, make sure that the monster manager has been set at this point
		if ( !m_recordBoard )
        {
			return;
        }

		// The killed tile's cell becomes plain TILE data, so a revert does not bring the removed
		// tile back.
		m_recordedTilesData[tileX, tileY] = new TileData(TILE_TYPE.TILE);
	}

	/// <summary>
	/// Reverts to last recorded board.
	/// </summary>
	public IEnumerator RevertToLastRecordedBoard()
	{
		// Refuses to run if recording is off or the current snapshot has already been used.
		if (!m_recordBoard || m_isBoardReverted)
		{
			Debug.LogWarning("Cannot Revert Board because it isn't recorded!");
			yield break;
		}
		
		float TILE_REVERT_DURATION = 1.0f; // The duration that tiles go out of the board
		float TILE_IN_DURATION = 0.6f; // The duration that tiles go into the board

		List<TileUnitData> unitDataList = new List<TileUnitData>();

		// Revert monsters.
		if (m_isNewWave)
		{
			while (m_monsterManager.MonsterList.Count > 0)
			{
				TileMonsterData monsterData = new TileMonsterData();
				monsterData.m_tileType = TILE_TYPE.MONSTER;
				monsterData.m_x = m_monsterManager.MonsterList[m_monsterManager.MonsterCount - 1].X;
				monsterData.m_y = m_monsterManager.MonsterList[m_monsterManager.MonsterCount - 1].Y;
				monsterData.m_size = m_monsterManager.MonsterList[m_monsterManager.MonsterCount - 1].Size;
				unitDataList.Add(monsterData);

				DestroyTile(m_monsterManager.MonsterList[m_monsterManager.MonsterCount - 1], DESTROYED_EFFECT_TYPE.NONE);
				m_monsterManager.RemoveMonster(m_monsterManager.MonsterCount - 1);
			}

			m_levelManager.PrevWave();
		}

		// Move tiles off the board.
		MoveTilesOutOfTheBoard(TILE_REVERT_DURATION, out unitDataList);

		yield return new WaitForSeconds(TILE_REVERT_DURATION);

		// Move tiles back to their original positions
		MoveTilesIntoTheBoard(TILE_IN_DURATION, unitDataList);

		yield return new WaitForSeconds(TILE_IN_DURATION);

		// Effects
		EffectManager.Instance.ShakeCamera();
		EffectManager.Instance.ShowFX(FX.DEJAVU_SMOKE, new Vector2(0, 300.0f), 0f, false);

		// Destroy all current walls.
		for (int i = 0; i < 4; i ++ )
		{
			for ( int k = 0; k < m_bounceWalls.GetLength(1); k ++ )
			{
				if ( m_bounceWalls[ i, k ] != null )
				{
					if ( m_bounceWalls[ i, k ].WallType == WALL_TYPE.PORTAL )
					{
						WallPortal wallPortal = ( WallPortal ) m_bounceWalls[ i, k ];
						if ( wallPortal.AttachedWall != null )
						{
							// Return attached wall to pool if exists
							m_wallManager.AddWallToPool(wallPortal.AttachedWall);
							wallPortal.SetAttachedWall(null);
						}
					}
					// Return wall to pool
					m_wallManager.AddWallToPool(m_bounceWalls[i, k]);
					m_bounceWalls[i, k] = null;
				}
			}
		}

		// Reset wall portals
		WallPortal[,] portalPairs = new WallPortal[MAX_PORTAL_COUNT, 2];
		int[] portalPairsIndex = new int[MAX_PORTAL_COUNT];

		// Set new walls using recorded data if exist
		for (int i = 0; i < 4; i ++ )
		{
			DIRECTION direction = (DIRECTION)i;
			for(int k = 0; k < m_bounceWalls.GetLength(1); k ++ )
			{
				if (m_recordedWallsData[i, k] != null)
				{
					WallData data  = m_recordedWallsData[i, k];
					
					// Instantiate bounce wall.
					WallBounce bounceWall = m_wallManager.GetWallBounceFromPool( direction, k, data.m_bounceCount);
					bounceWall.transform.localPosition = m_wallManager.GetWallPosition( direction, k, WALL_TYPE.BOUNCE);
					bounceWall.SetIsBounceBoost(data.m_isBounceBoost);
					bounceWall.SetAttachedWall(null);
					m_bounceWalls[i, k] = bounceWall;
					
					// If data is type of wall portal instantiate and create it
					if (data.m_wallType == WALL_TYPE.PORTAL)
					{
						WallPortalData portalData = (WallPortalData)data;

						// Add, position and attach to the normal wall.
						WallPortal portal = m_wallManager.GetWallPortalFromPool( direction, k);
						portal.transform.localPosition = m_wallManager.GetWallPosition( direction, k, WALL_TYPE.PORTAL);
						portal.SetAttachedWall(m_bounceWalls[i, k]);
						portal.SetPortalPair(portalData.m_pair);
						portal.ResetPortalTurn();
						
						// Attach it to the portal.
						m_bounceWalls[i, k].SetAttachedWall(portal);
						
						// Disable bounce wall because portal will handle all the stuff
						m_bounceWalls[i, k].gameObject.SetActive(false);
						m_bounceWalls[i, k] = portal;
						
						// Restored portals are grouped by pair index, two slots per pair; the
						// second portal with the same pair index fills slot 1.
						portalPairs[portalData.m_pair, portalPairsIndex[portalData.m_pair]] = portal;
						portalPairsIndex[portalData.m_pair] ++;
					}
				}
				else
				{
					m_bounceWalls[i, k] = null;
				}
			}
		}
		
		// Link portals.
		for ( int i = 0; i < portalPairs.GetLength(0); i ++ )
		{
			// If there are 2 portals with the same index
			if (portalPairs[i, 0] != null
				&& portalPairs[i, 1] != null)
			{
				LinkWallPortals(portalPairs[i, 0], portalPairs[i, 1]);
			}
		}

		// Marks the snapshot as used; a new RecordBoard is needed before the next revert.
		m_isBoardReverted = true;
		Debug.Log("Reverted");
	}
}
