/*
 * Maps a status effect to an icon and a caption for four effect types. It shows the pair when the
 * type is one of these and hides both otherwise, returning whether it was shown.
 */
using UnityEngine;

public class UnitStatusUI : MonoBehaviour
{
    public tk2dSprite m_icon;
    public tk2dTextMesh m_label;

    public bool SetStatusUI(StatusEffect eft)
    {
        bool success = true;
        switch (eft.StatusEffectType) {
            case STATUS_EFFECT_TYPE.CONFUSE:
                m_icon.SetSprite("eft_icon_hypnotist");
                m_label.text = "Confused";
                break;
            case STATUS_EFFECT_TYPE.DAMAGE_MODIFIER:
                m_icon.SetSprite("eft_icon_enfeebler");
                m_label.text = "Weaken";
                break;
            case STATUS_EFFECT_TYPE.STUN:
                m_icon.SetSprite("eft_icon_stunner");
                m_label.text = "Stunned";
                break;
            case STATUS_EFFECT_TYPE.TARGETED_BY_WEAPON:
                m_icon.SetSprite("eft_icon_aim");
                m_label.text = "Aimed";
                break;
            // For any other type the old sprite and text are left in place but hidden, and false
            // is returned.
            default:
                success = false;
                break;
        }

        SetVisible(success);
        return success;
    }

    public void SetVisible(bool value)
    {
        m_icon.gameObject.SetActive(value);
        m_label.gameObject.SetActive(value);
    }
}
