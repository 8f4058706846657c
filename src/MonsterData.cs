using UnityEngine;

[System.Serializable]
public class MonsterData
{
	public int                      m_monsterIndex;                         // Monster's ID
	public string                   m_name;                                 // Monster's name
	public string                   m_spriteName;                           // Monster's sprite name
	public MONSTER_TYPE             m_monsterType;                          // Common/Elite/Boss
    public MONSTER_POWER_SHOOT_TYPE m_eftType;                              // Visual EFT/Projectile
    public int                      m_activePowerIndex;                     // Active Power Index
    public int                      m_passivePowerIndex;                    // Passive Power Index
    public int                      m_goldModifier;                         // Gold Modifier
    public bool                     m_hasActivePower;                       // Whether can cast power
    public bool                     m_hasPassivePower;                      // Whether can trigger power

	/// <summary>
	/// Defaults used when a monster is created in code rather than loaded. An index of -1 keeps a
	/// fresh instance distinct from any non-negative monster index.
	/// </summary>
	public MonsterData()
			{
        m_monsterIndex = -1;
		m_name = "Robot";
		m_spriteName = "robot";
        m_eftType = MONSTER_POWER_SHOOT_TYPE.NONE;
		m_monsterType = MONSTER_TYPE.BASIC;
        m_activePowerIndex = 0;
        m_passivePowerIndex = 0;
        m_goldModifier = 1;
        m_hasActivePower = false;
        m_hasPassivePower = false;
		}
}
