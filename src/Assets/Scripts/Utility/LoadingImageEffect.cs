/*
 * Each frame, the fade level moves toward its target in unscaled time, so a fade keeps running
 * while the time scale is zero. OverlayColor scales the colour's alpha by that level.
 */
using UnityEngine;

// Camera overlay that fades the view to the loading colour and back.
public class LoadingImageEffect : MonoBehaviour
{
	public Color m_overlayColor = Color.black;

	private float m_intensity;
	private float m_targetIntensity;
	private float m_fadeSpeed;

	public float Intensity
	{
		get { return m_intensity; }
	}

	public Color OverlayColor
	{
		get { return new Color(m_overlayColor.r, m_overlayColor.g, m_overlayColor.b, m_overlayColor.a * m_intensity); }
	}

	public void ShowLoadingEffectOn(float duration)
	{
		StartFade(1f, duration);
	}

	public void HideLoadingEffect(float duration)
	{
		StartFade(0f, duration);
	}

	private void StartFade(float target, float duration)
	{
		m_targetIntensity = target;
		if (duration <= 0f)
		{
			m_intensity = target;
			m_fadeSpeed = 0f;
		}
		else
		{
			// The speed covers a full sweep from 0 to 1 per duration, so a partial fade is
			// shorter: going from 0.5 to 1 with a duration of 1 takes half a second.
			m_fadeSpeed = 1f / duration;
		}
	}

	void Update()
	{
		if (m_intensity != m_targetIntensity)
		{
			m_intensity = Mathf.MoveTowards(m_intensity, m_targetIntensity, m_fadeSpeed * Time.unscaledDeltaTime);
		}
	}
}
