using System;
using System.Collections;
using UnityEngine;
using Parse;

public class ParseServerInitializer : MonoBehaviour
{
	private const string PRODUCTION_APP_ID = "PARSE_APP_ID_PLACEHOLDER";
	private const string PRODUCTION_DOTNET_KEY = "PARSE_DOTNET_KEY_PLACEHOLDER";
	private const string PRODUCTION_SERVER = "https://parse.evmevan.example/alienpath/";
	private const string PRODUCTION_STATUS_URL = "https://status.evmevan.example/alienpath/status.json";

	private const string INTERNAL_APP_ID = "PARSE_INTERNAL_APP_ID_PLACEHOLDER";
	private const string INTERNAL_DOTNET_KEY = "PARSE_INTERNAL_DOTNET_KEY_PLACEHOLDER";
	private const string INTERNAL_SERVER = "https://parse-dev.evmevan.example/alienpath/";
	private const string INTERNAL_STATUS_URL = "https://status.evmevan.example/alienpath/status_dev.json";

	private const string VERSION_NAME = "";

	public bool m_isProductionServer = true;
	public bool m_isForcedToInternal = false;

	private static ParseServerInitializer m_instance;
	private SERVER_INIT_STATUS m_status = SERVER_INIT_STATUS.INITIALIZING;

	public static ParseServerInitializer Instance
	{
		get
		{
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

	private IEnumerator InitServer()
	{
		m_status = SERVER_INIT_STATUS.INITIALIZING;
		bool useProduction = m_isProductionServer && !m_isForcedToInternal;
		try
		{
			ParseClient.Initialize(new ParseClient.Configuration {
				ApplicationId = useProduction ? PRODUCTION_APP_ID : INTERNAL_APP_ID,
				WindowsKey = useProduction ? PRODUCTION_DOTNET_KEY : INTERNAL_DOTNET_KEY,
				Server = useProduction ? PRODUCTION_SERVER : INTERNAL_SERVER
			});
			m_status = SERVER_INIT_STATUS.SUCCESS;
			Debug.Log("Parse initialized: " + (useProduction ? "production" : "internal"));
		}
		catch (Exception e)
		{
			m_status = SERVER_INIT_STATUS.ERROR;
			Debug.LogError("Parse init failed: " + e.Message);
		}
		yield break;
	}

	public SERVER_INIT_STATUS GetServerInitStatus()
	{
		return m_status;
	}

	public bool GetIsProductionServer()
	{
		return m_isProductionServer && !m_isForcedToInternal;
	}

	public bool GetIsForcedToInternal()
	{
		return m_isForcedToInternal;
	}

	public string _GetStatusURL()
	{
		return GetIsProductionServer() ? PRODUCTION_STATUS_URL : INTERNAL_STATUS_URL;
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
