/*
 * Runs the board's turn flow as a per-frame state machine keyed on m_boardState, with exactly one
 * branch handled each frame. In MOVING, every MovingTile advances along a normalized 0–1 step,
 * checks its next cell partway through and reacts to tiles, bounce walls and portals. When a step
 * ends, the tile either continues to the next cell or stops, runs its stop effects and is placed
 * back on the grid. Once every entry has a null target, control passes to POST_PLAYER or to the
 * next monster power. WALL_POWER animates daggers out and back, and the later states run delay
 * timers through the shared m_time field until monsters act and a new turn starts.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public partial class BoardManager : MonoBehaviour 
{
	/// <summary>
	/// Each branch below is chosen by m_boardState, and several branches reuse m_time. A branch
	/// that changes state relies on SetBoardState to set up the next one.
	/// </summary>
	private void Update()
	{
		// MOVING BOARD STATE - used by all next turn methods, not just for moving objects, so the board can settle
		if (m_boardState == BOARD_STATE.MOVING)
		{
			// TO CHECK IF ALL MOVING TILES ARE RESET, IF THEY ARE, WE END THE MOVING BOARD STATE
			int stopCount = 0;
			// Loop Each Moving Tile
			for (int i = 0; i < m_movingTileList.Count; i++)
			{
				MovingTile movingTile = m_movingTileList[i];

				// IS MOVING OBJECT NULL
				if (movingTile.m_targetObject == null)
				{
					// CHECK IF TOTALY STOP COUNT IS LAST
					if (++stopCount >= m_movingTileList.Count)
					{
						// JUST SO THE BOARD GET RESET IN THE FIRST PLACE
						m_movingTileList.Clear();

						// On the player's turn the board settles into POST_PLAYER after
						// TURN_DELAY. On the monster's turn the next queued monster power runs
						// instead.
						if (!m_isMonsterTurn)
						{
							StartCoroutine(SetBoardStateCoroutine(BOARD_STATE.POST_PLAYER, true, TURN_DELAY));
						}
						else // Only if it is Monster turn
						{
							NextActivePowerMonster();
						}
					}
					continue;
				}

				// On the first frame a tile spends in the list, only this flag is cleared. Its
				// time starts to advance on the following frame.
				if (movingTile.m_justStarted)
				{
					movingTile.m_justStarted = false;
					continue;
				}

				// UPDATE MOVING TILE TIME IF ITS NOT NULL
				movingTile.m_time += Time.deltaTime / movingTile.m_moveDuration;

				// MOVE TO NEXT TILE if NOT END
				if (movingTile.m_time >= COLLISION_CHECKING_AT && movingTile.m_state == MOVING_OBJECT_STATE.FIRST_STATE)
				{
					// Moving to LAST_STATE makes the next-cell check run once per step. m_time is
					// normalized: with m_moveDuration 0.2 at 60 fps it grows by about 0.083 per
					// frame, so one step takes about 12 frames.
					movingTile.m_state = MOVING_OBJECT_STATE.LAST_STATE;

					// m_isEnd works as a small code. 0 means keep moving, 1 means check the cell
					// on arrival, and 2 means finish this step and stop. A tile already marked 2
					// skips the next-cell logic.
					if (movingTile.m_isEnd != 2)
					{
						// The next cell is the current grid plus the unit move. For example, (2,3)
						// moving (1,0) gives (3,3).
						int nextX = movingTile.m_targetObject.X + movingTile.m_moveX;
						int nextY = movingTile.m_targetObject.Y + movingTile.m_moveY;

						// When IncreasePortalTurn reports true, the portal this tile went through
						// is destroyed and forgotten.
						if (movingTile.m_portalUsed != null && movingTile.m_portalUsed.IncreasePortalTurn())
						{
							DestroyWallPortal(movingTile.m_portalUsed);
							movingTile.m_portalUsed = null;
						}
						// CHECK IF TILE IS WITHIN BOUNDARY WIRE
						if (GameUtils.IsTileWithinBoundary(nextX, nextY))
						{
							// If the alien has died, or the tile was checking on arrival and the
							// next cell is empty, the tile takes the cell and is marked to stop
							// after this step. The collision code below still runs for that cell.
							if (m_alien.IsDied || (movingTile.m_isEnd == 1 && m_tiles[nextX, nextY] == null))
							{
								movingTile.SetGrid(nextX, nextY);

								if (m_alien.IsDied && movingTile.m_status == MOVING_OBJECT_STATUS.ON_HOVER)
								{
									movingTile.RevertFromHover(false);
								}
								movingTile.m_isEnd = 2;
							}

							// RESOLVE TILE COLLISION IF TARGET OBJECT IS 1X1 TILE
							bool isMoving = false;
							// A 1x1 object tests the single cell ahead. A larger object, such as a
							// 2x2 monster, tests every tile on the side it faces.
							if (movingTile.m_targetObject.SizeX == 1)
							{
								Tile tileAtNext = m_tiles[nextX, nextY];
								m_lastInteractedTile = tileAtNext;
								// Plain, chained and hovering moves use ResolveTileCollision.
								// Every other status goes through ResolveSpecialMovementCollision,
								// which receives the moving tile by ref.
								if (movingTile.m_status == MOVING_OBJECT_STATUS.DEFAULT || movingTile.m_status == MOVING_OBJECT_STATUS.ON_HULK_CHAIN || movingTile.m_status == MOVING_OBJECT_STATUS.ON_HOVER)
								{
									isMoving = ResolveTileCollision(movingTile, tileAtNext);
								}
								else
								{
									isMoving = ResolveSpecialMovementCollision(ref movingTile, tileAtNext);
								}
							}
							else // RESOLVE TILE COLLISION IF TARGET IS 2X2 TILE (MONSTER)
							{
								// The step proceeds only if every facing tile allows it. There is
								// no early exit, so each facing tile is resolved even after one
								// has refused.
								isMoving = true;
								DIRECTION dir = GameUtils.GetMoveDirection(movingTile.m_moveX, movingTile.m_moveY);
								List<Tile> nextTileList = GetDasherFacingNextTileList(nextX, nextY, dir, movingTile);
								// Resolve each of the facing tiles
								for (int j = 0; j < nextTileList.Count; j++)
								{
									bool isTotalMoving = ResolveSpecialMovementCollision(ref movingTile, nextTileList[j]);
									if (!isTotalMoving)
									{
										isMoving = false;
									}
								}
								Debug.Log("Special Movement Collision (BOSS)");
							}

							// isMoving true means the object advances into nextX, nextY during
							// this step.
							if (isMoving)
							{
								// IF PRESENT TILE DOES NOT EXIST AT THIS POS, REPLACE WITH THIS TILE AT TARGET OBJECT POS
								if (!movingTile.m_positionSet)
								{
									// The object is taken off its old cell only when that cell
									// holds the object itself, so another tile sharing the cell is
									// left alone. A hovering object is also removed when the cell
									// holds a DIRECTION tile. In both cases RemoveTile is called
									// on the moving object.
									Tile presentTile = GetTile(movingTile.m_targetObject.X, movingTile.m_targetObject.Y);
									if (presentTile != null)
									{
										if (movingTile.m_status != MOVING_OBJECT_STATUS.ON_HOVER)
										{
											if (presentTile == movingTile.m_targetObject)
											{
												RemoveTile(movingTile.m_targetObject);
											}
										}
										else // IF HOVERING REMOVE EVERYTHING
										{
											if (presentTile.TileType == TILE_TYPE.DIRECTION || presentTile == movingTile.m_targetObject)
											{
												RemoveTile(movingTile.m_targetObject);
											}
										}
									}

									movingTile.SetGrid(nextX, nextY);
								}
								else
								{
									// m_positionSet is set when the object leaves a portal, and
									// that exit already set its grid. The grid moves to the next
									// cell only if the object is still off the board. The flag is
									// then cleared, so the following step takes the normal path.
									if (!GameUtils.IsTileWithinBoundary(movingTile.m_targetObject.X, movingTile.m_targetObject.Y))
									{
										movingTile.SetGrid(nextX, nextY);
									}
									movingTile.m_positionSet = false;
								}

								// IF TARGET OBJECT IS ALIEN, CHECK ALIEN POWER, ONLY TRIGGER ON DEFAULT / HOVER MOVING OBJECT STATUS
								if (movingTile.TargetTile.TileType == TILE_TYPE.ALIEN)
								{
									Alien alien = (Alien)movingTile.m_targetObject;
									if (alien.AlienPower != null && (movingTile.m_status == MOVING_OBJECT_STATUS.DEFAULT || movingTile.m_status == MOVING_OBJECT_STATUS.ON_HOVER))
									{
										alien.AlienPower.GetPowerSource().SetTargetGrid(nextX, nextY);
										m_powerManager.TriggerAlienPower(alien.AlienPower, TRIGGER_STATE.ON_MOVE);
									}
									if (!alien.IsClone)
									{
										CheckTrappersCollisionWithTile(alien, movingTile.m_status);
									}
								}

								// RESET BOUNCE STEP
								if (movingTile.m_bounceSteps > 0)
								{
									// m_bounceSteps is set to BounceCount + 1 when a bounce wall
									// is hit and drops by one per completed step. For example,
									// BounceCount 2 gives 3 steps. At zero, a tile recovered from
									// hover or an invisible alien checks its cell on arrival; any
									// other tile stops.
									movingTile.m_bounceSteps--;
									if (movingTile.m_bounceSteps == 0)
									{
										if (movingTile.m_status == MOVING_OBJECT_STATUS.ON_HOVER)
										{
											movingTile.RevertFromHover(true);
										}
										if (movingTile.m_justRecoveredFromHover)
										{
											movingTile.m_isEnd = 1;
										}
										else if (movingTile.TargetTile.TileType == TILE_TYPE.ALIEN)
										{
											Alien alien = (Alien)movingTile.m_targetObject;
											if (alien.IsInvisible)
											{
												movingTile.m_isEnd = 1;
											}
											else
											{
												movingTile.m_isEnd = 2;
											}
										}
										else
										{
											movingTile.m_isEnd = 2;
											Debug.LogWarning("Passthrough END 2");
										}
									}
								}
							}
							else if (movingTile.m_status != MOVING_OBJECT_STATUS.ON_HOVER && movingTile.m_status != MOVING_OBJECT_STATUS.ON_JUMP)
							{
								// The step is blocked. Unless m_dontStop is set, the tile ends its
								// move. Either way the start and target positions are reset from
								// the current transform to the object's own cell, so it slides
								// back into place.
								if (!movingTile.m_dontStop)
								{
									movingTile.m_isEnd = 2;
									movingTile.m_bounceSteps = 0;
								}
								// UPDATE TARGET POS
								movingTile.m_startPos = movingTile.m_targetObject.transform.localPosition;
								movingTile.m_targetPos = GameUtils.GetTilePosition(movingTile.m_targetObject.X, movingTile.m_targetObject.Y, movingTile.m_targetObject.Size);
								// DO SPECIAL COLLISIONS
								if (movingTile.m_targetObject.IsGameTile && movingTile.TargetTile.TileType == TILE_TYPE.ROCKET)
								{
									// A rocket always ends its move when blocked.
									movingTile.m_isEnd = 2;
									movingTile.m_bounceSteps = 0;
								}
								else if (!GameUtils.IsTileWithinBoundary(movingTile.TargetTile) && movingTile.m_status != MOVING_OBJECT_STATUS.ON_HOVER)
								{
									// An object off the board here gets SPECIAL_STATE, which sends
									// it to the teleport branch once its time reaches 0.6.
									movingTile.m_isEnd = 1;
									movingTile.m_state = MOVING_OBJECT_STATE.SPECIAL_STATE;
								}
								else
								{
									// A non-clone, or a clone with m_dontStop, checks its cell on
									// arrival if a tile sits in its own cell. Any other clone
									// stops.
									if (!movingTile.IsAlienClone || movingTile.m_dontStop)
									{
										Tile tileAtTarget = GetTile(movingTile.m_targetObject.Grid);

										if (tileAtTarget != null)
										{
											movingTile.m_isEnd = 1;
										}
									}
									else
									{
										movingTile.m_isEnd = 2;
									}
								}
								// m_dontStop lasts for a single blocked step.
								movingTile.m_dontStop = false;
							}
							else if (movingTile.m_status == MOVING_OBJECT_STATUS.ON_HOVER)
							{
								Debug.LogWarning(movingTile.m_targetObject.Grid);
							}

							// m_lastInteractedTile is only updated for 1x1 objects, so a larger
							// object passes on the last value stored.
							UpdateMimicTileList(movingTile, m_lastInteractedTile, nextX, nextY);
						}
						else // OUTSIDE BOUNDARY
						{
							// m_bounceWalls is indexed by direction and by position along that
							// side. Moving up or down uses the column X, and moving left or right
							// uses the row Y. For example, leaving (0,3) to the left reads
							// m_bounceWalls[LEFT, 3].
							int dir = (int)GameUtils.GetMoveDirection(movingTile.m_moveX, movingTile.m_moveY);

							int wallLength = movingTile.m_targetObject.X;
							if (dir == (int)DIRECTION.LEFT || dir == (int)DIRECTION.RIGHT)
							{
								wallLength = movingTile.m_targetObject.Y;
							}

							bool isMoving = true;

							// TRY BOUNCE OFF WALL 
							if (m_bounceWalls[dir, wallLength] != null)
							{
								// m_hitMonsterList is cleared whenever the object meets a wall on
								// its edge.
								m_hitMonsterList.Clear();

								WallBase hitWall = m_bounceWalls[dir, wallLength];
								if (hitWall.WallType == WALL_TYPE.BOUNCE)
								{
									WallBounce wallBounce = (WallBounce)hitWall;
									movingTile.m_justBounced = true;
									movingTile.SetGrid(wallBounce.GetGrid());
									movingTile.m_bounceSteps = wallBounce.BounceCount + 1;
									movingTile.m_moveX *= -1;
									movingTile.m_moveY *= -1;
									movingTile.UpdateMovingObjectFacing();

									wallBounce.SetIsBounceBoost(false);
									wallBounce.PlayBounceAnimation();
									AudioManager.Instance.PlaySoundEffect(Audio.TILE_BOUNCE);
								}
								else if (hitWall.WallType == WALL_TYPE.PORTAL)
								{
									WallPortal wallPortal = (WallPortal)hitWall;
									WallPortal linkedPortal = wallPortal.LinkedWallPortal;
									// CHECK IF CURRENT PORTAL FACING CONDITION IS FULFILLED
									if (!wallPortal.IsPortalUsed)
									{
										// GET PORTAL OUT DIRECTION
										linkedPortal.GetPortalOutDirection(out movingTile.m_moveX, out movingTile.m_moveY);

										// GET NEXT TILE GRID
										Vector2 nextGrid = linkedPortal.GetGrid();

										// REPLACE ORIGINAL TILE, IF PRESENT IN ARRAY LIST
										Tile originalTile = GetTile(movingTile.m_targetObject.X, movingTile.m_targetObject.Y);
										// The old cell is cleared only when it holds this object.
										if (originalTile != null && originalTile == movingTile.m_targetObject)
										{
											m_tiles[movingTile.m_targetObject.X, movingTile.m_targetObject.Y] = null;
										}

										movingTile.SetGrid(nextGrid);

										movingTile.m_targetObject.SetSpriteFacing(movingTile.m_moveX, movingTile.m_moveY);

										// POPPING OUT OF PORTAL BEHIND/INFRONT
										Vector2 moveTimePos = linkedPortal.transform.localPosition;
										// The object appears one tile length behind the linked
										// portal, against the out direction, and glides onto the
										// portal. With out direction (1,0), it starts at the
										// portal's x minus 31.16.
										float tileLength = 31.16f; // tile size
										moveTimePos.x -= movingTile.m_moveX * tileLength;
										moveTimePos.y -= movingTile.m_moveY* tileLength;
										movingTile.m_targetObject.transform.localPosition = moveTimePos;
										movingTile.m_startPos = moveTimePos;
										movingTile.m_targetPos = linkedPortal.transform.localPosition;
										movingTile.m_positionSet = true;

										// Both portals are marked used, and m_portalUsed keeps the
										// entry portal. Later steps call IncreasePortalTurn on it,
										// and it is destroyed when that call reports true.
										movingTile.m_portalUsed = wallPortal;
										wallPortal.SetIsPortalUsed(true);
										linkedPortal.SetIsPortalUsed(true);

										movingTile.m_targetObject.EnterPortal();

										// A thorned exit portal damages the real alien once and
										// then hides its thorn.
										if (linkedPortal.HasThorn && movingTile.TargetTile.TileType == TILE_TYPE.ALIEN)
										{
											Alien alien = (Alien)movingTile.TargetTile;
											if (!alien.IsClone)
											{
												alien.TakeDamage(linkedPortal.ThornDamage, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE, 0.15f);
												linkedPortal.SetThornVisible(false);
											}
										}
										AudioManager.Instance.PlaySoundEffect(Audio.TILE_PORTAL);
									}
									else
									{
										isMoving = false;
									}
								}

								// After a bounce or a portal, the real alien checks every card
								// passive with a HIT_WALL condition against the wall it hit.
								// Fulfilled passives are marked triggered and started together,
								// and thorn damage from the hit wall follows.
								if (isMoving && movingTile.TargetTile.TileType == TILE_TYPE.ALIEN)
								{
									Alien alien = (Alien)movingTile.TargetTile;
									if (!alien.IsClone)
									{
										// HIT ALIEN CONDITION
										List<CardPassive> stageOneTurnPassiveList = new List<CardPassive>();
										for (int j = 0; j < m_alien.CardPassiveList.Count; j++)
										{
											if (m_alien.CardPassiveList[j].m_hasCondition && m_alien.CardPassiveList[j].m_condition.m_conditionType == CONDITION_TYPE.HIT_WALL)
											{
												ConditionHitWall conditionHitWall = (ConditionHitWall)m_alien.CardPassiveList[j].m_condition;
												conditionHitWall.SetHitWallType(hitWall);
												if (conditionHitWall.IsConditionFulfilled())
												{
													stageOneTurnPassiveList.Add(m_alien.CardPassiveList[j]);
													m_alien.CardPassiveList[j].SetIsTriggered(true);
												}
											}
										}
										if (stageOneTurnPassiveList.Count > 0)
										{
											TriggerOneTurnCardPassiveList(stageOneTurnPassiveList);
										}

										// THORN DAMAGE
										if (hitWall.HasThorn)
										{
											alien.TakeDamage(hitWall.ThornDamage, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE, 0f);
											hitWall.SetThornVisible(false);
										}
									}
								}
							}
							else // STOP AT SIDE
							{
								// With no wall at this spot, the object stops at the board edge.
								isMoving = false;
							}

							// A blocked object turns around and heads back to its own cell, then
							// checks that cell on arrival. m_touchBoundary is used at the stop to
							// reverse the fill direction.
							if (!isMoving)
							{
								movingTile.m_isEnd = 1;
								movingTile.m_bounceSteps = 0;
								movingTile.m_touchBoundary = true;
								movingTile.m_moveX *= -1;
								movingTile.m_moveY *= -1;
								movingTile.RevertFromHover(true);
								movingTile.UpdateMovingObjectFacing();

								// UPDATE TARGET POS
								movingTile.m_startPos = movingTile.m_targetObject.transform.localPosition;
								movingTile.m_targetPos = GameUtils.GetTilePosition(movingTile.m_targetObject.X, movingTile.m_targetObject.Y, movingTile.m_targetObject.Size);
							}
						}
					}
				}
				// TELEPORT EFFECT
				else if (movingTile.m_state == MOVING_OBJECT_STATE.SPECIAL_STATE && movingTile.m_time >= 0.6f)
				{
					// The teleport is reached from SPECIAL_STATE once time is at least 0.6. The
					// wall at the object's grid is read as a WallPortal, and the object comes out
					// in front of the linked portal. The entry portal is destroyed afterwards.
					WallPortal targetPortal = (WallPortal)GetWall(movingTile.m_targetObject.X, movingTile.m_targetObject.Y);
					// GET OTHER WALL PORTAL
					WallPortal linkedPortal = targetPortal.LinkedWallPortal;

					// GET PORTAL OUT DIRECTION
					linkedPortal.GetPortalOutDirection(out movingTile.m_moveX, out movingTile.m_moveY);

					// GET NEXT TILE GRID
					movingTile.SetGrid(linkedPortal.GetFrontGrid());

					movingTile.m_targetObject.SetSpriteFacing(movingTile.m_moveX, movingTile.m_moveY);

					// POPPING OUT OF PORTAL BEHIND/INFRONT
					Vector2 moveTimePos = linkedPortal.transform.localPosition;
					float tileLength = 31.16f; // tile size
					moveTimePos.x -= movingTile.m_moveX * tileLength;
					moveTimePos.y -= movingTile.m_moveY * tileLength;
					movingTile.m_targetObject.transform.localPosition = moveTimePos;
					movingTile.m_startPos = moveTimePos;
					movingTile.m_targetPos = GameUtils.GetTilePosition(movingTile.m_targetObject);
					movingTile.m_positionSet = true;
					
					movingTile.m_state = MOVING_OBJECT_STATE.LAST_STATE;
					movingTile.TargetTile.EnterPortal();

					DestroyWallPortal(targetPortal);
					movingTile.m_portalUsed = null;
				}
				else if (movingTile.m_state == MOVING_OBJECT_STATE.STOP_STATE)
				{
					// In STOP_STATE time runs backward and the position is not updated.
					movingTile.m_time -= Time.deltaTime / movingTile.m_moveDuration;
				}
				else if (movingTile.m_time > 1f)
				{
					// The clamp matters because arrival below tests m_time == 1 exactly. On a
					// frame where a branch above ran instead, time can exceed 1 and is clamped on
					// the next frame.
					movingTile.m_time = 1f;
				}

				// UPDATE DURATION
				if (movingTile.m_state == MOVING_OBJECT_STATE.LAST_STATE && movingTile.m_startDuration != movingTile.m_targetDuration)
				{
					// m_moveIncrementTime ramps from 0 to 1 over 0.0744 s and blends
					// m_moveDuration from the start value to the target value. For example, after
					// 0.0372 s the duration is halfway between them. The ramp is reset on arrival.
					movingTile.m_moveIncrementTime += Time.deltaTime / 0.0744f;	// Jumping 0.0744 seconds
					if (movingTile.m_moveIncrementTime > 1f)
					{
						movingTile.m_moveIncrementTime = 1f;
					}
					movingTile.m_moveDuration = Mathf.Lerp(movingTile.m_startDuration, movingTile.m_targetDuration, movingTile.m_moveIncrementTime);
				}

				if (movingTile.m_state != MOVING_OBJECT_STATE.STOP_STATE)
				{
					// MOVE POSITIONS
					Vector2 pos = Vector2.Lerp(movingTile.m_startPos, movingTile.m_targetPos, movingTile.m_time);
					movingTile.m_targetObject.transform.localPosition = pos;

					if (movingTile.m_status != MOVING_OBJECT_STATUS.ON_HOVER && movingTile.m_status != MOVING_OBJECT_STATUS.ON_JUMP && movingTile.m_targetObject.IsGameTile)
					{
						// Sorting order is updated only for grounded game tiles, not for hovering
						// or jumping ones.
						UpdateTileSortingOrder(movingTile.TargetTile);
					}
				}

				// IF COMPLETELY REACH DESTINATION
				if (movingTile.m_time == 1f)
				{
					// On arrival the step restarts from the object's current position.
					movingTile.m_time = 0;
					movingTile.m_moveIncrementTime = 0;
					movingTile.m_state = MOVING_OBJECT_STATE.FIRST_STATE;

					// ON HIT OBJECT, MOVE TARGET TO NEXT TILE
					movingTile.m_startPos = movingTile.m_targetObject.transform.localPosition;

					if (movingTile.m_isEnd == 1)
					{
						// When checking on arrival, any other tile in the object's cell is
						// resolved first. If a tile is still there, the object carries on to the
						// next cell. If bounce steps remain, the check is cleared and the object
						// carries on. Otherwise it stops, and chained objects and clones are
						// marked 2 so their stop effects run this same frame.
						if (!movingTile.IsAlienClone && m_tiles[movingTile.m_targetObject.X, movingTile.m_targetObject.Y] != null && m_tiles[movingTile.m_targetObject.X, movingTile.m_targetObject.Y] != movingTile.m_targetObject)
						{
							ResolveTileCollision(movingTile, m_tiles[movingTile.m_targetObject.X, movingTile.m_targetObject.Y]);
						}

						if (!movingTile.IsAlienClone && m_tiles[movingTile.m_targetObject.X, movingTile.m_targetObject.Y] != null && m_tiles[movingTile.m_targetObject.X, movingTile.m_targetObject.Y] != movingTile.m_targetObject)
						{
							movingTile.m_targetPos = GameUtils.GetTilePosition(movingTile.m_targetObject.X + movingTile.m_moveX, movingTile.m_targetObject.Y + movingTile.m_moveY, movingTile.m_targetObject.Size);
						}
						else if (movingTile.m_bounceSteps != 0)
						{
							movingTile.m_isEnd = 0;
							movingTile.m_targetPos = GameUtils.GetTilePosition(movingTile.m_targetObject.X + movingTile.m_moveX, movingTile.m_targetObject.Y + movingTile.m_moveY, movingTile.m_targetObject.Size);
						}
						else
						{
							if (movingTile.m_status == MOVING_OBJECT_STATUS.ON_HULK_CHAIN || movingTile.IsAlienClone)
							{
								movingTile.m_isEnd = 2;
							}
							movingTile.StopMovingObject();
							movingTile.m_targetPos = GameUtils.GetTilePosition(movingTile.m_targetObject.X, movingTile.m_targetObject.Y, movingTile.m_targetObject.Size);
						}
					}
					else
					{
						// A dash that reaches the border in its facing direction ends there.
						if (movingTile.m_status == MOVING_OBJECT_STATUS.DASH && GameUtils.IsTileAtBorder(movingTile.m_targetObject.Grid, movingTile.m_targetObject.Facing, movingTile.m_targetObject.Size))
						{
							movingTile.m_isEnd = 2;
						}
						else
						{
							// Right after a bounce, a tile recovered from hover or an invisible
							// alien resolves the tile in its landing cell once, then clears
							// m_justBounced.
							if (movingTile.m_justBounced)
							{
								if (movingTile.m_justRecoveredFromHover)
								{
									if (GameUtils.IsTileWithinBoundary(movingTile.m_targetObject.X, movingTile.m_targetObject.Y))
									{
										ResolveTileCollision(movingTile, m_tiles[movingTile.m_targetObject.X, movingTile.m_targetObject.Y]);
									}
									movingTile.m_justBounced = false;
								}
								else if (movingTile.TargetTile.TileType == TILE_TYPE.ALIEN)
								{
									Alien alien = (Alien)movingTile.m_targetObject;
									if (alien.IsInvisible)
									{
										if (GameUtils.IsTileWithinBoundary(movingTile.m_targetObject.X, movingTile.m_targetObject.Y))
										{
											ResolveTileCollision(movingTile, m_tiles[movingTile.m_targetObject.X, movingTile.m_targetObject.Y]);
										}
										movingTile.m_justBounced = false;
									}
								}
							}

							movingTile.m_targetPos = GameUtils.GetTilePosition(movingTile.m_targetObject.X + movingTile.m_moveX, movingTile.m_targetObject.Y + movingTile.m_moveY, movingTile.m_targetObject.Size);
						}
					}
					// Marked 2 means the move is over, so its stop effects run for the object type
					// and then the entry is retired.
					if (movingTile.m_isEnd == 2)
					{
						// TOUCH TILE AFFECTS
						if (movingTile.TargetTile.TileState != TILE_STATE.DESTROYED)
						{
							if (movingTile.TargetTile.TileType == TILE_TYPE.ALIEN)
							{
								Alien alien = (Alien)movingTile.m_targetObject;
								if (!alien.IsClone)
								{
									// For the real alien, the fill direction is the last move,
									// reversed when it stopped at the board edge. A clone instead
									// fills (0,1), fades out and is destroyed after 0.2 s.
									m_fillX = movingTile.GetLastMoveX();
									m_fillY = movingTile.GetLastMoveY();
									if (movingTile.m_touchBoundary)
									{
										m_fillX *= -1;
										m_fillY *= -1;
									}
								}
								else
								{
									m_fillX = 0;
									m_fillY = 1;

									alien.SetTileState(TILE_STATE.TO_BE_DESTROYED);
									EffectManager.Instance.FadeOutSprite(alien.Sprite, false, 0, 0.2f);
									StartCoroutine(DestroyTileObjectCoroutine(alien, DESTROYED_EFFECT_TYPE.EFFECT, 0.2f));
								}
								// FOR ALPHA NUM POWER / ACTIVE POWER
								if (alien.AlienPower != null)
								{
									alien.AlienPower.GetPowerSource().SetTargetGrid(alien.Grid);
									m_powerManager.TriggerAlienPower(alien.AlienPower, TRIGGER_STATE.ON_STOP);
								}
							}
							else if (movingTile.TargetTile.TileType == TILE_TYPE.OBSTACLE)
							{
								BreakObstacle((TileObstacle)movingTile.m_targetObject);
							}
							else if (movingTile.TargetTile.TileType == TILE_TYPE.ROCKET)
							{
								TileRocket rocket = (TileRocket)movingTile.TargetTile;
								// A rocket's blast covers the union of both of its ranges. Each
								// tile in range is destroyed, except monsters and towers; an alien
								// in range damages m_alien instead. Cells with no tile, or with an
								// excluded tile, show the destroyed effect. The rocket itself is
								// destroyed afterwards.
								List<Vector2> affectedList = GetGridList(rocket.ExplosionRange, movingTile.TargetTile.Grid, movingTile.TargetTile.Grid, movingTile.TargetTile.Facing, true);
								if (rocket.ExplosionRange2 != null)
								{
									List<Vector2> affectedList2 = GetGridList(rocket.ExplosionRange2, movingTile.TargetTile.Grid, movingTile.TargetTile.Grid, movingTile.TargetTile.Facing, true);
									affectedList = GameUtils.CombineTwoGridLists(affectedList, affectedList2);
								}
								for (int j = 0; j < affectedList.Count; j++)
								{
									Tile tileAtRange = GetTile(affectedList[j]);
									if (tileAtRange != null && tileAtRange.TileType != TILE_TYPE.MONSTER && tileAtRange.TileType != TILE_TYPE.TOWER)
									{
										if (tileAtRange.TileType != TILE_TYPE.ALIEN)
										{
											DestroyTile(tileAtRange);
										}
										else
										{
											m_alien.TakeDamage(rocket.Damage, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE, 0f);
										}
									}
									else
									{
										EffectManager.Instance.ShowFX(FX.TILE_DESTROYED, GameUtils.GetTilePosition(affectedList[j]));
									}
								}
								DestroyTileObject(movingTile.TargetTile);
								AudioManager.Instance.PlaySoundEffect(Audio.POWER_METEOR_LANDED);
							}
						}
						else
						{
							// The target is already destroyed, so its stop effects are skipped.
							Debug.Log("ALIEN DEAD");
						}

						if (movingTile.m_status == MOVING_OBJECT_STATUS.ON_HOVER)
						{
							movingTile.RevertFromHover(true);
						}

						// RESET MOVING TILE
						movingTile.TargetTile.SetMovingEffects(false);

						movingTile.m_isEnd = 0;
						movingTile.m_targetObject.SetSpriteFacing(0, 0);
						m_hitMonsterList.Clear();
						Debug.Log("STOP");

						// FOR AVALANCHE TRAIL ANIMATION
						if (movingTile.TargetTile.TileType == TILE_TYPE.MONSTER)
						{
							TileMonster targetMonster = (TileMonster)movingTile.TargetTile;
							targetMonster.SetDashTrail(false, DIRECTION.TOTAL);
						}

						if (movingTile.TargetTile.TileState != TILE_STATE.DESTROYED && movingTile.TargetTile.TileState != TILE_STATE.TO_BE_DESTROYED)
						{
							PlaceTile(movingTile.TargetTile, movingTile.m_targetObject.X, movingTile.m_targetObject.Y);
						}

						movingTile.m_targetObject = null;
					}
				}
			}
		}
		// WALL POWER BOARD STATE
		else if (m_boardState == BOARD_STATE.WALL_POWER)
		{
			// WALL_POWER moves the daggers in m_movingObjectList. Each dagger runs DaggerState 0
			// (stepping forward), 1 (a hold), then 2 (returning to DefaultPosition), and is then
			// pooled.
			if (m_movingObjectList.Count == 0)
			{
				return;
			}

			// Loop Each Moving Tile
			for (int i = 0; i < m_movingObjectList.Count; i++)
			{
				MovingObject movingTile = m_movingObjectList[i];

				// UPDATE MOVING TILE TIME IF ITS NOT NULL
				movingTile.m_time += Time.deltaTime / movingTile.m_moveDuration;
				if (movingTile.m_time > 1)
				{
					movingTile.m_time = 1;
				}

				// MOVE TO NEXT TILE if NOT END
				if (movingTile.m_time >= 0.5f && movingTile.m_state == MOVING_OBJECT_STATE.FIRST_STATE)
				{
					int nextX = movingTile.m_targetObject.X + movingTile.m_moveX;
					int nextY = movingTile.m_targetObject.Y + movingTile.m_moveY;
					if (GameUtils.IsTileWithinBoundary(nextX, nextY) && m_tiles[nextX, nextY] != null)
					{
						if (m_tiles[nextX, nextY].TileType == TILE_TYPE.MONSTER)
						{
							Dagger dagger = (Dagger)movingTile.m_targetObject;
							TileMonster targetMonster = (TileMonster)m_tiles[nextX, nextY];
							if (!dagger.IsMonsterInHitList(targetMonster))
							{
								bool isDestroyed = m_monsterManager.ResolveMonsterBeingAttacked(targetMonster, dagger.Damage, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE);
								if (isDestroyed)
								{
									m_isWallDaggerRefillTiles = true;
									MonsterDestroyed(targetMonster);
								}
								dagger.AddMonsterToHitList(targetMonster);
							}
						}
						else if (m_tiles[nextX, nextY].TileType == TILE_TYPE.OBSTACLE)
						{
							BreakObstacle((TileObstacle)m_tiles[nextX, nextY], false);
						}
						else if (m_tiles[nextX, nextY].IsSealed)
						{
							m_tiles[nextX, nextY].SetIsSealed(false, true);
						}
					}
					movingTile.m_state = MOVING_OBJECT_STATE.LAST_STATE;
				}

				// MOVE POSITIONS
				Vector2 pos = Vector2.Lerp(movingTile.m_startPos, movingTile.m_targetPos, movingTile.m_time);
				movingTile.m_targetObject.transform.localPosition = pos;

				// IF COMPLETELY REACH DESTINATION, MOVE BACK TO SPAWN POS
				if (movingTile.m_time == 1)
				{
					Dagger dagger = (Dagger)movingTile.m_targetObject;
					if (dagger != null)
					{
						if (dagger.DaggerState == 0)
						{
							// In state 0 the dagger advances one cell. While steps remain, it aims
							// 1.5 cells further along the same line using fractional grid
							// coordinates.
							movingTile.m_targetObject.SetGrid(movingTile.m_targetObject.X + movingTile.m_moveX, movingTile.m_targetObject.Y + movingTile.m_moveY);
							dagger.Step();
							if (dagger.IsStepEnded == false)
							{
								movingTile.m_time = 0;
								movingTile.m_state = MOVING_OBJECT_STATE.FIRST_STATE;

								// ON HIT OBJECT, MOVE TARGET TO NEXT TILE
								movingTile.m_startPos = movingTile.m_targetObject.transform.localPosition;

								float targetX = movingTile.m_targetObject.X + movingTile.m_moveX * 1.5f;
								float targetY = movingTile.m_targetObject.Y + movingTile.m_moveY * 1.5f;
								movingTile.m_targetPos = GameUtils.GetTilePosition(targetX, targetY);
							}
							else // CHANGE DAGGER STATE AND MOVE
							{
								// Start and target become the same point, so for the next 0.5 s
								// the dagger holds still before returning.
								dagger.SetDaggerState(1);
								movingTile.m_time = 0;
								movingTile.m_startPos = movingTile.m_targetPos;
								movingTile.m_moveDuration = 0.5f;
							}
						}
						else if (dagger.DaggerState == 1)
						{
							// The return duration scales with the step count. For example, 6 steps
							// take 6 × 0.02 × 2.5 = 0.3 s, or 0.15 s when boosted.
							dagger.SetDaggerState(2);
							movingTile.m_time = 0;
							movingTile.m_startPos = movingTile.m_targetObject.transform.localPosition;
							movingTile.m_targetPos = dagger.DefaultPosition;
							if (!dagger.IsBoosted)
							{
								movingTile.m_moveDuration = dagger.TotalSteps * 0.02f * 2.5f;
							}
							else
							{
								movingTile.m_moveDuration = dagger.TotalSteps * 0.02f * 1.25f;
							}
						}
						else // dagger.DaggerState == 2
						{
							EffectManager.Instance.AddDaggerObjectToPool(dagger);

							// i is stepped back after the removal so the entry that shifts into
							// this index is not skipped.
							m_movingObjectList.Remove(movingTile); // Stop MovingObject
							i--;
						}
					}
					else
					{
						Debug.LogWarning("DAGGER IS NULL");
					}
				}
			}

			// Once every dagger is back, a kill triggers a refill unless one is already running.
			// Otherwise play returns to PLAYER.
			if (m_movingObjectList.Count == 0)
			{
				if (!m_isRefilling && m_isWallDaggerRefillTiles)
				{
					RefillAllTiles(0.5f);
				}
				else
				{
					SetBoardState(BOARD_STATE.PLAYER, false, true);
				}
			}
		}
		// POST PLAYER BOARD STATE
		else if (m_boardState == BOARD_STATE.POST_PLAYER)
		{
			// The board waits until no effect actions are running and no obstacle explosion chain
			// is active.
			if (EffectManager.Instance.RunningActions <= 0 && m_obstacleExplosionChain == 0)
			{
				SetBoardState(BOARD_STATE.TILE_FILLING, true, true);
			}
		}
		// TILE FILLING BOARD STATE
		else if (m_boardState == BOARD_STATE.TILE_FILLING)
		{
			// UPDATE TIMER
			m_time += Time.deltaTime / m_tileFillingDelay;
			if (m_time >= 1)
			{
				m_time = 0; // RESET TIME

				m_alien.m_trail.gameObject.SetActive(false);

				// After the fill delay, monsters attack only if the player moved; otherwise the
				// turn returns to the player. The drop type resets to all tiles either way.
				if (m_isPlayerMoved)
				{
					SetBoardState(BOARD_STATE.MONSTER_ATTACK, true, true);
				}
				else
				{
					SetBoardState(BOARD_STATE.PLAYER, false, true);
				}
				SetDropTileType(TILE_TYPE.ALL_TILES);
			}

			// m_fillingCount drops by one for every TILE_MOVE_DURATION that passes during filling.
			m_fillingTime += Time.deltaTime / TILE_MOVE_DURATION;
			if (m_fillingTime >= 1)
			{
				m_fillingCount--;
				m_fillingTime = 0;
			}

			UpdateTilesSortingOrder();
		}
		// MONSTER ATTACK BOARD STATE
		else if (m_boardState == BOARD_STATE.MONSTER_ATTACK)
		{
			// UPDATE TIMER
			m_time += Time.deltaTime / m_monsterAttackDelay;
			if (m_time >= 1f)
			{
				m_time = 0f; // RESET TIME

				// If the alien has died, the timer simply restarts and the state stays the same.
				if (!m_alien.IsDied)
				{
					m_activePowerMonsterList = m_monsterManager.GetActivePowerMonsters();
					SetBoardState(BOARD_STATE.MONSTER_ACTIVATE_POWER, true, true);
				}
			}
		}
		// MONSTER ACTIVATE POWER BOARD STATE
		else if (m_boardState == BOARD_STATE.MONSTER_ACTIVATE_POWER && m_isMonsterActionEnd) // is monster action completed
		{
			if (m_activePowerMonsterList.Count > 0)
			{
				// UPDATE TIMER
				m_time += Time.deltaTime / m_monsterPowerDelay;
				if (m_time >= 1f)
				{
					// Subtracting 1 instead of zeroing keeps the overflow, so the spacing between
					// powers stays even across frames.
					m_time--;
					if (!m_alien.IsDied)
					{
						NextActivePowerMonster();
					}
					else
					{
						GameOver(false, false);
					}
				}
			}
			else if (m_towerList.Count > 0 && m_towerAttackDelay > 0)
			{
				// UPDATE TIMER
				m_time += Time.deltaTime / m_towerAttackDelay;
				if (m_time >= 1f)
				{
					m_time--;
					if (!m_alien.IsDied)
					{
						SetBoardState(BOARD_STATE.MONSTER_ACTIVATE_POWER, true, true);
					}
					else
					{
						GameOver(false, false);
					}
				}
			}
			else
			{
				// With nothing left to act, the monster phase closes. A new turn starts only when
				// CheckNextWave returns true.
				m_time = 0f;
				m_isMonsterActionEnd = false;
				if (!m_alien.IsDied)
				{
					// ADD NEW MONSTER
					if (CheckNextWave())
					{
						NewTurn();
					}
				}
				else
				{
					GameOver(false, false);
				}
			}
		}
	}

	/// <summary>
	/// Precondition: the list must not be empty. Index Count − 1 would be −1 and RemoveAt would
	/// throw. Monsters are taken from the end of the list; each one fires only if its power is
	/// charged, is always removed, and the state is then re-entered.
	/// </summary>
	private void NextActivePowerMonster()
	{
		int i = m_activePowerMonsterList.Count - 1;
		if (m_activePowerMonsterList[i].IsActivePowerCharged)
		{
			m_activePowerMonsterList[i].ActivatingPower(false);
		}
		m_activePowerMonsterList.RemoveAt(i);
		SetBoardState(BOARD_STATE.MONSTER_ACTIVATE_POWER, true, true);
	}

	/// <summary>
	/// Returns the first tower in list order that is not activated, or null when every tower is
	/// activated or the list is empty.
	/// </summary>
	private TileTower GetNextRobotTower()
	{
		for (int i = 0; i < m_towerList.Count; i++)
		{
			if (!m_towerList[i].IsActivated)
			{
				return m_towerList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Clears the activated flag on every tower, so GetNextRobotTower can return each of them
	/// again.
	/// </summary>
	private void ResetRobotTowers()
	{
		for (int i = 0; i < m_towerList.Count; i++)
		{
			m_towerList[i].SetIsActivated(false);
		}
	}
}
