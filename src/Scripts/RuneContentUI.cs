/// <summary>
/// Rune content UI.
/// </summary>

using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shows one rune's icon and up to m_statIcons.Length stat rows, and plays a short
/// scale-and-particle pop on the icon.
/// </summary>
public class RuneContentUI : MonoBehaviour 
{
    public tk2dBaseSprite m_runeIcon;
    public tk2dBaseSprite[] m_statIcons;
    public tk2dTextMesh[] m_statLabels;
    public ParticleSystem m_runeParticle;

    /// <summary>
    /// Holds the last value passed to SetRuneData, including null.
    /// </summary>
    private RuneData m_runeData;
    public RuneData RuneData { get { return m_runeData; } }

    // **************************************************
    //  Initialisation
    // **************************************************
    void Awake()
    {

    }

    // **************************************************
    //  Rune Icon Animation
    // **************************************************
    public void ResetRuneIcon()
    {
        // Undoes PlayRuneIconAnimation: it stops and hides the particle and restores full icon
        // opacity. It does not reset the scale.
        m_runeParticle.Stop();
        m_runeParticle.gameObject.SetActive(false);
        UIUtils.SetSpriteOpacity(m_runeIcon, 1f);
    }

    public void PlayRuneIconAnimation()
    {
        m_runeParticle.gameObject.SetActive(true);
        m_runeParticle.Play();
        // The icon snaps to 0.9 scale, then tweens back to 1 over 0.2 s with an OutBack overshoot,
        // which gives the pop.
        UIUtils.SetSpriteScale(m_runeIcon, 0.9f);
        DOTweenUtils.ScaleTo(m_runeIcon, 1f, 0.2f).SetEase(Ease.OutBack, 30f);
    }

    // **************************************************
    //  Set Rune Data
    // **************************************************
    public void SetRuneData(RuneData data, PowerCardData card)
    {
        // The value is stored before the null check, so RuneData reports null when the slot is
        // cleared.
        m_runeData = data;

        if (data != null)
        {
            m_runeIcon.gameObject.SetActive(true);
            m_runeIcon.SetSprite(data.GetIconName());

            // Row i is filled only while i is below the rune's stat count. m_statLabels and
            // data.m_valueList are read with the same index, so they must be at least as long as
            // the rows used.
            for (int i = 0; i < m_statIcons.Length; ++i)
            {
                if (i < data.m_statList.Count)
                {
                    m_statIcons[i].gameObject.SetActive(true);
                    m_statIcons[i].SetSprite(CardStatData.GetSpriteName(data.m_statList[i]));
                    // The value is always shown as a percentage, e.g. 10 becomes "10%".
                    m_statLabels[i].text = string.Format("{0}%", data.m_valueList[i]);

                    // Red marks a rune stat that the card does not have. card must be non-null
                    // whenever data is non-null.
                    if (card.HasCardStatType(data.m_statList[i]))
                    {
                        m_statLabels[i].color = Color.white; 
                    }
                    else
                    {
						m_statLabels[i].color = Color.red;
                    }
                }
                else
                {
                    // Unused rows deactivate only their icon. This method does not touch their
                    // labels.
                    m_statIcons[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            m_runeIcon.gameObject.SetActive(false);

            for (int i = 0; i < m_statIcons.Length; ++i)
            {
                m_statIcons[i].gameObject.SetActive(false);
            }
        }
    }
}
