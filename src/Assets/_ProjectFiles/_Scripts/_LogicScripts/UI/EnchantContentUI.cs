/*
 * Shows the count and bonus for one supreme spark type and switches between a normal look and a
 * gray look. m_supremeType picks the count, the sprite and the bonus.
 */
using UnityEngine;

public class EnchantContentUI : MonoBehaviour 
{
	public SUPREME_SPARK_TYPE m_supremeType;
	
	public tk2dBaseSprite m_iconBase;
	public tk2dSprite m_supremeIcon;
	public tk2dTextMesh m_countLabel;
	public tk2dSprite m_statIcon;
	public tk2dTextMesh m_incrementLabel;
	
	private Collider2D m_collider;
	
	/// <summary>
	/// The bonus text is set only once, here, so a later change to m_supremeType does not update
	/// it.
	/// </summary>
	private void Awake()
	{
		m_collider = GetComponent<Collider2D>();
		
		//Set Supreme Bonus Value
		m_incrementLabel.text = "+" + PowerCardFactory.GetSupremeBonusValue(m_supremeType);
	}
	
	public void UpdateCountLabel()
	{
		m_countLabel.text = ParseManager.Instance.GetSupremeSparks(m_supremeType).ToString();
	}
	
	/// <summary>
	/// The disabled state adds "_gray" to both sprite names, tints the icon and the count to 65%
	/// gray, and turns off the collider so the item stops receiving hits.
	/// </summary>
	public void SetIsEnabled(bool value)
	{
		string iconName = "ui_spark_supreme_01";
		string spriteName = TileSupremeSpark.GetSpriteName(m_supremeType);
		Color iconColor = Color.white;
		
		if(!value)
		{
			//gray
			spriteName = spriteName + "_gray";
			iconName = iconName + "_gray";
			iconColor = new Color(0.65f,0.65f,0.65f,1.0f);
		}
		
		m_iconBase.SetSprite(iconName);
		m_supremeIcon.SetSprite(spriteName);
		m_supremeIcon.color = iconColor;
		m_countLabel.color = iconColor;
		
		m_collider.enabled = value;
	}
}
