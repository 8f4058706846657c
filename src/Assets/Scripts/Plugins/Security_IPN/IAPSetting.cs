/*
 * Purchase settings are read through static getters from the iapSetting asset in Resources. If the
 * asset is missing, a blank instance is created: the flags read false, the URLs are empty and the
 * key keeps its field default.
 */
using UnityEngine;

public class IAPSetting : ScriptableObject
{
	private const string settingAssetsName = "iapSetting";
	private static IAPSetting instance;

	[SerializeField]
	protected bool isLoggingEnabled;
	[SerializeField]
	protected bool isFakeStore;
	[SerializeField]
	protected bool isVerification;
	[SerializeField]
	protected string checkUrl = string.Empty;
	[SerializeField]
	protected string serverUrl = string.Empty;
	[SerializeField]
	protected string randomKey = EvmevanUtils.make64("YOUR_RANDOM_KEY");

	private static IAPSetting Instance
	{
		get
		{
			if (instance == null)
			{
				// The lookup happens on first use only, and the result, loaded or created, is kept
				// for the rest of the session.
				instance = Resources.Load(settingAssetsName) as IAPSetting;
				if (instance == null)
				{
					instance = ScriptableObject.CreateInstance<IAPSetting>();
				}
			}
			return instance;
		}
	}

	public static bool isLogging
	{
		get { return Instance.isLoggingEnabled; }
	}

	public static bool isFakeStoreMode
	{
		get { return Instance.isFakeStore; }
	}

	public static bool isUseVerification
	{
		get { return Instance.isVerification; }
	}

	// Encrypted with ISec under RKey.
	public static string CheckUrl
	{
		get { return Instance.checkUrl; }
	}

	public static string ServerUrl
	{
		get { return Instance.serverUrl; }
	}

	public static string RKey
	{
		get { return Instance.randomKey; }
	}
}
