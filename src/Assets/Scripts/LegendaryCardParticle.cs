/*
 * Plays an ember effect for every card reveal and, for legendary cards, a size burst on each
 * particle system plus a sound. Awake stores the first system's start size multiplier as the size
 * every burst settles back to.
 */
using DG.Tweening;
using UnityEngine;

public class LegendaryCardParticle : MonoBehaviour
{
    public ParticleSystem[] m_particles;
    public ParticleSystem m_emberParticle;

    private float m_defaultSize;

    public float m_burstSize = 600f;
    public float m_burstDuration = 0.1f;

    void Awake()
    {
        // Only element 0 is read, so all systems return to this one size.
        m_defaultSize = m_particles[0].main.startSizeMultiplier;
    }

    public void SetSortingLayer(string sortingLayer)
    {
        ParticleSystemRenderer[] renders = GetComponentsInChildren<ParticleSystemRenderer>();
        for (int i = 0; i < renders.Length; ++i)
        {
            renders[i].sortingLayerName = sortingLayer;
        }
    }

    public void ShowEffect(bool isLegendary)
    {
        m_emberParticle.Play();

        if (isLegendary)
        {
            for (int i = 0; i < m_particles.Length; ++i)
            {
                ParticleSystem particle = m_particles[i];
                var main = particle.main;
                // Start size is zeroed so the growth tween begins from nothing.
                main.startSize = 0f;

                // The first tween grows to m_burstSize over m_burstDuration. The second, delayed
                // by that duration, shrinks back over twice as long. With the defaults that is 0.1
                // s up and 0.2 s down.
                DOTween.To(() => main.startSizeMultiplier,
                           x => main.startSizeMultiplier = x,
                           m_burstSize,
                           m_burstDuration);
                DOTween.To(() => main.startSizeMultiplier,
                           x => main.startSizeMultiplier = x,
                           m_defaultSize,
                           m_burstDuration*2).SetDelay(m_burstDuration);

                // Passing true also plays child systems.
                particle.Play(true);
            }
            AudioManager.Instance.PlaySoundEffect(Audio.CARD_LEGENDARY_REVEAL, 1f);
        }
    }

    public void StopEffect()
    {
        for (int i =0 ; i < m_particles.Length; ++i)
        {
            m_particles[i].Stop(true);
        }
        m_emberParticle.Stop();
    }
}
