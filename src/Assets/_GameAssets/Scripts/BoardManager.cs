/*
 * Drives tile movement, per-turn status effects, range grids, monster dashes, loot rolls, alien
 * moves, card passives and board-feature spawning for the board. Movement always goes through
 * SetTileAsMovingObject, which records a one-step start and target position in a MovingTile in
 * m_movingTileList, dropping any earlier entry for the same tile first. Travel counts in
 * m_travelledTiles feed TRAVELLED card conditions, whose fulfilled passives go to
 * TriggerOneTurnCardPassiveList. ResetTravelledTiles hands the counts to GameSession before
 * zeroing them. Update methods return a delay in seconds that callers use to pace the turn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class BoardManager : MonoBehaviour {

	/// <summary>
	/// Turns the direction into a unit step with GetMoveFromDirection, truncates it to ints and
	/// delegates to the int overload.
	/// </summary>
	public void SetTileAsMovingObject(Tile tile, DIRECTION dir, MOVING_OBJECT_STATUS status = MOVING_OBJECT_STATUS.NORMAL, bool updateState = false) {
		Vector2 move = GameUtils.GetMoveFromDirection(dir);
		SetTileAsMovingObject(tile, (int)move.x, (int)move.y, status, updateState);
	}

	/// <summary>
	/// The target is exactly one cell away, at (X + moveX, Y + moveY) in the tile's own size. With
	/// updateState true the board switches to MOVING at once; otherwise the entry is only flagged
	/// m_justStarted and the caller must change state.
	/// </summary>
	public void SetTileAsMovingObject(Tile tile, int moveX, int moveY, MOVING_OBJECT_STATUS status = MOVING_OBJECT_STATUS.NORMAL, bool updateState = false) {
		MovingTile movingTile = new MovingTile();
		tile.SetSpriteFacing(moveX, moveY);

		movingTile.m_targetObject = tile;
		movingTile.m_moveX = moveX;
		movingTile.m_moveY = moveY;
		movingTile.m_status = status;
		movingTile.m_startPos = tile.transform.localPosition;
		movingTile.m_targetPos = GameUtils.GetTilePosition(tile.X + moveX, tile.Y + moveY, tile.Size);

		// Runs before the Add, so a tile re-queued mid-move gets its old entry replaced and is not
		// driven by two entries.
		RemoveSimilarMovingTile(tile);
		m_movingTileList.Add(movingTile);
		// Only ALIEN tiles get durations and facing set here; the cast to Alien assumes every
		// ALIEN-typed tile is an Alien. Other tiles keep the MovingTile defaults.
		if(tile.TileType == TILE_TYPE.ALIEN) {
			if(status == MOVING_OBJECT_STATUS.ON_PUSH) {
				Alien alien = (Alien)tile;
				alien.SetIsBeingPushed(true);
			}


			movingTile.m_moveDuration = ALIEN_START_DURATION;
			movingTile.m_startDuration = movingTile.m_targetDuration = movingTile.m_moveDuration;
			movingTile.UpdateMovingObjectFacing();
		}

		if(updateState)
			SetBoardState(BOARD_STATE.MOVING, false, true);
		else
			movingTile.m_justStarted = true;
	}

	/// <summary>
	/// Removes only the first matching entry. The break also avoids the index shift that removing
	/// during the loop would cause.
	/// </summary>
	private void RemoveSimilarMovingTile(Tile tile) {
		for (int i = 0; i < m_movingTileList.Count; i++) {
			if (m_movingTileList[i].m_targetObject == tile) {
				m_movingTileList.RemoveAt(i);
				break;
			}
		}
	}

	// NOTE: Assuming that only 1 direction is selected
	private int GetMoveStep(Tile tile, int fillX, int fillY) {
		// Walks from the tile's own cell in direction (fillX, fillY) and counts cells until one is
		// out of bounds or rejected by IsTileFallsOnEmptyTile. Example: a tile at Y=2 with
		// fillY=-1, where cells Y=1 and Y=0 are accepted, returns 2. A blocked first cell returns
		// 0.
		int moveStep = 0;
		int curX = tile.X;
		int curY = tile.Y;
		while (true) {
			int checkNextX = curX + fillX;
			int checkNextY = curY + fillY;

			if (GameUtils.IsTileWithinBoundary(checkNextX, checkNextY)) {
				if (IsTileFallsOnEmptyTile(tile, checkNextX, checkNextY)) {
					moveStep++;
					curX = checkNextX;
					curY = checkNextY;
				} else {
					break;
				}
			} else {
				break;
			}
		}

		return moveStep;
	}

	// Giving damage to the monsters
	private float UpdateStatusEffects() {
		// Poison damage is dealt to the alien and every monster first. Dead monsters are then
		// cleaned, and only afterwards is each status effect stepped, so poison hits with its
		// current value before its duration advances. Returns the longer of TURN_DELAY (set only
		// if monsters died) and the lifecore spawning delay.
		float updateStatusDelay = 0f;
		bool cleanDeadMonsters = false;

		// Update Alien' Poison status effect
		StatusEffect statusPoison = m_alien.GetStatusEffect(STATUS_EFFECT_TYPE.POISON);
		if (statusPoison != null) {
			m_alien.TakeDamage(statusPoison.Value, null, DAMAGE_TYPE.DIRECT, DAMAGE_EFFECT_TYPE.NONE);
		}

		// Iterate through all Monsters on the board
		for (int i = 0; i < m_monsterManager.MonsterList.Count; i++) {
			TileMonster monster = m_monsterManager.MonsterList[i];

			StatusEffect monsterPoison = monster.GetStatusEffect (STATUS_EFFECT_TYPE.POISON);
			if (monsterPoison != null) {
				m_monsterManager.ResolveMonsterBeingAttacked(monster, monsterPoison.Value, null, DAMAGE_TYPE.DIRECT, DAMAGE_EFFECT_TYPE.NONE);
			}
		}

		// Cleanup runs once after all poison is resolved. Its result decides whether the refill
		// and TURN_DELAY below apply.
		cleanDeadMonsters = m_monsterManager.CleanDeadMonsters ();

		for (int i = 0; i < GameUtils.BOARD_HEIGHT; i++) {
			for (int j = 0; j < GameUtils.BOARD_WIDTH; j++) {
				// Alien and monster cells are skipped because those units are stepped by their own
				// calls right after this sweep.
				if(m_tiles[j, i] != null && m_tiles[j, i].TileType != TILE_TYPE.ALIEN && m_tiles[j, i].TileType != TILE_TYPE.MONSTER) {
					m_tiles[j, i].UpdateStatusEffectsStep();
				}
			}
		}

		m_alien.UpdateStatusEffectsStep();
		m_monsterManager.UpdateMonstersStatusEffectStep();

		if(cleanDeadMonsters) {
			updateStatusDelay = TURN_DELAY;
			// Refill is started only when at least one monster was removed, so the emptied cells
			// get filled.
			RefillAllTiles(0.5f);
		}

		// Lifecore Monster Summons new monster
		float spawningDelay = m_monsterManager.UpdateLifecoreMonsters ();
		updateStatusDelay = Mathf.Max (updateStatusDelay, spawningDelay);

		// Trapper facing is updated before the collision check, so the check uses this turn's
		// facing.
		UpdateTrappersFacing ();

		// Check TileTrapper Effects
		CheckTrappersCollisionWithTile (m_alien, MOVING_OBJECT_STATUS.NORMAL);
		return updateStatusDelay;
	}

	/// <summary>
	/// Builds a box that reaches m_rangeValue cells past every side of a user footprint of the
	/// given size, clamped to the board. Example: user at (2,3), size 2x1, range 1 gives x 1..4 and
	/// y 2..4, which is 12 cells. Without includeSelf the footprint cells (2,3) and (3,3) are
	/// dropped, leaving 10. Any range type other than SQUARE logs an error and returns an empty
	/// list.
	/// </summary>
	public List<Vector2> GetGridList(RangeBasic range, Vector2 targetGrid, Vector2 userGrid, Vector2 size, DIRECTION facing, bool includeSelf) {
		List<Vector2> gridList = new List<Vector2>();

		int x = (int)userGrid.x;
		int y = (int)userGrid.y;
		int sizeX = (int)size.x - 1;
		int sizeY = (int)size.y - 1;

		if (range.m_rangeType == RANGE_TYPE.SQUARE) {
			int maxX = Mathf.Min(GameUtils.BOARD_WIDTH - 1, x + range.m_rangeValue + sizeX);
			int minX = Mathf.Max(0, x - range.m_rangeValue);

			int maxY = Mathf.Min(GameUtils.BOARD_HEIGHT - 1, y + range.m_rangeValue + sizeY);
			int minY = Mathf.Max(0, y - range.m_rangeValue);

			int userMaxX = x + sizeX;
			int userMaxY = y + sizeY;
			for (int i = minY; i <= maxY; i++) {
				for (int j = minX; j <= maxX; j++) {
					if(!includeSelf && j >= x && j <= userMaxX && i >= y && i <= userMaxY)
						continue;

					gridList.Add(new Vector2(j, i));
				}
			}
		} else {
			Debug.LogError("ERROR: " + range.m_rangeType + " not implemented yet!");
		}

		return gridList;
	}


	/// <summary>
	/// Unlike the sized overload, this one centres on targetGrid rather than userGrid. SELF returns
	/// just targetGrid and ignores includeSelf. The listed types are computed by
	/// GameUtils.GetGridListByRangeType, and any other type yields an empty list.
	/// </summary>
	public List<Vector2> GetGridList(RangeBasic range, Vector2 targetGrid, Vector2 userGrid, DIRECTION facing, bool includeSelf) {
		// The rest of the computation below assumes User is a 1x1 Block
		List<Vector2> gridList = new List<Vector2>();
		switch (range.m_rangeType) {
		case RANGE_TYPE.SELF:
			gridList.Add (targetGrid);
			break;
		case RANGE_TYPE.BESIDE:
		case RANGE_TYPE.HORIZONTAL:
		case RANGE_TYPE.VERTICAL:
		case RANGE_TYPE.DIAGONAL_LEFT:
		case RANGE_TYPE.DIAGONAL_RIGHT:
		case RANGE_TYPE.CROSS:
		case RANGE_TYPE.X_CROSS:
		case RANGE_TYPE.SPECIAL_SQUARE:
		case RANGE_TYPE.SQUARE:
		case RANGE_TYPE.ALL:
			gridList = GameUtils.GetGridListByRangeType((int)targetGrid.x, (int)targetGrid.y, range.m_rangeType, range.m_rangeValue, facing, includeSelf);
			break;
		}

		return gridList;
	}

	/// <summary>
	/// The jump animation and the end-of-jump coroutine share the same duration, so the landing
	/// handling waits exactly as long as the jump lasts.
	/// </summary>
	public void JumpToTile(Tile tile, Vector2 targetGrid, RangeBasic explodeRange, float duration = 0.5f) {
		EffectManager.Instance.JumpTileToTarget(tile, targetGrid, duration);
		StartCoroutine(OnRobotJumpEndedCoroutine(duration, tile, targetGrid));
	}

	/// <summary>
	/// If the alien shares a column or row with the monster's footprint, the monster dashes toward
	/// it. Otherwise it picks an axis at random and dashes toward the farther edge, measured from
	/// its X,Y cell. Example with height 8: Y=2 gives toTop=5, so UP; Y=5 gives toTop=2, so DOWN.
	/// On a tie, as at Y=3 with height 7, the direction is random.
	/// </summary>
	public void DashMonster(TileMonster monster) {
		// Move Dash Direction to either Left, Right, Up or Down
		int toTop = GameUtils.BOARD_HEIGHT - monster.Y - 1;
		int toRight = GameUtils.BOARD_WIDTH - monster.X - 1;
		int maxHeightLocation = Mathf.Max(toTop, monster.Y);
		int maxWidthLocation = Mathf.Max(toRight, monster.X);
		DIRECTION dashDirection = GetDirectionFacingAlien(monster.X, monster.Y, monster.Size);
		if (dashDirection == DIRECTION.TOTAL) {
			int heightOrWidth = Random.Range(0, 2);
			if(heightOrWidth == 0) {
				if (maxHeightLocation == monster.Y) {
					if(maxHeightLocation != toTop) {
						dashDirection = DIRECTION.DOWN;
					} else {
						int upOrDown = Random.Range(0, 2);
						if (upOrDown == 0) {
							dashDirection = DIRECTION.DOWN;
						} else {
							dashDirection = DIRECTION.UP;
						}
					}
				} else {
					dashDirection = DIRECTION.UP;
				}
			} else {
				if (maxWidthLocation == monster.X) {
					if(maxWidthLocation != toRight) {
						dashDirection = DIRECTION.LEFT;
					} else {
						int leftOrRight = Random.Range(0, 2);
						if (leftOrRight == 0) {
							dashDirection = DIRECTION.LEFT;
						} else {
							dashDirection = DIRECTION.RIGHT;
						}
					}
					
				} else {
					dashDirection = DIRECTION.RIGHT;
				}
			}
		}

		// At this point we know the Dash Direction
		monster.SetDashTrail(true, dashDirection);
		// DASH status with updateState true puts the board into MOVING right away.
		SetTileAsMovingObject(monster, dashDirection, MOVING_OBJECT_STATUS.DASH, true);
	}

	/// <summary>
	/// Takes a rocket tile from the tile manager, places it on startTile's grid, sets its damage
	/// and ranges, then starts it moving, with the board switching to MOVING.
	/// </summary>
	public void LaunchRobotRocket(Tile startTile, DIRECTION dir, int damage, RangeExtend range, RangeExtend range2) {
		// Robot Monster can create a rocket on its tile

		TileRocket rocket = (TileRocket)GetTileFromTileManager(TILE_TYPE.ROCKET);
		rocket.SetGrid(startTile.Grid);
		rocket.SetRocketProperties(damage, range, range2);
		SetTileAsMovingObject(rocket, dir, MOVING_OBJECT_STATUS.NORMAL, true);
	}

	// Check if tileX and tileY is in the same direction
	private DIRECTION GetDirectionFacingAlien(int fromX, int fromY, Vector2 size) {
		// Checks columns first. If the alien's X lies within [fromX, fromX + size.x), the result
		// is vertical: DOWN when the alien has a lower Y, otherwise UP. Then rows are checked the
		// same way for LEFT and RIGHT. TOTAL means no alignment. Example: from (3,5) with size 2x2
		// and the alien at (4,1) gives DOWN.
		if (m_alien.X >= fromX && m_alien.X < fromX + (int)size.x) {
			if (fromY > m_alien.Y) {
				return DIRECTION.DOWN;
			} else {
				return DIRECTION.UP;
			}
		} else if (m_alien.Y >= fromY && m_alien.Y < fromY + (int)size.y) {
			if (fromX > m_alien.X) {
				return DIRECTION.LEFT;
			} else {
				return DIRECTION.RIGHT;
			}
		}

		return DIRECTION.TOTAL;
	}

	/// <summary>
	/// Makes one roll per m_rewardCount. Each roll picks the first entry whose running total of
	/// m_lootChance is above a number from 0 to 99. Example: chances 50,30,20 give totals
	/// 50,80,100, so a roll of 65 picks the second entry. If the chances sum below 100, high rolls
	/// add nothing, so the list can be shorter than m_rewardCount. Entries can repeat. A null set
	/// returns null.
	/// </summary>
	public List<LootData> GetLootDataListFromLoopSet(LootSet set) {
		if (set == null) {
			return null;
		} else {
			List<LootData> lootDataList = new List<LootData>();

			for (int i = 0; i < set.m_rewardCount; i++) {
				int lootLen = set.m_lootList.Count;
				int[] lootChanceCumulative = new int[lootLen];
				int startChance = 0;
				for (int j = 0; j < lootLen; j++) {
					startChance += set.m_lootList [j].m_lootChance;
					lootChanceCumulative [j] = startChance;
				}
					
				int randomLoot = UnityEngine.Random.Range (0, 100);
				for (int j = 0; j < lootLen; j++) {
					if (randomLoot < lootChanceCumulative [j]) {
						lootDataList.Add (set.m_lootList [j]);
						break;
					}
				}
			}

			return lootDataList;
		}
	}
		
	public void ReviveAlien() {
		// The revive effect is drawn 10 units below the alien's local position. The revive itself
		// runs in a coroutine given 1.5 seconds.
		Vector2 alienPos = m_alien.transform.localPosition;
		alienPos.y -= 10f;

		EffectManager.Instance.ShowFX(FX.REVIVE_ALIEN, alienPos);
		StartCoroutine(ReviveAlienCoroutine(1.5f));
		AudioManager.Instance.PlaySoundEffect(Audio.RESURRECTION);
	}

	public void MoveAlien(DIRECTION dir) {
		// Input outside the player phase is ignored entirely, with no state change or sound.
		if (!IsPlayerPhase) {
			return;
		}

		int moveX, moveY;
		GameUtils.GetMoveFromDirection(dir, out moveX, out moveY);

		m_isPlayerMoved = true;
		// Uses the defaults (NORMAL, updateState false), so the entry is only flagged
		// m_justStarted. The board-state switch is done below with its own flags.
		SetTileAsMovingObject(m_alien, moveX, moveY);
		m_alien.SetSpriteFacing(moveX, moveY);

		m_alien.SetHighlightVisible(false);

		// Show the trail..
		m_alien.m_trail.gameObject.SetActive(true);
		m_alien.SetMovingEffects(true);

        SetBoardState(BOARD_STATE.MOVING, true, true);

		// The power source's target is set to the alien's X,Y before the ON_MOVE trigger, so the
		// power sees that grid.
		if (m_alien.AlienPower != null) {
			m_alien.AlienPower.GetPowerSource().SetTargetGrid(m_alien.X, m_alien.Y);
			m_powerManager.TriggerAlienPower(m_alien.AlienPower, TRIGGER_STATE.ON_MOVE);
		}

		AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.ALIEN_MOVE_1, 4));
	}

	public void NewTurn(bool init = true, bool newturn = true) {
		// Only enters UPKEEP. The newturn flag is passed through as the third argument to
		// SetBoardState.
		SetBoardState (BOARD_STATE.UPKEEP, true, newturn);
	}

	private void CheckAlienNearDeath() {
		// The near-death HUD shows when the summed damage of all monsters is at least HP.m_min,
		// and hides otherwise.
		int applyDamage = m_monsterManager.GetTotalMonstersDamage();
		if(applyDamage >= m_alien.HP.m_min) {
			m_gameManager.m_hudManager.SetNearDeadVisible(true);
		} else {
			m_gameManager.m_hudManager.SetNearDeadVisible(false);
		}
	}

	private void IncreaseTravelledTiles(TILE_TYPE type) {
		// Alien and monster cells never count. Other types index m_travelledTiles by their enum
		// value, so the array must cover every such value.
		if(type == TILE_TYPE.MONSTER || type == TILE_TYPE.ALIEN) return;

		m_travelledTiles[(int)type]++;

		// Check if CardPassive is Travelled Condition and fulfilled or not
		List<CardPassive> cardPassiveToTrigger = new List<CardPassive>();
		for (int i = 0; i < m_alien.CardPassiveList.Count; i++) {
			if (m_alien.CardPassiveList [i].m_hasCondition && m_alien.CardPassiveList [i].m_condition.m_conditionType == CONDITION_TYPE.TRAVELLED) {
				ConditionTileTravelled condition = (ConditionTileTravelled)m_alien.CardPassiveList [i].m_condition;

				// Special for Not Obstacle
				if (condition.m_tileType == TILE_TYPE.ALL_TILES) {
					if (type != TILE_TYPE.OBSTACLE) {
						condition.IncreaseTravelledCount ();
					}
				} else if (condition.m_tileType == type){
					condition.IncreaseTravelledCount ();
				}
					
				// A fulfilled passive is queued, marked triggered and its count reset. Repeatable
				// ones are unmarked at once so they can fire again once the count refills.
				// Non-repeatable ones stay triggered until ResetCardPassiveList clears the flag.
				if (condition.IsConditionFulfilled() && !m_alien.CardPassiveList [i].GetIsTriggered()) {
					cardPassiveToTrigger.Add (m_alien.CardPassiveList [i]);
					m_alien.CardPassiveList [i].SetIsTriggered (true);
					condition.Reset ();

					// Immediately Reset Trigger if repeatable
					if (condition.m_repeatable) {
						m_alien.CardPassiveList [i].SetIsTriggered (false);
					}
				}
			}
		}

		// Now Trigger the passives and their effects
		if (cardPassiveToTrigger.Count > 0) {
			TriggerOneTurnCardPassiveList (cardPassiveToTrigger);
		}
	}

	private void ResetTravelledTiles() {
		// Session stats are recorded before the zeroing loop, which would otherwise wipe the
		// counts.
		Singleton<GameSession>.Instance.SetTopTravelledTiles (m_travelledTiles);
		Singleton<GameSession>.Instance.AddTotalTravelledTiles (m_travelledTiles);
		Singleton<GameSession>.Instance.SetTotalTilesDestroyed (m_travelledTiles);

		for (int i = 0; i < m_travelledTiles.Length; i++) {
			m_travelledTiles [i] = 0;
		}

		for (int i = 0; i < m_alien.CardPassiveList.Count; i++) {
			if (m_alien.CardPassiveList [i].m_hasCondition && m_alien.CardPassiveList [i].m_condition.m_conditionType == CONDITION_TYPE.TRAVELLED) {
				m_alien.CardPassiveList [i].m_condition.Reset ();
			}
		}
	}

	/// <summary>
	/// Keeps STAT_CONDITION passives in the alien's active list in step with their condition,
	/// adding when fulfilled and removing when not. Repeated calls change nothing if the stats are
	/// unchanged.
	/// </summary>
	public void CheckCardPassiveStatConditions() {
		for (int i = 0; i < m_alien.CardPassiveList.Count; i++) {
			CardPassive passive = m_alien.CardPassiveList [i];
			if (passive.m_hasCondition && passive.m_condition.m_conditionType == CONDITION_TYPE.STAT_CONDITION) {
				ConditionStat conditionStat = (ConditionStat)m_alien.CardPassiveList [i].m_condition;
				conditionStat.SetAlien(m_alien);
				bool conditionFulfilled = conditionStat.IsConditionFulfilled();
				if (conditionFulfilled && !m_alien.IsActiveCardPassiveExist(passive)) {
					m_alien.AddActiveCardPassive (passive, false);
				} else if (!conditionFulfilled && m_alien.IsActiveCardPassiveExist(passive)) {
					m_alien.RemoveActiveCardPassive (passive);
				}
			}
		}
	}

	/// <summary>
	/// BUFF_NEXT_N_TURN passives heal, add an active melee passive, or add to
	/// m_endTurnBonusWeaponDamage. BUFF_TILE_PROP passives add to m_weaponTileBonusDamage or
	/// m_potionTileBonus. Bonuses accumulate with +=. Other passive types are skipped, and
	/// unhandled stat or tile types are only logged.
	/// </summary>
	public void TriggerOneTurnCardPassiveList(List<CardPassive> passiveList) {
		for (int i = 0; i < passiveList.Count; i++) {
			if (passiveList [i].m_passiveType == CARD_PASSIVE_TYPE.BUFF_NEXT_N_TURN) {
				switch (passiveList [i].m_statType) {
				case UNIT_STAT_TYPE.HP:
					int healValue = passiveList [i].GetPassiveValue ();
					if (passiveList [i].m_isPercentage) {
						// Percentage values use the UserPlayer base stat and round up. Example:
						// 25% of 90 HP is 22.5, which heals 23.
						healValue = Mathf.CeilToInt (Singleton<UserPlayer>.Instance.UnitStat.m_hp * passiveList [i].GetPassiveValue () / 100f);
					}

					m_alien.Heal (healValue, true);
					break;
				case UNIT_STAT_TYPE.MELEE_DAMAGE:
					m_alien.AddActiveCardPassive (passiveList [i], true);
					break;
				case UNIT_STAT_TYPE.WEAPON_DAMAGE:
					int weaponBonus = passiveList [i].GetPassiveValue ();
					if (passiveList [i].m_isPercentage) {
						weaponBonus = Mathf.CeilToInt (Singleton<UserPlayer>.Instance.UnitStat.m_weaponDamage * passiveList [i].GetPassiveValue () / 100f);
					}

					m_endTurnBonusWeaponDamage += weaponBonus;
					break;
				default:
					Debug.Log (passiveList [i].m_statType + " not implemented yet!");
					break;
				}
			} else if (passiveList [i].m_passiveType == CARD_PASSIVE_TYPE.BUFF_TILE_PROP) {
				switch (passiveList [i].m_tileType) {
				case TILE_TYPE.WEAPON:
					int weaponScore = passiveList [i].GetPassiveValue ();
					if (passiveList [i].m_isPercentage) {
						weaponScore = Mathf.CeilToInt (Singleton<UserPlayer>.Instance.UnitStat.m_weaponDamage * passiveList [i].GetPassiveValue () / 100f);
					}

					m_weaponTileBonusDamage += weaponScore;
					break;
				case TILE_TYPE.POTION:
					int hpScore = passiveList [i].GetPassiveValue ();
					if (passiveList [i].m_isPercentage) {
						hpScore = Mathf.CeilToInt (Singleton<UserPlayer>.Instance.UnitStat.m_hpPotionValue * passiveList [i].GetPassiveValue () / 100f);
					}

					m_potionTileBonus += hpScore;
					break;
				default:
					Debug.Log (passiveList [i].m_tileType + " not implemented yet!");
					break;
				}
			}
		}
	}

	/// <summary>
	/// Clears the triggered flag on every passive, so non-repeatable TRAVELLED passives can fire
	/// again.
	/// </summary>
	private void ResetCardPassiveList() {
		for (int i = 0; i < m_alien.CardPassiveList.Count; i++) {
			m_alien.CardPassiveList [i].SetIsTriggered (false);
		}
	}

	private void UpdateCardPassiveList() {
		for (int i = 0; i < m_alien.CardPassiveList.Count; i++) {
			if (m_alien.CardPassiveList [i].m_passiveType == CARD_PASSIVE_TYPE.REGEN_HP 
				|| m_alien.CardPassiveList [i].m_passiveType == CARD_PASSIVE_TYPE.REGEN_MANA) {
				// IncreaseTurns returning true means the regen is due. It then heals HP or mana by
				// the passive value and restarts its turn count.
				if (m_alien.CardPassiveList [i].IncreaseTurns ()) {
					if (m_alien.CardPassiveList [i].m_passiveType == CARD_PASSIVE_TYPE.REGEN_HP) {
						int healValue = m_alien.CardPassiveList [i].GetPassiveValue ();
						m_alien.Heal (healValue, true);
						Debug.Log ("Healing " + healValue + " HP");
					} else if (m_alien.CardPassiveList [i].m_passiveType == CARD_PASSIVE_TYPE.REGEN_MANA) {
						int manaValue = m_alien.CardPassiveList [i].GetPassiveValue ();
						m_alien.HealMana (manaValue);
						Debug.Log ("Healing " + manaValue + " Mana");
					}

					m_alien.CardPassiveList [i].ResetTurns ();
				}
			}
		}
	}

	/// <summary>
	/// For each enabled feature, relinks unpaired pieces and then spawns enough new ones to reach
	/// the level's configured count. Each spawn assigns the delay directly rather than taking a
	/// maximum, so a later feature overwrites an earlier one's value.
	/// </summary>
	private float UpdateLevelBoardFeatures() {
		float delay = 0f;

		// Check if there is any tile portal and spawn new one
		if(m_levelManager.HasBoardFeature(BOARD_FEATURE.BOARD_PORTAL)) {
			float portalSpawnDuration = 0.2f;

			int activeCount = 0;
			int len = m_portalList.Count;
			List<TilePortal> tempList = new List<TilePortal>(len/2);
			// tempList holds partners already seen, so each linked pair counts once. Example: A
			// linked with B, and C unlinked. A counts and B is skipped; C gets a new partner and
			// also counts, so activeCount is 2.
			for (int i = 0; i < m_portalList.Count; i++) {
				if (tempList.IndexOf (m_portalList [i]) < 0) {
					if (m_portalList [i].LinkedPortal == null) {
						Vector2 grid = GetRandomTileForPortal();
						StartCoroutine(SpawnSinglePortalCoroutine(grid, m_portalList[i], portalSpawnDuration));
						delay = portalSpawnDuration;
					} else {
						tempList.Add (m_portalList [i].LinkedPortal);
					}
					activeCount++;
				}
			}

			if (activeCount < m_levelManager.BoardPortalPairCount) {
				delay = portalSpawnDuration;

				List<Vector2> spawnedPortalGrid = new List<Vector2> ();
				int count = m_levelManager.BoardPortalPairCount - activeCount;
				for (int i = 0; i < count; i++) {
					Vector2[] portalGrids = new Vector2[2];
					for (int j = 0; j < 2; j++) {
						// Retries until GetRandomTileForPortal returns a cell not yet chosen in
						// this batch. Uniqueness is checked only within this batch.
						while (true) {
							portalGrids[j] = GetRandomTileForPortal ();
							if (spawnedPortalGrid.IndexOf (portalGrids[j]) < 0) {
								spawnedPortalGrid.Add (portalGrids[j]);
								break;
							}
						}
					}
						
					StartCoroutine (SpawnPortalCoroutine (portalGrids [0], portalGrids [1], portalSpawnDuration));
				}
			}
		}

		// Check Wall Portal Count
		if (m_levelManager.HasBoardFeature (BOARD_FEATURE.WALL_PORTAL)) {
			// Wall portals are counted in pairs by integer division, so an odd list length rounds
			// down.
			int len = m_wallPortalList.Count / 2;
			if (len < m_levelManager.WallPortalPairCount) {
				List<Vector2> spawnedPortalGrid = new List<Vector2> ();
				int count = m_levelManager.WallPortalPairCount - len;
				for (int i = 0; i < count; i++) {
					Vector2[] wallGrids = new Vector2[2];
					for (int j = 0; j < 2; j++) {
						while (true) {
							wallGrids[j] = GetRandomWallForPortal ();
							if (spawnedPortalGrid.IndexOf (wallGrids[j]) < 0) {
								spawnedPortalGrid.Add (wallGrids[j]);
								break;
							}
						}
					}

					// Each new wall pair gets a pair id from GetAvailableWallPortalPair before its
					// coroutine starts.
					int pair = GetAvailableWallPortalPair ();
					StartCoroutine(SpawnWallPortalsCoroutine(wallGrids, pair));
				}

				delay = 0.7f;
			}
		}

		// Same pairing and top-up scheme as board portals, applied to TileJumper links.
		if (m_levelManager.HasBoardFeature (BOARD_FEATURE.TILE_JUMPER)) {
			List<TileJumper> tempList = new List<TileJumper>(m_tileJumperList.Count/2);
			float duration = 0.2f;
			int activeCount = 0;
			// Remove any unpaired jumpers
			for (int i = 0; i < m_tileJumperList.Count; i++) {
				if (tempList.IndexOf(m_tileJumperList[i]) < 0) {
					if(m_tileJumperList[i].LinkedJumper == null) {
						Vector2 grid = GetRandomTileForPortal();
						StartCoroutine(SpawnSingleJumperTilesCoroutine(grid, m_tileJumperList[i], duration));
						delay = duration;
					} else {
						tempList.Add(m_tileJumperList[i].LinkedJumper);
					}

					activeCount++;
				}
			}

			if (activeCount < m_levelManager.TileJumperPairCount) {
				int count = m_levelManager.TileJumperPairCount - activeCount;
				List<Vector2> spawnedJumperGrid = new List<Vector2>();

				for (int i = 0; i < count; i++) {
					Vector2[] jumperGrids = new Vector2[2];
					for (int j = 0; j < 2; j++) {
						while (true) {
							jumperGrids[j] = GetRandomTileForPortal();
							if (spawnedJumperGrid.IndexOf (jumperGrids[j]) < 0) {
								spawnedJumperGrid.Add (jumperGrids[j]);
								break;
							}
						}
					}

					StartCoroutine (SpawnJumperTilesCoroutine (jumperGrids [0], jumperGrids [1], duration));
				}
			}
		}

		if (m_levelManager.HasBoardFeature (BOARD_FEATURE.TILE_MIMIC)) {
			// Mimics are single tiles, so the count is compared directly with no pairing.
			if (m_tileMimicList.Count < m_levelManager.TileMimicCount) {
				List<Vector2> spawnedMimicGrid = new List<Vector2>();
				float duration = 0.2f;
				int count = m_levelManager.TileMimicCount - m_tileMimicList.Count;

				for (int i = 0; i < count; i++) {
					Vector2 mimicGrids = Vector2.zero;
					while (true) {
						mimicGrids = GetRandomTileForPortal();
						if (spawnedMimicGrid.IndexOf (mimicGrids) < 0) {
							spawnedMimicGrid.Add (mimicGrids);
							break;
						}
					}

					StartCoroutine (SpawnMimicTileCoroutine (mimicGrids, duration));
				}

				delay = 0.7f;
			}
		}

		return delay;
	}

	/// <summary>
	/// Links a fresh jumper both ways to an existing unpaired one, using a new pair id. The spawn
	/// and links happen immediately; the halved duration only sets the flash length and the final
	/// wait.
	/// </summary>
	private IEnumerator SpawnSingleJumperTilesCoroutine(Vector2 grid, TileJumper linkedJumper, float duration) {
		int pair = GetAvailableTileJumperPair();
		duration *= 0.5f;

		tk2dSprite eft1 = EffectManager.Instance.GetTileTransformFlash();
		eft1.transform.localPosition = GameUtils.GetTilePosition(grid);
		EffectManager.Instance.FadeInOutSprite(eft1, duration, true);

		TileJumper jumper1 = SpawnJumperTile(grid);
		jumper1.SetLinkedJumper(linkedJumper, pair);
		linkedJumper.SetLinkedJumper(jumper1, pair);

		yield return new WaitForSeconds(duration);
	}

	/// <summary>
	/// Same as the single version, but creates both jumpers, each with its own flash, and links
	/// them to each other.
	/// </summary>
	private IEnumerator SpawnJumperTilesCoroutine(Vector2 grid1, Vector2 grid2, float duration) {
		int pair = GetAvailableTileJumperPair();
		duration *= 0.5f;

		tk2dSprite eft1 = EffectManager.Instance.GetTileTransformFlash();
		eft1.transform.localPosition = GameUtils.GetTilePosition(grid1);
		EffectManager.Instance.FadeInOutSprite(eft1, duration, true);

		tk2dSprite eft2 = EffectManager.Instance.GetTileTransformFlash();
		eft2.transform.localPosition = GameUtils.GetTilePosition(grid2);
		EffectManager.Instance.FadeInOutSprite(eft2, duration, true);

		TileJumper jumper1 = SpawnJumperTile(grid1);
		TileJumper jumper2 = SpawnJumperTile(grid2);
		jumper1.SetLinkedJumper(jumper2, pair);
		jumper2.SetLinkedJumper(jumper1, pair);

		yield return new WaitForSeconds(duration);
	}

	/// <summary>
	/// Replaces whatever tile occupies the grid, destroying it with no effect. It then registers
	/// the jumper in m_tiles and m_tileJumperList.
	/// </summary>
	private TileJumper SpawnJumperTile(Vector2 grid) {
		TileJumper jumper = (TileJumper)GetTileFromTileManager(TILE_TYPE.JUMP);
		jumper.SetGrid(grid);

		if (m_tiles [(int)grid.x, (int)grid.y] != null) {
			DestroyTile (m_tiles [(int)grid.x, (int)grid.y], DESTROYED_EFFECT_TYPE.NONE);
		}

		m_tiles [(int)grid.x, (int)grid.y] = jumper;
		m_tileJumperList.Add (jumper);
		AudioManager.Instance.PlaySoundEffect(Audio.POWER_TRANSFORM);

		return jumper;
	}

	private IEnumerator SpawnMimicTileCoroutine(Vector2 grid, float duration) {
		// Unlike the jumper coroutines, the flash and wait use the full duration rather than half.
		tk2dSprite eft1 = EffectManager.Instance.GetTileTransformFlash();
		eft1.transform.localPosition = GameUtils.GetTilePosition(grid);
		EffectManager.Instance.FadeInOutSprite(eft1, duration, true);

		SpawnMimicTile(grid);

		yield return new WaitForSeconds(duration);
	}

	/// <summary>
	/// Same replace-and-register steps as SpawnJumperTile, but adds to m_tileMimicList.
	/// </summary>
	private TileMimic SpawnMimicTile(Vector2 grid) {
		TileMimic mimic = (TileMimic)GetTileFromTileManager(TILE_TYPE.MIMIC);
		mimic.SetGrid(grid);

		if (m_tiles [(int)grid.x, (int)grid.y] != null) {
			DestroyTile (m_tiles [(int)grid.x, (int)grid.y], DESTROYED_EFFECT_TYPE.NONE);
		}

		m_tiles [(int)grid.x, (int)grid.y] = mimic;
		m_tileMimicList.Add (mimic);
		AudioManager.Instance.PlaySoundEffect (Audio.POWER_TRANSFORM);

		return mimic;
	}
}
