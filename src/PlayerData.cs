/*
 * Holds player progression tables and the player's combat stats. PlayerExperienceData looks up
 * required exp and max stamina by level from two parallel lists and derives level-up gold and gem
 * rewards. PlayerUnitStat keeps seven stats in ObscuredInt fields and serializes them by hand as
 * plain ints under fixed keys. It also offers stat arithmetic in two forms: methods that change
 * the instance in place, and static helpers that work on a copy. PowerCardData stat lists are
 * turned into either a flat stat or a whole-number percent stat, and a percent stat is what
 * ApplyPercentage takes as its second argument.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Storage;

[Serializable]
public class PlayerExperienceData
{
    /// <summary>
    /// Only returned by GetMaxLevel; the exp and stamina lookups do not clamp against it and use
    /// their list lengths instead.
    /// </summary>
    public int m_maxLevel;                              // Max. player level
    public List<int> m_nextExpList;                     // Exp for each player level
    public List<int> m_staminaList;                     // Max. Stamina for each player level
    public int m_baseGold;                              // Base gold will get when level up
    public int m_goldIncrementPerLevel;                 // Increment gold
    public int m_baseGem;                               // Base gem will get when level up

    public PlayerExperienceData()
    {
        m_nextExpList = new List<int> ();
        m_staminaList = new List<int> ();
    }

    /// <summary>
    /// Get required exp to level up
    /// </summary>
    /// <returns>The level up exp.</returns>
    public int GetRequiredExp(int levelIndex)
    {
        // Lookup is zero-based by levelIndex, and any index past the end returns the last entry.
        // With 3 entries, index 5 returns entry 2. An empty list throws on the fallback, and a
        // negative index passes this check and makes the indexer throw.
        if (levelIndex < m_nextExpList.Count) {
            return m_nextExpList [levelIndex];
        }

        Debug.Log ("Exp:Player reaches MAX LEVEL");
        return m_nextExpList[m_nextExpList.Count - 1];
    }

    /// <summary>
    /// Get max stamina for certain level
    /// </summary>
    /// <returns>Max Stamina.</returns>
    public int GetMaxStamina(int levelIndex)
    {
        // Same clamping as GetRequiredExp but over m_staminaList. The two lists can differ in
        // length, so one lookup may hit the cap while the other does not.
        if (levelIndex < m_staminaList.Count) {
            return m_staminaList [levelIndex];
        }

        Debug.Log ("Stamina:Player reaches MAX LEVEL");
        return m_staminaList[m_staminaList.Count - 1];
    }

    /// <summary>
    /// Get Gold reward for level up
    /// </summary>
    public int GetLevelUpGold(int playerLevel)
    {
        // Linear in level, with level 1 getting exactly m_baseGold. With base 100 and increment
        // 20, level 5 gives 100 + 4 * 20 = 180. Level 0 gives base minus one increment.
        return m_baseGold + (playerLevel - 1) * m_goldIncrementPerLevel;
    }

    /// <summary>
    /// Gets the max level.
    /// </summary>
    /// <returns>The max level.</returns>
    public int GetMaxLevel()
    {
        return m_maxLevel;
    }

    /// <summary>
    /// Get Gem reward for level up
    /// </summary>
    public int GetLevelUpGem()
    {
        // Takes no level, so the gem reward is the same at every level.
        return m_baseGem;
    }
}

/// <summary>
/// Player unit stat
/// </summary>
[System.Serializable]
public class PlayerUnitStat : ISerializable
{
    /// <summary>
    /// Every read below converts these implicitly to int, and every assignment from int converts
    /// back.
    /// </summary>
    public ObscuredInt                                  m_hp;                               // HP bonus
    public ObscuredInt                                  m_baseDamage;                       // Damage bonus
    public ObscuredInt                                  m_mana;                             // Mana bonus
    public ObscuredInt                                  m_weaponDamage;                     // Weapon bonus
    public ObscuredInt                                  m_arrowDamage;                      // Arrow bonus
    public ObscuredInt                                  m_hpPotionValue;                    // HP Potion bonus
    public ObscuredInt                                  m_manaPotionValue;                  // Mana Potion bonus

    /// <summary>
    /// Deserialization constructor called by the formatter through ISerializable. The keys must
    /// match the ones written in GetObjectData, and SerializationInfo throws if a key is missing.
    /// Values are read as int and then assigned, which converts them to ObscuredInt.
    /// </summary>
    public PlayerUnitStat(SerializationInfo info, StreamingContext context)
    {
        int hp = (int)info.GetValue("m_hp", typeof(int));
        int dmg = (int)info.GetValue("m_baseDamage", typeof(int));
        int manaVal = (int)info.GetValue("m_mana", typeof(int));
        int weaponDmg = (int)info.GetValue("m_weaponDamage", typeof(int));
        int arrowDmg = (int)info.GetValue("m_arrowDamage", typeof(int));
        int hpPotionVal = (int)info.GetValue("m_hpPotionValue", typeof(int));
        int mpPotionVal = (int)info.GetValue("m_manaPotionValue", typeof(int));

        m_hp = hp;
        m_baseDamage = dmg;
        m_mana = manaVal;
        m_weaponDamage = weaponDmg;
        m_arrowDamage = arrowDmg;
        m_hpPotionValue = hpPotionVal;
        m_manaPotionValue = mpPotionVal; 
    }

    public PlayerUnitStat()
    {
    }

    /// <summary>
    /// Copy constructor used by the static helpers. Because they change only fields of the new
    /// object, their first argument is left unchanged.
    /// </summary>
    public PlayerUnitStat(PlayerUnitStat stat)
    {
        this.m_hp = stat.m_hp;
        this.m_mana = stat.m_mana;
        this.m_baseDamage = stat.m_baseDamage;
        this.m_weaponDamage = stat.m_weaponDamage;
        this.m_arrowDamage = stat.m_arrowDamage;
        this.m_hpPotionValue = stat.m_hpPotionValue;
        this.m_manaPotionValue = stat.m_manaPotionValue;
    }

    /// <summary>
    /// Each field is first converted to a plain int and stored under its field name as an int. This
    /// is the exact form the deserialization constructor reads back.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        int hp = m_hp;
        int dmg = m_baseDamage;
        int manaVal = m_mana;
        int weaponDmg = m_weaponDamage;
        int arrowDmg = m_arrowDamage;
        int hpPotionVal = m_hpPotionValue;
        int mpPotionVal = m_manaPotionValue;
        info.AddValue("m_hp", hp , typeof (int));
        info.AddValue("m_baseDamage", dmg, typeof(int));
        info.AddValue("m_mana", manaVal, typeof(int));
        info.AddValue("m_weaponDamage", weaponDmg, typeof(int));
        info.AddValue("m_arrowDamage", arrowDmg, typeof(int));
        info.AddValue("m_hpPotionValue", hpPotionVal, typeof(int));
        info.AddValue("m_manaPotionValue", mpPotionVal, typeof(int));
    }

    /// <summary>
    /// The labels use game terms rather than field names: mana shows as ENERGY, base damage as
    /// MELEE, hp potion as POTION and mana potion as CRYSTAL, matching the CARD_STAT_TYPE names
    /// mapped below.
    /// </summary>
    public override string ToString()
    {
        string output = "HP: " + m_hp.ToString() + "\n";
        output += "ENERGY: " + m_mana.ToString() + "\n";
        output += "MELEE: " + m_baseDamage.ToString() + "\n";
        output += "WEAPON: " + m_weaponDamage.ToString() + "\n";
        output += "ARROW: " + m_arrowDamage.ToString() + "\n";
        output += "POTION: " + m_hpPotionValue.ToString() + "\n";
        output += "CRYSTAL: " + m_manaPotionValue.ToString() + "\n";
        return output;
    }

    /// <summary>
    /// Changes this instance in place and leaves stat2 as it is. Subtraction is the variant that
    /// returns a new object.
    /// </summary>
    public void Subtract(PlayerUnitStat stat2)
    {
        this.m_baseDamage -= stat2.m_baseDamage;
        this.m_hp -= stat2.m_hp;
        this.m_mana -= stat2.m_mana;
        this.m_arrowDamage -= stat2.m_arrowDamage;
        this.m_weaponDamage -= stat2.m_weaponDamage;
        this.m_hpPotionValue -= stat2.m_hpPotionValue;
        this.m_manaPotionValue -= stat2.m_manaPotionValue;
    }

    public void Add(PlayerUnitStat stat2)
    {
        this.m_baseDamage += stat2.m_baseDamage;
        this.m_hp += stat2.m_hp;
        this.m_mana += stat2.m_mana;
        this.m_arrowDamage += stat2.m_arrowDamage;
        this.m_weaponDamage += stat2.m_weaponDamage;
        this.m_hpPotionValue += stat2.m_hpPotionValue;
        this.m_manaPotionValue += stat2.m_manaPotionValue;
    }

    /// <summary>
    /// percentStat holds whole-number percentages. Each field grows by the ceiling of value *
    /// percent / 100, and the product is formed in int before the float division. With hp 250 and
    /// 10, the result is 275. With hp 33 and 10, 3.3 rounds up to 4, giving 37. With 33 and -15,
    /// -4.95 rounds up to -4, giving 29.
    /// </summary>
    public void ApplyPercentage(PlayerUnitStat percentStat)
    {
        this.m_baseDamage += Mathf.CeilToInt(this.m_baseDamage * (int)percentStat.m_baseDamage/100f);
        this.m_hp += Mathf.CeilToInt(this.m_hp * (int)percentStat.m_hp/100f);
        this.m_mana += Mathf.CeilToInt(this.m_mana * (int)percentStat.m_mana/100f);
        this.m_arrowDamage += Mathf.CeilToInt(this.m_arrowDamage * (int)percentStat.m_arrowDamage/100f);
        this.m_weaponDamage += Mathf.CeilToInt(this.m_weaponDamage * (int)percentStat.m_weaponDamage/100f);
        this.m_hpPotionValue += Mathf.CeilToInt(this.m_hpPotionValue * (int)percentStat.m_hpPotionValue/100f);
        this.m_manaPotionValue += Mathf.CeilToInt(this.m_manaPotionValue * (int)percentStat.m_manaPotionValue/100f);
    }

    /// <summary>
    /// Returns stat1 - stat2 as a new object without changing either argument.
    /// </summary>
    public static PlayerUnitStat Subtraction(PlayerUnitStat stat1, PlayerUnitStat stat2)
    {
        PlayerUnitStat stat = new PlayerUnitStat (stat1);
        stat.m_baseDamage -= stat2.m_baseDamage;
        stat.m_hp -= stat2.m_hp;
        stat.m_mana -= stat2.m_mana;
        stat.m_arrowDamage -= stat2.m_arrowDamage;
        stat.m_weaponDamage -= stat2.m_weaponDamage;
        stat.m_hpPotionValue -= stat2.m_hpPotionValue;
        stat.m_manaPotionValue -= stat2.m_manaPotionValue;
        return stat;
    }

    /// <summary>
    /// Returns stat1 + stat2 as a new object without changing either argument.
    /// </summary>
    public static PlayerUnitStat Addition(PlayerUnitStat stat1, PlayerUnitStat stat2)
    {
        PlayerUnitStat stat = new PlayerUnitStat (stat1);
        stat.m_baseDamage += stat2.m_baseDamage;
        stat.m_hp += stat2.m_hp;
        stat.m_mana += stat2.m_mana;
        stat.m_arrowDamage += stat2.m_arrowDamage;
        stat.m_weaponDamage += stat2.m_weaponDamage;
        stat.m_hpPotionValue += stat2.m_hpPotionValue;
        stat.m_manaPotionValue += stat2.m_manaPotionValue;
        return stat;
    }

    /// <summary>
    /// Same rounding as the instance ApplyPercentage, but it reads base values from stat1 and
    /// writes to a copy, so stat1 keeps its original numbers.
    /// </summary>
    public static PlayerUnitStat ApplyPercentage(PlayerUnitStat stat1, PlayerUnitStat percentStat)
    {
        PlayerUnitStat stat = new PlayerUnitStat (stat1);
        stat.m_baseDamage += Mathf.CeilToInt (stat1.m_baseDamage * (int)percentStat.m_baseDamage / 100f);
        stat.m_hp += Mathf.CeilToInt (stat1.m_hp * (int)percentStat.m_hp / 100f);
        stat.m_mana += Mathf.CeilToInt (stat1.m_mana * (int)percentStat.m_mana / 100f);
        stat.m_arrowDamage += Mathf.CeilToInt (stat1.m_arrowDamage * (int)percentStat.m_arrowDamage / 100f);
        stat.m_weaponDamage += Mathf.CeilToInt (stat1.m_weaponDamage * (int)percentStat.m_weaponDamage / 100f);
        stat.m_hpPotionValue += Mathf.CeilToInt (stat1.m_hpPotionValue * (int)percentStat.m_hpPotionValue / 100f);
        stat.m_manaPotionValue += Mathf.CeilToInt (stat1.m_manaPotionValue * (int)percentStat.m_manaPotionValue / 100f);
        return stat;
    }

    /// <summary>
    /// Assigns rather than adds each field from the entry with the matching type. If a type appears
    /// twice, the later entry wins. Types outside these seven, including the percent types, are
    /// ignored, and a null list leaves stat untouched.
    /// </summary>
    private static void SetPlayerUnitStat(PlayerUnitStat stat, List<CardStatData> list)
    {
        if (list != null) {
            for (int a = 0; a < list.Count; a++) {
                switch (list [a].GetStatType ()) {
                case CARD_STAT_TYPE.BASE_DAMAGE:
                    stat.m_baseDamage = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.HP:
                    stat.m_hp = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.ENERGY:
                    stat.m_mana = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.ARROW_DAMAGE:
                    stat.m_arrowDamage = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.WEAPON_DAMAGE:
                    stat.m_weaponDamage = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.POTION_VALUE:
                    stat.m_hpPotionValue = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.CRYSTAL_VALUE:
                    stat.m_manaPotionValue = list [a].GetTotalValue ();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Maps the percent card types onto the same seven fields. The result therefore holds
    /// percentages, in the form ApplyPercentage expects as percentStat. Flat types are ignored
    /// here.
    /// </summary>
    private static void SetPlayerUnitStatPercent(PlayerUnitStat stat, List<CardStatData> list)
    {
        if (list != null) {
            for (int a = 0; a < list.Count; a++) {
                switch (list [a].GetStatType ()) {
                case CARD_STAT_TYPE.MELEE_PERCENT:
                    stat.m_baseDamage = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.HP_PERCENT:
                    stat.m_hp = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.ENERGY_PERCENT:
                    stat.m_mana = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.ARROW_PERCENT:
                    stat.m_arrowDamage = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.WEAPON_PERCENT:
                    stat.m_weaponDamage = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.POTION_PERCENT:
                    stat.m_hpPotionValue = list [a].GetTotalValue ();
                    break;
                case CARD_STAT_TYPE.CRYSTAL_PERCENT:
                    stat.m_manaPotionValue = list [a].GetTotalValue ();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Each CardStatData is copied before its values are read, and the list is presized to the stat
    /// count. A null data or a null m_statList throws here, before SetPlayerUnitStat's null check
    /// could apply.
    /// </summary>
    public static PlayerUnitStat CreatePlayerUnitStatFromPowerCardData(PowerCardData data)
    {
        PlayerUnitStat stat = new PlayerUnitStat ();
        List<CardStatData> templist = new List<CardStatData> (data.m_statList.Count);
        for (int a = 0; a < data.m_statList.Count; a++) {
            CardStatData temp = new CardStatData (data.m_statList [a]);
            templist.Add (temp);
        }
        SetPlayerUnitStat (stat, templist);
        return stat;
    }

    /// <summary>
    /// Builds the same copied list as CreatePlayerUnitStatFromPowerCardData, but reads only the
    /// percent stat types.
    /// </summary>
    public static PlayerUnitStat CreatePlayerUnitStatPercentFromPowerCardData(PowerCardData data)
    {
        PlayerUnitStat stat = new PlayerUnitStat ();
        List<CardStatData> templist = new List<CardStatData> (data.m_statList.Count);
        for (int a = 0; a < data.m_statList.Count; a++) {
            CardStatData temp = new CardStatData (data.m_statList [a]);
            templist.Add (temp);
        }
        SetPlayerUnitStatPercent (stat, templist);
        return stat;
    }
}
