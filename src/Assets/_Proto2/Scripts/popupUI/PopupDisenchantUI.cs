/*
 * Runs the popup that breaks one power card into sparks of its color and adds them to the
 * inventory display. SetTargetCard must run before confirming: it stores the card and an equip
 * slot, and fills the preview, the spark icon and the spark count. On the first confirm,
 * ConfirmCoroutine changes player data, saves it and waits for the result; on success it clears
 * the target and starts PlayDisenchantAnimation. A later confirm, with no target left, hides the
 * popup. While the animation runs, m_animating makes confirm and cancel do nothing.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class PopupDisenchantUI : PopupUIBase
{
    public PowerCard m_previewCard;
    public DisenchantInventoryUI m_inventoryUI;
    public tk2dSprite m_sparkIcon;
    public tk2dTextMesh m_sparkLabel;
    public ParticleSystem m_vortexParticle;
    public ParticleSystem m_explosionParticle;
    public ParticleSystem m_sparkParticle;
    public ParticleColorControl m_sparkParticleControl;
    public tk2dTextMesh m_buttonLabel;
    public tk2dSprite m_sparkEftSprite;

    private PowerCardData m_targetCardData;
    /// <summary>
    /// Resting local y of the inventory panel, read once in Awake, and used as the end point of the
    /// slide-in tween in PopupDidShown.
    /// </summary>
    private float m_defaultInventoryPosY;
    /// <summary>
    /// A negative value means ConfirmCoroutine does not clear a slot on UserPlayer.
    /// </summary>
    private int m_equipSlot;
    /// <summary>
    /// True from the start to the end of PlayDisenchantAnimation.
    /// </summary>
    private bool m_animating;
    /// <summary>
    /// Passed as the overshoot amount of the OutBack ease used for the spark's flight to the
    /// inventory.
    /// </summary>
    public float m_overshoot = 0.01f;

    protected override void Awake()
    {
        base.Awake();
        // Read here, before any show moves the panel to y 700, so the stored value is the layout
        // position.
        m_defaultInventoryPosY = m_inventoryUI.transform.localPosition.y;
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();
        m_previewCard.transform.localScale = Vector3.one;
        m_inventoryUI.gameObject.SetActive(false);
        // Called with false here and with true once the flying spark lands, so the counts only
        // change in step with the animation.
        m_inventoryUI.UpdateCountLabels(false);
        m_sparkParticle.gameObject.SetActive(false);
        m_sparkEftSprite.gameObject.SetActive(false);
        m_vortexParticle.gameObject.SetActive(false);
        m_explosionParticle.gameObject.SetActive(false);
    }

    public override void PopupDidShown()
    {
        base.PopupDidShown();
        m_inventoryUI.gameObject.SetActive(true);
        Vector3 newPos = m_inventoryUI.transform.localPosition;
        // The panel is placed at local y 700 and then tweens back to its stored y over 0.3
        // seconds.
        newPos.y = 700;
        m_inventoryUI.transform.localPosition = newPos;
        m_inventoryUI.transform.DOLocalMoveY(m_defaultInventoryPosY, 0.3f);
    }

    public void SetTargetCard(PowerCardData card, int equipSlot)
    {
        m_targetCardData = card;
        m_equipSlot = equipSlot;
        m_previewCard.SetPowerCardData(card);
        m_sparkIcon.SetSprite(TileSmallSpark.GetSpriteName(card.m_color));
        // Same call and arguments as in ConfirmCoroutine, so the count shown equals the sparks
        // that are granted.
        m_sparkLabel.text = "x " + PowerCardFactory.GetDisenchantCount(m_targetCardData.m_rarity,
            (int)m_targetCardData.m_level, PowerCardFactory.IsVoidCard(m_targetCardData));

        // Copies the sprite id that was just set on the icon, so the flying effect shows the same
        // spark.
        m_sparkEftSprite.SetSprite(m_sparkIcon.spriteId);
        m_sparkParticleControl.SetStartColor(GetParticleColor(card.m_color));

        m_buttonLabel.text = Language.Get("ui_confirm", "Common");
    }

    public int EquipSlotIndex { get { return m_equipSlot; } }

    /// <summary>
    /// Each of the five colors maps to a fixed RGBA value; any other value falls through to white.
    /// </summary>
    private Color GetParticleColor(POWER_CARD_COLOR color)
    {
        switch (color)
        {
            case POWER_CARD_COLOR.BLUE:
                Color blue = new Color(0f, 0.18f, 0.86f, 1f);
                return blue;
            case POWER_CARD_COLOR.GREEN:
                Color green = new Color(0.02f, 0.78f, 0f, 1f);
                return green;
            case POWER_CARD_COLOR.PURPLE:
                Color purple = new Color(0.68f, 0.08f, 1f, 1f);
                return purple;
            case POWER_CARD_COLOR.RED:
                Color red = new Color(0.86f, 0.09f, 0f, 1f);
                return red;
            case POWER_CARD_COLOR.YELLOW:
                Color yellow = new Color(1f, 0.63f, 0.08f, 1f);
                return yellow;
        }
        return Color.white;
    }

    // Override
    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        // During the animation the click is dropped before the base handler runs.
        if (m_animating) { return; }
        base.ConfirmButtonClicked(item);
        // After a successful disenchant the target is null, so this press, now labeled done,
        // closes the popup.
        if (m_targetCardData != null)
        {
            StartCoroutine(ConfirmCoroutine());
        }
        else
        {
            m_manager.HidePopup(true, true);
        }
    }

    // Override
    public override void CancelButtonClicked(tk2dUIItem item)
    {
        if (m_animating) { return; }
        base.CancelButtonClicked(item);
    }

    /// <summary>
    /// Timeline: 1 second of vortex and charging loop, then the card shrinks to zero over
    /// BTN_SCALE_DURATION with the explosion at its halfway point, then the spark flies for 1
    /// second. The total is 2 seconds plus BTN_SCALE_DURATION.
    /// </summary>
    private IEnumerator PlayDisenchantAnimation()
    {
        m_animating = true;

        m_vortexParticle.gameObject.SetActive(true);
        m_vortexParticle.Play();
        AudioManager.Instance.PlayLoopSound(LoopAudio.CARD_DISENCHANT_CHARGING, 1f);

        yield return new WaitForSeconds(1f);

        float duration = BTN_SCALE_DURATION;
        m_previewCard.transform.DOScale(Vector3.zero, duration);
        yield return new WaitForSeconds(duration * 0.5f);

        m_explosionParticle.gameObject.SetActive(true);
        m_explosionParticle.Play();
        m_vortexParticle.Stop();
        AudioManager.Instance.StopLoopSound(LoopAudio.CARD_DISENCHANT_CHARGING, 0f);
        AudioManager.Instance.PlaySoundEffect(Audio.CARD_DISENCHANT_BREAK, 1f);
        yield return new WaitForSeconds(duration * 0.5f);

        float flyDuration = 1f;
        m_sparkEftSprite.gameObject.SetActive(true);
        m_sparkEftSprite.transform.localPosition = Vector3.zero;

        // The target depends on the preview card's color, which SetTargetCard set from the target
        // card.
        Vector3 targetPos = m_inventoryUI.GetSparkInventoryPos(m_previewCard.PowerColor);
        m_sparkEftSprite.transform.DOMove(targetPos, flyDuration).SetEase(Ease.OutBack, m_overshoot);

        m_sparkParticle.gameObject.SetActive(true);
        // Parenting the particle to the flying sprite makes it follow the sprite.
        m_sparkParticle.transform.parent = m_sparkEftSprite.transform;
        m_sparkParticle.transform.localPosition = Vector3.zero;
        m_sparkParticle.Play();

        yield return new WaitForSeconds(flyDuration);
        m_sparkEftSprite.gameObject.SetActive(false);
        // Re-parented to the popup so it is not left under the sprite that was just hidden.
        m_sparkParticle.transform.parent = this.transform;
        m_sparkParticle.Stop();
        m_inventoryUI.UpdateCountLabels(true);

        AudioManager.Instance.PlaySoundEffect(Audio.CARD_DISENCHANT, 1f);

        m_animating = false;
    }

    /// <summary>
    /// The progress UI stays up while the local data changes are made and the save runs. The
    /// animation starts only if the save succeeds.
    /// </summary>
    private IEnumerator ConfirmCoroutine()
    {
        m_manager.ShowProgressUI();
        int sparks = PowerCardFactory.GetDisenchantCount(m_targetCardData.m_rarity,
            (int)m_targetCardData.m_level, PowerCardFactory.IsVoidCard(m_targetCardData));

        ParseManager parseInst = ParseManager.Instance;
        parseInst.SetSmallColorSparks(sparks, m_targetCardData.m_color, true);

        // Remove card from all equip pages
        for (int j = 0; j < parseInst.GetPowerPageCount(); j++)
        {
            // Cards are matched by m_collectedIndex, not by reference, so every entry on every
            // page that has the same card is cleared. A page is written back only if something on
            // it changed.
            PowerCardData[] currentEquipArray = parseInst.GetEquippedPowers(j);
            bool isEquipped = false;
            for (int i = 0; i < currentEquipArray.Length; i++)
            {
                if (currentEquipArray[i] != null
                    && currentEquipArray[i].m_collectedIndex == m_targetCardData.m_collectedIndex)
                {
                    isEquipped = true;
                    currentEquipArray[i] = null;
                }
            }
            if (isEquipped)
            {
                parseInst.SetEquippedPowers(currentEquipArray, j);
            }
        }

        // This clears the slot given to SetTargetCard on UserPlayer, in addition to the equip
        // pages.
        if (m_equipSlot >= 0)
        {
            Singleton<UserPlayer>.Instance.SetEquippedPower(null, m_equipSlot);
        }

        parseInst.RemoveCardFromInventory(m_targetCardData);

        Singleton<SessionManager>.Instance.AddCardDisenchant();

        if (GuildManager.Instance.IsUserAssignedGuildCard(m_targetCardData))
        {
            GuildManager.Instance.RemoveAssignedGuildCard(m_targetCardData);
        }

        ParseResult parseResult = new ParseResult();
        // SaveUser runs as its own coroutine, and the loop below checks IsCompleted once per
        // frame.
        StartCoroutine(parseInst.SaveUser(parseResult));

        while (!parseResult.IsCompleted)
        {
            yield return null;
        }

        m_manager.HideProgressUI();

        if (parseResult.Success)
        {
            // Clearing the target makes the next confirm close the popup instead of disenchanting
            // again.
            m_targetCardData = null;
            m_buttonLabel.text = Language.Get("ui_done", "Common");
            m_manager.NotifyPopupUIUpdate(this);

            StartCoroutine(PlayDisenchantAnimation());
        }
    }
}
