/*
 * Runs the special powers that units use on the match-three board: it picks the grids a power
 * would affect, plays the power's effects and sounds, changes tiles and monsters, and then reports
 * that the power has finished. A caller first wires in the board, monster and weapon managers
 * through SetReferences. It can then ask GetPowerTarget for a preview and later call
 * ActivatePower, which starts one coroutine per power type. Each activation coroutine reads the
 * target back through power.GetPowerTarget(), works through its steps with timed waits, and ends
 * by starting PowerActivatedCoroutine. That coroutine raises PowerActivatedCallback after an
 * optional delay, so listeners learn when the power is done rather than when it began.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerManager : MonoBehaviour {

	/// <summary>
	/// Turn count handed to status effects that last for a limited time; most robot and shell
	/// effects use it, while the alien FROZEN power passes 2 directly.
	/// </summary>
	private const int EFFECT_DURATION = 1;
	/// <summary>
	/// Duration passed for the DEAD_SHOCK status so that the effect has no turn limit; the later
	/// chain damage is run by ActivateDeadShock.
	/// </summary>
	private const int PERMANENT_DURATION = -1;

	/// <summary>
	/// Set only through SetReferences; nearly every target and activation method reads it, so
	/// SetReferences must run before any power is previewed or activated.
	/// </summary>
	private BoardManager m_boardManager;
	private MonsterManager m_monsterManager;
	private WeaponManager m_weaponManager;

	/// <summary>
	/// Signature of the completion event; listeners receive the same Power instance that was
	/// activated.
	/// </summary>
	public delegate void PowerManagerDelegate(Power power);
	/// <summary>
	/// Raised once per activation from PowerActivatedCoroutine, after that power's post-delay, and
	/// not when ActivatePower returns.
	/// </summary>
	public event PowerManagerDelegate PowerActivatedCallback;

	// initialization
	//----------------------------------------------
	void Awake () {
	}
	
	/// <summary>
	/// Stores the three collaborating managers. Nothing else in this class assigns them, so calling
	/// any target or activation method before this leaves them null.
	/// </summary>
	public void SetReferences (BoardManager board, MonsterManager monster,
	                           WeaponManager weapon) {
		m_boardManager = board;
		m_monsterManager = monster;
		m_weaponManager = weapon;
	}

	// activate power
	//----------------------------------------------
	public void ActivatePower(Power power) {
		// ActivatePower returns at once; the chosen coroutine keeps running over later frames, and
		// the caller learns it is finished only through PowerActivatedCallback. A type with no
		// case here starts nothing, so no callback is raised for it.
		switch (power.m_powerAtt.m_powerType) {
		case POWER_ATT_TYPE.ALIEN_POWER:
			StartCoroutine (ActivateAlienPower (power));
			break;
		case POWER_ATT_TYPE.ALIEN_SHELL:
			StartCoroutine(ActivateAlienShellPower(power));
			break;
		case POWER_ATT_TYPE.BOARD_POWER:
			StartCoroutine(ActivateBoardPower(power));
			break;
		case POWER_ATT_TYPE.MODIFICATION_POWER:
			StartCoroutine(ActivateModificationPower(power));
			break;
		case POWER_ATT_TYPE.REINFORCEMENT_POWER:
			StartCoroutine(ActivateReinforcementPower(power));
			break;
		case POWER_ATT_TYPE.ROBOT_POWER:
			StartCoroutine(ActivateRobotPower(power));
			break;
		case POWER_ATT_TYPE.TRANSFORMATION_POWER:
			StartCoroutine(ActivateTransformationPower(power));
			break;
		case POWER_ATT_TYPE.WALL_POWER:
			StartCoroutine (ActivateWallPower (power));
			break;
		}
	}

	// target selection
	//----------------------------------------------
	public PowerTarget GetPowerTarget(Power power) {
		// Board, modification, robot and transformation powers have their own selection logic.
		// Every other type keeps this default target, which has no selected grids of its own.
		PowerTarget target = new PowerTarget();	
		switch (power.m_powerAtt.m_powerType) {
		case POWER_ATT_TYPE.BOARD_POWER:
			target = GetBoardPowerTarget(power);
			break;
		case POWER_ATT_TYPE.MODIFICATION_POWER:
			target = GetModificationPowerTarget(power);
			break;
		case POWER_ATT_TYPE.ROBOT_POWER:
			target = GetRobotPowerTarget(power);
			break;
		case POWER_ATT_TYPE.TRANSFORMATION_POWER:
			target = GetTransformationPowerTarget(power);
			break;
		}
		// The selection type from the attribute is copied onto the result for every power type,
		// including those that kept the default target.
		target.m_type = power.m_powerAtt.m_selectionType;
		return target;
	}
	
	/// <summary>
	/// True only for a non-null BOARD_POWER whose board type is DEJAVU. The cast is safe because
	/// the type check runs first.
	/// </summary>
	public bool IsPowerDejavu(Power power) {
		if (power != null&& power.m_powerAtt.m_powerType == POWER_ATT_TYPE.BOARD_POWER) {
			BoardPowerAtt att = (BoardPowerAtt)power.m_powerAtt;
			return (att.m_boardType == BOARD_POWER_TYPE.DEJAVU);
		}
		return false;
	}
	
	/// <summary>
	/// Builds the board power's target in two parts. m_allGrids holds every grid in the power's
	/// range, and m_gridList holds only the grids that pass the filter for this board type.
	/// </summary>
	private PowerTarget GetBoardPowerTarget(Power power) {
		BoardPowerAtt att = (BoardPowerAtt)power.m_powerAtt;
		PowerTarget target = new PowerTarget();
		List<Vector2> gridList = new List<Vector2>();
		// Only COLLECT, DESTROY and REVEAL use a range. DEJAVU, FOUR_RIDERS and SHUFFLE keep the
		// empty list, so their m_allGrids ends up empty.
		if (att.m_boardType == BOARD_POWER_TYPE.COLLECT || att.m_boardType == BOARD_POWER_TYPE.DESTROY
		    || att.m_boardType == BOARD_POWER_TYPE.REVEAL) {
			gridList = m_boardManager.GetGridList(att.m_range, power.GetTargetGrid(), power.GetUser().Grid,
		                              power.GetUser().Facing, att.m_range.m_includeSelf);
		}
		
		switch (att.m_boardType) {
		case BOARD_POWER_TYPE.COLLECT:
			for (int i = 0; i < gridList.Count; ++i) {
				Tile tile = m_boardManager.GetTile(gridList[i]);
				// COLLECT keeps a grid only when its tile matches the configured tile type and
				// reports itself as transformable.
				if (tile != null && tile.TileType == att.m_tileType
				    && tile.IsTransformable) {
					target.m_gridList.Add(gridList[i]);
				}
			}
			break;
		case BOARD_POWER_TYPE.DEJAVU:
			break;
		case BOARD_POWER_TYPE.DESTROY:
			// Records monsters that have already been added, so a monster whose tile turns up at
			// several grids in the range is targeted only at the first of them.
			List<TileMonster> monsterList = new List<TileMonster>();
			for (int i = 0; i < gridList.Count; ++i) {
				bool hitTarget = false;
				Tile tile = m_boardManager.GetTile(gridList[i]);
				if (tile != null) {
					// ALL_TILES matches every tile except the alien and monsters. Any other tile
					// type must match exactly.
					if (att.m_tileType == TILE_TYPE.ALL_TILES) {
						if (tile.TileType != TILE_TYPE.ALIEN && tile.TileType != TILE_TYPE.MONSTER) {
							hitTarget = true;
						}
					} else if (tile.TileType == att.m_tileType) {
						hitTarget = true;
					}
					// Monsters are added on their own rule, and only when the power affects HP and
					// its stat targets MONSTER users. They can be added even when the tile-type
					// test above failed.
					if (tile.TileType == TILE_TYPE.MONSTER && att.m_affectHP
					    && att.m_unitStatValue.m_targetUser == USER_TYPE.MONSTER) {
						TileMonster MonsterTile = (TileMonster)tile;
						if (monsterList.IndexOf(MonsterTile) < 0) {
							hitTarget = true;
							monsterList.Add(MonsterTile);
						}
					}
				}
				if (hitTarget) {
					target.m_gridList.Add(gridList[i]);
				}
			}
			break;
		case BOARD_POWER_TYPE.FOUR_RIDERS:
			break;
		case BOARD_POWER_TYPE.REVEAL:
			for (int i = 0; i < gridList.Count; ++i) {
				Tile tile = m_boardManager.GetTile(gridList[i]);
				if (tile != null && tile.TileType == att.m_tileType) {
					target.m_gridList.Add(gridList[i]);
				}
			}
			break;
		case BOARD_POWER_TYPE.SHUFFLE:
			break;
		}
		// m_allGrids keeps the full range, including grids that were filtered out.
		// ActivateBoardPower uses it to drop meteor effects on every grid in range.
		target.m_allGrids = gridList;
		return target;
	}
	
	/// <summary>
	/// Targets only transformable tiles of the attribute's tile type that are still in their basic
	/// form: GENERAL potions or NORMAL weapons. Any other tile type selects nothing.
	/// </summary>
	private PowerTarget GetModificationPowerTarget(Power power) {
		ModifyPowerAtt att = (ModifyPowerAtt)power.m_powerAtt;
		PowerTarget target = new PowerTarget();
		List<Vector2> gridList = m_boardManager.GetGridList (att.m_range, power.GetTargetGrid(), power.GetUser().Grid,
		                              power.GetUser().Facing, att.m_range.m_includeSelf);
		// For random ranges, the count of tiles to pick is handed on to the target. The actual
		// random pick happens later, in ActivateModificationPower.
		if (att.m_range.m_isRandom) {
			target.m_randomCount = att.m_range.m_randomRange;
		}
		for (int i = 0; i < gridList.Count; ++i) {
			Tile tile = m_boardManager.GetTile(gridList[i]);
			if (tile != null && tile.TileType == att.m_tileType && tile.IsTransformable) {
				if (att.m_tileType == TILE_TYPE.POTION) {
					TilePotion potion = (TilePotion)tile;
					if (potion.PotionType == POTION_TYPE.GENERAL) {
						target.m_gridList.Add(gridList[i]);
					}
				} else if (att.m_tileType == TILE_TYPE.WEAPON) {
					TileWeapon weapon = (TileWeapon)tile;
					if (weapon.WeaponType == WEAPON_TYPE.NORMAL) {
						target.m_gridList.Add(gridList[i]);
					}
				}
			}
		}
		target.m_allGrids = gridList;
		return target;
	}
	
	/// <summary>
	/// Robot powers target monsters, not a range of grids. m_allGrids lists every selectable
	/// monster's grid, as the set of grids the player may choose from.
	/// </summary>
	private PowerTarget GetRobotPowerTarget(Power power) {
		RobotPowerAtt att = (RobotPowerAtt)power.m_powerAtt;
		PowerTarget target = new PowerTarget();
		for (int i = 0; i < m_monsterManager.MonsterList.Count; i++) {
			if(m_monsterManager.MonsterList[i].IsSelectable) {
				target.m_allGrids.Add(m_monsterManager.MonsterList[i].Grid);
			}
		}
		// A single-specific-target power keeps only the chosen grid, and only if it holds a
		// selectable monster that is in MonsterList. Every other selection type takes all
		// selectable monsters.
		if (att.m_selectionType == POWER_SELECTION_TYPE.SINGLE_SPECIFIC_TARGET) {
			Tile tile = m_boardManager.GetTile(power.GetTargetGrid());
			if (tile != null && tile.TileType == TILE_TYPE.MONSTER) {
				TileMonster monster = (TileMonster)tile;
				if (monster.IsSelectable && m_monsterManager.MonsterList.IndexOf(monster) >= 0) {
					target.m_gridList.Add(tile.Grid);
				}
			}
		} else {
			for (int i = 0; i < m_monsterManager.MonsterList.Count; i++) {
				if(m_monsterManager.MonsterList[i].IsSelectable) {
					target.m_gridList.Add(m_monsterManager.MonsterList[i].Grid);
				}
			}
		}
		return target;
	}
	
	/// <summary>
	/// Same range-and-filter shape as GetModificationPowerTarget, but the filter uses the source
	/// type m_fromType and does not check a potion or weapon subtype.
	/// </summary>
	private PowerTarget GetTransformationPowerTarget(Power power) {
		TransformPowerAtt att = (TransformPowerAtt)power.m_powerAtt;
		PowerTarget target = new PowerTarget();
		List<Vector2> gridList = m_boardManager.GetGridList(att.m_range, power.GetTargetGrid(), power.GetUser().Grid,
		                              power.GetUser().Facing, att.m_range.m_includeSelf);
		if (att.m_range.m_isRandom) {
			target.m_randomCount = att.m_range.m_randomRange;
		}
		for (int i = 0; i < gridList.Count; ++i) {
			Tile tile = m_boardManager.GetTile(gridList[i]);
			if (tile != null && tile.IsTransformable) {
				// With ALL_TILES as the source, any transformable tile except the alien and
				// monsters qualifies.
				if (att.m_fromType == TILE_TYPE.ALL_TILES) {
					if (tile.TileType != TILE_TYPE.ALIEN && tile.TileType != TILE_TYPE.MONSTER) {
						target.m_gridList.Add(gridList[i]);
					}
				} else if (tile.TileType == att.m_fromType) {
					target.m_gridList.Add(gridList[i]);
				}
			}
		}
		target.m_allGrids = gridList;
		return target;
	}

	// activate power
	//----------------------------------------------

	private IEnumerator ActivateBoardPower(Power power) {
		// Delay before the completion callback fires. A case that sets needRefill also passes this
		// same delay to RefillAllTiles.
		float powerDelay = 0.0f;
		bool needRefill = false;
		BoardPowerAtt att = (BoardPowerAtt)power.m_powerAtt;
		// Reads the target back from the Power, not from GetPowerTarget here, so it acts on
		// whatever target was stored on the power before activation.
		PowerTarget target = power.GetPowerTarget();
		switch (att.m_boardType) {
		case BOARD_POWER_TYPE.COLLECT:
			// Collects tiles one at a time with a 0.06 s pause between them. For example, 10
			// targets take about 0.6 s before the refill and the 0.5 s callback delay.
			for (int i = 0; i < target.m_gridList.Count; ++i) {
				m_boardManager.CollectTile (target.m_gridList[i], false);
				yield return new WaitForSeconds(0.06f);
			}
			needRefill = true;
			powerDelay = 0.5f;
			break;
		case BOARD_POWER_TYPE.DEJAVU:
			// This variable is declared inside the DEJAVU case, but switch sections share one
			// scope, so the SHUFFLE case assigns and reuses it.
			float duration = 0.4f;
			EffectManager.Instance.ShowFX (FX.SHUFFLE, Vector2.zero, 0.0f, false);
			AudioManager.Instance.PlaySoundEffect(Audio.POWER_DEJAVU);
			yield return new WaitForSeconds(duration);
			// Waits for the board to finish restoring its last recorded state, and only then goes
			// on to the completion callback.
			yield return StartCoroutine (m_boardManager.RevertToLastRecordedBoard ());
			break;
		case BOARD_POWER_TYPE.DESTROY:
			// Each FX branch sets its own wait, so the effect can play before tiles are destroyed.
			// With an FX that none of the branches handle, the wait stays 0 and destruction is
			// immediate.
			float fxDelay = 0.0f;
			if (att.GetFX() == FX.FIRE_METEOR) {
				fxDelay = 0.4f;
				for (int i = 0; i < target.m_allGrids.Count; ++i) {
					Vector2 pos = target.m_allGrids[i];
					// Each meteor starts 2 grids across and 6 grids up from the tile it hits, and
					// falls onto that tile. For example, grid (3,1) gets a meteor from (5,7).
					pos += new Vector2(2.0f, 6.0f);
					Vector2 from = GameUtils.GetTilePosition(pos);
					Vector2 to = GameUtils.GetTilePosition(target.m_allGrids[i]);
					EffectManager.Instance.ShowFX(att.GetFX(), from, to, fxDelay, 0.0f, true);
				}
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_METEOR_FALLING);
			} else if (att.GetFX() == FX.SELF_EXPLOSION) {
				fxDelay = 0.5f;
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_METEOR_LANDED);
				EffectManager.Instance.ShowFX (FX.SELF_EXPLOSION, power.GetUser().transform.localPosition, 0.0f, true);
				// When the stat targets USER, the self explosion damages the alien, using a value
				// computed from the alien's own stats.
				if (att.m_affectHP && att.m_unitStatValue.m_targetUser == USER_TYPE.USER) {
					int value = GetValueByUnitStat(att.m_unitStatValue, m_boardManager.Alien, null);
					m_boardManager.Alien.TakeDamage(value, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.NONE, 0.0f);
				}
			} else if (att.GetFX() == FX.DESTROY_ALL_STONES) {
				fxDelay = 0.8f;
				for (int i = 0; i < target.m_gridList.Count; ++i) {
					Tile tile = m_boardManager.GetTile(target.m_gridList[i]);
					// This loop only plays effects; stones are destroyed in the shared loop below.
					// It reads TileType straight away, so every grid in m_gridList must still hold
					// a tile.
					if (tile.TileType == TILE_TYPE.OBSTACLE) {
						EffectManager.Instance.ShowFX (att.GetFX (), tile.transform.localPosition, 0.0f, true);
					}
				}
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_DESTROY_STONES);
			}
			if (fxDelay > 0.0f) {
				yield return new WaitForSeconds(fxDelay);
			}

			// Each monster is damaged at most once, even if several target grids point to it. It
			// must also still be in MonsterList, so monsters removed during the power are skipped.
			List<TileMonster> monsterHitList = new List<TileMonster>();
			for (int i = 0; i < target.m_gridList.Count; ++i) {
				Tile tile = m_boardManager.GetTile (target.m_gridList [i]);
				if (tile.TileType != TILE_TYPE.MONSTER) {
					m_boardManager.DestroyTile(tile, DESTROYED_EFFECT_TYPE.DESTROY);
				} else {
					TileMonster monster = (TileMonster)tile;
					if (m_monsterManager.MonsterList.IndexOf(monster) >= 0 && monsterHitList.IndexOf(monster) < 0) {
						int value = GetValueByUnitStat(att.m_unitStatValue, 
						                               m_boardManager.Alien, null);
						m_monsterManager.ResolveMonsterBeingAttacked(
							monster, value, null, DAMAGE_TYPE.EFFECT);					
						monsterHitList.Add(monster);
					}
				}
			}
			if (att.GetFX() == FX.FIRE_METEOR || att.GetFX() == FX.SELF_EXPLOSION) {
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_METEOR_LANDED);
			} else {
				AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.TILE_DESTROYED_1, 3));
			}
			EffectManager.Instance.ShakeCamera();
			// With a USER-targeted stat, every monster in the list returned by GetMonsterListCopy
			// is hit after the tile destruction, using a value computed from the alien.
			if (att.m_affectHP && att.m_unitStatValue.m_targetUser == USER_TYPE.USER) {
				List<TileMonster> monsters = m_monsterManager.GetMonsterListCopy();
				for (int i = 0; i < monsters.Count; ++i) {
					TileMonster monster = monsters[i];
					int value = GetValueByUnitStat(att.m_unitStatValue, 
					                               m_boardManager.Alien, null);
					m_monsterManager.ResolveMonsterBeingAttacked(monster, value, null, DAMAGE_TYPE.EFFECT);
				}
			}
			// Dead monsters are removed before the refill, so the refill can take their freed
			// grids into account.
			m_monsterManager.CleanDeadMonsters();
			needRefill = true;
			powerDelay = 0.5f;
			break;
		case BOARD_POWER_TYPE.FOUR_RIDERS:
			m_boardManager.SummonFourRiders();
			break;
		case BOARD_POWER_TYPE.REVEAL:
			for (int i = 0; i < target.m_gridList.Count; ++i) {
				Tile tile = m_boardManager.GetTile (target.m_gridList[i]);
				// Each target flashes and shows the reveal effect at once. All of them then wait
				// one shared second before any obstacle breaks.
				tk2dSprite revealFlash = EffectManager.Instance.GetTileTransformFlash ();
				revealFlash.transform.localPosition = tile.transform.localPosition;
				EffectManager.Instance.FlashSprite (revealFlash);
				EffectManager.Instance.ShowFX (FX.REVEAL_STONE, tile.transform.localPosition, 0.0f, true);
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_REVEAL_STONES);
			}
			yield return new WaitForSeconds(1.0f);
			for (int i = 0; i < target.m_gridList.Count; ++i) {
				Tile tile = m_boardManager.GetTile (target.m_gridList[i]);
				// The cast to TileObstacle depends on the REVEAL filter having selected obstacle
				// tiles, which means att.m_tileType must name obstacles for this power.
				m_boardManager.BreakObstacle((TileObstacle)tile, false);
			}
			break;
		case BOARD_POWER_TYPE.SHUFFLE:
			// Reuses the duration variable declared in the DEJAVU case; the effect plays for 0.4 s
			// before the shuffle begins.
			duration = 0.4f;
			EffectManager.Instance.ShowFX (FX.SHUFFLE, Vector2.zero, 0.0f, false);		
			AudioManager.Instance.PlaySoundEffect(Audio.POWER_SHUFFLE);
			yield return new WaitForSeconds(duration);
			m_boardManager.ShuffleBoard (true, 1.0f);
			powerDelay = 1.0f;
			break;
		}
		// Only COLLECT and DESTROY set needRefill. The callback coroutine is started right after,
		// so the listener's wait and the refill's delay both use powerDelay.
		if (needRefill) {
			m_boardManager.RefillAllTiles(powerDelay);
		}
		StartCoroutine(PowerActivatedCoroutine(power, powerDelay));
	}
	
	private IEnumerator ActivateModificationPower (Power power) {
		ModifyPowerAtt att = (ModifyPowerAtt)power.m_powerAtt;
		PowerTarget target = power.GetPowerTarget();
		List<Vector2> newList = new List<Vector2>();
		// A random range picks distinct grids at random from the candidates until it has
		// m_randomRange of them. The 1000-iteration cap ends the loop when fewer distinct
		// candidates exist, for example asking for 5 out of 3 candidates.
		if (att.m_range.m_isRandom) {
			int count = 0;
			while (newList.Count < att.m_range.m_randomRange && target.m_gridList.Count > 0) {
				count++;
				if(count>1000){
					Debug.LogWarning("Infinite loop occured!");
					break;
				}
				int randomIndex = Random.Range(0, target.m_gridList.Count);
				if (!GameUtils.IsGridInGridList(target.m_gridList[randomIndex], newList)) {
					newList.Add(target.m_gridList[randomIndex]);
				}
			}
		} else {
			// Without a random range, every candidate is used. newList then refers to the same
			// List object as target.m_gridList.
			newList = target.m_gridList;
		}
		
		// One value drives the fade-out delay of the visual overlay, the wait before tiles change
		// type and the callback delay, so the change happens as the overlay fades.
		float powerDelay = 0.3f;
		if (newList.Count > 0) {
			bool modified = false;
			for (int i = 0; i < newList.Count; ++i) {
				Tile tile = m_boardManager.GetTile(newList[i]);
				tk2dSprite effect = null;
				if (att.m_tileType == TILE_TYPE.POTION) {
					modified = true;
					if (att.m_potionType != POTION_TYPE.ULTIMATE) {
						effect = EffectManager.Instance.GetEffectSprite ("eft_potion_power");
					} else {
						effect = EffectManager.Instance.GetEffectSprite ("eft_potionmax_power");
					}
				} else if (att.m_tileType == TILE_TYPE.WEAPON) {
					modified = true;
					effect = EffectManager.Instance.GetEffectSprite ("eft_pod_power");
				}
				if (effect != null) {
					effect.transform.localPosition = tile.transform.localPosition;
					EffectManager.Instance.FadeInSprite(effect, false, 0.0f, 0.2f);
					EffectManager.Instance.FadeOutSprite(effect, true, powerDelay, 0.2f);
				}
			}
			// Tile types change only after the wait, and only when at least one potion or weapon
			// overlay was set up. For other tile types nothing changes, and the callback still
			// fires.
			if (modified) {
				yield return new WaitForSeconds (powerDelay);
				for (int i = 0; i < newList.Count; ++i) {
					Tile tile = m_boardManager.GetTile (newList [i]);
					if (att.m_tileType == TILE_TYPE.POTION) {
						TilePotion potion = (TilePotion)tile;
						potion.SetPotionType (att.m_potionType, att.m_value);
					} else if (att.m_tileType == TILE_TYPE.WEAPON) {
						TileWeapon weapon = (TileWeapon)tile;
						// POISON weapons get a type value of 0 and carry the power's value as
						// their second value. Every other weapon type takes the value directly.
						if(att.m_weaponType != WEAPON_TYPE.POISON) {
							weapon.SetWeaponType(att.m_weaponType, att.m_value);
						} else {
							weapon.SetWeaponType(att.m_weaponType, 0);
							weapon.SetWeaponSecondValue(att.m_value);
						}
					}
				}
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_TRANSFORM);
			}
		}
		StartCoroutine(PowerActivatedCoroutine(power, powerDelay));
		yield return null;
	}

	/// <summary>
	/// Applies transformation powers. A random range re-filters candidates while picking; a portal
	/// target spawns one portal pair, and every other target type rewrites each chosen tile.
	/// </summary>
	private IEnumerator ActivateTransformationPower (Power power) {
		TransformPowerAtt att = (TransformPowerAtt)power.m_powerAtt;
		PowerTarget target = power.GetPowerTarget();
		List<Vector2> newList = new List<Vector2>();
		if (att.m_range.m_isRandom) {
			int count = 0;
			while (newList.Count < att.m_range.m_randomRange && target.m_gridList.Count > 0) {
				count++;
				if(count>1000){
					Debug.LogWarning("Infinite loop occured!");
					break;
				}
				int randomIndex = Random.Range(0, target.m_gridList.Count);
				Tile tile = m_boardManager.GetTile(target.m_gridList[randomIndex]);
				// Random picks repeat the source-type filter and also skip existing portals when
				// the target type is PORTAL. Candidates rejected here can never be added, so the
				// 1000-iteration cap can be reached.
				if (!GameUtils.IsGridInGridList(target.m_gridList[randomIndex], newList)) {
					if (att.m_fromType == TILE_TYPE.ALL_TILES) {
						if (tile.TileType != TILE_TYPE.ALIEN && tile.TileType != TILE_TYPE.MONSTER) {
							if (att.m_toType == TILE_TYPE.PORTAL) {
								if(tile.TileType != TILE_TYPE.PORTAL) {
									newList.Add(target.m_gridList[randomIndex]);
								}
							} else {
								newList.Add(target.m_gridList[randomIndex]);
							}
						}
					} else if (tile.TileType == att.m_fromType) {
						newList.Add(target.m_gridList[randomIndex]);
					}
				}
			}
		} else {
			newList = target.m_gridList;
		}
		
		float powerDelay = 0.6f;
		if (att.m_toType != TILE_TYPE.PORTAL) {
			// Random.Range with int bounds excludes the upper bound, so an ALL_TILES
			// transformation allows 0, 1 or 2 crystals in total across this activation.
			int newCrystalCount = Random.Range(0, 3);
			int crystalCount = 0;
			for (int i = 0; i < newList.Count; ++i) {
				Tile tile = m_boardManager.GetTile(newList[i]);
				if (att.m_toType != TILE_TYPE.ALL_TILES) {
					// A fixed target type changes each tile through the board's coroutine after
					// powerDelay, passing the tag and the morphing flag.
					StartCoroutine(m_boardManager.ModifyTileCoroutine(tile.Grid, att.m_toType, att.m_tag, powerDelay, att.m_isMorphing));
				} else {
					TILE_TYPE toType = TILE_TYPE.WEAPON;
					// Rerolls random tile types until it gets a non-crystal, or a crystal while
					// crystals are still allowed. For example, with newCrystalCount 1 the first
					// crystal is kept and any later crystal roll is rerolled.
					while (true) {
						toType = GameUtils.GetRandomTileType();
						if (toType != TILE_TYPE.CRYSTAL) {
							break;
						} else if (crystalCount < newCrystalCount) {
							crystalCount++;
							break;
						}
					}
					EffectManager.Instance.ShowFX(FX.ALCHEMIST, tile.transform.localPosition, 0.0f, true);
					m_boardManager.ModifyTile(tile.Grid, toType, -1);
				}
			}
		} else {
			// A portal transformation uses only the first two chosen grids, and only when the
			// board still has room for another pair. Having fewer than two grids spawns nothing.
			if (m_boardManager.IsAvailablePortalPair()) {
				if (newList.Count >= 2) {
					StartCoroutine(m_boardManager.SpawnPortalCoroutine(newList[0], newList[1], powerDelay));
				}
			} else {
				Debug.LogWarning("Reach MAX Portal Count on board!");
			}
		}
		// The sound depends only on the target type and plays even when the transformation changed
		// nothing.
		Audio sfx = Audio.POWER_TRANSFORM;
		switch (att.m_toType) {
		case TILE_TYPE.DIRECTION:
			sfx = Audio.POWER_TRANSFORM_ARROW;
			break;
		case TILE_TYPE.OBSTACLE:
			sfx = Audio.POWER_TRANSFORM_STONE;
			break;
		case TILE_TYPE.PORTAL:
			sfx = Audio.POWER_TRANSFORM_PORTAL;
			break;
		}
		AudioManager.Instance.PlaySoundEffect(sfx);
		StartCoroutine(PowerActivatedCoroutine(power, powerDelay));
		yield return null;
	}

	/// <summary>
	/// Applies robot powers to the monsters found at the target grids. The callback waits 0.5 s
	/// only when a damaging case killed monsters and a refill was started.
	/// </summary>
	private IEnumerator ActivateRobotPower (Power power) {
		float powerDelay = 0.0f;
		bool needRefill = false;
		RobotPowerAtt att = (RobotPowerAtt)power.m_powerAtt;
		List<TileMonster> monsterList = new List<TileMonster>();
		PowerTarget target = power.GetPowerTarget();
		// Grids that no longer hold a monster are skipped, so a monster that died or moved since
		// targeting is left out.
		for (int i = 0; i < target.m_gridList.Count; ++i) {
			Tile tile = m_boardManager.GetTile(target.m_gridList[i]);
			if (tile != null && tile.TileType == TILE_TYPE.MONSTER) {
				monsterList.Add((TileMonster)tile);
			}
		}
		if (monsterList.Count > 0) {
			switch (att.m_robotType) {
			case ROBOT_POWER_TYPE.CONFUSE:			
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_DISTRUPTOR);
				float duration = 1.0f;
				for (int i = 0; i < monsterList.Count; ++i) {
					EffectManager.Instance.RotateInOutSprite(monsterList[i].transform.localPosition, duration);
				}
				yield return new WaitForSeconds(duration);
				for (int i = 0; i < monsterList.Count; ++i) {
					// Bosses resist confusion, freezing and stun. They show a resist label instead
					// of receiving the status.
					if (monsterList[i].MonsterType != MONSTER_TYPE.BOSS) {
						StatusEffect effect = new StatusEffect(STATUS_EFFECT_TYPE.CONFUSE, EFFECT_DURATION);
						effect.SetOwner(att);
						monsterList[i].AddStatusEffect(effect);
					} else {
						EffectManager.Instance.ShowResistLabel(monsterList[i].transform.localPosition, 0.0f);
					}
				}				
				break;
			case ROBOT_POWER_TYPE.DEAD_SHOCK:
				duration = 0.2f;
				for (int i = 0; i < monsterList.Count; ++i) {
					// DEAD_SHOCK is applied to bosses too. ActivateDeadShock later recovers this
					// att through the effect's Owner, so SetOwner here is required.
					StatusEffect effect = new StatusEffect(STATUS_EFFECT_TYPE.DEAD_SHOCK, PERMANENT_DURATION);
					effect.SetOwner(att);
					monsterList[i].AddStatusEffect(effect);
				}
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_QUANTUM);
				yield return new WaitForSeconds(duration);
				break;
			case ROBOT_POWER_TYPE.FREEZE:
				for (int i = 0; i < monsterList.Count; ++i) {
					EffectManager.Instance.ShowFX (FX.ICE_FROST, monsterList[i].transform.localPosition, 0.0f, true);
					if (monsterList[i].MonsterType != MONSTER_TYPE.BOSS) {
						StatusEffect effect = new StatusEffect(STATUS_EFFECT_TYPE.FREEZE, EFFECT_DURATION);
						effect.SetOwner(att);
						monsterList[i].AddStatusEffect(effect);
					} else {
						EffectManager.Instance.ShowResistLabel(monsterList[i].transform.localPosition, 0.0f);
					}
				}
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_FROST);
				break;
			case ROBOT_POWER_TYPE.ROBOT_LINKED:
				RobotLinkController.Instance.LinkRobots (monsterList);
				for (int i = 0; i < monsterList.Count; ++i) {
					StatusEffect effect = new StatusEffect(STATUS_EFFECT_TYPE.ROBOT_LINKED, EFFECT_DURATION);
					effect.SetOwner(att);
					monsterList[i].AddStatusEffect(effect);
				}
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_SYNC);
				break;
			case ROBOT_POWER_TYPE.STUN:
				float longestDuration = 0.0f;
				for (int i = 0; i < monsterList.Count; ++i) {
					float totalDuration = 0.6f;
					float topPosition = 650.0f;
					// Stunners drop from y 650. A monster at y 400 is 250 away, which is no more
					// than 325, so its drop takes 0.3 s; at y 100 the distance is 550 and the drop
					// takes 0.6 s. The wait below uses the longest drop.
					float distance = topPosition - monsterList[i].transform.localPosition.y;
					if (distance <= topPosition * 0.5f){
						totalDuration *= 0.5f;
					}
					longestDuration = Mathf.Max(longestDuration, totalDuration);
					EffectManager.Instance.DropStunnerObject (topPosition, monsterList[i].transform.localPosition, totalDuration);
				}
				yield return new WaitForSeconds(longestDuration);

				for (int i = 0; i < monsterList.Count; ++i) {
					int value = GetValueByUnitStat(att.m_unitStatValue, 
					                               m_boardManager.Alien, monsterList[i]);
					// Stun damage is applied to bosses as well; only the STUN status is resisted.
					m_monsterManager.ResolveMonsterBeingAttacked(monsterList[i], value, 
					                                            null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE);
					if (monsterList[i].MonsterType != MONSTER_TYPE.BOSS) {
						StatusEffect effect = new StatusEffect(STATUS_EFFECT_TYPE.STUN, EFFECT_DURATION);
						effect.SetOwner(att);
						monsterList[i].AddStatusEffect(effect);
					} else {
						EffectManager.Instance.ShowResistLabel(monsterList[i].transform.localPosition, 0.2f);
					}
				}
				EffectManager.Instance.ShakeCamera();
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_STUN);
				// CleanDeadMonsters returns whether a refill is needed, so the refill and the 0.5
				// s callback delay happen only in that case.
				needRefill = m_monsterManager.CleanDeadMonsters();
				break;
			case ROBOT_POWER_TYPE.TARGET_BY_WEAPON:
				duration = 0.38f;
				// Only the first monster in the list is aimed at and marked as the weapon target,
				// even if several were selected.
				EffectManager.Instance.LaunchRobotAim(monsterList[0].transform.localPosition, duration);
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_CONCENTRATOR);
				EffectManager.Instance.ShowFX (FX.HIT_SHIELD, monsterList[0].transform.localPosition, 0.1f, true);
				yield return new WaitForSeconds(duration);
				m_monsterManager.SetWeaponTargetMonster(monsterList[0]);
				break;
			case ROBOT_POWER_TYPE.DAMAGE_REDUCTION:
				for (int i = 0; i < monsterList.Count; ++i) {
					// Lowers each monster's damage by m_percentage of its base damage, rounded up.
					// For example, base 10 at 25 gives -ceil(2.5) = -3.
					int value = -Mathf.CeilToInt((float)monsterList[i].BaseDamage * att.m_percentage / 100);
					StatusEffect effect = new StatusEffect(STATUS_EFFECT_TYPE.DAMAGE_MODIFIER, EFFECT_DURATION, value);
					effect.SetOwner(att);
					monsterList[i].AddStatusEffect(effect);
					Vector3 pos = monsterList[i].transform.localPosition;
					pos.y += 50.0f;
					EffectManager.Instance.ShowFX(FX.REDUCE_DAMAGE, pos, 0.0f, true);
				}
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_ENFEEBLE);
				break;
			case ROBOT_POWER_TYPE.DEAL_DAMAGE:
				for (int i = 0; i < monsterList.Count; ++i) {
					EffectManager.Instance.ShowFX (att.GetFX(), monsterList[i].transform.localPosition, 0.0f, true);
					int value = GetValueByUnitStat(att.m_unitStatValue, 
					                               m_boardManager.Alien, monsterList[i]);
					// THUNDER_STRIKE hits count as electric damage and also add thunder sound and
					// a camera shake. Every other FX counts as melee.
					DAMAGE_EFFECT_TYPE fx = DAMAGE_EFFECT_TYPE.MELEE;
					if (att.GetFX() == FX.THUNDER_STRIKE) {
						fx = DAMAGE_EFFECT_TYPE.ELECTRIC;
					}
					m_monsterManager.ResolveMonsterBeingAttacked(monsterList[i], value, 
					                                            null, DAMAGE_TYPE.EFFECT, fx);					
				}
				if(att.GetFX() == FX.THUNDER_STRIKE) {
					AudioManager.Instance.PlaySoundEffect(Audio.POWER_THUNDER);
					EffectManager.Instance.ShakeCamera();
				}
				needRefill = m_monsterManager.CleanDeadMonsters();
				break;
			}
			
		}
		if (needRefill) {
			m_boardManager.RefillAllTiles(0.5f);
			powerDelay = 0.5f;
		}
		StartCoroutine(PowerActivatedCoroutine(power, powerDelay));
	}

	/// <summary>
	/// Sets which tile type the board drops from now on, and signals completion at once.
	/// </summary>
	private IEnumerator ActivateReinforcementPower (Power power) {
		ReinforcementPowerAtt att = (ReinforcementPowerAtt)power.m_powerAtt;
		m_boardManager.SetDropTileType (att.m_tileType);
		AudioManager.Instance.PlaySoundEffect(Audio.POWER_REINFORCEMENT);
		StartCoroutine(PowerActivatedCoroutine(power, 0.0f));
		yield return null;
	}

	private IEnumerator ActivateWallPower (Power power) {
		WallPowerAtt att = (WallPowerAtt)power.m_powerAtt;
		
		switch (att.m_wallType) {
		case WALL_POWER_TYPE.WALL_BOUNCE:
			AudioManager.Instance.PlaySoundEffect(Audio.POWER_WALL);
			// Wall bounce waits for the board's coroutine before the callback. The daggers case
			// likewise waits for the launch before the sound and camera shake.
			yield return StartCoroutine(m_boardManager.BoostWallsBounce());
			break;
		case WALL_POWER_TYPE.WALL_PORTAL:
			Debug.LogWarning("No longer in used!");
			break;
		case WALL_POWER_TYPE.WALL_DAGGER:
			yield return StartCoroutine(m_boardManager.LaunchWallDaggers());
			AudioManager.Instance.PlaySoundEffect(Audio.POWER_BLADE);
			EffectManager.Instance.ShakeCamera(60.0f, 50, 0.22f);
			break;
		}
		
		StartCoroutine(PowerActivatedCoroutine(power, 0.0f));
		yield return null;
	}
	
	private IEnumerator ActivateAlienShellPower (Power power) {
		AlienShellAtt att = (AlienShellAtt)power.m_powerAtt;
		
		// The aura flash plays at the user's position, and the status is added to the alien only
		// after 0.6 s.
		tk2dSprite effect = EffectManager.Instance.GetAlienShellAura ();
		effect.transform.localPosition = power.GetUser ().transform.localPosition;
		EffectManager.Instance.FlashSprite (effect);
		AudioManager.Instance.PlaySoundEffect(Audio.POWER_SHELL);
		
		yield return new WaitForSeconds(0.6f);
		switch (att.m_alienShellType) {
		case POWER_SHELL_TYPE.ABSORB_DAMAGE:
			StatusEffect absorbEffect = new StatusEffect(STATUS_EFFECT_TYPE.ABSORB_DAMAGE, EFFECT_DURATION);
			absorbEffect.SetOwner(att);
			m_boardManager.Alien.AddStatusEffect(absorbEffect);
			break;
		case POWER_SHELL_TYPE.INVINCIBLE:
			StatusEffect invEffect = new StatusEffect(STATUS_EFFECT_TYPE.INVINCIBLE, EFFECT_DURATION);
			invEffect.SetOwner(att);
			m_boardManager.Alien.AddStatusEffect(invEffect);
			break;
		case POWER_SHELL_TYPE.REFLECT_DAMAGE:
			// Reflect is the only shell status that carries an extra value: the attribute's
			// percentage.
			StatusEffect reflectEffect = new StatusEffect(STATUS_EFFECT_TYPE.REFLECT_DAMAGE, EFFECT_DURATION, att.m_percentage);
			reflectEffect.SetOwner(att);
			m_boardManager.Alien.AddStatusEffect(reflectEffect);
			break;
		}
		StartCoroutine(PowerActivatedCoroutine(power, 0.0f));
		yield return null;
	}
	
	/// <summary>
	/// Stores the power's attribute on the alien after a 0.6 s aura. The alien's later trigger
	/// checks arrive through TriggerAlienPower with that attribute.
	/// </summary>
	private IEnumerator ActivateAlienPower (Power power) {
		AlienPowerAtt att = (AlienPowerAtt)power.m_powerAtt;
		AudioManager.Instance.PlaySoundEffect(Audio.POWER_ALIEN);
		tk2dSprite effect = EffectManager.Instance.GetAlienPowerAura ();
		effect.transform.localPosition = power.GetUser ().transform.localPosition;
		EffectManager.Instance.FlashSprite (effect);
		yield return new WaitForSeconds(0.6f);
		m_boardManager.Alien.SetAlienPower (att);
		StartCoroutine(PowerActivatedCoroutine(power, 0.0f));
		yield return null;
	}

	/// <summary>
	/// Runs a stored alien power when the game reaches the trigger state it waits for. The tile at
	/// the source power's target grid decides whether it fires, unless the trigger tile type is
	/// ALL_TILES.
	/// </summary>
	public void TriggerAlienPower (AlienPowerAtt att, TRIGGER_STATE state) {
		if (att.m_triggerState == state) {
			Power power = att.GetPowerSource();
			Tile tile = m_boardManager.GetTile (power.GetTargetGrid());
			// For a specific trigger tile type, a missing tile or a different tile type ends the
			// call before any effect runs.
			if (att.m_triggerTileType != TILE_TYPE.ALL_TILES && tile == null) {
				return;
			}
			if (att.m_triggerTileType != TILE_TYPE.ALL_TILES && att.m_triggerTileType != tile.TileType) {
				return;
			}
			
			switch (att.m_alienPowerType) {
			case ALIEN_POWER_TYPE.BLADE:
				if (tile.TileType == att.m_triggerTileType){
					Vector3 bladeFrom = GameUtils.GetTilePosition(tile.Grid);
					int leftLength = GameUtils.GetMaxTileLength(tile.Grid, DIRECTION.LEFT, m_boardManager.Alien.Facing);
					int rightLength = GameUtils.GetMaxTileLength(tile.Grid, DIRECTION.RIGHT, m_boardManager.Alien.Facing);
					EffectManager.Instance.ShootDoubleBlades(bladeFrom, m_boardManager.Alien.Facing,
					                                         leftLength, rightLength, 0.2f);
					int value = GetValueByUnitStat(att.m_unitStatValue, m_boardManager.Alien, null);
					RangeBasic area = new RangeBasic();
					area.m_rangeType = RANGE_TYPE.BESIDE;
					// The blade hit uses a BESIDE range of 6 from the target grid, with a value
					// computed from the alien's stats.
					area.m_rangeValue = 6;
					m_weaponManager.LaunchWeaponAreaEffectAttack(area, power.GetTargetGrid(), value);
					AudioManager.Instance.PlaySoundEffect(Audio.POWER_BLADE);
				}
				break;
			case ALIEN_POWER_TYPE.BOLT:
				if (tile.TileType == att.m_triggerTileType){
					int value = GetValueByUnitStat(att.m_unitStatValue, m_boardManager.Alien, null);
					m_weaponManager.LaunchWeaponSingleEffectAttack(power.GetTargetGrid(), value);
					AudioManager.Instance.PlaySoundEffect(Audio.POWER_BOLT);
				}
				break;
			case ALIEN_POWER_TYPE.BOMB:
				if (tile.TileType == att.m_triggerTileType){
					Vector3 spearFrom = GameUtils.GetTilePosition(tile.Grid);
					EffectManager.Instance.ShootSpears(spearFrom, tile.Grid,
					                                         0.2f);
					int value = GetValueByUnitStat(att.m_unitStatValue, m_boardManager.Alien, null);
					RangeBasic area = new RangeBasic();
					area.m_rangeType = RANGE_TYPE.SQUARE;
					// The spear burst hits a SQUARE range of 1 around the target grid.
					area.m_rangeValue = 1;
					m_weaponManager.LaunchWeaponAreaEffectAttack(area, power.GetTargetGrid(), value);
					AudioManager.Instance.PlaySoundEffect(Audio.POWER_SPEAR);
				}
				break;
			case ALIEN_POWER_TYPE.BOMB_ASSAULT:
				List<Vector2> gridList = m_boardManager.GetGridList(att.m_range, power.GetTargetGrid(), power.GetUser().Grid,
				                                                    power.GetUser().Facing, att.m_range.m_includeSelf);
				// Inside the range, obstacles break, monsters that are not life cores are damaged
				// once each, and any other sealed tile is unsealed.
				List<TileMonster> hitList = new List<TileMonster>();
				for (int i = 0; i < gridList.Count; ++i) {
					Tile destroyTile = m_boardManager.GetTile(gridList[i]);
					if (destroyTile != null) {
						if (destroyTile.TileType == TILE_TYPE.OBSTACLE) {
							m_boardManager.BreakObstacle((TileObstacle)destroyTile, true);
						} else if (destroyTile.TileType == TILE_TYPE.MONSTER) {
							if (!((TileMonster)destroyTile).IsLifeCore && hitList.IndexOf((TileMonster)destroyTile) < 0) {
								int value = GetValueByUnitStat(att.m_unitStatValue, 
								                               m_boardManager.Alien, (TileMonster)destroyTile);
								m_monsterManager.ResolveMonsterBeingAttacked((TileMonster)destroyTile, value, 
								                            null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE);
								hitList.Add((TileMonster)destroyTile);
							}
						} else if (destroyTile.IsSealed) {
							destroyTile.SetIsSealed(false);
						}
					}
				}			
				EffectManager.Instance.LaunchAlienSaw(power.GetUser().transform.localPosition, 
				                                      0.5f);
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_METEOR_LANDED);
				m_monsterManager.CleanDeadMonsters();
				break;
			case ALIEN_POWER_TYPE.COLLECTOR:
				// Reuses the gridList declared in the BOMB_ASSAULT case, since switch sections
				// share one scope. Tiles are collected only if GameUtils says they are collectible
				// and they are not sealed.
				gridList = m_boardManager.GetGridList(att.m_range, power.GetTargetGrid(), power.GetUser().Grid,
				                                      power.GetUser().Facing, att.m_range.m_includeSelf);
				for (int i = 0; i < gridList.Count; ++i) {
					Tile collectTile = m_boardManager.GetTile(gridList[i]);
					if (GameUtils.IsTileCollectible(collectTile) && !collectTile.IsSealed) {
						m_boardManager.CollectTile(collectTile, false);
					}
				}
				break;
			case ALIEN_POWER_TYPE.DOUBLE_DAMAGE:
				break;
			case ALIEN_POWER_TYPE.FROZEN:
				gridList = m_boardManager.GetGridList(att.m_range, power.GetTargetGrid(), power.GetUser().Grid,
				                                      power.GetUser().Facing, att.m_range.m_includeSelf);
				bool playSound = false;
				for (int i = 0; i < m_monsterManager.MonsterList.Count; ++i) {
					// Only selectable, not already frozen monsters inside the range are affected.
					// Non-boss monsters get a FREEZE lasting 2 turns.
					if (!m_monsterManager.MonsterList[i].IsFrozen && m_monsterManager.MonsterList[i].IsSelectable
					    && GameUtils.IsTileInGridList(m_monsterManager.MonsterList[i], gridList)) {
						playSound = true;
						EffectManager.Instance.ShowFX (FX.ICE_FROST, m_monsterManager.MonsterList[i].transform.localPosition, 0.0f, true);
						if (m_monsterManager.MonsterList[i].MonsterType != MONSTER_TYPE.BOSS) {
							StatusEffect effect = new StatusEffect(STATUS_EFFECT_TYPE.FREEZE, 2);
							effect.SetOwner(att);
							m_monsterManager.MonsterList[i].AddStatusEffect(effect);
						} else {
							EffectManager.Instance.ShowResistLabel(m_monsterManager.MonsterList[i].transform.localPosition, 0.0f);
						}
					}
				}
				if (playSound) {
					AudioManager.Instance.PlaySoundEffect(Audio.POWER_FROST);
				}
				break;
			case ALIEN_POWER_TYPE.GHOST:
				break;
			case ALIEN_POWER_TYPE.HEAL:
				if (tile.TileType == att.m_triggerTileType){
					int value = GetValueByUnitStat(att.m_unitStatValue, m_boardManager.Alien, null);
					m_boardManager.Alien.Heal(value, true);
					AudioManager.Instance.PlaySoundEffect(Audio.POWER_HEAL);
				}
				break;
			case ALIEN_POWER_TYPE.HULK:
				break;
			case ALIEN_POWER_TYPE.LIFE_STEAL:
				break;
			}
		}
	}

	/// <summary>
	/// Spreads damage from a monster that carries DEAD_SHOCK to every selectable monster in
	/// MonsterList, with a lightning bolt for each. The target must still hold that status, because
	/// its Owner is cast to RobotPowerAtt to read the percentage.
	/// </summary>
	public void ActivateDeadShock (TileMonster target) {
		if (m_monsterManager.MonsterList.Count > 0) {
			bool playSound = false;
			RobotPowerAtt power = (RobotPowerAtt) target.GetStatusEffect (STATUS_EFFECT_TYPE.DEAD_SHOCK).Owner;
			for (int i = 0; i < m_monsterManager.MonsterList.Count; i++) {
				TileMonster monster = m_monsterManager.MonsterList [i];
				if (monster.IsSelectable) {
					playSound = true;
					// Each hit deals the shocked monster's damage scaled by the power's percentage
					// through GameUtils.GetValueByPercentage. The loop does not leave out the
					// target itself if it is still selectable.
					monster.TakeDamage (GameUtils.GetValueByPercentage (target.Damage, power.m_percentage),
					                    null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE, 0.0f);
					LightningController lc = EffectManager.Instance.GetLightningController ();
					lc.m_startPosList [0] = target.transform.position;
					lc.SetTarget (monster.transform.position);
					lc.SetLightningColor(1);
					StartCoroutine (lc.ShowLightningCoroutine (0.3f));
				}
			}
			if (playSound) {
				AudioManager.Instance.PlaySoundEffect(Audio.POWER_QUANTUM_HIT);
			}
			// Dead monsters are removed once, after all hits, so MonsterList is not changed while
			// the loop walks it.
			m_monsterManager.CleanDeadMonsters();
		}
	}
	
	/// <summary>
	/// Turns a stat reference into a whole number. It first reads the base stat from the alien, the
	/// given monster or the player's unit stats, then takes m_percentage percent of it, rounded up.
	/// </summary>
	public int GetValueByUnitStat (UnitStatValue stat, Alien alien, TileMonster monster) {
		int value = 0;
		switch (stat.m_referenceType) {
		case UNIT_STAT_TYPE.HP:
			// HP reads the alien for USER references and the monster otherwise. With a null
			// monster the base stays 0.
			if (stat.m_referenceUser == USER_TYPE.USER) {
				value = alien.Health;
			} else if (monster != null) {
				value = monster.Health;
			}
			break;
		case UNIT_STAT_TYPE.MANA:
			if (stat.m_referenceUser == USER_TYPE.USER) {
				// MANA only has a USER source: the m_min field of the alien's mana. Any other
				// reference user leaves 0.
				value = alien.m_mana.m_min;
			}
			break;
		case UNIT_STAT_TYPE.MELEE_DAMAGE:
			if (stat.m_referenceUser == USER_TYPE.USER) {
				value = (int)Singleton<UserPlayer>.Instance.UnitStat.m_baseDamage;
			} else if (monster != null) {
				value = (int)monster.Damage;
			}
			break;
		case UNIT_STAT_TYPE.WEAPON_DAMAGE:
			if (stat.m_referenceUser == USER_TYPE.USER){
				value = (int)Singleton<UserPlayer>.Instance.UnitStat.m_weaponDamage;
			}
			break;
		case UNIT_STAT_TYPE.ARROW_DAMAGE:
			// ARROW_DAMAGE, POTION and CRYSTAL always read the player's unit stats, whatever the
			// reference user is.
			value = (int)Singleton<UserPlayer>.Instance.UnitStat.m_arrowDamage;
			break;
		case UNIT_STAT_TYPE.POTION:
			value = (int)Singleton<UserPlayer>.Instance.UnitStat.m_hpPotionValue;
			break;
		case UNIT_STAT_TYPE.CRYSTAL:
			value = (int)Singleton<UserPlayer>.Instance.UnitStat.m_manaPotionValue;
			break;
		}
		// For example, a base of 80 at 25 percent gives ceil(20.0) = 20, and a base of 7 at 50
		// percent gives ceil(3.5) = 4.
		value = Mathf.CeilToInt ((float)value * stat.m_percentage / 100);
		return value;
	}

	/// <summary>
	/// Shared ending for every activation coroutine. A delay of zero or less raises the event in
	/// the same frame the coroutine starts.
	/// </summary>
	private IEnumerator PowerActivatedCoroutine(Power power, float delay) {
		if (delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}
		// The event is raised only when there are subscribers; with none, the activation ends with
		// no notice.
		if (PowerActivatedCallback != null) {
			PowerActivatedCallback(power);
		}
	}
}
