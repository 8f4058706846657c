/// <summary>
/// Shared base for monster powers: holds the power kind and id, a TileMonster user set after
/// construction, a red-eyes flag subclasses decide, an overridable Reset, and a localized
/// description looked up by id.
/// </summary>
public abstract class MonsterPowerBase
{
    public MONSTER_POWER_TYPE m_type;
    public string m_id;

    /// <summary>
    /// Never copied; each copy starts without a user until SetUser is called.
    /// </summary>
    private TileMonster m_user;

    public MonsterPowerBase()
    {
        m_user = null;
    }

    public MonsterPowerBase(MonsterPowerBase power)
    {
        m_type = power.m_type;
        m_id = power.m_id;
        m_user = null;
    }

    public void SetUser(TileMonster monster)
    {
        m_user = monster;
    }

    public TileMonster GetUser()
    {
        return m_user;
    }

    public abstract bool HasRedEyes();

    public virtual void Reset()
    {
    }

    /// <summary>
    /// Builds the key from the id in the "Robot" table, e.g. id "x" gives "robot_pow_x" or, for
    /// bosses, "robot_b_pow_x".
    /// </summary>
    public string GetDescription(bool isBoss)
    {
        if (!isBoss)
        {
            return Language.Get("robot_pow_" + m_id, "Robot");
        }

        return Language.Get("robot_b_pow_" + m_id, "Robot");
    }
}
