/*
 * Builds and describes randomized power cards: it turns rarity, color and power index into sprite
 * and localization names, rolls new cards from a card pack's drop rates, and adds, replaces or
 * evolves the stat entries on existing cards. CreateNewPowerCardsByPack rolls a rarity per card
 * and hands it to CreateNewPowerCardData, which picks the power (or a void card), then fills the
 * stat list through GetRandomPassiveStatType and GetBaseRandomValue. All randomness uses
 * UnityEngine.Random, and the value ranges come from the shared Global.CardBalanceData and
 * Global.CardPackCollectionData tables. Stat lists are kept free of repeated stat types by the
 * exclusion and swap logic.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PowerCardFactory
{
    public static string GetRaritySpriteName (POWER_CARD_RARITY rarity, POWER_CARD_COLOR color)
    {
        // The sprite suffix is one-based behind a literal "_0", so a rarity whose value is 2 with
        // color RED gives "ui_cardrarity_red_03".
        int index = (int)rarity + 1;
        string colorName = GetColorName (color);

        return ("ui_cardrarity_" + colorName + "_0" + index);
    }

    public static string GetRarityTitleSpriteName (POWER_CARD_RARITY rarity)
    {
        switch(rarity) {
            case POWER_CARD_RARITY.COMMON:		return "card_rarity_common";
            case POWER_CARD_RARITY.RARE:        return "card_rarity_rare";
            case POWER_CARD_RARITY.EPIC:        return "card_rarity_epic";
            case POWER_CARD_RARITY.LEGENDARY:   return "card_rarity_legendary";

            // Unknown rarities fall back to the common title after logging a warning.
            default: Debug.LogWarning (rarity + " not found!");
                return "card_rarity_common";
        }
    }

    public static POWER_CARD_RARITY GetRandomRarity()
    {
        // Unity's int Random.Range excludes its upper bound, so every rarity below TOTAL is
        // equally likely and TOTAL itself is never returned.
        return (POWER_CARD_RARITY)Random.Range (0, (int)POWER_CARD_RARITY.TOTAL);
    }

    public static POWER_CARD_COLOR GetRandomColor()
    {
        // Same uniform roll as GetRandomRarity, over colors below TOTAL.
        return (POWER_CARD_COLOR)Random.Range (0, (int)POWER_CARD_COLOR.TOTAL);
    }

    public static string GetColorName (POWER_CARD_COLOR color)
    {
        switch (color) {
            case POWER_CARD_COLOR.BLUE:     return "blue";
            case POWER_CARD_COLOR.GREEN:    return "green";
            case POWER_CARD_COLOR.PURPLE:   return "purple";
            case POWER_CARD_COLOR.RED:      return "red";
            // YELLOW is named "orange" in asset and key names, and the frame names in
            // GetPowerFrameName follow the same mapping.
            case POWER_CARD_COLOR.YELLOW:   return "orange";
            // Any other value, TOTAL included, gives an empty name, which the callers here
            // concatenate into sprite and localization keys as is.
            default:           return string.Empty;
        }
    }

    public static string GetColorNameInText (POWER_CARD_COLOR color)
    {
        string colorLower = GetColorName (color);
        // The localized text is looked up under "ui_color_" plus the asset color name in the
        // "Common" section, so YELLOW reads the "ui_color_orange" entry.
        return Language.Get ("ui_color_" + colorLower, "Common");
    }

    public static Color GetPowerPassiveLabelColor(POWER_CARD_COLOR color)
    {
        switch (color) {
            case POWER_CARD_COLOR.BLUE:     return new Color(0.67f, 0.94f, 1.0f);
            case POWER_CARD_COLOR.GREEN:    return new Color(0.70f, 1.0f, 0.67f);
            case POWER_CARD_COLOR.PURPLE:   return new Color(0.96f, 0.67f, 1.0f);
            case POWER_CARD_COLOR.RED:      return new Color(1.0f, 0.76f, 0.67f);
            case POWER_CARD_COLOR.YELLOW:   return new Color(1.0f, 0.99f, 0.67f);

            // Colors without a tint of their own, such as TOTAL, are drawn in plain white.
            default:                        return Color.white;
        }
    }

    public static string GetPowerFrameName (POWER_CARD_COLOR color, POWER_CARD_RARITY rarity)
    {
        string legen = string.Empty;

        // Legendary cards use a separate frame set: a legendary RED card gives
        // "card_legenslot_red" where other rarities give "card_slot_red".
        if (rarity == POWER_CARD_RARITY.LEGENDARY)
            legen = "legen";

        switch (color) {
            case POWER_CARD_COLOR.BLUE:     return ("card_" + legen + "slot_blue");
            case POWER_CARD_COLOR.GREEN:    return ("card_" + legen + "slot_green");
            case POWER_CARD_COLOR.PURPLE:   return ("card_" + legen + "slot_purple");
            case POWER_CARD_COLOR.RED:      return ("card_" + legen + "slot_red");
            case POWER_CARD_COLOR.YELLOW:   return ("card_" + legen + "slot_orange");
            default:           return string.Empty;
        }
    }

    public static string GetPowerRarityKey (POWER_CARD_RARITY rarity)
    {
        switch (rarity) {
            case POWER_CARD_RARITY.COMMON:      return "ui_rarity_common";
            case POWER_CARD_RARITY.RARE:        return "ui_rarity_rare";
            case POWER_CARD_RARITY.EPIC:        return "ui_rarity_epic";
            case POWER_CARD_RARITY.LEGENDARY:   return "ui_rarity_legendary";
            // Values outside the four rarities, such as TOTAL, map to the "ui_random" key.
            default:                            return "ui_random";
        }
    }

    public static string GetSmallIconName (int powerIndex, POWER_CARD_RARITY rarity, out tk2dSpriteCollectionData collection)
    {
        string spriteName = string.Empty;
        // Icons are numbered from one and padded to three digits, so power index 4 gives "005".
        string index = (powerIndex + 1).ToString("000");

        if (rarity != POWER_CARD_RARITY.LEGENDARY)
            spriteName = "powercard_icon_" + index;
        else
            spriteName = "powercard_legen_icon_" + index;

        // The sprite collection is looked up by the same name that is returned, so the caller gets
        // both the sprite name and the collection that holds it.
        collection = SpriteCollectionCache.Instance.GetCollectionByName (spriteName);
        return spriteName;
    }

    public static string GetBigIconName(int powerIndex, POWER_CARD_RARITY rarity)
    {
        // Same one-based, three-digit numbering as GetSmallIconName, with a "legen" variant for
        // legendary cards.
        string index = (powerIndex + 1).ToString("000");

        if (rarity != POWER_CARD_RARITY.LEGENDARY)
            return "powercard_" + index;
        else
            return "powercard_legen_" + index;
    }

    #region Card Data Creation & Edit
    /// <summary>
    /// Rolls one card per unit of every drop entry's m_count. The default -1 for voidChance means
    /// the pack's own void rate, and the default -1 for minLegendaryCount never forces a legendary
    /// because the counter starts at 0.
    /// </summary>
    public static List<PowerCardData> CreateNewPowerCardsByPack (CardPackData cardPack, int voidChance = -1, int minLegendaryCount = -1)
    {
        List<PowerCardData> data = new List<PowerCardData>();
        int legendaryCount = 0;

        for (int i = 0; i < cardPack.m_cardDropDataList.Count; i++) {
            for (int j = 0; j < cardPack.m_cardDropDataList [i].m_count; j++) {
                CardPackDropData dropData = cardPack.m_cardDropDataList [i];
                // The drop rates are read as cumulative percentage bands over 0 to 99: with common
                // 60, rare 30 and epic 8, rolls 0-59 are common, 60-89 rare, 90-97 epic and 98-99
                // legendary.
                int rand = Random.Range (0, 100);
                POWER_CARD_RARITY resultRarity = POWER_CARD_RARITY.COMMON;

                if (rand < dropData.m_commonDropRate)
                {
                    resultRarity = POWER_CARD_RARITY.COMMON;
                }
                else if (rand < dropData.m_rareDropRate + dropData.m_commonDropRate)
                {
                    resultRarity = POWER_CARD_RARITY.RARE;
                }
                else if (rand < dropData.m_epicDropRate + dropData.m_rareDropRate + dropData.m_commonDropRate)
                {
                    resultRarity = POWER_CARD_RARITY.EPIC;
                }
                else
                {
                    // Natural legendaries count toward the minimum, so a pack that already rolled
                    // enough legendaries is not forced further.
                    legendaryCount++;
                    resultRarity = POWER_CARD_RARITY.LEGENDARY;
                }

                // After the first card voidChance is no longer -1, so this lookup only happens
                // once and every card in the pack shares the same rate.
                if (voidChance == -1)
                    voidChance = cardPack.m_voidRate;

                // The guarantee is met with the earliest cards: with minLegendaryCount 2 the first
                // two cards become legendary whatever they rolled, because each forced card raises
                // the counter.
                if (legendaryCount < minLegendaryCount)
                {
                    legendaryCount++;
                    resultRarity = POWER_CARD_RARITY.LEGENDARY;

                    Debug.Log ("Force to Legendary Card");
                }

                // Each card gets an independently random color and a randomly chosen power, and
                // cheater accounts are passed through so legendaries are downgraded inside
                // CreateNewPowerCardData.
                PowerCardData cardData = CreateNewPowerCardData (resultRarity, GetRandomColor(), -1, voidChance, ParseManager.Instance.IsCheater);
                data.Add (cardData);
            }
        }

        return data;
    }

    /// <summary>
    /// TOTAL for rarity or color and -1 for powerIndex or voidChance all mean "choose for me". The
    /// order of the rarity adjustments matters: randomization, then the cheater downgrade, then the
    /// void-rarity cap, so a downgraded legendary is checked against the cap as a common.
    /// </summary>
    public static PowerCardData CreateNewPowerCardData (POWER_CARD_RARITY rarity, POWER_CARD_COLOR color = POWER_CARD_COLOR.TOTAL, int powerIndex = -1, int voidChance = -1, bool isCheater = false)
    {
        if (rarity == POWER_CARD_RARITY.TOTAL) {
            rarity = GetRandomRarity();
        }

        if (color == POWER_CARD_COLOR.TOTAL) {
            color = GetRandomColor();
        }

        // Without an explicit chance the global maximum void rate is used.
        if (voidChance == -1)
            voidChance = Global.CardPackCollectionData.m_maxVoidRate;
        
        if (isCheater && rarity == POWER_CARD_RARITY.LEGENDARY)
            rarity = POWER_CARD_RARITY.COMMON;

        // Rarities above the configured maximum void rarity can never roll a void card.
        if (rarity > Global.CardPackCollectionData.m_maxVoidRarity)
            voidChance = 0;

        PowerCardData data = new PowerCardData();
        data.m_rarity = rarity;
        data.m_color = color;

        if (powerIndex == -1) {
            // A roll below voidChance makes a void card, marked by power index -1 (see
            // IsVoidCard). With voidChance 10, rolls 0-9 are void.
            int voidCardRandom = Random.Range (0, 100);

            if (voidCardRandom < voidChance) {
                data.m_powerIndex = -1;
            } else {
                // The tier is looked up for the player's level index plus one, and the power is
                // drawn uniformly from all powers at or below that tier.
                POWER_TIER highestTier = Global.GameData.GetTopTierUnlocked (ParseManager.Instance.GetPlayerLevelIndex () + 1);
                List<Power> powerList = PowerFactory.GetPowerListByTier (highestTier);
                int rand = Random.Range (0, powerList.Count);
                data.m_powerIndex = powerList [rand].m_powerInfo.m_powerIndex;
            }
        } else {
            data.m_powerIndex = powerIndex;
        }

        switch(rarity) {
            case POWER_CARD_RARITY.COMMON:
                CardStatData common1 = new CardStatData ();
                // Common and rare cards get one stat from grade A; epic and legendary cards add a
                // second from grades A and B with the first stat excluded, so the two never match.
                common1.SetStatType (GetRandomPassiveStatType (CARD_STAT_GRADE.GRADE_A, null));
                common1.SetBaseValue (GetBaseRandomValue(rarity, common1.GetStatType()));             
                data.m_statList.Add (common1);
                break;

            case POWER_CARD_RARITY.RARE:
                CardStatData rare1 = new CardStatData ();
                rare1.SetStatType (GetRandomPassiveStatType (CARD_STAT_GRADE.GRADE_A, null));
                rare1.SetBaseValue (GetBaseRandomValue(rarity, rare1.GetStatType()));
                data.m_statList.Add (rare1);
                break;

            case POWER_CARD_RARITY.EPIC:
                CardStatData epic1 = new CardStatData ();
                epic1.SetStatType (GetRandomPassiveStatType (CARD_STAT_GRADE.GRADE_A, null));
                epic1.SetBaseValue (GetBaseRandomValue(rarity, epic1.GetStatType()));
                data.m_statList.Add (epic1);

                CardStatData epic2 = new CardStatData ();
                epic2.SetStatType (GetRandomPassiveStatType (CARD_STAT_GRADE.GRADE_AB, data.m_statList));
                epic2.SetBaseValue (GetBaseRandomValue(rarity, epic2.GetStatType()));
                data.m_statList.Add (epic2);
                break;

            case POWER_CARD_RARITY.LEGENDARY:
                CardStatData legend1 = new CardStatData ();
                legend1.SetStatType (GetRandomPassiveStatType (CARD_STAT_GRADE.GRADE_A, null));
                legend1.SetBaseValue (GetBaseRandomValue(rarity, legend1.GetStatType()));
                data.m_statList.Add (legend1);

                CardStatData legend2 = new CardStatData ();
                legend2.SetStatType (GetRandomPassiveStatType (CARD_STAT_GRADE.GRADE_AB, data.m_statList));
                legend2.SetBaseValue (GetBaseRandomValue(rarity, legend2.GetStatType()));
                data.m_statList.Add (legend2);

                List<CARD_PASSIVE_TYPE> excludeTypeList = null;

                // Legendary cards also get a card passive. REDUCE_MANA_SINGLE is excluded only
                // when the power was chosen here rather than passed in, and POTION_OVERFLOW is
                // always excluded.
                if (powerIndex == -1) {
                    excludeTypeList = new List<CARD_PASSIVE_TYPE> () { CARD_PASSIVE_TYPE.REDUCE_MANA_SINGLE, CARD_PASSIVE_TYPE.POTION_OVERFLOW };
                } else {
                    excludeTypeList = new List<CARD_PASSIVE_TYPE> () { CARD_PASSIVE_TYPE.POTION_OVERFLOW };
                }

                int passiveType, passiveValue;
                int levelIndex = ParseManager.Instance.GetPlayerLevelIndex ();
                // The passive roll uses the player's level index plus one and reports its type and
                // value through out parameters, which are stored on the card.
                CardPassiveFactory.CreateRandomCardPassive (levelIndex + 1, excludeTypeList, out passiveType, out passiveValue);

                data.m_cardPassiveIndex = passiveType;
                data.m_cardPassiveValue = passiveValue;
                break;

            default:
                Debug.LogWarning (rarity + " not found!");
                break;
        }

        return data;
    }

    /// <summary>
    /// Writes a stat into slot index, or appends it when index is at or past the end of the list. A
    /// value of 0 or less means a random base value for the card's rarity. supremeCount and
    /// runePercent are only used when appending.
    /// </summary>
    public static void SetPowerCardStatData (PowerCardData card, int index, CARD_STAT_TYPE stat, int value = -1, int supremeCount = 0, int runePercent = 0)
    {
        if (value <= 0)
            value = GetBaseRandomValue (card.m_rarity, stat);

        if (index < card.m_statList.Count)
        {
            int duplicatedIndex = -1;
            
            // Looks for the same stat type in another slot so the list never holds the stat twice.
            for(int i = 0; i< card.m_statList.Count; i++)
            {
                if (i != index && card.m_statList[i].GetStatType() == stat)
                {
                    duplicatedIndex = i;
                    break;
                }
            }
            
            if(duplicatedIndex != -1)
            {
                // The stat entries of the two slots are swapped before the overwrite: with [HP,
                // ENERGY] and ENERGY written to slot 0, the old HP entry moves to slot 1 and slot
                // 0 becomes ENERGY with the new value.
                CardStatData swap = new CardStatData(card.m_statList[duplicatedIndex]);
                card.m_statList[duplicatedIndex] = card.m_statList[index];
                card.m_statList[index] = swap;

                Debug.Log("Duplicated stat found, swapping stat position");
            }
            
            card.m_statList[index].SetStatType (stat);
            card.m_statList[index].SetBaseValue (value);
        }
        else // add
        {
            CardStatData data = new CardStatData (stat, value, supremeCount, runePercent);
            card.m_statList.Add (data);
        }
    }

    public static void ApplySupremeSpark (PowerCardData card, SUPREME_SPARK_TYPE supreme)
    {
        // Only the first stat of the matching type gets its supreme count raised, but the spark is
        // recorded on the card even when no stat matches.
        CARD_STAT_TYPE stat = GameUtils.GetStatTypeBySupremeType (supreme);

        // search id and also add supreme count
        for (int i = 0; i < card.m_statList.Count; i++) {
            CardStatData data = card.m_statList [i];

            if (data.GetStatType () == stat) {
                data.SetSupremeCount (1,true);
                break;
            }
        }

        card.AddSupremeSpark (supreme);
    }

    /// <summary>
    /// Adds one new stat to the card for its next level and returns it. The candidate grade depends
    /// on rarity and on the bonus stage of level + 1. Stages other than 0, 1 and 2 keep grade A.
    /// </summary>
    public static CardStatData EvolvePowerCardData (PowerCardData card)
    {
        CARD_STAT_GRADE nextGrade = CARD_STAT_GRADE.GRADE_A;   // default
        
        int nextStage = Global.CardBalanceData.GetCardBonusStage(card.m_level + 1);
        
        switch (card.m_rarity)
        {
            case POWER_CARD_RARITY.COMMON:
                switch (nextStage)
                {
                    case 0: nextGrade = CARD_STAT_GRADE.GRADE_A; break;
                    case 1: nextGrade = CARD_STAT_GRADE.GRADE_AB; break;
                    case 2: nextGrade = CARD_STAT_GRADE.GRADE_BC; break;
                }               
                break;
                
            case POWER_CARD_RARITY.RARE:
                switch (nextStage)
                {
                    case 0: nextGrade = CARD_STAT_GRADE.GRADE_A; break;
                    case 1: nextGrade = CARD_STAT_GRADE.GRADE_AB; break;
                    case 2: nextGrade = CARD_STAT_GRADE.GRADE_CD; break;
                }               
                break;
                
            case POWER_CARD_RARITY.EPIC:
                switch (nextStage)
                {
                    case 0: nextGrade = CARD_STAT_GRADE.GRADE_A; break;
                    case 1: nextGrade = CARD_STAT_GRADE.GRADE_BC; break;
                    case 2: nextGrade = CARD_STAT_GRADE.GRADE_CD; break;
                }
                break;
                
            case POWER_CARD_RARITY.LEGENDARY:
                switch (nextStage)
                {
                    case 0: nextGrade = CARD_STAT_GRADE.GRADE_A; break;
                    case 1: nextGrade = CARD_STAT_GRADE.GRADE_ABC; break;
                    case 2: nextGrade = CARD_STAT_GRADE.GRADE_CD; break;
                }
                break;
        }
        
        CardStatData newStat = new CardStatData ();
        newStat.SetStatType (CARD_STAT_TYPE.BASE_DAMAGE);
        
        // The draw already excludes the card's current stats, and the loop redraws until the type
        // is not on the card. IsStatTypeExist treats TOTAL as present, so TOTAL is never accepted.
        do {
            newStat.SetStatType (GetRandomPassiveStatType (nextGrade, card.m_statList));
        }
        while (IsStatTypeExist(newStat.GetStatType(), card.m_statList) );
        
        newStat.SetBaseValue (PowerCardFactory.GetBaseRandomValue (card.m_rarity, newStat.GetStatType ()));
        card.m_statList.Add (newStat);

        return newStat;
    }
    #endregion

    #region Card Data Retrieval

    public static bool IsVoidCard(PowerCardData data)
    {
        // Void cards are those whose power index is -1, as set by CreateNewPowerCardData.
        return ((int)data.m_powerIndex == -1);
    }

    public static int GetSupremeBonusValue (SUPREME_SPARK_TYPE type)
    {
        return Global.CardBalanceData.GetImbueValue (type);
    }

    public static void GetLevelUpResources (POWER_CARD_RARITY rarity, int level, out int gold, out int smallSparks, out int bigSparks)
    {
        int index = level;

        // The balance tables are indexed [rarity, level] directly, so level must be a valid column
        // for that rarity.
        gold = Global.CardBalanceData.m_upgradeGold [(int)rarity, index];
        smallSparks = Global.CardBalanceData.m_upgradeSmallSparks [(int)rarity, index];
        bigSparks = Global.CardBalanceData.m_upgradeBigSparks [(int)rarity, index];
    }

    // Gets how much big sparks we should refund when disenchant
    public static int GetDisenchantCount (POWER_CARD_RARITY rarity, int level, bool isVoidCard)
    {
        // Void cards refund by rarity alone, while power cards refund by rarity and level.
        if (!isVoidCard)
            return Global.CardBalanceData.GetPowerCardDisenchantSparkCount (rarity, level);
        else
            return Global.CardBalanceData.GetVoidDisenchantSparkCount (rarity);
    }

    static int GetBaseRandomValue (POWER_CARD_RARITY rarity, CARD_STAT_TYPE type)
    {
        int minValue = Global.CardBalanceData.m_cardBase [(int)rarity, (int)type].m_min;
        int maxValue = Global.CardBalanceData.m_cardBase [(int)rarity, (int)type].m_max;

        // Adds one because Unity's int Random.Range excludes its maximum: min 5 and max 10 yield 5
        // to 10 inclusive.
        return Random.Range (minValue, maxValue+1);
    }

    /// <summary>
    /// Returns the per-level growth range as (min, max) in x and y. Only HP, ENERGY, BASE_DAMAGE,
    /// WEAPON_DAMAGE and ARROW_DAMAGE have ranges, and any other type gives (0, 0) with a warning.
    /// </summary>
    public static Vector2 GetIncrementRange (POWER_CARD_RARITY rarity, int cardLevel, CARD_STAT_TYPE type)
    {
        Vector2 minMax = Vector2.zero;
        CardIncrementData inc = Global.CardBalanceData.m_cardIncrements [(int)rarity, cardLevel];

        switch (type) {
        case CARD_STAT_TYPE.HP:
            minMax.x = inc.HPIncrement.m_min;
            minMax.y = inc.HPIncrement.m_max;
                break;

        case CARD_STAT_TYPE.ENERGY:
            minMax.x = inc.EnergyIncrement.m_min;
            minMax.y = inc.EnergyIncrement.m_max;
                break;

        case CARD_STAT_TYPE.BASE_DAMAGE:
            minMax.x = inc.AttackIncrement.m_min;
            minMax.y = inc.AttackIncrement.m_max;
                break;

        case CARD_STAT_TYPE.WEAPON_DAMAGE:
            minMax.x = inc.WeaponIncrement.m_min;
            minMax.y = inc.WeaponIncrement.m_max;
                break;

        case CARD_STAT_TYPE.ARROW_DAMAGE:
            minMax.x = inc.ArrowIncrement.m_min;
            minMax.y = inc.ArrowIncrement.m_max;
                break;

        default:
            Debug.LogWarning (type + " shouldn't be able to upgrade!");
            break;
        }

        return minMax;
    }

    static bool IsStatTypeExist (CARD_STAT_TYPE type, PowerCard card)
    {
        return IsStatTypeExist (type, card.StatList);
    }

    /// <summary>
    /// Linear scan of the list for the stat type.
    /// </summary>
    static bool IsStatTypeExist (CARD_STAT_TYPE type, List<CardStatData> statList)
    {
        // shortcut if type == total means rune
        if (type == CARD_STAT_TYPE.TOTAL)
            return true;
        
        for (int i = 0; i < statList.Count; i++) {
            if (statList [i].GetStatType () == type)
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// Builds the candidate pool for a grade, where a combined grade such as GRADE_AB joins the
    /// single-grade lists in order, then removes the card's existing stats and picks uniformly.
    /// GRADE_AB, for example, pools HP, BASE_DAMAGE, WEAPON_DAMAGE, ARROW_DAMAGE and ENERGY.
    /// </summary>
    static CARD_STAT_TYPE GetRandomPassiveStatType (CARD_STAT_GRADE grade, List<CardStatData> excludeList)
    {
        List<CARD_STAT_TYPE> list = null;

        switch (grade) {
            case CARD_STAT_GRADE.GRADE_A:
                list = GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_A);
                break;
                
            case CARD_STAT_GRADE.GRADE_B:
                list = GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_B);
                break;
                
            case CARD_STAT_GRADE.GRADE_C:
                list = GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_C);
                break;
                
            case CARD_STAT_GRADE.GRADE_D:
                list = GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_D);
                break;

            case CARD_STAT_GRADE.GRADE_AB:
                list = GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_A);
                list.AddRange(GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_B));
                break;

            case CARD_STAT_GRADE.GRADE_BC:
                list = GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_B);
                list.AddRange(GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_C));
                break;

            case CARD_STAT_GRADE.GRADE_CD:
                list = GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_C);
                list.AddRange(GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_D));
                break;

            case CARD_STAT_GRADE.GRADE_ABC:
                list = GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_A);
                list.AddRange(GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_B));
                list.AddRange(GetBasicPassiveListByGrade (CARD_STAT_GRADE.GRADE_C));
                break;
        }

        if (excludeList != null) {
            // Each excluded stat removes at most one entry, the first match, which is enough
            // because each type appears once in the pooled lists.
            for (int i = 0; i < excludeList.Count; i++) {
                for (int j = 0; j < list.Count; j++) {
                    if (list [j] == excludeList [i].GetStatType ()) {
                        list.RemoveAt (j);
                        break;
                    }
                }
            }
        }

        int rand = Random.Range (0, list.Count);
        return list [rand];
    }

    /// <summary>
    /// Returns a new list on every call, so the AddRange calls in GetRandomPassiveStatType never
    /// change a shared list.
    /// </summary>
    static List<CARD_STAT_TYPE> GetBasicPassiveListByGrade (CARD_STAT_GRADE grade)
    {
        List<CARD_STAT_TYPE> list = null;

        switch (grade) {
            case CARD_STAT_GRADE.GRADE_A:
                list = new List<CARD_STAT_TYPE> () { CARD_STAT_TYPE.HP, CARD_STAT_TYPE.BASE_DAMAGE, 
                    CARD_STAT_TYPE.WEAPON_DAMAGE, CARD_STAT_TYPE.ARROW_DAMAGE};
                break;

            case CARD_STAT_GRADE.GRADE_B:
                list = new List<CARD_STAT_TYPE> () {CARD_STAT_TYPE.ENERGY};
                break;

            case CARD_STAT_GRADE.GRADE_C:
                list = new List<CARD_STAT_TYPE> () { CARD_STAT_TYPE.POTION_VALUE, CARD_STAT_TYPE.CRYSTAL_VALUE};
                break;

            case CARD_STAT_GRADE.GRADE_D:
                list = new List<CARD_STAT_TYPE> () {CARD_STAT_TYPE.HP_PERCENT, CARD_STAT_TYPE.ENERGY_PERCENT, 
                    CARD_STAT_TYPE.MELEE_PERCENT, CARD_STAT_TYPE.WEAPON_PERCENT, CARD_STAT_TYPE.ARROW_PERCENT, 
                    CARD_STAT_TYPE.POTION_PERCENT, CARD_STAT_TYPE.CRYSTAL_PERCENT};
                break;

            default:
                Debug.LogWarning ("WARNING: " + grade + " isn't under Basic Grade category");
                break;
        }

        return list;
    }

    #endregion
}
