/*
 * Picks card passives and builds their text from the global passive data. A random pick is redrawn
 * until its type is outside the exclude list, then gets a random value for the band the player
 * level maps to. Descriptions come from the language table by index, with every underscore
 * replaced by the value.
 */
using UnityEngine;
using System.Collections.Generic;

public static class CardPassiveFactory
{
    private static string VALUE_KEYWORD = "_";

    public static CardPassive GetCardPassive(int index)
    {
        return Global.CardPassiveData.m_passiveList[index];
    }

    public static void CreateRandomCardPassive(int playerLevel, List<CARD_PASSIVE_TYPE> excludeList, out int index, out int value) 
    {
        // Returns only once a passive outside excludeList is drawn; a null or empty list accepts
        // the first draw.
        while (true)
        {
            index = Global.CardPassiveData.GetRandomPassiveIndex();
            if (excludeList == null || excludeList.Count == 0) break;
            if (excludeList.IndexOf(Global.CardPassiveData.m_passiveList[index].m_passiveType) < 0) break;
        }
        CreateCardPassive(index, playerLevel, out value);
    }

    public static void CreateCardPassive(int index, int playerLevel, out int value) 
    {
        int levelIndex = Global.CardPassiveData.GetLevelIndex(playerLevel);
        value = Global.CardPassiveData.m_passiveList[index].GetRandomPassiveValue(levelIndex);
    }

    public static string GetCardPassiveDescription(int index)
    {
        return Language.Get("cp_" + index, "CardPassive");
    }

    public static string GetCardPassiveDescription(int index, int value)
    {
        string des = GetCardPassiveDescription(index);
        des = des.Replace(VALUE_KEYWORD, value.ToString());
        return des;
    }
}
