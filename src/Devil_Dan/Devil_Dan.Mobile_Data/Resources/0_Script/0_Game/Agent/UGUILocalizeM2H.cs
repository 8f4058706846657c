/*
 * Sets the text of the attached Text from a localization key whenever the component is enabled or
 * started, or the language changes.
 */
using UnityEngine;
using UnityEngine.UI;

[ RequireComponent( typeof(UnityEngine.UI.Text) ), AddComponentMenu("UI/LocalizeM2H") ]
public class UGUILocalizeM2H : MonoBehaviour
{
	public string key;

	private string sheet = "Localisation";

	void OnEnable()
	{
		Localize();
	}

	void Start()
	{
		Localize();
	}

	public void ChangedLanguage(LanguageCode code)
	{
		Localize();
	}

	public void Localize()
	{
		Text label = GetComponent<Text>();
		RawImage image = GetComponent<RawImage>();
		Texture tex = image != null ? image.texture : null;
		// An empty key gives an empty string. sheet is initialized non-empty, so the two-argument
		// lookup is the one normally used.
		string value = string.IsNullOrEmpty( key ) ? string.Empty : (!string.IsNullOrEmpty(sheet) ? Language.Get(key, sheet) : Language.Get(key));
		if (label != null) 
		{
			label.text = value;
		}
		else if (tex != null) 
		{
			// Only without a Text component is the localized value written to the RawImage
			// texture's name.
			tex.name = value;
		}
	}
}
