/*
 * Keeps the live monsters of a board and drives their turn: it builds each monster from shared
 * database lists, resolves damage dealt to it, fires its attacks and active powers, and reports
 * results through three events. Monsters live in one of two lists. The active list is what
 * attacks, targeting and power selection read, and a separate list holds dead monsters with a
 * life-core passive that are waiting to revive, which UpdateLifecoreMonsters moves back. The
 * database lists are static, filled in Awake from Global and cleared in OnDestroy, while
 * SetReferences must supply the BoardManager before any call that touches the board. Timed effects
 * run as coroutines whose waits are bullet flight times, and most trigger methods return those
 * times so the caller can wait before its next step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MonsterManager : MonoBehaviour
{
    /// <summary>
    /// Raised once a monster's bullet reaches the alien; monster is null when no monster was able
    /// to fire at the alien this turn.
    /// </summary>
    public delegate void MonsterAttackAlienDelegate(TileMonster monster, Alien alien, bool end);
    public event MonsterAttackAlienDelegate MonsterAttackAlienCallback;

    /// <summary>
    /// Raised when a confused monster's bullet reaches the monster it attacked; end is true for the
    /// confused monster in the last list slot.
    /// </summary>
    public delegate void MonsterAttackMonsterDelegate(TileMonster attacker, TileMonster receiver, bool end);
    public event MonsterAttackMonsterDelegate MonsterAttackMonsterCallback;

    /// <summary>
    /// Receives the dead monsters found by CleanDeadMonsters; taking them out of this manager's
    /// lists is left to the handlers.
    /// </summary>
    public delegate void MonstersRemoveDelegate(List<TileMonster> monsterList);
    public event MonstersRemoveDelegate MonstersRemoveCallback;

    public const int DEFAULT_ROBOT_INDEX = 21;
    /// <summary>
    /// Seconds of bullet flight per grid unit of distance: a target 5 units away gives 5 * 0.06 =
    /// 0.3 seconds.
    /// </summary>
    private const float BULLET_SPEED = 0.06f;
    private const int MONSTER_INDEX = 0;
    private const float NEXT_DELAY = 0.5f;

    /// <summary>
    /// These lists are static so the static lookups work without an instance; they are shared by
    /// every MonsterManager and hold data only between Awake and OnDestroy.
    /// </summary>
    private static List<MonsterData> m_monsterDataList;
    private static List<MonsterPowerBase> m_activePowerList;
    private static List<MonsterPowerBase> m_passivePowerList;

    private List<LootSet> m_lootSetList;
    private BoardManager m_boardManager;
    
    /// <summary>
    /// Monsters on the board that can act; a monster waiting for a life-core revive is moved out of
    /// this list into m_lifecoreMonsterList.
    /// </summary>
    private List<TileMonster> m_monsterList;
    private List<TileMonster> m_lifecoreMonsterList;
    private TileMonster m_weaponTargetMonster;
    private int m_defaultTotalMonsters;

    /// <summary>
    /// Incremented after each use in AssignMonsterProperties, so the first monster set up gets id
    /// 0, the next 1, and so on; it is reset only in Awake.
    /// </summary>
    private int m_monsterSpawnIdCounter;

    public int DefaultTotalMonsters         { get { return m_defaultTotalMonsters; } }
    public List<TileMonster> MonsterList    { get { return m_monsterList; } }
    /// <summary>
    /// True only when no active monster remains and no life-core monster is waiting to revive.
    /// </summary>
    public bool IsAllMonstersDestroyed      { get { return ((m_monsterList.Count == 0) && (m_lifecoreMonsterList.Count == 0)); } }
    public TileMonster WeaponTargetMonster  { get { return m_weaponTargetMonster; } }

    public int MonsterCount                 { get { return m_monsterList.Count; } }
    public List<TileMonster> _LifecoreMonsterList       { get { return m_lifecoreMonsterList; } }
 
    #region " DATABASE "
 
    /// <summary>
    /// Looks up by position in the list, not by the m_monsterIndex field; an index outside the list
    /// throws.
    /// </summary>
    public static MonsterData GetMonsterData(int index)
    {
        return m_monsterDataList[index];
    }

    /// <summary>
    /// Linear search on m_name where the first match wins; a miss logs a warning and returns null.
    /// </summary>
    public static MonsterData GetMonsterData(string name)
    {
        for (int i = 0; i < m_monsterDataList.Count; i++)
        {
            if (m_monsterDataList[i].m_name == name)
            {
                return m_monsterDataList[i];
            }
        }

        Debug.LogWarning("Monster: " + name + " not found!");
        return null;
    }
    /// <summary>
    /// The new list holds the same TileMonster objects, so adding to or removing from it leaves
    /// m_monsterList unchanged.
    /// </summary>
    public List<TileMonster> GetMonsterListCopy()
    {
        List<TileMonster> monsterListCopy = new List<TileMonster>(m_monsterList.Count);

        for (int i = 0; i < m_monsterList.Count; i++)
        {
            monsterListCopy.Add(m_monsterList[i]);
        }

        return monsterListCopy;
    }
    /// <summary>
    /// Returns the shared template itself; AssignMonsterProperties builds a new instance from it
    /// before giving a power to a monster.
    /// </summary>
    public static MonsterActivePower GetMonsterActivePowerByIndex(int index)
    {
        return ((MonsterActivePower)m_activePowerList[index]);
    }
    public static MonsterPassivePower GetMonsterPassivePowerByIndex(int index)
    {
        return ((MonsterPassivePower)m_passivePowerList[index]);
    }
    #endregion

    /// <summary>
    /// Pulls the database lists from Global into the static fields and creates empty monster lists;
    /// m_boardManager stays unset until SetReferences.
    /// </summary>
    private void Awake()
    {
        m_monsterSpawnIdCounter = 0;
        m_activePowerList = Global.MonsterActivePowerList;
        m_passivePowerList = Global.MonsterPassivePowerList;
        m_monsterDataList = Global.MonsterDataList;
        m_lootSetList = Global.LootCollectionData.m_lootSetList;

        m_monsterList = new List<TileMonster>(5);
        m_lifecoreMonsterList = new List<TileMonster>();

        m_weaponTargetMonster = null; 
    }

    /// <summary>
    /// Drops the static references so the lookups stop reaching the database once this manager is
    /// gone; the instance monster lists are left as they are.
    /// </summary>
    private void OnDestroy()
    {
        m_monsterDataList = null;
        m_activePowerList = null;
        m_passivePowerList = null;
        m_lootSetList = null;
    }

    /// <summary>
    /// Collects from both the active and the life-core lists, active ones first; an empty result
    /// means every tracked monster is validated.
    /// </summary>
    public List<TileMonster> GetAllMonstersFailedToValidateByDejavu()
    {
        List<TileMonster> monsterList = new List<TileMonster>();

        for (int i = 0; i < m_monsterList.Count; i++)
        {
            if (!m_monsterList[i].IsValidatedByDejavu)
            {
                monsterList.Add(m_monsterList[i]);
            }
        }

        for (int i = 0; i < m_lifecoreMonsterList.Count; i++)
        {
            if (!m_lifecoreMonsterList[i].IsValidatedByDejavu)
            {
                monsterList.Add(m_lifecoreMonsterList[i]);
            }
        }
        return monsterList;
    }

    /// <summary>
    /// Clears the flag on both lists so the next validation pass starts from false for every
    /// tracked monster.
    /// </summary>
    public void ResetAllMonstersValidatedByDejavuState()
    {
        for (int i = 0; i < m_monsterList.Count; i++)
        {
            m_monsterList[i].SetIsValidatedByDejavu(false);
        }

        for (int i = 0; i < m_lifecoreMonsterList.Count; i++)
        {
            m_lifecoreMonsterList[i].SetIsValidatedByDejavu(false);
        }
    }

    /// <summary>
    /// Keeps at most one monster carrying TARGETED_BY_WEAPON: the old target loses the status
    /// before the new one gets it, and passing null only clears the current target.
    /// </summary>
    public void SetWeaponTargetMonster(TileMonster monster)
    {
        if (m_weaponTargetMonster != null)
        {
            m_weaponTargetMonster.RemoveStatusEffect(STATUS_EFFECT_TYPE.TARGETED_BY_WEAPON);
        }

        m_weaponTargetMonster = monster;

        if (m_weaponTargetMonster != null)
        {
            StatusEffect statusEffect = new StatusEffect(STATUS_EFFECT_TYPE.TARGETED_BY_WEAPON, 1);
            m_weaponTargetMonster.AddStatusEffect(statusEffect, false);
        }
    }

    /// <summary>
    /// A null loot name returns null without a warning, meaning no loot; an unknown name logs a
    /// warning and also returns null.
    /// </summary>
    private LootSet GetLootSetByLootName(string name)
    {
        if (name == null)
        {
            return null;
        }

        for (int i = 0; i < m_lootSetList.Count; i++)
        {
            if (m_lootSetList[i].m_name == name)
            {
                return m_lootSetList[i];
            }
        }

        Debug.LogWarning("Loot: " + name + " not found!");
        return null;
    }

    /// <summary>
    /// Fills a monster from level data and the database: monster data comes by list position from
    /// levelMonsterData.m_monsterIndex, hp and atk come from the caller, and a fresh spawn id is
    /// taken from the counter. Each power is built as a new instance from the shared template, and
    /// per-monster values such as the activation turn range are set on that instance.
    /// DISABLE_CRYSTAL and TRAPPER passives act on m_boardManager, so SetReferences must have run
    /// first.
    /// </summary>
    public void AssignMonsterProperties(ref TileMonster monster, LevelMonsterData levelMonsterData, int monsterHp, int monsterAtk, bool reset)
    {
        if (reset)
        {
            monster.Reset();
        }

        MonsterData monsterData = GetMonsterData(levelMonsterData.m_monsterIndex);
        LootSet monsterLootSet = GetLootSetByLootName(levelMonsterData.m_lootName);

        monster.SetMonsterData(monsterData.m_monsterIndex, monsterData.m_spriteName, monsterHp, monsterAtk,
                                levelMonsterData.m_isAtkPercentage, monsterData.m_monsterType,
                                monsterData.m_eftType, monsterLootSet, monsterData.m_goldModifier, m_monsterSpawnIdCounter++);

        MonsterActivePower monsterActivePower;
        if (monsterData.m_hasActivePower)
        {
            monsterActivePower = new MonsterActivePower((MonsterActivePower)m_activePowerList[monsterData.m_activePowerIndex]);
            monster.SetActivePower(monsterActivePower);
            // The turn range is set on the attached instance, then ActivatingPower(false) is
            // called; TriggerMonsterActivePower makes the same call with true once a power fires.
            monsterActivePower.SetActivateTurnRange(levelMonsterData.m_activePowerTurnRange);
            monster.ActivatingPower(false);
        }
        else
        {
            monster.SetActivePower(null);
        }

        MonsterPassivePower monsterPassivePower;
        if (monsterData.m_hasPassivePower)
        {
            monsterPassivePower = new MonsterPassivePower((MonsterPassivePower)m_passivePowerList[monsterData.m_passivePowerIndex]);
            monster.SetPassivePower(monsterPassivePower);

            if (monsterPassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.DISABLE_CRYSTAL)
            {
                monster.SetMonsterAnim("idle_anim");
                // Started as a coroutine on this component, so Unity stops it if this
                // MonoBehaviour is destroyed or its GameObject is deactivated.
                StartCoroutine(m_boardManager.SetCrystalsDisabledCoroutine(true));
            }
            else if(monsterPassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.TRAPPER)
            {
                tk2dSprite sprite = EffectManager.Instance.GetTrapperShock();
                monster.SetEquipmentSprite(sprite);
                monster.SetSpriteFacing(GameUtils.GetRandomDirection());
                m_boardManager.AddTrapperMonster(monster);
            }
        }
        else
        {
            monster.SetPassivePower(null);
        }
    }

    /// <summary>
    /// Both finders return a monster only if that same object is in the list and its UniqueObjectId
    /// still equals the id the caller passed, so a reference whose id has since changed gives null.
    /// </summary>
    public TileMonster FindLifecoreMonster(TileMonster monster, int uniqueObjectId)
    {
        int index = m_lifecoreMonsterList.IndexOf(monster);

        if (index >= 0)
        {
            if (m_lifecoreMonsterList[index].UniqueObjectId == uniqueObjectId)
            {
                return m_lifecoreMonsterList[index];
            }
            else
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Same check as FindLifecoreMonster, but run against the active list.
    /// </summary>
    public TileMonster FindMonster(TileMonster monster, int uniqueObjectId)
    {
        int index = m_monsterList.IndexOf(monster);

        if (index >= 0)
        {
            if (m_monsterList[index].UniqueObjectId == uniqueObjectId)
            {
                return m_monsterList[index];
            }
            else
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Uniform pick over all active monsters, selectable or not; Unity's integer Random.Range
    /// excludes its upper bound, so the index stays inside the list.
    /// </summary>
    public TileMonster FindRandomMonster()
    {
        if (m_monsterList.Count > 0)
        {
            int index = Random.Range(0, m_monsterList.Count);
            return m_monsterList[index];
        }
        return null;
    }

    /// <summary>
    /// Returns the first active monster with a matching MonsterTag; a miss logs a warning and
    /// returns null.
    /// </summary>
    public TileMonster FindMonsterByTag(int tag)
    {
        for (int i = 0; i < m_monsterList.Count; i++)
        {
            if (m_monsterList[i].MonsterTag == tag)
            {
                return m_monsterList[i];
            }
        }

        Debug.LogWarning("Couldn't find any monsters which matches the Tag");

        return null;
    }

    public void SetDefaultTotalMonsters(int count)
    {
        m_defaultTotalMonsters = count;
    }
    
    public void SetReferences(BoardManager board)
    {
        m_boardManager = board;
    }

    /// <summary>
    /// Starts the monsters' attack on the alien and returns whether confused monsters still have to
    /// attack each other. Each monster with IsNormal fires a bullet and schedules
    /// MonsterAttackAlienCallback for when that bullet lands. delay comes out as the longest
    /// flight, so flights of 0.3 and 0.42 seconds give 0.42.
    /// </summary>
    public bool ActivateMonsterAttack(out float delay)
    {
        delay = 0.0f;
        bool activePowerUsed = false;
        int confusedMonsterCount = 0;

        for (int i = 0; i < m_monsterList.Count; i++)
        {
            TileMonster monster = m_monsterList[i];

            if (monster.IsNormal)
            {
                float _delay = ShootMonsterBulletEffect(monster, m_boardManager.Alien);

                if(delay < _delay)
                {
                    delay = _delay;
                }

                StartCoroutine(MonsterAttackAlienCallbackCoroutine(monster, true, _delay));
            }
            else if (monster.IsConfused)
            {
                // A confused monster only counts as using its power when another monster exists
                // for it to hit; the caller then runs ActivateRemainingMonsterAttack.
                if (m_monsterList.Count > 1)
                {
                    activePowerUsed = true;
                }
                confusedMonsterCount++;
            }
            else
            {
                // Monsters that are neither normal nor confused are counted with the confused
                // ones, so the check below can tell whether any monster fired.
                confusedMonsterCount++;
            }
        }

        // True when no monster fired at the alien, including an empty list where 0 == 0; one
        // callback with a null monster is still raised, so listeners get a callback this turn.
        if (confusedMonsterCount == m_monsterList.Count)
        {
            StartCoroutine(MonsterAttackAlienCallbackCoroutine(null, true, 0));
        }

        return activePowerUsed;
    }

    /// <summary>
    /// Flight time uses the distance from the monster's grid to the alien's grid, while the bullet
    /// is drawn towards the position of target.
    /// </summary>
    private float ShootMonsterBulletEffect(TileMonster monster, TileUnit target, bool isBigBullet = false)
    {
        float dist = Vector2.Distance(monster.Grid, m_boardManager.Alien.Grid);
        float duration = dist * BULLET_SPEED;
        EffectManager.Instance.ShootMonsterBullet(monster.transform.localPosition, target.transform.localPosition, duration, isBigBullet);
        return duration;
    }

    /// <summary>
    /// Waits for the flight time before raising MonsterAttackAlienCallback, so listeners see the
    /// hit when the bullet lands.
    /// </summary>
    private IEnumerator MonsterAttackAlienCallbackCoroutine(TileMonster monster, bool end, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (MonsterAttackAlienCallback != null)
        {
            MonsterAttackAlienCallback(monster, m_boardManager.Alien, true);
        }
    }

    /// <summary>
    /// Timed event for monster-on-monster hits; this overload takes end before delay and is the one
    /// that raises MonsterAttackMonsterCallback.
    /// </summary>
    private IEnumerator MonsterAttackMonsterCallbackCoroutine(TileMonster attacker, TileMonster receiver, bool end, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (MonsterAttackMonsterCallback != null)
        {
            MonsterAttackMonsterCallback(attacker, receiver, end);
        }
    }

    /// <summary>
    /// Runs the confused monsters' attacks after the given delay in seconds; a delay of zero or
    /// less starts them at once.
    /// </summary>
    public void ActivateRemainingMonsterAttack(float delay)
    {
        StartCoroutine(ActivateRemainingMonsterAttackCoroutine(delay));
    }

    private IEnumerator ActivateRemainingMonsterAttackCoroutine(float delay)
    {        
        if (delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // The list is read only after the wait, so monsters removed during the delay are not
        // visited.
        for (int i = 0; i < m_monsterList.Count; i++)
        {
            TileMonster monsterA = m_monsterList[i];

            if (monsterA.IsConfused)
            {
                // Each confused monster hits a random other selectable monster, and does nothing
                // when there is none.
                TileMonster monsterB = GetOtherMonster(monsterA);

                if (monsterB != null)
                {
                    // The literal 0 converts to float, so this call picks the (float delay, bool
                    // end) overload, which draws the bullet before handing off to the event
                    // overload.
                    StartCoroutine(MonsterAttackMonsterCallbackCoroutine(monsterA, monsterB, 0, i == (m_monsterList.Count - 1)));
                }
            }
        }
    }

    /// <summary>
    /// Draws the monster-to-monster bullet, then starts the (bool end, float delay) overload with
    /// the bullet's flight time so the event fires on impact; grids 3 apart give 0.18 seconds.
    /// </summary>
    private IEnumerator MonsterAttackMonsterCallbackCoroutine(TileMonster attacker, TileMonster receiver, float delay, bool end)
    {
        yield return new WaitForSeconds(delay);

        //Visual effect here
        float dist = Vector2.Distance(attacker.Grid, receiver.Grid);
        float duration = dist * BULLET_SPEED;
        EffectManager.Instance.ShootMonsterBullet(attacker.transform.localPosition, receiver.transform.localPosition, duration);
        StartCoroutine(MonsterAttackMonsterCallbackCoroutine(attacker, receiver, end, duration));
    }

    /// <summary>
    /// Orders normal monsters for power activation. Monsters whose ChargeActivePower() returned
    /// true and whose power is not dynamic come first, all others come after, and each group keeps
    /// list order. ChargeActivePower runs on each normal monster that has an active power every
    /// time this method is called, and monsters that are not normal are left out entirely.
    /// </summary>
    public List<TileMonster> GetActivePowerMonsters()
    {
        List<TileMonster> notChargedMonsters = new List<TileMonster>();
        List<TileMonster> chargedMonsters = new List<TileMonster>();

        for (int i = 0; i < m_monsterList.Count; i++)
        {
            if (m_monsterList[i].IsNormal)
            {
                // A true value here sends the monster to notChargedMonsters, the later group.
                bool charged = true;
                if (m_monsterList[i].ActivePower != null &&
                    m_monsterList[i].ChargeActivePower() && !m_monsterList[i].ActivePower.m_isDynamic)
                {
                    charged = false;
                }

                if (charged)
                {
                    notChargedMonsters.Add(m_monsterList[i]);
                }
                else
                {
                    chargedMonsters.Add(m_monsterList[i]);
                }                
            }
        }

        List<TileMonster> monsters = new List<TileMonster>();
        monsters.AddRange(chargedMonsters);
        monsters.AddRange(notChargedMonsters);

        notChargedMonsters.Clear();
        chargedMonsters.Clear();
        
        return monsters;
    }

    /// <summary>
    /// Sums Damage over active monsters only; life-core monsters waiting to revive are not counted.
    /// </summary>
    public int GetTotalMonstersDamage()
    {
        int totalDamage = 0;
        for (int i = 0; i < m_monsterList.Count; i++)
        {
            totalDamage += m_monsterList[i].Damage;
        }
        return totalDamage;
    }

    /// <summary>
    /// Fires one active power and returns how long the caller should wait for it. The delay starts
    /// at 1.5 seconds and is kept by powers that don't set it, such as DASH, SPIT_FIRE, ROCKET and
    /// SPAWN_MONSTER. Powers that find no target set it to 0. Any delay above 0 marks the user with
    /// ActivatingPower(true) before returning.
    /// </summary>
    public float TriggerMonsterActivePower(MonsterActivePower power)
    {
        float delay = 1.5f;

        switch (power.m_activeType)
        {
            case ACTIVE_MONSTER_POWER_TYPE.ARROW_FREEZER:
                // ARROW_FREEZER targets direction tiles that are not already disabled, found by
                // scanning every board cell.
                List<TileDirection> dirTileList = new List<TileDirection>();

                for (int row = 0; row < GameUtils.BOARD_HEIGHT; row++)
                {
                    for (int col = 0; col < GameUtils.BOARD_WIDTH; col++)
                    {
                        Tile tile = m_boardManager.GetTile(col, row);

                        if (tile != null)
                        {
                            if (tile.TileType == TILE_TYPE.DIRECTION)
                            {
                                if (!tile.IsDisabled)
                                {
                                    dirTileList.Add((TileDirection)tile);
                                }                                
                            }
                        }
                    }
                }

                if (dirTileList.Count > 0)
                {
                    delay = 0.0f;
                    // Ordinary users fire at least one bullet, while a boss uses m_bossBulletCount
                    // as it is; either way the count is capped at the number of candidates. For
                    // example, m_bulletCount 0 with 3 candidates gives 1 bullet, and a boss with
                    // m_bossBulletCount 5 and 3 candidates gives 3.
                    int bulletCount = Mathf.Max(1, power.m_bulletCount);
                    if (power.GetUser().MonsterType == MONSTER_TYPE.BOSS)
                    {
                        bulletCount = power.m_bossBulletCount;
                    }
                    bulletCount = Mathf.Min(bulletCount, dirTileList.Count);

                    for (int i = 0; i < bulletCount; i++)
                    {
                        if (dirTileList.Count > 0)
                        {
                            // Each target is picked at random and removed below, so no tile is hit
                            // twice in one activation.
                            int index = Random.Range(0, dirTileList.Count);

                            float _delay = ShootMonsterPowerToTarget(power, dirTileList[index]);
                            // The effect on the tile is applied by
                            // TriggerMonsterActivePowerCoroutine only when the bullet arrives.
                            StartCoroutine(TriggerMonsterActivePowerCoroutine(power, dirTileList[index], null, _delay));

                            // Each bullet adds 0.1 seconds on top of the longest flight so far:
                            // flights of 0.3 then 0.18 give max(0, 0.3) + 0.1 = 0.4, then max(0.4,
                            // 0.18) + 0.1 = 0.5.
                            delay = Mathf.Max(delay, _delay) + 0.1f;

                            dirTileList.RemoveAt(index);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    delay = 0.0f;
                }                
                break;
            case ACTIVE_MONSTER_POWER_TYPE.DASH:
                AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_DASHER);
                m_boardManager.DashMonster(power.GetUser());
                break;
            case ACTIVE_MONSTER_POWER_TYPE.DESERTIFY:
                // DESERTIFY targets collectible, unsealed tiles; potions count unless they are
                // already poison.
                List<Tile> tileList1 = new List<Tile>();

                for (int row = 0; row < GameUtils.BOARD_HEIGHT; row++)
                {
                    for (int col = 0; col < GameUtils.BOARD_WIDTH; col++)
                    {
                        Tile tile = m_boardManager.GetTile(col, row);

                        if (tile != null)
                        {
                            if (GameUtils.IsTileCollectible(tile) && !tile.IsSealed)
                            {
                                if (tile.TileType == TILE_TYPE.POTION)
                                {
                                    TilePotion potion = (TilePotion)tile;
                                    if (potion.PotionType != POTION_TYPE.POISON)
                                    {
                                        tileList1.Add(potion);
                                    }
                                }
                                else
                                {
                                    tileList1.Add(tile);
                                }
                            }
                        }
                    }
                }

                // Same bullet count and delay rules as ARROW_FREEZER; each tile hit later becomes
                // a plain TILE.
                if (tileList1.Count > 0)
                {
                    delay = 0.0f;
                    int bulletCount = Mathf.Max(1, power.m_bulletCount);
                    if (power.GetUser().MonsterType == MONSTER_TYPE.BOSS)
                    {
                        bulletCount = power.m_bossBulletCount;
                    }
                    bulletCount = Mathf.Min(bulletCount, tileList1.Count);

                    for (int i = 0; i < bulletCount; i++)
                    {
                        if (tileList1.Count > 0)
                        {
                            int index = Random.Range(0, tileList1.Count);

                            float _delay = ShootMonsterPowerToTarget(power, tileList1[index]);
                            StartCoroutine(TriggerMonsterActivePowerCoroutine(power, tileList1[index], null, _delay));

                            delay = Mathf.Max(delay, _delay) + 0.1f;

                            tileList1.RemoveAt(index);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    delay = 0.0f;
                }
                break;
            case ACTIVE_MONSTER_POWER_TYPE.DRILL:
                // DRILL picks random directions until the neighbouring cell is on the board and
                // holds a tile that is neither the alien nor a monster; after 2000 tries it gives
                // up with delay 0.
                Vector2 targetGrid = Vector2.zero;
                bool targetFound = false;

                int count = 0;
                while (true)
                {
                    if (++count > 2000)
                    {
                        Debug.LogWarning("DRILL: Infinite loop occured!");
                        break;
                    }
                    DIRECTION randDir = GameUtils.GetRandomDirection();
                    Vector2 move = GameUtils.GetMoveFromDirection(randDir);
                    targetGrid = power.GetUser().Grid + move;

                    if (GameUtils.IsTileWithinBoundary(targetGrid))
                    {
                        Tile tile = m_boardManager.GetTile(targetGrid);

                        if (tile != null)
                        {
                            if (tile.TileType != TILE_TYPE.ALIEN && tile.TileType != TILE_TYPE.MONSTER)
                            {
                                // The facing is set only for the chosen direction, before the
                                // board moves the user.
                                power.GetUser().SetSpriteFacing(randDir);
                                targetFound = true;
                                break;
                            }
                        }
                    }
                }

                if (targetFound)
                {
                    m_boardManager.MoveToTargetTile(power.GetUser(), targetGrid, true);
                }
                else
                {
                    delay = 0.0f;
                }

                break;
            case ACTIVE_MONSTER_POWER_TYPE.HEALER:
                // HEALER candidates are all active monsters, the user included, sorted by
                // TileMonster.SortByHealth(true). The first bulletCount of them are healed at
                // once, and the healing wave effect is given 1.0 second.
                List<TileMonster> lowestHealthMonsters = GetLowestHealthMonsters();

                if (lowestHealthMonsters.Count > 0)
                {
                    delay = 1.0f;

                    int bulletCount = Mathf.Max(1, power.m_bulletCount);
                    if (power.GetUser().MonsterType == MONSTER_TYPE.BOSS)
                    {
                        bulletCount = power.m_bossBulletCount;
                    }
                    bulletCount = Mathf.Min(bulletCount, lowestHealthMonsters.Count);

                    int targetMonsterIndex = 0;
                    for (int i = 0; i < bulletCount; i++)
                    {
                        EffectManager.Instance.ShootHealingWave(power.GetUser().transform.localPosition,
                                                                lowestHealthMonsters[targetMonsterIndex].transform.localPosition, delay);

                        // The heal is a share of the target's own MaxHealth set by m_value1, not a
                        // fixed amount.
                        int healAmount = GameUtils.GetValueByPercentage(lowestHealthMonsters[targetMonsterIndex].MaxHealth, power.m_value1);
                        lowestHealthMonsters[targetMonsterIndex].Heal(healAmount, true);

                        targetMonsterIndex++;
                    }

                    // A boss with m_bossBulletCount 0 heals nobody and plays no sound, but the
                    // delay stays 1.0.
                    if (bulletCount > 0)
                    {
                        AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_HEALING_WAVE);
                    }
                }
                else
                {
                    delay = 0.0f;
                }
                break;
            case ACTIVE_MONSTER_POWER_TYPE.JUMP:
                // JUMP draws random grids that keep the user's whole size on the board: on a
                // 7-wide board a 2-wide user gets w = 6, so x is drawn from 0 to 5.
                int count2 = 0;
                Vector2 targetGrid2 = Vector2.zero;
                Vector2 size = power.GetUser().Size;
                int w = GameUtils.BOARD_WIDTH - (int)size.x + 1;
                int h = GameUtils.BOARD_HEIGHT - (int)size.y + 1;
                while (true)
                {
                    if (++count2 > 5000)
                    {
                        Debug.Log("Infinite loop");
                        break;
                    }

                    targetGrid2.x = Random.Range(0, w);
                    targetGrid2.y = Random.Range(0, h);

                    // Draws that land on the user's current grid are skipped, but they still count
                    // towards the 5000-try limit.
                    if (power.GetUser().IsOnSameGrid(targetGrid2))
                    {
                        continue;
                    }

                    bool moveable = m_boardManager.IsMoveable(power.GetUser(), (int)targetGrid2.x, (int)targetGrid2.y, size);
                    if (moveable)
                    {
                        break;
                    }
                }

                // Landing damage is not dealt here; it is in TriggerRemainingActivePower.
                if (count2 < 5000)
                {
                    m_boardManager.JumpToTile(power.GetUser(), targetGrid2, power.m_range, 0.4f);
                    AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_JUMPER_JUMP);
                }
                else
                {
                    delay = 0.0f;
                }
                break;
            case ACTIVE_MONSTER_POWER_TYPE.POISON_POTION:
                // POISON_POTION targets unsealed potions that are not already poison; each potion
                // hit becomes poison with m_value1 as its value when the bullet lands.
                List<TilePotion> potionList2 = new List<TilePotion>();

                for (int row = 0; row < GameUtils.BOARD_HEIGHT; row++)
                {
                    for (int col = 0; col < GameUtils.BOARD_WIDTH; col++)
                    {
                        Tile tile = m_boardManager.GetTile(col, row);

                        if (tile != null)
                        {
                            if (tile.TileType == TILE_TYPE.POTION)
                            {
                                if (!tile.IsSealed)
                                {
                                    TilePotion potion = (TilePotion)tile;
                                    if (potion.PotionType != POTION_TYPE.POISON)
                                    {
                                        potionList2.Add(potion);
                                    }
                                }
                            }
                        }
                    }
                }

                if (potionList2.Count > 0)
                {
                    delay = 0.0f;
                    int bulletCount = Mathf.Max(1, power.m_bulletCount);
                    if (power.GetUser().MonsterType == MONSTER_TYPE.BOSS)
                    {
                        bulletCount = power.m_bossBulletCount;
                    }
                    bulletCount = Mathf.Min(bulletCount, potionList2.Count);

                    for (int i = 0; i < bulletCount; i++)
                    {
                        if (potionList2.Count > 0)
                        {
                            int index = Random.Range(0, potionList2.Count);

                            float _delay = ShootMonsterPowerToTarget(power, potionList2[index]);
                            StartCoroutine(TriggerMonsterActivePowerCoroutine(power, potionList2[index], null, _delay));

                            delay = Mathf.Max(delay, _delay) + 0.1f;

                            potionList2.RemoveAt(index);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    delay = 0.0f;
                }
                break;
            case ACTIVE_MONSTER_POWER_TYPE.SEAL_ITEM:
                // SEAL_ITEM uses the same candidate filter as DESERTIFY, but seals the tiles
                // instead of replacing them.
                List<Tile> tileList2 = new List<Tile>();

                for (int row = 0; row < GameUtils.BOARD_HEIGHT; row++)
                {
                    for (int col = 0; col < GameUtils.BOARD_WIDTH; col++)
                    {
                        Tile tile = m_boardManager.GetTile(col, row);

                        if (tile != null)
                        {
                            if (GameUtils.IsTileCollectible(tile) && !tile.IsSealed)
                            {
                                if (tile.TileType == TILE_TYPE.POTION)
                                {
                                    TilePotion potion = (TilePotion)tile;
                                    if (potion.PotionType != POTION_TYPE.POISON)
                                    {
                                        tileList2.Add(potion);
                                    }
                                }
                                else
                                {
                                    tileList2.Add(tile);
                                }
                            }
                        }
                    }
                }

                if (tileList2.Count > 0)
                {
                    delay = 0.0f;
                    int bulletCount = Mathf.Max(1, power.m_bulletCount);
                    if (power.GetUser().MonsterType == MONSTER_TYPE.BOSS)
                    {
                        bulletCount = power.m_bossBulletCount;
                    }
                    bulletCount = Mathf.Min(bulletCount, tileList2.Count);

                    for (int i = 0; i < bulletCount; i++)
                    {
                        if (tileList2.Count > 0)
                        {
                            int index = Random.Range(0, tileList2.Count);

                            float _delay = ShootMonsterPowerToTarget(power, tileList2[index]);
                            StartCoroutine(TriggerMonsterActivePowerCoroutine(power, tileList2[index], null, _delay));

                            delay = Mathf.Max(delay, _delay) + 0.1f;

                            tileList2.RemoveAt(index);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    delay = 0.0f;
                }
                break;
            case ACTIVE_MONSTER_POWER_TYPE.SPIT_FIRE:
                // SPIT_FIRE acts at once. Single-width users get the range from grid and facing,
                // and larger users also pass their size. Every cell in range shows a fire effect,
                // and the alien takes a share of the user's Damage set by m_value1 if it stands in
                // one.
                List<Vector2> burnList = null;

                if (power.GetUser().SizeX == 1)
                {
                    burnList = m_boardManager.GetGridList((RangeBasic)power.m_range, power.GetUser().Grid, power.GetUser().Grid, power.GetUser().Facing, false);
                }
                else
                {
                    burnList = m_boardManager.GetGridList((RangeBasic)power.m_range, power.GetUser().Grid, power.GetUser().Grid, power.GetUser().Size, power.GetUser().Facing, false);
                }

                for (int i = 0; i < burnList.Count; i++)
                {
                    Tile tile = m_boardManager.GetTile(burnList[i]);
                    if (tile != null && tile.TileType == TILE_TYPE.ALIEN)
                    {
                        int dmg = GameUtils.GetValueByPercentage(power.GetUser().Damage, power.m_value1);
                        m_boardManager.Alien.TakeDamage(dmg, power.GetUser(), DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.NONE, 0.0f);
                    }

                    Vector3 pos = GameUtils.GetTilePosition(burnList[i]);
                    // Raises the fire effect 30 units above the tile's position.
                    pos.y += 30.0f;
                    EffectManager.Instance.ShowFX(FX.FIRE_BURN, pos);
                }

                EffectManager.Instance.ShowFX(FX.SPIT_FIRE, power.GetUser().transform.localPosition);
                AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_SPITFIRE);
                break;
            case ACTIVE_MONSTER_POWER_TYPE.TRANSFORM_TILE:
                // For TRANSFORM_TILE with m_fromType ALL_TILES, any unsealed, enabled tile
                // qualifies unless it is a monster, the alien or already of m_toType; otherwise
                // only tiles of m_fromType qualify. Poison potions are always left out.
                List<Tile> tileList3 = new List<Tile>();

                for (int row = 0; row < GameUtils.BOARD_HEIGHT; row++)
                {
                    for (int col = 0; col < GameUtils.BOARD_WIDTH; col++)
                    {
                        Tile tile = m_boardManager.GetTile(col, row);

                        if (tile != null && !tile.IsSealed && !tile.IsDisabled)
                        {
                            bool canTransform = false;

                            if (power.m_fromType == TILE_TYPE.ALL_TILES && power.m_toType != tile.TileType &&
                                tile.TileType != TILE_TYPE.MONSTER && tile.TileType != TILE_TYPE.ALIEN)
                            {
                                canTransform = true;
                            }
                            else if (tile.TileType == power.m_fromType)
                            {
                                canTransform = true;
                            }

                            if (tile.TileType == TILE_TYPE.POTION)
                            {
                                if (((TilePotion)tile).PotionType == POTION_TYPE.POISON)
                                {
                                    canTransform = false;
                                }
                            }

                            if (canTransform)
                            {
                                tileList3.Add(tile);
                            }
                        }
                    }
                }

                if (tileList3.Count > 0)
                {
                    delay = 0.0f;
                    int bulletCount = Mathf.Max(1, power.m_bulletCount);
                    if (power.GetUser().MonsterType == MONSTER_TYPE.BOSS)
                    {
                        bulletCount = power.m_bossBulletCount;
                    }
                    bulletCount = Mathf.Min(bulletCount, tileList3.Count);

                    for (int i = 0; i < bulletCount; i++)
                    {
                        if (tileList3.Count > 0)
                        {
                            int index = Random.Range(0, tileList3.Count);

                            float _delay = ShootMonsterPowerToTarget(power, tileList3[index]);
                            StartCoroutine(TriggerMonsterActivePowerCoroutine(power, tileList3[index], null, _delay));

                            delay = Mathf.Max(delay, _delay) + 0.1f;

                            tileList3.RemoveAt(index);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    delay = 0.0f;
                }
                break;
            case ACTIVE_MONSTER_POWER_TYPE.SPAWN_WALL_THORN:
                // SPAWN_WALL_THORN asks the board for a random wall not already chosen, retrying
                // up to 1000 times per bullet; a null wall also ends the search as a failure.
                int bulletCount2 = Mathf.Max(1, power.m_bulletCount);
                if (power.GetUser().MonsterType == MONSTER_TYPE.BOSS)
                {
                    bulletCount2 = power.m_bossBulletCount;
                }
                List<WallBase> wallList = new List<WallBase>(bulletCount2);

                for (int i = 0; i < bulletCount2; i++)
                {
                    int countBreak = 0;
                    WallBase wall = null;
                    do
                    {
                        wall = m_boardManager.GetRandomWallForThorn();
                        if (++countBreak > 1000)
                        {
                            wall = null;
                            break;
                        }
                    }
                    while (wallList.Contains(wall));

                    if (wall != null)
                    {
                        float _delay = ShootMonsterPowerToTarget(power, wall);
                        StartCoroutine(TriggerMonsterActivePowerCoroutine(power, null, wall, _delay));

                        // Unlike the tile powers, delay here is the latest wall's flight plus 1.0
                        // second, not the running maximum plus 0.1.
                        delay = _delay + 1.0f;
                        wallList.Add(wall);
                    }
                    else
                    {
                        delay = 0.0f;
                        break;
                    }
                }
                break;
            case ACTIVE_MONSTER_POWER_TYPE.ROCKET:
                // ROCKET draws random directions until the neighbouring cell is on the board,
                // checking only the boundary and not what the cell holds; the rocket's damage is a
                // share of the user's Damage set by m_value1.
                DIRECTION dir = GameUtils.GetRandomDirection();
                int countRocket = 0;
                while (countRocket < 1000)
                {
                    Vector2 move = GameUtils.GetMoveFromDirection(dir);
                    Vector2 grid = power.GetUser().Grid + move;
                    if (GameUtils.IsTileWithinBoundary(grid))
                    {
                        break;
                    }
                    countRocket++;
                    dir = GameUtils.GetRandomDirection();
                }

                if (countRocket < 1000)
                {
                    int damage = GameUtils.GetValueByPercentage(power.GetUser().Damage, power.m_value1);
                    m_boardManager.LaunchRobotRocket(power.GetUser(), dir, damage, power.m_range, power.m_range2);
                }
                else
                {
                    delay = 0.0f;
                }
                break;
            case ACTIVE_MONSTER_POWER_TYPE.SPAWN_TOWER:
                // SPAWN_TOWER places each tower on a random cell whose tile is not the alien, a
                // monster or a tower and was not picked earlier in this call; 1000 failed draws
                // end the loop with delay 0.
                int bulletCount3 = Mathf.Max(1, power.m_bulletCount);
                if (power.GetUser().MonsterType == MONSTER_TYPE.BOSS)
                {
                    bulletCount3 = power.m_bossBulletCount;
                }
                List<Tile> tileList4 = new List<Tile>(bulletCount3);

                for (int i = 0; i < bulletCount3; i++)
                {
                    Tile tile = null;
                    int countBreak = 0;
                    while (true)
                    {
                        Vector2 grid = GameUtils.GetRandomGrid();
                        tile = m_boardManager.GetTile(grid);

                        if (tile != null)
                        {
                            if (tile.TileType != TILE_TYPE.ALIEN && tile.TileType != TILE_TYPE.MONSTER && tile.TileType != TILE_TYPE.TOWER)
                            {
                                if (!tileList4.Contains(tile))
                                {
                                    break;
                                }
                            }
                        }

                        if (++countBreak > 1000)
                        {
                            tile = null;
                            break;
                        }
                    }

                    if (tile != null)
                    {
                        float _delay = ShootMonsterPowerToTarget(power, tile);
                        StartCoroutine(TriggerMonsterActivePowerCoroutine(power, tile, null, _delay));

                        // delay is the latest flight plus 0.4 seconds.
                        delay = _delay + 0.4f;
                        tileList4.Add(tile);
                    }
                    else
                    {
                        delay = 0.0f;
                        break;
                    }
                }
                break;
            case ACTIVE_MONSTER_POWER_TYPE.SPAWN_MONSTER:
                // SPAWN_MONSTER does nothing here but keeps the default 1.5 delay, so the user is
                // still marked as activating.
                break;
            case ACTIVE_MONSTER_POWER_TYPE.DAMAGE_AMPLIFIER:
                // DAMAGE_AMPLIFIER fires a big bullet at the alien. The damage roll happens in the
                // coroutine when the bullet lands, and the caller waits for the flight plus 0.4
                // seconds.
                float _delay2 = ShootMonsterBulletEffect(power.GetUser(), m_boardManager.Alien, true);
                StartCoroutine(TriggerMonsterActivePowerCoroutine(power, null, null, _delay2));

                delay = _delay2 + 0.4f;
                break;
        }

        if (delay > 0.0f)
        {
            power.GetUser().ActivatingPower(true);
            Debug.Log("Activated " + power.m_id);
        }
        else
        {
            Debug.Log("No power activated!");
        }

        return delay;
    }

    /// <summary>
    /// Finishes powers that have a second stage, and only JUMP has one here; a null power does
    /// nothing. The landing hits every cell in the jump range around the user's current grid. Tiles
    /// other than monsters and the alien are destroyed, and the alien takes a share of the user's
    /// Damage set by m_value1 as melee damage.
    /// </summary>
    public void TriggerRemainingActivePower(MonsterActivePower power)
    {
        if (power != null)
        {
            switch (power.m_activeType)
            {
                case ACTIVE_MONSTER_POWER_TYPE.JUMP:
                    List<Vector2> landGridList = null;

                    if (power.GetUser().SizeX == 1)
                    {
                        landGridList = m_boardManager.GetGridList((RangeBasic)power.m_range, power.GetUser().Grid, power.GetUser().Grid, power.GetUser().Facing, false);
                    }
                    else
                    {
                        landGridList = m_boardManager.GetGridList((RangeBasic)power.m_range, power.GetUser().Grid, power.GetUser().Grid, power.GetUser().Size, power.GetUser().Facing, false);
                    }

                    for (int i = 0; i < landGridList.Count; i++)
                    {
                        Tile tile = m_boardManager.GetTile(landGridList[i]);
                        if (tile != null && tile.TileType != TILE_TYPE.MONSTER)
                        {
                            if (tile.TileType != TILE_TYPE.ALIEN)
                            {
                                m_boardManager.DestroyTile(tile, DESTROYED_EFFECT_TYPE.DESTROY);
                            }
                            else
                            {
                                int dmg = GameUtils.GetValueByPercentage(power.GetUser().Damage, power.m_value1);
                                m_boardManager.Alien.TakeDamage(dmg, power.GetUser(), DAMAGE_TYPE.EFFECT, 
                                                                DAMAGE_EFFECT_TYPE.MELEE, 0.0f);
                            }
                        }
                    }

                    FX jumpSmoke = FX.JUMP_LAND_SMOKE;
                    if (power.GetUser().MonsterType == MONSTER_TYPE.BOSS)
                    {
                        jumpSmoke = FX.JUMP_LAND_BOSS_SMOKE;
                    }

                    EffectManager.Instance.ShowFX(jumpSmoke, power.GetUser().transform.localPosition);

                    // Single-width users use the default camera shake, while wider users pass
                    // explicit shake values.
                    if (power.GetUser().SizeX == 1)
                    {
                        EffectManager.Instance.ShakeCamera();
                    }
                    else
                    {
                        EffectManager.Instance.ShakeCamera(125, 125, 0.22f);
                    }

                    AudioManager.Instance.PlaySoundEffect(AudioManager.GetAudioVariation(Audio.ROBOT_JUMPER_LANDED_1, 3));

                    break;
            }
        }
    }

    /// <summary>
    /// Alien attack entry point. It adds the alien's bonus melee damage against this monster, rolls
    /// a critical hit with the alien's rate for this monster, and shows the critical label before
    /// passing on to the general overload.
    /// </summary>
    public bool ResolveMonsterBeingAttacked(TileMonster monster, Alien alien, DAMAGE_TYPE type, DAMAGE_EFFECT_TYPE eftType, bool triggerPower, float delay = 0.0f)
    {
        int damage = alien.Damage + alien.GetBonusMeleeDamage(alien.Damage, monster);
        int criticalRate = alien.GetCriticalRate(monster);

        if (GameUtils.IsCriticalHit(criticalRate))
        {
            damage = GameUtils.GetCriticalDamage(damage);
            EffectManager.Instance.ShowCriticalLabel(monster.transform.localPosition);
        }

        return ResolveMonsterBeingAttacked(monster, damage, alien, type, eftType, triggerPower, delay);
    }

    /// <summary>
    /// Applies damage and the victim's passive reaction, returning true when the caller should
    /// treat the monster as destroyed. Passives react only when IsHit() is true, triggerPower is
    /// set and the monster is neither stunned nor frozen. A life-core monster takes no damage: an
    /// alien attack on it counts as destroyed, and any other damage type returns false.
    /// </summary>
    public bool ResolveMonsterBeingAttacked(TileMonster monster, int damage, TileUnit attacker, DAMAGE_TYPE type, DAMAGE_EFFECT_TYPE eftType = DAMAGE_EFFECT_TYPE.MELEE, bool triggerPower = true, float delay = 0.0f)
    {
        if (!monster.IsLifeCore)
        {
            if (monster.IsHit())
            {
                if (monster.PassivePower != null && triggerPower && !monster.IsStunned && !monster.IsFrozen)
                {
                    if (type == DAMAGE_TYPE.ALIEN)
                    {
                        // Alien damage is applied as MELEE before the passive reacts, so the
                        // passive runs even if this hit killed the monster.
                        monster.TakeDamage(damage, attacker, DAMAGE_TYPE.MELEE, eftType, delay);

                        switch (monster.PassivePower.m_passiveType)
                        {
                            case PASSIVE_MONSTER_POWER_TYPE.INVINCIBLE_SHIELD:
                                monster.ActivatingPassivePower();

                                StatusEffect statusEffect = new StatusEffect(STATUS_EFFECT_TYPE.INVINCIBLE, 2);
                                monster.AddStatusEffect(statusEffect, false);
                                break;
                            case PASSIVE_MONSTER_POWER_TYPE.REFLECT_ATTACK:
                                monster.ActivatingPassivePower();

                                // Reflected damage is the alien's BaseDamage, multiplied by 1.5
                                // and rounded up for a boss: a base of 7 gives ceil(10.5) = 11.
                                int dmg = m_boardManager.Alien.BaseDamage;
                                if (monster.MonsterType == MONSTER_TYPE.BOSS)
                                {
                                    dmg = Mathf.CeilToInt(dmg * 1.5f);
                                }
                                m_boardManager.Alien.TakeDamage(dmg, attacker, DAMAGE_TYPE.EFFECT, eftType, 0.0f);
                                break;
                            case PASSIVE_MONSTER_POWER_TYPE.PUSH_ALIEN:
                                break;
                            case PASSIVE_MONSTER_POWER_TYPE.STEAL_ENERGY:
                                monster.ActivatingPassivePower();

                                // The crystal fly-out is only visual; the mana taken from the
                                // alien equals the monster's Damage.
                                EffectManager.Instance.FlyCollectibleToUI(m_boardManager.GetUITargetPos(COLLECTIBLE_TYPE.CRYSTAL), monster.transform.localPosition, COLLECTIBLE_TYPE.CRYSTAL, 0, 1, 80.0f, 150.0f);
                                m_boardManager.Alien.ConsumeMana(monster.Damage);
                                break;
                        }
                    }
                    else if (type == DAMAGE_TYPE.WEAPON)
                    {
                        switch (monster.PassivePower.m_passiveType)
                        {
                            case PASSIVE_MONSTER_POWER_TYPE.ABSORB_WEAPON:
                                monster.ActivatingPassivePower();

                                // The monster still takes the full hit below, and its bonus damage
                                // grows by the same amount: bonus 2 hit for 5 becomes 7.
                                int bonusDmg = monster.BonusDamage + damage;
                                monster.SetBonusDamage(bonusDmg);

                                AudioManager.Instance.PlaySoundEffect(Audio.ROBOT_AMPLIFY_WEAPON);
                                break;
                            case PASSIVE_MONSTER_POWER_TYPE.WEAKEN_WEAPON:
                                monster.ActivatingPassivePower();

                                // Halves the weapon hit, rounding up, so 5 becomes ceil(2.5) = 3.
                                damage = Mathf.CeilToInt(damage * 0.5f);
                                break;
                            case PASSIVE_MONSTER_POWER_TYPE.BLOCK_WEAPON:
                                monster.ActivatingPassivePower();

                                if (monster.WeaponBlockerCount > 0)
                                {
                                    // The blocker removal waits for the same delay as the damage,
                                    // and is skipped if the monster is inactive by then.
                                    StartCoroutine(RemoveWeaponBlockerCoroutine(monster, delay));
                                }
                                monster.SetWeaponBlockerCount(-1, true);
                                break;
                        }

                        monster.TakeDamage(damage, attacker, DAMAGE_TYPE.WEAPON, eftType, delay);
                    }
                    else
                    {
                        monster.TakeDamage(damage, attacker, type, eftType, delay);
                    }
                }
                else
                {
                    monster.TakeDamage(damage, attacker, type, eftType, delay);
                }
            }
            // Not hit
            else
            {
                monster.TakeDamage(damage, attacker, type, eftType, delay);
            }

            bool destroyed = monster.IsDied;

            // A monster with a LIFE_CORE passive that dies and is not already waiting moves to the
            // life-core list. Its death animation plays after delay, and destroyed is cleared so
            // the caller does not treat it as destroyed.
            if (destroyed && monster.PassivePower != null && monster.PassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.LIFE_CORE && m_lifecoreMonsterList.IndexOf(monster) < 0)
            {
                AddLifecoreMonster(monster);
                StartCoroutine(SpawnLifecoreCoroutine(monster, delay));

                destroyed = false;
            }

            return destroyed;
        }
        else
        {
            if (type == DAMAGE_TYPE.ALIEN)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Heals every active STEAL_CRYSTAL monster by value; life-core monsters are not visited.
    /// </summary>
    public void UpdateCrystalStealer(int value)
    {
        for (int i = 0; i < m_monsterList.Count; i++)
        {
            if (m_monsterList[i].PassivePower != null && m_monsterList[i].PassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.STEAL_CRYSTAL)
            {
                m_monsterList[i].Heal(value, true);
            }
        }
    }

    /// <summary>
    /// Sets the Damage of each active MIMIC_ENERGY monster to the given mana; other monsters are
    /// unchanged.
    /// </summary>
    public void UpdateMimicMonsters(int mana)
    {
        for (int i = 0; i < m_monsterList.Count; i++)
        {
            UpdateMimicMonster(m_monsterList[i], mana);
        }
    }

    public void UpdateMimicMonster(TileMonster monster, int mana)
    {
        if (monster.PassivePower != null && monster.PassivePower.m_passiveType == PASSIVE_MONSTER_POWER_TYPE.MIMIC_ENERGY)
        {
            monster.SetDamage(mana);
        }
    }

    /// <summary>
    /// Steps every waiting life-core monster once, and those whose StepLifeCore returns true are
    /// revived. The return is 0.9 seconds if at least one monster revived, else 0, and the board
    /// reset coroutine for each revived monster uses the same 0.9.
    /// </summary>
    public float UpdateLifecoreMonsters()
    {
        float revive = 0f;

        int i = 0;
        while (i < m_lifecoreMonsterList.Count)
        {
            if (m_lifecoreMonsterList[i].StepLifeCore())
            {
                revive = 0.9f;
                AudioManager.Instance.PlaySoundEffect(Audio.RESURRECTION);
                EffectManager.Instance.ShowFX(FX.REVIVE_ALIEN, m_lifecoreMonsterList[i].transform.localPosition);
                StartCoroutine(m_boardManager.ResetMonsterCoroutine(m_lifecoreMonsterList[i], revive));

                // The index is not advanced after RemoveAt, because the next monster has shifted
                // into slot i.
                AddMonster(m_lifecoreMonsterList[i]);
                m_lifecoreMonsterList.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        return revive;
    }

    /// <summary>
    /// Life-core monsters also step their status effects while they wait.
    /// </summary>
    public void UpdateMonstersStatusEffectStep()
    {
        for (int i = 0; i < m_monsterList.Count; i++)
        {
            m_monsterList[i].UpdateStatusEffectsStep();
        }

        for (int i = 0; i < m_lifecoreMonsterList.Count; i++)
        {
            m_lifecoreMonsterList[i].UpdateStatusEffectsStep();
        }
    }

    /// <summary>
    /// Status effects are cleared and SetIsLifeCore(true, 2) is called before the move. After the
    /// move, a waiting monster is out of m_monsterList and so is missed by every attack, targeting
    /// and power lookup that reads that list.
    /// </summary>
    public void AddLifecoreMonster(TileMonster monster, bool updateSprite = false)
    {
        monster.ClearStatusEffects();
        monster.SetIsLifeCore(true , 2);
        if (updateSprite)
        {
            monster.UpdateSprite();
        }

        m_monsterList.Remove(monster);
        m_lifecoreMonsterList.Add(monster);
    }

    public bool RemoveLifecoreMonster(TileMonster monster)
    {
        return m_lifecoreMonsterList.Remove(monster);
    }

    /// <summary>
    /// Only reports: dead monsters are collected and handed to MonstersRemoveCallback, but
    /// m_monsterList is not changed here. Returns true when any were found, even if nothing is
    /// subscribed.
    /// </summary>
    public bool CleanDeadMonsters()
    {
        List<TileMonster> monsterList = new List<TileMonster>();

        for (int i = 0; i < m_monsterList.Count; i++)
        {
            if (m_monsterList[i].IsDied)
            {
                monsterList.Add(m_monsterList[i]);
            }            
        }

        if (monsterList.Count > 0)
        {
            if (MonstersRemoveCallback != null)
            {
                MonstersRemoveCallback(monsterList);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Random pick among selectable monsters other than excludeMonster; returns null with one
    /// monster or fewer, or when none of the others is selectable.
    /// </summary>
    public TileMonster GetOtherMonster(TileMonster excludeMonster)
    {
        if (m_monsterList.Count <= 1)
        {
            return null;
        }

        List<int> indexOfMonsters = new List<int>(m_monsterList.Count - 1);

        for (int i = 0; i < m_monsterList.Count; i++)
        {
            if ((m_monsterList[i] != excludeMonster) && m_monsterList[i].IsSelectable)
            {                
                indexOfMonsters.Add(i);
            }
        }

        if (indexOfMonsters.Count == 0)
        {
            return null;
        }

        int rand = Random.Range(0, indexOfMonsters.Count);
        int index = indexOfMonsters[rand];
        return m_monsterList[index];
    }

    /// <summary>
    /// Returns a sorted copy of every active monster, selectable or not, so callers can index it
    /// without changing the order of m_monsterList.
    /// </summary>
    public List<TileMonster> GetLowestHealthMonsters()
    {
        List<TileMonster> monsters = new List<TileMonster>(m_monsterList.Count);
        monsters.AddRange(m_monsterList);
        monsters.Sort(TileMonster.SortByHealth(true));

        return monsters;
    }

    public TileMonster GetNearestMonster(int fromX, int fromY)
    {
        return GetMonsterByDistance(fromX, fromY, true);
    }

    public TileMonster GetFarthestMonster(int fromX, int fromY)
    {
        return GetMonsterByDistance(fromX, fromY, false);
    }

    /// <summary>
    /// Compares squared distances, so no square root is needed: from (0,0), a monster at (3,4)
    /// scores 25. Only selectable monsters count, and ties keep the earlier list entry because the
    /// comparisons are strict. The starting value 10000 means a nearest search skips monsters whose
    /// squared distance is 10000 or more.
    /// </summary>
    public TileMonster GetMonsterByDistance(int fromX, int fromY, bool isNearest)
    {
        if (m_monsterList.Count == 0)
        {
            return null;
        }

        int chosenIndex = -1;

        int distX, distY;
        int dist;
        int compDist = 10000;

        if (!isNearest)
        {
            compDist = -1;
        }
        
        for (int i = 0; i < m_monsterList.Count; i++)
        {
            if (m_monsterList[i].IsSelectable)
            {
                distX = m_monsterList[i].X - fromX;
                distY = m_monsterList[i].Y - fromY;

                dist = distX * distX + distY * distY;

                if (isNearest)
                {
                    if (dist < compDist)
                    {
                        chosenIndex = i;
                        compDist = dist;
                    }
                }
                else
                {
                    if (dist > compDist)
                    {
                        chosenIndex = i;
                        compDist = dist;
                    }
                }
            }
        }        

        if (chosenIndex >= 0)
        {
            return m_monsterList[chosenIndex];
        }

        return null;
    }

    public void AddMonster(TileMonster monster)
    {
        m_monsterList.Add(monster);
    }

    /// <summary>
    /// Indexes into the active list; an index out of range throws.
    /// </summary>
    public void RemoveMonster(int index)
    {
        RemoveMonster(m_monsterList[index]);
    }

    /// <summary>
    /// Clears the weapon target first so the removed monster also loses TARGETED_BY_WEAPON; returns
    /// false if the monster was not in the active list.
    /// </summary>
    public bool RemoveMonster(TileMonster monster)
    {
        if (m_weaponTargetMonster == monster)
        {
            SetWeaponTargetMonster(null);
        }

        return m_monsterList.Remove(monster);
    }

    /// <summary>
    /// The wall overload measures from the user's grid to the wall's grid, then uses the shared
    /// drawing code.
    /// </summary>
    private float ShootMonsterPowerToTarget(MonsterActivePower power, WallBase targetWall)
    {
        float dist = Vector2.Distance(power.GetUser().Grid, targetWall.GetGrid());
        return ShootMonsterPowerToTarget(power, targetWall.transform, dist);
    }

    private float ShootMonsterPowerToTarget(MonsterActivePower power, Tile targetTile)
    {
        float dist = Vector2.Distance(power.GetUser().Grid, targetTile.Grid);
        return ShootMonsterPowerToTarget(power, targetTile.transform, dist);
    }

    /// <summary>
    /// Draws the power bullet with the user's PowerShootType and returns the flight time, dist
    /// times BULLET_SPEED.
    /// </summary>
    private float ShootMonsterPowerToTarget(MonsterActivePower power, Transform targetTrans, float dist)
    {
        float duration = dist * BULLET_SPEED;

        EffectManager.Instance.ShootMonsterPower(power.GetUser().transform.localPosition, targetTrans.localPosition, 
                                                duration, power.GetUser().PowerShootType);

        return duration;
    }

    private IEnumerator RemoveWeaponBlockerCoroutine(TileMonster monster, float delay)
    {
        if (delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // The work is skipped if the monster's GameObject has been deactivated by the time the
        // wait ends.
        if (monster.gameObject.activeSelf)
        {
            monster.RemoveWeaponBlocker(true);
        }
    }

    /// <summary>
    /// Plays the destroy animation after the hit's delay and refreshes the sprite, while the
    /// monster stays tracked in the life-core list; an inactive GameObject skips both.
    /// </summary>
    public IEnumerator SpawnLifecoreCoroutine(TileMonster monster, float delay)
    {
        if (delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        if (monster.gameObject.activeSelf)
        {
            monster.PlayDeadAnimation(DESTROYED_EFFECT_TYPE.DESTROY);
            monster.UpdateSprite();
        }
    }

    /// <summary>
    /// Applies a power's effect on impact. Only the argument its type uses is read: a tile for the
    /// tile powers, a wall for SPAWN_WALL_THORN, and neither for DAMAGE_AMPLIFIER.
    /// </summary>
    private IEnumerator TriggerMonsterActivePowerCoroutine(MonsterActivePower power, Tile targetTile, WallBase targetWall, float delay = 0.0f)
    {
        if (delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        switch (power.m_activeType)
        {
            case ACTIVE_MONSTER_POWER_TYPE.ARROW_FREEZER:
                targetTile.SetIsDisabled(true);
                AudioManager.Instance.PlaySoundEffect(Audio.POWER_FROST);
                break;
            case ACTIVE_MONSTER_POWER_TYPE.DESERTIFY:
                m_boardManager.ModifyTile(targetTile.Grid, TILE_TYPE.TILE, -1);
                AudioManager.Instance.PlaySoundEffect(Audio.POWER_TRANSFORM);
                break;
            case ACTIVE_MONSTER_POWER_TYPE.POISON_POTION:
                TilePotion potion = (TilePotion)targetTile;
                potion.SetValue(power.m_value1);
                potion.SetPotionType(POTION_TYPE.POISON, 0);
                AudioManager.Instance.PlaySoundEffect(Audio.TILE_POTION_POISON);
                break;
            case ACTIVE_MONSTER_POWER_TYPE.SEAL_ITEM:
                targetTile.SetIsSealed(true, false);
                AudioManager.Instance.PlaySoundEffect(Audio.POWER_FROST);
                break;
            case ACTIVE_MONSTER_POWER_TYPE.TRANSFORM_TILE:
                // Lava is spawned through its own board call with m_value1; any other m_toType is
                // a plain tile change.
                if (power.m_toType != TILE_TYPE.LAVA)
                {
                    m_boardManager.ModifyTile(targetTile.Grid, power.m_toType, -1);
                }
                else
                {
                    m_boardManager.SpawnLavaTile(targetTile.Grid, power.m_value1);
                }
                AudioManager.Instance.PlaySoundEffect(Audio.POWER_TRANSFORM);
                break;
            case ACTIVE_MONSTER_POWER_TYPE.DAMAGE_AMPLIFIER:
                // Integer Random.Range excludes its upper bound, hence the +1: m_value1 2 and
                // m_value2 4 give a multiplier of 2, 3 or 4, so Damage 10 deals 20 to 40.
                int randomMultiplier = Random.Range(power.m_value1, power.m_value2 + 1);
                int finalDamage = (power.GetUser().Damage * randomMultiplier);
                m_boardManager.Alien.TakeDamage(finalDamage, power.GetUser(), DAMAGE_TYPE.EFFECT, DAMAGE_EFFECT_TYPE.WEAPON);
                break;
            case ACTIVE_MONSTER_POWER_TYPE.SPAWN_WALL_THORN:
                // Wall thorns and towers get a value that is a share of the alien's MaxHealth set
                // by m_value1.
                int value = GameUtils.GetValueByPercentage(m_boardManager.Alien.MaxHealth, power.m_value1);
                m_boardManager.SpawnWallThorn(targetWall, value);
                AudioManager.Instance.PlaySoundEffect(Audio.POWER_TRANSFORM);
                break;
            case ACTIVE_MONSTER_POWER_TYPE.SPAWN_TOWER:
                int value2 = GameUtils.GetValueByPercentage(m_boardManager.Alien.MaxHealth, power.m_value1);
                m_boardManager.SpawnRobotTower(targetTile, value2);
                AudioManager.Instance.PlaySoundEffect(Audio.POWER_TRANSFORM);
                break;
        }
    }
}
