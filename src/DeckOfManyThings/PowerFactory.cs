/*
 * Builds Power objects from the templates in Global.PlayerPowerList, finding each template by its
 * m_powerIndex rather than its list position, and answers lookups for templates, their info,
 * tier-filtered lists and localized text. Creation turns a template into JSON, parses it back,
 * links its attributes to the result and sets the mana cost, which card data may then override.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PowerFactory
{
    public static int TotalPowers   { get { return Global.PlayerPowerList.Count; } }

    #region Power Creation

    // Power Factory
    public static Power CreatePower (PowerCardData data)
    {
        Power newPower = CreatePower (data.m_powerIndex);

        // The card's cost replaces the template cost already set by CreatePower(int).
        if (newPower != null)
            newPower.SetManaCost (data.GetManaCost());

        return newPower;
    }

    public static Power CreatePower (int index)
    {
        Power newPower = null;

        if (index >= 0) {
            newPower = FileUtils.ParseDataFromJSON<Power> (FileUtils.ConvertToJSON (GetPower (index)));
            if (newPower == null)
                return null;
            // Points the attributes at the parsed object rather than at the template.
            newPower.m_powerAtt.SetPowerSource (newPower);

            newPower.SetManaCost (newPower.m_powerInfo.m_manaCost);
        } else if(index != -1) {
            Debug.LogError ("Power not found: " + index);
        }

        return newPower;
    }

    #endregion

    #region Power Retrieval

    public static PowerInfo GetPowerInfo (int index)
    {
        Power power = (index >= 0) ? GetPower (index) : null;
        if (power != null)
            return power.m_powerInfo;

        return null;
    }

    public static Power GetPower (int index)
    {
        for (int i = 0; i < Global.PlayerPowerList.Count; i++) {
            // With duplicate indexes, the first match in list order wins.
            if (Global.PlayerPowerList [i].m_powerInfo.m_powerIndex == index) {
                return Global.PlayerPowerList [i];
            }
        }

        Debug.LogWarning ("Power " + index + " not found!");
        return null;
    }

    public static List<Power> GetPowerListByTier (POWER_TIER tier)
    {
        List<Power> powerList = new List<Power> (Global.PlayerPowerList.Count);

        // TIER_3 returns the global list itself, so changing the result changes
        // Global.PlayerPowerList; lower tiers get a new list of every power whose tier is at or
        // below the one given.
        if (tier != POWER_TIER.TIER_3) {
            for (int i = 0; i < Global.PlayerPowerList.Count; i++) {
                if (Global.PlayerPowerList [i].m_powerInfo.m_powerTier <= tier)
                    powerList.Add (Global.PlayerPowerList [i]);
            }
        } else {
            powerList = Global.PlayerPowerList;
        }

        return powerList;
    }

    public static string GetPowerName (int index = -1)
    {
        // Keys are one-based: index 2 looks up "pow_P3", and the default -1 gives "pow_P0".
        return Language.Get ("pow_P" + (index+1), "PowerCard");
    }
    
    public static string GetPowerDescription (int index = -1)
    {
        return Language.Get ("pow_desc_P" + (index+1), "PowerCard");
    }

    #endregion
}
