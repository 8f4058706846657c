/*
 * Holds the running state of one play session as a singleton: gold, experience, sparks of three
 * kinds, collected power cards, combo figures and per-session statistics such as monster kills,
 * power uses, travelled tiles and destroyed tiles. Gameplay code feeds it through the Add, Set and
 * Collect methods, and result or UI code reads it back through the Get methods. Gold and spark
 * changes are also pushed to subscribers through two events. SetLevelData works out the time-limit
 * flag, fixed spark color, reward eligibility and bonus status from the level and from the zone,
 * daily-event and event-level managers. Reset returns everything to defaults and drops all event
 * subscribers, so listeners must subscribe again after each Reset.
 */
using System.Collections.Generic;

using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;
using Parse;

public class GameSession : Singleton<GameSession> {

    public delegate void GameSessionDelegate(int value);
    public delegate void GameSessionComboDelegate(int value, bool reset);

    /// <summary>
    /// Gold and experience are stored as anti-cheat obscured values, and reads convert them back to
    /// int.
    /// </summary>
    private ObscuredInt m_gold;
    private ObscuredInt m_exp;

    /// <summary>
    /// Spark counts for each kind. The small and big arrays are indexed by POWER_CARD_COLOR and the
    /// supreme array by SUPREME_SPARK_TYPE, so those enum values must stay below the array lengths
    /// set in Reset.
    /// </summary>
    private ObscuredInt[] m_smallSparks;
    private ObscuredInt[] m_bigSparks;
    private ObscuredInt[] m_supremeSparks;

    private int m_reviveCount;

    private List<PowerCardData> m_cards;

    private bool m_isTimeLimit;

    private ObscuredBool m_win;

    private ObscuredBool m_hasRewards;
    private ObscuredInt m_combo;
    private ObscuredInt m_totalMonsterGoldLoot;



    /// <summary>
    /// Starts as AVAILABLE after Reset and is rewritten by SetLevelData or SetBonusStatus.
    /// </summary>
    private BONUS_REWARD_STATUS m_bonusStatus;
    private bool m_isSelfUnload;
    private bool m_isGoldPack;

    /// <summary>
    /// POWER_CARD_COLOR.TOTAL is the value kept when the current level sets no fixed color.
    /// </summary>
    private POWER_CARD_COLOR m_fixedColorSpark;

    private Dictionary<string, object> m_gameTokenDict;

    private LevelData m_levelData;

    private int m_totalCombo;
    private int m_topCombo;
    private int m_totalComboCount;

    private int[] m_powerUseCounts;
    private int[] m_monsterKills;

    private int[] m_topTravelledTiles;
	private int[] m_totalTravelledTiles;

	public int m_totalGameTurnSpent;
    private int m_totalTilesDestroyed;
    private int m_topTotalTilesDestroyed;

    private int m_topMeleeDamage;

    private bool m_isManaDepleted;

    /// <summary>
    /// Calling Reset here builds every array and list, so the getters never see null collections.
    /// </summary>
    public GameSession() {

        Reset();
    }

    public event GameSessionDelegate GoldChangedCallback;
    public event GameSessionDelegate SparkChangedCallback;

    /// <summary>
    /// Builds new collections instead of clearing the old ones, so arrays or lists handed out
    /// earlier keep their old contents. Setting both events to null removes every subscriber.
    /// </summary>
    public override void Reset () {

        m_isGoldPack = false;

        m_isSelfUnload = false;
        m_isTimeLimit = false;

        m_win = false;
        m_hasRewards = false;
        
        m_bonusStatus = BONUS_REWARD_STATUS.AVAILABLE;

        m_fixedColorSpark = POWER_CARD_COLOR.TOTAL;
        m_levelData = null;

        m_gold = 0;
        m_exp = 0;

        m_reviveCount = 0;

        m_totalMonsterGoldLoot = 0;
        m_combo = 0;
        
        // Collectibles //

		m_smallSparks = new ObscuredInt[5];
        m_bigSparks = new ObscuredInt[5];
        m_supremeSparks = new ObscuredInt[7];

        m_cards = new List<PowerCardData>();

        m_totalComboCount = 0;
        m_totalCombo = 0;
        m_topCombo = 0;

        m_powerUseCounts = new int[3];

        m_totalTilesDestroyed = 0;
        m_topTotalTilesDestroyed = 0;
        
        m_totalGameTurnSpent = 0;

		m_monsterKills = new int[4];

		m_topTravelledTiles = new int[22];
		m_totalTravelledTiles = new int[22];

        m_topMeleeDamage = 0;

        m_isManaDepleted = false;

        m_gameTokenDict = null;

        GoldChangedCallback = null;
        SparkChangedCallback = null;
    }

