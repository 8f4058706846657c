/*
 * Shows a paged help popup where only the current page object is active and a label reads
 * "current/total". Awake builds the colored page 4, 5 and 6 texts once from localized strings and
 * inspector colors. The power card title, description and bonus labels are filled on the first
 * show only, from PowerFactory and the card balance data. Each show starts again at the first
 * page, and the next and previous buttons wrap around at both ends.
 */
using UnityEngine;

public class PopupHelpUI : PopupUIBase {
	
	public GameObject[] m_pageObjs;
	public tk2dTextMesh m_pageLabel;
	
	/// <summary>
	/// Index of the power card whose name and description page content shows.
	/// </summary>
	public int m_powerIndex = 0;
	public tk2dTextMesh m_cardTitleLabel;
	public tk2dTextMesh m_cardDescLabel;
	public tk2dTextMesh m_hpBonusLabel;
	public tk2dTextMesh m_energyBonusLabel;
	public tk2dTextMesh m_podBonusLabel;
	public tk2dTextMesh m_arrowBonusLabel;
	public tk2dTextMesh m_atkBonusLabel;
	
	#region Page 4 Text Labels
	[Header("Pow Color Label")]
	public Color greenColorLabel;
	public Color blueColorLabel;
	public Color redColorLabel;
	public Color purpleColorLabel;
	public Color orangeColorLabel;
	
	public tk2dTextMesh m_powColorLabel;
	#endregion
	
	#region Page 5 Text Labels
	[Header("Page 5 Text Labels")]
	public tk2dTextMesh rarityTextLabel;
	public tk2dTextMesh upgradeTextLabel;
	public tk2dTextMesh imbueTextLabel;
	public tk2dTextMesh disenchantTextLabel;
	
	[Header("Page 5 Color Label")]
	public Color rarityColorLabel;
	public Color upgradeColorLabel;
	public Color imbueColorLabel;
	public Color disenchantColorLabel;
	#endregion
	
	#region Page 6 Text Labels
	[Header("Page 6 Text")]
	public tk2dTextMesh upgradeAlientTextLabel;
	
	public Color upgradeAlienColorLabel;
	#endregion
	
	private int m_page;
	
	/// <summary>
	/// Ensures UpdateContentLabels runs once per instance, on the first show.
	/// </summary>
	private bool m_isLabelUpdated = false;

	/// <summary>
	/// Each highlighted segment is prefixed with its color's tk2d code. A white code is placed
	/// before the segments that follow it, so later text returns to white.
	/// </summary>
	protected override void Awake () {
		base.Awake();
		m_page = 0;
		
		//Page 4
		m_powColorLabel.text = string.Format("{0} {1} {2} {3} {4}", 
			greenColorLabel.ToTk2dTextColorCode() + Language.Get("help_p4_t7","Help"),
			blueColorLabel.ToTk2dTextColorCode() + Language.Get("help_p4_t8","Help"),
			redColorLabel.ToTk2dTextColorCode() + Language.Get("help_p4_t9","Help"),
			purpleColorLabel.ToTk2dTextColorCode() + Language.Get("help_p4_t10","Help"),
			orangeColorLabel.ToTk2dTextColorCode() + Language.Get("help_p4_t11","Help")
		);

		//Page 5
		rarityTextLabel.text = string.Format("{0} {1} {2}",
			Language.Get("help_p5_t1","Help"),
			rarityColorLabel.ToTk2dTextColorCode() + Language.Get("help_p5_t2","Help"),
			Color.white.ToTk2dTextColorCode() + Language.Get("help_p5_t3","Help")
		);
		
		upgradeTextLabel.text = string.Format("{0} {1} {2}",
			upgradeColorLabel.ToTk2dTextColorCode() + Language.Get("help_p5_t9","Help"),
			Color.white.ToTk2dTextColorCode() + Language.Get("help_p5_t10","Help"),
			Language.Get("help_p5_t11","Help")
		);
		
		imbueTextLabel.text = string.Format("{0} {1}",
			imbueColorLabel.ToTk2dTextColorCode() + Language.Get("help_p5_t13","Help"),
			Color.white.ToTk2dTextColorCode() + Language.Get("help_p5_t14","Help")
		);
		
		disenchantTextLabel.text = string.Format("{0} {1} {2}",
			disenchantColorLabel.ToTk2dTextColorCode() + Language.Get("help_p5_t16","Help"),
			Color.white.ToTk2dTextColorCode() + Language.Get("help_p5_t17","Help"),
			Language.Get("help_p5_t18","Help")
		);
		
		upgradeAlientTextLabel.text = string.Format("{0} {1}", 
			upgradeAlienColorLabel.ToTk2dTextColorCode() + Language.Get("help_p6_t3","Help"),
			Color.white.ToTk2dTextColorCode() + Language.Get("help_p6_t4","Help")
		);
	}
	
	public override void PopupAboutToShow () {
		base.PopupAboutToShow();
		// Each show starts at the first page, whatever page was open last time.
		m_page = 0;
		UpdatePage();
		
		if(!m_isLabelUpdated) {
			m_isLabelUpdated = true;
			UpdateContentLabels();
		}
	}
	
	/// <summary>
	/// Only the page matching m_page stays active. For example, with 5 pages and m_page 2, the
	/// label reads "3/5".
	/// </summary>
	private void UpdatePage() {
		for(int i=0; i<m_pageObjs.Length; ++i) {
			bool isEnable = false;
			if(i == m_page) {
				isEnable = true;
			}
			m_pageObjs[i].gameObject.SetActive(isEnable);
		}
		m_pageLabel.text = (m_page+1).ToString() + "/" + m_pageObjs.Length.ToString();
	}
	
	private void UpdateContentLabels() {
		m_cardTitleLabel.text = PowerFactory.GetPowerName(m_powerIndex);
		m_cardDescLabel.text = PowerFactory.GetPowerDescription(m_powerIndex);
		// Each bonus line pairs a stat with one card color's bonus percent: green HP, blue energy,
		// purple pod, yellow arrow and red attack.
		m_hpBonusLabel.text = "+" + Language.Get("ui_hp", "Common") + " " +  Global.CardBalanceData.GetCardBonusValue(POWER_CARD_COLOR.GREEN) + "%";
		m_energyBonusLabel.text = "+" + Language.Get("ui_energy", "Common") + " " +  Global.CardBalanceData.GetCardBonusValue(POWER_CARD_COLOR.BLUE) + "%";
		m_podBonusLabel.text = "+" + Language.Get("ui_pod", "Common") + " " +   Global.CardBalanceData.GetCardBonusValue(POWER_CARD_COLOR.PURPLE) + "%";
		m_arrowBonusLabel.text = "+" + Language.Get("ui_arrow", "Common") + " " +   Global.CardBalanceData.GetCardBonusValue(POWER_CARD_COLOR.YELLOW) + "%";
		m_atkBonusLabel.text = "+" + Language.Get("ui_attack", "Common") + " " +     Global.CardBalanceData.GetCardBonusValue(POWER_CARD_COLOR.RED) + "%";	
	}
	
	#region UI Events
	public void NextPageButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		// Moving past the last page wraps back to page 0.
		if(++m_page == m_pageObjs.Length) {
			m_page = 0;
		}
		UpdatePage();
	}
	
	public void PrevPageButtonClicked(tk2dUIItem item) {
		ButtonClicked (item);
		// Moving back from page 0 wraps to the last page.
		if(--m_page < 0) {
			m_page = m_pageObjs.Length - 1;
		}
		UpdatePage();
	}
	#endregion
}
