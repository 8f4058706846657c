using UnityEngine;
using DG.Tweening;

/*
	Details about the bar:
	The bar is composed of an icon, a stat label, and the bar itself, and a pointer.
	The default position of the pointer is at 0, with a bar length of maxLength.

 */

public class UpgradeBarUI : MonoBehaviour
{
	/// <summary>
	/// While running, the pointer sweeps from 0 to m_maxLength and back. Stopping turns its x
	/// position into a value within m_statRange.
	/// </summary>
	public tk2dBaseSprite m_baseSprite;
	public tk2dSprite m_statIcon;	// Stat Icon
	public tk2dTextMesh m_statLabel;	// Stat Label
	public tk2dTextMesh m_incrementLabel;	// Upgrade Increment (+x)

	public tk2dSprite m_pointer;	// Pointer
	public tk2dSprite m_bar;		// Bar length
	public ParticleSystem m_trailParticle;	// Trail Particle from stage gauge to storage

	public tk2dSprite m_pointerGlow;
	public ParticleSystem m_particle; // Particle when the pointer is stopped
	public ParticleColorControl m_particleColorControl;	// Particle trail control color

	private bool m_isLocked;
	private float m_time;
	private float m_duration;
	private float m_maxLength;
	private bool m_isInversed;
	private Vector2 m_statRange;
	private Vector3 m_barPos;

	private float m_lastTime;
	private Vector3 m_lastPointerPos;
	private bool m_hasLastValue;
	
	// =======================================
	// Init
	// =======================================

	void Awake()
	{
		// -1 means paused. Update only moves the pointer while m_time is in 0..1.
		m_time = -1;
	}
	
	// =======================================
	// Main Methods
	// =======================================

	void Update()
	{
		if(m_time != -1)
		{
			// Progress per frame. A duration of 2 gives one full sweep in 2 seconds; a zero
			// duration jumps straight to the end.
			m_time += Time.deltaTime/m_duration;
			if(m_time > 1)
			{
				m_time = 1;
			}

			if(!m_isInversed)
			{
				m_barPos.x = Mathf.Lerp(0, m_maxLength, m_time);
			}
			else
			{
				m_barPos.x = Mathf.Lerp(m_maxLength, 0, m_time);
			}
			m_pointer.transform.localPosition = m_barPos;

			// Reset the pointer
			if(m_time == 1)
			{
				// At each end, time restarts and the direction flips, so the pointer ping-pongs.
				m_time = 0;
				m_isInversed = !m_isInversed;
			}
		}
	}

	// Init the bar and pointer size, length, and animation duration
	public void InitUpgradeBar(float maxLength, float duration)
	{
		m_maxLength = maxLength;
		m_duration = duration;
		m_time = -1;
		m_isInversed = false;
		m_barPos = m_pointer.transform.localPosition;
	}

	// Lock this upgrade bar
	public void Lock(int levelToUnlock)
	{
		SetIsLocked(true);
		m_statLabel.text = Language.Get("ui_level_short", "Common") + " " + levelToUnlock.ToString();
	}

	// Set the stat of this upgrade bar
	public void SetStat(CardStatData stat, Vector2 statRange, bool animated = false)
	{
		SetIsLocked(false, animated);
		m_statRange = statRange;

		m_statIcon.SetSprite(CardStatData.GetSpriteName(stat.GetStatType()));
		m_statLabel.text = stat.GetTotalValue().ToString();

		m_trailParticle.Stop();
	}

	public void UnlockNewStat(CardStatData stat)
	{
		// With a zero range and the pointer hidden, the new stat is display-only.
		SetStat(stat, Vector2.zero, true);
		m_bar.gameObject.SetActive(false);
		m_pointer.gameObject.SetActive(false);
	}

	// Pauses the upgrade bar. (Action when clicked)
	public void PauseUpgradeBar(bool reset = false)
	{
		// A reset puts the pointer at 0 but keeps the current sweep direction.
		m_time = -1;
		if(reset)
		{
			Vector3 newPos = m_pointer.transform.localPosition;
			newPos.x = 0;
			m_pointer.transform.localPosition = newPos;
		}
	}

	// Sets the upgrade bar to the end. (empty/max)
	public void SetToMax()
	{
		if(m_isLocked)
		{
			return;
		}

		// Saves state so RevertToPrevious can undo this one jump; there is only one level of undo.
		m_lastTime = m_time;
		m_lastPointerPos = m_pointer.transform.localPosition;

		PauseUpgradeBar(false);
		Vector3 newPos = m_pointer.transform.localPosition;
		newPos.x = m_maxLength;
		m_pointer.transform.localPosition = newPos;

		m_hasLastValue = true;
	}
	
	public void RevertToPrevious()
	{
		// Reverting works once per SetToMax, then m_hasLastValue blocks repeats.
		if((m_isLocked)||(!m_hasLastValue))
		{
			return;
		}

		m_hasLastValue = false;
		m_time = m_lastTime;
		m_pointer.transform.localPosition = m_lastPointerPos;
	}

