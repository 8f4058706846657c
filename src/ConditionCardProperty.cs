/*
 * A condition that checks the player's current power cards for shared color, shared rarity or void
 * status. Each check is enabled by its own flag, and the results are combined with AND.
 */
using UnityEngine;

public class ConditionCardProperty : ConditionBase {
    public POWER_CARD_RARITY m_rarity;
    public POWER_CARD_COLOR m_color;
    public bool m_colorAffect;
    public bool m_sameColor;
    public bool m_rarityAffect;
    public bool m_sameRarity;
    public bool m_voidCardOnly;

    public ConditionCardProperty() {
        m_conditionType = CONDITION_TYPE.CARD_PROPERTY;
        // TOTAL is used as "any", so with these defaults a matching check accepts cards of any
        // single color or rarity.
        m_rarity = POWER_CARD_RARITY.TOTAL;
        m_color = POWER_CARD_COLOR.TOTAL;
        m_colorAffect = false;
        m_rarityAffect = false;
        m_voidCardOnly = false;
    }

    public override void CopyFrom(ConditionBase var) {
        base.CopyFrom(var);
        ConditionCardProperty cardVar = (ConditionCardProperty)var;
        m_rarity = cardVar.m_rarity;
        m_color = cardVar.m_color;
        m_sameColor = cardVar.m_sameColor;
        m_sameRarity = cardVar.m_sameRarity;
        m_colorAffect = cardVar.m_colorAffect;
        m_rarityAffect = cardVar.m_rarityAffect;
        m_voidCardOnly = cardVar.m_voidCardOnly;
    }

    public override bool IsConditionFulfilled() {
        bool success = true;
        // The color check runs first, so it assigns success directly. The later checks AND into
        // it.
        if (m_colorAffect) {
            if (m_sameColor) {
                POWER_CARD_COLOR sameColor = Singleton<UserPlayer>.Instance.GetPowerCardsMatchingColor();
                // A return of TOTAL means the cards do not share one color, which fails the check.
                // When the cards do share a color, a specific m_color must also match it.
                if (sameColor != POWER_CARD_COLOR.TOTAL) {
                    if (m_color != POWER_CARD_COLOR.TOTAL) {
                        success = (sameColor == m_color);
                    }
                } else {
                    success = false;
                }
            } else {
                // With m_sameColor false, the check instead requires every card to have a
                // different color.
                success = Singleton<UserPlayer>.Instance.IsPowerCardsDifferentColor();
            }
        }
        
        if (m_rarityAffect) {
            if (m_sameRarity) {
                POWER_CARD_RARITY sameRarity = Singleton<UserPlayer>.Instance.GetPowerCardsMatchingRarity();
                if (sameRarity != POWER_CARD_RARITY.TOTAL) {
                    if (m_rarity != POWER_CARD_RARITY.TOTAL) {
                        success &= (sameRarity == m_rarity);
                    }
                } else {
                    success = false;
                }
            } else {
                success &= Singleton<UserPlayer>.Instance.IsPowerCardsDifferentRarity();
            }
        }

        // This check is applied only when m_voidCardOnly is set, and it must also hold for
        // success.
        if (m_voidCardOnly) {
            success &= Singleton<UserPlayer>.Instance.IsPowerCardsVoid();
        }
        return success;
    }
}
