/*
 * Fills reward icon slots with a chest's contents. Guild coin, gold, gem and DNA are checked in
 * that fixed order, each positive amount takes the next free slot, and unused slots are hidden
 * afterwards. All four keys must be present in the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildChestRewardContentUI : MonoBehaviour {

    public RewardIcon[] m_rewardIcons;

    public void SetChestRewardContent(Dictionary<string, object> rewardDict)
    {
        // Counts filled slots, and doubles as the index of the next free slot. If all four amounts
        // are positive, at least four icons are needed.
        int iconIndex = 0; 
        int guildCoin = System.Convert.ToInt32(rewardDict["guildCoin"]);
        if (guildCoin > 0)
        {
            m_rewardIcons[iconIndex].m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.GUILD_COIN));
            m_rewardIcons[iconIndex].m_label.text = UIUtils.ConvertToValueLabel(guildCoin)
                                              + " " + UIUtils.GetGiftIconLabel(SHOP_ITEM_TYPE.GUILD_COIN, guildCoin);
            iconIndex++; 
        }
        int gold = System.Convert.ToInt32(rewardDict["gold"]);
        if (gold > 0)
        {
            m_rewardIcons[iconIndex].m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.GOLD));
            m_rewardIcons[iconIndex].m_label.text = UIUtils.ConvertToValueLabel(gold) + " " + UIUtils.GetGiftIconLabel(SHOP_ITEM_TYPE.GOLD, gold);
            iconIndex++;
        }
        int gem = System.Convert.ToInt32(rewardDict["gem"]);
        if (gem > 0)
        {
            m_rewardIcons[iconIndex].m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.GEM));
            m_rewardIcons[iconIndex].m_label.text = UIUtils.ConvertToValueLabel(gem) + " " + UIUtils.GetGiftIconLabel(SHOP_ITEM_TYPE.GEM, gem);
            iconIndex++;
        }
        int dna = System.Convert.ToInt32(rewardDict["dna"]);
        if (dna > 0)
        {
            // The icon uses the DNA set sprite, while the label uses the single-DNA wording
            // prefixed with the localized "random" text.
            m_rewardIcons[iconIndex].m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.DNA_SET));
            m_rewardIcons[iconIndex].m_label.text = UIUtils.ConvertToValueLabel(dna) + " " + Language.Get("ui_random") + " " +
                UIUtils.GetGiftIconLabel(SHOP_ITEM_TYPE.DNA_SINGLE, dna);
            iconIndex++;
        }

        // For example, with only gold 100 and dna 2, slots 0 and 1 show gold and DNA and every
        // later slot is hidden.
        for (int i = 0; i < m_rewardIcons.Length; i++) {
            m_rewardIcons[i].gameObject.SetActive(i < iconIndex);
        }
    }
}
