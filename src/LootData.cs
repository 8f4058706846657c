using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Loot item
/// </summary>
[System.Serializable]
public class LootData
{
    public ShopItem                  m_lootItem;                            // Reward item
    public int                       m_lootChance;                          // Reward chance out of 100
}

/// <summary>
/// Loot Set
/// </summary>
[System.Serializable]
public class LootSet
{
    public string                       m_name;                             // Data set name
    public int                          m_rewardCount;                      // Total # of rewards for this set
    public List<LootData>               m_lootList;                         // loot list


    public LootSet()
    {
        m_name = string.Empty;
        m_rewardCount = 1;
        m_lootList = new List<LootData> ();
    }
}

/// <summary>
/// Loot collection 
/// </summary>
[System.Serializable]
public class LootCollectionData
{
    public List<LootSet>                m_lootSetList;                      // Loot sets for multiple rewards
    public float                        m_monsterMultiplier;                // Multiplier for monster gold value
    public int                          m_monsterCommonBonusMultiplier;     // Bonus gold multiplier for monster common
    public int                          m_monsterEliteBonusMultiplier;      // Bonus gold multiplier for monster elite
    public int                          m_monsterBossBonusMultiplier;       // Bonus gold multiplier for monster boss
    public float                        m_goldMultiplier;                   // Multiplier for gold tile value
    public int                          m_goldSmallBonusMultiplier;         // Bonus gold multiplier for small gold tile value
    public int                          m_goldMediumBonusMultiplier;        // Bonus gold multiplier for medium gold tile value
    public int                          m_goldBigBonusMultiplier;           // Bonus gold multiplier for big gold tile value

    /// <summary>
    /// Only the list is allocated. Multipliers left at 0 make every gold value 0.
    /// </summary>
    public LootCollectionData()
    {
        m_lootSetList = new List<LootSet> ();
    }

    /// <summary>
    /// Any type other than ELITE or BOSS, BASIC included, uses the common bonus. The result is
    /// floored: base 7, multiplier 1.5, bonus 1 gives 10.5, returned as 10.
    /// </summary>
    public int GetMonsterGoldValue(MONSTER_TYPE type, int baseValue)
    {
        int goldMultiplier = m_monsterCommonBonusMultiplier;
        if (type == MONSTER_TYPE.ELITE) {
            goldMultiplier = m_monsterEliteBonusMultiplier;
        } else if (type == MONSTER_TYPE.BOSS) {
            goldMultiplier = m_monsterBossBonusMultiplier;
        }

        return Mathf.FloorToInt (baseValue * m_monsterMultiplier * goldMultiplier);
    }

    /// <summary>
    /// Any tile type other than MEDIUM_GOLD or BIG_GOLD uses the small bonus. Same flooring: base
    /// 10, multiplier 1.25, bonus 3 gives 37.5, returned as 37.
    /// </summary>
    public int GetTileGoldValue(TILE_TYPE type, int baseValue)
    {
        int goldMultiplier = m_goldSmallBonusMultiplier;
        if (type == TILE_TYPE.MEDIUM_GOLD) {
            goldMultiplier = m_goldMediumBonusMultiplier;
        }
        else if (type == TILE_TYPE.BIG_GOLD) {
            goldMultiplier = m_goldBigBonusMultiplier;
        }

        return Mathf.FloorToInt (baseValue * m_goldMultiplier * goldMultiplier);
    }
}
