/*
 * Holds one promotion's data for its button, setting the button icon and rotating the effect
 * sprite while data is present.
 */
using UnityEngine;
using DG.Tweening;

public class PromotionItem : MonoBehaviour
{
    public tk2dBaseSprite m_buttonSprite;
    public tk2dBaseSprite m_buttonEft;

    private PromotionData m_promoData;

    private Tweener m_tweener;

    public void SetPromoData(PromotionData data)
    {
        m_promoData = data;
        if (data != null)
        {
            // A localized image with the icon name is tried first, with the plain sprite name as
            // fallback.
            bool isSetLocalAsset = m_buttonSprite.TryGetLocalizedAsset(data.m_iconName, "LocalizedImage");
            if (!isSetLocalAsset)
            {
                m_buttonSprite.SetSprite(data.m_iconName);
            }

            // Created once and reused, so later calls only resume the tween; null data pauses it.
            if (m_tweener == null)
            {
                m_tweener = DOTweenUtils.CreateRotation(m_buttonEft, -180f, 1f);
            }

            m_tweener.Play();
        }
        else
        {
            if (m_tweener != null)
                m_tweener.Pause();
        }
    }

    public PromotionData PromotionData
    {
        get { return m_promoData; }
    }
}
