/*
 * Shows one power slot: a card's frame, icon and mana cost, or a locked state. It turns presses
 * into show-info, down, up and release events. Presses come either from tk2d's
 * ButtonDown/ButtonUp/ButtonRelease or from the ManualTouch methods, which hit-test a touch point
 * against the slot's collider and then call those same handlers. Show-info is raised on press,
 * after m_showInfoDelay seconds if that is positive. It is hidden on up or on release, depending
 * on m_moveShowInfo.
 */
using UnityEngine;
using System.Collections;

public class PowerSlot : UIBase
{
    /// <summary>
    /// Raised with show true once a press has lasted m_showInfoDelay seconds, and with show false
    /// when the info should be hidden again.
    /// </summary>
    public delegate void PowerSlotDelegate(PowerSlot slot, bool show);
    public event PowerSlotDelegate PowerSlotShowInfoCallback;

    public delegate void PowerSlotButtonDelegate(PowerSlot slot);

    public event PowerSlotButtonDelegate PowerSlotButtonDownCallback;
    public event PowerSlotButtonDelegate PowerSlotButtonUpCallback;
    public event PowerSlotButtonDelegate PowerSlotButtonReleaseCallback;

    public tk2dSprite m_powerColor;
    public tk2dSprite m_powerIcon;
    public tk2dTextMesh m_manaLabel;

    public tk2dSprite m_lockedIcon;
    public tk2dTextMesh m_lockedLabel;

    public float m_showInfoDelay = 0f;

    private PowerCardData m_cardData;

    private bool m_isBlocked;
    private bool m_isUnlocked;
    private bool m_isUsed;

    /// <summary>
    /// When true the info is hidden on ButtonRelease; when false it is hidden on ButtonUp, and only
    /// if the delayed show had already fired.
    /// </summary>
    public bool m_moveShowInfo = true;

    private tk2dBaseSprite[] m_sprites;
    private tk2dTextMesh[] m_labels;

    private Collider2D m_collider;
    private tk2dUIItem m_uiItem;

    private Coroutine m_showInfoCoroutine;

    /// <summary>
    /// Set by ManualTouchDown so the holding and up calls only act on a touch that started on this
    /// slot.
    /// </summary>
    private bool m_isManualDown = false;

    protected virtual void Awake()
    {
        m_isUnlocked = false;
        m_isBlocked = false;
        m_isUsed = false;
        m_sprites = null;
        m_labels = null;
        m_showInfoCoroutine = null;
        m_uiItem = GetComponent<tk2dUIItem>();
        m_collider = GetComponent<Collider2D>();
    }

    public bool IsBlocked
    {
        get { return m_isBlocked; }
    }

    public bool IsUsed
    {
        get { return m_isUsed; }
    }

    public PowerCardData PowerCardData
    {
        get { return m_cardData; }
    }

    public bool IsUnlocked
    {
        get { return m_isUnlocked; }
    }

    public void SetPowerCardData(PowerCardData card)
    {
        // A locked slot ignores the call entirely, so m_cardData keeps its old value until the
        // slot is unlocked.
        if (!m_isUnlocked)
            return;
        
        bool isVisible = false;
        if (card != null)
        {
            isVisible = true;

            // A negative power index shows X in place of a mana cost; the icon and frame are still
            // looked up from the index, rarity and color.
            if((int)card.m_powerIndex >= 0)
            {
                m_manaLabel.text = card.GetManaCost().ToString();
            }
            else
            {
                m_manaLabel.text = "X";
            }

            tk2dSpriteCollectionData collection;
            string name = PowerCardFactory.GetSmallIconName((int)card.m_powerIndex, card.m_rarity, out collection);
            m_powerIcon.SetSprite(collection, name);

            m_powerColor.SetSprite(PowerCardFactory.GetPowerFrameName(card.m_color, card.m_rarity));
        }

        m_cardData = card;

        m_powerColor.gameObject.SetActive(isVisible);
        m_powerIcon.gameObject.SetActive(isVisible);
        m_manaLabel.gameObject.SetActive(isVisible);
    }

