/*
 * Controls animated wing sprites and their matching particle systems. InitSuitEffect starts every
 * wing and marks each one available. Show and hide fade all wings over 0.3 s. DestroyRandomSuit
 * deactivates one available wing and plays the particle system at the same index. InitSuitEffect
 * must run before DestroyRandomSuit, because it allocates the availability array that the random
 * pick reads.
 */
using UnityEngine;

public class AlienSuitEffect : MonoBehaviour
{
    public tk2dSpriteAnimator[] m_wings;

    public ParticleSystem[] m_particles;

    private bool[] m_availableWings;

    public void InitSuitEffect()
    {
        this.m_availableWings = new bool[this.m_wings.Length];

        for (int i = 0; i < this.m_availableWings.Length; ++i)
        {
            this.m_wings[i].Play();

            this.m_availableWings[i] = true;
        }
    }

    public void ShowSuitEffect()
    {
        for (int i = 0; i < this.m_wings.Length; ++i)
        {
            DOTweenUtils.FadeIn(this.m_wings[i].Sprite, 0.3f);
        }
    }

    public void HideSuitEffect()
    {
        for (int i = 0; i < this.m_wings.Length; ++i)
        {
            DOTweenUtils.FadeOut(this.m_wings[i].Sprite, 0.3f);
        }
    }

    public void DestroyRandomSuit()
    {
        int destroyIndex = this.GetRandomWingIndex();
        this.m_wings[destroyIndex].gameObject.SetActive(false);
        // m_particles has to line up index for index with m_wings, because the same index selects
        // both.
        this.m_particles[destroyIndex].gameObject.SetActive(true);
        this.m_particles[destroyIndex].Play();
        this.m_availableWings[destroyIndex] = false;
    }

    public void SetSuitSortingOrder(int value)
    {
        for (int i = 0; i < this.m_wings.Length; ++i)
        {
            this.m_wings[i].Sprite.SortingOrder = value;
        }
    }

    /// <summary>
    /// Chooses only between indices 0 and 1. If both are available, the int Range picks 0 or 1,
    /// because its upper bound 2 is excluded. If only 0 is available it returns 0, and it returns 1
    /// in every other case.
    /// </summary>
    private int GetRandomWingIndex()
    {
        if (this.m_availableWings[0] && this.m_availableWings[1])
        {
            return UnityEngine.Random.Range(0, 2);
        }
        else if (this.m_availableWings[0])
        {
            return 0;
        }
        else
        {
            return 1;
        }
    }
}
