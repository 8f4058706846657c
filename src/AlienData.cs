/*
 * Holds one alien's template data, an id, a sprite name, base stats and an optional passive, and
 * builds its display text. The copy constructor deep-copies the passive and the stats so that a
 * copy can take its own star level without changing the template.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AlienData {
    public string m_alienId;
    public string m_spriteName;
    public bool m_hasPassive;
    public AlienPassive m_alienPassive;
    public PlayerUnitStat m_baseStat;

    /// <summary>
    /// Default alien: it has no passive, so m_alienPassive stays null until data is loaded.
    /// </summary>
    public AlienData() {
        m_alienId = "alien_1";
        m_alienPassive = null;
        m_baseStat = new PlayerUnitStat();
        m_hasPassive = false;
    }

    public AlienData(AlienData alien) {
        m_alienId = alien.m_alienId;
        m_spriteName = alien.m_spriteName;
        m_hasPassive = alien.m_hasPassive;
        // The passive is copied only when the flag is set. Otherwise it stays null, and every
        // passive call below is guarded by the same flag.
        if (m_hasPassive) {
            m_alienPassive = new AlienPassive(alien.m_alienPassive);
        }
        m_baseStat = new PlayerUnitStat(alien.m_baseStat);
    }

    public void SetPassiveLevel(int lvl) {
        if (m_hasPassive) {
            m_alienPassive.SetStarLevel(lvl);
        }
    }

    public string GetAlienName() {
        return Language.Get(m_alienId, "Alien");
    }

    public string GetDescription() {
        // Each '_' in the localized text is replaced, in order, by the next passive value at the
        // current star level. For example, "Gain _% crit and _ armor" with values 10 and 5 gives
        // "Gain 10% crit and 5 armor".
        string finalDesc = Language.Get(m_alienId + "_desc", "Alien");
        if (m_hasPassive) {
            System.Collections.Generic.List<AlienPassiveValue> values = m_alienPassive.GetAlienPassiveValues();
            for (int i = 0, pos = 0; i < values.Count; i++) {
                string valueText = values[i].GetValue().ToString();
                pos = finalDesc.IndexOf('_', pos);
                // The loop stops early when there are fewer underscores than values. Any extra
                // values are ignored.
                if (pos < 0) {
                    break;
                }
                finalDesc = finalDesc.Remove(pos, 1).Insert(pos, valueText);
                // The search resumes after the inserted digits, so each underscore is filled only
                // once.
                pos += valueText.Length;
            }
        }
        return finalDesc;
    }

    public static string GetBigAlienSpriteName(AlienData data) {
        return "big_" + data.m_spriteName;
    }

    public static string GetAlienSpriteName(AlienData data) {
        return data.m_spriteName;
    }
}
