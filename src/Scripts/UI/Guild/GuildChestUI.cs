/*
 * Displays a guild chest. Type and level select the sprites, name, level text and experience bar.
 * PlayOpenChestAnimation lifts the cap, fades in a glow and plays particles. ResetChest moves the
 * cap back to the position captured in Awake and hides the glow and the looping particle.
 */
using UnityEngine;
using DG.Tweening;

public class GuildChestUI : MonoBehaviour {

    public tk2dBaseSprite m_chestSprite;
    public tk2dBaseSprite m_capSprite;
    public tk2dBaseSprite m_glowSprite;
    public ParticleSystem m_explodeParticle;
    public ParticleSystem m_particle;
    public tk2dTextMesh m_titleLabel;
    public tk2dTextMesh m_levelLabel;
    public tk2dClippedSprite m_expBar;
    public tk2dTextMesh m_expLabel;

    public int ChestLevel { get { return m_chestLevel; } }
    public GUILD_CHEST_TYPE ChestType { get { return m_chestType; } }

    /// <summary>
    /// Captured once in Awake. The cap lift is relative, so without ResetChest repeated opens would
    /// keep raising it.
    /// </summary>
    Vector3 m_defaultCapPos;
    GUILD_CHEST_TYPE m_chestType;
    int m_chestLevel;

    void Awake()
    {
        m_defaultCapPos = m_capSprite.transform.localPosition;
    }

    public void SetChestUI(GUILD_CHEST_TYPE chestType, int level, int currExp)
    {
        m_chestType = chestType;
        m_chestLevel = level;

        string spriteCloseName;
        string spriteOpenName;
        GuildManager.Instance.GetChestSpriteNames(chestType, out spriteCloseName, out spriteOpenName);

        m_chestSprite.SetSprite(spriteCloseName);
        // The cap uses the "open" sprite name, and the body uses the closed one.
        m_capSprite.SetSprite(spriteOpenName);
        m_titleLabel.text = GuildManager.Instance.GetChestName(chestType);
        m_levelLabel.text = Language.Get("ui_level_short") + ". " + level;

        // A requirement of 0 or less is treated as max level, giving a full bar and the localized
        // max label.
        int requirement = GuildManager.Instance.GetChestRequirement(level);
        if (requirement > 0)
        {
            // The float cast avoids integer division. For example, 30 of 120 gives a bar width of
            // 0.25 and the text "30/120".
            float clippedValue = (currExp)/(float)requirement;
            UIUtils.SetClippedWidth(m_expBar, clippedValue);
            m_expLabel.text = currExp + "/" + requirement;
        }
        else
        {
            UIUtils.SetClippedWidth(m_expBar, 1f);
            m_expLabel.text = Language.Get("ui_max");
        }
    }

    public void PlayOpenChestAnimation()
    {
        AudioManager.Instance.PlaySoundEffect(Audio.GUILD_CHEST_OPEN);

        // Move up cap 
        m_capSprite.transform.DOLocalMoveY(500f, 0.4f).SetEase(Ease.OutQuad).SetRelative();

        // Play glow sprite and particle explosion
        m_glowSprite.gameObject.SetActive(true);
        // Opacity is zeroed first so the fade always starts from invisible.
        UIUtils.SetSpriteOpacity(m_glowSprite, 0f);
        DOTweenUtils.FadeIn(m_glowSprite, 1f, false, 1f).SetEase(Ease.Linear);

        m_explodeParticle.gameObject.SetActive(true);
        m_explodeParticle.Play();

        m_particle.gameObject.SetActive(true);
        m_particle.Play();
    }

    public void ResetChest()
    {
        m_capSprite.transform.localPosition = m_defaultCapPos;
        m_glowSprite.gameObject.SetActive(false);
        m_particle.gameObject.SetActive(false);
        m_particle.Stop();
    }
}
