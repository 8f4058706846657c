/*
 * Configures an ad-watch reward, a reward item plus count, increment and min/max values.
 */
using UnityEngine;

[System.Serializable]
public class AdRewardData {
    public int m_totalCount;
    public int m_increment;
    public int m_minValue;
    public int m_maxValue;
    public bool m_isRangeValue;
    public ShopItem m_rewardItem;

    public AdRewardData() {
        m_totalCount = 0;
        m_increment = 0;
        m_rewardItem = null;
    }

    public override string ToString() {
        // m_rewardItem must be set first, because the default constructor leaves it null.
        return m_rewardItem.ToString();
    }

}
