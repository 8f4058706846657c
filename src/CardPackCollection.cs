/*
 * Describes purchasable card packs. Each pack has a price, currency, void rate and a list of drop
 * groups, and each group gives a number of cards with per-rarity drop rates.
 * CardPackCollectionData looks up packs by id.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CardPackDropData {
    /// <summary>
    /// The number of cards this group gives. The four rates below weight the rarity of each of
    /// those cards.
    /// </summary>
    public int m_count;
    public int m_commonDropRate;
    public int m_rareDropRate;
    public int m_epicDropRate;
    public int m_legendaryDropRate;

    public CardPackDropData() {
        m_count = 0;
        m_commonDropRate = 0;
        m_rareDropRate = 0;
        m_epicDropRate = 0;
        m_legendaryDropRate = 0;
    }

    public CardPackDropData(CardPackDropData data) {
        m_count = data.m_count;
        m_commonDropRate = data.m_commonDropRate;
        m_rareDropRate = data.m_rareDropRate;
        m_epicDropRate = data.m_epicDropRate;
        m_legendaryDropRate = data.m_legendaryDropRate;
    }

    public CardPackDropData(int common, int rare, int epic, int legendary, int count) {
        m_count = count;
        m_commonDropRate = common;
        m_rareDropRate = rare;
        m_epicDropRate = epic;
        m_legendaryDropRate = legendary;
    }
}

[System.Serializable]
public class CardPackData {
    public string m_id;
    public int m_price;
    public int m_voidRate;
    public CARD_PACK_CURRENCY m_currency;
    public List<CardPackDropData> m_cardDropDataList;

    public CardPackData() {
        m_cardDropDataList = new List<CardPackDropData>();
    }

    /// <summary>
    /// Sums the card counts across all groups. For example, groups of 3 and 2 cards give 5, and a
    /// pack with no groups gives 0.
    /// </summary>
    public int GetTotalCardsCount() {
        int count = 0;
        for (int i = 0; i < m_cardDropDataList.Count; i++) {
            count += m_cardDropDataList[i].m_count;
        }
        return count;
    }
}

[System.Serializable]
public class CardPackCollectionData {
    public List<CardPackData> m_cardPackList;

    /// <summary>
    /// Defaults to a void rate cap of 20, with void cards limited to RARE rarity.
    /// </summary>
    public int m_maxVoidRate = 20;
    public POWER_CARD_RARITY m_maxVoidRarity = POWER_CARD_RARITY.RARE;

    public CardPackCollectionData() {
        m_cardPackList = new List<CardPackData>();
    }

    public CardPackData GetCardPackData(string id) {
        // A linear search that returns the first pack with a matching id. When nothing matches, it
        // logs a warning and returns null, so callers must check the result.
        for (int i = 0; i < m_cardPackList.Count; i++) {
            if (m_cardPackList[i].m_id == id) {
                return m_cardPackList[i];
            }
        }
        Debug.LogWarning("Card Pack not found: " + id);
        return null;
    }

    public int GetCardPackPrice(string id) {
        // A missing id returns a price of 0 after a warning, which cannot be told apart from a
        // free pack.
        for (int i = 0; i < m_cardPackList.Count; i++) {
            if (m_cardPackList[i].m_id == id) {
                return m_cardPackList[i].m_price;
            }
        }
        Debug.LogWarning("Card Pack Price not found: " + id);
        return 0;
    }
}
