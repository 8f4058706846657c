/// <summary>
/// Daily planet.
/// </summary>

using UnityEngine;

/// <summary>
/// Chooses the daily planet's look from a tutorial flag and the daily event level.
/// </summary>
public class DailyPlanet : MonoBehaviour 
{
    public tk2dBaseSprite m_sprite;
    public tk2dSpriteAnimator m_animator;
    public string m_unlockKey;

    // **************************************************
    //  Initialisation
    // **************************************************
    public void Start()
    {
        // m_unlockKey names the tutorial completion flag that gates the level-based looks.
        bool isUnlocked = ParseManager.Instance.IsTutorialCompleted(m_unlockKey);

        if (isUnlocked)
        {
			// Level 0 shows sprite "daily_planet_b" and level 1 plays the animator with the sprite
			// unchanged. Any other level, or a locked planet, shows "daily_planet_a".
			int status = ParseManager.Instance.GetDailyEventLevel();

			if (status == 0)
			{
                m_sprite.SetSprite("daily_planet_b");
			}
			else if (status == 1)
			{
                m_animator.Play();
			}
			else
			{
				m_sprite.SetSprite("daily_planet_a");
			}
        }
        else
        {
			m_sprite.SetSprite("daily_planet_a");
        }
    }
}
