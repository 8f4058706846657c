/// <summary>
/// Color planet.
/// </summary>

using UnityEngine;

/// <summary>
/// Map planet that is shown only once the colour planet is unlocked; its lit or dimmed look is set
/// separately.
/// </summary>
public class ColorPlanet : MonoBehaviour 
{
    public tk2dBaseSprite m_sprite;

    // **************************************************
    //  Initialisation
    // **************************************************
    public void Start()
    {
        // The unlock is read only once, at Start. The object is not re-checked if the unlock
        // changes later.
        bool isUnlocked = ParseManager.Instance.IsColorPlanetUnlocked();
        gameObject.SetActive(isUnlocked);
    }

    /// <summary>
    /// Swaps between the lit and off sprite without changing whether the object is active.
    /// </summary>
    public void SetIsColorPlanetUnlocked(bool value)
    {
        if (value)
        {
            m_sprite.SetSprite("color_planet");
        }
        else
        {
            m_sprite.SetSprite("color_planet_off");
        }
    }
}
