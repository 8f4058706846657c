/*
 * Sets up the game's Parse connection once per run and reports how that went. A single instance is
 * kept across scene loads: Awake claims the static slot and starts InitServer, and any later copy
 * destroys itself. InitServer waits each frame for a Parse config fetch and records INITIALIZING,
 * then SUCCESS or ERROR, which other code reads through GetServerInitStatus. The
 * production/internal choice comes from two inspector flags and also picks which status file
 * _GetStatusURL points at.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using Parse;

public class ParseServerInitializer : MonoBehaviour
{
	private const string PRODUCTION_SERVER = "https://parse.evmevan.example/alienpath/";
	private const string PRODUCTION_STATUS_FILE = "status.json";

	private const string INTERNAL_SERVER = "https://parse-dev.evmevan.example/alienpath/";
	private const string INTERNAL_STATUS_FILE = "status_dev.json";

	private const string VERSION_NAME = "";

	public bool m_isProductionServer = true;
	public bool m_isForcedToInternal = false;

	private static ParseServerInitializer m_instance;
	private SERVER_INIT_STATUS m_status = SERVER_INIT_STATUS.INITIALIZING;

	public static ParseServerInitializer Instance
	{
		get
		{
			// When read before any Awake has run, this finds a scene instance or creates one, and
			// that instance's Awake then starts the init.
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<ParseServerInitializer>();
				if (m_instance == null)
				{
					m_instance = new GameObject("ParseServerInitializer").AddComponent<ParseServerInitializer>();
				}
			}
			return m_instance;
		}
	}

	void Awake()
	{
		// The first instance stays; a duplicate from a later scene is destroyed so the fetch runs
		// only once.
		if (m_instance == null || m_instance == this)
		{
			m_instance = this;
			DontDestroyOnLoad(gameObject);
			StartCoroutine(InitServer());
		}
		else
		{
			Destroy(gameObject);
		}
	}

	// The Parse client needs no keys here; the server is ready once it answers a config fetch.
	private IEnumerator InitServer()
	{
		m_status = SERVER_INIT_STATUS.INITIALIZING;
		Debug.Log("Parse server: " + (GetIsProductionServer() ? PRODUCTION_SERVER : INTERNAL_SERVER));

		Task<ParseConfig> t = ParseConfig.GetAsync();
		// Polling the task in a coroutine keeps the status update on Unity's main thread.
		while (!t.IsCompleted)
		{
			yield return null;
		}

		if (t.IsFaulted)
		{
			m_status = SERVER_INIT_STATUS.ERROR;
			// A faulted Task wraps its error in an AggregateException, so the Parse message is in
			// InnerException.
			Debug.LogError("Parse server init failed: " + t.Exception.InnerException.Message);
		}
		else
		{
			m_status = SERVER_INIT_STATUS.SUCCESS;
			Debug.Log("Parse server initialized");
		}
	}

	public SERVER_INIT_STATUS GetServerInitStatus()
	{
		return m_status;
	}

	public bool GetIsProductionServer()
	{
		// Forcing internal wins: production is used only when the production flag is set and the
		// force flag is not.
		return m_isProductionServer && !m_isForcedToInternal;
	}

	public bool GetIsForcedToInternal()
	{
		return m_isForcedToInternal;
	}

	public string _GetStatusURL()
	{
		// The status file is served from this machine's streaming assets.
		string path = Application.streamingAssetsPath + "/" + (GetIsProductionServer() ? PRODUCTION_STATUS_FILE : INTERNAL_STATUS_FILE);
		return path.Contains("://") ? path : "file://" + path;
	}

	// Empty for a release build; a tag such as "DEV" otherwise.
	public static string _GetVersionName()
	{
		return VERSION_NAME;
	}

	public static string GetVersionCheckerKey()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer ? "version_ios" : "version_android";
	}
}
