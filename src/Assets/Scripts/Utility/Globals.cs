/*
 * Holds game-wide state as static fields. These are the data tables loaded once from Resources by
 * InitOfflineGlobalGameData, a few UI flags, and the per-session counters that pace interstitial
 * ads. The table fields stay null until that loader runs, and GetMaxExp and both
 * GetMaxAlienUpgrade overloads read them. RestartGame resets the manager singletons and every
 * counter here, then returns to the login scene through LoadingManager. The main menu ad pacing
 * depends on IncreaseTotalGameCount being called as games are played.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Global
{
	/// <summary>
	/// Tutorial step identifiers. They are public static strings rather than constants, so
	/// assigning to one changes it for every reader.
	/// </summary>
	public static string KEY_LEVEL_1 = "tut_lvl_1";
	public static string KEY_UNLOCK_SHOP = "tut_unlock_shop";
	public static string KEY_UNLOCK_SOCIAL = "tut_unlock_social";
    public static string KEY_UNLOCK_MAIN_BUTTONS = "tut_gain_card";
    public static string KEY_UNLOCK_BUY_CARD = "tut_buy_card";
	public static string KEY_UNLOCK_FREE_CARD = "tut_free_card";
	public static string KEY_GO_ACHIEVEMENT = "tut_go_achievement";
	public static string KEY_UNLOCK_HATCH = "tut_hatch_alien";
    public static string KEY_AFTER_HATCH = "tut_after_hatch";
    public static string KEY_GO_SOCIAL = "tut_go_social";
    public static string KEY_SOCIAL_ADD_NPC = "tut_social_add_npc";
    public static string KEY_AFTER_ALIEN_UPGRADE = "tut_upgrade_alien";
    public static string KEY_AFTER_USE_CARD = "tut_gain_spark";
    public static string KEY_SHOW_COLOR_PLANET = "tut_color_planet";
    public static string KEY_UNLOCK_GUILD = "tut_unlock_guild";
    public static string KEY_SHOW_EVENT_LEVEL = "tut_event_level";

    public static int UNLOCK_GUILD_LEVEL = 10;

	/// <summary>
	/// Store and support links; OpenRateUsPage and OpenUpdatePage below open the two market links.
	/// </summary>
	public static string m_iosRateUrl = "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=983507557&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software";
	public static string m_googleRateUrl = "market://details?id=com.evmevan.alienpath";
    public static string m_iosUpdateUrl = "itms-apps://itunes.apple.com/us/app/alien-path/id983507557?ls=1&mt=8";
    public static string m_googleUpdateUrl = "market://details?id=com.evmevan.alienpath";
	public static string m_supportPageUrl = "http://evmevan.com/index.php/contact-us/support";

	/// <summary>
	/// Balancing and content tables. They stay null until InitOfflineGlobalGameData fills them, so
	/// helpers such as GetMaxExp throw a NullReferenceException if called earlier.
	/// </summary>
	public static GameData                       GameData;
	public static CardBalanceData                CardBalanceData;
    public static CardPackCollectionData         CardPackCollectionData;
    public static PlayerExperienceData           PlayerExpData;
	public static List<MonsterPowerBase>         MonsterPassivePowerList;
	public static List<MonsterPowerBase>         MonsterActivePowerList;
	public static List<Power>                    PlayerPowerList;
	public static CardPassiveData                CardPassiveData;
    public static List<MonsterData>              MonsterDataList;
    public static AlienCollectionData            AlienCollectionData;
    public static LootCollectionData             LootCollectionData;
    public static ShopCollectionData             ShopCollectionData;
    public static List<AchievementBase>          DailyMissionList;
    public static List<AchievementBase>          QuestList;
    public static PromotionCollectionData        PromotionCollectionData;
    public static ExpeditionCollectionData       ExpeditionCollectionData;

    /// <summary>
    /// RestartGame clears IsBackButtonDisabled and ShowGameOverHint, and LoadingManager.LoadScene
    /// also clears IsBackButtonDisabled on every scene change.
    /// </summary>
    public static bool IsBackButtonDisabled;
    public static bool ShowGameOverHint;
    public static bool IsPromoShown;

    /// <summary>
    /// Ad pacing state. m_isAdShown allows at most one main menu ad per value of m_totalGameCount.
    /// The three shown counters drive separate rotations for the main menu, expedition and
    /// achievement screens. RestartGame zeroes all of them, and IncreaseTotalGameCount also clears
    /// m_isAdShown.
    /// </summary>
    private static bool m_isAdShown = false;
    public static int m_winGameCountPerSession = 0;
    public static int m_loseGameCountPerSession = 0;
    private static int m_totalGameCount = 0;
    private static int m_adsShownCount = 0;
    private static int m_expeAdsShownCount = 0;
    private static int m_achAdsShownCount = 0;

    /// <summary>
    /// Each loader takes a file name and a Resources folder path and returns its table directly, so
    /// every field is set once this returns; the list loaders fill the List fields.
    /// </summary>
    public static void InitOfflineGlobalGameData()
    {
        GameData                   = FileUtils.LoadDataFromResources<GameData>("game_data",                          "GameData/Common");
        PromotionCollectionData    = FileUtils.LoadDataFromResources<PromotionCollectionData>("promo_data",          "GameData/Common");
        ExpeditionCollectionData   = FileUtils.LoadDataFromResources<ExpeditionCollectionData>("expedition_data",    "GameData/Expedition");
        MonsterDataList            = FileUtils.LoadDataListFromResources<MonsterData>("monster",                     "GameData/Monster");
        MonsterPassivePowerList    = FileUtils.LoadDataListFromResources<MonsterPowerBase>("monster_power",          "GameData/MonsterPower");
        MonsterActivePowerList     = FileUtils.LoadDataListFromResources<MonsterPowerBase>("monster_power_active",   "GameData/MonsterPower");
        PlayerPowerList            = FileUtils.LoadDataListFromResources<Power>("power_player",                      "GameData/Power");
        CardPassiveData            = FileUtils.LoadDataFromResources<CardPassiveData>("card_passive",                "GameData/CardPassive");
        CardPackCollectionData     = FileUtils.LoadDataFromResources<CardPackCollectionData>("card_pack_balance",    "GameData/BalancingData");
        CardBalanceData            = FileUtils.LoadDataFromResources<CardBalanceData>("card_balance",                "GameData/BalancingData");
        PlayerExpData              = FileUtils.LoadDataFromResources<PlayerExperienceData>("exp_data",               "GameData/BalancingData");
        AlienCollectionData        = FileUtils.LoadDataFromResources<AlienCollectionData>("alien_data",              "GameData/Alien");
        LootCollectionData         = FileUtils.LoadDataFromResources<LootCollectionData>("lootset",                  "GameData/Loot");
        ShopCollectionData         = FileUtils.LoadDataFromResources<ShopCollectionData>("shop_data",                "GameData/Shop");
        DailyMissionList           = FileUtils.LoadDataListFromResources<AchievementBase>("daily_data",              "GameData/Achievement");
        QuestList                  = FileUtils.LoadDataListFromResources<AchievementBase>("quest_data",              "GameData/Achievement");
	}

	public static void RestartGame()
	{
        // The music fades out over 0.6 seconds while the resets below run.
        AudioManager.Instance.StopBGM(false, 0.6f);

        // Every manager singleton is reset before the login scene loads, so the next login does
        // not see the old session's state.
        Singleton<GameSession>.Instance.Reset();
        Singleton<UserPlayer>.Instance.Reset ();
        FriendManager.Instance.Reset ();
        ParseManager.Instance.Reset();
        GuildManager.Instance.Reset();
        EventLevelManager.Instance.Reset();
        AdSupplyManager.Instance.Reset();
        ZoneManager.Instance.Reset();
        Singleton<NotificationManager>.Instance.Reset();
        IAPManager.Instance.Reset();
        TimeManager.Instance.Reset();

        IsBackButtonDisabled = false;
        ShowGameOverHint = false;

        // Zeroing the ad counters makes the first-show branch of each ad method fire again on its
        // next qualifying call.
        m_totalGameCount = 0;
        m_winGameCountPerSession = 0;
        m_loseGameCountPerSession = 0;
        m_isAdShown = false;
        m_adsShownCount = 0;
        m_expeAdsShownCount = 0;
        m_achAdsShownCount = 0;
        IsPromoShown = false;
        // With its default overlay, LoadScene also resets NotificationManager again and clears the
        // Android input listeners.
        LoadingManager.Instance.LoadScene(SCENE_TYPE.LOGIN_MENU_SCENE);
		Debug.Log ("Restarting scene");
	}

    /// <summary>
    /// Experience needed at the player's current level index, looked up in the exp table.
    /// </summary>
    public static int GetMaxExp()
    {
        return PlayerExpData.GetRequiredExp(ParseManager.Instance.GetPlayerLevelIndex());
    }

    /// <summary>
    /// The upgrade cap grows linearly with stars: base + (star - 1) * per-star. With a base of 10
    /// and 5 per star, a 3-star alien gets 10 + 2 * 5 = 20, and star 1 gets just the base.
    /// </summary>
    public static int GetMaxAlienUpgrade(int star)
    {
        return AlienCollectionData.GetAlienBaseMaxUpgrade() + (star-1)*AlienCollectionData.GetAlienUpgradePerStar();
    }

    /// <summary>
    /// Same formula evaluated at the table's maximum star count, which gives the highest cap any
    /// alien can reach.
    /// </summary>
    public static int GetMaxAlienUpgrade()
    {
        return AlienCollectionData.GetAlienBaseMaxUpgrade() + (AlienCollectionData.GetMaxAlienStars()-1)*AlienCollectionData.GetAlienUpgradePerStar();
    }

    /// <summary>
    /// Each new game re-arms the main menu ad, because ShowMainMenuInterstitialAd sets m_isAdShown
    /// once it fires.
    /// </summary>
    public static void IncreaseTotalGameCount()
    {
        m_totalGameCount++;
        m_isAdShown = false;
    }

    public static void IncreaseSessionWinGameCount()
    {
        m_winGameCountPerSession++;
    }

    public static void IncreaseSessionLoseGameCount()
    {
        m_loseGameCountPerSession++;
    }

    /// <summary>
    /// Clears only the win and lose counts; m_totalGameCount and the ad counters are kept.
    /// </summary>
    public static void ResetSessionGameCount()
    {
        m_winGameCountPerSession = 0;
        m_loseGameCountPerSession = 0;
    }

    /// <summary>
    /// The first ad is an APCPAgent interstitial, shown once level 2 of zone 1 normal is completed
    /// and at least one game has been played. After that, an ad needs level 9 completed, the flag
    /// unset, and a total game count divisible by 3, e.g. counts 3, 6 or 9. Counter values 1 to 3
    /// show SSAgent interstitials and 4 shows APCPAgent; then 5 to 7 show SSAgent and 8 APCPAgent,
    /// so every fourth ad is the APCPAgent one.
    /// </summary>
    public static void ShowMainMenuInterstitialAd()
    {
        if (m_adsShownCount == 0)
        {
            if (ParseManager.Instance.IsLevelCompleted(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL, 2) && m_totalGameCount > 0)
            {
                m_adsShownCount++;
                Evmevan.APCP.APCPAgent.Instance.showInterstitial("mainMenu");
                Debug.Log("Showing cross promo interstitial");
            }
        }
        else if (!m_isAdShown && ParseManager.Instance.IsLevelCompleted(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL, 9) && m_totalGameCount > 0 && m_totalGameCount % 3 == 0)
        {
            // The flag is set before showing, so repeat visits to the menu within the same game
            // count show nothing more.
            m_isAdShown = true;
            if (m_adsShownCount % 4 != 0)
            {
                // With ads removed no SSAgent ad appears, yet the counter below still advances, so
                // the rotation keeps its place.
                if (!ParseManager.Instance.GetIsAdsRemoved())
                {
                    SSAgent.Instance.showInterstitials();
                    Debug.Log("Showing interstitial");
                }
            }
            else
            {
                Evmevan.APCP.APCPAgent.Instance.showInterstitial("mainMenu");
                Debug.Log("Showing cross promo interstitial");
            }
            m_adsShownCount++;
        }
    }

    /// <summary>
    /// This rotation is gated only by level progress, not by game counts, so it can show on every
    /// call. The first call after level 2 shows the APCPAgent ad and sets the counter to 1. With
    /// level 9 completed, counter values 1, 2 and 3 show SSAgent ads and step up. At 4 the
    /// APCPAgent ad shows and the counter returns to 1, giving three SSAgent ads and then one
    /// APCPAgent ad.
    /// </summary>
    public static void ShowExpeditionInterstitialAd()
    {
        if (m_expeAdsShownCount == 0)
        {
            if (ParseManager.Instance.IsLevelCompleted(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL, 2))
            {
                m_expeAdsShownCount++;
                Evmevan.APCP.APCPAgent.Instance.showInterstitial("expedition");
                Debug.Log("Showing cross promo interstitial");
            }

        }
        else if (ParseManager.Instance.IsLevelCompleted(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL, 9))
        {
            if (m_expeAdsShownCount % 4 != 0)
            {
                if (!ParseManager.Instance.GetIsAdsRemoved())
                    SSAgent.Instance.showInterstitials();

                m_expeAdsShownCount++;
                Debug.Log("Showing interstitial");
            }
            else
            {

                Evmevan.APCP.APCPAgent.Instance.showInterstitial("expedition");
                // Resetting to 1 rather than 0 keeps the next call out of the first-show branch,
                // which would show the APCPAgent ad twice in a row.
                m_expeAdsShownCount = 1;
                Debug.Log("Showing cross promo interstitial");
            }
        }
    }

    /// <summary>
    /// Same pacing as the expedition ad, with its own counter and the achievement placement name.
    /// </summary>
    public static void ShowAchievementInterstitialAd()
    {
        if (m_achAdsShownCount == 0)
        {
            if (ParseManager.Instance.IsLevelCompleted(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL, 2))
            {
                m_achAdsShownCount++;
                Evmevan.APCP.APCPAgent.Instance.showInterstitial("achievement");
                Debug.Log("Showing cross promo interstitial");
            }

        }
        else if (ParseManager.Instance.IsLevelCompleted(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL, 9))
        {
            if (m_achAdsShownCount % 4 != 0)
            {
                if (!ParseManager.Instance.GetIsAdsRemoved())
                    SSAgent.Instance.showInterstitials();

                m_achAdsShownCount++;
                Debug.Log("Showing interstitial");
            }
            else
            {

                Evmevan.APCP.APCPAgent.Instance.showInterstitial("achievement");
                m_achAdsShownCount = 1;
                Debug.Log("Showing cross promo interstitial");
            }
        }
    }

    /// <summary>
    /// Weighted pick: a random value in [0, totalCount) is walked through the cumulative
    /// m_totalCount weights. With weights 3 and 5 and totalCount 8, values 0 to 2 pick the first
    /// entry and 3 to 7 pick the second. totalCount must not exceed the sum of the weights, so
    /// every value lands on an entry.
    /// </summary>
    public static ShopItem GetRandomRewardFromAdRewardDataList(List<AdRewardData> list, int totalCount)
    {
        int value = UnityEngine.Random.Range(0, totalCount);

        AdRewardData adRewardData = null;
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (value < list[i].m_totalCount + count)
            {
                adRewardData = list[i];
                break;
            }
            else
            {
                count += list[i].m_totalCount;
            }
        }

        ShopItem item = null;

        // Power card rewards are returned as a new ShopItemPowerCard built from the stored one, so
        // the result is never the list's own entry.
        if (adRewardData.m_rewardItem.ItemType == SHOP_ITEM_TYPE.POWER_CARD)
        {
            ShopItemPowerCard powerCard = (ShopItemPowerCard)adRewardData.m_rewardItem;
            ShopItemPowerCard powerCardCopy = new ShopItemPowerCard(powerCard);
            item = powerCardCopy;
        }
        else
        {
            // Other types get a fresh item whose amount is drawn from the inclusive min..max
            // range. The int overload of Random.Range excludes its upper bound, hence m_maxValue +
            // 1, so a range of 5 to 10 can yield 10.
            item = new ShopItem(adRewardData.m_rewardItem.ItemType,
                UnityEngine.Random.Range(adRewardData.m_minValue, adRewardData.m_maxValue + 1),
                adRewardData.m_rewardItem.Tag);
        }

        return item;
    }

    /// <summary>
    /// Stored in PlayerPrefs as the enum's int value, so the choice survives restarts.
    /// </summary>
    public static void SetLastSortingOption(SORTING_OPTION sort)
    {
        PlayerPrefs.SetInt("card_sorting_option", (int)sort);
    }

    public static SORTING_OPTION GetLastSortingOption()
    {
        // -1 marks that no choice was saved, which falls back to BY_COLOR.
        int option = PlayerPrefs.GetInt("card_sorting_option", -1);

        if (option != -1)
        {
            return (SORTING_OPTION)option;
        }
        else
        {
            return SORTING_OPTION.BY_COLOR;
        }
    }

    public static void OpenSupportPage()
    {
        Application.OpenURL(m_supportPageUrl);
    }

    public static void OpenRateUsPage()
    {
		Application.OpenURL(m_googleRateUrl);
		Debug.Log("Opening Rate Us page");
    }

	public static void OpenUpdatePage(){
		Application.OpenURL(m_googleUpdateUrl);
		Debug.Log("Opening Update page");
	}
}
