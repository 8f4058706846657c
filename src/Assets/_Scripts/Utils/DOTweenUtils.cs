using UnityEngine;
using DG.Tweening;

/// <summary>
/// Tweens set to loop -1 never finish on their own. The caller must keep the returned tween and
/// kill it to stop the animation.
/// </summary>
public static class DOTweenUtils
{
    /// <summary>
    /// Makes a sprite bind and release in a infinite loop
    /// </summary>
    public static Sequence FlashSpriteLoop(tk2dBaseSprite sprite, float fromAlpha = 0.0f, float toAlpha = 0.8f, float duration = 1.25f, float delay = 0.2f)
    {
        // prepare the loop sequence
        Sequence loopSequence = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);

        // fade out at start
        Color color = sprite.color;
        // The start alpha is written to the sprite now, so the first frame shows fromAlpha. The
        // local color then becomes the tween target, with the sprite's RGB kept and toAlpha as
        // alpha.
        color.a = fromAlpha;
        sprite.color = color;
        color.a = toAlpha;

        // add delay, if any
        if (delay > 0.0f)
            loopSequence.AppendInterval(delay);

        // append the flashing animation
        loopSequence.Append(DOTween.To(() => sprite.color, x => sprite.color = x, color, duration).SetEase(Ease.Linear));

        // Yoyo reverses the whole sequence, including the delay. With the defaults, one cycle is
        // 0.2 + 1.25 + 1.25 + 0.2 = 2.9 seconds.
        loopSequence.Play();

