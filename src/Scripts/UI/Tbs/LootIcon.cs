/*
 * Sets an icon and label for one loot item. Non-card items use the gift icon and label for their
 * type. Power cards of a single rarity show that rarity's icon and a "rarity card" label.
 * Mixed-rarity cards fall back to the generic power card icon and label.
 */
using UnityEngine;

public class LootIcon : MonoBehaviour 
{
	public tk2dBaseSprite m_icon;
	public tk2dTextMesh m_label;

	public void SetLootIcon(ShopItem item)
	{
		if (item.ItemType != SHOP_ITEM_TYPE.POWER_CARD)
		{
			m_icon.SetSprite(UIUtils.GetGiftIconName(item.ItemType));
			m_label.text = UIUtils.GetGiftIconLabel(item.ItemType);
		}
		else
		{
			// POWER_CARD items are cast to ShopItemPowerCard to read their rarity data.
			ShopItemPowerCard card = item as ShopItemPowerCard;

			if (card.IsSingleRarity)
			{
				switch (card.Rarity)
				{
				case POWER_CARD_RARITY.COMMON:
					m_label.text = string.Format("{0} {1}",
						Language.Get("ui_rarity_common"), Language.Get("ui_card"));
					break;
				case POWER_CARD_RARITY.RARE:
					m_label.text = string.Format("{0} {1}",
						Language.Get("ui_rarity_rare"), Language.Get("ui_card"));
					break;
				case POWER_CARD_RARITY.EPIC:
					m_label.text = string.Format("{0} {1}",
						Language.Get("ui_rarity_epic"), Language.Get("ui_card"));
					break;
				case POWER_CARD_RARITY.LEGENDARY:
					m_label.text = string.Format("{0} {1}",
						Language.Get("ui_rarity_legendary"), Language.Get("ui_card"));
					break;
				}
				
				m_icon.SetSprite(UIUtils.GetPowerCardIcon(card.Rarity));
			}
			else
			{
				m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.POWER_CARD));
				m_label.text = Language.Get("ui_power_card");
			}
		}
	}
}
