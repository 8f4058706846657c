/*
 * Loads a per-language JSON table from Resources, mapping sheet names to key-to-text maps, on
 * first use and again after SwitchLanguage. Lookups try the requested sheet, then Common, then
 * every sheet in turn. When nothing matches, the key itself is returned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public enum LanguageCode
{
	EN,
	ZH_CN,
	ZH_TW,
	JA,
	KO
}

public static class Language
{
	private const string PREFS_KEY = "Language";
	private const string DEFAULT_SHEET = "Common";

	private static LanguageCode m_currentLanguage = LanguageCode.EN;
	private static Dictionary<string, Dictionary<string, string>> m_sheets;
	private static HashSet<string> m_missingKeys = new HashSet<string>();

	public static LanguageCode CurrentLanguage()
	{
		LoadIfNeeded();
		return m_currentLanguage;
	}

	public static void SwitchLanguage(LanguageCode code)
	{
		// The choice is saved first because LoadIfNeeded reads the language back from PlayerPrefs
		// once the cache is cleared.
		PlayerPrefs.SetInt(PREFS_KEY, (int)code);
		PlayerPrefs.Save();
		m_sheets = null;
		LoadIfNeeded();
	}

	public static string Get(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		LoadIfNeeded();
		string value;
		if (TryGet(DEFAULT_SHEET, key, out value))
		{
			return value;
		}
		// Enumeration order decides which sheet wins when a key appears in several sheets; Common
		// is visited again here.
		foreach (KeyValuePair<string, Dictionary<string, string>> sheet in m_sheets)
		{
			if (sheet.Value.TryGetValue(key, out value))
			{
				return value;
			}
		}
		// Each missing key is logged once per session but returned every time, so the raw key
		// shows on screen.
		if (m_missingKeys.Add(key))
		{
			Debug.LogWarning("Language: missing key " + key);
		}
		return key;
	}

	public static string Get(string key, string sheetName)
	{
		LoadIfNeeded();
		string value;
		if (TryGet(sheetName, key, out value))
		{
			return value;
		}
		return Get(key);
	}

	private static bool TryGet(string sheetName, string key, out string value)
	{
		Dictionary<string, string> sheet;
		value = null;
		return key != null && sheetName != null && m_sheets.TryGetValue(sheetName, out sheet) && sheet.TryGetValue(key, out value);
	}

	private static void LoadIfNeeded()
	{
		if (m_sheets != null)
		{
			return;
		}

		// A stored number outside the enum has no asset, so English text loads while
		// CurrentLanguage still reports that number.
		m_currentLanguage = (LanguageCode)PlayerPrefs.GetInt(PREFS_KEY, (int)LanguageCode.EN);

		TextAsset asset = Resources.Load<TextAsset>("Language/" + m_currentLanguage.ToString());
		if (asset == null)
		{
			Debug.LogWarning("Language: no strings for " + m_currentLanguage + ", using EN");
			asset = Resources.Load<TextAsset>("Language/" + LanguageCode.EN.ToString());
		}

		// With no asset at all, the table is empty and every lookup returns its key.
		m_sheets = asset != null
			? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(asset.text)
			: new Dictionary<string, Dictionary<string, string>>();
	}
}