    public bool IsSelfUnload { get { return m_isSelfUnload; } }
    public Dictionary<string, object> GameTokenDict { get { return m_gameTokenDict; } }

    public bool IsGoldPack { get { return m_isGoldPack; } }

    public BONUS_REWARD_STATUS GetBonusStatus () {    
        return m_bonusStatus;
    }

    public LevelData GetLevelData () {

        return m_levelData;
    }

    public bool GetIsTimeLimit () {

        return m_isTimeLimit;
    }

    public bool GetIsWin () {

        return m_win;
    }

    public POWER_CARD_COLOR GetFixedColorSpark () {

        return m_fixedColorSpark;
    }

    public int GetReviveCount () {

        return m_reviveCount;
    }

    public int GetGold () {

        return m_gold;
    }

    /// <summary>
    /// Returns the internal array itself, so a caller that writes into it changes the session's
    /// counts. The spark getters below return copies instead.
    /// </summary>
    public int[] GetPowerUseCounts () {

        return m_powerUseCounts;
    }

    public int GetTotalPowerUseCount () {

        var total = 0;

        for (int i = 0; i < m_powerUseCounts.Length; ++i) {

            total += m_powerUseCounts[i];
        }

        return total;
    }

    public bool GetIsManaDepleted () {

        return m_isManaDepleted;
    }

    public int GetTopMeleeDamage () {

        return m_topMeleeDamage;
    }

    public int[] GetMonsterKills () {
		return m_monsterKills;
	}

    public int GetTotalMonsterKills () {

		var total = 0;

        for (int i = 0; i < m_monsterKills.Length; ++i) {

            total += m_monsterKills[i];
        }

        return total;
    }

    public int GetCombo () {
        return m_combo;
    }

    public int GetTotalCombo () {
        return m_totalCombo;
    }

    public int GetTotalMonsterGoldLoot () {
        return m_totalMonsterGoldLoot;
    }

    public int GetTopCombo () {
        return m_topCombo;
    }

    public int GetTotalComboCount () {
        return m_totalComboCount;
    }

    /// <summary>
    /// The loop runs to the length of the longer of the small and supreme arrays. The small branch
    /// also reads the big array at the same index, so the big array must be at least as long as the
    /// small one. With the sizes from Reset, indices 0 to 4 add small and big sparks and indices 0
    /// to 6 add supreme sparks. For example, one small, two big and three supreme sparks give 6.
    /// </summary>
    public int GetTotalSparks () {

        var total = 0;

        var count = Mathf.Max(m_smallSparks.Length, m_supremeSparks.Length);

        for (int i = 0; i < count; ++i) {

            if (i < m_smallSparks.Length) {

                total += m_smallSparks[i];
                total += m_bigSparks[i];
            }

            if (i < m_supremeSparks.Length) {
                total += m_supremeSparks[i];
            }
        }

        return total;
    }

    public List<PowerCardData> GetPowerCards () {

        return m_cards;
    }

    public bool GetHasRewards () {

        return m_hasRewards;
    }

    /// <summary>
    /// Without rewards only half the experience is granted, rounded up: a stored 7 becomes
    /// ceil(3.5) = 4, and 0 stays 0.
    /// </summary>
    public int GetExpEarned () {

        if (m_hasRewards) {
            return m_exp;
        }

        return Mathf.CeilToInt((int) m_exp * .5f);
    }

    /// <summary>
    /// Copies into a plain int array so that callers cannot alter the stored obscured values.
    /// </summary>
    public int[] GetSmallSparks () {

        int[] values = new int[m_smallSparks.Length];

        for (int i = 0; i < values.Length; ++i) {

            values[i] = m_smallSparks[i];
        }

        return values;
    }

    public int[] GetBigSparks () {

        int[] values = new int[m_bigSparks.Length];

        for (int i = 0; i < values.Length; ++i) {

            values[i] = m_bigSparks[i];
        }

        return values;
    }

    public int[] GetSupremeSparks () {

        int[] values = new int[m_supremeSparks.Length];

        for (int i = 0; i < values.Length; ++i) {

            values[i] = m_supremeSparks[i];
        }

        return values;
    }

    public int GetTotalTilesDestroyed () {
        return m_totalTilesDestroyed;
    }

    public int GetTopTotalTilesDestroyed () {
        return m_topTotalTilesDestroyed;
    }

    public int GetTotalGameTurnSpent () {
        return m_totalGameTurnSpent;
    }

    public int[] GetTopTravelledTiles () {
        return m_topTravelledTiles;
    }

    public int[] GetTotalTravelledTiles () {
        return m_totalTravelledTiles;
    }

    public void SetExpReward (int value) {

        m_exp = value;
    }

