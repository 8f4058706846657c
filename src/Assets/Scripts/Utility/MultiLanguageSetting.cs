/*
 * Finds localized art under Resources/Localized/<language code>/ for the language that was current
 * when setLanguageAsset last ran. It caches the game logo and sprite collections. Instance calls
 * setLanguageAsset once; it has to be called again to follow a language switch, which also clears
 * both caches.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiLanguageSetting : ScriptableObject
{
	private const string settingAssetsName = "multiLanguageSetting";
	private const string localizedPath = "Localized/";
	private static MultiLanguageSetting instance;

	[SerializeField]
	protected string gameLogoName = "game_logo";

	private LanguageCode m_assetLanguage;
	private Sprite m_gameLogo;
	private Dictionary<string, tk2dSpriteCollectionData> m_collections;

	public static MultiLanguageSetting Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load(settingAssetsName) as MultiLanguageSetting;
				if (instance == null)
				{
					instance = ScriptableObject.CreateInstance<MultiLanguageSetting>();
				}
				instance.setLanguageAsset();
			}
			return instance;
		}
	}

	public void setLanguageAsset()
	{
		m_assetLanguage = Language.CurrentLanguage();
		m_gameLogo = null;
		m_collections = new Dictionary<string, tk2dSpriteCollectionData>();
	}

	public Sprite getLocalizedGameLogo()
	{
		// A failed load leaves the logo null, so the next call tries again.
		if (m_gameLogo == null)
		{
			m_gameLogo = Resources.Load<Sprite>(localizedPath + m_assetLanguage.ToString() + "/" + gameLogoName);
		}
		return m_gameLogo;
	}

	// English uses the default collections; other languages load their own by sheet name.
	public tk2dSpriteCollectionData getSpriteCollectionData(string sheetName)
	{
		if (m_assetLanguage == LanguageCode.EN || string.IsNullOrEmpty(sheetName))
		{
			return null;
		}

		tk2dSpriteCollectionData collection;
		if (!m_collections.TryGetValue(sheetName, out collection))
		{
			// Japanese with the sheet "menu" loads Localized/JA/menu. A missing collection is
			// cached as null and not loaded again.
			collection = Resources.Load<tk2dSpriteCollectionData>(localizedPath + m_assetLanguage.ToString() + "/" + sheetName);
			m_collections[sheetName] = collection;
		}
		return collection;
	}
}
