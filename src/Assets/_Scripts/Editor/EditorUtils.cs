/*
 * Builds and caches two id lists from JSON resources: card pack ids, and loot set names with a
 * placeholder first entry. Each list is loaded on its first request and then reused until
 * ClearData drops both caches, so the next request reloads it.
 */
using UnityEngine;

/// <summary>
/// A collection of Utility Methods to be used in Unity Editor.
/// </summary>
public static class EditorUtils
{
    public static string[] GetPackIdList()
    {
        if (m_cardPackIds == null)
        {
            CardPackCollectionData packData = FileUtils.LoadDataFromResources<CardPackCollectionData>("card_pack_balance", "GameData/BalancingData");
            m_cardPackIds = new string[packData.m_cardPackList.Count];
            for (int i = 0; i < packData.m_cardPackList.Count; i++)
            {
                m_cardPackIds[i] = packData.m_cardPackList[i].m_id;
            }
        }
        return m_cardPackIds;
    }

    public static string[] GetLootsetIdList()
    {
        if (m_lootsetIds == null)
        {
            LootCollectionData lootData = FileUtils.LoadDataFromResources<LootCollectionData>("lootset", "GameData/Loot");
            // One extra slot holds the placeholder at index 0, so three loot sets give four
            // entries, with set i stored at index i + 1.
            m_lootsetIds = new string[lootData.m_lootSetList.Count + 1];
            m_lootsetIds[0] = "NONE";//Default cannot be empty, so use "None" as empty value is valid!
            for(int i = 0; i < lootData.m_lootSetList.Count; i++)
            {
                m_lootsetIds[i + 1] = lootData.m_lootSetList[i].m_name;
            }
        }
        return m_lootsetIds;
    }

    public static void ClearData()
    {
        m_cardPackIds = null;
        m_lootsetIds = null;
    }

    private static string[] m_cardPackIds = null;
    private static string[] m_lootsetIds = null;
}
