/*
 * A single gallery grid slot. It stores a power index and rarity and picks the small icon through
 * PowerCardFactory. Locked entries use a "_gray" sprite variant, gray and dimmed tints, and a
 * disabled collider so they cannot be pressed. Pressing tints the icon gray until release, and a
 * click runs the base click handling before the registered callback.
 */
using UnityEngine;

public class GallerySlot : UIBase 
{
    public tk2dBaseSprite m_frameSprite;
    public tk2dUIItem m_button;
    public tk2dSprite m_icon;
    public Collider2D m_collider;
    public Color m_iconDimmedColor;

    POWER_CARD_RARITY m_rarity;
    int m_powerIndex;

    public void SetPowerIndex(int powerIndex, POWER_CARD_RARITY rarity, bool unlocked)
    {
        m_powerIndex = powerIndex;
        m_rarity = rarity;

        tk2dSpriteCollectionData collection;

        string iconName = PowerCardFactory.GetSmallIconName(powerIndex, rarity, out collection);

        if (!unlocked)
        {
            // The gray variant comes from the same collection. For example, an icon name "x"
            // becomes "x_gray".
            iconName = iconName + "_gray";
            m_collider.enabled = false;
            m_frameSprite.color = Color.gray;
            m_icon.color = m_iconDimmedColor;
        }
        else
        {
            m_collider.enabled = true;
            m_frameSprite.color = Color.white;
            m_icon.color = Color.white;
        }

        // The collection is the one returned by GetSmallIconName, so the icon and its gray variant
        // must live in that collection.
        m_icon.SetSprite(collection, iconName);
    }

    public POWER_CARD_RARITY GetPowerRarity()
    {
        return m_rarity;
    }

    public int GetPowerIndex()
    {
        return m_powerIndex;
    }

    public override void ButtonDown(tk2dUIItem item)
    {
        base.ButtonDown(item);
        m_icon.color = Color.gray;
    }

    public override void ButtonUp(tk2dUIItem item)
    {
        base.ButtonUp(item);
        m_icon.color = Color.white;
    }

    /// <summary>
    /// ButtonClicked runs before the callback, so base click handling is done by the time the
    /// listener reacts.
    /// </summary>
    public void OnClicked(tk2dUIItem item)
    {
        ButtonClicked(item);
        TriggerButtonCallback();
    }
}
