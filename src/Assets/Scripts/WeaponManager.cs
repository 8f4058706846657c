/*
 * Applies weapon and effect damage to monsters and reports kills through MonsterDestroyedCallback.
 * SetReferences must run before any attack, because every path reads the board and monster
 * managers through those fields. The area and single-target effect attacks call
 * ResolveMonsterBeingAttacked directly and then CleanDeadMonsters. ActivateWeapon picks its
 * targets according to the weapon type and sends each hit through AttackMonster. AttackMonster
 * adds bonus and critical damage and applies poison. On a kill it fires the callback right away
 * with destroyNow false, then again after the hit delay with true through DestroyMonsterCoroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WeaponManager : MonoBehaviour {
	
	public delegate void MonsterDestroyedDelegate(TileMonster monster, bool destroyNow);
	public event MonsterDestroyedDelegate MonsterDestroyedCallback;

	// manager reference
	private MonsterManager m_monsterManager;
	private BoardManager m_boardManager;
	
	// Use this for initialization
	void Awake() {
	}

	public void SetReferences(BoardManager board, MonsterManager monster) {
			m_boardManager = board;
			m_monsterManager = monster;
	}
		
	// Area Attack
	public void LaunchWeaponAreaEffectAttack(RangeBasic range, Vector2 targetGrid, int damage) {
		
		// The cells come from the range shape around targetGrid, oriented by the alien's current
		// facing.
		List<Vector2> gridList = m_boardManager.GetGridList(range, targetGrid, Vector2.zero, m_boardManager.Alien.Facing, false);
		
		// One monster can appear in several listed cells, so this list keeps each monster to a
		// single hit per attack.
		List<TileMonster> monsterDamaged = new List<TileMonster>();
		
		for (int i = 0; i < gridList.Count; i++) {
			Tile tile = m_boardManager.GetTile(gridList[i]);
			if (tile != null) {
				if (tile.TileType == TILE_TYPE.MONSTER) {
					TileMonster monster = (TileMonster)tile;
					
					// Life cores are skipped, so this area attack never damages them.
					if (monster.IsLifeCore == false && monsterDamaged.IndexOf(monster) < 0) {
						m_monsterManager.ResolveMonsterBeingAttacked(monster, damage, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.MELEE);
						monsterDamaged.Add(monster);
					}
				}
                else if (tile.TileType == TILE_TYPE.OBSTACLE) {
					TileObstacle obstacle = (TileObstacle)tile;
                    m_boardManager.BreakObstacle(obstacle);
                }
                else if (tile.IsSealed) {
					tile.SetIsSealed(false);
				}
			}
		}
		
		// Cleanup runs once, after every listed cell has been handled.
		m_monsterManager.CleanDeadMonsters();
	}
	
	// Single Target 
	public void LaunchWeaponSingleEffectAttack(Vector2 targetGrid, int damage) {
		TileMonster monster = m_monsterManager.GetNearestMonster((int)targetGrid.x, (int)targetGrid.y);
		
		if (monster != null) {
			
			// The same delay goes to both the damage resolution and the bolt effect.
			float shootDelay = 0.2f;
			
			m_monsterManager.ResolveMonsterBeingAttacked(monster, damage, null, DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.WEAPON, true, shootDelay);
			
			// Shoot blaster bullet
			EffectManager.Instance.ShootPowerBolt(m_boardManager.Alien.transform.localPosition, monster.transform.localPosition, shootDelay);
			
			m_monsterManager.CleanDeadMonsters();
		}
	}
	
	public void ActivateWeapon(TileWeapon weapon) {
        
		switch (weapon.WeaponType) {
		case WEAPON_TYPE.CHAIN_LIGHTNING:
			TileMonster monster = null;
			
			// A preset WeaponTargetMonster takes priority; the monster nearest to the weapon's
			// cell is used only when none is set.
			if (m_monsterManager.WeaponTargetMonster != null) {
				monster = m_monsterManager.WeaponTargetMonster;
			}
			else {
				monster = m_monsterManager.GetNearestMonster(weapon.X, weapon.Y);
			}
			
			if (monster != null) {
				// The chained hit lands later than the first one: for example, a Duration of 0.3
				// gives the second target a delay of 0.6.
				float weaponDelay = weapon.Duration * 2;
				
				// The capacity is only a size hint; at most two positions are ever added here.
				List<Vector3> targetList = new List<Vector3>(m_monsterManager.MonsterCount);
				targetList.Add(monster.transform.localPosition);
				
				bool monsterDead = AttackMonster(monster, weapon, weapon.Duration);
				
				// find closest monster from targetted monster
				float minDistance = float.MaxValue;
				TileMonster newMonster = null;
				
				// This is a single hop: it finds the monster closest to the first target by
				// squared distance, leaving out the first target itself.
				for (int i = 0; i < m_monsterManager.MonsterList.Count; i++) {
					if (m_monsterManager.MonsterList[i] != monster) {
						float testDistance = (m_monsterManager.MonsterList[i].transform.localPosition - monster.transform.localPosition).sqrMagnitude;
						if (testDistance < minDistance) {
							newMonster = m_monsterManager.MonsterList[i];
							
							
							
							minDistance = testDistance;
						}
					}
				}
				
				if (newMonster != null) {
					AttackMonster(newMonster, weapon, weaponDelay);
					targetList.Add(newMonster.transform.localPosition);
					weaponDelay += weapon.Duration;
				}
				
				// Shoot Weapon
				EffectManager.Instance.ShootWeaponBullet(weapon.WeaponType, weapon.transform.localPosition, targetList, weapon.Duration);
			}
			break;
			
		case WEAPON_TYPE.SPLIT_ATTACK:
			// Every monster in the list gets its own bullet and its own hit.
			for (int i = 0; i < m_monsterManager.MonsterList.Count; i++) {
				
				List<Vector3> targetList = new List<Vector3>();
				targetList.Add(m_monsterManager.MonsterList[i].transform.localPosition);
				
				// Shoot Weapon
				EffectManager.Instance.ShootWeaponBullet(weapon.WeaponType, weapon.transform.localPosition, targetList, weapon.Duration);
				
				bool monsterDead = AttackMonster(m_monsterManager.MonsterList[i], weapon, weapon.Duration);
				if (monsterDead) {
					// After a kill the loop steps back and visits the same index again, which
					// matches a list that has shrunk by the killed monster.
					i--;
				}
				
			}
			break;
			
		default:
			TileMonster targetMonster = null;
			
			if (m_monsterManager.WeaponTargetMonster != null) {
				targetMonster = m_monsterManager.WeaponTargetMonster;
			}
			else {
				targetMonster = m_monsterManager.GetNearestMonster(weapon.X, weapon.Y);
			}
			if (targetMonster != null) {
				
				List<Vector3> targetList = new List<Vector3>();
				targetList.Add(targetMonster.transform.localPosition);
				
				AttackMonster(targetMonster, weapon, weapon.Duration);
				
				// Shoot Weapon
				EffectManager.Instance.ShootWeaponBullet(weapon.WeaponType, weapon.transform.localPosition, targetList, weapon.Duration);
			}
			break;
		}
	}
	
	private bool AttackMonster(TileMonster monster, TileWeapon weapon, float delay) {
   		// The bonus is worked out from the base damage and the target. A critical hit then scales
   		// the total, bonus included.
   		int damage = weapon.Damage + m_boardManager.Alien.GetBonusWeaponDamage(weapon.Damage, monster);
        int critRate = m_boardManager.Alien.GetCriticalRate(monster);

        if (GameUtils.IsCriticalHit(critRate)) {
            damage = GameUtils.GetCriticalDamage(damage);
            EffectManager.Instance.ShowCriticalLabel(monster.transform.localPosition, 0f);
        }
		
		// The alien is passed as the attacker for weapon hits, while the effect attacks above pass
		// null.
		bool monsterDead = m_monsterManager.ResolveMonsterBeingAttacked(monster, damage, m_boardManager.Alien, DAMAGE_TYPE.WEAPON, DAMAGE_EFFECT_TYPE.WEAPON, true, delay);
		
		if (monsterDead) {
			
			// This immediate notice uses destroyNow false; the coroutine sends the delayed notice
			// with true.
			if (MonsterDestroyedCallback != null) {
                MonsterDestroyedCallback(monster, false);
            }
			
			StartCoroutine(DestroyMonsterCoroutine(monster, delay));
		}
		else if (monster.IsLifeCore == false && weapon.WeaponType == WEAPON_TYPE.POISON) {
            // set Poison Status
			int poisonDamage = GameUtils.GetValueByPercentage(weapon.Damage, weapon.SecondValue);;
            StatusEffect statusEffect = new StatusEffect(STATUS_EFFECT_TYPE.POISON, 2, poisonDamage);
            statusEffect.SetOwner(null);
            monster.AddStatusEffect(statusEffect, false);
        }
		
		return monsterDead;
	}
	
	/// <summary>
	/// After the hit delay, the second notice is sent only if the monster's GameObject is still
	/// active.
	/// </summary>
	private IEnumerator DestroyMonsterCoroutine(TileMonster monster, float delay) {
		yield return new WaitForSeconds(delay);
		if (monster.gameObject.activeSelf == true) {
			if (MonsterDestroyedCallback != null) {
                MonsterDestroyedCallback(monster, true);
            }
		}
	}
	

}
