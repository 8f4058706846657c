using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class BoardManager : MonoBehaviour
{
	private const int HOVER_STEPS = 3; // An air arrow carries the alien over the next tile, it lands on the one after
	private const float TILE_JUMP_DURATION = 0.5f;
	private const int ROTATE_ARROW_MANA_COST = 1; // Turning an arrow costs mana, once a move for the same arrow

	public Tile SpawnNewTile(int x, int y, TILE_TYPE type, int tag = -1)
	{
		Tile tile = GetTileFromTileManager(type, tag);
		PlaceTile(tile, x, y, true);
		UpdateTileSortingOrder(tile);
		return tile;
	}

	/// <summary>
	/// Does nothing once the board is in GAME_END. With instant set, the coroutine runs to its end
	/// inside this call, so whatever it yields (waits included) is skipped rather than waited for.
	/// </summary>
	public void GameOver(bool win, bool instant = false)
	{
		if (m_boardState == BOARD_STATE.GAME_END)
		{
			return;
		}

		IEnumerator gameOver = GameOverCoroutine(win);
		if (!instant)
		{
			StartCoroutine(gameOver);
		}
		else
		{
			// Each MoveNext runs the coroutine up to its next yield and the yielded value is
			// dropped, so no frame or delay passes.
			while (gameOver.MoveNext()) { }
		}
	}

	// Returns true when the wave goes on (monsters left), false when a new wave comes or the level ends
	private bool CheckNextWave()
	{
		if (!m_monsterManager.IsAllMonstersDestroyed)
		{
			return true;
		}

		if (m_levelManager.IsLastWave())
		{
			GameOver(true);
			return false;
		}

		// A survival level has no last wave: its last wave comes back until the turns run out
		if (m_levelManager.CurrentWave + 1 >= m_levelManager.TotalWaves)
		{
			GenerateMonsters(true);
			return true;
		}

		// The board waits for the new wave, which GameManager brings in with GenerateMonsters and NewTurn
		SetBoardState(BOARD_STATE.UPKEEP, false);
		m_levelManager.NextWave();
		m_isNewWave = true;

		// NextWave has already run, so the callback gets the index of the coming wave and whether
		// that one is the last.
		if (NewWaveCallback != null)
		{
			NewWaveCallback(m_levelManager.CurrentWave, m_levelManager.IsLastWave());
		}
		return false;
	}

	public void ResetLastActivatedTile()
	{
		m_lastActivatedTile = null;
		m_highlight.gameObject.SetActive(false);
	}

	public void BreakObstacle(TileObstacle obstacle, bool triggerExplosion = true)
	{
		if (obstacle == null || obstacle.TileState == TILE_STATE.DESTROYED)
		{
			return;
		}

		StartCoroutine(BreakObstacleCoroutine(obstacle, triggerExplosion, false));
	}

	// The dynamite stone blasts the tiles around it: robots take damage, stones break (dynamite chains), other tiles are destroyed
	private List<Vector2> BreakExplosionObstacle(TileObstacle obstacle)
	{
		// The square of range 1 around the stone. The stone's own grid is skipped by the check in
		// the loop.
		RangeBasic range = new RangeBasic(RANGE_TYPE.SQUARE, 1);
		List<Vector2> gridList = GetGridList(range, obstacle.Grid, obstacle.Grid, DIRECTION.TOTAL, false);
		// Robots take the player's base damage cut to a whole number, so 3.7 gives 3.
		int damage = (int)Singleton<UserPlayer>.Instance.UnitStat.m_baseDamage;
		// A big robot can cover several grids of the blast, and this list keeps it from being hit
		// once per grid.
		List<TileMonster> hitList = new List<TileMonster>();

		for (int i = 0; i < gridList.Count; i++)
		{
			Tile tile = m_tiles[(int)gridList[i].x, (int)gridList[i].y];
			if (tile == null || tile == obstacle || tile.TileState != TILE_STATE.ACTIVE)
			{
				continue;
			}

			switch (tile.TileType)
			{
			// The alien is not harmed by the blast.
			case TILE_TYPE.ALIEN:
				break;

			case TILE_TYPE.MONSTER:
				TileMonster monster = (TileMonster)tile;
				if (hitList.IndexOf(monster) < 0)
				{
					hitList.Add(monster);
					if (m_monsterManager.ResolveMonsterBeingAttacked(monster, damage, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.ELECTRIC, true))
					{
						MonsterDestroyed(monster);
					}
				}
				break;

			case TILE_TYPE.OBSTACLE:
				StartCoroutine(BreakObstacleCoroutine((TileObstacle)tile, true, true));
				break;

			default:
				DestroyTile(tile, DESTROYED_EFFECT_TYPE.DESTROY);
				break;
			}
		}

		EffectManager.Instance.ShakeCamera();
		return gridList;
	}

	// What a moving tile does to the tile it moves onto; true when it goes on into that grid, false when it is stopped
	private bool ResolveTileCollision(MovingTile obj, Tile tile)
	{
		// An empty grid, or the moving tile's own tile, never stops it.
		if (tile == null || tile == obj.m_targetObject)
		{
			return true;
		}

		// A tile destroyed under a moving tile (the jumper it landed on) only leaves its grid
		if (tile.TileState == TILE_STATE.DESTROYED)
		{
			if (GameUtils.IsTileWithinBoundary(tile.X, tile.Y) && m_tiles[tile.X, tile.Y] == tile)
			{
				m_tiles[tile.X, tile.Y] = null;
			}
			return true;
		}

		// The tile may refuse the collision itself, and then any mover stops whatever its type.
		if (!tile.CollideWithTile(obj, this))
		{
			return false;
		}

		if (obj.TargetTile.TileType == TILE_TYPE.ROCKET)
		{
			// The robot's rocket drills through tiles and flies over robots, it stops (and blows up) at anything else
			if (tile.TileType == TILE_TYPE.MONSTER)
			{
				return true;
			}
			if (tile.TileType == TILE_TYPE.ALIEN || tile.TileType == TILE_TYPE.OBSTACLE || !tile.IsDestroyable || tile.TileType == TILE_TYPE.TOWER)
			{
				return false;
			}
			DestroyTile(tile, DESTROYED_EFFECT_TYPE.DESTROY);
			return true;
		}

		// Movers other than the rocket and the alien are stopped by every tile.
		if (obj.TargetTile.TileType != TILE_TYPE.ALIEN)
		{
			return false;
		}

		Alien alien = (Alien)obj.TargetTile;
		bool hover = obj.m_status == MOVING_OBJECT_STATUS.ON_HOVER;

		// The alien passes through other aliens (its clones).
		if (tile.TileType == TILE_TYPE.ALIEN)
		{
			return true;
		}

		// Hovering, the alien flies over everything but arrows, which still turn it
		if (hover && tile.TileType != TILE_TYPE.DIRECTION)
		{
			return true;
		}

		// The hit only breaks the seal: the alien stops here and the tile stays.
		if (tile.IsSealed)
		{
			tile.SetIsSealed(false, true);
			return false;
		}

		switch (tile.TileType)
		{
		case TILE_TYPE.MONSTER:
			return HitMonster(obj, alien, (TileMonster)tile);

		case TILE_TYPE.OBSTACLE:
			TileObstacle obstacle = (TileObstacle)tile;
			// The direction is reversed before the stone breaks, and the grid still counts as
			// travelled.
			if (obstacle.ObstacleType == OBSTACLE_TYPE.BOUNCE)
			{
				BounceBack(obj);
			}
			IncreaseTravelledTiles(TILE_TYPE.OBSTACLE);
			BreakObstacle(obstacle);
			return false;

		case TILE_TYPE.TOWER:
			TileTower tower = (TileTower)tile;
			// The alien goes on only when its damage finishes the tower, else it stops in front of
			// it.
			if (tower.TakeDamage(alien.Damage))
			{
				DestroyTile(tower, DESTROYED_EFFECT_TYPE.DESTROY);
				return true;
			}
			return false;

		case TILE_TYPE.STONE_PORTAL:
			return false;
		}

		// Clones ride over the tiles, only the alien takes them
		if (alien.IsClone)
		{
			return true;
		}

		// Counted before the tile's effect, and only for the alien itself, not for clones.
		IncreaseTravelledTiles(tile.TileType);

		switch (tile.TileType)
		{
		case TILE_TYPE.DIRECTION:
			TileDirection arrow = (TileDirection)tile;
			// A disabled arrow turns nothing but is still used up.
			if (!arrow.IsDisabled)
			{
				GameUtils.GetMoveFromDirection(arrow.Direction, out obj.m_moveX, out obj.m_moveY);
				obj.UpdateMovingObjectFacing();
				alien.GainBonusDamage(alien.ArrowDamage);
				if (arrow.IsHover)
				{
					obj.SetAsHover();
					obj.m_bounceSteps = HOVER_STEPS;
				}
			}
			DestroyTile(arrow, DESTROYED_EFFECT_TYPE.COLLECT);
			return true;

		case TILE_TYPE.PORTAL:
			TilePortal portal = (TilePortal)tile;
			// A portal with no link falls through and is collected or destroyed like a plain tile.
			if (portal.LinkedPortal != null)
			{
				EnterTilePortal(obj, portal);
				return true;
			}
			break;

		case TILE_TYPE.JUMP:
			TileJumper jumper = (TileJumper)tile;
			if (jumper.LinkedJumper != null)
			{
				JumpToLinkedJumper(obj, jumper);
				return true;
			}
			break;

		case TILE_TYPE.LAVA:
			TileLava lava = (TileLava)tile;
			// Lava damage is worked out from the alien's max health, and the lava is then taken
			// like any other tile.
			alien.TakeDamage(lava.GetLavaDamage(alien.MaxHealth), null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.BURN);
			break;
		}

		if (GameUtils.IsTileCollectible(tile))
		{
			CollectTile(tile, true);
		}
		else
		{
			DestroyTile(tile, DESTROYED_EFFECT_TYPE.COLLECT);
		}
		return true;
	}

	/// <summary>
	/// True lets the alien go on into the robot's grid. That happens only when the robot dies or
	/// the alien is invisible.
	/// </summary>
	private bool HitMonster(MovingTile obj, Alien alien, TileMonster monster)
	{
		// A robot is hit once a move (a 2x2 robot is met on two grids)
		if (m_hitMonsterList.IndexOf(monster) >= 0)
		{
			// A repeat meeting does no damage, and only the invisible alien goes on.
			return alien.IsInvisible;
		}
		m_hitMonsterList.Add(monster);

		if (m_monsterManager.ResolveMonsterBeingAttacked(monster, alien, DAMAGE_TYPE.ALIEN, DAMAGE_EFFECT_TYPE.MELEE, true))
		{
			MonsterDestroyed(monster);

			// Kill cam: each kill speeds the alien up and shakes harder
			obj.m_startDuration = obj.m_moveDuration;
			// Each kill takes ALIEN_DURATION_DECREMENT off the step time, never going below
			// ALIEN_MIN_DURATION.
			obj.m_targetDuration = Mathf.Max(ALIEN_MIN_DURATION, obj.m_targetDuration - ALIEN_DURATION_DECREMENT);
			obj.m_moveIncrementTime = 0f;
			// A combo of 0 still shakes as 1. A combo of 3 gives a strength of 270 when
			// MAX_KILL_CAM_SHAKE_MULTIPLIER is at least 3.
			int shake = Mathf.Clamp(Singleton<GameSession>.Instance.GetCombo(), 1, MAX_KILL_CAM_SHAKE_MULTIPLIER);
			EffectManager.Instance.ShakeCamera(90 * shake, 105);
			return true;
		}

		// Only a surviving robot that is neither stunned nor frozen pushes, and clones are never
		// pushed.
		if (!alien.IsClone && monster.PassivePower != null && monster.PassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.PUSH_ALIEN
			&& !monster.IsStunned && !monster.IsFrozen)
		{
			monster.ActivatingPassivePower();
			BounceBack(obj);
		}

		// The invisible alien goes through robots
		return alien.IsInvisible;
	}

	// The moving tile turns back instead of stopping
	private void BounceBack(MovingTile obj)
	{
		obj.m_moveX *= -1;
		obj.m_moveY *= -1;
		obj.m_dontStop = true;
		obj.UpdateMovingObjectFacing();
		LeaveGrid(obj.TargetTile);
	}

	// The alien goes in a portal tile and comes out of its linked one, on the same way; both portals are used up
	private void EnterTilePortal(MovingTile obj, TilePortal portal)
	{
		TilePortal linkedPortal = portal.LinkedPortal;
		// The exit grid is read before the linked portal is destroyed.
		Vector2 outGrid = linkedPortal.Grid;

		// The old grid is freed first so it does not still hold the alien after it appears at the
		// exit.
		LeaveGrid(obj.TargetTile);
		DestroyTile(portal, DESTROYED_EFFECT_TYPE.COLLECT);
		DestroyTile(linkedPortal, DESTROYED_EFFECT_TYPE.COLLECT);

		obj.SetGrid(outGrid);
		Vector2 pos = GameUtils.GetTilePosition(outGrid);
		obj.m_targetObject.transform.localPosition = pos;
		// Start and target are both the exit, so the move carries on from there without sliding
		// across the board.
		obj.m_startPos = pos;
		obj.m_targetPos = pos;
		obj.m_positionSet = true;
		obj.m_targetObject.EnterPortal();
	}

	// The alien jumps from a jumper onto its linked jumper, where it lands and stops (OnMovingTileJumpEndedCoroutine)
	private void JumpToLinkedJumper(MovingTile obj, TileJumper jumper)
	{
		TileJumper linkedJumper = jumper.LinkedJumper;

		LeaveGrid(obj.TargetTile);
		// Only the jumper left from is used up here; the linked one is where the alien lands.
		DestroyTile(jumper, DESTROYED_EFFECT_TYPE.COLLECT);

		obj.m_status = MOVING_OBJECT_STATUS.ON_JUMP;
		// The normal movement halts while the jump tween runs, and the coroutine takes over when
		// it ends.
		obj.m_state = MOVING_OBJECT_STATE.STOP_STATE;
		obj.m_positionSet = true;

		Tweener tweener = EffectManager.Instance.JumpTileToTarget(obj.TargetTile, linkedJumper.Grid, TILE_JUMP_DURATION);
		StartCoroutine(OnMovingTileJumpEndedCoroutine(TILE_JUMP_DURATION, tweener, obj, linkedJumper));
	}

	/// <summary>
	/// Frees the grid only when it still holds this tile, so a tile that has since moved in there
	/// is kept.
	/// </summary>
	private void LeaveGrid(Tile tile)
	{
		if (GameUtils.IsTileWithinBoundary(tile.X, tile.Y) && m_tiles[tile.X, tile.Y] == tile)
		{
			RemoveTile(tile);
		}
	}

	// Collisions of the moving tiles that are not the alien's plain move: a dashing robot smashes the tiles on its way
	private bool ResolveSpecialMovementCollision(ref MovingTile obj, Tile tile)
	{
		// Anything but a dashing robot goes through the normal rules.
		if (obj.m_status != MOVING_OBJECT_STATUS.DASH || obj.TargetTile.TileType != TILE_TYPE.MONSTER)
		{
			return ResolveTileCollision(obj, tile);
		}

		if (tile == null || tile == obj.m_targetObject || tile.TileState == TILE_STATE.DESTROYED)
		{
			return true;
		}

		switch (tile.TileType)
		{
		case TILE_TYPE.ALIEN:
			TileMonster dasher = (TileMonster)obj.TargetTile;
			((Alien)tile).TakeDamage(dasher.Damage, dasher, DAMAGE_TYPE.MELEE, DAMAGE_EFFECT_TYPE.MELEE);
			return false;

		case TILE_TYPE.OBSTACLE:
			BreakObstacle((TileObstacle)tile);
			return false;

		case TILE_TYPE.MONSTER:
		case TILE_TYPE.TOWER:
			return false;
		}

		// Tiles that cannot be destroyed stop the dash; the rest are smashed and it goes on.
		if (!tile.IsDestroyable)
		{
			return false;
		}

		DestroyTile(tile, DESTROYED_EFFECT_TYPE.DESTROY);
		return true;
	}

	// The tiles on the grids that the leading side of a big (2x2) tile moves onto, its origin going to nextX, nextY
	private List<Tile> GetDasherFacingNextTileList(int nextX, int nextY, DIRECTION dir, MovingTile obj)
	{
		List<Tile> list = new List<Tile>();
		int sizeX = obj.m_targetObject.SizeX;
		int sizeY = obj.m_targetObject.SizeY;
		// Only the leading side is checked: its width when moving up or down, its height when
		// moving sideways.
		int count = (dir == DIRECTION.UP || dir == DIRECTION.DOWN) ? sizeX : sizeY;

		for (int i = 0; i < count; i++)
		{
			int x = nextX;
			int y = nextY;
			// For example, with a 2x2 robot going to (3,4), UP checks (3,5) and (4,5) and RIGHT
			// checks (4,4) and (4,5). DOWN and LEFT check the side at the origin.
			switch (dir)
			{
			case DIRECTION.UP:    x += i; y += sizeY - 1; break;
			case DIRECTION.DOWN:  x += i; break;
			case DIRECTION.LEFT:  y += i; break;
			case DIRECTION.RIGHT: x += sizeX - 1; y += i; break;
			}

			if (GameUtils.IsTileWithinBoundary(x, y))
			{
				Tile tile = m_tiles[x, y];
				// A tile spread over several of these grids is listed once, but each empty grid
				// adds a null. Grids off the board add nothing, so the list can be shorter than
				// the side.
				if (tile == null || list.IndexOf(tile) < 0)
				{
					list.Add(tile);
				}
			}
		}

		return list;
	}

	// After the move: robots left dead on the board go, and grids still held by destroyed tiles are freed for the refill
	private void ResolvePostActionTileList()
	{
		m_monsterManager.CleanDeadMonsters();

		for (int y = 0; y < GameUtils.BOARD_HEIGHT; y++)
		{
			for (int x = 0; x < GameUtils.BOARD_WIDTH; x++)
			{
				Tile tile = m_tiles[x, y];
				if (tile == null)
				{
					continue;
				}

				if (tile.TileState == TILE_STATE.DESTROYED)
				{
					m_tiles[x, y] = null;
				}
				else if (tile.TileState == TILE_STATE.TO_BE_DESTROYED && tile.TileType != TILE_TYPE.ALIEN)
				{
					DestroyTile(tile, DESTROYED_EFFECT_TYPE.DESTROY);
				}
			}
		}
	}

	// Robots with the crystal-disabling passive crack the crystals on the board (and those that drop) while one of them is alive
	public IEnumerator SetCrystalsDisabledCoroutine(bool disabled)
	{
		// Nothing happens when the state does not change, so repeated calls flash nothing.
		if (m_disableCrytals == disabled)
		{
			yield break;
		}
		m_disableCrytals = disabled;

		// The list is taken before the wait, so crystals arriving during it are not changed here.
		List<Tile> crystals = GetTilesByType(TILE_TYPE.CRYSTAL);
		float duration = 0.2f;
		for (int i = 0; i < crystals.Count; i++)
		{
			tk2dSprite flash = EffectManager.Instance.GetTileTransformFlash();
			flash.transform.localPosition = crystals[i].transform.localPosition;
			EffectManager.Instance.FadeInOutSprite(flash, duration, true);
		}

		yield return new WaitForSeconds(duration);

		for (int i = 0; i < crystals.Count; i++)
		{
			// Crystals destroyed during the flash are skipped.
			if (crystals[i].TileState == TILE_STATE.ACTIVE)
			{
				crystals[i].SetIsDisabled(disabled);
			}
		}
	}

	// Shuffles the plain tiles of the board among their grids (units, towers and stone portals stay)
	public void ShuffleBoard(bool animated, float duration)
	{
		List<Tile> tiles = new List<Tile>();
		List<Vector2> grids = new List<Vector2>();
		for (int y = 0; y < GameUtils.BOARD_HEIGHT; y++)
		{
			for (int x = 0; x < GameUtils.BOARD_WIDTH; x++)
			{
				Tile tile = m_tiles[x, y];
				// Only 1x1 tiles are moved. The grids they sit on are shuffled among them, so each
				// tile gets one of these grids and none is shared or left empty.
				if (tile != null && tile.Size == Vector2.one && tile.TileType != TILE_TYPE.ALIEN && tile.TileType != TILE_TYPE.MONSTER
					&& tile.TileType != TILE_TYPE.TOWER && tile.TileType != TILE_TYPE.STONE_PORTAL)
				{
					tiles.Add(tile);
					grids.Add(tile.Grid);
				}
			}
		}

		GameUtils.Shuffle(grids);

		for (int i = 0; i < tiles.Count; i++)
		{
			PlaceTile(tiles[i], (int)grids[i].x, (int)grids[i].y, !animated);
			if (animated)
			{
				// When animated, this tween carries the sprite to its new grid over the duration.
				tiles[i].transform.DOLocalMove(GameUtils.GetTilePosition(grids[i]), duration, false);
			}
		}
	}
}
