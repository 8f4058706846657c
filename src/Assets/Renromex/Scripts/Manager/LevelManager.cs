/*
 * Builds and serves the tiles, drop sequences and monster lists for the level held in the current
 * game session. InitLevelManager must run first: it loads the level data, fills one reusable tile
 * stack per tile type, works out the base gold value and builds the initial, regular and obstacle
 * drop sequences. During play, GetDropTileFromDropset and GetItemDropTileFromDropset hand out
 * tiles in order and rebuild their sequence when it runs out, while NextWave and PrevWave rebuild
 * both sequences for the new wave. Wave and turn counters are shared state that the turn and wave
 * queries read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelManager :  MonoBehaviour {
    
    public GameObject m_tilePrefab;
    public GameObject m_monsterPrefab;
    public GameObject m_alienPrefab;
    public GameObject m_tileMimicPrefab;
    public Transform m_poolRoot;

    /// <summary>
    /// One stack per tile type, added in enum order; GetTileFromPool and AddTileToPool index it by
    /// the tile type's integer value.
    /// </summary>
    private List<Stack<Tile>> m_tilePools;

    /// <summary>
    /// Drawn once, front to back, through m_initialIndex; unlike the other two lists it is never
    /// refilled.
    /// </summary>
    List<DropTile> m_initialDropList;
    List<DropTile> m_dropList;
    List<DropTile> m_obstacleDropList;
    
    /// <summary>
    /// POOL_SIZE is the number of tiles made for each type; the MAX_ constants below lower that
    /// number for single types, and MAX_DROP_SIZE lowers it for every loot type.
    /// </summary>
    private const int POOL_SIZE = 49;
    private const int MAX_ALIEN_SIZE = 4;
    private const int MAX_MONSTER_SIZE = 7;
    private const int MAX_PORTAL_SIZE = 15;
    private const int MAX_DECOY_SIZE = 10;
    private const int MAX_LAVA_SIZE = 30;
    private const int MAX_DROP_SIZE = 20;
    private const int MAX_STONE_PORTAL_SIZE = 15;
    private const int MAX_ROCKET_SIZE = 7;
    private const int TILE_TYPE_COUNT = 22;

    LevelData m_levelData;
    int m_initialIndex;
    int m_dropsetIndex;
    int m_obstacleDropIndex;
    /// <summary>
    /// Count how many times the obstacle and regular sequences have been rebuilt within the current
    /// wave; the count picks which special drops are added on each rebuild.
    /// </summary>
    int m_obstacleDropsetTurn;
    int m_dropsetTurn;
    int m_currentWave;
    int m_currentTurn;
    int m_maxTurn;
    bool m_hideWarning;
    bool m_guaranteeSpeedReward;
    int m_baseGoldValue;
    int m_commonRobotHP;
    int m_itemDropCount;
    bool m_isItemDropFiltered;
    /// <summary>
    /// Seeded from the daily event seed, so the same seed and call order give the same monster
    /// group picks.
    /// </summary>
    System.Random m_sysRandom;

    public LevelMonsterData GetLevelMonsterData(int monsterId)
    {
        // Searches only the current wave's list and returns the first entry with a matching index.
        List<LevelMonsterData> levelMonsterList = m_levelData.m_monsterLists[m_currentWave];
        for (int i = 0; i < levelMonsterList.Count; ++i)
        {
            if (levelMonsterList[i].m_monsterIndex == monsterId)
            {
                return levelMonsterList[i];
            }
        }

        Debug.LogWarning(monsterId + " monster id not found!");
        return null;
    }

    /// <summary>
    /// Without groups the stored wave list itself is returned. With groups, a new list holds every
    /// ungrouped monster followed by random picks from each group.
    /// </summary>
    public List<LevelMonsterData> GetLevelMonsterDataList()
    {
        int groupCount = m_levelData.GetMonsterGroupCount(m_currentWave);

        if (groupCount > 0)
        {
            List<LevelMonsterData> monsterDataList = new List<LevelMonsterData>();
            for (int i = 0; i < m_levelData.m_monsterLists[m_currentWave].Count; ++i)
            {
                if (m_levelData.m_monsterLists[m_currentWave][i].IsMonsterInGroup() == false)
                {
                    monsterDataList.Add(m_levelData.m_monsterLists[m_currentWave][i]);
                }
            }

            for (int i = 0; i < groupCount; ++i)
            {
                int counter = 0;
                List<LevelMonsterData> levelMonsterList = m_levelData.GetMonsterListByGroup(m_currentWave, i);

                int[] monsterCount = new int[levelMonsterList.Count];

                // Draws until the group's configured count is reached, skipping any member already
                // picked 3 times. Example: a group of A and B with a count of 4 can come out A, B,
                // A, A but never A four times.
                while (counter < m_levelData.m_groupCountLists[m_currentWave][i])
                {
                    int index = m_sysRandom.Next(levelMonsterList.Count);

                    if (monsterCount[index] < 3) //max 3 monster per group
                    {
                        monsterDataList.Add(levelMonsterList[index]);
                        counter++;
                        monsterCount[index]++;
                    }
                }
            }

            return monsterDataList;
        }

        return m_levelData.m_monsterLists[m_currentWave];
    }

    public float GetATKMultiplier()
    {
        return m_levelData.m_atkMultiplier1;
    }

    public float GetHPMultiplier1()
    {
        return m_levelData.m_hpMultiplier1;
    }

    public float GetHPMultiplier2()
    {
        return m_levelData.m_hpMultiplier2;
    }

    public int GetLevelExpReward()
    {
        return m_levelData.m_exp;
    }

    public LEVEL_TYPE LevelType
    {
        get { return m_levelData.m_levelType; }
    }

    public int GetBaseGoldValue()
    {
        return m_baseGoldValue;
    }

    public List<List<int>> GetFixedWallBouncesInfo()
    {
		return m_levelData.m_fixedWallInfoList;
    }

    public List<int> GetWallBouncesInfo()
    {
		return m_levelData.m_wallInfoList;
    }

    public int GetLevelIndex()
    {
        return m_levelData.m_levelIndex;
    }

    public bool IsFirstWave()
    {
        return m_currentWave == 0;
    }

    public bool IsLastWave()
    {
        // A SURVIVE level never reports a last wave.
        return m_levelData.m_levelType!= LEVEL_TYPE.SURVIVE && m_currentWave == m_levelData.m_totalWaves - 1;
    }

    public bool HasPresetBoard()
    {
        return m_levelData.m_isFixedBoard;
    }

    public bool HasBoardFeature(BOARD_FEATURE feature)
    {
        // True only when every bit of the given flags is set; asking for two combined features
        // with just one set returns false.
        return (m_levelData.m_boardFeature & feature) == feature;
    }

    public BOARD_FEATURE BoardFeature {
        get { return m_levelData.m_boardFeature; }
    }

    public int BoardPortalPairCount
    {
        get { return m_levelData.m_boardPortalPairs; }
    }

    public int TileJumperPairCount
    {
        get { return m_levelData.m_tileJumperPairs; }
    }

    public int WallPortalPairCount {
        get { return m_levelData.m_wallPortalPairs; }
    }

    public int TileMimicCount {
        get { return m_levelData.m_tileMimicCount; }
    }

    public int StonePortalCount {
        get { return m_levelData.m_stonePortalCount; }
    }

    public ShopItem GetBonusReward()
    {
        return m_levelData.m_rewardItem;
    }

    public List<DropTile> InitPresetBoardTileList()
    {
        return m_levelData.m_fixedDropTileList;
    }

    public bool IsLevelEnding()
    {
        // True on the turn after the limit: with m_maxTurn 20 this holds when m_currentTurn is 21.
        if (m_levelData.m_levelType == LEVEL_TYPE.DAILY && (m_currentTurn - 1) == m_maxTurn)
        {
            return true;
        }
        return false;
    }

    public int MaxTurns {
        get { return m_maxTurn; }
    }

    public bool IsEndOfTurn()
    {
        if (m_levelData.m_levelType == LEVEL_TYPE.SURVIVE)
        {
            // True once the current turn passes the limit: with m_maxTurn 20, turn 20 gives 0 and
            // is false, turn 21 gives -1 and is true.
            return (m_maxTurn - m_currentTurn) < 0;
        }
        return false;
    }

    public int CurrentWave
    {
        get { return m_currentWave; }
    }

    public int TotalWaves
    {
        get { return m_levelData.m_totalWaves; }
    }

    public int CurrentTurn
    {
        get { return m_currentTurn; }
    }

    public bool HideWarning
    {
        get { return m_hideWarning; }
    }

    public bool IsGuaranteeSpeedReward
    {
        get { return m_guaranteeSpeedReward; }
    }

    /// <summary>
    /// Both wave steps rebuild the drop sequences; past the last configured dropset
    /// UpdateDropsetData leaves the current ones in place.
    /// </summary>
    public void NextWave()
    {
        m_currentWave++;
        UpdateDropsetData(m_currentWave);
    }

    public void PrevWave()
    {
        m_currentWave--;
        UpdateDropsetData(m_currentWave);
    }

    public void NextTurn()
    {
        m_currentTurn++;
    }

    /// <summary>
    /// Raises only m_maxTurn; _CloseToLastTurns still works from the level's configured turn count.
    /// </summary>
    public void AddMaxTurns(int count)
    {
        m_maxTurn += count;
    }

	/// <summary>
	/// Must be called before any other member, since they all read m_levelData, the pools or the
	/// drop lists set here.
	/// </summary>
	public void InitLevelManager()
    {
        m_currentWave = 0;
        m_initialIndex = 0;
        m_currentTurn = 0;
        m_itemDropCount = 0;
        m_isItemDropFiltered = false;
        m_sysRandom = new System.Random(ParseManager.Instance.GetDailyEventSeed());
        m_tilePools = InitTilePools();
        m_levelData = Singleton<GameSession>.Instance.GetLevelData();
        m_maxTurn = m_levelData.m_levelTurns;

        // Non-daily levels take the configured gold value. Daily levels use the computed HP of the
        // monster with index 21 as both base gold value and the HP every other daily monster is
        // scaled by.
        if (m_levelData.m_levelType != LEVEL_TYPE.DAILY)
        {
            m_baseGoldValue = m_levelData.m_baseGoldValue;
        }
        else
        {
            for (int i = 0; i < m_levelData.m_monsterLists.Count; ++i)
            {
                for (int j = 0; j < m_levelData.m_monsterLists[i].Count; ++j)
                {
                    LevelMonsterData monster = m_levelData.m_monsterLists[i][j];
                    if (monster.m_monsterIndex == 21)
                    {
                        int hp, atk;
                        // m_commonRobotHP is still unset here, which is fine because this
                        // monster's branch in CalculateMonsterStat does not read it.
                        CalculateMonsterStat(monster, out hp, out atk);
                        m_baseGoldValue = hp;
                        m_commonRobotHP = hp;
                        // The break leaves only the inner loop, so a matching monster in a later
                        // wave overwrites the value taken from an earlier one.
                        break;
                    }
                }
            }
            Debug.Log("Base Gold Value: " + m_baseGoldValue);
        }

        //hard cap
        if (m_levelData.m_maxGoldValue > 0 && m_baseGoldValue > m_levelData.m_maxGoldValue)
        {
            m_baseGoldValue = m_levelData.m_maxGoldValue;
        }

        // Splits the initial dropset into non-direction and direction tiles, then shuffles the
        // first part and spreads the directions through it.
        List<List<DropTile>> initList = InitMultiTileListFromDropsetData(m_levelData.m_initialDropset);
        m_initialDropList = GenerateDropsetFromMultiDropsetList(initList[0], initList[1]);

        UpdateDropsetData(m_currentWave);
    }

    /// <summary>
    /// Starts from the stored values and changes them only for DAILY and COLOR levels. In DAILY
    /// levels monsters other than index 21 scale by m_commonRobotHP, which InitLevelManager sets.
    /// </summary>
    public void CalculateMonsterStat(LevelMonsterData monster, out int hp, out int atk)
    {
        hp = monster.m_hp;
        atk = monster.m_atk;

        if (m_levelData.m_levelType == LEVEL_TYPE.DAILY)
        {
            if (monster.m_monsterIndex == 21)
            {
                int level = ParseManager.Instance.GetDailyPlayerLevel();
                // Adds i times the multiplier for each level from 2 up, flooring each step.
                // Example: hp 10, multiplier 2, level 3 gives floor(10 + 4) = 14, then floor(14 +
                // 6) = 20.
                for (int i = 2; i <= level; ++i)
                {
                    hp = Mathf.FloorToInt(hp + (i * m_levelData.m_hpMultiplier1));
                }
            }
            else
            {
                hp = Mathf.FloorToInt(m_commonRobotHP * hp * m_levelData.m_hpMultiplier2);
            }

            // Attack comes from the final HP; with hp 20 and a multiplier of 0.5 it is 10.
            atk = Mathf.FloorToInt(hp * m_levelData.m_atkMultiplier1);
        }
        else if (m_levelData.m_levelType == LEVEL_TYPE.COLOR)
        {
            int baseDamage = (int)Singleton<UserPlayer>.Instance.UnitStat.m_baseDamage;

            // Attack uses the already scaled HP times the stored attack, so both multipliers
            // affect it.
            hp = Mathf.CeilToInt(baseDamage * hp * m_levelData.m_hpMultiplier1);
            atk = Mathf.CeilToInt(hp * atk * m_levelData.m_atkMultiplier1);
        }
    }

	public DropTile GetInitialDropTileFromPool()
    {
        // Returns the current entry and then moves on; reading past the end of the list throws, so
        // callers must stay within its length.
        return m_initialDropList[m_initialIndex++];
    }

    public DropTile GetDropTileFromDropset()
    {
        // The tile is taken before any rebuild, so the last tile of the old sequence is still
        // returned.
        DropTile tile = m_dropList[m_dropsetIndex++];

        if (m_dropsetIndex == m_dropList.Count)
        {
            m_dropsetIndex = 0;
            ++m_dropsetTurn;
            // Waves beyond the configured dropsets reuse the last one.
            int dropIndex = m_currentWave;
            if (dropIndex >= m_levelData.m_dropsetList.Count)
            {
                dropIndex = m_levelData.m_dropsetList.Count - 1;
            }

            List<List<DropTile>> multiList = InitMultiTileListFromDropsetData(m_levelData.m_dropsetList[dropIndex]);
            m_dropList = GenerateDropsetFromMultiDropsetList(multiList[0], multiList[1]);

            // Special drops are chosen by how many times this sequence has been rebuilt in the
            // wave, counted above.
            List<SpecialDropData> specialDropList = m_levelData.m_specialDropsetList[dropIndex].GetSpecialDropDataList(m_dropsetTurn);
            if (specialDropList.Count > 0)
            {
                AddSpecialDropDataList(specialDropList, m_dropList);
                Debug.Log("Adding Special Tiles");
            }
        }

        return tile;
    }

    public DropTile GetItemDropTileFromDropset()
    {
        // The obstacle sequence keeps its shuffled order and is not interleaved with direction
        // tiles.
        DropTile tile = m_obstacleDropList[m_obstacleDropIndex++];
        

        if (m_obstacleDropIndex == m_obstacleDropList.Count)
        {
            m_obstacleDropIndex = 0;
            ++m_obstacleDropsetTurn;
            int dropIndex = m_currentWave;
            if (dropIndex >= m_levelData.m_obstacleDropsetList.Count)
            {
                dropIndex = m_levelData.m_obstacleDropsetList.Count - 1;
            }

            m_obstacleDropList = InitTileListFromDropsetData(m_levelData.m_obstacleDropsetList[dropIndex]);
            // A rebuilt list has loot again, so the loot filter must be allowed to run once more.
            m_isItemDropFiltered = false;
            GameUtils.Shuffle<DropTile>(m_obstacleDropList);

            List<SpecialDropData> specialDropList = m_levelData.m_specialObstacleDropsetList[dropIndex].GetSpecialDropDataList(m_obstacleDropsetTurn);
            if (specialDropList.Count > 0)
            {
                AddSpecialDropDataList(specialDropList, m_obstacleDropList);
                Debug.Log("Adding Special Obstacle Drop");
            }
        }

        // Counts every loot tile handed out since InitLevelManager; the count is never reset on a
        // new wave.
        if (GameUtils.IsLootItem(tile.TileType))
        {
            ++m_itemDropCount;
            if (m_itemDropCount >= Global.GameData.GetMaxLootCount(m_levelData.m_levelType))
            {
                // When the limit is reached, every loot entry is removed from the current list
                // once, and drawing restarts from its first remaining entry.
                if (!m_isItemDropFiltered)
                {
                    for (int i = 0; i < m_obstacleDropList.Count; ++i)
                    {
                        if (GameUtils.IsLootItem(m_obstacleDropList[i].TileType))
                        {
                            m_obstacleDropList.RemoveAt(i);
                            // Steps back so the entry that moved into the removed slot is also
                            // checked.
                            --i;
                        }
                    }

                    m_obstacleDropIndex = 0;
                    m_isItemDropFiltered = true;

                    Debug.Log("Loot reaches limit, only spawn Potion and Crystal");
                }
            }
        }

        return tile;
    }

    public Tile GetTileFromPool(TILE_TYPE type)
    {
        // Stack.Pop throws InvalidOperationException when the type's stack is empty.
        return m_tilePools[(int)type].Pop();
    }

    public void AddTileToPool(Tile tile)
    {
        // Resets the transform and stops any animation so a reused tile starts from a neutral
        // state before it returns to its type's stack.
        tile.transform.localPosition = Vector3.zero;
        tile.transform.parent = m_poolRoot;
        tile.transform.localEulerAngles = Vector3.zero;

        tk2dSpriteAnimator animator = tile.GetComponent<tk2dSpriteAnimator>();
        if (animator != null)
        {
            animator.Stop();
            animator.enabled = false;
        }

        m_tilePools[(int)tile.TileType].Push(tile);
    }

    public void SetHideWarning(bool value)
    {
        m_hideWarning = value;
    }

    public void SetGuaranteeSpeedReward(bool value)
    {
        m_guaranteeSpeedReward = value;
    }

    /// <summary>
    /// Does nothing when the wave has no dropset of its own, so the current lists, indices and
    /// rebuild counts stay as they are. Otherwise both sequences start again from index 0.
    /// </summary>
    void UpdateDropsetData(int wave)
    {
        if (wave < m_levelData.m_dropsetList.Count)
        {
            m_dropsetIndex = 0;
            m_obstacleDropIndex = 0;
            m_dropsetTurn = 0;
            m_obstacleDropsetTurn = 0;

            // Non-fixed regular dropsets are split, shuffled and interleaved; fixed ones keep the
            // authored order.
            if (!m_levelData.m_dropsetList[wave].m_isFixedDropset)
            {
                List<List<DropTile>> initList = InitMultiTileListFromDropsetData(m_levelData.m_dropsetList[wave]);
                m_dropList = GenerateDropsetFromMultiDropsetList(initList[0], initList[1]);

                List<SpecialDropData> specialDropList = m_levelData.m_specialDropsetList[wave].GetSpecialDropDataList(m_dropsetTurn);
                if (specialDropList.Count > 0)
                {
                    AddSpecialDropDataList(specialDropList, m_dropList);
                    Debug.Log("Adding Special Tiles");
                }
            }
            else
            {
                m_dropList = InitTileListFromDropsetData(m_levelData.m_dropsetList[wave]);
            }

            // Indexed by the same wave, so the obstacle and special dropset lists must have at
            // least as many entries as the regular one.
            if (!m_levelData.m_obstacleDropsetList[wave].m_isFixedDropset)
            {
                m_obstacleDropList = InitTileListFromDropsetData(m_levelData.m_obstacleDropsetList[wave]);
                GameUtils.Shuffle<DropTile>(m_obstacleDropList);

                List<SpecialDropData> specialDropList = m_levelData.m_specialObstacleDropsetList[wave].GetSpecialDropDataList(m_obstacleDropsetTurn);
                if (specialDropList.Count > 0)
                {
                    AddSpecialDropDataList(specialDropList, m_obstacleDropList);
                    Debug.Log("Adding Special Obstacle Drop");
                }
            }
            else
            {
                m_obstacleDropList = InitTileListFromDropsetData(m_levelData.m_obstacleDropsetList[wave]);
            }

            Debug.Log("Refresh Dropset... using wave " + wave);
        }
    }
    
    /// <summary>
    /// Each type gets up to POOL_SIZE inactive tiles under m_poolRoot. Monster, alien and mimic
    /// tiles come from their own prefabs that already carry their component; every other type adds
    /// its component to the generic tile prefab.
    /// </summary>
    List<Stack<Tile>> InitTilePools()
    {
        List<Stack<Tile>> tilePools = new List<Stack<Tile>>();

        for (int i = 0; i < TILE_TYPE_COUNT; ++i)
        {
            TILE_TYPE type = (TILE_TYPE)i;
            Stack<Tile> tilePool = new Stack<Tile>(POOL_SIZE);

            for (int counter = 0; counter < POOL_SIZE; ++counter)
            {
                GameObject prefab = m_tilePrefab;
                switch ((TILE_TYPE)i)
                {
                    case TILE_TYPE.MONSTER:
                        prefab = m_monsterPrefab;
                        break;
                    case TILE_TYPE.ALIEN:
                        prefab = m_alienPrefab;
                        break;
                    case TILE_TYPE.MIMIC:
                        prefab = m_tileMimicPrefab;
                        break;
                    default:
                        break;
                }

                // limit type instantiation
                if (type == TILE_TYPE.ALIEN && counter == MAX_ALIEN_SIZE) { break; }
                if (type == TILE_TYPE.PORTAL && counter == MAX_PORTAL_SIZE) { break; }
                if (type == TILE_TYPE.MIMIC && counter == MAX_DECOY_SIZE) { break; }
                if (type == TILE_TYPE.MONSTER && counter == MAX_MONSTER_SIZE) { break; }
                if (type == TILE_TYPE.LAVA && counter == MAX_LAVA_SIZE) { break; }
                if (type == TILE_TYPE.ROCKET && counter == MAX_ROCKET_SIZE) { break; }

                if (GameUtils.IsLootItem(type) && counter == MAX_DROP_SIZE)
                {
                    break;
                }
                
                GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
                go.transform.parent = m_poolRoot;

                Tile tile = null;
                switch (type)
                {
                    case TILE_TYPE.DIRECTION:
                        tile = go.AddComponent<TileDirection>();
                        tile.name = "Arrow " + (counter + 1);
                        break;
                    case TILE_TYPE.MONSTER:
                        tile = go.GetComponent<TileMonster>();
                        tile.name = "Monster " + (counter + 1);
                        break;
                    case TILE_TYPE.OBSTACLE:
                        tile = go.AddComponent<TileObstacle>();
                        tile.name = "Obstacle " + (counter + 1);
                        break;
                    case TILE_TYPE.POTION:
                        tile = go.AddComponent<TilePotion>();
                        tile.name = "Potion " + (counter + 1);
                        break;
                    case TILE_TYPE.CRYSTAL:
                        tile = go.AddComponent<TileCrystal>();
                        tile.name = "Crystal " + (counter + 1);
                        break;
                    case TILE_TYPE.TILE:
                        tile = go.AddComponent<Tile>();
                        tile.name = "Tile " + (counter + 1);
                        break;
                    case TILE_TYPE.WEAPON:
                        tile = go.AddComponent<TileWeapon>();
                        tile.name = "Weapon " + (counter + 1);
                        break;
                    case TILE_TYPE.PORTAL:
                        tile = go.AddComponent<TilePortal>();
                        tile.name = "Portal " + (counter + 1);
                        break;
                    case TILE_TYPE.MIMIC:
                        tile = go.GetComponent<TileMimic>();
                        tile.name = "Mimic " + (counter + 1);
                        break;
                    case TILE_TYPE.LAVA:
                        tile = go.AddComponent<TileLava>();
                        tile.name = "Lava " + (counter + 1);
                        break;
                    case TILE_TYPE.SMALL_SPARK:
                        tile = go.AddComponent<TileSmallSpark>();
                        tile.name = "SmallSpark " + (counter + 1);
                        break;
                    case TILE_TYPE.BIG_SPARK:
                        tile = go.AddComponent<TileBigSpark>();
                        tile.name = "BigSpark " + (counter + 1);
                        break;
                    case TILE_TYPE.SUPREME_SPARK:
                        tile = go.AddComponent<TileSupremeSpark>();
                        tile.name = "RareSpark " + (counter + 1);
                        break;
                    case TILE_TYPE.SMALL_GOLD:
                        tile = go.AddComponent<TileSmallGold>();
                        tile.name = "SmallGold " + (counter + 1);
                        break;
                    case TILE_TYPE.MEDIUM_GOLD:
                        tile = go.AddComponent<TileMediumGold>();
                        tile.name = "MediumGold " + (counter + 1);
                        break;
                    case TILE_TYPE.BIG_GOLD:
                        tile = go.AddComponent<TileBigGold>();
                        tile.name = "BigGold " + (counter + 1);
                        break;
                    case TILE_TYPE.COLLECTION:
                        tile = go.AddComponent<TileCollection>();
                        tile.name = "Collection " + (counter + 1);
                        break;
                    case TILE_TYPE.ALIEN:
                        tile = go.GetComponent<Alien>();
                        tile.name = "Alien " + (counter + 1);
                        break;
                    
                    case TILE_TYPE.ROCKET:
                        tile = go.AddComponent<TileRocket>();
                        tile.name = "Rocket " + (counter + 1);
                        break;
                    case TILE_TYPE.TOWER:
                        tile = go.AddComponent<TileTower>();
                        tile.name = "Tower " + (counter + 1);
                        break;

                    case TILE_TYPE.JUMP:
                        tile = go.AddComponent<TileJumper>();
                        tile.name = "TileJump " + (counter + 1);
                        break;

                    case TILE_TYPE.STONE_PORTAL:
                        tile = go.AddComponent<TileStonePortal>();
                        tile.name = "StonePortal " + (counter + 1);
                        break;
                }

                if (tile != null)
                {
                    // Collectible tiles are drawn one sorting step above their sprite's own order.
                    if (GameUtils.IsTileCollectible(tile))
                    {
                        tile.SetSortingLayer(tile.Sprite.SortingOrder + 1);
                    }

                    tile.SetTileState(TILE_STATE.REST);
                    tilePool.Push(tile);
                }
            }

            if (tilePool.Count > 0)
            {
                tilePools.Add(tilePool);
            }
        }

        return tilePools;
    }

    /// <summary>
    /// Expands each entry into m_count copies, in entry order and without shuffling.
    /// </summary>
    List<DropTile> InitTileListFromDropsetData(DropSetData dropset)
    {
        List<DropTile> initList = new List<DropTile>();

        for (int i = 0; i < dropset.m_dropList.Count; ++i)
        {
            DropData dropData = dropset.m_dropList[i];
            for (int j = 0; j < dropData.m_count; ++j)
            {
                DropTile dropTile = new DropTile(dropData.m_type, dropData.m_tag, dropData.m_tagBool);
                initList.Add(dropTile);
            }
        }

        return initList;
    }

    /// <summary>
    /// A nonnegative m_dropIndex inserts every copy at that index, so later copies land in front of
    /// earlier ones. Otherwise each copy goes to a random index from 0 to Count - 1, which never
    /// appends after the last entry.
    /// </summary>
    void AddSpecialDropDataList(List<SpecialDropData> specialList, List<DropTile> dropList)
    {
        for (int i = 0; i < specialList.Count; ++i)
        {
            for (int j = 0; j < specialList[i].m_dropData.m_count; ++j)
            {
                DropTile dropTile = new DropTile(specialList[i].m_dropData.m_type, specialList[i].m_dropData.m_tag, specialList[i].m_dropData.m_tagBool);

                int index = 0;
                if (specialList[i].m_dropIndex >= 0)
                {
                    index = specialList[i].m_dropIndex;
                }
                else
                {
                    index = Random.Range(0, dropList.Count);
                }
                
                dropList.Insert(index, dropTile);
            }
        }
    }

    /// <summary>
    /// Callers rely on the order: index 0 holds non-direction tiles and index 1 holds direction
    /// tiles.
    /// </summary>
    List<List<DropTile>> InitMultiTileListFromDropsetData(DropSetData dropset)
    {
        List<DropTile> initList = new List<DropTile>();
        List<DropTile> initDirList = new List<DropTile>();

        for (int i = 0; i < dropset.m_dropList.Count; ++i)
        {
            DropData dropData = dropset.m_dropList[i];
            for (int j = 0; j < dropData.m_count; ++j)
            {
                DropTile dropTile = new DropTile(dropData.m_type, dropData.m_tag, dropData.m_tagBool);

                if (dropData.m_type != TILE_TYPE.DIRECTION)
                {
                    initList.Add(dropTile);
                }
                else
                {
                    initDirList.Add(dropTile);
                }
            }
        }

        return new List<List<DropTile>>() { initList, initDirList };
    }

    /// <summary>
    /// Shuffles the main list, then inserts direction tiles from the end of dirList every 2 to 4
    /// positions, going back to the start when the position runs past the end.
    /// </summary>
    List<DropTile> GenerateDropsetFromMultiDropsetList(List<DropTile> dropsetList, List<DropTile> dirList)
    {
        GameUtils.Shuffle<DropTile>(dropsetList);

        int index = 0;
        int counter = 0;

        while (dirList.Count > 0)
        {
            if (++counter > 10000)
            {
                Debug.LogWarning("Infinite occured during tile pool generation!");
                break;
            }

            // Example: with 10 tiles, a step of 3 inserts at 3 and moves to 4; a step of 2 then
            // inserts at 6. An empty main list never takes an insert, so the 10000 step cap ends
            // the loop and the direction tiles are left out.
            index += Random.Range(2, 5);
            if (index < dropsetList.Count)
            {
                dropsetList.Insert(index, dirList[dirList.Count - 1]);
                dirList.RemoveAt(dirList.Count - 1);
                ++index;
            }
            else
            {
                index = 0;
            }
        }

        return dropsetList;
    }

    public void _CloseToLastTurns()
    {
        // Jumps to 80 percent of the configured turns, rounded up: 25 turns gives turn 20.
        m_currentTurn = Mathf.CeilToInt(m_levelData.m_levelTurns * 0.8f);
        Debug.Log("Current Turn: " + m_currentTurn);
    }
}
