/*
 * Holds the game's tunable balance values: starting currencies, loot caps, currency-conversion
 * prices, stamina, social and rate-us rewards, power unlock tables, per-zone unlock counts and the
 * weighted ad and pouch reward pools. It implements ISerializable by hand: the serialization
 * constructor reads every value back by string key, and GetObjectData writes the same keys, so the
 * two methods must stay in step. ObscuredInt fields are turned into plain int before writing and
 * rebuilt from int on reading. The methods under Function derive gameplay values from these
 * fields, such as combo gold, the top power tier, follow-us rewards and a weighted random ad
 * reward.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Runtime.Serialization;

//a single class to store all fields which affect game
//including those that need balancing, and those useful for debugging
[Serializable]
public class GameData : ISerializable
{
    //Sync Player Variables
    public int DEFAULT_GOLD = 2000;
    /// <summary>
    /// Starting amounts for each currency. These are plain ints, unlike the prices below, so they
    /// are not kept obscured in memory.
    /// </summary>
    public int DEFAULT_GEMS = 50;
    public int DEFAULT_SPIRITS = 0;
    public int DEFAULT_SMALL_SPARKS = 0;
    public int DEFAULT_BIG_SPARKS = 0;
    public int DEFAULT_SUPREME_SPARKS = 0;
    public int DEFAULT_DNA_X = 0;
    public int DEFAULT_DNA_Y = 0;
    public int DEFAULT_DNA_Z = 0;
    public int DEFAULT_INVENTORY_CAP = 20;
    public int NPC_ALIEN_INDEX = 0;

    #region Sparks Loot
    //sparks loot starts

    public ObscuredInt REVIVE_PRICE = 2;

    //Combo Related
    public float COMBO_COIN_MULTIPLIER = 0.5f;
    /// <summary>
    /// Read through GetMaxLootCount. Daily levels use the first cap and every other LEVEL_TYPE uses
    /// the second.
    /// </summary>
    public int MAX_LOOT_COUNT_DAILY = 15;
    public int MAX_LOOT_COUNT_NORMAL = 8;
    public int POWER_SUIT_VALUE = 2;

    //Player Enemy Loot ratio
    public int EXPE_BASE_WEIGHT_PERCENT = 5;
    /// <summary>
    /// Both weights are whole-number percentages, for example 5 means 5%.
    /// </summary>
    public int EXPE_BONUS_WEIGHT_PERCENT = 50;
	public float COLOR_WORLD_REFRESH_TIME = 240;
	public float COLOR_WORLD_REFRESH_COST_PER_TIME = 4;
    public int[] COLOR_WORLD_COMBO_SPARKS_REWARDS = { 0, 1, 2, 3 }; //index correspond to multi turns
    /// <summary>
    /// Paid when a combo is perfect. The array above covers the ordinary multi-turn combo counts.
    /// </summary>
    public int COLOR_WORLD_PERFECT_COMBO_SPARKS = 5; 

    //Daily World Related
    public int DAILY_WORLD_EXTRA_TURNS = 5;

    //Super Alien Related
    public int DAILY_MAX_PLAYER_LEVEL = 50;

    //sparks loot ends
    #endregion

    #region Spirit/Friend Loot
    //spirit/friend loot starts

    public ObscuredInt MAX_FRIEND_COUNT = 50;
    /// <summary>
    /// ObscuredInt comes from the anti-cheat toolkit and keeps the value masked in memory. It
    /// converts to and from int implicitly, which both serialization methods depend on.
    /// </summary>
    public ObscuredInt SEND_SPIRITS_COUNT = 10;

    public ObscuredInt CONVERT_TO_BIG_SPARKS = 30;
    public ObscuredInt CONVERT_TO_SUPREME = 10;

    public ObscuredInt CONVERT_SMALL_TO_BIG_PRICE = 1000;
    public ObscuredInt CONVERT_BIG_TO_SUPREME_PRICE = 3000;

    public ObscuredInt CONVERT_SPIRIT_TO_SPARKS = 10;
    public ObscuredInt CONVERT_SPIRIT_TO_SPARKS_PRICE = 1000;

    /// <summary>
    /// Inventory values. DEFAULT_INVENTORY_CAP is the starting size and INVENTORY_CAP_MAX is the
    /// upper bound.
    /// </summary>
    public ObscuredInt INVENTORY_CAP_MAX = 1000;
    public ObscuredInt INVENTORY_CAP_PRICE = 1;
    public ObscuredInt INVENTORY_CAP_UPGRADE = 4;

    //spirit/friend loot ends
    #endregion

    #region Star Power
    //Star Power Stats Start
    public int[] POWER_SLOT_UNLOCKS = { 0, 5, 10 };
    /// <summary>
    /// POWER_SLOT_UNLOCKS, declared just above, is read by IsPowerSlotUnlocked, which skips its
    /// first entry.
    /// </summary>
    public ObscuredInt POWER_PAGE_PRICE = 10;

    public ObscuredInt GUILD_CREATE_COST = 10;
    public int GUILD_DECK_REFRESH_MINS = 60;
    public ObscuredInt GUILD_DECK_REFRESH_COST = 4;

    /// <summary>
    /// Sorted level thresholds for GetTopTierUnlocked, one per tier boundary. With { 15, 20 },
    /// levels below 15 map to tier index 0, levels 15 to 19 map to index 1, and levels 20 and up
    /// map to TIER_3.
    /// </summary>
    public int[] POWER_TIERS_UNLOCK_LVL = { 15, 20 };
    //Star Power Stats End
    #endregion

    #region Stamina
    //stamina
    public ObscuredInt STAMINA_FULL_REFILL = 10;
    /// <summary>
    /// Stamina values. STAMINA_FULL_REFILL is obscured like the other prices, while the recovery
    /// time and the ad refill amount are plain.
    /// </summary>
    public float STAMINA_RECOVER_TIME = 5;
    public int STAMINA_ADS_REFILL = 20;
    #endregion

    #region Social Rewards
    //facebook
    public ObscuredInt FOLLOW_FACEBOOK_REWARD = 20;
    /// <summary>
    /// Each platform's gem reward is picked by GetFollowUsReward.
    /// </summary>
    public ObscuredInt FOLLOW_INSTAGRAM_REWARD = 20;
    public ObscuredInt FOLLOW_TWITTER_REWARD = 20;
    public ObscuredInt FOLLOW_YOUTUBE_REWARD = 20;
    #endregion

    #region NPC
    /// <summary>
    /// NPC_ALIEN_INDEX, declared with the defaults, belongs with these NPC values.
    /// </summary>
    public int NPC_LEVEL = 80;
    public int NPC_RANK = 10;
    #endregion

    #region Other Rewards
    //Rate us
    public ObscuredInt RATE_US_REWARD = 50;
    #endregion

    #region UnlockValues
    /// <summary>
    /// Unlock counts indexed by ZONE_TYPE and ZONE_DIFFICULTY_TYPE. The parameterless constructor
    /// sizes this grid to 7 by 3, while a deserialized instance takes the dimensions that were
    /// saved.
    /// </summary>
    public int[,] m_parallelUnlockCount;
    public int m_secondWorldUnlockCount;
    #endregion

    #region Supply
    //Supply
    public float PLANET_SUPPLY_TIME_IN_MINS = 10;
    /// <summary>
    /// Supply timers, given in minutes.
    /// </summary>
    public float MAP_SUPPLY_TIME_IN_MINS = 5;

    //reward ads
    public List<AdRewardData> m_adRewardList;
    /// <summary>
    /// Sum of m_totalCount over every entry in m_adRewardList. GetRandomAdReward rolls below this
    /// value, so it must equal that sum for the entries to be picked with the intended weights.
    /// </summary>
    public int m_totalAdRewardCount;

    //pouch ads reward
    public List<AdRewardData> m_pouchRewardList;
    /// <summary>
    /// Total weight for m_pouchRewardList, passed together with the list to the shared
    /// random-reward helper.
    /// </summary>
    public int m_totalPouchRewardCount;
    #endregion

    #region Serialization
    /// <summary>
    /// Serialization constructor. Every key is read with info.GetValue, which throws when the key
    /// is absent. Data saved before a field was added will therefore fail to load until that key
    /// exists.
    /// </summary>
    public GameData(SerializationInfo info, StreamingContext context)
    {
        //load all the data
        DEFAULT_GOLD = (int)info.GetValue("DEFAULT_GOLD", typeof(int));
        DEFAULT_GEMS = (int)info.GetValue("DEFAULT_GEMS", typeof(int));
        DEFAULT_SPIRITS = (int)info.GetValue("DEFAULT_SPIRITS", typeof(int));
        DEFAULT_SMALL_SPARKS = (int)info.GetValue("DEFAULT_SMALL_SPARKS", typeof(int));
        DEFAULT_BIG_SPARKS = (int)info.GetValue("DEFAULT_BIG_SPARKS", typeof(int));
        DEFAULT_SUPREME_SPARKS = (int)info.GetValue("DEFAULT_SUPREME_SPARKS", typeof(int));
        DEFAULT_DNA_X = (int)info.GetValue("DEFAULT_DNA_X", typeof(int));
        DEFAULT_DNA_Y = (int)info.GetValue("DEFAULT_DNA_Y", typeof(int));
        DEFAULT_DNA_Z = (int)info.GetValue("DEFAULT_DNA_Z", typeof(int));
        DEFAULT_INVENTORY_CAP = (int)info.GetValue("DEFAULT_INVENTORY_CAP", typeof(int));

        //save the values
        int revivePrice = (int)info.GetValue("REVIVE_PRICE", typeof(int));
        REVIVE_PRICE = revivePrice;
        COMBO_COIN_MULTIPLIER = (float)info.GetValue("COMBO_COIN_MULTIPLIER", typeof(float));
        MAX_LOOT_COUNT_DAILY = (int)info.GetValue("MAX_LOOT_COUNT_DAILY", typeof(int));
        MAX_LOOT_COUNT_NORMAL = (int)info.GetValue("MAX_LOOT_COUNT_NORMAL", typeof(int));
        POWER_SUIT_VALUE = (int)info.GetValue("POWER_SUIT_VALUE", typeof(int));
        EXPE_BASE_WEIGHT_PERCENT = (int)info.GetValue("EXPE_BASE_WEIGHT_PERCENT", typeof(int));
        EXPE_BONUS_WEIGHT_PERCENT = (int)info.GetValue("EXPE_BONUS_WEIGHT_PERCENT", typeof(int));
        COLOR_WORLD_REFRESH_TIME = (float)info.GetValue("COLOR_WORLD_REFRESH_TIME", typeof(float));
        COLOR_WORLD_REFRESH_COST_PER_TIME = (float)info.GetValue("COLOR_WORLD_REFRESH_COST_PER_TIME", typeof(float));
        // The deserialized array replaces the field initializer's array entirely, so its length
        // follows the saved data.
        COLOR_WORLD_COMBO_SPARKS_REWARDS = (int[])info.GetValue("COLOR_WORLD_COMBO_SPARKS_REWARDS", typeof(int[]));
        COLOR_WORLD_PERFECT_COMBO_SPARKS = (int)info.GetValue("COLOR_WORLD_PERFECT_COMBO_SPARKS", typeof(int));
        DAILY_WORLD_EXTRA_TURNS = (int)info.GetValue("DAILY_WORLD_EXTRA_TURNS", typeof(int));
        DAILY_MAX_PLAYER_LEVEL = (int)info.GetValue("DAILY_MAX_PLAYER_LEVEL", typeof(int));

        int maxFriendCount = (int)info.GetValue("MAX_FRIEND_COUNT", typeof(int));
        MAX_FRIEND_COUNT = maxFriendCount;

        int sendSpiritsCount = (int)info.GetValue("SEND_SPIRITS_COUNT", typeof(int));
        SEND_SPIRITS_COUNT = sendSpiritsCount;

        int convertToBigSparks = (int)info.GetValue("CONVERT_TO_BIG_SPARKS", typeof(int));
        CONVERT_TO_BIG_SPARKS = convertToBigSparks;

        int convertToSupreme = (int)info.GetValue("CONVERT_TO_SUPREME", typeof(int));
        CONVERT_TO_SUPREME = convertToSupreme;

        int convertSmallToBigPrice = (int)info.GetValue("CONVERT_SMALL_TO_BIG_PRICE", typeof(int));
        CONVERT_SMALL_TO_BIG_PRICE = convertSmallToBigPrice;

        int convertBigToSupremePrice = (int)info.GetValue("CONVERT_BIG_TO_SUPREME_PRICE", typeof(int));
        CONVERT_BIG_TO_SUPREME_PRICE = convertBigToSupremePrice;

        int convertSpiritToSparks = (int)info.GetValue("CONVERT_SPIRIT_TO_SPARKS", typeof(int));
        CONVERT_SPIRIT_TO_SPARKS = convertSpiritToSparks;

        int convertSpiritToSparksPrice = (int)info.GetValue("CONVERT_SPIRIT_TO_SPARKS_PRICE", typeof(int));
        CONVERT_SPIRIT_TO_SPARKS_PRICE = convertSpiritToSparksPrice;

        int inventoryCapMax = (int)info.GetValue("INVENTORY_CAP_MAX", typeof(int));
        INVENTORY_CAP_MAX = inventoryCapMax;

        int inventoryCapPrice = (int)info.GetValue("INVENTORY_CAP_PRICE", typeof(int));
        INVENTORY_CAP_PRICE = inventoryCapPrice;

        int inventoryCapUpgrade = (int)info.GetValue("INVENTORY_CAP_UPGRADE", typeof(int));
        INVENTORY_CAP_UPGRADE = inventoryCapUpgrade;

        POWER_SLOT_UNLOCKS = (int[])info.GetValue("POWER_SLOT_UNLOCKS", typeof(int[]));
        int powerPagePrice = (int)info.GetValue("POWER_PAGE_PRICE", typeof(int));
        POWER_PAGE_PRICE = powerPagePrice;

        int guildCreateCost = (int)info.GetValue("GUILD_CREATE_COST", typeof(int));
        GUILD_CREATE_COST = guildCreateCost;

        GUILD_DECK_REFRESH_MINS = (int)info.GetValue("GUILD_DECK_REFRESH_MINS", typeof(int));
        int guildDeckRefreshCost = (int)info.GetValue("GUILD_DECK_REFRESH_COST", typeof(int));
        GUILD_DECK_REFRESH_COST = guildDeckRefreshCost;

        POWER_TIERS_UNLOCK_LVL = (int[])info.GetValue("POWER_TIERS_UNLOCK_LVL", typeof(int[]));

        int staminaFullRefill = (int)info.GetValue("STAMINA_FULL_REFILL", typeof(int));
        STAMINA_FULL_REFILL = staminaFullRefill;
        STAMINA_RECOVER_TIME = (float)info.GetValue("STAMINA_RECOVER_TIME", typeof(float));
        STAMINA_ADS_REFILL = (int)info.GetValue("STAMINA_ADS_REFILL", typeof(int));

        int followFBReward = (int)info.GetValue("FOLLOW_FACEBOOK_REWARD", typeof(int));
        FOLLOW_FACEBOOK_REWARD = followFBReward;

        int followIGReward = (int)info.GetValue("FOLLOW_INSTAGRAM_REWARD", typeof(int));
        FOLLOW_INSTAGRAM_REWARD = followIGReward;

        int followTwitterReward = (int)info.GetValue("FOLLOW_TWITTER_REWARD", typeof(int));
        FOLLOW_TWITTER_REWARD = followTwitterReward;

        int followYTReward = (int)info.GetValue("FOLLOW_YOUTUBE_REWARD", typeof(int));
        FOLLOW_YOUTUBE_REWARD = followYTReward;

        NPC_LEVEL = (int)info.GetValue("NPC_LEVEL", typeof(int));
        NPC_RANK = (int)info.GetValue("NPC_RANK", typeof(int));
        NPC_ALIEN_INDEX = (int)info.GetValue("NPC_ALIEN_INDEX", typeof(int));

        int rateUsReward = (int)info.GetValue("RATE_US_REWARD", typeof(int));
        RATE_US_REWARD = rateUsReward;

        // The 2D array keeps whatever dimensions were saved, not necessarily 7 by 3.
        m_parallelUnlockCount = (int[,])info.GetValue("m_parallelUnlockCount", typeof(int[,]));
        m_secondWorldUnlockCount = (int)info.GetValue("m_secondWorldUnlockCount", typeof(int));

        PLANET_SUPPLY_TIME_IN_MINS = (float)info.GetValue("PLANET_SUPPLY_TIME_IN_MINS", typeof(float));
        MAP_SUPPLY_TIME_IN_MINS = (float)info.GetValue("MAP_SUPPLY_TIME_IN_MINS", typeof(float));

        // A list that was saved as null comes back null.
        m_adRewardList = (List<AdRewardData>)info.GetValue("m_adRewardList", typeof(List<AdRewardData>));
        m_totalAdRewardCount = (int)info.GetValue("m_totalAdRewardCount", typeof(int));
        m_pouchRewardList = (List<AdRewardData>)info.GetValue("m_pouchRewardList", typeof(List<AdRewardData>));
        m_totalPouchRewardCount = (int)info.GetValue("m_totalPouchRewardCount", typeof(int));	
	}

    /// <summary>
    /// The parameterless constructor only allocates the unlock grid; the other fields keep their
    /// initializers. The ad and pouch reward lists are left null here.
    /// </summary>
    public GameData()
    {
        // The dimensions are 7 zones by 3 difficulties. Any zone cast to 7 or more, or any
        // difficulty cast to 3 or more, throws in GetParallelUnlockCount.
        m_parallelUnlockCount = new int[7, 3];
    }

    /// <summary>
    /// Writes every field under the key the serialization constructor reads. A renamed or added key
    /// has to be changed in both places. The method is virtual so subclasses can add their own
    /// values.
    /// </summary>
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("DEFAULT_GOLD", DEFAULT_GOLD, typeof(int));
        info.AddValue("DEFAULT_GEMS", DEFAULT_GEMS, typeof(int));
        info.AddValue("DEFAULT_SPIRITS", DEFAULT_SPIRITS, typeof(int));
        info.AddValue("DEFAULT_SMALL_SPARKS", DEFAULT_SMALL_SPARKS, typeof(int));
        info.AddValue("DEFAULT_BIG_SPARKS", DEFAULT_BIG_SPARKS, typeof(int));
        info.AddValue("DEFAULT_SUPREME_SPARKS", DEFAULT_SUPREME_SPARKS, typeof(int));
        info.AddValue("DEFAULT_DNA_X", DEFAULT_DNA_X, typeof(int));
        info.AddValue("DEFAULT_DNA_Y", DEFAULT_DNA_Y, typeof(int));
        info.AddValue("DEFAULT_DNA_Z", DEFAULT_DNA_Z, typeof(int));
        info.AddValue("DEFAULT_INVENTORY_CAP", DEFAULT_INVENTORY_CAP, typeof(int));

        // Unwraps the ObscuredInt to a raw int so the stream holds the type declared by
        // typeof(int), which matches the read side.
        int revivePrice = REVIVE_PRICE;
        info.AddValue("REVIVE_PRICE", revivePrice, typeof(int));

        info.AddValue("COMBO_COIN_MULTIPLIER", COMBO_COIN_MULTIPLIER, typeof(float));
        info.AddValue("MAX_LOOT_COUNT_DAILY", MAX_LOOT_COUNT_DAILY, typeof(int));
        info.AddValue("MAX_LOOT_COUNT_NORMAL", MAX_LOOT_COUNT_NORMAL, typeof(int));
        info.AddValue("POWER_SUIT_VALUE", POWER_SUIT_VALUE, typeof(int));
        info.AddValue("EXPE_BASE_WEIGHT_PERCENT", EXPE_BASE_WEIGHT_PERCENT, typeof(int));
        info.AddValue("EXPE_BONUS_WEIGHT_PERCENT", EXPE_BONUS_WEIGHT_PERCENT, typeof(int));
        info.AddValue("COLOR_WORLD_REFRESH_TIME", COLOR_WORLD_REFRESH_TIME, typeof(float));
        info.AddValue("COLOR_WORLD_REFRESH_COST_PER_TIME", COLOR_WORLD_REFRESH_COST_PER_TIME, typeof(float));
        info.AddValue("COLOR_WORLD_COMBO_SPARKS_REWARDS", COLOR_WORLD_COMBO_SPARKS_REWARDS, typeof(int[]));
        info.AddValue("COLOR_WORLD_PERFECT_COMBO_SPARKS", COLOR_WORLD_PERFECT_COMBO_SPARKS, typeof(int));
        info.AddValue("DAILY_WORLD_EXTRA_TURNS", DAILY_WORLD_EXTRA_TURNS, typeof(int));
        info.AddValue("DAILY_MAX_PLAYER_LEVEL", DAILY_MAX_PLAYER_LEVEL, typeof(int));

        int maxFriendCount = MAX_FRIEND_COUNT;
        info.AddValue("MAX_FRIEND_COUNT", maxFriendCount, typeof(int));

        int sendSpiritsCount = SEND_SPIRITS_COUNT;
        info.AddValue("SEND_SPIRITS_COUNT", sendSpiritsCount, typeof(int));

        int convertSparks = CONVERT_TO_BIG_SPARKS;
        info.AddValue("CONVERT_TO_BIG_SPARKS", convertSparks, typeof(int));

        int convertSupreme = CONVERT_TO_SUPREME;
        info.AddValue("CONVERT_TO_SUPREME", convertSupreme, typeof(int));

        int convertSmallToBigPrice = CONVERT_SMALL_TO_BIG_PRICE;
        info.AddValue("CONVERT_SMALL_TO_BIG_PRICE", convertSmallToBigPrice, typeof(int));

        int convertBigToSupremePrice = CONVERT_BIG_TO_SUPREME_PRICE;
        info.AddValue("CONVERT_BIG_TO_SUPREME_PRICE", convertBigToSupremePrice, typeof(int));

        int convertSpiritToSparks = CONVERT_SPIRIT_TO_SPARKS;
        info.AddValue("CONVERT_SPIRIT_TO_SPARKS", convertSpiritToSparks, typeof(int));

        int convertSpiritToSparksPrice = CONVERT_SPIRIT_TO_SPARKS_PRICE;
        info.AddValue("CONVERT_SPIRIT_TO_SPARKS_PRICE", convertSpiritToSparksPrice, typeof(int));

        int inventoryCapMax = INVENTORY_CAP_MAX;
        info.AddValue("INVENTORY_CAP_MAX", inventoryCapMax, typeof(int));

        int inventoryCapPrice = INVENTORY_CAP_PRICE;
        info.AddValue("INVENTORY_CAP_PRICE", inventoryCapPrice, typeof(int));

        int inventoryCapUpgrade = INVENTORY_CAP_UPGRADE;
        info.AddValue("INVENTORY_CAP_UPGRADE", inventoryCapUpgrade, typeof(int));

        info.AddValue("POWER_SLOT_UNLOCKS", POWER_SLOT_UNLOCKS, typeof(int[]));
        int powerPagePrice = POWER_PAGE_PRICE;
        info.AddValue("POWER_PAGE_PRICE", powerPagePrice, typeof(int));

        int guildCreateCost = GUILD_CREATE_COST;
        info.AddValue("GUILD_CREATE_COST", guildCreateCost, typeof(int));
        info.AddValue("GUILD_DECK_REFRESH_MINS", GUILD_DECK_REFRESH_MINS, typeof(int));
        int guildDeckRefreshCost = GUILD_DECK_REFRESH_COST;
        info.AddValue("GUILD_DECK_REFRESH_COST", guildDeckRefreshCost, typeof(int));

        info.AddValue("POWER_TIERS_UNLOCK_LVL", POWER_TIERS_UNLOCK_LVL, typeof(int[]));

        int staminaFullRefill = STAMINA_FULL_REFILL;
        info.AddValue("STAMINA_FULL_REFILL", staminaFullRefill, typeof(int));
        info.AddValue("STAMINA_RECOVER_TIME", STAMINA_RECOVER_TIME, typeof(float));
        info.AddValue("STAMINA_ADS_REFILL", STAMINA_ADS_REFILL, typeof(int));

        int followFBReward = FOLLOW_FACEBOOK_REWARD;
        info.AddValue("FOLLOW_FACEBOOK_REWARD", followFBReward, typeof(int));

        int followIGReward = FOLLOW_INSTAGRAM_REWARD;
        info.AddValue("FOLLOW_INSTAGRAM_REWARD", followIGReward, typeof(int));

        int followTwitterReward = FOLLOW_TWITTER_REWARD;
        info.AddValue("FOLLOW_TWITTER_REWARD", followTwitterReward, typeof(int));

        int followYTReward = FOLLOW_YOUTUBE_REWARD;
        info.AddValue("FOLLOW_YOUTUBE_REWARD", followYTReward, typeof(int));

        info.AddValue("NPC_LEVEL", NPC_LEVEL, typeof(int));
        info.AddValue("NPC_RANK", NPC_RANK, typeof(int));
        info.AddValue("NPC_ALIEN_INDEX", NPC_ALIEN_INDEX, typeof(int));

        int rateUsReward = RATE_US_REWARD;
        info.AddValue("RATE_US_REWARD", rateUsReward, typeof(int));

        // The whole 2D grid is written as a single value, including its dimensions.
        info.AddValue("m_parallelUnlockCount", m_parallelUnlockCount, typeof(int[,]));
        info.AddValue("m_secondWorldUnlockCount", m_secondWorldUnlockCount, typeof(int));

        info.AddValue("PLANET_SUPPLY_TIME_IN_MINS", PLANET_SUPPLY_TIME_IN_MINS, typeof(float));
        info.AddValue("MAP_SUPPLY_TIME_IN_MINS", MAP_SUPPLY_TIME_IN_MINS, typeof(float));

        info.AddValue("m_adRewardList", m_adRewardList, typeof(List<AdRewardData>));
        info.AddValue("m_totalAdRewardCount", m_totalAdRewardCount, typeof(int));

        info.AddValue("m_pouchRewardList", m_pouchRewardList, typeof(List<AdRewardData>));
        info.AddValue("m_totalPouchRewardCount", m_totalPouchRewardCount, typeof(int));
    }
    #endregion

    #region Function

    /// <summary>
    /// Returns true only when playerLevel exactly equals one of the entries from index 1 onward, so
    /// it marks the level at which a slot opens rather than every level after it. With { 0, 5, 10
    /// }, level 5 or 10 gives true, while 0, 6 and 11 give false.
    /// </summary>
    public bool IsPowerSlotUnlocked(int playerLevel)
    {
        // The loop starts at 1, which skips entry 0, so level 0 never counts.
        for (int i = 1; i < POWER_SLOT_UNLOCKS.Length; ++i)
        {
            if (playerLevel == POWER_SLOT_UNLOCKS[i])
                return true;
        }
        return false;
    }

    /// <summary>
    /// Any type other than DAILY, including new enum members, gets the normal cap.
    /// </summary>
    public int GetMaxLootCount(LEVEL_TYPE type)
    {
        if (type == LEVEL_TYPE.DAILY)
        {
            return MAX_LOOT_COUNT_DAILY;
        }
        else
        {
            return MAX_LOOT_COUNT_NORMAL;
        }
    }

    /// <summary>
    /// Returns the index of the first threshold the level is still below, cast to POWER_TIER. A
    /// level at or above every threshold falls through to TIER_3.
    /// </summary>
    public POWER_TIER GetTopTierUnlocked(int playerLevel)
    {
        for (int i = 0; i < POWER_TIERS_UNLOCK_LVL.Length; ++i)
        {
            // This assumes the thresholds are in ascending order. If they were not, a later, lower
            // threshold would never be reached.
            if (playerLevel < POWER_TIERS_UNLOCK_LVL[i])
            {
                return (POWER_TIER)i;
            }
        }

        return POWER_TIER.TIER_3;
    }

    public int GetParallelUnlockCount(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type)
    {
        // The enums are cast directly to array indices, so their numeric values must stay within
        // the grid's bounds.
        return m_parallelUnlockCount[(int)zone, (int)type];
    }

    public ShopItem GetFollowUsReward(FOLLOW_US_TYPE type)
    {
        // The reward starts as gems worth 0. A FOLLOW_US_TYPE with no case below returns a
        // zero-gem item.
        ShopItem reward = new ShopItem(SHOP_ITEM_TYPE.GEM, 0);

        switch (type)
        {
            case FOLLOW_US_TYPE.FACEBOOK:
                reward.Value = FOLLOW_FACEBOOK_REWARD;
                break;
            case FOLLOW_US_TYPE.INSTAGRAM:
                reward.Value = FOLLOW_INSTAGRAM_REWARD;
                break;
            case FOLLOW_US_TYPE.TWITTER:
                reward.Value = FOLLOW_TWITTER_REWARD;
                break;
            case FOLLOW_US_TYPE.YOUTUBE:
                reward.Value = FOLLOW_YOUTUBE_REWARD;
                break;
        }

        return reward;
    }

    public ShopItem GetRateUsReward()
    {
        return new ShopItem(SHOP_ITEM_TYPE.GEM, RATE_US_REWARD);
    }

    /// <summary>
    /// Bonus gold is totalGold times the multiplier times (combo - 1), rounded up, then doubled for
    /// a perfect combo. With a multiplier of 0.5, a combo of 3 and 100 gold, the result is
    /// ceil(100) = 100, or 200 if perfect. A combo of 1 yields 0.
    /// </summary>
    public int GetComboGoldValue(int combo, int totalGold, bool perfectCombo)
    {
        int goldValue = Mathf.CeilToInt(totalGold * (COMBO_COIN_MULTIPLIER * (combo - 1)));

        if (perfectCombo) { return goldValue * 2; }
        else { return goldValue; }
    }

    /// <summary>
    /// Weighted pick: a roll in [0, m_totalAdRewardCount) is matched against the running sum of
    /// each entry's m_totalCount. The chosen entry's amount is then randomized in steps of its
    /// increment above its base value.
    /// </summary>
    public ShopItem GetRandomAdReward()
    {
        int rewardRandom = UnityEngine.Random.Range(0, m_totalAdRewardCount);
        ShopItem reward = null;

        int selectedIndex = -1;
        int total = 0;
        // With counts { 3, 5 } and a roll of 4: at entry 0, 4 < 3 fails and the running total
        // becomes 3; at entry 1, 4 < 5 + 3 succeeds, so index 1 is selected.
        for (int i = 0; i < m_adRewardList.Count; ++i)
        {
            if (rewardRandom < (m_adRewardList[i].m_totalCount + total))
            {
                selectedIndex = i;
                break;
            }

            total += m_adRewardList[i].m_totalCount;
        }

        // selectedIndex stays -1 only when the roll reaches or passes the sum of all counts. That
        // happens if m_totalAdRewardCount is larger than that sum, and the method then returns
        // null.
        if (selectedIndex >= 0)
        {
            //get selected
            var selectedData = m_adRewardList[selectedIndex];

            //then get randomize value
            int random = UnityEngine.Random.Range(0, selectedData.m_totalCount);
            // Amount = step * increment + base, with step in [0, m_totalCount). For example,
            // m_totalCount 5, increment 10 and base 20 give one of 20, 30, 40, 50 or 60. The item
            // type and tag are copied from the template item.
            int totalReward = (random * selectedData.m_increment) + (int)selectedData.m_rewardItem.Value;
            reward = new ShopItem(selectedData.m_rewardItem.ItemType, totalReward, selectedData.m_rewardItem.Tag);
        }
        else
        {
            Debug.LogWarning("Selected Index shouldn't be -1!");
        }

        return reward;
    }

    /// <summary>
    /// The pouch pool uses the shared helper in Global instead of the loop above, with its own list
    /// and total weight.
    /// </summary>
    public ShopItem GetRandomPouchReward()
    {
        return Global.GetRandomRewardFromAdRewardDataList(m_pouchRewardList, m_totalPouchRewardCount);
    }

    public string GetNPCName()
    {
        // The name is looked up in the localization table under the "Common" category, so it
        // follows the current language.
        return Language.Get("ui_npc_name", "Common");
    }
    #endregion

    #region Static Functions
    /// <summary>
    /// Builds a key from the enum name in lower case, so FACEBOOK becomes "follow_facebook".
    /// Renaming an enum member changes the key.
    /// </summary>
    public static string GetFollowUsKey(FOLLOW_US_TYPE type)
    {
        return "follow_" + type.ToString().ToLower();
    }
    #endregion
}
