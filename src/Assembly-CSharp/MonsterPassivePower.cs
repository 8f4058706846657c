/// <summary>
/// Passive monster power that carries a passive type and a value, and shows red eyes for every
/// passive type except the seven listed in HasRedEyes.
/// </summary>
public class MonsterPassivePower : MonsterPowerBase
{
    public PASSIVE_MONSTER_POWER_TYPE m_passiveType;
    public int m_value1;

    public MonsterPassivePower()
    {
        m_type = MONSTER_POWER_TYPE.PASSIVE;
    }

    public MonsterPassivePower(MonsterPassivePower power) : base(power)
    {
        // Repeats the base copy of m_type, so the result is the same value.
        m_type = power.m_type;
        m_passiveType = power.m_passiveType;
        m_value1 = power.m_value1;
    }

    public override bool HasRedEyes()
    {
        return (m_passiveType != PASSIVE_MONSTER_POWER_TYPE.DISABLE_CRYSTAL
             && m_passiveType != PASSIVE_MONSTER_POWER_TYPE.INVINCIBLE_SHIELD
             && m_passiveType != PASSIVE_MONSTER_POWER_TYPE.LIFE_CORE
             && m_passiveType != PASSIVE_MONSTER_POWER_TYPE.TRAPPER
             && m_passiveType != PASSIVE_MONSTER_POWER_TYPE.MIMIC_ENERGY
             && m_passiveType != PASSIVE_MONSTER_POWER_TYPE.STEAL_CRYSTAL
             && m_passiveType != PASSIVE_MONSTER_POWER_TYPE.BLOCK_WEAPON);
    }
}
