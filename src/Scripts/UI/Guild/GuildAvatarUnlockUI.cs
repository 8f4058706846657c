/*
 * Marks an avatar option as locked or unlocked.
 */
using UnityEngine;

public class GuildAvatarUnlockUI : MonoBehaviour
{
    public Collider2D m_collider;
    public tk2dBaseSprite m_overlay;
    public tk2dTextMesh m_unlockTierLabel;

    public void SetUnlockTierLabel(int unlockTier)
    {
        // -1 means selectable: the collider is on and the overlay hidden. Any other value blocks
        // selection and labels the overlay with the localized tier word plus the number, for
        // example "<tier> 3".
        if (unlockTier == -1) // Unlocked
        {
            m_collider.enabled = true;
            m_overlay.gameObject.SetActive(false);
        }
        else
        {
            m_collider.enabled = false;
            m_overlay.gameObject.SetActive(true);
            m_unlockTierLabel.text = Language.Get("ui_tier") + " " + unlockTier.ToString();
        }
    }
}
