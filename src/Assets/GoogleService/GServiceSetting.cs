/*
 * Loads a settings asset from Resources on first use and exposes its serialized flags, login
 * attempt count and key through static read-only properties. If no asset is found, a fresh
 * instance with field defaults is used, so every flag reads false and loginAttempt reads 0.
 */
using UnityEngine;

public class GServiceSetting : ScriptableObject
{
	private const string settingAssetsName = "gserviceSetting";
	private const string settingPath = "EvmevanPlugin/GameService/Resources";
	private const string settingExtension = ".asset";
    /// <summary>
    /// Cached after the first lookup; every static property goes through Instance.
    /// </summary>
    private static GServiceSetting instance;

	[SerializeField]
	protected bool isLoggingEnabled;
    [SerializeField]
    protected bool isUseAutoLogin;
	[SerializeField]
    protected bool isUseCloudSave;
    [SerializeField]
    protected bool isUseCloudSaveEncrypted;
    [SerializeField]
    protected bool isAutoRetrieveAchv;
    [SerializeField]
    protected int loginTryAttempt;
    [SerializeField]
    protected string randomKey = EvmevanUtils.make64("YOUR_RANDOM_KEY");

    private static GServiceSetting Instance
    {
        get
        {
            if (instance == null)
            {
				// Resources.Load finds "gserviceSetting" in any Resources folder; the as cast
				// yields null when the asset is missing or is another type.
				instance = Resources.Load(settingAssetsName) as GServiceSetting;
				if(instance == null)
				{
                	instance = ScriptableObject.CreateInstance<GServiceSetting>();
				}
            }
            return instance;
        }
    }

	public static bool isLogging
	{
		get
		{
			return Instance.isLoggingEnabled;
		}
	}

	public static bool isCloudSave
	{
		get
		{
			return Instance.isUseCloudSave;
		}
	}

	public static bool isCloudSaveEncrypted
	{
		get
		{
			return Instance.isUseCloudSaveEncrypted;
		}
	}

    public static bool isAutoLogin
    {
        get
        {
            return Instance.isUseAutoLogin;
        }
    }

    public static int loginAttempt
    {
        get
        {
            return Instance.loginTryAttempt;
        }
    }

    public static bool isAutoRetrieveAchievement
    {
        get
        {
            return Instance.isAutoRetrieveAchv;
        }
    }

    public static string RKey
    {
        get
        {
            return Instance.randomKey;
        }
    }
}
