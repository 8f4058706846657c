/*
 * Sets the material of one TrailRenderer according to an alien power type, and offers reset, clear
 * and sorting-order helpers. SetTrail maps six power types to the default material and five others
 * to one colored material each. Any type not listed leaves the current material in place and logs
 * an error.
 */
using UnityEngine;

public class AlienTrailEffect : MonoBehaviour
{
    //1 Default material for non power aliens
    public Material m_defaultTrailMat;

    //2 Material for 4 power aliens
    public Material m_blueTrailMat;
    public Material m_greyTrailMat;
    public Material m_orangeTrailMat;
    public Material m_purpleTrailMat;

    //3 Material for strong alien
    public Material m_greenTrailMat;

    public TrailRenderer m_renderer;

    /// <summary>
    /// Puts back the default material but keeps the trail's existing points.
    /// </summary>
    public void ResetTrail()
    {
        this.m_renderer.material = this.m_defaultTrailMat;
    }

    /// <summary>
    /// Removes the trail's current points, so the trail starts fresh from the renderer's next
    /// position.
    /// </summary>
    public void ClearTrail()
    {
        this.m_renderer.Clear();
    }

    public void SetSortingOrder(int order)
    {
        this.m_renderer.sortingOrder = order;
    }

    public void SetTrail(ALIEN_POWER_TYPE type)
    {
        // Stays null for any power type without a case below.
        Material trailMaterial = null;
        switch (type)
        {
            case ALIEN_POWER_TYPE.DOUBLE_DAMAGE:
            case ALIEN_POWER_TYPE.BLADE:
            case ALIEN_POWER_TYPE.BOMB:
            case ALIEN_POWER_TYPE.HEAL:
            case ALIEN_POWER_TYPE.HULK:
            case ALIEN_POWER_TYPE.LIFE_STEAL:
                trailMaterial = this.m_defaultTrailMat;
                break;
            // BOLT uses the green material.
            case ALIEN_POWER_TYPE.BOLT:
                trailMaterial = this.m_greenTrailMat;
                break;
            case ALIEN_POWER_TYPE.BOMB_ASSAULT:
                trailMaterial = this.m_orangeTrailMat;
                break;
            case ALIEN_POWER_TYPE.COLLECTOR:
                trailMaterial = this.m_purpleTrailMat;
                break;
            case ALIEN_POWER_TYPE.FROZEN:
                trailMaterial = this.m_blueTrailMat;
                break;
            case ALIEN_POWER_TYPE.GHOST:
                trailMaterial = this.m_greyTrailMat;
                break;
        }

        // Also false when the chosen inspector field is unassigned; in both cases the renderer
        // keeps its previous material.
        if (trailMaterial != null)
        {
            this.m_renderer.material = trailMaterial;
        }
        else
        {
            Debug.LogError("Alien trail material cannot be NULL!");
        }
    }
}
