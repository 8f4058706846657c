/*
 * Holds percentage-style bonus counters, seven general ones, the same seven against bosses, and a
 * same-color card bonus, to be accumulated from alien passives. Each counter starts at 0. The copy
 * constructor duplicates all fifteen fields. Reset sets them all back to 0, so the same instance
 * can be reused between recalculations.
 */
using UnityEngine;

public class AlienPassiveBonusStat {
    public int CriticalRate;
    public int ArmorRate;
    public int DodgeRate;
    public int WeaponDamageRate;
    public int MeleeDamageRate;
    public int RobotSkillFailRate;
    public int CoinRate;

    /// <summary>
    /// These are the boss variants, kept apart from the general rates above so that each can be
    /// applied on its own.
    /// </summary>
    public int BossCriticalRate;
    public int BossDodgeRate;
    public int BossArmorRate;
    public int BossWeaponDamageRate;
    public int BossMeleeDamageRate;
    public int BossRobotSkillFailRate;
    public int BossCoinRate;

    public int SameColorCardBonus;

    public AlienPassiveBonusStat() {

    }

    public AlienPassiveBonusStat(AlienPassiveBonusStat stat) {
        CriticalRate = stat.CriticalRate;
        ArmorRate = stat.ArmorRate;
        DodgeRate = stat.DodgeRate;
        WeaponDamageRate = stat.WeaponDamageRate;
        MeleeDamageRate = stat.MeleeDamageRate;
        RobotSkillFailRate = stat.RobotSkillFailRate;
        CoinRate = stat.CoinRate;

        BossCriticalRate = stat.BossCriticalRate;
        BossDodgeRate = stat.BossDodgeRate;
        BossArmorRate = stat.BossArmorRate;
        BossWeaponDamageRate = stat.BossWeaponDamageRate;
        BossMeleeDamageRate = stat.BossMeleeDamageRate;
        BossRobotSkillFailRate = stat.BossRobotSkillFailRate;
        BossCoinRate = stat.BossCoinRate;

        SameColorCardBonus = stat.SameColorCardBonus;
    }

    /// <summary>
    /// Any new counter added to this class also needs a line here and in the copy constructor, or
    /// it will keep stale values.
    /// </summary>
    public void Reset() {
        CriticalRate = 0;
        ArmorRate = 0;
        DodgeRate = 0;
        WeaponDamageRate = 0;
        MeleeDamageRate = 0;
        RobotSkillFailRate = 0;
        CoinRate = 0;

        BossCriticalRate = 0;
        BossDodgeRate = 0;
        BossArmorRate = 0;
        BossWeaponDamageRate = 0;
        BossMeleeDamageRate = 0;
        BossRobotSkillFailRate = 0;
        BossCoinRate = 0;

        SameColorCardBonus = 0;
    }
}
