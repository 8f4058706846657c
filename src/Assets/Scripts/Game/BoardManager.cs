/*
 * Handles the board's reactions during play: chained obstacle explosions, delayed state changes,
 * alien revival, HP and mana updates, jump landings, and monster deaths with their heals, loot and
 * gold. It also handles monster attack results and highlights for power targets. Obstacle
 * explosions share two counters, m_obstacleExplosionChain and m_obstacleTotalExploded, which reset
 * together once every started blast has finished. Monster attack callbacks set
 * m_isMonsterActionEnd when their end flag is true. Power highlights come from two sprite pools
 * that are reused by active state. m_targetedTiles and m_targetedTweeners are parallel lists
 * filled while targeting and undone by ClearPowerHighlights(true).
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Parse;

public partial class BoardManager: MonoBehaviour
{
	
	/// <summary>
	/// Delegate signatures for board notifications; GameOverDelegate carries the win flag, and
	/// AlienDiedCallback passes false through GameOver.
	/// </summary>
	public delegate void CommonBoardManagerDelegate();
	public delegate void GameOverDelegate(bool win);	
	public delegate void BoardRefillDelegate(bool[] tileStates);
	public delegate void ShowTileInfoDelegate(Tile tile);
	public delegate void StateChangedDelegate(BOARD_STATE state);
	public delegate void NewWaveDelegate(int wave, bool isLastWave);
	public delegate void MonstersSpawnedDelegate(List<TileMonster> monsters);
	public delegate void NewTurnDelegate();
	
	/// <summary>
	/// If triggerExplosion is false or the obstacle is not an EXPLOSION type, control goes straight
	/// to destroying the tile and spawning a drop in its place. m_obstacleExplosionChain counts
	/// explosion runs started and m_obstacleTotalExploded counts runs finished. For example, three
	/// linked blasts take both counters to 3, and they then reset to 0 so the next independent
	/// chain starts clean.
	/// </summary>
	private IEnumerator BreakObstacleCoroutine(TileObstacle obstacle, bool triggerExplosion, bool isStoneExplosion)
	{
		if (triggerExplosion)
		{
			if (obstacle.ObstacleType == OBSTACLE_TYPE.EXPLOSION)
			{
				m_obstacleExplosionChain++;
				
				if (isStoneExplosion)
				{
					// The mark stops a stone explosion from handling the same obstacle twice; a
					// second arrival undoes its own chain increment and exits without destroying
					// or respawning anything.
					if (!obstacle.IsMarkByExplosion)
					{
						obstacle.SetIsMarkedbyExplosion(true);
						
						// Only blasts after the first one in a chain wait 0.2 seconds, which
						// staggers successive explosions instead of firing them in one frame.
						if (m_obstacleExplosionChain > 1)
						{
							yield return new WaitForSeconds(0.2f);
						}
					}
					else
					{
						m_obstacleExplosionChain--;
						yield break;
					}
				}
				
				// An obstacle that is already destroyed still counts as a finished run so the
				// counters can balance, but it is not broken, destroyed again or replaced.
				if (obstacle.TileState == TILE_STATE.DESTROYED)
				{
					m_obstacleTotalExploded++;
					
					if (m_obstacleExplosionChain == m_obstacleTotalExploded)
					{
						m_obstacleExplosionChain = 0;
						m_obstacleTotalExploded = 0;
					}
					
					yield break;
				}
				else
				{
					AudioManager.Instance.PlaySoundEffect(Audio.POWER_THUNDER);
					
					// The returned grids are used only to place the explosion effect.
					List<Vector2> targetGridList = BreakExplosionObstacle(obstacle);					
					EffectManager.Instance.ShowObstacleExplosion(targetGridList);
					m_obstacleTotalExploded++;
					
					if (m_obstacleExplosionChain == m_obstacleTotalExploded)
					{
						m_obstacleExplosionChain = 0;
						m_obstacleTotalExploded = 0;
					}
				}
			}
		}
		
		// The obstacle's cell is refilled at once with a tile drawn from the level's dropset,
		// using the obstacle's own X and Y.
		DestroyTile(obstacle, DESTROYED_EFFECT_TYPE.COLLECT);
		
		DropTile drop = m_levelManager.GetItemDropTileFromDropset();
		Tile extraTile = SpawnNewTile(obstacle.X, obstacle.Y, drop.TileType, -1);
		extraTile.InitTileProperties(this, drop.Tag, drop.TagBool);
	}
	
	/// <summary>
	/// A delay of zero or less applies the state in the coroutine's first step, with no wait.
	/// </summary>
	private IEnumerator SetBoardStateCoroutine(BOARD_STATE state, bool init, float delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		SetBoardState(state, init);
	}
	
	/// <summary>
	/// Feeding the revived HP and mana through the update callbacks refreshes the passive card
	/// checks, mimic monsters and crystal stealers just as a normal change would. A new turn starts
	/// only when CheckNextWave returns true.
	/// </summary>
	private IEnumerator ReviveAlienCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		SetIsOtherActionGoing(false);		
		m_alien.Revive();
		HPUpdatedCallback(m_alien.HP.m_min, false);
		ManaUpdatedCallback(m_alien.m_mana.m_min, false);
		bool hasNextWave = CheckNextWave();
		
		if (hasNextWave)
		{
			NewTurn();
		}
	}

	private void AlienDiedCallback()
	{
		// Alien death ends the game as a loss only during the MONSTER_ATTACK or
		// MONSTER_ACTIVATE_POWER states; in any other state the call does nothing.
		if (m_boardState != BOARD_STATE.GAME_END)
		{
			if (m_boardState == BOARD_STATE.MONSTER_ATTACK || m_boardState == BOARD_STATE.MONSTER_ACTIVATE_POWER)				
			{
				m_isMonsterActionEnd = false;
				
				// Every monster with an active power is switched off and the list is emptied
				// before GameOver(false) runs.
				for (int i = 0; i < m_activePowerMonsterList.Count; ++i)
				{
					m_activePowerMonsterList[i].ActivatingPower(false);
				}
				
				m_activePowerMonsterList.Clear();
				GameOver(false);
			}
		}
	}

	public void HPUpdatedCallback(int hp, bool recover)
	{
		CheckCardPassiveStatConditions();	
		
		// Only during MONSTER_ATTACK does an HP change trigger cleanup of dead monsters. If
		// CleanDeadMonsters returns true and no monsters remain, all tiles refill after 0.5
		// seconds.
		if (m_boardState == BOARD_STATE.MONSTER_ATTACK)
		{
			if (m_monsterManager.CleanDeadMonsters())
			{
				if (m_monsterManager.IsAllMonstersDestroyed)
				{
					RefillAllTiles(0.5f);
				}
			}
		}
	}

	public void ManaUpdatedCallback(int mana, bool recover)
	{
		// Mimic monsters are updated on every mana change; crystal stealers are updated only on
		// recovery, with the potion value truncated to an int.
		m_monsterManager.UpdateMimicMonsters(mana);
		
		if (recover)
		{
			m_monsterManager.UpdateCrystalStealer((int)Singleton<UserPlayer>.Instance.UnitStat.m_manaPotionValue);
		}
		
		CheckCardPassiveStatConditions();
	}

	public IEnumerator OnMovingTileJumpEndedCoroutine(float delay, Tweener tweener, MovingTile obj, Tile targetTile)
	{
		// After the delay, a jump tween that is still running is forced to its end so the tile
		// sits on the landing position before the grid changes.
		yield return new WaitForSeconds(delay);
		
		if (tweener.IsPlaying())
		{
			tweener.Complete(true);
		}
		
		Vector2 targetGrid = targetTile.Grid;
		// The tile at the landing grid is destroyed with no effect. The moving tile then takes its
		// grid, and its motion fields are set to a finished state where start and target are the
		// same point and time is 1.
		DestroyTileObject(targetTile, DESTROYED_EFFECT_TYPE.NONE);
		obj.SetGrid(targetGrid);
		obj.m_time = 1.0f;
		obj.m_isEnd = 1;
		obj.m_startPos = GameUtils.GetTilePosition(targetGrid);
		obj.m_targetPos = GameUtils.GetTilePosition(targetGrid);
		obj.m_state = MOVING_OBJECT_STATE.LAST_STATE;
		
		// A SQUARE range of 1 around the landing grid selects the landing cell and its neighbours,
		// and every monster found there is hit.
		RangeBasic range = new RangeBasic();
		range.m_rangeType = RANGE_TYPE.SQUARE;
		range.m_rangeValue = 1;				
		List<Vector2> gridList = GetGridList(range, targetGrid, targetGrid, DIRECTION.TOTAL, false);
		bool hit = false;		
		float moveDuration = 0.4f;
		
		for (int i = 0; i < gridList.Count; ++i)
		{
			Tile tile = GetTile(gridList[i]);
			
			if (tile != null && tile.TileType == TILE_TYPE.MONSTER)
			{
				hit = true;
				Vector2 diff = tile.Grid - targetGrid;
				tk2dSprite sprite = EffectManager.Instance.GetTileJumpHitSprite();
				// The hit sprite is rotated to face the monster. For a monster directly to the
				// right, diff is (1,0), atan2 gives 0 degrees and z becomes -90. Its target is
				// pushed past the monster along diff by three board widths.
				float rot = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
				Vector3 angles = Vector3.zero;
				angles.z = rot - 90f;
				sprite.transform.localEulerAngles = angles;
				Vector2 startPos = obj.m_targetObject.transform.localPosition;
				sprite.transform.localPosition = startPos;
				Vector2 moveTarget = tile.transform.localPosition;
				moveTarget += diff * GameUtils.BOARD_WIDTH * 3f;
				
				sprite.transform.DOLocalMove(moveTarget, moveDuration);
				// The fade timings are derived from the 0.4-second move: 0.28 and 0.24 seconds.
				EffectManager.Instance.FadeOutSprite(sprite, true, moveDuration * 0.7f, moveDuration * 0.6f);
				
				// Resolve monster being attacked				
				TileMonster monster = (TileMonster)tile;
				// Damage is the alien's Damage applied as an EFFECT with MELEE visuals; a kill
				// runs the full MonsterDestroyed path.
				bool monsterDied = m_monsterManager.ResolveMonsterBeingAttacked(monster, m_alien.Damage, m_alien, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE);
				
				if (monsterDied)
				{
					MonsterDestroyed(monster);
				}
			}
		}
		
		AudioManager.Instance.PlaySoundEffect(Audio.TILE_JUMP_LAND);
		EffectManager.Instance.ShowFX(FX.TILE_DESTROYED, GameUtils.GetTilePosition(targetGrid));
		
		// The camera shake is the default one on an empty landing and a stronger, fixed-parameter
		// shake when at least one monster was hit.
		if (!hit)
		{			
			EffectManager.Instance.ShakeCamera();
		}
		else
		{
			EffectManager.Instance.ShakeCamera(125f, 125, 0.22f);
		}
	}
	
	public IEnumerator OnRobotJumpEndedCoroutine(float delay, Tile targetTile, Vector2 targetGrid)
	{
		yield return new WaitForSeconds(delay);
		MoveToTargetTile(targetTile, targetGrid, false);
		
		// When the robot lands on a monster, that monster's remaining active power is triggered
		// after the move.
		if (targetTile.TileType == TILE_TYPE.MONSTER)
		{
			TileMonster monster = (TileMonster)targetTile;
			m_monsterManager.TriggerRemainingActivePower(monster.ActivePower);
		}
	}

	private void MonsterDestroyedCallback(TileMonster monster, bool destroyNow)
	{
		// When destroyNow is false the monster is only removed from its tile, with no reward, kill
		// count or effects.
		if (destroyNow)
		{
			// Slow motion plays for the last monster of the last wave.
			if (m_monsterManager.IsAllMonstersDestroyed && m_levelManager.IsLastWave())
			{
				GameUtils.BeginSlowMo(0.18f, 0.05f);
			}
			
			// Kill steal HP
			List<CardPassive> passives = m_alien.FindCardPassives(CARD_PASSIVE_TYPE.KILL_STEAL_HP);
			
			if (passives.Count > 0)
			{
				int totalValue;
				bool percent;
				CardPassive.CalculateTotalValues(passives, out totalValue, out percent);
				
				if (totalValue > 0)
				{
					if (percent)
					{
						// A percent total is applied to the alien's MaxHealth and rounded up. For
						// example, 7 percent of 250 is 17.5, which heals 18.
						totalValue = Mathf.CeilToInt(m_alien.MaxHealth * (totalValue / 100f));
					}
					
					m_alien.Heal(totalValue, true);
				}
			}
			
			if (monster.EquipmentSprite != null)
			{
				EffectManager.Instance.AddEffectObjectToPool(monster.EquipmentSprite, false);
				monster.SetEquipmentSprite(null);
			}
			
			monster.SetDashTrail(false, DIRECTION.TOTAL);
			
			// Give loot drops
			if (Singleton<GameSession>.Instance.GetHasRewards())
			{
				List<LootData> lootList = GetLootDataListFromLoopSet(monster.Loot);					
				
				if (lootList != null && lootList.Count > 0)
				{
					// Each loot entry is processed Value times, and each unit is collected and
					// flown to the UI separately.
					for (int i = 0; i < lootList.Count; ++i)
					{					
						LootData loot = lootList[i];
							
						for (int j = 0; j < loot.m_lootItem.Value; ++j)
						{
							int lootTag = loot.m_lootItem.Tag;
							
							switch (loot.m_lootItem.ItemType)
							{
							case SHOP_ITEM_TYPE.SMALL_SPARK:
								
								// A spark's colour is random in 0 to 4 unless the loot names a
								// specific type. When the session fixes a spark colour, that
								// colour overrides even a specific tag.
								if (Singleton<GameSession>.Instance.GetFixedColorSpark() == POWER_CARD_COLOR.TOTAL)
								{							
									if (!loot.m_lootItem.GetIsSpecificType())
									{
										lootTag = UnityEngine.Random.Range(0, 5);								
									}
								}
								else
								{
									lootTag = (int)Singleton<GameSession>.Instance.GetFixedColorSpark();
								}
							
								Singleton<GameSession>.Instance.CollectSmallSpark((POWER_CARD_COLOR)lootTag);
								break;
								
							case SHOP_ITEM_TYPE.BIG_SPARK:
								
								if (Singleton<GameSession>.Instance.GetFixedColorSpark() == POWER_CARD_COLOR.TOTAL)
								{							
									if (!loot.m_lootItem.GetIsSpecificType())
									{
										lootTag = UnityEngine.Random.Range(0, 5);								
									}
								}
								else
								{
									lootTag = (int)Singleton<GameSession>.Instance.GetFixedColorSpark();
								}
							
								Singleton<GameSession>.Instance.CollectBigSpark((POWER_CARD_COLOR)lootTag);
								break;
								
							case SHOP_ITEM_TYPE.SUPREME_SPARK:
								// Supreme sparks ignore the session's fixed colour; a non-specific
								// one picks a random type from 0 to 6.
								if (!loot.m_lootItem.GetIsSpecificType())
								{
									lootTag = UnityEngine.Random.Range(0, 7);								
								}
									
								Singleton<GameSession>.Instance.CollectSupremeSpark((SUPREME_SPARK_TYPE)lootTag);
								break;
								
							default:
								Debug.LogWarning("Loot " + loot.m_lootItem.ItemType + " not implemented yet!");
								break;
							}
							
							COLLECTIBLE_TYPE collectileType = GameUtils.GetCollectibleByItemType(loot.m_lootItem.ItemType);
							
							EffectManager.Instance.FlyCollectibleToUI(monster.transform.localPosition, GetUITargetPos(collectileType), collectileType, lootTag, 1
								, 80f, 150f);
						}
					}
				}
			}

            // Gold is halved and rounded up when the session has no rewards, then raised by the
            // alien's extra coin rate, again rounded up. For example, 15 becomes 8, and a 20
            // percent rate adds ceil(1.6) = 2 for a total of 10. The final value is also added to
            // the combo.
            int goldValue = Global.LootCollectionData.GetMonsterGoldValue(monster.MonsterType, m_levelManager.GetBaseGoldValue());

            if (!Singleton<GameSession>.Instance.GetHasRewards())
            {
                goldValue = Mathf.CeilToInt((float)goldValue * 0.5f);
            }

            goldValue += Mathf.CeilToInt((float)goldValue * (m_alien.GetExtraCoinRate(monster) / 100f));
            Singleton<GameSession>.Instance.CollectGold(goldValue);
			
			EffectManager.Instance.FlyCollectibleToUI(monster.transform.localPosition, GetUITargetPos(COLLECTIBLE_TYPE.BIG_GOLD), COLLECTIBLE_TYPE.MEDIUM_GOLD, 0, 1
				, 80f, 150f);
			
			// A monster counts as a trapper only if it has a passive power and that power's type
			// is TRAPPER.
			bool trapperMonster = monster.PassivePower != null && monster.PassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.TRAPPER;
			
			if (trapperMonster)
			{
				RemoveTrapperMonster(monster);
			}
			
			if (monster.IsDeadShock)
			{
				m_powerManager.ActivateDeadShock(monster);
			}
			
			// The crystal-disable state is recomputed from the whole monster list after each
			// death. Crystals are re-enabled once no listed monster has a DISABLE_CRYSTAL passive.
			bool disableCrystalActive = false;
			
			for (int i = 0; i < m_monsterManager.MonsterList.Count; ++i)
			{
				if (m_monsterManager.MonsterList[i].PassivePower != null
					&& m_monsterManager.MonsterList[i].PassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.DISABLE_CRYSTAL)
				{
					disableCrystalActive = true;
				}
			}
			
			StartCoroutine(SetCrystalsDisabledCoroutine(disableCrystalActive));
			DestroyTile(monster, DESTROYED_EFFECT_TYPE.DESTROY);
			Singleton<GameSession>.Instance.AddMonsterKill(monster.MonsterType);
			Singleton<GameSession>.Instance.AddCombo(goldValue);
		}
		else
		{
			RemoveMonsterFromTile(monster);
		}
	}

	private void MonstersRemoveCallback(List<TileMonster> monsterList)
	{
		// Each monster goes through the full destruction path, then the caller's list is emptied.
		for (int i = 0; i < monsterList.Count; ++i)
		{
			MonsterDestroyed(monsterList[i]);			
		}
		
		monsterList.Clear();
	}
	
	private void MonsterAttackMonsterCallback(TileMonster attacker, TileMonster receiver, bool end)
	{
		// Resolve monster being attacked
		if (receiver != null)
		{
			receiver.TakeDamage(attacker.Damage, attacker, DAMAGE_TYPE.WEAPON, DAMAGE_EFFECT_TYPE.WEAPON);
			
			if (receiver.IsDied)
			{
				MonsterDestroyed(receiver);
			}
		}
		
		if (end)
		{
			m_isMonsterActionEnd = true;
		}
	}
	
	private void MonsterAttackAlienCallback(TileMonster monster, Alien alien, bool end)
	{
		// The alien takes damage only from a non-null monster with positive Damage. The end flag
		// is set even when no damage is dealt.
		if (monster != null && monster.Damage > 0)
		{
			m_alien.TakeDamage(monster.Damage, monster, DAMAGE_TYPE.WEAPON, DAMAGE_EFFECT_TYPE.WEAPON);
		}
		
		if (end)
		{
			m_isMonsterActionEnd = true;
		}
	}

	public void HidePowerSelection()
	{
		m_alien.SetPowerSelectEffectVisible(false);
	}
	
	public PowerTarget ShowPowerHighlights(Power power, bool animated)
	{
		// The target returned by the power manager is also handed back to the caller; highlights
		// for each selection type are drawn from the shared pools.
		PowerTarget target = m_powerManager.GetPowerTarget(power);
		Tile tile;
		
		switch (target.m_type)
		{
		case POWER_SELECTION_TYPE.ALIEN_ONLY:
			m_alien.SetPowerSelectEffectVisible(true);
			break;
			
		case POWER_SELECTION_TYPE.DROP_FILL_ONLY:
			break;
			
		case POWER_SELECTION_TYPE.ENTIRE:
			break;
			
		case POWER_SELECTION_TYPE.ENTIRE_WITH_SPECIFIC:
			
			// Looping tweens are added to the targeted lists only when animated is true, so
			// ClearPowerHighlights(true) has nothing to undo otherwise.
			if (animated)
			{
				for (int i = 0; i < target.m_gridList.Count; ++i)
				{
					TargetSelectedTile(m_tiles[(int)target.m_gridList[i].x, (int)target.m_gridList[i].y]);
				}
			}
			
			break;
			
		case POWER_SELECTION_TYPE.SINGLE_AREA_SPECIFIC:
			
			List<Tile> list = new List<Tile>();
			
			for (int i = 0; i < target.m_allGrids.Count; ++i)
			{
				tile = GetTile(target.m_allGrids[i]);
				
				// A tile wider than one cell covers several grids but gets one big highlight; the
				// list makes sure it is drawn once.
				if (tile != null && tile.Size.x > 1f)
				{
					if (list.IndexOf(tile) < 0)
					{
						tk2dSprite effect = GetTileHighlight();
						effect.SetSprite("HL_pwr_ready_big");
						effect.transform.localPosition = tile.transform.localPosition;
						list.Add(tile);
					}
				}
				else
				{
					tk2dSprite effect = GetTileHighlight();
					effect.transform.localPosition = GameUtils.GetTilePosition(target.m_allGrids[i]);
				}
			}
			
			List<Tile> list2 = new List<Tile>();
			
			for (int i = 0; i < target.m_gridList.Count; ++i)
			{	
				tile = GetTile(target.m_gridList[i]);
				
				// Target grids of the same large tile are also drawn once.
				if (list2.IndexOf(tile) >= 0)
				{
					continue;
				}
				
				tk2dSprite effect = GetTargetHighlight();
				
				if (tile.Size.x > 1f)
				{
					effect.SetSprite("HL_pwr_target_big");
				}
				
				effect.transform.localPosition = tile.transform.localPosition;
				list2.Add(tile);
			}
			
			break;
			
		case POWER_SELECTION_TYPE.SINGLE_SPECIFIC_TARGET:
			
			for (int i = 0; i < target.m_allGrids.Count; ++i)
			{
				tile = GetTile(target.m_allGrids[i]);
				tk2dSprite effect = GetTargetHighlight();
				
				if (tile.Size.x > 1f)
				{
					effect.SetSprite("HL_pwr_target_big");
				}
				
				effect.transform.localPosition = tile.transform.localPosition;
			}
			
			for (int i = 0; i < target.m_gridList.Count; ++i)
			{	
				tile = GetTile(target.m_gridList[i]);
				tk2dSprite effect = GetTileHighlight();
				
				if (tile.Size.x > 1f)
				{
					effect.SetSprite("HL_pwr_ready_big");
				}
				
				effect.transform.localPosition = tile.transform.localPosition;
			}
			
			break;
			
		case POWER_SELECTION_TYPE.SINGLE_WITH_RANDOM:
			
			if (animated)
			{
				for (int i = 0; i < target.m_gridList.Count; ++i)
				{					
					TargetRandomTile(m_tiles[(int)target.m_gridList[i].x, (int)target.m_gridList[i].y]);
				}
			}
			
			break;
			
		case POWER_SELECTION_TYPE.WALL_ONLY:
			
			m_wallHighlight.gameObject.SetActive(true);
			
			break;
		}
		
		// The board highlight is shown for every selection type except WALL_ONLY, or whenever the
		// wall highlight is already active.
		if (!m_wallHighlight.activeSelf)
		{
			m_boardHighlight.gameObject.SetActive(true);
		}
		
		return target;
	}
	
	public void ClearPowerHighlights(bool destroyAll)
	{
		m_wallHighlight.SetActive(false);
		m_boardHighlight.SetActive(false);
		
		// One loop covers both pools by running to the longer list's length and checking each
		// index. Target highlights are paused so their looping scale tween stops while hidden.
		int maxObjCount = Mathf.Max(m_targetHighlights.Count, m_tileHighlights.Count);
		
		for (int i = 0; i < maxObjCount; ++i)
		{
			if (i < m_targetHighlights.Count)
			{
				m_targetHighlights[i].transform.DOPause();
				m_targetHighlights[i].gameObject.SetActive(false);
			}
		
			if (i < m_tileHighlights.Count)
			{
				m_tileHighlights[i].gameObject.SetActive(false);
			}
		}
		
		if (destroyAll)
		{
			// m_targetedTweeners and m_targetedTiles are parallel lists, so index i of one matches
			// index i of the other. Each tile is returned to scale 1 and alpha 1 after its tween
			// is killed.
			for (int i = 0; i < m_targetedTweeners.Count; ++i)
			{
				m_targetedTweeners[i].Kill(false);
				m_targetedTiles[i].transform.localScale = Vector3.one;
				DG.Tweening.DOTween.Kill(m_targetedTiles[i].Sprite.color);
				Color color = m_targetedTiles[i].Sprite.color;
				color.a = 1.0f;
				m_targetedTiles[i].Sprite.color = color;
			}
			
			m_targetedTweeners.Clear();
			m_targetedTiles.Clear();
		}
	}
	
	/// <summary>
	/// Grids covered by a multi-cell tile collapse to that tile's Grid, once. For example, a 2x2
	/// tile at (3,3) reduces its four grids to (3,3). Single-cell or empty grids are copied as
	/// given, duplicates included.
	/// </summary>
	private List<Vector2> GetFilteredGridList(List<Vector2> gridList)
	{
		List<Vector2> list = new List<Vector2>();
		
		for (int i = 0; i < gridList.Count; ++i)
		{
			Tile tile = GetTile(gridList[i]);
			
			if (tile != null && tile.Size.x > 1)
			{
				Vector2 grid = tile.Grid;
				
				if (list.IndexOf(grid) < 0)
				{
					list.Add(grid);
				}
			}
			else
			{
				list.Add(gridList[i]);
			}
		}
		
		return list;
	}
	
	/// <summary>
	/// The first inactive pooled highlight is reactivated and reset to the small sprite. A new
	/// instance is created under the tile root only when all pooled highlights are in use.
	/// </summary>
	private tk2dSprite GetTileHighlight()
	{
		for (int i = 0; i < m_tileHighlights.Count; ++i)
		{
			if (!m_tileHighlights[i].gameObject.activeSelf)
			{
				m_tileHighlights[i].gameObject.SetActive(true);
				m_tileHighlights[i].SetSprite("HL_pwr_ready");
				return m_tileHighlights[i];
			}
		}
		
		GameObject go = (GameObject)Instantiate(m_powerHighlightPrefab, Vector3.zero, Quaternion.identity);
		go.transform.parent = m_tileRoot;
		tk2dSprite sprite = go.GetComponent<tk2dSprite>();
		m_tileHighlights.Add(sprite);
		return sprite;
	}
	
	private tk2dSprite GetTargetHighlight()
	{
		for (int i = 0; i < m_targetHighlights.Count; ++i)
		{
			if (!m_targetHighlights[i].gameObject.activeSelf)
			{
				m_targetHighlights[i].transform.DOPlay();
				m_targetHighlights[i].gameObject.SetActive(true);
				m_targetHighlights[i].SetSprite("HL_pwr_target");
				return m_targetHighlights[i];
			}
		}
		
		GameObject go = (GameObject)Instantiate(m_powerTargetPrefab, Vector3.zero, Quaternion.identity);
		go.transform.parent = m_tileRoot;
		
		// The scale tween is not auto-killed, so it can be paused when the highlight is hidden and
		// replayed when it is reused. It loops forever as a 0.2-second yoyo to 0.8 scale.
		go.transform.DOScale(0.8f, 0.2f).SetAutoKill(false).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
		go.transform.DOPause();
		
		tk2dSprite sprite = go.GetComponent<tk2dSprite>();
		m_targetHighlights.Add(sprite);
		return GetTargetHighlight();
	}
	
	private void TargetSelectedTile(Tile tile)
	{
		float duration = 0.4f;
		float maxScale = 1.2f;
		Vector3 maxVec = new Vector3(maxScale, maxScale, maxScale);
		// The tile pulses between its scale and 1.2 forever; the tweener is stored with the tile
		// so it can be killed and the scale restored.
		Tweener tweener = tile.transform.DOScale(maxVec, duration).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
		m_targetedTiles.Add(tile);
		m_targetedTweeners.Add(tweener);
	}
	
	private void TargetRandomTile(Tile tile)
	{
		float duration = 0.4f;		
		Color color = tile.Sprite.color;
		color.a = 0.65f;
		// Alpha yoyos between its current value and 0.65 every 0.4 seconds;
		// ClearPowerHighlights(true) restores alpha to 1.
		Tweener tweener = DOTween.To(delegate {return tile.Sprite.color;}, delegate(Color x) {tile.Sprite.color = x;}, color, duration).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
		m_targetedTiles.Add(tile);
		m_targetedTweeners.Add(tweener);
	}
	
	private void OnAlienFinishReverted()
	{
		
	}
	
	private void OnTileFinishMovedOut(Tile tile)
	{		
		// Monsters that move out keep their objects; every other tile type is destroyed without an
		// effect.
		if (tile.TileType != TILE_TYPE.MONSTER)
		{
			DestroyTileObject(tile, DESTROYED_EFFECT_TYPE.NONE);
		}
	}
	
	private void OnTileFinishMoved(Tile tile)
	{
		// DIRECTION.TOTAL is passed as the facing once a move ends.
		tile.SetSpriteFacing(DIRECTION.TOTAL);
	}
	
	private void OnTileCollected(Tile tile)
	{
		// A collected tile is destroyed with the COLLECT effect.
		DestroyTileObject(tile, DESTROYED_EFFECT_TYPE.COLLECT);
	}
}
