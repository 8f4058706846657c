/// <summary>
/// Power card stat.
/// </summary>

using UnityEngine;

/// <summary>
/// Shows one card stat as an icon plus a "+value" label, with a "%" suffix for percentage stat
/// types.
/// </summary>
public class PowerCardStat : MonoBehaviour 
{
    public tk2dSlicedSprite m_overlay;
    public tk2dSprite m_sprite;
    public tk2dTextMesh m_label;

    /// <summary>
    /// SetStatLabel sets this before calling SetValue, which reads it. Calling SetValue on its own
    /// would reuse the flag from the previous stat.
    /// </summary>
    private bool m_hasPercent = false;

    // **************************************************
    //  Set Value
    // **************************************************
    public void SetStatLabel(CARD_STAT_TYPE type, int value)
    {
        // Seven types count as percentages. For example, value 15 shows "+15%" for HP_PERCENT and
        // "+15" for any other type.
        m_hasPercent = type == CARD_STAT_TYPE.ARROW_PERCENT ||
                       type == CARD_STAT_TYPE.ENERGY_PERCENT ||
                       type == CARD_STAT_TYPE.HP_PERCENT ||
                       type == CARD_STAT_TYPE.MELEE_PERCENT ||
                       type == CARD_STAT_TYPE.WEAPON_PERCENT ||
                       type == CARD_STAT_TYPE.POTION_PERCENT ||
					   type == CARD_STAT_TYPE.CRYSTAL_PERCENT;

        m_sprite.SetSprite(CardStatData.GetSpriteName(type));
        // The colour goes back to white on every call, clearing any colour set by earlier use of
        // this label.
        m_label.color = Color.white;
        SetValue(value);
    }

    private void SetValue(int value)
    {
        if (!m_hasPercent)
            m_label.text = "+" + value.ToString();
        else
            m_label.text = "+" + value.ToString() + "%";
    }
}