    /// <summary>
    /// The enum is cast straight to an index, so a value outside the array throws
    /// IndexOutOfRangeException.
    /// </summary>
    public int GetSmallSparks (POWER_CARD_COLOR color) {

        return m_smallSparks[(int) color];
    }

    public int GetBigSparks (POWER_CARD_COLOR color) {

        return m_bigSparks[(int) color];
    }

    public int GetSupremeSparks (SUPREME_SPARK_TYPE type) {

        return m_supremeSparks[(int) type];
    }

    public void SetGameTokenDict (Dictionary<string, object> dict) {

        m_gameTokenDict = dict;
    }

    /// <summary>
    /// With null data only the level is cleared, and the time-limit flag, fixed color, rewards and
    /// bonus status keep their previous values.
    /// </summary>
    public void SetLevelData (LevelData data) {

        m_levelData = data;

        if (data != null) {

            // Default values for this level, which the level-type branches below may change.
            m_isTimeLimit = false;
            m_fixedColorSpark = POWER_CARD_COLOR.TOTAL;

            // A daily level is timed only when the daily event level reported by ParseManager is
            // 1, and other daily levels get no bonus. When the level is timed, the bonus status is
            // left as it was.
            if (data.m_levelType == LEVEL_TYPE.DAILY) {             

                if (ParseManager.Instance.GetDailyEventLevel() == 1) {
                    
                    m_isTimeLimit = true;
                } else {

                    SetBonusStatus(BONUS_REWARD_STATUS.NONE);
                }

            } else if (data.m_levelType == LEVEL_TYPE.COLOR) {

                // Color levels take their fixed spark color from the world chosen in ZoneManager
                // and carry no bonus.
                m_fixedColorSpark = ZoneManager.Instance.GetSelectedColorWorld();

                SetBonusStatus(BONUS_REWARD_STATUS.NONE);

            } else if (data.m_levelType == LEVEL_TYPE.EVENT) {

                m_fixedColorSpark = EventLevelManager.Instance.GetEventDayColor();

                // An event level that is already best-completed marks its bonus as claimed.
                if (EventLevelManager.Instance.GetEventLevelStatus(data.m_levelIndex) == LEVEL_STATUS.BEST_COMPLETED) {
                    SetBonusStatus(BONUS_REWARD_STATUS.CLAIMED);
                } else {
                    SetBonusStatus(BONUS_REWARD_STATUS.AVAILABLE);
                }
            }

            // This block runs after the type-specific branch, so when a zone is set, its bonus
            // status overwrites the one chosen above. ZONE_TYPE.TOTAL counts as having no zone,
            // and then rewards are always on.
            if (ZoneManager.Instance.GetZone() != ZONE_TYPE.TOTAL) {

                LEVEL_STATUS levelStatus = ParseManager.Instance.GetLevelStatus(ZoneManager.Instance.GetZone(), ZoneManager.Instance.GetZoneDifficulty(),data.m_levelIndex);

                // Level indices from 0 to 998 grant rewards only while the saved status is
                // UNLOCKED, and any other index always grants them. For example, index 4 with
                // status BEST_COMPLETED gives no rewards, so GetExpEarned halves the experience.
                if (data.m_levelIndex >= 0 && data.m_levelIndex < 999) {

                    m_hasRewards = levelStatus == LEVEL_STATUS.UNLOCKED;
                } else {

                    m_hasRewards = true;
                }

                // Only levels with a positive turn count offer a bonus, and it becomes CLAIMED
                // once the level is best-completed.
                if (data.m_levelTurns > 0) {

                    if (levelStatus == LEVEL_STATUS.BEST_COMPLETED) {
                        SetBonusStatus(BONUS_REWARD_STATUS.CLAIMED);
                    } else {
                        SetBonusStatus(BONUS_REWARD_STATUS.AVAILABLE);
                    }
                } else {
                    SetBonusStatus(BONUS_REWARD_STATUS.NONE);
                }

            } else {

                m_hasRewards = true;
            }
        }
    }

    /// <summary>
    /// slotIndex must be within the array built in Reset, or the increment throws.
    /// </summary>
    public void AddPowerUseCount (int slotIndex) {

        m_powerUseCounts[slotIndex]++;
    }

    public void AddMonsterKill(MONSTER_TYPE type) {
        m_monsterKills[(int) type]++;
    }

    /// <summary>
    /// Adds to the running combo total while keeping the largest single value seen: adding 3, then
    /// 5, then 2 gives a total of 10 and a top of 5.
    /// </summary>
    public void AddTotalCombo (int value) {

        m_totalCombo += value;

        if (value > m_topCombo) {
            m_topCombo = value;
        }
    }

    public void AddTotalComboCount () {

        m_totalComboCount++;
    }