	// Starts the upgrade bar animation (bar moving). (Action when released)
	public void StartUpgradeBar()
	{
		if(m_isLocked)
		{
			return;
		}

		m_time = 0;
	}

	public int StopUpgradeBar()
	{
		if(m_isLocked)
		{
			return 0;
		}

		// Pause the upgrade bar based on the pointer position
		PauseUpgradeBar();

		// Calculate the stat value
		float percentage = m_pointer.transform.localPosition.x / m_maxLength;
		int totalRange = (int)(m_statRange[1] - m_statRange[0]);
		int upgradedStatValue = Mathf.RoundToInt(totalRange * percentage) + (int)m_statRange[0];

		// Set the increment label
		SetIncrementLabel(upgradedStatValue);

		// Particle trail
		SetParticleTrailColor(m_pointer.transform.localPosition.x);

		// Tween the incrementLabel scale
		m_incrementLabel.scale = Vector3.zero;
		DOTweenUtils.ScaleElastic(m_incrementLabel, m_statLabel.scale, 0.2f);

		// Pointer Glow
		m_pointerGlow.gameObject.SetActive(true);

		float duration = 0.22f;
		Vector3 glowScale = Vector3.one;
		glowScale.y = 6.0f;
		DOTween.To(() => m_pointerGlow.scale, x => m_pointerGlow.scale = x, glowScale, duration);

		// The glow fades after half the scale-up, then OnPointerGlowEnded resets it for reuse.
		DOTweenUtils.FadeOut(m_pointerGlow, 0.3f, false, 0, Ease.OutQuad).SetDelay(duration * 0.5f).SetEase(Ease.Linear).OnComplete(() => { OnPointerGlowEnded(); });

		// Playparticle
		m_particle.Play();

		return upgradedStatValue;
	}

	/// <summary>
	/// Shows the trail particle.
	/// </summary>
	/// <returns>The trail particle.</returns>
	/// <param name="target">Target.</param>
	public float ShowTrailParticle(Vector3 target)
	{
		float duration = 0.35f;

		// Only x and y follow the pointer and target; z keeps the particle's own depth.
		Vector3 newPos = m_trailParticle.transform.position;
		newPos.x = m_pointer.transform.position.x;
		newPos.y = m_pointer.transform.position.y;
		m_trailParticle.transform.position = newPos;
		
		newPos.x = target.x;
		newPos.y = target.y;
		m_trailParticle.Play();
		
		m_trailParticle.transform.DOMove(newPos, duration).OnComplete(() => { OnTrailParticleEnded(); });
		
		// Returned so callers can wait for the trail to arrive.
		return duration;
	}

	// =======================================
	// Helper
	// =======================================

	private void SetIncrementLabel(int value)
	{
		m_incrementLabel.gameObject.SetActive(true);
		m_incrementLabel.text = "+" + value.ToString();
	}

	/// <summary>
	/// Sets the this bar is locked.
	/// </summary>
	/// <param name="value">If set to <c>true</c> value.</param>
	private void SetIsLocked(bool value, bool animated = false)
	{
		Color fadeColor = m_baseSprite.color;
		if(value)
		{
			fadeColor.a = 0.3f;
			m_statIcon.SetSprite("icon_unknown");
		}
		else
		{
			fadeColor.a = 1.0f;
		}

		if(animated)
		{
			DOTweenUtils.FadeColor(m_baseSprite, m_baseSprite.color, fadeColor, 0.3f).SetEase(Ease.Linear);
		}
		else
		{
			UIUtils.SetSpriteOpacity(m_baseSprite, fadeColor.a);
		}

		m_isLocked = value;
		m_bar.gameObject.SetActive(!value);
		m_pointer.gameObject.SetActive(!value);
		m_incrementLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the trail of the particle based on position(color)
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	private void SetParticleTrailColor(float x)
	{
		// The thresholds are fixed local x values, independent of m_maxLength. A negative x leaves
		// the color unchanged.
		if(x >= 0 && x <= 70)
		{
			// red
			Color newStartColor = new Color(0.84f, 0.13f, 0f, 1f);
			m_particleColorControl.SetStartColor(newStartColor);
		}
		else if(x > 70 && x <= 215)
		{
			// yellow
			Color newStartColor = new Color(0.92f, 0.91f, 0.13f, 1f);
			m_particleColorControl.SetStartColor(newStartColor);
		}
		else if(x > 215)
		{
			// green
			Color newStartColor = new Color(0.24f, 0.83f, 0.13f, 1f);
			m_particleColorControl.SetStartColor(newStartColor);
		}
	}

	/// <summary>
	/// Raises the pointer glow end event.
	/// </summary>
	private void OnPointerGlowEnded()
	{
		m_pointerGlow.color = Color.white;
		m_pointerGlow.scale = Vector3.one;
		m_pointerGlow.gameObject.SetActive(false);

		m_particle.Stop();
	}

	/// <summary>
	/// Raises the trail particle end event.
	/// </summary>
	private void OnTrailParticleEnded()
	{
		m_trailParticle.Stop();
	}
}
