/*
 * Recolors every particle system under this object while keeping each system's own start alpha.
 */
using UnityEngine;

public class ParticleColorControl : MonoBehaviour
{
    private ParticleSystem[] m_particles;

    private void Awake()
    {
        // Collected once in Awake, so SetStartColor called before Awake would find no array.
        m_particles = GetComponentsInChildren<ParticleSystem>();
    }

    public void SetStartColor(Color col)
    {
        for (int i = 0; i < m_particles.Length; ++i)
        {
            var main = m_particles[i].main;
            // Only RGB come from col; the alpha of each system's current start color is kept.
            Color tempCol = new Color(col.r, col.g, col.b, main.startColor.color.a);
            main.startColor = tempCol;
        }
    }
}
