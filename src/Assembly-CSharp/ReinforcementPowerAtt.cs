/*
 * Serializable settings for a reinforcement power, tagged and limited to drop-fill selection,
 * keeping the default all-tiles target.
 */
using System;

[Serializable]
public class ReinforcementPowerAtt : PowerAttBase
{
    public TILE_TYPE m_tileType;

    public ReinforcementPowerAtt()
    {
        m_powerType = POWER_ATT_TYPE.REINFORCEMENT_POWER;
        m_selectionType = POWER_SELECTION_TYPE.DROP_FILL_ONLY;
    }
}
