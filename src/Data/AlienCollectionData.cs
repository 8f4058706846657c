/*
 * Holds the catalogue of alien templates together with level and hatch tables. It creates
 * per-player alien instances by copying a template, setting its passive star level and adding the
 * stat increments for its level. Name-based lookups log a warning and return null when nothing
 * matches. The sprite helpers dereference that null result directly.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AlienCollectionData {

    public int m_passiveLevelCount;
    public List<AlienData> m_alienList;
    /// <summary>
    /// Entry i is the stat gain from level i+1 to level i+2.
    /// </summary>
    public List<PlayerUnitStat> m_statIncrementList;
    public List<int> m_sparks;
    public List<int> m_golds;
    public int[] m_hatchDNACosts;
    public int m_hatchGoldCost;
    public int m_alienBaseMaxUpgrade;
    public int m_alienMaxUpgradePerStar;

    public AlienCollectionData() {
        m_passiveLevelCount = 10;
        m_alienList = new List<AlienData>();
        m_statIncrementList = new List<PlayerUnitStat>();
        m_sparks = new List<int>();
        m_golds = new List<int>();
        m_hatchDNACosts = new int[3];
    }

    /// <summary>
    /// Adds entries 0 through level-2. For example, level 3 adds entries 0 and 1, and level 1 or
    /// lower adds nothing.
    /// </summary>
    public void AssignUnitStat(PlayerUnitStat stat, int level) {
        for (int i = 1; i < level; i++) {
            stat.Add(m_statIncrementList[i - 1]);
        }
    }

    /// <summary>
    /// Returns up to count distinct aliens, picked at random and skipping those whose id is in
    /// filterIdList. The filter entries must be strings.
    /// </summary>
    public List<AlienData> GetRandomAlienDataList(int count, List<object> filterIdList) {
        List<AlienData> rewardIdList = new List<AlienData>(count);
        int available = 0;
        for (int j = 0; j < m_alienList.Count; j++) {
            // An entry counts once, at its first position found by IndexOf, and only if it is not
            // filtered. This caps the loop below so it ends even when fewer aliens remain than
            // were requested.
            if (m_alienList.IndexOf(m_alienList[j]) == j && (filterIdList == null || !filterIdList.Contains(m_alienList[j].m_alienId))) {
                available++;
            }
        }
        while (rewardIdList.Count < count && rewardIdList.Count < available) {
            int index = Random.Range(0, m_alienList.Count);
            // Already-chosen aliens are skipped, so a pick can be retried many times before a new
            // alien comes up.
            if (rewardIdList.IndexOf(m_alienList[index]) < 0) {
                bool bToAdd = true;
                if (filterIdList != null) {
                    for (int i = 0; i < filterIdList.Count; i++) {
                        if (((string)filterIdList[i]) == m_alienList[index].m_alienId) {
                            //Filtered!
                            bToAdd = false;
                            break;
                        }
                    }
                }
                if (bToAdd) {
                    rewardIdList.Add(m_alienList[index]);
                }
            }
        }
        return rewardIdList;
    }

    /// <summary>
    /// Matches the first alien with an equal id, then reuses the index lookup. An index of -1
    /// returns null and logs a warning.
    /// </summary>
    public AlienData FindAlienData(string id) {
        int index = -1;
        for (int i = 0; i < m_alienList.Count; i++) {
            if (m_alienList[i].m_alienId.Equals(id)) {
                index = i;
                break;
            }
        }
        AlienData returnResult = FindAlienData(index);
        if (returnResult == null) {
            Debug.LogWarning(id + " Alien Data not found!");
        }
        return returnResult;
    }

    public AlienData FindAlienData(int index) {
        if (index >= 0 && index < m_alienList.Count) {
            return m_alienList[index];
        }
        return null;
    }

    public string GetAlienSpriteName(string name) {
        return FindAlienData(name).m_spriteName;
    }

    public string GetAlienSpriteName(int alienIndex) {
        return FindAlienData(alienIndex).m_spriteName;
    }

    public string GetBigAlienSpriteName(int alienIndex) {
        return "big_" + FindAlienData(alienIndex).m_spriteName;
    }

    public string GetBigAlienSpriteName(string name) {
        return "big_" + FindAlienData(name).m_spriteName;
    }

    /// <summary>
    /// The template is copied so that the catalogue entry keeps its own stats and star level. Stars
    /// are 1-based, so 3 stars selects passive values at index 2.
    /// </summary>
    public AlienData CreateAlien(string name, int level, int stars) {
        AlienData data = FindAlienData(name);
        if (data != null) {
            AlienData newData = new AlienData(data);
            newData.SetPassiveLevel(stars - 1);
            AssignUnitStat(newData.m_baseStat, level);
            return newData;
        }
        Debug.LogWarning(name + " not found!");
        return null;
    }

    public int GetTotalAliens() {
        return m_alienList.Count;
    }

    public void GetUpgradeGoldCost(int alienLevel, out int gold) {
        // Costs are indexed by current level, so level 1 reads entry 0.
        gold = m_golds[alienLevel - 1];
    }

    public void GetUpgradeSparkCost(int alienLevel, out int sparks) {
        sparks = m_sparks[alienLevel - 1];
    }

    public int GetMaxAlienStars() {
        return m_passiveLevelCount;
    }

    public int GetHatchGoldCost() {
        return m_hatchGoldCost;
    }

    /// <summary>
    /// Returns a new array with each cost negated, for example {5, 3, 0} becomes {-5, -3, 0}, so it
    /// can be applied as an amount to add.
    /// </summary>
    public int[] GetHatchDNACostsDeduction() {
        int[] dna = new int[m_hatchDNACosts.Length];
        for (int i = 0; i < dna.Length; i++) {
            dna[i] = -m_hatchDNACosts[i];
        }
        return dna;
    }

    /// <summary>
    /// Returns the stored array itself, not a copy.
    /// </summary>
    public int[] GetHatchDNACosts() {
        return m_hatchDNACosts;
    }

    public int GetHatchDNACost(ALIEN_DNA dna) {
        return m_hatchDNACosts[(int)dna];
    }

    public int GetAlienBaseMaxUpgrade() {
        return m_alienBaseMaxUpgrade;
    }

    public int GetAlienUpgradePerStar() {
        return m_alienMaxUpgradePerStar;
    }

    /// <summary>
    /// The first alien in the list is treated as the default.
    /// </summary>
    public string GetDefaultAlienName() {
        if (m_alienList.Count > 0) {
            return m_alienList[0].m_alienId;
        }
        Debug.LogWarning("Error! Alien Collection is NULL");
        return null;
    }

    /// <summary>
    /// Maps each of sixteen fixed names to its id. Any other name logs a warning and returns null.
    /// </summary>
    public string GetAlienIdByAlienName(string name) {
        if (name == "Strike") {
            return "alien_1";
        } else if (name == "Sting") {
            return "alien_2";
        } else if (name == "Robin") {
            return "alien_3";
        } else if (name == "Rabbit") {
            return "alien_4";
        } else if (name == "Jet") {
            return "alien_5";
        } else if (name == "Leech") {
            return "alien_6";
        } else if (name == "Jolt") {
            return "alien_7";
        } else if (name == "Wind") {
            return "alien_8";
        } else if (name == "Almighty") {
            return "alien_9";
        } else if (name == "Force") {
            return "alien_10";
        } else if (name == "Brave") {
            return "alien_11";
        } else if (name == "Dodger") {
            return "alien_12";
        } else if (name == "Greeny") {
            return "alien_13";
        } else if (name == "Code") {
            return "alien_14";
        } else if (name == "Tank") {
            return "alien_15";
        } else if (name == "Greed") {
            return "alien_16";
        }

        Debug.LogWarning(name + " not found!");
        return null;
    }
}
