/*
 * Provides the shared button behaviour for tk2d UI items: pressed sprite names, scale tweens, a
 * gray pressed tint and four button events for listeners. The down and up handlers work in pairs
 * through one stored colour and one stored scale, so each down must reach its own up before
 * another button's down replaces the stored value.
 */
using UnityEngine;

using DG.Tweening;

public class UIBase : MonoBehaviour
{  
    public delegate void UIBaseButtonDelegate(UIBase item);
    /// <summary>
    /// Appended to a sprite's name for its pressed frame, and cut off again on release.
    /// </summary>
    private const string BTN_DOWN_SUFFIX = "_prs";
    protected static Vector3 BTN_SCALE_UP = new Vector3(1.2f, 1.2f, 1.2f);
    protected static Vector3 BTN_SCALE_DOWN = new Vector3(0.8f, 0.8f, 0.8f);

    /// <summary>
    /// Colour saved by the most recent down handler and written back by the matching up handler;
    /// this instance keeps only one value.
    /// </summary>
    protected Color m_buttonDefaultColor;
    /// <summary>
    /// Scale saved by the most recent scale-down or scale-up press, which the matching up handler
    /// tweens back to.
    /// </summary>
    protected Vector3 m_buttonDefaultScale;

    protected const float BTN_SCALE_DURATION = 0.2f;

    private Tweener m_tweener;

    public event UIBaseButtonDelegate UIButtonDownCallback;
    public event UIBaseButtonDelegate UIButtonUpCallback;
    public event UIBaseButtonDelegate UIButtonClickCallback;
    public event UIBaseButtonDelegate UIButtonReleaseCallback;

    /// <summary>
    /// Switches to the pressed frame named as the current sprite name plus "_prs", so a "btn_ok"
    /// sprite becomes "btn_ok_prs".
    /// </summary>
    public virtual void ButtonSpriteDown(tk2dUIItem item)
    {
        tk2dBaseSprite sprite = item.GetComponent<tk2dBaseSprite>();

        if (sprite != null)
        {
            sprite.SetSprite(sprite.CurrentSprite.name + BTN_DOWN_SUFFIX);
        }
    }

    /// <summary>
    /// Restores the normal frame by cutting the name at its last underscore, which undoes the
    /// suffix that ButtonSpriteDown added, and plays the click sound.
    /// </summary>
    public virtual void ButtonSpriteUp(tk2dUIItem item)
    {
        tk2dBaseSprite sprite = item.GetComponent<tk2dBaseSprite>();

        if (sprite != null)
        {
            int idx = sprite.CurrentSprite.name.LastIndexOf('_');
            string name = sprite.CurrentSprite.name.Substring(0, idx);
            sprite.SetSprite(name);

            AudioManager.Instance.PlaySoundEffect(Audio.BTN_CLICK);
        }
    }

    /// <summary>
    /// Saves the current scale before shrinking to 0.8 so the up handler can return to it.
    /// </summary>
    public virtual void ButtonDownScaleDown(tk2dUIItem item)
    {
        m_buttonDefaultScale = item.transform.localScale;
        item.transform.DOScale(BTN_SCALE_DOWN, BTN_SCALE_DURATION);
    }

    public virtual void ButtonUpScaleDown(tk2dUIItem item)
    {
        item.transform.DOScale(m_buttonDefaultScale, BTN_SCALE_DURATION);
    }

    public virtual void ButtonDownScaleUp(tk2dUIItem item)
    {
        m_buttonDefaultScale = item.transform.localScale;
        item.transform.DOScale(BTN_SCALE_UP, BTN_SCALE_DURATION);
    }

    public virtual void ButtonUpScaleUp(tk2dUIItem item)
    {
        item.transform.DOScale(m_buttonDefaultScale, BTN_SCALE_DURATION);
    }