    /// <summary>
    /// Counts one step of the current combo and adds its gold loot, until ResetCombo clears both.
    /// </summary>
    public void AddCombo (int goldLoot) {

        m_combo++;
        m_totalMonsterGoldLoot += goldLoot;
    }

    /// <summary>
    /// Keeps the maximum, so lower values are ignored.
    /// </summary>
    public void SetTopMeleeDamage (int damage) {

        if (m_topMeleeDamage < damage) {
            m_topMeleeDamage = damage;
        }
    }

    public void SetIsManaDepleted (bool value) {
        
        m_isManaDepleted = value;
    }

    public void ResetCombo () {

        m_combo = 0;
        m_totalMonsterGoldLoot = 0;
    }

    /// <summary>
    /// Keeps a maximum for each index against the incoming counts. An input longer than the stored
    /// array throws.
    /// </summary>
    public void SetTopTravelledTiles (int[] tiles) {

        for (int i = 0; i < tiles.Length; ++i) {

            if (m_topTravelledTiles[i] < tiles[i]) {

                m_topTravelledTiles[i] = tiles[i];
            }
        }
    }

    /// <summary>
    /// Adds each incoming count to the same index. The input may be shorter than the stored array,
    /// but not longer.
    /// </summary>
    public void AddTotalTravelledTiles (int[] tiles) {

        for (int i = 0; i < tiles.Length; ++i) {

            m_totalTravelledTiles[i] += tiles[i];
        }    
    }

    public void SetTotalGameTurnSpent (int value) {
        
        m_totalGameTurnSpent = value;
    }

    /// <summary>
    /// Adds all incoming values to the running total instead of replacing it, then raises the top
    /// value if the total has passed it. For example, a total of 10 plus [2, 3] becomes 15, and the
    /// top becomes 15.
    /// </summary>
    public void SetTotalTilesDestroyed (int[] tiles) {

        for (int i = 0; i < tiles.Length; ++i) {

            m_totalTilesDestroyed += tiles[i];
        }

        if (m_topTotalTilesDestroyed < m_totalTilesDestroyed) {

            m_topTotalTilesDestroyed = m_totalTilesDestroyed;
        }
    }

    /// <summary>
    /// Subscribers receive the new gold total, not the amount added.
    /// </summary>
    public void CollectGold (int gold) {

        m_gold += gold;

        if (GoldChangedCallback != null) {        
            GoldChangedCallback((int) m_gold);
        }
    }

    /// <summary>
    /// Collects one spark through the counted overload.
    /// </summary>
    public void CollectSmallSpark (POWER_CARD_COLOR color) {

        CollectSmallSpark(color, 1);
    }

    /// <summary>
    /// Subscribers receive the sum of all spark kinds from GetTotalSparks, not the count for this
    /// one color.
    /// </summary>
    public void CollectSmallSpark (POWER_CARD_COLOR color, int count) {

        m_smallSparks[(int) color] += count;
        
        if (SparkChangedCallback != null) {

            SparkChangedCallback(GetTotalSparks());
        }
    }

    public void CollectBigSpark (POWER_CARD_COLOR color) {

        CollectBigSpark(color, 1);
    }

    public void CollectBigSpark (POWER_CARD_COLOR color, int count) {

        m_bigSparks[(int) color] += count;
        
        if (SparkChangedCallback != null) {

            SparkChangedCallback(GetTotalSparks());
        }
    }

    public void CollectSupremeSpark (SUPREME_SPARK_TYPE type) {

        CollectSupremeSpark(type, 1);
    }

    public void CollectSupremeSpark (SUPREME_SPARK_TYPE type, int count) {

        m_supremeSparks[(int) type] += count;
        
        if (SparkChangedCallback != null) {

            SparkChangedCallback(GetTotalSparks());
        }
    }

    /// <summary>
    /// Cards are appended without a duplicate check, so the same card can appear more than once.
    /// </summary>
    public void CollectPowerCard (PowerCardData card) {

        m_cards.Add(card);
    }

    public void CollectPowerCards (List<PowerCardData> cards) {
        
        m_cards.AddRange(cards);
    }

    /// <summary>
    /// SetLevelData also calls this, so a later SetLevelData call overwrites a status set here.
    /// </summary>
    public void SetBonusStatus (BONUS_REWARD_STATUS status) {    
        m_bonusStatus = status;
    }

    public void SetIsWin (bool value) {

        m_win = value;
    }

    public void AddReviveCount () {

        m_reviveCount++;
    }
    
    public void ClearCards () {

        m_cards.Clear();
    }

    public void SetIsSelfUnload (bool value) {
        
        m_isSelfUnload = value;
    }

    public void SetIsGoldPack (bool value) {

        m_isGoldPack = value;
    }
}
