/*
 * Shows and hides a card preview panel. ShowPreview fills the sprites and text from PowerFactory,
 * fades the parts in, and slides the title and card image in from opposite sides. When the card
 * slide ends, an additive copy of the card starts an endless pulse of its alpha. HidePreview
 * pauses that pulse, fades everything out and slides the pieces back out. The collider's enabled
 * state serves as the open flag that IsPreviewActive reports.
 */
using UnityEngine;
using DG.Tweening;

public class GalleryCardPreview : MonoBehaviour
{
    public float m_fadeInTime = 0.3f;
    public float m_fadeOutTime = 0.15f;

    /// <summary>
    /// Horizontal slide distance in local units. The title moves between +offset and its rest
    /// position, and the card image between -offset and its rest position, so the two slide from
    /// opposite sides.
    /// </summary>
    public float m_moveOffset = 300f;

    public tk2dBaseSprite m_background;
    public SpriteRenderer m_cardPreview;
    public SpriteRenderer m_cardPreviewAdditive;
    public _2dxFX_Additive m_additiveScript;
    public tk2dTextMesh m_title;
    public tk2dTextMesh m_description;
    public Collider2D m_collider;

    /// <summary>
    /// Rest positions are read in Awake before any tween moves them. Every show and hide position
    /// is derived from these two values.
    /// </summary>
    Vector3 m_defaultSpritePos;
    Vector3 m_defaultLabelPos;
    /// <summary>
    /// Looping alpha tween, built once with auto-kill off so it can be paused on hide and restarted
    /// on the next show instead of being rebuilt.
    /// </summary>
    Tweener m_alphaTweener;

    // Use this for initialization
    void Awake()
    {
        // The panel starts closed, so IsPreviewActive is false until ShowPreview runs.
        m_collider.enabled = false;
        m_defaultSpritePos = m_cardPreview.transform.localPosition;
        m_defaultLabelPos = m_title.transform.localPosition;

        m_alphaTweener = null;
    }

    public void ShowPreview(Sprite sprite, int powerIndex)
    {
        m_background.gameObject.SetActive(true);
        m_collider.enabled = true;
        m_cardPreview.sprite = sprite;
        m_cardPreviewAdditive.sprite = sprite;

        m_title.text = PowerFactory.GetPowerName(powerIndex);
        m_description.text = PowerFactory.GetPowerDescription(powerIndex);

        DOTweenUtils.FadeIn(m_background, m_fadeInTime, false, 0.7f);
        DOTweenUtils.FadeIn(m_title, m_fadeInTime);
        DOTweenUtils.FadeIn(m_description, m_fadeInTime);
        DOTweenUtils.FadeIn(m_cardPreview, m_fadeInTime);

        Vector3 labelPos = m_defaultLabelPos;
        labelPos.x += m_moveOffset;
        m_title.transform.localPosition = labelPos;
        m_title.transform.DOLocalMove(m_defaultLabelPos, m_fadeInTime).SetEase(Ease.OutQuad);

        Vector3 spritePos = m_defaultSpritePos;
        spritePos.x -= m_moveOffset;
        m_cardPreview.transform.localPosition = spritePos;
        // The pulse starts only when this slide completes. HidePreview kills the transform's
        // tweens first, and a kill without completion does not fire OnComplete, so a preview
        // hidden mid-slide never starts pulsing.
        m_cardPreview.transform.DOLocalMove(m_defaultSpritePos, m_fadeInTime).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            OnCardPreviewEntered();
        });
    }


    public void HidePreview()
    {
        // Paused rather than killed, so OnCardPreviewEntered can Restart the same tween.
        if (m_alphaTweener != null)
        {
            m_alphaTweener.Pause();
        }
        m_cardPreviewAdditive.gameObject.SetActive(false);

        m_collider.enabled = false;

        DOTweenUtils.FadeOut(m_background, m_fadeOutTime, false, 0f, Ease.OutQuad);
        DOTweenUtils.FadeOut(m_title, m_fadeOutTime);
        DOTweenUtils.FadeOut(m_description, m_fadeOutTime);
        DOTweenUtils.FadeOut(m_cardPreview, m_fadeOutTime);

        // Stops a show slide that is still running, so two moves do not fight over the position
        // and the show slide's completion callback is dropped.
        if (DOTween.IsTweening(m_title.transform))
        {
            DOTween.Kill(m_title.transform);
        }

        Vector3 endPos = m_defaultLabelPos;
        endPos.x += m_moveOffset;
        m_title.transform.DOLocalMove(endPos, m_fadeOutTime).SetEase(Ease.InQuad);

        if (DOTween.IsTweening(m_cardPreview.transform))
        {
            DOTween.Kill(m_cardPreview.transform);
        }

        Vector3 spriteEndPos = m_defaultSpritePos;
        spriteEndPos.x -= m_moveOffset;
        m_cardPreview.transform.DOLocalMove(spriteEndPos, m_fadeOutTime).SetEase(Ease.InQuad);
    }

    public void OnButtonClicked(tk2dUIItem item)
    {
        HidePreview();
    }

    public bool IsPreviewActive()
    {
        return m_collider.enabled;
    }

    void OnCardPreviewEntered()
    {
        m_cardPreviewAdditive.gameObject.SetActive(true);
        // Each show begins with the glow invisible.
        m_additiveScript._Alpha = 0f;

        if (m_alphaTweener != null)
        {
            m_alphaTweener.Restart();
        }
        else
        {
            float loopDelay = 1.8f;
            float endAlpha = 0.25f;
            // Runs linearly from the start alpha to 0.25 over 1.8 s, then yoyos back, with -1
            // meaning loop forever. For example, 0.9 s after it starts the alpha is about 0.125.
            m_alphaTweener = DOTween.To(()=>m_additiveScript._Alpha, x=>m_additiveScript._Alpha = x, endAlpha, loopDelay).SetEase(Ease.Linear).SetAutoKill(false).SetLoops(-1, LoopType.Yoyo);
        }
    }
}
