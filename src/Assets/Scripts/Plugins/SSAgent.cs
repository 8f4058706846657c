/*
 * Starts the Supersonic ads SDK once on the shared Plugins object and wraps its rewarded video and
 * interstitial calls.
 */
using System;
using UnityEngine;
using Supersonic;

public class SSAgent : MonoBehaviour
{
	private const string APP_KEY = "SUPERSONIC_APP_KEY_PLACEHOLDER";

	protected static SSAgent m_instance;

	public static SSAgent Instance
	{
		get
		{
			if (m_instance == null)
			{
				createInstanceIfNeeded();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// This is public so the SDK can be started early; later calls do nothing once the instance
	/// exists.
	/// </summary>
	public static void createInstanceIfNeeded()
	{
		if (m_instance == null)
		{
			GameObject go = GameObject.Find("Plugins");
			if (go == null)
			{
				go = new GameObject("Plugins");
			}
			m_instance = go.AddComponent<SSAgent>();
			m_instance.init();
		}
	}

	private void init()
	{
		DontDestroyOnLoad(gameObject);
		SupersonicAds.Start(APP_KEY, string.Empty);
	}

	public bool isVideoAdsAvailable(string placement)
	{
		return SupersonicAds.IsRewardedVideoAvailable(placement);
	}

	// True when a video is shown; the callback then tells whether it was watched to the end.
	public bool showVideoAds(string placement, Action<bool> callback)
	{
		// Availability is checked first, so an unavailable placement returns false without calling
		// the SDK, and the callback is never invoked.
		if (!isVideoAdsAvailable(placement))
		{
			Debug.Log("No video ads for " + placement);
			return false;
		}
		return SupersonicAds.ShowRewardedVideo(placement, callback);
	}

	public void showInterstitials()
	{
		// If no interstitial is ready, nothing is shown and nothing is reported.
		if (SupersonicAds.IsInterstitialReady())
		{
			SupersonicAds.ShowInterstitial();
		}
	}
}
