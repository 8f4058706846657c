/*
 * Rewinds the board to recorded tile data and drives the turn state machine.
 * MoveTilesOutOfTheBoard sends the live tiles off the board and collects the recorded monsters.
 * Its output list must then be passed to MoveTilesIntoTheBoard, which rebuilds tiles, portal and
 * jumper links and monsters from m_recordedTilesData. SetBoardState stores the new state and, when
 * init is true, runs that state's entry work: turn upkeep, refills, monster attacks and powers.
 * Timing values such as m_monsterAttackDelay and m_tileFillingDelay are stored for other code to
 * wait on.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Parse;

public partial class BoardManager : MonoBehaviour
{
	/// <summary>
	/// Sends every non-alien tile off the board and removes it from the grid. It also gathers each
	/// recorded monster once, and sends the alien back to its recorded cell. The gathered list is
	/// returned through the out parameter for MoveTilesIntoTheBoard.
	/// </summary>
	private void MoveTilesOutOfTheBoard (float duration, out List<TileUnitData> unitDataList)
	{
		unitDataList = new List<TileUnitData> ();
		// Holds the alien record found in the scan; if several cells held one, the last one
		// scanned wins. The alien's return move below reads its coordinates.
		TileAlienData alienData = null;

		for (int y = 0; y < GameUtils.BOARD_HEIGHT; y++) {
			for (int x = 0; x < GameUtils.BOARD_WIDTH; x++) {
				if (m_tiles [x, y] != null) {
					// Kept in a local so the completion callback still has this tile after
					// RemoveTile runs on the cell.
					Tile tile = m_tiles [x, y];

					// The alien is skipped here because it gets its own move back onto the board
					// after the scan.
					if (m_tiles [x, y].TileType != TILE_TYPE.ALIEN) {
						Vector3 targetPos = GetRandomOutOfBoardPosition ();

						m_tiles [x, y].transform.DOLocalMove (targetPos, duration).SetEase (Ease.InQuart).OnComplete (() => {
							OnTileFinishMovedOut (tile);
						});

						RemoveTile (m_tiles [x, y]);
					}
				}

				// Recorded data is checked for every cell, whether or not a live tile was there.
				if (m_recordedTilesData [x, y] != null) {
					if (m_recordedTilesData [x, y].m_tileType == TILE_TYPE.MONSTER) {
						TileMonsterData monsterData = (TileMonsterData)m_recordedTilesData [x, y];

						// A multi-cell monster shares one record across its cells. Example: a 2x2
						// monster at origin (3,4) can be hit at (3,4) through (4,5); only the
						// (3,4) hit matches m_x/m_y, and IndexOf blocks a repeat add.
						if (monsterData.m_x == x && monsterData.m_y == y && unitDataList.IndexOf (monsterData) < 0) {
							unitDataList.Add (monsterData);
						}
					} else if (m_recordedTilesData [x, y].m_tileType == TILE_TYPE.ALIEN) {
						alienData = (TileAlienData)m_recordedTilesData [x, y];
					}
				}
			}
		}

		// Move alien last
		m_alien.SetHighlightVisible (false);

		// The alien's move takes a fixed 1.6 seconds rather than duration. PlaceTile puts it in
		// the grid right away, so the grid is set before the tween ends.
		Vector3 alienTargetPos = GameUtils.GetTilePosition (alienData.m_x, alienData.m_y);

		m_alien.transform.DOLocalMove (alienTargetPos, 1.6f).SetEase (Ease.InQuart).OnComplete (() => {
			OnAlienFinishReverted ();
		});

		PlaceTile (m_alien, alienData.m_x, alienData.m_y, false);
	}

	/// <summary>
	/// Rebuilds the board from m_recordedTilesData in three passes: ordinary tiles, then portal and
	/// jumper links, then the monsters in unitDataList. Each piece starts at a random off-board
	/// spot and tweens to its cell over duration.
	/// </summary>
	private void MoveTilesIntoTheBoard (float duration, List<TileUnitData> unitDataList)
	{
		Ease easeType = Ease.InQuart;

		// Portals and jumpers are only noted by cell here, because their links point at other
		// cells whose tiles may not be spawned yet in this scan.
		List<Vector2> portalTileList = new List<Vector2> ();
		List<Vector2> jumperTileList = new List<Vector2> ();

		// Place Tiles outside the board first
		for (int y = 0; y < GameUtils.BOARD_HEIGHT; y++) {
			for (int x = 0; x < GameUtils.BOARD_WIDTH; x++) {
				// Alien and monster cells are skipped: the alien is placed by
				// MoveTilesOutOfTheBoard and monsters are restored from unitDataList below.
				if (m_recordedTilesData [x, y] != null && m_recordedTilesData [x, y].m_tileType != TILE_TYPE.ALIEN && m_recordedTilesData [x, y].m_tileType != TILE_TYPE.MONSTER) {
					Tile tile = SpawnNewTile (x, y, m_recordedTilesData [x, y].m_tileType, -1);

					switch (tile.TileType) {
					case TILE_TYPE.DIRECTION:
						TileDirectionData tileDirData = (TileDirectionData)m_recordedTilesData [x, y];
						((TileDirection)tile).SetDirection (tileDirData.m_dir);
						((TileDirection)tile).SetIsHover (tileDirData.m_isHover);
						break;
					case TILE_TYPE.OBSTACLE:
						TileObstacleData tileObsData = (TileObstacleData)m_recordedTilesData [x, y];
						((TileObstacle)tile).SetObstacleType (tileObsData.m_obstacleType);
						break;
					case TILE_TYPE.POTION:
						TilePotionData tilePotData = (TilePotionData)m_recordedTilesData [x, y];
						((TilePotion)tile).SetPotionType (tilePotData.m_potionType, tilePotData.m_powerBonus);
						break;
					case TILE_TYPE.WEAPON:
						TileWeaponData tileWepData = (TileWeaponData)m_recordedTilesData [x, y];
						((TileWeapon)tile).SetWeaponType (tileWepData.m_weaponType, tileWepData.m_powerBonus);
						break;
					case TILE_TYPE.PORTAL:
						portalTileList.Add (new Vector2 ((float)x, (float)y));
						break;
					case TILE_TYPE.JUMP:
						jumperTileList.Add (new Vector2 ((float)x, (float)y));
						break;
					case TILE_TYPE.MIMIC:
						m_tileMimicList.Add ((TileMimic)tile);
						break;
					case TILE_TYPE.LAVA:
						TileLavaData tileLavaData = (TileLavaData)m_recordedTilesData [x, y];
						((TileLava)tile).SetLavaDamagePercent (tileLavaData.m_dmgPercent);
						break;
					case TILE_TYPE.SMALL_SPARK:
					case TILE_TYPE.BIG_SPARK:
						TileColorSparkData tileSparkData = (TileColorSparkData)m_recordedTilesData [x, y];
						((TileSparkBase)tile).SetSparkColor (tileSparkData.m_sparkColor);
						break;
					case TILE_TYPE.SUPREME_SPARK:
						TileSupremeSparkData tileSuprSparkData = (TileSupremeSparkData)m_recordedTilesData [x, y];
						((TileSupremeSpark)tile).SetSupremeType (tileSuprSparkData.m_supremeType);
						break;
					}

					// The disabled flag is restored for every type, including types with no case
					// in the switch.
					tile.SetIsDisabled (m_recordedTilesData [x, y].m_isDisabled);

					// The position is set before the tween so DOLocalMove starts from off the
					// board.
					tile.transform.localPosition = GetRandomOutOfBoardPosition ();
					tile.transform.DOLocalMove (GameUtils.GetTilePosition (x, y), duration).SetEase (easeType);
				}
			}
		}

		for (int i = 0; i < portalTileList.Count; i++) {
			TilePortalData portalData = (TilePortalData)m_recordedTilesData [(int)portalTileList [i].x, (int)portalTileList [i].y];
			TilePortal curTilePortal = ((TilePortal)m_tiles [(int)portalTileList [i].x, (int)portalTileList [i].y]);

			// An x of -1 marks an unlinked portal. Each visit sets both ends, so when both portals
			// of a pair are in the list, the later visit's pair value is the one kept.
			if (portalData.m_linkedPortalGrid.x != -1f) {
				TilePortal linkedTilePortal = (TilePortal)m_tiles [(int)portalData.m_linkedPortalGrid.x, (int)portalData.m_linkedPortalGrid.y];
				curTilePortal.SetLinkedPortal (linkedTilePortal, portalData.m_pair);
				linkedTilePortal.SetLinkedPortal (curTilePortal, portalData.m_pair);
			} else {
				curTilePortal.SetLinkedPortal (null, -1);
			}
		}

		for (int i = 0; i < jumperTileList.Count; i++) {
			TileJumperData jumperData = (TileJumperData)m_recordedTilesData [(int)jumperTileList [i].x, (int)jumperTileList [i].y];
			TileJumper curTileJumper = ((TileJumper)m_tiles [(int)jumperTileList [i].x, (int)jumperTileList [i].y]);

			// Unlike portals, only the current jumper is linked. A link runs one way unless the
			// target's own record points back.
			if (jumperData.m_linkedJumperGrid.x != -1f) {
				TileJumper linkedTileJumper = (TileJumper)m_tiles [(int)jumperData.m_linkedJumperGrid.x, (int)jumperData.m_linkedJumperGrid.y];
				curTileJumper.SetLinkedJumper (linkedTileJumper, jumperData.m_pair);
			} else {
				curTileJumper.SetLinkedJumper (null, -1);
			}
		}

		// Place monsters outside the board
		m_monsterManager.ResetAllMonstersValidatedByDejavuState ();

		for (int i = 0; i < unitDataList.Count; i++) {
			TileMonsterData monsterData = (TileMonsterData)unitDataList [i];

			TileMonster monster = null;

			if (monsterData.m_monster != null) {
				// Looks up a live monster by its recorded monster and unique id, falling back to
				// the lifecore search.
				monster = m_monsterManager.FindMonster (monsterData.m_monster, monsterData.m_uniqueObjectId);

				if (monster == null) {
					monster = m_monsterManager.FindLifecoreMonster (monsterData.m_monster, monsterData.m_uniqueObjectId);
				}
			}

			if (monster != null) {
				monster.SetIsValidatedByDejavu (true);

				PlaceTile (monster, monsterData.m_x, monsterData.m_y, false);
				monster.SetTileState (TILE_STATE.ACTIVE);
				monster.transform.localPosition = GetRandomOutOfBoardPosition ();
				monster.transform.DOLocalMove (GameUtils.GetTilePosition (monsterData.m_x, monsterData.m_y, monsterData.m_size), duration).SetEase (easeType);
			} else {
				if (monsterData.m_monster != null && monsterData.m_monster.IsLifeCore && m_monsterManager.FindLifecoreMonster (monsterData.m_monster, monsterData.m_uniqueObjectId) != null) {
					monster.SetIsValidatedByDejavu (true);

					PlaceTile (monsterData.m_monster, monsterData.m_x, monsterData.m_y, false);
					monster.transform.localPosition = GetRandomOutOfBoardPosition ();
					monster.transform.DOLocalMove (GameUtils.GetTilePosition (monsterData.m_x, monsterData.m_y, monsterData.m_size), duration).SetEase (easeType);
				} else {
					// If the monster failed to validate by Dejavu, change the occupied tile(s) to normal tile(s)
					for (int y = monsterData.m_y; y < monsterData.m_y + (int)monsterData.m_size.y; y++) {
						for (int x = monsterData.m_x; x < monsterData.m_x + (int)monsterData.m_size.x; x++) {
							Tile tile = SpawnNewTile (x, y, TILE_TYPE.TILE, -1);
							tile.transform.localPosition = GetRandomOutOfBoardPosition ();
							tile.transform.DOLocalMove (GameUtils.GetTilePosition (x, y), duration).SetEase (easeType);
						}
					}
				}
			}
		}

		// Monsters left unflagged matched no record. Each is removed from the lifecore list if it
		// is there, otherwise from the normal list, then destroyed with no effect.
		List<TileMonster> failDejavuMonsterList = m_monsterManager.GetAllMonstersFailedToValidateByDejavu ();

		if (failDejavuMonsterList.Count > 0) {
			for (int i = 0; i < failDejavuMonsterList.Count; i++) {
				if (!m_monsterManager.RemoveLifecoreMonster (failDejavuMonsterList [i])) {
					m_monsterManager.RemoveMonster (failDejavuMonsterList [i]);
				}

				DestroyTileObject (failDejavuMonsterList [i], DESTROYED_EFFECT_TYPE.NONE);
			}
		}
	}

	/// <summary>
	/// Picks a random off-board grid cell for tiles to fly in from or out to. Integer Random.Range
	/// excludes its max, so x falls in -8..14. The 0-or-1 roll picks rows 12..16 above the board or
	/// the band below it.
	/// </summary>
	private Vector3 GetRandomOutOfBoardPosition ()
	{
		int posX = UnityEngine.Random.Range(-8, 15);

		int posY = UnityEngine.Random.Range(0, 2);
		if (posY == 0) {
			posY = UnityEngine.Random.Range(12, 17);
		} else {
			posY = UnityEngine.Random.Range(-5, -10);
		}

		return GameUtils.GetTilePosition (posX, posY);
	}

	/// <summary>
	/// Sets the board state and, when init is true, runs that state's entry work. With init false,
	/// only PLAYER does anything: it checks waves and near-death. newturn only matters for UPKEEP.
	/// </summary>
	private void SetBoardState (BOARD_STATE state, bool init, bool newturn = true)
	{
		m_boardState = state;

		// UPKEEP is left out here because its callback fires later, after NextTurn and
		// NewTurnCallback. It only fires when monsters remain.
		if (state != BOARD_STATE.UPKEEP && StateChangedCallback != null) {
			StateChangedCallback (state);
		}

		if (init) {
			switch (state) {
			case BOARD_STATE.UPKEEP:
				float delay = 0;

				m_time = 0f;
				m_fillingTime = 0f;

				m_alien.m_trail.gameObject.SetActive (false);
				m_alien.ClearAlienPower (true);

				// delay sums the time needed by status effects and level board features; the
				// PLAYER state starts only after it.
				delay += UpdateStatusEffects ();

				m_isPlayerMoved = false;
				m_isMonsterTurn = false;

				m_lastInteractedTile = null;

				ResetCardPassiveList ();
				UpdateCardPassiveList ();

				ResetTravelledTiles ();
				ResetRobotTowers ();

				// If all monsters are destroyed, upkeep stops here and this method starts no
				// further state.
				if (!m_monsterManager.IsAllMonstersDestroyed) {
					// Bounce walls move on every upkeep after turn zero.
					if (m_levelManager.CurrentTurn > 0) {
						MoveBounceWalls (true);
					}

					// Bonus weapon damage gathered last turn is handed to the alien before the
					// counters are zeroed.
					m_alien.SetBonusWeaponDamage (m_endTurnBonusWeaponDamage);

					m_weaponTileBonusDamage = 0;
					m_potionTileBonus = 0;
					m_endTurnBonusWeaponDamage = 0;

					// Initialize Robot Links
					RobotLinkController.Instance.ClearRobotLinks ();

					m_monsterManager.SetWeaponTargetMonster (null);

					delay += UpdateLevelBoardFeatures ();

					if (newturn) {
						m_levelManager.NextTurn ();

						if (NewTurnCallback != null) {
							NewTurnCallback ();
						}
					}

					if (StateChangedCallback != null) {
						StateChangedCallback (state);
					}

					// In SURVIVE levels, reaching the end turn ends the game with true instead of
					// starting another player phase.
					if (m_levelManager.LevelType == LEVEL_TYPE.SURVIVE && m_levelManager.IsEndOfTurn ()) {
						GameOver (true, false);
					} else {
						StartCoroutine (SetBoardStateCoroutine (BOARD_STATE.PLAYER, true, delay));
					}
				}
				break;
			case BOARD_STATE.PLAYER:
				m_curePoison = true;

				if (!m_alien.IsDied) {
					m_alien.SetHighlightVisible (true);
					CheckAlienNearDeath ();
				} else {
					GameOver (false, false);
				}
				break;
			case BOARD_STATE.MOVING:
				RecordBoard ();
				ResetLastActivatedTile ();
				break;
			case BOARD_STATE.POST_PLAYER:
				m_alien.SetSpriteFacing (0, 0);
				m_alien.ResetDamage ();

				ResolvePostActionTileList ();
				break;
			// Refill runs twice, the second pass with both fill directions negated. The negation
			// is kept, so the next refill starts the other way. Example: fill (0,1) runs (0,1)
			// then (0,-1), and the next turn starts with (0,-1).
			case BOARD_STATE.TILE_FILLING:
				m_isRefilling = false;
				ResetRefillTileStates ();

				float delay1 = RefillTiles ();

				m_fillX *= -1;
				m_fillY *= -1;
				float delay2 = RefillTiles ();

				// The delay is the longer pass plus one move. A value above TILE_MOVE_DURATION
				// means some pass reported time, which triggers the refill callback and the sound.
				m_tileFillingDelay = Mathf.Max (delay1, delay2) + TILE_MOVE_DURATION;

				if (m_tileFillingDelay > TILE_MOVE_DURATION && BoardRefillCallback != null) {
					BoardRefillCallback (m_refillTileStates);
				}

				{
					if (m_tileFillingDelay > TILE_MOVE_DURATION) {
						AudioManager.Instance.PlaySoundEffect (Audio.TILE_FILLING, 1f);
					}
				}
				break;
			case BOARD_STATE.MONSTER_ATTACK:
			{
				if (!m_alien.IsDied) {
					m_isMonsterTurn = true;

					bool hasTower = false;

					// hasTower is true when any tower is not yet activated; this keeps the monster
					// phase going even with no monsters.
					if (m_towerList.Count > 0) {
						for (int i = 0; i < m_towerList.Count; i++) {
							if (!m_towerList [i].IsActivated) {
								hasTower = true;
								break;
							}
						}
					}

					if (!m_monsterManager.IsAllMonstersDestroyed || hasTower) {
						if (m_monsterManager.MonsterCount > 0 || hasTower) {
							m_monsterAttackDelay = 0f;
							// The first attack sets the delay. If it returns true, the remaining
							// attacks follow and 0.6s is added; 0.5s is added in every case.
							// Example: a first delay of 1.0 with continue gives 2.1.
							bool continueAttack = m_monsterManager.ActivateMonsterAttack (out m_monsterAttackDelay);

							if (continueAttack) {
								m_monsterManager.ActivateRemainingMonsterAttack (m_monsterAttackDelay);
								m_monsterAttackDelay += 0.6f;
							}
							m_monsterAttackDelay += 0.5f;
						} else {
							// Monsters are not all destroyed but none is on the board, so a new
							// turn starts at once.
							NewTurn (true, true);
							m_monsterAttackDelay = 0.4f;
						}
					} else {
						// All monsters are destroyed and no tower is idle, so the next wave is
						// checked.
						CheckNextWave ();
						m_monsterAttackDelay = 0.4f;
					}
				} else {
					GameOver (false, false);
				}
				break;
			}
			case BOARD_STATE.MONSTER_ACTIVATE_POWER:
			{
				// Takes the last monster in the list. A charged active power is rolled against the
				// alien's fail rate; otherwise the monster moves MoveSteps cells. Example: 3 steps
				// give a delay of 3 * TILE_MOVE_DURATION + 0.25.
				if (m_activePowerMonsterList.Count > 0) {
					TileMonster monster = m_activePowerMonsterList [m_activePowerMonsterList.Count - 1];

					if (monster.IsActivePowerCharged) {
						int failRate = m_alien.GetRobotSkillFailRate (monster);

						bool isActivePowerFailed = false;

						if (!GameUtils.IsMonsterActivePowerFailed (failRate)) {
							m_monsterPowerDelay = m_monsterManager.TriggerMonsterActivePower (monster.ActivePower);
						} else {
							isActivePowerFailed = true;
						}

						if (isActivePowerFailed) {
							// A failed power shows the fail label at the monster and waits
							// TURN_DELAY.
							EffectManager.Instance.ShowFailLabel (monster.transform.localPosition, 0f);

							Debug.Log (monster.MonsterName + " failed to activate its Active Power!");
							m_monsterPowerDelay = TURN_DELAY;
						}
					} else {
						m_monsterPowerDelay = monster.MoveSteps * TILE_MOVE_DURATION + 0.25f;

						StartCoroutine (MoveMonsterCoroutine (monster, monster.MoveSteps, monster.MoveDirection));
					}
				} else if (m_towerList.Count > 0) {
					// With the power list empty, towers attack one at a time. The delay is blink
					// plus attack, 0.6s, or 0 when no tower is returned.
					TileTower tower = GetNextRobotTower ();

					if (tower != null) {
						float towerBlinkingTime = 0.4f;
						float towerAttackTime = 0.2f;

						StartCoroutine (LaunchRobotTowerAttackCoroutine (tower, towerBlinkingTime, towerAttackTime));

						m_towerAttackDelay = towerBlinkingTime + towerAttackTime;
					} else {
						m_towerAttackDelay = 0f;
					}
				}
				break;
			}
			case BOARD_STATE.GAME_END:
				Debug.Log ("GAME END");
				break;
			}
		} else {
			switch (state) {
			case BOARD_STATE.PLAYER:
				m_curePoison = true;

				if (!m_alien.IsDied) {
					CheckNextWave ();
					CheckAlienNearDeath ();
				} else {
					GameOver (false, false);
				}
				break;
			default:
				break;
			}
		}
	}
}
