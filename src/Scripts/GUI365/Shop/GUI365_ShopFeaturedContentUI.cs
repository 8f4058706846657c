/*
 * Fills one featured shop bundle tile from a ShopBundleData: icon, title, frame color,
 * description, bonus labels, price and a timer or purchase count. SetFeaturedContent sets the
 * fixed content and leaves the price as "..." until UpdatePriceLabel fetches store prices from
 * IAPManager. UpdateFeaturedContentUI refreshes the parts that depend on the player's state: VIP
 * subscription status, purchase counts and expiry countdowns. The CountdownTimer, subscribed in
 * Awake, keeps the timer label current on each tick. A buy click raises
 * ShopFeaturedContentCallback only when the user account is linked.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class ShopFeaturedContentUI : ShopContentUIBase
{
	public delegate void ShopFeaturedContentDelegate(ShopFeaturedContentUI content);
	/// <summary>
	/// Raised with this tile when a linked user presses buy.
	/// </summary>
	public event ShopFeaturedContentDelegate ShopFeaturedContentCallback;
	
	public tk2dBaseSprite m_frameSprite;
	public tk2dSprite m_icon;
	public tk2dTextMesh m_titleLabel;
	public tk2dTextMesh m_purchaseCountLabel;
	public tk2dTextMesh m_descLabel;
	public Text m_priceLabel;
	public Text m_priceLabel2;
	public tk2dTextMesh m_timerLabel;

	public tk2dTextMesh m_bonusLabel1;
	public tk2dTextMesh m_bonusLabel2;

	public tk2dUIItem m_buyButton;
	public GameObject m_permanentIndicator;
	public CountdownTimer m_countdownTimer;

	private ShopBundleData m_data;
	public ShopBundleData Data
	{
		get
		{
			return m_data;
		}
	}

	// =======================================
	// Init
	// =======================================
	private void Awake()
	{
		// Subscribed once here, so the timer label stays updated across repeated
		// SetFeaturedContent calls.
		m_countdownTimer.CountdownTimerCallback += CountdownTimerCallback;
	}
	// =======================================

	public void SetFeaturedContent(ShopBundleData data, PopupUIBase popup)
	{

		m_data = data;
		// Stored in the inherited controller field.
		m_controller = popup;

		// With null data, nothing on the tile changes.
		if(data != null)
		{

			m_icon.SetSprite(data.m_iconName);
			m_titleLabel.text = data.GetBundleTitle();
			
			// Placeholder shown until UpdatePriceLabel supplies the store price.
			m_priceLabel.text = "...";
			m_priceLabel2.gameObject.SetActive(false);

			if(data.m_iapType == IAP_ITEM_TYPE.REGULAR)
			{
				m_permanentIndicator.SetActive(false);
				// Regular bundles with no event id get a yellow frame if always available and a
				// blue one otherwise; event bundles get orange.
				if(data.m_eventId == string.Empty)
				{
					if(data.m_alwaysAvailable)
					{
						m_frameSprite.SetSprite("ui_plate_frm_15"); // yellow
					}
					else
					{
						m_frameSprite.SetSprite("ui_plate_frm_16"); // blue
					}
				}
				else
				{
					m_frameSprite.SetSprite("ui_plate_frm_13"); // orange
				}
			}
			else
			{
				// Non-regular bundles show the permanent indicator and an orange frame.
				m_permanentIndicator.SetActive(true);
				m_frameSprite.SetSprite("ui_plate_frm_13");
			}

			// Bundle description
			string description = data.GetBundleDescription();
			// With no bundle description, one is built from the items, e.g. values 500 and 1 give
			// two lines "<500 label> <plural name>" and "<1 label> <singular name>"; unique items
			// add their name as the first line.
			if(description == null)
			{
				description = string.Empty;

				// Unique item description
				if(data.m_iapType == IAP_ITEM_TYPE.UNIQUE_ITEM)
				{
					description += ShopBundleData.GetUniqueItemName(m_data.m_uniqueItemType) + "\n";
				}

				// General bundle description
				for(int i=0; i<data.m_itemList.Count; i++)
				{
					string itemDescription = UIUtils.ConvertToValueLabel((int)data.m_itemList[i].Value) + " " + data.m_itemList[i].GetItemName((int)data.m_itemList[i].Value > 1);

					// No newline after the last item, so the label has no blank trailing line.
					if(i != data.m_itemList.Count -1)
					{
						itemDescription += "\n";
					}

					description += itemDescription;
				}
			}

			if(data.IsSubscription())
			{
				// Subscriptions get a "daily receive" line placed before the description.
				description = Language.Get("ui_daily_receive", "Common") + "\n" + description;
			}
			
			m_descLabel.text = description;

			if(data.m_purchaseBonusItem != null)
			{
				// The parent object is toggled so the label's container shows or hides with it.
				m_bonusLabel1.transform.parent.gameObject.SetActive(true);
				string bonusDesc = UIUtils.ConvertToValueLabel((int)data.m_purchaseBonusItem.Value) + " " + data.m_purchaseBonusItem.GetItemName((int)data.m_purchaseBonusItem.Value > 1);
				m_bonusLabel1.text = bonusDesc;
			}
			else
			{
				m_bonusLabel1.transform.parent.gameObject.SetActive(false);
			}

			// Only the first special bonus item is shown, and only for VIP players; a VIP level 1
			// whose VIP is not expired does not see it.
			if(ParseManager.Instance.GetVIPLevel() > 0 && data.m_specialBonusItemList != null && data.m_specialBonusItemList.Count > 0)
			{
				if(ParseManager.Instance.GetVIPLevel() == 1 && !ParseManager.Instance.IsVIPExpired())
				{
					m_bonusLabel2.gameObject.SetActive(false);
				}
				else
				{
					m_bonusLabel2.gameObject.SetActive(true);
					string bonusDesc = UIUtils.ConvertToValueLabel((int)data.m_specialBonusItemList[0].Value) + " " + data.m_specialBonusItemList[0].GetItemName((int)data.m_specialBonusItemList[0].Value > 1);
					m_bonusLabel2.text = bonusDesc;
				}
			}
			else
			{
				m_bonusLabel2.gameObject.SetActive(false);
			}
			
			// Updates the Featured Content UI
			UpdateFeaturedContentUI();
		}
	}

	/// <summary>
	/// Hides the timer and purchase count first, so each branch turns on only what applies to this
	/// bundle.
	/// </summary>
	public void UpdateFeaturedContentUI()
	{
		if(m_data != null)
		{
			m_countdownTimer.gameObject.SetActive(false);
			m_purchaseCountLabel.gameObject.SetActive(false);

			if(m_data.m_iapType == IAP_ITEM_TYPE.REGULAR)
			{

				// VIP
				if(m_data.IsSubscription())
				{
					// While VIP is valid the buy button is disabled and the label shows the days
					// left; zero or fewer days, or no expiry date, leaves it empty.
					if(ParseManager.Instance.IsVIPValid())
					{
						m_priceLabel.text = Language.Get("ui_subscribed", "Common");
						UIUtils.SetButtonEnabled(m_buyButton, false, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);

						DateTime vipExpiryDate;
						if(ParseManager.Instance.GetVIPExpiryDate(out vipExpiryDate))
						{
							int numDayLeft = TimeManager.Instance.CalculateDaysToTargetDate(vipExpiryDate);
							if(numDayLeft > 0)
							{
								m_timerLabel.text = numDayLeft + " " + Language.Get("ui_days", "Common");
							}
							else
							{
								m_timerLabel.text = string.Empty;
							}
						}
						else
						{
							m_timerLabel.text = string.Empty;
						}
					}
					else
					{
						m_timerLabel.text = string.Empty;
						UIUtils.SetButtonEnabled(m_buyButton, true, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
					}
					
				}
				// Normal IAP
				else
				{
					// Limited number of purchases
					if(m_data.m_maxPurchaseCount > 0 && !m_data.m_isOneTimePurchase)
					{
						m_purchaseCountLabel.gameObject.SetActive(true);
						int purchaseCount = ParseManager.Instance.GetIAPPurchaseCount(m_data.m_bundleId);
						m_purchaseCountLabel.text = "(" + purchaseCount.ToString() + "/" + m_data.m_maxPurchaseCount.ToString() + ")";
					}
					
					// Update IAP Upgrade Expiry Timer based on Local Time
					if(!m_data.IsEventBundle())
					{
						DateTime oldDateUTC = TimeManager.Instance.GetCurrentDate();
						DateTime newDate = new DateTime();
						
						if(ParseManager.Instance.GetIAPExpiryDate(m_data.m_bundleId, out newDate))
						{
							Debug.Log(m_data.m_bundleId + " : " + oldDateUTC.ToString() + " | " + newDate.ToString());

							m_countdownTimer.gameObject.SetActive(true);
							m_countdownTimer.InitTimer(oldDateUTC, newDate);
							m_timerLabel.text = m_countdownTimer.ToString();
						}
						else
						{
							Debug.LogWarning("IAP " + m_data.m_bundleId + " Expiry Date not found!");
						}
					}
					// Event IAPs
					else
					{
						// Event bundles count down to the start of the next UTC day.
						DateTime oldDate = TimeManager.Instance.GetCurrentUTC();
						DateTime newDate = TimeManager.Instance.GetNextDayUTC();

						m_countdownTimer.gameObject.SetActive(true);
						m_countdownTimer.InitTimer(oldDate, newDate);
						m_timerLabel.text = m_countdownTimer.ToString();
					}
				}
			}
			// Unique Purchases
			else
			{
				// A unique bundle already bought disables the buy button; otherwise it counts down
				// to its expiry and enables the button.
				int purchaseCount = ParseManager.Instance.GetIAPPurchaseCount(m_data.m_bundleId);
				if(purchaseCount > 0)
				{
					m_timerLabel.text = string.Empty;
					UIUtils.SetButtonEnabled(m_buyButton, false, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
				}
				else
				{
					DateTime oldDate = TimeManager.Instance.GetCurrentDate();
					DateTime newDate = new DateTime();
					if(ParseManager.Instance.GetIAPExpiryDate(m_data.m_bundleId, out newDate))
					{
						m_countdownTimer.gameObject.SetActive(true);
						m_countdownTimer.InitTimer(oldDate, newDate);
						m_timerLabel.text = m_countdownTimer.ToString();
						UIUtils.SetButtonEnabled(m_buyButton, true, BUTTON_STYLE.GREEN, BUTTON_STYLE.DARK_GREY);
					}
					else
					{
						Debug.LogWarning("Unique IAP Expiry Date not found!");
					}
				}
			}
		}
	}

	/// <summary>
	/// Regular bundles always show the store price; unique bundles already bought show "purchased"
	/// instead.
	/// </summary>
	public override void UpdatePriceLabel()
	{
		if(m_data != null)
		{
			// Normal IAP Purchases
			if(m_data.m_iapType == IAP_ITEM_TYPE.REGULAR)
			{
				m_priceLabel.text = IAPManager.Instance.GetPrice(m_data.m_identifier);

				// A reference identifier adds a second price label from another store product.
				if(!string.IsNullOrEmpty(m_data.m_refIdentifier))
				{
					// Reference Show Price
					m_priceLabel2.gameObject.SetActive(true);
					m_priceLabel2.text = IAPManager.Instance.GetPrice(m_data.m_refIdentifier);
				}
			}
			// Unique Purchases
			else
			{
				int purchaseCount = ParseManager.Instance.GetIAPPurchaseCount(m_data.m_bundleId);
				if(purchaseCount > 0)
				{
					m_priceLabel.text = Language.Get("ui_purchased", "Common");
				}
				else
				{
					m_priceLabel.text = IAPManager.Instance.GetPrice(m_data.m_identifier);
				}
			}
		}
	}

	// =======================================
	// Handler
	// =======================================

	/// <summary>
	/// Notifys the content callback.
	/// </summary>
	protected override void NotifyContentCallback ()
	{
		// Only raised with a subscriber attached.
		if(ShopFeaturedContentCallback != null)
		{
			ShopFeaturedContentCallback(this);
		}
	}

	/// <summary>
	/// Countdown Timer callback.
	/// </summary>
	/// <param name="timer">Timer.</param>
	private void CountdownTimerCallback (CountdownTimer timer)
	{
		// Keeps the label in step with each tick of the countdown.
		m_timerLabel.text = timer.ToString();
	}	

	/// <summary>
	/// Buy button clicked
	/// </summary>
	/// <param name="item">Item.</param>
	private void BuyButtonClicked(tk2dUIItem item)
	{
		// The shared click handling runs first; unlinked accounts then get the IAP warning instead
		// of the purchase callback.
		ButtonClicked(item);
		if(ParseManager.Instance.IsUserAccountLinked())
		{
			NotifyContentCallback();
		}
		else
		{
			ShowIAPWarningPopup();
		}
	}
}
