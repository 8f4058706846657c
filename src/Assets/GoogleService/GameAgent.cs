/*
 * Provides one persistent MonoBehaviour through which game code reaches the game service. Instance
 * creates it on first access, attaches it to a GameObject named Plugins, and creates a
 * GServiceAndroid as the backend. The other public methods mostly forward to that backend
 * unchanged. It also hosts two events: achievement loads reported by the backend are raised
 * through invokeAchievementLoaded, and cloud data changes through invokeiCloudChanged.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;

public class GameAgent : MonoBehaviour 
{
    protected static GameAgent m_instance;
    private GServiceBase m_gameServiceInstance;

	public static GameAgent Instance
	{
		get
		{
            if (null == m_instance)
            {
                createInstanceIfNeed();
            }
            return m_instance;
		}
	}

    public static void createInstanceIfNeed()
    {
        // Reuses an existing Plugins object or creates one; init must run right after
        // AddComponent, because every forwarding method uses m_gameServiceInstance.
        if (null == m_instance)
        {
            GameObject go = GameObject.Find("Plugins");
            if (null == go)
            {
                go = new GameObject("Plugins");
            }
            m_instance = go.AddComponent<GameAgent>();
            m_instance.init();
        }
    }

	public static bool getIsInitialized()
	{
		// True once an instance exists; unlike Instance, it never creates one.
		return (null != m_instance);
	}

	private void init()
	{
		// Keeps the agent and the sign-in state it holds alive across scene loads.
		DontDestroyOnLoad(gameObject);
        // The backend is always a GServiceAndroid, whatever the build target.
        m_gameServiceInstance = new GServiceAndroid();
	}

	public void setupClient()
	{
        m_gameServiceInstance.setupClient();
	}

    public void connect(Action<GSCode> _callback, bool _force = false)
    {
        m_gameServiceInstance.connect(_callback, _force);
    }

    public void addExtraLoginCallback(Action<GSCode> _callback)
    {
        m_gameServiceInstance.addExtraLoginCallback(_callback);
    }

    public void removeExtraLoginCallback(Action<GSCode> _callback)
    {
        m_gameServiceInstance.removeExtraLoginCallback(_callback);
    }

    public bool isSameAccount()
    {
        return m_gameServiceInstance.isSameAccount;
    }

    public bool isLoggingIn()
    {
        return m_gameServiceInstance.isLoggingIn;
    }

	public bool isLogined()
	{
		return m_gameServiceInstance.isLogined;
	}

	public string getAccountId()
	{
		return m_gameServiceInstance.getAccountId();
	}

	public string getAccountName()
	{
		return m_gameServiceInstance.getAccountName();
	}

	public void showDefaultLeaderBoardUI()
	{
		m_gameServiceInstance.showDefaultLeaderBoardUI();
	}

	public void showLeaderBoardUI(string _id)
	{
		m_gameServiceInstance.showLeaderBoardUI(_id);
	}

	public bool getAchievements()
	{
        return m_gameServiceInstance.getAchievements();
	}

    public bool getAchievements(Action<IAchievement[]> _callback)
    {
        if (_callback != null)
        {
            // The callback is added to the event and never removed here, so it also runs on every
            // later achievement load.
            m_onAchievementLoaded += _callback;
        }
        // The bool only tells whether the backend issued the load request.
        return m_gameServiceInstance.getAchievements();
    }

	public void showAchievementUI()
	{
		m_gameServiceInstance.showAchievementUI();
	}

    public void submitScore(string _id, long _score, Action<GSCode, string, long> _callback)
    {
        m_gameServiceInstance.submitScore(_id, _score, _callback);
    }

	public void reportAchievement(string _achvId, double _percent, Action<GSCode, string> _callback)
    {
		m_gameServiceInstance.reportAchievement(_achvId, _percent, _callback);
	}

    public void resetAchievement(Action<GSCode> _callback)
    {
        m_gameServiceInstance.resetAchievement(_callback);
    }

    public void saveCloudData(string _key, string _data, Action<GSCode> _callback)
    {
        m_gameServiceInstance.saveCloudData(_key, _data, _callback);
    }

    public void loadCloudData(string _key, Action<GSCode, string> _callback)
    {
        m_gameServiceInstance.loadCloudData(_key, _callback);
    }

    public void deleteAllCloudData(Action<GSCode> _callback)
    {
        m_gameServiceInstance.deleteAllCloudData(_callback);
    }

	public void invokeiCloudChanged(iCloudDataChanged _change)
	{
		// Raises the event only when something is subscribed; otherwise the change is dropped.
		if(m_oniCloudDataExternalChanged != null)
		{
			m_oniCloudDataExternalChanged(_change);
		}
	}

	public event Action<iCloudDataChanged> m_oniCloudDataExternalChanged;

	public void invokeAchievementLoaded(IAchievement[] _data)
    {
		// Called by GServiceBase.getAchievements after it has cached the loaded progress.
		if (m_onAchievementLoaded != null)
        {
			m_onAchievementLoaded(_data);
		}
	}

	public event Action<IAchievement[]> m_onAchievementLoaded;

    public void logout(Action<GSCode> _callback)
    {
        // Whether _callback is ever invoked depends on the backend's logout.
        m_gameServiceInstance.logout(_callback);
    }
}
