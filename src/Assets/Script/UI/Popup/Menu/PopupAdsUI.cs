/*
 * Offers a rewarded video ad for a placement and reports the result through PopupAdsUICallback.
 * SetAdReward stores the placement and shows the reward icon first. Cancel reports false straight
 * away.
 */
using UnityEngine;

public class PopupAdsUI : PopupUIBase 
{
	public RewardIcon m_rewardIcon;
	private string m_placement;

	public event PopupAdsUIDelegate PopupAdsUICallback;

	public void SetAdReward(ShopItem item, string placement)
	{
		m_placement = placement;
		
		if(item != null){
			m_rewardIcon.SetShopItem(item);
		}else{
			Debug.LogWarning("Ads Reward Item is NULL!");
		}
	}
	
	public override void ConfirmButtonClicked (tk2dUIItem item)
	{
		base.ConfirmButtonClicked (item);
		// When AdSupplyManager accepts the request, the popup hides and the result arrives later
		// through OnVideoAdsCallback. Otherwise a no-ads message is shown.
		if(AdSupplyManager.Instance.ShowVideoAds(m_placement, OnVideoAdsCallback))
		{
			m_manager.HidePopup(true, false);
		}
		else
		{
			m_manager.ShowNoVideoAdsMessagePopup();
		}
	}
	
	public override void CancelButtonClicked (tk2dUIItem item)
	{
		base.CancelButtonClicked (item);
		if(PopupAdsUICallback != null){
			PopupAdsUICallback(this, false);
		}
	}
	
	private void OnVideoAdsCallback(bool success)
	{
		if(PopupAdsUICallback != null){
			PopupAdsUICallback(this, success);
		}
	}
	
	public delegate void PopupAdsUIDelegate(PopupAdsUI popup, bool success);
}
