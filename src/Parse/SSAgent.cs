/*
 * A scene singleton that tracks whether the timed planet and map video-ad supplies are ready, and
 * that wraps the showing of a video ad. For each zone, InitAdSupplyManager first asks SSAgent
 * whether ads are available. If they are, it compares the time since the last supply, stored
 * through ParseManager, with a threshold in Global.GameData; having no stored time counts as
 * ready. ResetPlanetSupply and ResetMapSupply clear a flag and store the current time.
 * ShowVideoAds turns off UI input and mutes the music while an ad plays, and OnVideoAdsCallback
 * restores both and passes the result to the caller once.
 */
using UnityEngine;
using System;

public class AdSupplyManager : MonoBehaviour
{
    private static AdSupplyManager m_instance;

    private bool m_isPlanetSupplyReady;
    private bool m_isMapSupplyReady;

    private bool m_turnOnBGM;
    private float m_bgmVolume;

    // Video Callback
    private Action<bool> m_videoAdCallback;

    /// <summary>
    /// Looks up an existing component in the scene on first access, and returns null if there is
    /// none.
    /// </summary>
    public static AdSupplyManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType(typeof(AdSupplyManager)) as AdSupplyManager;
                if (m_instance != null)
                    DontDestroyOnLoad(m_instance.gameObject);
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // The first instance is kept across scene loads, and any later duplicate GameObject is
        // destroyed.
        if (m_instance == null)
        {
            m_instance = this;
            m_isPlanetSupplyReady = false;
            m_isMapSupplyReady = false;
            m_videoAdCallback = null;
            DontDestroyOnLoad(this);
        }
        else
        {
            if (this != m_instance)
            {
                Destroy(this.gameObject);
            }
        }
    }

    public void InitAdSupplyManager() 
    {
         if (SSAgent.Instance.isVideoAdsAvailable("planetZone"))
         {
             DateTime lastSupplyTime;

             if (ParseManager.Instance.GetPlanetSupplyTime(out lastSupplyTime) == false)
             {
                 m_isPlanetSupplyReady = true;

                 Debug.Log("First time Planet Supply!");
             }
             else
             {
                 Debug.Log("Last Supply Time: " + lastSupplyTime);

                 // Elapsed time is measured against the local clock in whole minutes: with a
                 // threshold of 60, a supply taken 45 minutes ago is not ready yet.
                 TimeSpan span = DateTime.Now.Subtract(lastSupplyTime);

                 if (span.TotalMinutes >= Global.GameData.PLANET_SUPPLY_TIME_IN_MINS)
                 {
                     m_isPlanetSupplyReady = true;
                 }
                 else
                 {
                     m_isPlanetSupplyReady = false;
                 }
             }
         }
         else
         {
             // With no ad available for the zone, the supply is not ready, however much time has
             // passed.
             m_isPlanetSupplyReady = false;
         }

        if (SSAgent.Instance.isVideoAdsAvailable("mapZone"))
        {
            DateTime lastMapTime;
            if (ParseManager.Instance.GetMapSupplyTime(out lastMapTime) == false)
            {
                m_isMapSupplyReady = true;

                Debug.Log("First time Map Supply!");
            }
            else
            {
                Debug.Log("Last Map Time: " + lastMapTime);

                TimeSpan span = DateTime.Now.Subtract(lastMapTime);

                if (span.TotalMinutes >= Global.GameData.MAP_SUPPLY_TIME_IN_MINS)
                {
                    m_isMapSupplyReady = true;
                }
                else
                {
                    m_isMapSupplyReady = false;
                }
            }
        }
        else
        {
            m_isMapSupplyReady = false;
        }
    }

    public void ResetPlanetSupply()
    {
        m_isPlanetSupplyReady = false;
        // Storing the current time makes the next InitAdSupplyManager measure the cooldown from
        // this moment.
        ParseManager.Instance.SetPlanetSupplyTime(DateTime.Now);
        Debug.Log("Prepare for next Planet supply");
    }

    public void ResetMapSupply()
    {
        m_isMapSupplyReady = false;
        ParseManager.Instance.SetMapSupplyTime(DateTime.Now);
        Debug.Log("Prepare for next Map supply");
    }

    /// <summary>
    /// Only the in-memory flags are cleared here; the stored supply times are left as they were.
    /// </summary>
    public void Reset()
    {
        m_isMapSupplyReady = false;
        m_isPlanetSupplyReady = false;
    }

    // Video Ads //

    public bool ShowVideoAds(string placement, Action<bool> callback)
    {
        if (SSAgent.Instance.showVideoAds(placement, OnVideoAdsCallback))
        {
            // The caller's callback is kept only once the ad has actually started.
            m_videoAdCallback = callback;

            tk2dUIManager.Instance.InputEnabled = false;

            // The current volume is saved before muting, and m_turnOnBGM records whether it must
            // be restored afterward.
            if (AudioManager.Instance.m_bgmOnOff)
            {
                m_turnOnBGM = true;
                m_bgmVolume = AudioManager.Instance.BGMVolume;
                AudioManager.Instance.SetBGMVolume(0);
            }
            else
            {
                m_turnOnBGM = false;
            }

            return true;
        }
        else
        {
            // When the ad does not start, input, audio and the stored callback are all left
            // untouched.
            return false;
        }
    }

    void OnVideoAdsCallback(bool success)
    {
        tk2dUIManager.Instance.InputEnabled = true;

        if (m_turnOnBGM)
        {
            AudioManager.Instance.SetBGMVolume(m_bgmVolume);
        }

        if (m_videoAdCallback != null)
            m_videoAdCallback(success);

        // Clearing the callback after use means a later ad result cannot reach this caller again.
        m_videoAdCallback = null;
    }

    public bool IsPlanetSupplyReady
    {
        get
        {
            return m_isPlanetSupplyReady;
        }
    }

    public bool IsMapSupplyReady
    {
        get
        {
            return m_isMapSupplyReady;
        }
    }
}
