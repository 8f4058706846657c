using UnityEngine;

/// <summary>
/// The instance is claimed in OnEnable rather than Awake. init runs only for the first one, and
/// later copies destroy their GameObject.
/// </summary>
public abstract class MonoSingleton <T> : MonoBehaviour where T : MonoSingleton<T>
{
	protected static T m_Instance;

	public static T Instance
	{
		get
		{
			if(m_Instance == null)
			{
				m_Instance = (T)FindObjectOfType(typeof(T));
				
				if(m_Instance == null)
				{
					Debug.LogError("Missing MonoSingleton: "+typeof(T));
				}
			}
			
			return m_Instance;
		}
	}

	public static bool isInstanceReady
	{
		get
		{
			return m_Instance != null;
		}
	}

	//Add this so that we can create the controller manually even before Awake() function
	//is called. This is normally used if we would like to call init() manually.
	//This'll make sure that GameObject->Add Component option will always creates a new instance.
	public static void createInstance()
	{
		// Adding the component through the GameObject constructor runs OnEnable at once, so init
		// has finished when this returns.
		m_Instance = new GameObject(typeof(T).ToString(), typeof(T)).GetComponent<T>();
	}
	
	private void OnEnable()
	{
		if (m_Instance == null)
		{
			m_Instance = this as T;
			m_Instance.init();
		}
		else if (m_Instance != this)
		{
			Destroy(gameObject);
		}
	}



	//This is only called when the instance is created for the first time.
	//Hence no need for checking of if statement in here.
	protected virtual void init()
	{
		
	}

    private void OnApplicationQuit()
    {
        // Cleared so isInstanceReady reports false during shutdown.
        m_Instance = null;
    }
}