    public void LockPowerSlot(int levelToUnlock)
    {
        m_isUnlocked = false;
        m_powerColor.gameObject.SetActive(false);
        m_powerIcon.gameObject.SetActive(false);
        m_manaLabel.gameObject.SetActive(false);
        m_lockedIcon.gameObject.SetActive(true);
        // Zero or more shows the level text plus the number (5 gives the level text and " 5") and
        // disables taps; exactly -1 shows the buy text and keeps the collider on so the slot can
        // be pressed; any other negative shows the locked text and disables taps.
        if (levelToUnlock >= 0)
        {
            m_lockedLabel.text = Language.Get("ui_level", "Common") + " " + levelToUnlock.ToString();
            SetEnabled(false);
        }
        else if (levelToUnlock == -1)
        {
            m_lockedLabel.text = Language.Get("ui_buy", "Common");
            SetEnabled(true);
        }
        else
        {
            m_lockedLabel.text = Language.Get("ui_locked", "Common");
            SetEnabled(false);
        }
    }

    /// <summary>
    /// Shows the card visuals even if no card data has been set yet; a later SetPowerCardData(null)
    /// hides them again.
    /// </summary>
    public void UnlockPowerSlot()
    {
        m_isUnlocked = true;
        m_powerColor.gameObject.SetActive(true);
        m_powerIcon.gameObject.SetActive(true);
        m_manaLabel.gameObject.SetActive(true);
        if (m_lockedIcon != null)
            m_lockedIcon.gameObject.SetActive(false);

        SetEnabled(true);
    }

    /// <summary>
    /// Tints every child sprite and label, including inactive ones, gray when used and white
    /// otherwise; the child lists are gathered once and reused.
    /// </summary>
    public void SetIsUsed(bool value)
    {
        m_isUsed = value;

        if(m_sprites == null)
        {
            m_sprites = gameObject.GetComponentsInChildren<tk2dBaseSprite>(true);
        }

        if(m_labels == null)
        {
            m_labels = gameObject.GetComponentsInChildren<tk2dTextMesh>(true);
        }

        Color color = Color.white;
        if(value)
        {
            color = Color.gray;
        }

        for (int i = 0; i < m_sprites.Length; ++i)
        {
            m_sprites[i].color = color;
        }

        for (int i = 0; i < m_labels.Length; ++i)
        {
            m_labels[i].color = color;
        }
    }

    public void SetIsBlocked(bool value)
    {
        m_isBlocked = value;
    }

    /// <summary>
    /// A disabled collider blocks tk2d presses and also makes IsTouchWithinCollider2D miss, since
    /// Physics2D queries skip disabled colliders.
    /// </summary>
    public void SetEnabled(bool value)
    {
        m_collider.enabled = value;
    }

    public override void ButtonDown(tk2dUIItem item)
    {
        base.ButtonDown(item);

        m_powerIcon.color = Color.gray;
        m_powerColor.color = Color.gray;

        if (m_showInfoDelay > 0f)
        {
            m_showInfoCoroutine = StartCoroutine(ShowInfoCoroutine(true, m_showInfoDelay));
        }
        else
        {
            // Not stored because with no delay the coroutine never yields, so it finishes and
            // clears the field inside StartCoroutine. Assigning the returned handle would leave a
            // stale non-null value that makes ButtonUp skip hiding the info.
            m_showInfoCoroutine = null;
            StartCoroutine(ShowInfoCoroutine(true, m_showInfoDelay));
        }

        AudioManager.Instance.PlaySoundEffect(Audio.BTN_CLICK);
        if (PowerSlotButtonDownCallback != null)
        {
            PowerSlotButtonDownCallback(this);
        }
    }
    
