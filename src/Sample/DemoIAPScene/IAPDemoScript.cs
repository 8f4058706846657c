/*
 * Drives a demo scene that exercises IAPAgent from UI buttons: setting or clearing a user id,
 * initializing, querying products, buying the product picked in a dropdown, restoring purchases,
 * and calling loginXM. Each button handler calls IAPAgent.Instance, and each callback writes its
 * result into m_uiTextMsg. A product query fills m_shopProducts and the dropdown, which the buy
 * handler needs first. A successful purchase is confirmed at once through confirmPurchase.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class IAPDemoScript : MonoBehaviour {


	public Text m_uiTextMsg;
	public InputField m_uiUserId;
	public Dropdown m_uiDropDownList;
	private string[] _identifiers;
	/// <summary>
	/// Replaced by each successful product query; OnBuyItemClicked looks up the dropdown choice
	/// here.
	/// </summary>
	private List<IAPProduct> m_shopProducts;
	private string m_msg;

	void Start () {

		// Must run before OnSetId below, which goes through IAPAgent.Instance.
		IAPAgent.CreateInstanceIfNeeded();
		_identifiers = new string[5];
		_identifiers[0] = "consumable.01";
		_identifiers[1] = "consumable.02";
		_identifiers[2] = "nonconsumable.01";
		_identifiers[3] = "nonconsumable.02";
		_identifiers[4] = "nonconsumable.03";

		m_shopProducts = new List<IAPProduct>();

		m_msg = string.Empty;

		// Sends whatever the id field holds at startup, which may be empty.
		OnSetId();
	}

	public void OnSetId()
	{
		IAPAgent.Instance.setUserId(m_uiUserId.text);
        m_uiTextMsg.text = "Set User Id: " + m_uiUserId.text;

    }

    public void OnEmptyId()
    {
        m_uiUserId.text = string.Empty;
        IAPAgent.Instance.clearUserId();
        m_uiTextMsg.text = "empty User Id";
    }

    public void OnInitClicked()
	{
		m_uiTextMsg.text = string.Empty;
		IAPAgent.Instance.init(onInit);
	}

	public void OnIsShopInitClicked()
	{
		m_uiTextMsg.text = string.Empty;
		m_uiTextMsg.text = "Is Shop Initiated?: " + IAPAgent.Instance.isShopInit;
	}

	public void OnIsShopLoadedClicked()
	{
		m_uiTextMsg.text = string.Empty;
		m_uiTextMsg.text = "Is Shop Loaded?: " + IAPAgent.Instance.isShopLoaded;
	}

	public void OnLoginClicked()
	{
		m_uiTextMsg.text = "Login Xiao Mi";
		IAPAgent.Instance.loginXM(OnXiaoMiLoginReturned);
	}

	public void OnQueryInventoryClicked()
	{
		m_uiTextMsg.text = "Query Inventory";
		IAPAgent.Instance.requestIAPProduct(onQueryProductReturned);
	}

	public void OnBuyItemClicked()
	{
		// Matches the selected option's text against product names; before any query the list is
		// empty, so the result is -1.
		int selectedIndex = m_shopProducts.FindIndex(ni => ni.m_name == m_uiDropDownList.options[m_uiDropDownList.value].text);
		if(selectedIndex == -1)
		{
			m_uiTextMsg.text = "Wrong Selection is Clicked";
		}
		else
		{
			// The product's m_id, not its display name, is what purchaseItem receives.
			IAPAgent.Instance.purchaseItem(m_shopProducts[selectedIndex].m_id,onPurchaseItemReturn);
		}
	}

	public void OnRestoreClicked()
	{
		IAPAgent.Instance.restorePurchases(onRestorePurchaseReturn);
	}

	public void OnQuitClicked()
	{
		Application.Quit();
	}

	/// <summary>
	/// /IAP Callbacks
	/// </summary>
	/// <param name="_result">Result.</param>
	/// <param name="_error">Error.</param>


	private void onInit (IAPCode _result, string _error)
	{
		string msg = "IAP Status: " + _result.ToString();

		// A null _error also differs from string.Empty, so it too gets the message suffix.
		if(_error != string.Empty)
		{
			msg += " , Message: " + _error;
		}
		m_uiTextMsg.text = msg;
	}

	private void onPurchaseItemReturn(IAPCode result, string _error, IAPVerifiedProduct _purchaseItem)
	{
		m_msg = string.Format("onPurchaseItemReturn For Id: {0} Result: {1}, Please Confirm Purchase to make sure this IAP won't be called again.", _purchaseItem.productId, result.ToString());

		if(_error != string.Empty)
		{
			m_msg += " , Message: " + _error;
		}
		if(result == IAPCode.SUCCESS)
		{
			// Confirms only on SUCCESS; as the message text says, an unconfirmed purchase may be
			// delivered again.
			IAPAgent.Instance.confirmPurchase(_purchaseItem.productId);
		}
		m_uiTextMsg.text = m_msg;
	}

	private void onQueryProductReturned(IAPCode result, string _error, List<IAPProduct> _listOfProduct, List<IAPVerifiedProduct> _listOfOwnItems)
	{
		m_msg = "Query Result: " + result.ToString();
		if(_error != string.Empty)
		{
			m_msg += " , Message: " + _error;
		}

		if(result == IAPCode.SUCCESS && _listOfProduct != null)
		{
			if(_listOfProduct != null)
			{
				m_shopProducts = _listOfProduct;
				m_msg += ", total Product: " + _listOfProduct.Count;	
			}
			if(_listOfOwnItems != null)
			{
				m_msg += ", total Own Products: " + _listOfOwnItems.Count + ", Please consider to either consume the items or pass in things to player";	
			}
			// AddOptions appends, so options from earlier queries stay in the dropdown;
			// OnBuyItemClicked then takes the first product whose name matches.
			List<Dropdown.OptionData> itemState = new List<Dropdown.OptionData>();
			for (int i = 0; i < m_shopProducts.Count; i++) 
			{
				itemState.Add(new Dropdown.OptionData(m_shopProducts[i].m_name));
            }
			m_uiDropDownList.AddOptions(itemState);

        }
        
        m_uiTextMsg.text = m_msg;
	}



	private void onRestorePurchaseReturn(IAPCode result, string _error, List<IAPVerifiedProduct> _purchases)
	{
		m_msg = "RestorePurchasesReturn Result: " + result.ToString();
		if(_error != string.Empty)
		{
			m_msg += " , Message: " + _error;
		}

		if(result == IAPCode.SUCCESS)
		{
			m_msg += ", total Product: " + _purchases.Count + "\nContent: ";
		}

		if(_purchases != null)
		{
			for(int i = 0; i < _purchases.Count; i++)
			{
				// Each id is followed by a comma, so ids a and b print as "a,b,".
				m_msg += _purchases[i].productId + ",";
			}
		}

		m_msg += "\nall the Products Must be Confirmed after you unlock the content";

        m_uiTextMsg.text = m_msg;
    }

    private void OnXiaoMiLoginReturned(bool _isTrue)
    {
        // Shows only the bool that loginXM's callback delivers.
        m_msg = "XiaoMiLoginedReturned : " + _isTrue;
        m_uiTextMsg.text = m_msg;
    }

}
