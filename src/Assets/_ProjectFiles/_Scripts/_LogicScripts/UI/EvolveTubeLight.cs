/*
 * Fades a row of light sprites in or out, either together or one after another. When animated,
 * ShowLights plays a rising step sound as each light except the last starts. When the last light
 * finishes, it raises EvolveTubeLightShownCallback.
 */
using UnityEngine;
using DG.Tweening;

public class EvolveTubeLight : MonoBehaviour 
{
	public tk2dBaseSprite[] m_lights;
	
	public float m_eachLightDelay = 0.05f;
	public float m_eachLightDuration = 0.1f;
	
	public delegate void EvolveTubeLightDelegate();
	public event EvolveTubeLightDelegate EvolveTubeLightShownCallback;
	
	private Audio m_lightAudio;
	
	/// <summary>
	/// Each animated fade lasts m_eachLightDuration. With hasDelay, each light starts
	/// m_eachLightDelay after the one before it. With the defaults, the third light starts at 0.1
	/// and ends at 0.2.
	/// </summary>
	public void HideLights(bool animated, bool hasDelay)
	{
		float delay = 0f;
		
		for(int i=0; i<m_lights.Length; ++i)
		{
			tk2dBaseSprite light = m_lights[i];
			
			if(animated)
			{
				Color color = light.color;
				color.a = 0f;
				DOTween.To( ()=> light.color, x=> light.color = x, color, m_eachLightDuration)
						.SetDelay(delay)
						.SetEase(Ease.Linear);
				
				if(hasDelay)
					delay += m_eachLightDelay;
			}
			else
			{
				Color color = light.color;
				color.a = 0f;
				light.color = color;
			}
		}
	}
	
	public void ShowLights(bool animated, bool hasDelay)
	{
		float delay = 0f;
		// Reset on every show so the sounds start again from the first step.
		m_lightAudio = Audio.EVOLVE_STEP_1;
		
		for(int i=0; i<m_lights.Length; ++i)
		{
			tk2dBaseSprite light = m_lights[i];
			
			if(animated)
			{
				Color color = light.color;
				color.a = 0f;
				light.color = color;		//reset
				
				color.a = 1f;
				Tweener tweener = DOTween.To( ()=> light.color, x=> light.color = x, color, m_eachLightDuration)
						.SetDelay(delay)
						.SetEase(Ease.Linear);
				
				if(hasDelay)
				{
					delay += m_eachLightDelay;
				}
				
				// The last light gets the completion hook instead of a sound; every other light
				// plays one sound when its tween starts.
				if(i == m_lights.Length - 1)
				{
					tweener.OnComplete(()=>
					{
						LightsDidCompleted();
					});
				}
				else
				{
					tweener.OnStart(()=>
					{
						LightIsAboutToShow();
					});
				}
			}
			else
			{
				// Without animation the lights switch at once, and no sound or callback fires.
				Color color = light.color;
				color.a = 1f;
				light.color = color;
			}
		}
	}
	
	private void LightIsAboutToShow()
	{
		// Plays the current step and then advances it with ++, so the step values must be
		// consecutive enum values. Past step 7 it only logs a warning.
		if(m_lightAudio <= Audio.EVOLVE_STEP_7)
			AudioManager.Instance.PlaySoundEffect(m_lightAudio++);
		else
			Debug.LogWarning("Wrong Audio during evolve light!");
	}
	
	private void LightsDidCompleted()
	{
		if (EvolveTubeLightShownCallback != null)
		{
			EvolveTubeLightShownCallback();
		}
	}
}
