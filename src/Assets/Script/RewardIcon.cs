/*
 * Sets one reward's icon sprite and its "x" count label, with one setter per reward kind. Every
 * setter writes both, so the last call decides what is shown.
 */
using UnityEngine;

public class RewardIcon : MonoBehaviour
{
    public tk2dSprite m_icon;
    public tk2dTextMesh m_label;

    /// <summary>
    /// Applies the sorting layer to icon and label together so they draw on the same layer.
    /// </summary>
    public void SetSpriteLayer(string layer)
    {
        m_icon.SortingLayerName = layer;
        m_label.SortingLayerName = layer;
    }

    public void SetGemIcon(int value)
    {
        // Plain currencies pass -1 as the tag to the gift-icon lookup.
        m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.GEM, -1));
        SetCountLabel(value);
    }

    public void SetGuildCoinIcon(int value)
    {
        m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.GUILD_COIN, -1));
        SetCountLabel(value);
    }

    public void SetBoltSparkIcon(int value)
    {
        m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.BOLT_SPARK, -1));
        SetCountLabel(value);
    }

    public void SetGoldIcon(int value)
    {
        m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.GOLD, -1));
        SetCountLabel(value);
    }

    public void SetSpiritIcon(int value)
    {
        m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.SPIRIT, -1));
        SetCountLabel(value);
    }

	public void SetEventTicket(int value){
		m_icon.SetSprite("icon_sock");
		SetCountLabel(value);
	}

    public void SetSmallSparkIcon(int value, POWER_CARD_COLOR color)
    {
        m_icon.SetSprite(TileSmallSpark.GetSpriteName(color));
        SetCountLabel(value);
    }

    public void SetBigSparkIcon(int value, POWER_CARD_COLOR color)
    {
        m_icon.SetSprite(TileBigSpark.GetSpriteName(color));
        SetCountLabel(value);
    }

    public void SetSupremeSparkIcon(int value, SUPREME_SPARK_TYPE type)
    {
        m_icon.SetSprite(TileSupremeSpark.GetSpriteName(type));
        SetCountLabel(value);
    }

    /// <summary>
    /// Shows a rarity-based card icon with the count fixed at 1.
    /// </summary>
    public void SetPowerCardIcon(POWER_CARD_RARITY rarity)
    {
        m_icon.SetSprite(UIUtils.GetPowerCardIcon(rarity));
		SetCountLabel(1);
    }

    public void SetPowerCardIcon(int value, bool isLegendary)
    {
        // Legendary cards use tag 1 and all others tag 0 in the gift-icon lookup.
        int tag = isLegendary ? 1 : 0;
        m_icon.SetSprite(UIUtils.GetGiftIconName(SHOP_ITEM_TYPE.POWER_CARD, tag));
        SetCountLabel(value);
    }

    public void SetDNAIcon(int value, ALIEN_DNA type)
    {
        m_icon.SetSprite(UIUtils.GetDNASpriteName(type));
        SetCountLabel(value);
    }

    public void SetShopItem(ShopItem item)
    {
        string spriteName = UIUtils.GetGiftIconName(item.ItemType, item.Tag);
        m_icon.SetSprite(spriteName);
        // The item's value is cast to int for the count.
        SetCountLabel((int)item.Value);
    }

    /// <summary>
    /// Uses a fixed sprite with the count fixed at 1.
    /// </summary>
    public void SetAlienSuitItem()
    {
        m_icon.SetSprite("ui_wing");
        SetCountLabel(1);
    }

    private void SetCountLabel(int value)
    {
        // For example, 25 gives "x25".
        m_label.text = "x" + value;
    }
}
