/*
 * Offers two ways to refill stamina: a full refill paid in gems, or a partial refill after
 * watching a video ad. Both go through RefillStamina, which changes the local values, saves the
 * user, and closes the popup only after a successful save. The price label turns red whenever the
 * player can't afford the gem refill.
 */
using UnityEngine;
using System.Collections;

public class PopupStaminaUI : PopupUIBase {
	public tk2dTextMesh m_priceLabel = null;
	public tk2dTextMesh m_adStaminaLabel = null;

	protected override void Awake () {
		base.Awake ();
		// The price and ad-bonus labels are set once from game data when the popup is created.
		m_priceLabel.text = Global.GameData.STAMINA_FULL_REFILL.ToString();
		m_adStaminaLabel.text = "+" + Global.GameData.STAMINA_ADS_REFILL.ToString() + "%";
	}

	private void UpdateGemLabel() {
		if (Global.GameData.STAMINA_FULL_REFILL <= ParseManager.Instance.GetGem()) {
			m_priceLabel.color = Color.white;
		} else {
			m_priceLabel.color = Color.red;
		}
	}
	
	protected override void UpdateUILabelsCallback ()
	{
		base.UpdateUILabelsCallback ();
		UpdateGemLabel ();
	}
	
	public IEnumerator RefillStamina(int newStamina, int gemCost)
	{
		m_manager.ShowProgressUI();
		
		ParseResult result = new ParseResult();
		// The ad path passes a cost of 0, so gems are changed only for a paid refill.
		if(gemCost > 0)
		{
			ParseManager.Instance.SetGem( -gemCost, true );
		}
		
		ParseManager.Instance.SetStamina(newStamina, false);
		
		StartCoroutine(ParseManager.Instance.SaveUser(result));
		while(!result.IsCompleted)
		{
			yield return null;
		}
		m_manager.HideProgressUI();
		
		if(result.Success)
		{
			AudioManager.Instance.PlaySoundEffect(Audio.STAMINA_REFILLED);
			m_manager.NotifyPopupUIUpdate(this);
			m_manager.HidePopup();
		}
	}

	public void WatchAdsButtonClicked(tk2dUIItem item) {
		ButtonClicked (item);

        if( !AdSupplyManager.Instance.ShowVideoAds( "staminaZone", OnVideoAdsCallback ) )
        {
            m_manager.ShowNoVideoAdsMessagePopup();
        }
	}

	public override void ConfirmButtonClicked(tk2dUIItem item)
	{
		base.ConfirmButtonClicked( item );
		// With enough gems this refills to max stamina; otherwise the gem shop opens with the
		// missing price.
		if(ParseManager.Instance.GetGem() >= Global.GameData.STAMINA_FULL_REFILL)
		{
			StartCoroutine( RefillStamina( ParseManager.Instance.GetMaxStamina(), Global.GameData.STAMINA_FULL_REFILL ) );
		}
		else
		{
			m_manager.ShowGemShop( Global.GameData.STAMINA_FULL_REFILL );
		}
	}

	void OnVideoAdsCallback(bool success)
	{
		if (success) {
			// Adds a percentage of max stamina to the current value, e.g. max 100 with a 25
			// percent bonus turns 60 into 85.
			int newStamina = ParseManager.Instance.GetStamina() + GameUtils.GetValueByPercentage( ParseManager.Instance.GetMaxStamina(), Global.GameData.STAMINA_ADS_REFILL );
			StartCoroutine(RefillStamina(newStamina, 0));
		} else {
			UnityEngine.Debug.LogWarning("Failed to watch video");
		}

	}
}
