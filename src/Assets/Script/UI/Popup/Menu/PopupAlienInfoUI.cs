/*
 * Fills an alien info popup from AlienData with its name, sprite, description, and seven base
 * stats. It also shows the level and star values read from ParseManager for the alien id. When
 * inGame is true, each stat gets a bonus label taken from PlayerUnitStat.Subtraction of the
 * current UserPlayer stats and the base stats. Outside a game, those bonus labels are hidden.
 */
using UnityEngine;

public class PopupAlienInfoUI : PopupUIBase
{
	public tk2dSprite m_image;
	public tk2dTextMesh m_nameLabel;
	public tk2dTextMesh m_descLabel;
	
	public tk2dTextMesh m_levelLabel;
	public tk2dTextMesh m_starLabel;
	
	public tk2dTextMesh m_hpLabel;
	public tk2dTextMesh m_hpAddLabel;
	public tk2dTextMesh m_energyLabel;
	public tk2dTextMesh m_energyAddLabel;
	public tk2dTextMesh m_attackLabel;
	public tk2dTextMesh m_attackAddLabel;
	public tk2dTextMesh m_weaponLabel;
	public tk2dTextMesh m_weaponAddLabel;
	public tk2dTextMesh m_arrowLabel;
	public tk2dTextMesh m_arrowAddLabel;
	public tk2dTextMesh m_potionLabel;
	public tk2dTextMesh m_potionAddLabel;
	public tk2dTextMesh m_crystalLabel;
	public tk2dTextMesh m_crystalAddLabel;
	
	public void SetAlienInfo(AlienData alienData, bool inGame)
	{
		m_nameLabel.text = alienData.GetAlienName();
		
		string spriteName = AlienData.GetAlienSpriteName(alienData);
		m_image.SetSprite(Singleton<GameSpriteManager>.Instance.GetAlienSpriteData(spriteName), spriteName);
		
		// Element 0 fills the level label and element 1 the star label.
		int[] levelInfo = ParseManager.Instance.GetAlienLevelInfo(alienData.m_alienId);
		m_levelLabel.text = levelInfo[0].ToString();
		m_starLabel.text = levelInfo[1].ToString();
		
		m_descLabel.text = alienData.GetDescription();
		
		PlayerUnitStat baseStat = alienData.m_baseStat;
		
		m_hpLabel.text = baseStat.m_hp.ToString();
		m_energyLabel.text = baseStat.m_mana.ToString();
		m_attackLabel.text = baseStat.m_baseDamage.ToString();
		m_weaponLabel.text = baseStat.m_weaponDamage.ToString();
		m_arrowLabel.text = baseStat.m_arrowDamage.ToString();
		m_potionLabel.text = baseStat.m_hpPotionValue.ToString();
		m_crystalLabel.text = baseStat.m_manaPotionValue.ToString();
		
		// Hidden bonus labels keep whatever text an earlier in-game call left in them.
		SetAddLabelVisible(inGame);
		
		if(inGame){
			PlayerUnitStat userStat = Singleton<UserPlayer>.Instance.UnitStat;
			// For each stat, a positive difference shows as "+N" and zero or below shows "-". For
			// example, a difference of 20 in hp gives "+20", and a difference of 0 gives "-".
			PlayerUnitStat subtract = PlayerUnitStat.Subtraction(userStat, baseStat);
		
			if(subtract.m_hp > 0){
				m_hpAddLabel.text = "+" + subtract.m_hp.ToString();
			}else{
				m_hpAddLabel.text = "-";
			}
			
			if(subtract.m_mana > 0){
				m_energyAddLabel.text = "+" + subtract.m_mana.ToString();
			}else{
				m_energyAddLabel.text = "-";
			}
			
			if(subtract.m_baseDamage > 0){
				m_attackAddLabel.text = "+" + subtract.m_baseDamage.ToString();
			}else{
				m_attackAddLabel.text = "-";
			}
			
			if(subtract.m_weaponDamage > 0){
				m_weaponAddLabel.text = "+" + subtract.m_weaponDamage.ToString();
			}else{
				m_weaponAddLabel.text = "-";
			}
			
			if(subtract.m_arrowDamage > 0){
				m_arrowAddLabel.text = "+" + subtract.m_arrowDamage.ToString();
			}else{
				m_arrowAddLabel.text = "-";
			}
			
			if(subtract.m_hpPotionValue > 0){
				m_potionAddLabel.text = "+" + subtract.m_hpPotionValue.ToString();
			}else{
				m_potionAddLabel.text = "-";
			}
			
			if(subtract.m_manaPotionValue > 0){
				m_crystalAddLabel.text = "+" + subtract.m_manaPotionValue.ToString();
			}else{
				m_crystalAddLabel.text = "-";
			}
		}
	}
	
	/// <summary>
	/// Toggles all seven bonus labels together.
	/// </summary>
	private void SetAddLabelVisible(bool show)
	{
		m_hpAddLabel.gameObject.SetActive(show);
		m_energyAddLabel.gameObject.SetActive(show);
		m_attackAddLabel.gameObject.SetActive(show);
		m_weaponAddLabel.gameObject.SetActive(show);
		m_arrowAddLabel.gameObject.SetActive(show);
		m_potionAddLabel.gameObject.SetActive(show);
		m_crystalAddLabel.gameObject.SetActive(show);
	}
}