    public override void ButtonUp(tk2dUIItem item)
    {
        base.ButtonUp(item);

        // Used slots get the gray tint reapplied to all children instead of returning to white.
        if(!m_isUsed)
        {
            m_powerIcon.color = Color.white;
            m_powerColor.color = Color.white;
        }
        else
        {
            SetIsUsed(true);
        }

        // A still-pending delayed show is cancelled, so a quick tap never raises show-info and
        // needs no hide. Otherwise, with m_moveShowInfo false, the info is hidden here.
        if (m_showInfoCoroutine != null)
        {
            StopCoroutine(m_showInfoCoroutine);
            m_showInfoCoroutine = null;
        }
        else if (!m_moveShowInfo)
        {
            StartCoroutine(ShowInfoCoroutine(false, 0f));
        }

        if (PowerSlotButtonUpCallback != null)
        {
            PowerSlotButtonUpCallback(this);
        }
    }

    public override void ButtonRelease(tk2dUIItem item)
    {
        base.ButtonRelease(item);

        if (m_moveShowInfo)
        {
            StartCoroutine(ShowInfoCoroutine(false, 0f));
        }

        if (PowerSlotButtonReleaseCallback != null)
        {
            PowerSlotButtonReleaseCallback(this);
        }
    }

    IEnumerator ShowInfoCoroutine(bool show, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        if (PowerSlotShowInfoCallback != null)
        {
            PowerSlotShowInfoCallback(this, show);
        }

        m_showInfoCoroutine = null;
    }

    public void ManualTouchDown(Vector2 touchPos, bool activatePower)
    {
        if (IsTouchWithinCollider2D(touchPos))
        {
            m_isManualDown = true;
            ButtonDown(m_uiItem);

            // When the touch activates the power, a pending delayed show-info is cancelled so only
            // the press is reported.
            if(activatePower && m_showInfoCoroutine != null)
            {
                StopCoroutine(m_showInfoCoroutine);
                m_showInfoCoroutine = null;
            }
        }
    }

    public void ManualTouchHoldingDown(Vector2 touchPos, bool activatePower)
    {
        //If we touch slot first then drag out, treat it as Up
        if (m_isManualDown && !IsTouchWithinCollider2D(touchPos))
        {
            // Without activatePower, dragging out ends the touch fully. With it, only ButtonUp is
            // sent and m_isManualDown stays set, so each further call outside the slot sends up
            // again, and a later ManualTouchUp still sends up and release.
            if(!activatePower)
            {
                ManualTouchUp(touchPos);
            }
            else
            {
                ButtonUp(m_uiItem);
            }
        }
    }

    public void ManualTouchUp(Vector2 touchPos)
    {
        if (m_isManualDown)
        {
            ButtonUp(m_uiItem);
            ButtonRelease(m_uiItem);
            m_isManualDown = false;
        }
    }

    private bool IsTouchWithinCollider2D(Vector2 touchPos)
    {
        // A zero-direction raycast returns every collider overlapping the point, so touchPos must
        // be in world space. Other colliders at the same point do not prevent a match.
        RaycastHit2D[] hitResult = Physics2D.RaycastAll(touchPos, Vector2.zero);
        for (int i = 0; i < hitResult.Length; ++i)
        {
            if (hitResult[i].collider == m_collider)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fills the icon and mana label from a live Power, always with the common-rarity small icon;
    /// the frame, stored card and locked state are left untouched.
    /// </summary>
    public void _SetSlotIcon(Power power)
    {
        m_powerIcon.gameObject.SetActive(true);
        m_manaLabel.gameObject.SetActive(true);

        m_manaLabel.text = power.GetManaCost().ToString();
        tk2dSpriteCollectionData collection;
        string name = PowerCardFactory.GetSmallIconName(power.m_powerInfo.m_powerIndex, POWER_CARD_RARITY.COMMON, out collection);
        m_powerIcon.SetSprite(collection, name);
    }
}