        return loopSequence;
    }

    /// <summary>
    /// Makes a sprite bind and release in a infinite loop
    /// </summary>
    public static Sequence FlashColorLoop(tk2dBaseSprite sprite, float fromAlpha, float toAlpha, float fadeDuration, float stayDuration,  float delay = 0.0f)
    {
        // prepare the loop sequence
        Sequence loopSequence = DOTween.Sequence().SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);

        // fade out at start
        Color color = sprite.color;
        // The start alpha is written immediately. The same local color is then reused as the
        // target, first with toAlpha and later with fromAlpha.
        color.a = fromAlpha;
        sprite.color = color;
        color.a = toAlpha;

        // add delay, if any
        if (delay > 0.0f)
            loopSequence.AppendInterval(delay);

        // append the flashing animation
        loopSequence.Append(DOTween.To(() => sprite.color, x => sprite.color = x, color, fadeDuration).SetEase(Ease.Linear));

        // stay
        loopSequence.AppendInterval(stayDuration);

        // fade out
        color.a = fromAlpha;
        // Each cycle ends at fromAlpha, the same alpha it starts from, so the Restart loop does
        // not jump. One cycle is delay + fadeDuration + stayDuration + fadeDuration. For example,
        // 0 + 0.5 + 1 + 0.5 = 2 seconds.
        loopSequence.Append(DOTween.To(() => sprite.color, x => sprite.color = x, color, fadeDuration).SetEase(Ease.Linear));

        loopSequence.Play();

        return loopSequence;
    }
    
    /// <summary>
    /// Rotate the sprite throughout infinity
    /// </summary>
    public static Tweener CreateRotation(tk2dBaseSprite sprite, float deg, float sec = 1.0f)
    {
        // SetRelative with Incremental adds deg around z on every loop. For example, deg 90 and
        // sec 1 give a quarter turn per second, forever.
        var tween = sprite.transform.DOLocalRotate(Vector3.forward * deg, sec, RotateMode.Fast).SetLoops(-1, LoopType.Incremental).SetRelative().SetEase(Ease.Linear);
        return tween;
    }

    /// <summary>
    /// Make a SpriteRenderer fade in from 0 to 1
    /// </summary>
    public static Tweener FadeIn(this SpriteRenderer sprite, float duration = 0.30f)
    {
        Color toColor = sprite.color;
        // Alpha is forced to 0 first, so the fade always starts fully transparent whatever the
        // current alpha is. The target keeps the current RGB.
        toColor.a = 0.0f;
        sprite.color = toColor;

        toColor.a = 1.0f;
        Tweener tween = DOTween.To(() => sprite.color, x => sprite.color = x, toColor, duration).SetEase(Ease.OutQuad);

        return tween;
    }

    /// <summary>
    /// Make a Text Mesh fade in from 0 to 1
    /// </summary>
    public static Tweener FadeIn(this tk2dTextMesh sprite, float duration = 0.30f)
    {
        Color toColor = sprite.color;
        toColor.a = 0.0f;
        sprite.color = toColor;

        toColor.a = 1.0f;
        Tweener tween = DOTween.To(() => sprite.color, x => sprite.color = x, toColor, duration).SetEase(Ease.OutQuad);

        return tween;
    }

    /// <summary>
    /// Make a COSprite fade in from 0 to 1
    /// </summary>
    public static Tweener FadeIn(this tk2dBaseSprite sprite, float duration = 0.30f, bool includeChildren = false, float opacity = 1.0f)
    {
        // With includeChildren, one tween is made for each active sprite and text mesh, including
        // ones on this GameObject. Only the last one created is returned, or null when there are
        // none. opacity applies only when includeChildren is false; children always go to alpha 1.
        Tweener tween = null;

        if (includeChildren)
        {
            // fade in sprite children
            tk2dBaseSprite[] sprites = sprite.GetComponentsInChildren<tk2dBaseSprite>();
            foreach (tk2dBaseSprite sp in sprites)
            {
                Color toColor = sp.color;
                toColor.a = 0.0f;
                sp.color = toColor;

                toColor.a = 1.0f;
                tween = DOTween.To(() => sp.color, x => sp.color = x, toColor, duration).SetEase(Ease.OutQuad);
            }

            // fade in text children
            tk2dTextMesh[] texts = sprite.GetComponentsInChildren<tk2dTextMesh>();
            foreach (tk2dTextMesh txt in texts)
            {
                Color toColor = txt.color;
                toColor.a = 0.0f;
                txt.color = toColor;

                toColor.a = 1.0f;
                tween = DOTween.To(() => txt.color, x => txt.color = x, toColor, duration).SetEase(Ease.OutQuad);
            }
        }
        else
        {
            // fade in
            Color toColor = sprite.color;
            toColor.a = 0.0f;
            sprite.color = toColor;

            toColor.a = opacity;
            tween = DOTween.To(() => sprite.color, x => sprite.color = x, toColor, duration).SetEase(Ease.OutQuad);
        }

        return tween;
    }

    /// <summary>
    /// Make a GameObject fades in from 0 to 1
    /// </summary>
    public static Tweener FadeInAll(this GameObject obj, float duration, float delay = 0.0f)
    {
        // Inactive children are included. Alpha is zeroed right away, so objects stay hidden
        // during the delay. The last tween created is returned, or null if there are no sprites or
        // texts.
        Tweener tween = null;

        //Fade in sprite children
        tk2dBaseSprite[] sprites = obj.GetComponentsInChildren<tk2dBaseSprite>(true);
        foreach (tk2dBaseSprite sp in sprites)
        {
            Color toColor = sp.color;
            toColor.a = 0.0f;
            sp.color = toColor;

            toColor.a = 1.0f;
            tween = DOTween.To(() => sp.color, x => sp.color = x, toColor, duration).SetDelay(delay).SetEase(Ease.Linear);
        }

        //fade in text children
        tk2dTextMesh[] texts = obj.GetComponentsInChildren<tk2dTextMesh>(true);
        foreach (tk2dTextMesh txt in texts)
        {
            Color toColor = txt.color;
            toColor.a = 0.0f;
            txt.color = toColor;

            toColor.a = 1.0f;
            tween = DOTween.To(() => txt.color, x => txt.color = x, toColor, duration).SetDelay(delay).SetEase(Ease.Linear);
        }

        return tween;
    }

    /// <summary>
    /// Make a SpriteRenderer fade out from 1 to 0
    /// </summary>
    public static Tweener FadeOut(this SpriteRenderer sprite, float duration = 0.30f)
    {
        // Alpha is not reset first, so the fade runs from the current alpha to 0 over the full
        // duration.
        Color toColor = sprite.color;
        toColor.a = 0.0f;

        Tweener tween = DOTween.To(() => sprite.color, x => sprite.color = x, toColor, duration).SetEase(Ease.InQuad);

        return tween;
    }

    /// <summary>
    /// Make a Text Mesh fade from 1 to 0
    /// </summary>
    public static Tweener FadeOut(this tk2dTextMesh sprite, float duration = 0.30f)
    {
        Color toColor = sprite.color;
        toColor.a = 0.0f;

        Tweener tween = DOTween.To(() => sprite.color, x => sprite.color = x, toColor, duration).SetEase(Ease.InQuad);

        return tween;
    }

    /// <summary>
    /// Make a COSprite fade out from 1 to 0
    /// </summary>
    public static Tweener FadeOut(this tk2dBaseSprite sprite, float duration = 0.30f, bool includeChildren = false, float delay = 0.0f, Ease ease = Ease.OutQuad)
    {
        // Children mode covers only active sprites and text meshes, including ones on this
        // GameObject, and returns the last tween or null. The default ease is OutQuad, while the
        // SpriteRenderer and text overloads use InQuad.
        Tweener tween = null;

        if (includeChildren)
        {
            //Fade out sprite children
            tk2dBaseSprite[] sprites = sprite.GetComponentsInChildren<tk2dBaseSprite>();
            foreach (tk2dBaseSprite sp in sprites)
            {
                Color toColor = sp.color;
                toColor.a = 0.0f;

                tween = DOTween.To(() => sp.color, x => sp.color = x, toColor, duration).SetDelay(delay).SetEase(ease);
            }

            //fade out text children
            tk2dTextMesh[] texts = sprite.GetComponentsInChildren<tk2dTextMesh>();
            foreach (tk2dTextMesh txt in texts)
            {
                Color toColor = txt.color;
                toColor.a = 0.0f;
                tween = DOTween.To(() => txt.color, x => txt.color = x, toColor, duration).SetDelay(delay).SetEase(ease);
            }
        }
        else
        {
            //fade out
            Color toColor = sprite.color;
            toColor.a = 0.0f;
            tween = DOTween.To(() => sprite.color, x => sprite.color = x, toColor, duration).SetDelay(delay).SetEase(ease);
        }

        return tween;
    }

    /// <summary>
    /// Make a GameObject fade out from 1 to 0
    /// </summary>
    public static Tweener FadeOutAll(this GameObject obj, float duration, float delay = 0.0f)
    {
        // Inactive children are included, and every tween shares the same delay and a linear ease.
        // The last tween created is returned, or null.
        Tweener tween = null;

        //Fade out sprite children
        tk2dBaseSprite[] sprites = obj.GetComponentsInChildren<tk2dBaseSprite>(true);
        foreach (tk2dBaseSprite sp in sprites)
        {
            Color toColor = sp.color;
            toColor.a = 0.0f;
            tween = DOTween.To(() => sp.color, x => sp.color = x, toColor, duration).SetDelay(delay).SetEase(Ease.Linear);
        }

        //fade out text children
        tk2dTextMesh[] texts = obj.GetComponentsInChildren<tk2dTextMesh>(true);
        foreach (tk2dTextMesh txt in texts)
        {
            Color toColor = txt.color;
            toColor.a = 0.0f;
            tween = DOTween.To(() => txt.color, x => txt.color = x, toColor, duration).SetDelay(delay).SetEase(Ease.Linear);
        }

        return tween;
    }

    /// <summary>
    /// Make a COSprite change color from one color to another
    /// </summary>
    public static Tweener FadeColor(this tk2dBaseSprite sprite, Color fromColor, Color toColor, float duration = 0.30f)
    {
        Tweener tween = null;
        

        // fromColor is applied immediately, so the color jumps before the tween starts. No ease is
        // set, so DOTween's default ease applies.
        sprite.color = fromColor;
        tween = DOTween.To(() => sprite.color, x => sprite.color = x, toColor, duration);

        return tween;
    }

    /// <summary>
    /// Move an object back and forth 
    /// </summary>
    /// <param name="transform">Transform of target object</param>
    /// <param name="offset">How far the object moves</param>
    /// <param name="duration">Duration of the total animation</param>
    public static Tweener MoveBackForth(this Transform transform, Vector2 offset, float duration)
    {
        // The target is taken from the local position at call time. Yoyo then moves back and forth
        // forever between the two points, and each one-way leg takes duration.
        Vector3 currPos = transform.localPosition;
        Vector3 toPos = currPos + (Vector3)offset;

        Tweener tween = transform.DOLocalMove(toPos, duration).SetLoops(-1, LoopType.Yoyo);
        return tween;
    }

    /// <summary>
    /// Scale an object back and forth 
    /// </summary>
    public static Tweener ScaleBackForth(tk2dBaseSprite sprite, Vector3 scaleTo, float duration)
    {
        // The scale swings forever between its value at start and scaleTo, and each leg takes
        // duration.
        Tweener tween = DOTween.To(() => sprite.scale, x => sprite.scale = x, scaleTo, duration).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

        return tween;
    }

    /// <summary>
    /// Makes a Sliding Pop Up animation for in-game floating text, both jumping up and fading out into oblivion.
    /// </summary>
    /// <param name="label">tk2dTextmesh to animate.</param>
    /// <param name="offset">Distance to travel.</param>
    /// <param name="duration">Duration.</param>
    /// <param name="delayBeforeFade">Delay before fade.</param>
    public static void JumpLabelFadeOut(tk2dTextMesh label, float offset, float duration, float delayBeforeFade)
    {
        // The landing point is offset above the current local y. A single jump, 50 local units
        // high, spans the whole duration.
        Vector3 currLocalPos = label.transform.localPosition;
        currLocalPos.y += offset;

        Color targetColor = label.color;
        targetColor.a = 0f;

        // The fade begins after delayBeforeFade and ends together with the jump. For example,
        // duration 1 and delay 0.4 give a 0.6-second fade. Neither tween is returned to the
        // caller.
        DOTween.To(()=> label.color, x=> label.color = x, targetColor, duration - delayBeforeFade).SetDelay(delayBeforeFade);
        label.transform.DOLocalJump(currLocalPos, 50, 1, duration);
    }

    #region effects
    /// <summary>
    /// Makes a empahsized(IE. Comically elastic) scale up animation for tk2dTextmesh
    /// </summary>
    public static Tweener ScaleElastic(tk2dTextMesh label, Vector3 scale, float duration = 0.20f)
    {
        // An overshoot of 10 pushes the scale well past the target before it settles.
        Tweener tween = DOTween.To(()=> label.scale, x=> label.scale = x, scale, duration).SetEase(Ease.OutBack,10f);
        return tween;
    }

    /// <summary>
    /// Makes a empahsized(IE. Comically elastic) scale up animation for tk2dTextmesh
    /// </summary>
    public static Tweener ScaleElastic(tk2dBaseSprite sprite, Vector3 scale, float duration = 0.20f)
    {
        Tweener tween = DOTween.To(() => sprite.scale, x => sprite.scale = x, scale, duration).SetEase(Ease.OutBack, 10f);
        return tween;
    }
    
    public static Tweener ScaleTo(this tk2dBaseSprite sprite, float targetScale, float duration = .3f)
    {
        // The scale is uniform on all three axes, including z.
        Vector3 targetScaleVector = new Vector3(targetScale, targetScale, targetScale);
        Tweener tween = DOTween.To(() => sprite.scale, x => sprite.scale = x, targetScaleVector, duration);
        return tween;
    }

    public static Tweener ScaleTo(this tk2dTextMesh label, float targetScale, float duration = .3f)
    {
        Vector3 targetScaleVector = new Vector3(targetScale, targetScale, targetScale);
        Tweener tween = DOTween.To(() => label.scale, x => label.scale = x, targetScaleVector, duration);
        return tween;
    }
    #endregion
}
