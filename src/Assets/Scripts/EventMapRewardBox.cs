/*
 * Drives a gift-box reward chest. It recolors the box, plays an opening effect, and puts the box
 * back to its closed state. Awake records the lid's resting local position, and ResetChest
 * restores it. PlayOpenChestAnimation raises the lid relative to wherever it is, so calling it
 * again before ResetChest lifts the lid further.
 */
using UnityEngine;
using DG.Tweening;

public class EventMapRewardBox : MonoBehaviour {

    public tk2dBaseSprite m_baseSprite;
    public tk2dBaseSprite m_capSprite;
    public tk2dBaseSprite m_glowSprite;
    public ParticleSystem m_glowParticle;
    public ParticleSystem m_explodeParticle;

    /// <summary>
    /// Lid position captured in Awake, used by ResetChest to undo the upward move from
    /// PlayOpenChestAnimation.
    /// </summary>
    private Vector3 m_defaultCapPos;

    private void Awake() {

        m_defaultCapPos = m_capSprite.transform.localPosition;
    }

    // COLORS
    public void SetRewardColor(POWER_CARD_COLOR color) {

        // Each listed color sets a matched pair: the "_a" sprite on the base and the "_b" sprite
        // on the cap. Any other value, such as TOTAL, leaves both sprites as they were.
        switch (color) {

            case POWER_CARD_COLOR.BLUE:
                m_baseSprite.SetSprite("xmasbox_blue_a");
                m_capSprite.SetSprite("xmasbox_blue_b");
                break;

            case POWER_CARD_COLOR.GREEN:
                m_baseSprite.SetSprite("xmasbox_green_a");
                m_capSprite.SetSprite("xmasbox_green_b");
                break;

            case POWER_CARD_COLOR.PURPLE:
                m_baseSprite.SetSprite("xmasbox_purple_a");
                m_capSprite.SetSprite("xmasbox_purple_b");
                break;

            case POWER_CARD_COLOR.RED:
                m_baseSprite.SetSprite("xmasbox_red_a");
                m_capSprite.SetSprite("xmasbox_red_b");
                break;

            case POWER_CARD_COLOR.YELLOW:
                m_baseSprite.SetSprite("xmasbox_yellow_a");
                m_capSprite.SetSprite("xmasbox_yellow_b");
                break;
        }
    }

    public void PlayOpenChestAnimation() {

        AudioManager.Instance.PlaySoundEffect(Audio.GUILD_CHEST_OPEN);

        float duration = 0.4f;

        // Move cap up.
        m_capSprite.transform.DOLocalMoveY(650f, duration).SetRelative().SetEase(Ease.OutQuad);

        // Fade in glow.
        m_glowSprite.gameObject.SetActive(true); 
        // Opacity is forced to 0 first so the glow always fades up from invisible. The 1 s fade
        // outlasts the 0.4 s lid move.
        UIUtils.SetSpriteOpacity(m_glowSprite, 0f);
        DOTweenUtils.FadeIn(m_glowSprite, 1f).SetEase(Ease.Linear);

        // Play particles.
        m_explodeParticle.gameObject.SetActive(true);
        m_explodeParticle.Play();
        m_glowParticle.gameObject.SetActive(true);
        m_glowParticle.Play();
    }

    public void ResetChest() {
        // Snaps the lid back instantly and hides the glow and both particle systems, returning the
        // chest to the state PlayOpenChestAnimation starts from.
        m_capSprite.transform.localPosition = m_defaultCapPos;
        m_glowSprite.gameObject.SetActive(false);
        m_glowParticle.Stop();
        m_glowParticle.gameObject.SetActive(false);
        m_explodeParticle.Stop();
        m_explodeParticle.gameObject.SetActive(false);
    }
}
