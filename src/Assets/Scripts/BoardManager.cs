/*
 * Runs the board grid held in m_tiles. When a moving object touches a tile, nearby mimic tiles
 * turn into copies of it. Refills slide existing tiles toward the fill direction and then feed new
 * pooled tiles in from the opposite edge. Portal and jumper pair slots are claimed from boolean
 * status arrays. Touches are converted to grid cells, monsters move through DOTween and
 * coroutines, trappers damage the alien standing on the cell they face, and game over records the
 * result in GameSession before invoking GameOverCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public partial class BoardManager : MonoBehaviour 
{
	/// <summary>
	/// Every mimic next to (gridX, gridY) is replaced by a copy of interactTile's kind. The copy is
	/// a plain tile, a lava tile, a portal, a jumper, a monster built from level data, or a robot
	/// tower. Each i-- assumes the replaced mimic has left m_tileMimicList, so the entry that moves
	/// into index i is visited next.
	/// </summary>
	private void UpdateMimicTileList(MovingTile movingObj, Tile interactTile, int gridX, int gridY)
	{
		if (m_tileMimicList.Count <= 0)
			return;

		// Nothing happens without an interacted tile, or when the mover's target is not a game
		// tile.
		if (interactTile == null || !movingObj.m_targetObject.IsGameTile)
			return;

		Tile targetTile = movingObj.TargetTile;
		// Only an alien or obstacle target triggers mimicry. Other targets leave mimics untouched.
		if (targetTile.TileType != TILE_TYPE.ALIEN && targetTile.TileType != TILE_TYPE.OBSTACLE)
			return;

		// Mimic tile attribute here
		bool dyingLifeCore = false;
		bool isNonCoreLifecoreMonster = false;
		LevelMonsterData lifeCoreData = null;
		// A non-boss monster counts as a dying life core when it is dead or is a life core. Its
		// level data is then fetched so that mimics can become fresh copies of it.
		if (interactTile.TileType == TILE_TYPE.MONSTER)
		{
			TileMonster monster = (TileMonster)interactTile;
			if (monster.MonsterType != MONSTER_TYPE.BOSS)
			{
				dyingLifeCore = monster.IsDied;
				if (dyingLifeCore) // Life core is dying
				{
					lifeCoreData = m_levelManager.GetLevelMonsterData(monster.MonsterId);
				}
				else if (monster.IsLifeCore)
				{
					dyingLifeCore = true;
					lifeCoreData = m_levelManager.GetLevelMonsterData(monster.MonsterId);

					// A life core that the monster manager cannot find is flagged, so that its
					// copies are registered as life-core monsters later.
					if (m_monsterManager.FindLifecoreMonster(monster, monster.UniqueObjectId) == null)
					{
						isNonCoreLifecoreMonster = true;
					}
				}
			}
		}
		// Mimic tile processing here
		for (int i = 0; i < m_tileMimicList.Count; i++)
		{
			DIRECTION dir;
			// dir is the side the mimic sits on, relative to the cell. It is used only to orient
			// the flash effect.
			if (m_tileMimicList[i].IsTileNearby(gridX, gridY, out dir))
			{
				Tile newTile = null;
				// The position is taken before the mimic is destroyed, so the flash plays where
				// the mimic stood.
				Vector3 pos = m_tileMimicList[i].transform.localPosition;

				// Tiles other than monster, tower, alien and mimic are copied directly.
				if (interactTile.TileType != TILE_TYPE.MONSTER 
					&& interactTile.TileType != TILE_TYPE.TOWER 
					&& interactTile.TileType != TILE_TYPE.ALIEN
					&& interactTile.TileType != TILE_TYPE.MIMIC)
				{
					// Destroy mimic tile and replace with new one
					int x = m_tileMimicList[i].X;
					int y = m_tileMimicList[i].Y;

					if (interactTile.TileType != TILE_TYPE.PORTAL && interactTile.TileType != TILE_TYPE.JUMP)
					{
						if (interactTile.TileType == TILE_TYPE.LAVA)
						{
							// A lava copy keeps the source lava's damage percent. The mimic is not
							// destroyed here, only a lava tile is spawned at its cell.
							TileLava lava = (TileLava)interactTile;
							newTile = SpawnLavaTile(new Vector2(x, y), lava.GetLavaDamagePercent());
						}
						else
						{
							DestroyTile(m_tileMimicList[i], DESTROYED_EFFECT_TYPE.NONE);
							newTile = SpawnNewTile(x, y, interactTile.TileType, interactTile.TileTag);
						}
					}
					else
					{
						// Portals and jumpers need a free pair slot. The copy is spawned unlinked,
						// with only the pair index set. When no slot is free, the mimic becomes a
						// plain TILE instead.
						bool failed = false;

						if (interactTile.TileType == TILE_TYPE.PORTAL)
						{
							int pair = GetAvailablePortalPair();
							if (pair >= 0)
							{
								TilePortal portal = SpawnPortal(new Vector2(x, y));
								portal.SetLinkedPortal(null, pair);
								newTile = portal;
							}
							else
							{
								failed = true;
							}
						}
						else if (interactTile.TileType == TILE_TYPE.JUMP)
						{
							int pair = GetAvailableTileJumperPair();
							if (pair >= 0)
							{
								TileJumper jumper = SpawnJumperTile(new Vector2(x, y));
								jumper.SetLinkedJumper(null, pair);
								newTile = jumper;
							}
							else
							{
								failed = true;
							}
						}

						if (failed)
						{
							DestroyTile(m_tileMimicList[i], DESTROYED_EFFECT_TYPE.NONE);
							newTile = SpawnNewTile(x, y, TILE_TYPE.TILE);
						}
					}
					
					i--;
				}
				else if (interactTile.TileType == TILE_TYPE.MONSTER)
				{
					// A living monster that is not a life core leaves the mimic as it is, and i is
					// not decremented.
					if (dyingLifeCore && lifeCoreData != null)
					{
						// Transform mimic
						TileMonster newMonster = (TileMonster)GetTileFromTileManager(TILE_TYPE.MONSTER);

						int hp;
						int atk;
						// Stats are recomputed from the level data, not copied from the dying
						// monster's current state.
						m_levelManager.CalculateMonsterStat(lifeCoreData, out hp, out atk);

						m_monsterManager.AssignMonsterProperties(ref newMonster, lifeCoreData, hp, atk, true);

						int x = m_tileMimicList[i].X;
						int y = m_tileMimicList[i].Y;

						DestroyTile(m_tileMimicList[i], DESTROYED_EFFECT_TYPE.NONE);
						PlaceTile(newMonster, x, y, true);

						// The new monster joins the normal list, or the life-core list when the
						// source life core was not found by the manager.
						if (!isNonCoreLifecoreMonster)
						{
							m_monsterManager.AddMonster(newMonster);
						}
						else
						{
							m_monsterManager.AddLifecoreMonster(newMonster, true);
						}

						newTile = newMonster;
						i--;
					}
				}
				else if (interactTile.TileType == TILE_TYPE.TOWER)
				{
					TileTower tower = (TileTower)interactTile;
					// The mimic becomes a robot tower that carries the source tower's damage.
					newTile = SpawnRobotTower(m_tileMimicList[i], tower.Damage);
					i--;
				}
				else if (interactTile.TileType == TILE_TYPE.MIMIC)
				{
					newTile = null;
				}

				// Sound, flash and a 0.4 s fade-in play only when a replacement was actually
				// spawned.
				if (newTile != null)
				{
                    AudioManager.Instance.PlaySoundEffect(Audio.TILE_MIMIC, 1.0f);
                    EffectManager.Instance.ShowMimicFlashEffect(pos, interactTile, dir, 0.4f);
					
					DOTweenUtils.FadeIn(newTile.Sprite, 0.4f, false, 1.0f).SetEase(Ease.InQuad);
				}
			}
		}
	}

	public void PlayAlienDeadAnimation()
	{
        AudioManager.Instance.PlaySoundEffect(Audio.ALIEN_DIED, 1.0f);
		
		// The death FX is placed 70 units above the alien, at z 0.
		Vector3 alienPos = m_alien.transform.position;
		alienPos.y += 70.0f;
		alienPos.z = 0.0f;
		EffectManager.Instance.ShowFX(FX.ALIEN_DIED, alienPos, 0.0f, false);

		m_alien.PlayAlienDeadAnimation();
	}

	/// <summary>
	/// Every non-alien tile is destroyed with the DESTROY effect. Empty cells still get a destroyed
	/// FX, so the whole board bursts at once, followed by a single camera shake.
	/// </summary>
	public void DestroyAllTiles()
	{
		for (int j = 0; j < m_tiles.GetLength(1); j++)
		{
			for (int i = 0; i < m_tiles.GetLength(0); i++)
			{
				if (m_tiles[i, j] != null)
				{
					if (m_tiles[i, j].TileType != TILE_TYPE.ALIEN)
					{
						DestroyTile(m_tiles[i, j], DESTROYED_EFFECT_TYPE.DESTROY);
					}
				}
                else
                {
                    Vector2 pos = GameUtils.GetTilePosition(i, j);
                    EffectManager.Instance.ShowFX(FX.TILE_DESTROYED, pos, 0.0f, true);
                }
			}
		}

		EffectManager.Instance.ShakeCamera();
	}

	/// <summary>
	/// Random cells are drawn until one is empty or holds a tile type that a portal may overwrite.
	/// There is no limit on the number of draws.
	/// </summary>
	private Vector2 GetRandomTileForPortal()
	{
		while (true)
		{			
			Vector2 grid = GameUtils.GetRandomGrid();
			Tile tile = GetTile(grid);
			if (tile != null)
			{
				if (tile.TileType != TILE_TYPE.ALIEN
					&& tile.TileType != TILE_TYPE.MONSTER
					&& tile.TileType != TILE_TYPE.PORTAL
					&& tile.TileType != TILE_TYPE.JUMP
					&& tile.TileType != TILE_TYPE.TOWER
					&& tile.TileType != TILE_TYPE.MIMIC
					&& tile.TileType != TILE_TYPE.STONE_PORTAL)
				{
					return grid;
				}
			}
			else
			{
				return grid;
			}
		}
	}

	private TilePortal SpawnPortal(Vector2 grid)
	{
		// The existing occupant is destroyed without an effect before the portal takes the cell.
		// Linking the portal is left to the caller.
		TilePortal portal = (TilePortal)GetTileFromTileManager(TILE_TYPE.PORTAL);
		portal.SetGrid(grid);
		if (m_tiles[(int)grid.x, (int)grid.y] != null)
		{
			DestroyTile(m_tiles[(int)grid.x, (int)grid.y], DESTROYED_EFFECT_TYPE.NONE);
		}

		m_tiles[(int)grid.x, (int)grid.y] = portal;

		m_portalList.Add(portal);

        AudioManager.Instance.PlaySoundEffect(Audio.POWER_TRANSFORM_PORTAL, 1.0f);

		return portal;
	}

	/// <summary>
	/// A new portal is linked both ways with an existing one, and both share one pair index. That
	/// index is -1 when no slot is free, and it is passed on unchanged.
	/// </summary>
	public IEnumerator SpawnSinglePortalCoroutine(Vector2 grid, TilePortal linkedPortal, float duration)
	{
		int pair = GetAvailablePortalPair();

		// duration is halved: the flash rotates and fades over half of it, and the coroutine waits
		// the same half.
		duration *= 0.5f;
		tk2dSprite eft1 = EffectManager.Instance.GetPortalTransformFlash();
		eft1.transform.localPosition = GameUtils.GetTilePosition(grid);
		EffectManager.Instance.RotateFadeInOutSprite(eft1, duration, true);

        TilePortal portal = SpawnPortal(grid);
        portal.SetLinkedPortal(linkedPortal, pair);
        linkedPortal.SetLinkedPortal(portal, pair);

		yield return new WaitForSeconds(duration);
	}

	/// <summary>
	/// Spawns two portals that share one claimed pair index and point to each other. The flashes
	/// and the wait use half of duration.
	/// </summary>
	public IEnumerator SpawnPortalCoroutine(Vector2 grid1, Vector2 grid2, float duration)
	{
		int pair = GetAvailablePortalPair();

		duration *= 0.5f;
		tk2dSprite eft1 = EffectManager.Instance.GetPortalTransformFlash();
		eft1.transform.localPosition = GameUtils.GetTilePosition(grid1);

		tk2dSprite eft2 = EffectManager.Instance.GetPortalTransformFlash();
		eft2.transform.localPosition = GameUtils.GetTilePosition(grid2);

		EffectManager.Instance.RotateFadeInOutSprite(eft1, duration, true);
		EffectManager.Instance.RotateFadeInOutSprite(eft2, duration, true);

		TilePortal portal1 = SpawnPortal(grid1);
		TilePortal portal2 = SpawnPortal(grid2);
		portal1.SetLinkedPortal(portal2, pair);
		portal2.SetLinkedPortal(portal1, pair);

		yield return new WaitForSeconds(duration);
	}

	/// <summary>
	/// A true entry means a free slot. This only checks and claims nothing.
	/// </summary>
	public bool IsAvailableTileJumperPair()
	{
		for (int i = 0; i < m_tileJumperPairStatus.Length; i++)
		{
			if (m_tileJumperPairStatus[i])
				return true;
		}
		return false;
	}

	/// <summary>
	/// Claims the first free slot by setting it to false and returns its index, or -1 when none is
	/// free. For example, [false, true, true] returns 1 and leaves [false, false, true].
	/// </summary>
	private int GetAvailableTileJumperPair()
	{
		for (int i = 0; i < m_tileJumperPairStatus.Length; i++)
		{
			if (m_tileJumperPairStatus[i])
			{
				m_tileJumperPairStatus[i] = false;
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Checks portal slots in the same way as the jumper check, without claiming any.
	/// </summary>
	public bool IsAvailablePortalPair()
	{
		for (int i = 0; i < m_portalPairStatus.Length; i++)
		{
			if (m_portalPairStatus[i])
				return true;
		}
		return false;
	}

	/// <summary>
	/// Claims the first free portal slot, marking it false, and returns -1 when all slots are
	/// taken.
	/// </summary>
	private int GetAvailablePortalPair()
	{
		for (int i = 0; i < m_portalPairStatus.Length; i++)
		{
			if (m_portalPairStatus[i])
			{
				m_portalPairStatus[i] = false;
				return i;
			}
		}
		return -1;
	}

	public Vector3 GetTouchOnBoardPosition(Vector3 touchPos)
	{
		// Subtracting the tile root's position gives the touch position relative to the board.
		return touchPos - m_tileRoot.transform.position;
	}

	/// <summary>
	/// Returns null when the touch is off the board or it is not the player phase.
	/// </summary>
	public Tile GetTouchTile(Vector3 inputPos)
	{
		Tile tile = null;

		int x, y;
		if (IsTouchOnTile(inputPos, out x, out y))
		{
			tile = m_tiles[x,y];
		}

		return tile;
	}

	/// <summary>
	/// In info mode the touched tile goes to ShowTileInfoCallback, provided one is set. Otherwise
	/// the tile is activated.
	/// </summary>
	public void TouchUpTile(Vector3 inputPos, bool showInfo)
	{
		int x, y;
		if (IsTouchOnTile(inputPos, out x, out y))
		{
			if (!showInfo)
			{
				ActivateTile(x, y);
			}
			else
			{
				if (m_tiles[x,y] != null)
				{
					if (ShowTileInfoCallback != null)
					{
						ShowTileInfoCallback(m_tiles[x,y]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Only direction tiles react to activation by rotating. Any other occupied cell just shows the
	/// idle effect.
	/// </summary>
	private void ActivateTile(int x, int y)
	{
		if (m_tiles[x,y] != null)
		{
            if (m_tiles[x, y].IsDisabled)
            {
                return;
            }

			TILE_TYPE type = m_tiles[x,y].TileType;
			
			if (type == TILE_TYPE.DIRECTION)
			{
				TileDirection tile = (TileDirection)m_tiles[x,y];
                if (tile.IsDisabled)
                {
                    return;
                }

                bool success = true;

				// Mana is charged only when switching to a different direction tile than the last
				// one activated. Further taps on the same tile rotate it for free.
				if (m_lastActivatedTile == null || m_tiles[x,y] != m_lastActivatedTile)
				{
					if (m_alien.IsManaEnough(ROTATE_ARROW_MANA_COST))
					{
						m_alien.ConsumeMana(ROTATE_ARROW_MANA_COST);
						
						m_highlight.transform.localPosition = GameUtils.GetTilePosition(x, y);
						m_highlight.gameObject.SetActive(true);

						m_lastActivatedTile = m_tiles[x,y];
					}
					else
					{
						success = false;
					}
				}

				if (success)
				{
					tile.RotateClockwise();

					// ROTATE FX
					ParticleSystem rotateEff = EffectManager.Instance.GetFXObject(FX.ACTIVATE_ARROW);
					Vector3 tilePos = tile.transform.localPosition;
					float fxAngle = 0.0f;
					// The FX is offset 49.2 units toward the arrow's new direction and rotated to
					// match. For example, RIGHT moves it +49.2 in x at -90°, converted to radians
					// for startRotation. DOWN keeps angle 0.
					switch (tile.Direction)
					{
					case DIRECTION.UP:
						fxAngle = 180.0f;
						tilePos.y += 49.2f;
						break;
						
					case DIRECTION.DOWN:
						tilePos.y -= 49.2f;
						break;
						
					case DIRECTION.LEFT:
						fxAngle = 90.0f;
						tilePos.x -= 49.2f;
						break;
						
					case DIRECTION.RIGHT:
						fxAngle = -90.0f;
						tilePos.x += 49.2f;
						break;
					}
					rotateEff.transform.localPosition = tilePos;
                    // MainModule is a struct view, and assigning to it changes the particle system
                    // itself.
                    ParticleSystem.MainModule main = rotateEff.main;
					main.startRotation = fxAngle * Mathf.Deg2Rad;
					
					rotateEff.Play();
				}
				else
				{
					// Show notenough mana msg: Message: not enough mana
					if (NotEnoughManaCallback != null)
					{
						NotEnoughManaCallback();
					}
					Debug.Log("Not enough of MANA");
				}
			}
            else
            {
                EffectManager.Instance.ShowIdleEffect(m_tiles[x,y].transform);
            }
		}
	}

	private void ResetRefillTileStates()
	{
		// Clears the per-tile-type flags that FillTiles sets.
		for (int i = 0; i < m_refillTileStates.Length; i++)
		{
			m_refillTileStates[i] = false;
		}
	}

	/// <summary>
	/// Walks from the start cell against the fill direction and pushes each tile forward by
	/// GetMoveStep. Tiles nearer the destination edge settle first, which leaves room for the ones
	/// behind them.
	/// </summary>
	private void RearrangeTiles(int startX, int startY, int fillX, int fillY)
	{
		for (int x = startX, y = startY; GameUtils.IsTileWithinBoundary(x, y); x -= fillX, y -= fillY)
		{
			Tile tile = m_tiles[x, y];
			if (tile != null && tile.Y == y && tile.X == x) // The last check makes sure that tiles that already moved won't move again
			{
				int moveStep = GetMoveStep(tile, fillX, fillY);
				if (moveStep > 0)
				{
					// For example, with fillY 1, a tile at (2,3) with moveStep 2 goes to (2,5).
					// Its tween lasts 2 × TILE_MOVE_DURATION.
					int newX = x + (fillX * moveStep);
					int newY = y + (fillY * moveStep);
					
					Vector3 newGridPos = GameUtils.GetTilePosition(newX, newY, tile.Size);
                    tile.transform.DOLocalMove(newGridPos, TILE_MOVE_DURATION * moveStep, false);

					// The tile is removed before it is placed, so the old cell does not keep a
					// stale reference.
					RemoveTile(tile);
					PlaceTile(tile, newX, newY);
				}
			}
		}
	}

	/// <summary>
	/// Starting at the entry edge, consecutive empty cells are filled with new tiles until the
	/// first occupied cell. Returns how many were filled.
	/// </summary>
	private int FillTiles(int startX, int startY, int fillX, int fillY)
	{
		List<Tile> fillTileList = new List<Tile>();
		for (int x = startX, y = startY; GameUtils.IsTileWithinBoundary(x, y); x += fillX, y += fillY)
		{
			if (m_tiles[x, y] == null)
			{
				Tile tile = GetTileFromTileManager();
				tile.SetGrid(x, y);
				m_tiles[x, y] = tile;

				fillTileList.Add(tile);
                // The flag is indexed by the tile type's enum value.
                m_refillTileStates[(int)tile.TileType] = true;

			}
			else
			{
				break;
			}
		}


		// New tiles start off the board, in a line beyond the entry edge, and slide in together.
		// For example, with fillY 1 and tiles filled at y 0, 1 and 2, the tile at y 2 starts at y
		// -1 and the tile at y 0 starts at y -3. Each travels 3 rows over 3 × TILE_MOVE_DURATION.
		for (int i = 1; i <= fillTileList.Count; i++)
		{
			Tile tile = fillTileList[fillTileList.Count - i];

			Vector3 startGridPos = Vector3.zero;
			// LEFT or RIGHT
			if (fillX > 0)
			{
				startGridPos = GameUtils.GetTilePosition(-i, startY);
			}
			else if (fillX < 0)
			{
				startGridPos = GameUtils.GetTilePosition(GameUtils.BOARD_WIDTH + i - 1, startY);
			}

			// UP or DOWN
			if (fillY > 0)
			{
				startGridPos = GameUtils.GetTilePosition(startX, -i);
			}
			else if (fillY < 0)
			{
				startGridPos = GameUtils.GetTilePosition(startX, GameUtils.BOARD_HEIGHT + i - 1);
			}
			
			tile.transform.localPosition = startGridPos;

			Vector3 newGridPos = GameUtils.GetTilePosition(tile.Grid);
            tile.transform.DOLocalMove(newGridPos, TILE_MOVE_DURATION * fillTileList.Count, false);
		}

		return fillTileList.Count;
	}

	/// <summary>
	/// Refill always goes upward here. Calls made while m_isRefilling is set are ignored, and the
	/// actual work is started through the board-state coroutine after delay.
	/// </summary>
	public void RefillAllTiles(float delay)
	{
        if (!m_isRefilling)
        {
            m_fillX = 0;
            m_fillY = 1;
            m_isRefilling = true;

            StartCoroutine(SetBoardStateCoroutine(BOARD_STATE.TILE_FILLING, true, delay));
        }
	}

	/// <summary>
	/// Horizontal fill takes precedence over vertical fill. Each line is first compacted toward the
	/// fill side, then topped up from the other edge. Returns how long the longest fill slide
	/// takes.
	/// </summary>
	private float RefillTiles()
	{
		// REFILL
		// LEFT or RIGHT
		if (m_fillX != 0)
		{
			int dx = 1;
			int moveX = 0;
			if (m_fillX > 0) // RIGHT
			{
				dx = -1;
				moveX = GameUtils.BOARD_WIDTH - 1;
			}
			
			for (int y = 0; y < GameUtils.BOARD_HEIGHT; y++)
			{
				// To avoid tiles in random positions when refilling, the alien moves first, then the other tiles follow
				if (y == m_alien.Y)
				{
					RearrangeTiles(m_alien.X + dx, y, m_fillX, m_fillY);
				}
				else
				{
					RearrangeTiles(moveX, y, m_fillX, m_fillY);
				}
			}

			int maxFillCount = 0;

			if (m_fillX > 0) // RIGHT
			{
				moveX = 0;
			}
			else
			{
				moveX = GameUtils.BOARD_WIDTH - 1;
			}

			for (int y = 0; y < GameUtils.BOARD_HEIGHT; y++)
			{
				int fillCount = FillTiles(moveX, y, m_fillX, m_fillY);
				maxFillCount = Mathf.Max(fillCount, maxFillCount);
			}

			return TILE_MOVE_DURATION * maxFillCount;
		}
		
		// UP or DOWN
		if (m_fillY != 0)
		{
			int dy = 1;
			int moveY = 0;
			if (m_fillY > 0) // UP
			{
				dy = -1;
				moveY = GameUtils.BOARD_HEIGHT - 1;
			}

			for (int x = 0; x < GameUtils.BOARD_WIDTH; x++)
			{
				// To avoid tiles in random positions when refilling, the alien moves first, then the other tiles follow
				if (x == m_alien.X)
				{
					// For example, with fillY 1 and the alien at (3,4), column 3 compacts from y 3
					// downward, while other columns start at the top row.
					RearrangeTiles(x, m_alien.Y + dy, m_fillX, m_fillY);
				}
				else
				{
					RearrangeTiles(x, moveY, m_fillX, m_fillY);
				}
			}
			
			int maxFillCount = 0;
			
			// Upward fill feeds new tiles in from row 0. If the longest gap is 3 cells, 3 ×
			// TILE_MOVE_DURATION is returned.
			if (m_fillY > 0) // UP
			{
				moveY = 0;
			}
			else
			{
				moveY = GameUtils.BOARD_HEIGHT - 1;
			}

			for (int x = 0; x < GameUtils.BOARD_WIDTH; x++)
			{
				int fillCount = FillTiles(x, moveY, m_fillX, m_fillY);
				maxFillCount = Mathf.Max(fillCount, maxFillCount);
			}

			return TILE_MOVE_DURATION * maxFillCount;
		}

        // When both fill directions are zero, no refill happens and 0 is returned.
        return 0.0f;
	}

	private Tile GetInitialTileFromTileManager()
	{
		// Uses the level's initial drop pool rather than the dropset.
		DropTile dropTile = m_levelManager.GetInitialDropTileFromPool();
        return GetTileFromTileManager(dropTile.TileType, dropTile.Tag, dropTile.TagBool);
    }

    private Tile GetTileFromTileManager()
    {
        // A fixed m_dropTileType is used as is. ALL_TILES draws type, tag and tagBool from the
        // level dropset instead.
        TILE_TYPE type = m_dropTileType;
        int tag = -1;
        bool tagBool = false;

        if (m_dropTileType == TILE_TYPE.ALL_TILES)
        {
            DropTile dropTile = m_levelManager.GetDropTileFromDropset();
            type = dropTile.TileType;
            tag = dropTile.Tag;
            tagBool = dropTile.TagBool;
        }

		return GetTileFromTileManager(type, tag, tagBool);
	}

	private Tile GetTileFromTileManager(TILE_TYPE type, int tag = -1, bool tagBool = false)
	{
		// The tile is pooled, reparented under the tile root and reinitialised as ACTIVE. Placing
		// it in the grid is left to the caller.
		Tile tile = m_levelManager.GetTileFromPool(type);
		tile.transform.parent = m_tileRoot;
		tile.Reset();
		tile.UpdateSprite();
		tile.SetTileState(TILE_STATE.ACTIVE);
		tile.InitTileProperties(this, tag, tagBool);
		return tile;
	}

	/// <summary>
	/// DIRECTION.TOTAL asks for a random direction, tried up to 2000 times until the destination is
	/// in bounds and moveable. With an explicit direction, loopCount stays 0, so the move always
	/// runs with no bounds check here.
	/// </summary>
	public IEnumerator MoveMonsterCoroutine(TileMonster monster, int step, DIRECTION dir)
	{
		int moveX = 0;
		int moveY = 0;
		int loopCount = 0;
		if (dir == DIRECTION.TOTAL)
		{
			while (++loopCount <= 2000)
			{
				dir = GameUtils.GetRandomDirection();
				GameUtils.GetMoveFromDirection(dir, out moveX, out moveY);
				
				int newX = monster.X + moveX * step;
				int newY = monster.Y + moveY * step;
				
				if (GameUtils.IsTileWithinBoundary(newX, newY, monster.Size) && IsMoveable(monster, newX, newY, monster.Size))
				{
					break;
				}
			}
		}
		else
		{
			GameUtils.GetMoveFromDirection(dir, out moveX, out moveY);
		}
		
		// Need to move
		if (loopCount < 2000)
		{
			Vector3 targetPos = GameUtils.GetTilePosition(monster.X + moveX * step, monster.Y + moveY * step, monster.Size);
            // The sprite tweens the whole distance in one go while the loop clears cells step by
            // step. The waits are 0.12 s, then 0.24 s, then 0.36 s, growing by 0.12 s each step.
            monster.transform.DOLocalMove(targetPos, TILE_MOVE_DURATION * step, false);

            int newX = monster.X;
            int newY = monster.Y;
            int stepLeft = step;
			float delay = 0.06f;
			while (--stepLeft >= 0)
			{
				newX += moveX;
				newY += moveY;

                AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.ROBOT_MOVE_1, 4), 1.0f);
                // Clears the cells under the monster's footprint at each intermediate position.
                DestroyTile(newX, newY, monster.Size, monster);

                delay += 0.06f;

                yield return new WaitForSeconds(delay);

                delay += 0.06f;
			}
			
			// The grid position is updated only after all steps, then alien and monster sorting
			// orders are refreshed.
			RemoveTile(monster);
			PlaceTile(monster, newX, newY);

			// Update tiles sorting order
			UpdateTilesSortingOrder();
		}
		else
		{
			// If no random multi-step spot was found, a one-step random move is started as a
			// separate coroutine.
			if (step > 1)
			{
				// Try to go 1 step
				StartCoroutine(MoveMonsterCoroutine(monster, 1, DIRECTION.TOTAL));
			}
			else
			{
				// Can't move
				Debug.Log("Monster has no place to move!");
			}
		}
	}

	public IEnumerator ResetMonsterCoroutine(TileMonster monster, float delay)
	{
		// With a delay of zero or less, the reset happens in the same frame.
		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}

		monster.Reset();
	}

	/// <summary>
	/// Each trapper turns clockwise until the cell it faces lies on the board, always turning at
	/// least once. The loop relies on some direction pointing inside the board.
	/// </summary>
	public void UpdateTrappersFacing()
	{
		for (int i = 0; i < m_trapperList.Count; i++)
		{
			DIRECTION facing = m_trapperList[i].Facing;

			while (true)
			{
				facing = GameUtils.RotateDirectionCW(facing);
				Vector2 move = GameUtils.GetMoveFromDirection(facing);
				Vector2 trapperPos = m_trapperList[i].Grid + move;
				if (GameUtils.IsTileWithinBoundary(trapperPos))
				{
					m_trapperList[i].SetSpriteFacing(facing);
					break;
				}
			}
		}
	}

	/// <summary>
	/// A hovering or jumping alien passes trappers unharmed. Otherwise, each trapper whose faced
	/// cell is the alien's cell deals electric effect damage.
	/// </summary>
	public void CheckTrappersCollisionWithTile(Alien alien, MOVING_OBJECT_STATUS status)
	{
		// Ignore jump and hover to cross over
		if (status == MOVING_OBJECT_STATUS.ON_HOVER || status == MOVING_OBJECT_STATUS.ON_JUMP)
		{
			return;
		}

		for (int i = 0; i < m_trapperList.Count; i++)
		{
			DIRECTION facing = m_trapperList[i].Facing;
			// TOTAL means the trapper faces no direction.
			if (facing != DIRECTION.TOTAL)
			{
				Vector2 move = GameUtils.GetMoveFromDirection(facing);
				Vector2 trapperPos = m_trapperList[i].Grid + move;
				if (alien.X == (int)trapperPos.x && alien.Y == (int)trapperPos.y)
				{
					if (m_trapperList[i].PassivePower != null)
					{
						MonsterPassivePower passive = m_trapperList[i].PassivePower;

						// The damage is the passive's m_value1 percentage of the trapper's Damage.
						int extraDmg = GameUtils.GetValueByPercentage(m_trapperList[i].Damage, passive.m_value1);
						alien.TakeDamage(extraDmg, m_trapperList[i], DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.ELECTRIC, 0.0f);
                        AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_TRAPPER, 1.0f);
                    }
					else
					{
						Debug.LogWarning("Trapper Passive Power is NULL!");
					}
				}
			}
		}
	}

	public void AddTrapperMonster(TileMonster monster)
	{
		m_trapperList.Add(monster);
	}

	public void RemoveTrapperMonster(TileMonster monster)
	{
		m_trapperList.Remove(monster);
	}

	/// <summary>
	/// Clears only the monster's anchor cell, then removes it from the normal list or the life-core
	/// list. Returns the manager's result.
	/// </summary>
	private bool RemoveMonsterFromTile(TileMonster monster)
	{
		m_tiles[monster.X, monster.Y] = null;
        
		if (!monster.IsLifeCore)
		{
			return m_monsterManager.RemoveMonster(monster);
		}

		return m_monsterManager.RemoveLifecoreMonster(monster);
	}

	private void MonsterDestroyed(TileMonster monster)
	{
		// Remove monster reference from tile	
		if (RemoveMonsterFromTile(monster))
		{
			MonsterDestroyedCallback(monster, true);
		}
	}

	// Update tile sorting order by Y coordinate, biggest Y is 0 (top of board)
	private void UpdateTileSortingOrder(Tile tile)
	{
		// Only alien and monster tiles get a sorting order.
		if (tile != null)
		{
			if (tile.TileType == TILE_TYPE.ALIEN || tile.TileType == TILE_TYPE.MONSTER)
			{
				int sortingOrder = GetSortingOrder(tile.X, tile.Y);
				tile.SetSortingLayer(sortingOrder);                
			}
		}
	}

	private void UpdateTilesSortingOrder()
	{
		// First set monster's sorting order because monster sometimes move over the alien
		for (int i = 0; i < m_monsterManager.MonsterList.Count; i++)
		{
			UpdateTileSortingOrder(m_monsterManager.MonsterList[i]);
		}
		UpdateTileSortingOrder(m_alien);
	}

	public static int GetSortingOrder(int x, int y)
	{
        // Order is (BOARD_HEIGHT - y + 1) × 10, so y 0 gets the highest value. Each row up lowers
        // it by 10, and lower rows draw over higher ones.
        return (GameUtils.BOARD_HEIGHT - y + 1) * 10;
	}

	public Vector3 GetUITargetPos(COLLECTIBLE_TYPE type)
	{
		// Unlisted collectible types return Vector3.zero with a warning.
		Vector3 pos = Vector3.zero;
		
		switch (type)
		{
		case COLLECTIBLE_TYPE.SMALL_GOLD:
		case COLLECTIBLE_TYPE.MEDIUM_GOLD:
		case COLLECTIBLE_TYPE.BIG_GOLD:
            pos.x = 329.0f;
            pos.y = -215.0f;
            break;

		case COLLECTIBLE_TYPE.SMALL_SPARK:
		case COLLECTIBLE_TYPE.BIG_SPARK:
        case COLLECTIBLE_TYPE.SUPREME_SPARK:
            pos.x = 477.0f;
            pos.y = -215.0f;
            break;

		case COLLECTIBLE_TYPE.COLLECTION:
			Debug.LogWarning("UI Target for Collection isn't defined yet!");
			break;

		case COLLECTIBLE_TYPE.POTION:
            // x follows the right end of the clipped HP bar. For example, a ClipRect width of 0.5
            // on a bar 400 wide gives -60 + 200 = 140.
            pos.x = -60.0f + m_alien.m_hpBar.ClipRect.width * m_alien.m_hpBar.GetBounds().size.x;
			pos.y = 612.0f;
			break;
			
		case COLLECTIBLE_TYPE.CRYSTAL:
            // Same rule for the mana bar. Only y differs from the potion target.
            pos.x = -60.0f + m_alien.m_manaBar.ClipRect.width * m_alien.m_manaBar.GetBounds().size.x;
			pos.y = 580.0f;
			break;
		
		default:
			Debug.LogWarning("UI Target Pos isn't set yet!");
			break;
		}

		return pos;
	}

	public bool IsTouchOnTile(Vector3 inputPos, out int x, out int y)
	{
		// Outside the player phase, false is returned with x and y forced to 0.
		Vector3 boardPos = inputPos - m_tileRoot.transform.position;
        GameUtils.ConvertPositionToTile(boardPos, out x, out y);

        if (IsPlayerPhase)
        {
            Vector3 boardCoor = inputPos - m_tileRoot.transform.position;
            GameUtils.ConvertPositionToTile(boardCoor, out x, out y);
            return (GameUtils.IsTileWithinBoundary(x, y));
        }

		x = 0;
		y = 0;

		return false;
	}

	public bool IsTouchOnPlayer(Vector3 inputPos)
	{
		Vector3 boardCoor = inputPos - m_tileRoot.transform.position;

        // The offset is divided by tile size and rounded, so 1.4 tiles maps to 1. This check does
        // not look at the phase.
        int x = Mathf.RoundToInt((boardCoor.x / GameUtils.TILE_SIZE));
        int y = Mathf.RoundToInt((boardCoor.y / GameUtils.TILE_SIZE));

		return (x == m_alien.X && y == m_alien.Y);
	}

	public bool IsTileNearAlien(int x, int y)
	{
		// The eight surrounding cells and the alien's own cell all count as near.
		int diffX = Mathf.Abs(m_alien.X - x);
		int diffY = Mathf.Abs(m_alien.Y - y);

        return diffX <= 1 && diffY <= 1;
	}

	public bool IsTileFallsOnEmptyTile(Tile tile, int startX, int startY)
	{
		// 1x1
		if (tile.Size == Vector2.one)
		{
			if (m_tiles[startX, startY] != null)
			{
				return false;
			}
		}
		else // TileMonster
		{
			for (int y = 0; y < tile.Size.y; y++)
			{
				for (int x = 0; x < tile.Size.x; x++)
				{
					int newX = startX + x;
					int newY = startY + y;
					if (GameUtils.IsTileWithinBoundary(newX, newY))
					{
						// Another monster
						if (m_tiles[newX, newY] != null && m_tiles[newX, newY] != tile)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}
		}

		return true;
	}

    /// <summary>
    /// Only a monster, alien, tower or stone portal other than the activator blocks a move. Other
    /// tile types do not block. The footprint is not bounds-checked, so callers check bounds first,
    /// as MoveMonsterCoroutine does.
    /// </summary>
    public bool IsMoveable(TileUnit activator, int x, int y, Vector2 size)
    {
        bool res = true;

        if (size.x == 1 && size.y == 1)
        {
            if (m_tiles[x, y] != null)
            {
                if (m_tiles[x, y] != activator)
                {
                    if (m_tiles[x, y].TileType == TILE_TYPE.MONSTER ||
                        m_tiles[x, y].TileType == TILE_TYPE.ALIEN ||
                        m_tiles[x, y].TileType == TILE_TYPE.TOWER ||
                        m_tiles[x, y].TileType == TILE_TYPE.STONE_PORTAL)
                    {
                        res = false;
                    }
                }
            }
        }
        else
        {
            int maxX = x + (int)size.x;
            int maxY = y + (int)size.y;
            for (int j = y; j < maxY; j++)
            {
                for (int i = x; i < maxX; i++)
                {
                    if (m_tiles[i, j] != null)
                    {
                        if (m_tiles[i, j] != activator)
                        {
                            if (m_tiles[i, j].TileType == TILE_TYPE.MONSTER ||
                                m_tiles[i, j].TileType == TILE_TYPE.ALIEN ||
                                m_tiles[i, j].TileType == TILE_TYPE.TOWER ||
                                m_tiles[i, j].TileType == TILE_TYPE.STONE_PORTAL)
                            {
                                res = false;
                                // break leaves only the inner loop. The outer loop keeps going,
                                // but res stays false.
                                break;
                            }
                        }
                    }
                }
            }
        }

        return res;
    }

	private IEnumerator GameOverCoroutine(bool win)
	{
		// GAME_END is set first. A win resets travelled tiles and stores the exp reward, and a
		// loss plays the death animation.
		SetBoardState(BOARD_STATE.GAME_END, true, true);
		if (win)
		{
            ResetTravelledTiles();

			Singleton<GameSession>.Instance.SetExpReward(m_levelManager.GetLevelExpReward());
		}
		else
		{
			// Play alien dead animation
			PlayAlienDeadAnimation();
		}
		Singleton<GameSession>.Instance.SetIsWin(win);

		// On a loss, the 1.5 s wait lets the death animation show before GameOverCallback runs.
		if (!win)
		{
			yield return new WaitForSeconds(1.5f);
		}

		if (GameOverCallback != null)
		{
			GameOverCallback(win);
		}
	}

    public IEnumerator DestroyTileCoroutine(Tile tile, float delay)
    {
        // Destroys the tile with no effect after delay seconds.
        yield return new WaitForSeconds(delay);

        DestroyTile(tile, DESTROYED_EFFECT_TYPE.NONE);
    }
}
