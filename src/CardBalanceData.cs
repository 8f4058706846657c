/*
 * Holds the card economy tables, indexed by rarity (4) and by card level or upgrade step, along
 * with rune-generation ranges, and generates random runes for a card. The constructor only sizes
 * and fills the arrays, and the real values are expected to be loaded over them. Lookups index
 * straight into these arrays by casting enums to int, so an out-of-range enum or level throws.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CardIncrementData {
    public RangeValue HPIncrement;
    public RangeValue EnergyIncrement;
    public RangeValue AttackIncrement;
    public RangeValue WeaponIncrement;
    public RangeValue ArrowIncrement;

    public CardIncrementData() {
        HPIncrement = new RangeValue();
        EnergyIncrement = new RangeValue();
        AttackIncrement = new RangeValue();
        WeaponIncrement = new RangeValue();
        ArrowIncrement = new RangeValue();
    }
}

[System.Serializable]
public class CardBalanceData {
    /// <summary>
    /// Sized rarity by card stat, 4 x 14.
    /// </summary>
    public RangeValue[,] m_cardBase;
    /// <summary>
    /// Has one entry per upgrade step, so its second dimension is m_maxCardUpgrade - 1. That is 19
    /// steps for the default of 20 levels.
    /// </summary>
    public CardIncrementData[,] m_cardIncrements;

    public int m_maxCardUpgrade;
    public int m_evolveLevel;

    public int[] m_voidDisenchantSparks;
    /// <summary>
    /// Has one column per level (m_maxCardUpgrade), unlike the upgrade tables, which have one per
    /// step.
    /// </summary>
    public int[,] m_disenchantSparks;

    public int[,] m_upgradeGold;
    public int[,] m_upgradeSmallSparks;
    public int[,] m_upgradeBigSparks;

    /// <summary>
    /// Indexed by POWER_CARD_COLOR in GetCardBonusValue.
    /// </summary>
    public int[] m_cardBonusValues;
    /// <summary>
    /// Holds the levels at which a card gains a bonus. GetCardBonusStage returns the position of a
    /// level in this array.
    /// </summary>
    public int[] m_bonusStages;
    /// <summary>
    /// Indexed by SUPREME_SPARK_TYPE in GetImbueValue.
    /// </summary>
    public int[] m_imbueValues;
    public int m_imbueCost;

    public int m_defaultImbueCount;
    public int m_imbueIncrementPerEvolve;

    public int m_runeRerollCost;
    public int[] m_runeEvolveGolds;
    public int[] m_runeEvolveCoreColorSparks;
    public int[] m_runeEvolveOtherColorSparks;
    public int[] m_runeEvolveBolts;
    public RangeValue m_runeOneStatRange;
    /// <summary>
    /// Entry i is the range for the i-th stat of a rune that has this many stats.
    /// </summary>
    public RangeValue[] m_runeTwoStatRanges;
    public RangeValue[] m_runeThreeStatRanges;

    public CardBalanceData() {
        m_maxCardUpgrade = 20;

        m_defaultImbueCount = 20;
        m_imbueIncrementPerEvolve = 10;

        // The array sizes below depend on these counts and on m_maxCardUpgrade, so changing any of
        // them changes every table shape.
        int rarityCount = 4;
        int cardStatCount = 14;
        m_bonusStages = new int[3];
        m_cardBase = new RangeValue[rarityCount, cardStatCount];
        for (int i = 0; i < rarityCount; i++) {
            for (int j = 0; j < cardStatCount; j++) {
                m_cardBase[i, j] = new RangeValue();
            }
        }

        m_cardIncrements = new CardIncrementData[rarityCount, m_maxCardUpgrade - 1];
        for (int i = 0; i < m_cardIncrements.GetLength(0); i++) {
            for (int j = 0; j < m_cardIncrements.GetLength(1); j++) {
                m_cardIncrements[i, j] = new CardIncrementData();
            }
        }

        m_disenchantSparks = new int[rarityCount, m_maxCardUpgrade];

        m_upgradeGold = new int[rarityCount, m_maxCardUpgrade - 1];
        m_upgradeSmallSparks = new int[rarityCount, m_maxCardUpgrade - 1];
        m_upgradeBigSparks = new int[rarityCount, m_maxCardUpgrade - 1];

        m_voidDisenchantSparks = new int[rarityCount];

        m_imbueValues = new int[7];
        m_cardBonusValues = new int[5];

        m_runeOneStatRange = new RangeValue();
        m_runeTwoStatRanges = new RangeValue[2];
        m_runeThreeStatRanges = new RangeValue[3];

        m_runeEvolveGolds = new int[rarityCount];
        m_runeEvolveCoreColorSparks = new int[rarityCount];
        m_runeEvolveOtherColorSparks = new int[rarityCount];
        m_runeEvolveBolts = new int[rarityCount];
    }

    public int GetImbueValue(SUPREME_SPARK_TYPE type) {
        return m_imbueValues[(int)type];
    }

    /// <summary>
    /// The values come from Global.CardBalanceData, not from this instance. With a default of 20
    /// and an increment of 10: a level equal to m_maxCardUpgrade gives 50, a level of 30 or more
    /// gives 40, a level of 20 to 29 gives 30, and lower levels give 20. When m_maxCardUpgrade is
    /// 20, level 20 takes the first branch.
    /// </summary>
    public int GetMaxImbueCount(int level) {
        if (level == m_maxCardUpgrade) {
            return Global.CardBalanceData.m_defaultImbueCount + Global.CardBalanceData.m_imbueIncrementPerEvolve * 3;
        }

        if (level >= 30) {
            return Global.CardBalanceData.m_defaultImbueCount + Global.CardBalanceData.m_imbueIncrementPerEvolve * 2;
        } else if (level >= 20) {
            return Global.CardBalanceData.m_defaultImbueCount + Global.CardBalanceData.m_imbueIncrementPerEvolve;
        } else {
            return Global.CardBalanceData.m_defaultImbueCount;
        }
    }

    public int GetImbueGold() {
        return m_imbueCost;
    }

    public int GetMaxCardLevel() {
        return m_maxCardUpgrade;
    }

    public int GetCardBonusValue(POWER_CARD_COLOR color) {
        return m_cardBonusValues[(int)color];
    }

    public bool IsCardReadyToGainBonus(int level) {
        return GetCardBonusStage(level) >= 0;
    }

    /// <summary>
    /// Returns the first index whose stage equals the level exactly, or -1 when the level is not a
    /// bonus stage.
    /// </summary>
    public int GetCardBonusStage(int level) {
        for (int i = 0; i < m_bonusStages.Length; i++) {
            if (m_bonusStages[i] == level) {
                return i;
            }
        }
        return -1;
    }

    public int GetPowerCardDisenchantSparkCount(POWER_CARD_RARITY rarity, int level) {
        return m_disenchantSparks[(int)rarity, level];
    }

    public int GetVoidDisenchantSparkCount(POWER_CARD_RARITY rarity) {
        return m_voidDisenchantSparks[(int)rarity];
    }

    public void GetEvolveRequirements(POWER_CARD_RARITY rarity, out int gold, out int coreSparks, out int otherSparks, out int bolt) {
        int rarityIndex = (int)rarity;
        gold = m_runeEvolveGolds[rarityIndex];
        coreSparks = m_runeEvolveCoreColorSparks[rarityIndex];
        otherSparks = m_runeEvolveOtherColorSparks[rarityIndex];
        bolt = m_runeEvolveBolts[rarityIndex];
    }

    /// <summary>
    /// A total other than 1 or 2 falls through to the three-stat ranges. statIndex must be below
    /// that array's length.
    /// </summary>
    public RangeValue GetRuneStatRangeValue(int statIndex, int totalStats) {
        if (totalStats == 1) {
            return m_runeOneStatRange;
        } else if (totalStats == 2) {
            return m_runeTwoStatRanges[statIndex];
        } else {
            return m_runeThreeStatRanges[statIndex];
        }
    }

    /// <summary>
    /// Builds runes until totalRunes exist. Each rune draws its stat count from statCountList, and
    /// a count is removed once it has been used twice. With 3 runes, the counts could come out as
    /// 2, 2, 1, after which 2 can no longer be drawn. totalRunes must stay at or below 6, or the
    /// list of counts runs out.
    /// </summary>
    public List<RuneData> GetRandomRuneDataList(PowerCardData targetCard, int totalRunes = 3) {
        List<RuneData> runeList = new List<RuneData>(totalRunes);
        List<int> statCountList = new List<int>() { 1, 2, 3 };
        int[] currentCounts = new int[3];
        while (runeList.Count < totalRunes) {
            //Get available card stat list
            List<CARD_STAT_TYPE> availableCardStatList = new List<CARD_STAT_TYPE>();
            for (int i = 0; i < targetCard.m_statList.Count; i++) {
                // Only these five core stats on the target card can be a rune's first stat. The
                // card needs at least one of them, or the draw indexes an empty list.
                if (targetCard.m_statList[i].GetStatType() == CARD_STAT_TYPE.HP ||
                        targetCard.m_statList[i].GetStatType() == CARD_STAT_TYPE.ENERGY ||
                        targetCard.m_statList[i].GetStatType() == CARD_STAT_TYPE.WEAPON_DAMAGE ||
                        targetCard.m_statList[i].GetStatType() == CARD_STAT_TYPE.BASE_DAMAGE ||
                        targetCard.m_statList[i].GetStatType() == CARD_STAT_TYPE.ARROW_DAMAGE) {
                    availableCardStatList.Add(targetCard.m_statList[i].GetStatType());
                }
            }
            //Full card stat list
            List<CARD_STAT_TYPE> cardStatList = new List<CARD_STAT_TYPE>() {
                CARD_STAT_TYPE.HP,
                CARD_STAT_TYPE.ENERGY,
                CARD_STAT_TYPE.WEAPON_DAMAGE,
                CARD_STAT_TYPE.BASE_DAMAGE,
                CARD_STAT_TYPE.ARROW_DAMAGE,
                CARD_STAT_TYPE.POTION_VALUE,
                CARD_STAT_TYPE.CRYSTAL_VALUE,
            };

            //Create new rune
            int statCountRstNdx = Random.Range(0, statCountList.Count);
            int totalStatCount = statCountList[statCountRstNdx];
            RuneData newRuneData = new RuneData(totalStatCount);
            while (newRuneData.m_statList.Count < totalStatCount) {
                // The first stat is drawn from the card's own core stats. Later stats are drawn
                // from the full list.
                List<CARD_STAT_TYPE> tempTargetStatList = availableCardStatList;
                //2+ stats
                if (newRuneData.m_statList.Count > 0) {
                    tempTargetStatList = cardStatList;
                }

                int statRstNdx = Random.Range(0, tempTargetStatList.Count);
                //1st stat: keep it from repeating in the following stats
                if (newRuneData.m_statList.Count == 0) {
                    // Taking the first stat out of cardStatList stops the second and third stats
                    // from repeating it.
                    cardStatList.Remove(tempTargetStatList[statRstNdx]);
                }
                RangeValue rangeValue = GetRuneStatRangeValue(newRuneData.m_statList.Count, totalStatCount);

                newRuneData.m_statList.Add(tempTargetStatList[statRstNdx]);
                newRuneData.m_valueList.Add(rangeValue.GetRandomValue());

                // This removes from whichever list was drawn. For later stats, that keeps a rune
                // from holding the same stat twice.
                tempTargetStatList.Remove(tempTargetStatList[statRstNdx]);
            }
            runeList.Add(newRuneData);
            // A count of 1 to 3 maps to slot 0 to 2.
            currentCounts[totalStatCount - 1]++;

            for (int i = 0; i < currentCounts.Length; i++) {
                if (currentCounts[i] >= 2) {
                    statCountList.Remove(i + 1);
                }
            }
        }
        return runeList;
    }
}
