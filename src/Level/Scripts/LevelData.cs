using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class LevelData : System.IComparable<LevelData>
{
    public string 						m_name;						    	// Level name
    public string 						m_displayName;						// Level name shown to user
    public int							m_levelIndex;							// Level index
    public int							m_staminaCost;						    // How much this level requires
    public int							m_exp;									// How much exp this level awards
    public int                          m_ticketPoint;                          // How many TPs
    public int                          m_baseGoldValue;                        // Minimum gold value
    public int                          m_maxGoldValue;                         // Maximum gold value
    public int                          m_maxLootCount;                         // Maximum number of drops
    public bool                         m_isFixedBoard;                         // Board is not random
    public LEVEL_TYPE                   m_levelType;                            // Level type
    public int                          m_levelTurns;                           // Level turns
    public ShopItem                     m_rewardItem;                           // Reward when completed
    public float                        m_hpMultiplier1;                        // HP multiplier compare to a level, without numerical/turns change
    public float                        m_hpMultiplier2;                        // HP multiplier compare to a level, with numerical/turns change
    public float                        m_atkMultiplier1;                       // Attack multiplier compare to a level, will takes min value
    public int                          m_fromLevel;
    public int                          m_toLevel;
    public int                          m_boardPortalPairs = 0;                 // Portal pairs setting
    public int                          m_tileJumperPairs = 0;                  // Board tile jump pairs
    public int                          m_wallPortalPairs = 0;                  // Wall portal pairs
    public int                          m_tileMimicCount = 0;                   // Ground mimic tiles
    public int                          m_stonePortalCount = 0;                 // Island stone portal count
    public BOARD_FEATURE                m_boardFeature;                         // special feature applied to the board
	
	public List<List<ShopItem>>         m_daily1RewardLists;						        // Daily set 1 reward items
	public List<List<ShopItem>>         m_daily2RewardLists;						        // Daily set 2 reward items

    // Drop settings
    public bool							m_isSpecificDrop;						// drop is specific
    public List<DropTile>				m_fixedDropTileList;					// fixed drop lists
    public DropSetData					m_initialDropset;						// init drop set
    public List<DropSetData>			m_dropsetList;							// Drop set list
    public List<SpecialDropSetData>		m_specialDropsetList;					// Special Drop set list

    // Monster settings
    public int							m_totalWaves;							// Total waves
    public List<int>					m_monsterCounts;						// Total monsters
    public List<List<int>>				m_groupCountLists;						// Group monsters in each wave
    public List<List<LevelMonsterData>>	m_monsterLists;							// Monster lists in each wave

    // Obstacle settings
    public List<DropSetData>			m_obstacleDropsetList;					// Obstacle set list
    public List<SpecialDropSetData>		m_specialObstacleDropsetList;			// Special obstacle set list
    public List<List<int>>              m_fixedWallInfoList;                    // All wall infos on the board
    public List<int>                    m_wallInfoList;                         // Random generated walls on board height X 2

    /// <summary>
    /// Defaults for code-created levels: 3 waves, 20 turns, stamina cost 5, up to 10 loot drops.
    /// Reward and wall lists stay null rather than empty, so readers must check them before
    /// indexing.
    /// </summary>
    public LevelData()
    {
        m_name = "Level";
        m_displayName = m_name;
        m_levelIndex = 0;
        m_totalWaves = 3;
        m_ticketPoint = 0;
        m_maxLootCount = 10;
        m_baseGoldValue = 0;
        m_maxGoldValue = 0;
        m_boardPortalPairs = 0;
        m_tileJumperPairs = 0;
        m_wallPortalPairs = 0;
        m_tileMimicCount = 0;
        m_stonePortalCount = 0;
        m_staminaCost = 5;
        m_hpMultiplier1 = 0;
        m_hpMultiplier2 = 0;
        m_atkMultiplier1 = 0;
        m_exp = 0;
        m_isFixedBoard = false;
        m_isSpecificDrop = false;
        m_levelType = LEVEL_TYPE.NORMAL;
        m_levelTurns = 20;
        m_rewardItem = null;
        m_daily1RewardLists = null;
        m_daily2RewardLists = null;
        m_fixedDropTileList = new List<DropTile>();
        m_initialDropset = new DropSetData();
        m_dropsetList = new List<DropSetData>();
        m_specialDropsetList = new List<SpecialDropSetData>();
        m_monsterLists = new List<List<LevelMonsterData>>();
        m_monsterCounts = new List<int>();
        m_obstacleDropsetList = new List<DropSetData>();
        m_specialObstacleDropsetList = new List<SpecialDropSetData>();
        m_groupCountLists = new List<List<int>>();
        m_fixedWallInfoList = null;
        m_wallInfoList = null;
    }

    /// <summary>
    /// Get daily rewards
    /// </summary>
    /// <param name="dailyLevel">Daily level</param>
    /// <param name="day">Day</param>
    public List<ShopItem> GetDailyRewards(int dailyLevel, System.DayOfWeek day)
    {
        Debug.Log ("Getting reward level: " + dailyLevel + " | " + day);
		// Only 0 selects set 1; any other dailyLevel, negatives included, falls through to set 2.
		if (dailyLevel == 0) {
			// Indexed by DayOfWeek, Sunday = 0 through Saturday = 6, so each outer list needs 7
			// entries. A list left null by the constructor throws NullReferenceException here.
			return m_daily1RewardLists [(int)day];
		}
        return m_daily2RewardLists [(int)day];
    }

    /// <summary>
    /// Get the size of monster's groups in current wave
    /// </summary>
    public int GetMonsterGroupCount(int wave)
    {
        // Counts entries in the wave's group list, not monsters. wave must be a valid index into
        // m_groupCountLists.
        return m_groupCountLists [wave].Count;
    }

    /// <summary>
    /// Get a list of monsters in a group
    /// </summary>
    /// <returns>The monster list by group.</returns>
    /// <param name="wave">Wave.</param>
    /// <param name="groupIndex">Group index.</param>
    public List<LevelMonsterData> GetMonsterListByGroup(int wave ,int groupIndex)
    {
        // Always a new list, empty when the wave has no monster in that group. Matches keep their
        // order within the wave. wave must be a valid index.
        List<LevelMonsterData> outputList = new List<LevelMonsterData> ();
        for (int a = 0; a < m_monsterLists [wave].Count; a++) {
            if (m_monsterLists [wave] [a].m_groupIndex == groupIndex) {
                outputList.Add (m_monsterLists [wave] [a]);
            }
        }
        return outputList;
    }

    // Default comparer for LevelData.
    int System.IComparable<LevelData>.CompareTo(LevelData obj)
    {
        // Every pair compares equal, so the default sort gives no order; use SortByLevelIndex to
        // order by m_levelIndex.
        return 0;
    }
    // Comparer for level index.
    public static System.Collections.Generic.IComparer<LevelData> SortByLevelIndex()
    {
        return new SortByIndex();
    }
    // Level index comparer.
    private class SortByIndex : System.Collections.Generic.IComparer<LevelData>
    {
        int System.Collections.Generic.IComparer<LevelData>.Compare(LevelData a, LevelData b)
        {
            // Ascending by m_levelIndex. Equal indices still return 1, never 0.
            if (a.m_levelIndex < b.m_levelIndex)
                return -1;
            else
                return 1;
        }
    }
}