    /// <summary>
    /// Tints the item's sprite gray, or its text mesh when there is no sprite, after storing the
    /// original colour, then raises UIButtonDownCallback.
    /// </summary>
    public virtual void ButtonDown(tk2dUIItem item)
    {
        tk2dBaseSprite baseSprite = item.GetComponent<tk2dBaseSprite>();

        if (baseSprite != null)
        {
            m_buttonDefaultColor = baseSprite.color;
            baseSprite.color = Color.gray;
        }
        else
        {
            tk2dTextMesh textMesh = item.GetComponent<tk2dTextMesh>();

            if (textMesh != null)
            {
                m_buttonDefaultColor = textMesh.color;
                textMesh.color = Color.gray;
            }
        }

        if (UIButtonDownCallback != null)
        {
            UIButtonDownCallback(this);
        }
    }

    public virtual void ButtonUp(tk2dUIItem item)
    {
        tk2dBaseSprite baseSprite = item.GetComponent<tk2dBaseSprite>();

        if (baseSprite != null)
        {
            baseSprite.color = m_buttonDefaultColor;
        }
        else
        {
            tk2dTextMesh textMesh = item.GetComponent<tk2dTextMesh>();

            if (textMesh != null)
            {
                textMesh.color = m_buttonDefaultColor;
            }
        }

        if (UIButtonUpCallback != null)
        {
            UIButtonUpCallback(this);
        }
    }

    /// <summary>
    /// Grays every child sprite, or every child text mesh when there are no sprites, but stores
    /// only the first one's colour, so ButtonUpAll gives all of them that single colour back.
    /// </summary>
    public virtual void ButtonDownAll(tk2dUIItem item)
    {
        tk2dBaseSprite[] baseSprites = item.GetComponentsInChildren<tk2dBaseSprite>();

        if (baseSprites != null && baseSprites.Length > 0)
        {
            m_buttonDefaultColor = baseSprites[0].color;

            for (int i = 0; i < baseSprites.Length; i++)
            {
                baseSprites[i].color = Color.gray;
            }
        }
        else
        {
            tk2dTextMesh[] textMeshes = item.GetComponentsInChildren<tk2dTextMesh>();

            if (textMeshes != null && textMeshes.Length > 0)
            {
                m_buttonDefaultColor = textMeshes[0].color;

                for (int i = 0; i < textMeshes.Length; i++)
                {
                    textMeshes[i].color = Color.gray;
                }
            }
        }

        if (UIButtonDownCallback != null)
        {
            UIButtonDownCallback(this);
        }
    }

    public virtual void ButtonUpAll(tk2dUIItem item)
    {
        tk2dBaseSprite[] baseSprites = item.GetComponentsInChildren<tk2dBaseSprite>();

        if (baseSprites != null && baseSprites.Length > 0)
        {
            for (int i = 0; i < baseSprites.Length; i++)
            {
                baseSprites[i].color = m_buttonDefaultColor;
            }
        }
        else
        {
            tk2dTextMesh[] textMeshes = item.GetComponentsInChildren<tk2dTextMesh>();

            if (textMeshes != null)
            {
                for (int i = 0; i < textMeshes.Length; i++)
                {
                    textMeshes[i].color = m_buttonDefaultColor;
                }
            }
        }

        if (UIButtonUpCallback != null)
        {
            UIButtonUpCallback(this);
        }
    }

    /// <summary>
    /// Only raises UIButtonReleaseCallback; it changes no colour, sprite or scale.
    /// </summary>
    public virtual void ButtonRelease(tk2dUIItem item)
    {
        if (UIButtonReleaseCallback != null)
        {
            UIButtonReleaseCallback(this);
        }
    }

    public virtual void EnableButton(tk2dUIItem item)
    {
        tk2dBaseSprite sprite = item.GetComponent<tk2dBaseSprite>();

        if (sprite != null)
        {
        }
    }

    public virtual void DisableButton(tk2dUIItem item)
    {
        tk2dBaseSprite sprite = item.GetComponent<tk2dBaseSprite>();

        if (sprite != null)
        {
        }
    }

    /// <summary>
    /// Plays the click sound only; listeners on UIButtonClickCallback are raised separately through
    /// TriggerButtonCallback.
    /// </summary>
    protected void ButtonClicked(tk2dUIItem item)
    {
        if (item != null)
        {
            AudioManager.Instance.PlaySoundEffect(Audio.BTN_CLICK);
        }
    }

    protected void TriggerButtonCallback()
    {
        if (UIButtonClickCallback != null)
        {
            UIButtonClickCallback(this);
        }
    }
}
