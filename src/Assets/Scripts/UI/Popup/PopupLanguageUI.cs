/*
 * Lets the player choose one of five languages and restarts the game when the choice changes. Each
 * button handler passes its language code to one private method. That method does nothing if the
 * code is already the current language; otherwise it switches the language, refreshes the language
 * asset setting and restarts. Before the popup shows, every button is reset to a light grey sprite
 * and the default label colour. Then only the button for the current language is painted red with
 * the selected label colour.
 */
using UnityEngine;

public class PopupLanguageUI : PopupUIBase 
{
	/// <summary>
	/// Label colour for the current language's button; m_defaultLabelColor is used for the other
	/// four.
	/// </summary>
	public Color m_selectedLabelColor;
	public Color m_defaultLabelColor;
	
	public tk2dSlicedSprite enButton;
	public tk2dSlicedSprite cnButton;
	public tk2dSlicedSprite twButton;
	public tk2dSlicedSprite jpButton;
	public tk2dSlicedSprite koButton;

	public UnityEngine.UI.Text m_enLabel;
	public UnityEngine.UI.Text m_cnLabel;
	public UnityEngine.UI.Text m_twLabel;
	public UnityEngine.UI.Text m_jpLabel;
	public UnityEngine.UI.Text m_koLabel;
	
	protected override void Awake () 
	{
		base.Awake();
	}
	
	public override void PopupAboutToShow()
	{
		RefreshChosenLanguageButton();
	}

	public void ENButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		SwitchLanguageAndRestartGame(LanguageCode.EN);
	}
	
	public void CNButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		SwitchLanguageAndRestartGame(LanguageCode.ZH_CN);
	}
	
	public void TWButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		SwitchLanguageAndRestartGame(LanguageCode.ZH_TW);
	}
	
	public void JPButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		SwitchLanguageAndRestartGame(LanguageCode.JA);
	}

	public void KRButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		SwitchLanguageAndRestartGame(LanguageCode.KO);
	}
	
	private void SwitchLanguageAndRestartGame(LanguageCode lnCode)
	{
		// Tapping the already highlighted language returns at once, so no restart happens.
		if(Language.CurrentLanguage() != lnCode){
			Language.SwitchLanguage(lnCode);
			// Runs after Language.SwitchLanguage, so the asset refresh and the restart follow the
			// newly set code.
			MultiLanguageSetting.Instance.setLanguageAsset();
			Global.RestartGame();
		}
	}
	
	/// <summary>
	/// Resets all five buttons before highlighting, so at most one stays red; if the current
	/// language is none of the five codes, all stay grey.
	/// </summary>
	private void RefreshChosenLanguageButton()
	{
		enButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.LIGHT_GREY));
		cnButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.LIGHT_GREY));
		twButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.LIGHT_GREY));
		jpButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.LIGHT_GREY));
		koButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.LIGHT_GREY));
		
		m_enLabel.color = m_defaultLabelColor;
		m_cnLabel.color = m_defaultLabelColor;
		m_twLabel.color = m_defaultLabelColor;
		m_jpLabel.color = m_defaultLabelColor;
		m_koLabel.color = m_defaultLabelColor;
		
		LanguageCode ln = Language.CurrentLanguage();
		if(ln == LanguageCode.EN){
			enButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.RED));
			m_enLabel.color = m_selectedLabelColor;
		}else if(ln == LanguageCode.ZH_CN){
			cnButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.RED));
			m_cnLabel.color = m_selectedLabelColor;
		}else if(ln == LanguageCode.ZH_TW){
			twButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.RED));
			m_twLabel.color = m_selectedLabelColor;
		}else if(ln == LanguageCode.JA){
			jpButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.RED));
			m_jpLabel.color = m_selectedLabelColor;
		}else if(ln == LanguageCode.KO){
			koButton.SetSprite(UIUtils.GetButtonSpriteName(BUTTON_STYLE.RED));
			m_koLabel.color = m_selectedLabelColor;
		}
	}
}
