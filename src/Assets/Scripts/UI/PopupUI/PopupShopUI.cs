/*
 * Builds and runs a shop popup with three tabs, each backed by its own root object and pool of row
 * components: currency packs, featured bundles and guild items. Awake instantiates every row once
 * from the shared shop data and wires each row's click callback to a purchase call.
 * PopupAboutToShow refreshes which featured bundles are visible, and switching tabs through the
 * toggle group calls SetViewType and then UpdatePriceLabels. After a purchase, only the featured
 * tab rebuilds its list, because a bundle can reach its purchase limit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PopupShopUI : PopupShopBase {

	public GameObject m_contentCurrencyPrefab;
	public GameObject m_contentFeaturedPrefab;
	public GameObject m_contentGuildCurrencyPrefab;

	public ResourceToolbar m_resourceToolbar = null;
	public tk2dUIScrollableArea m_scrollArea = null;

	public tk2dUIToggleButtonGroup m_tabGroup = null;

	public GameObject m_currencyRoot = null;
	public GameObject m_featuredRoot = null;
	public GameObject m_guildRoot = null;

	private List<ShopCurrencyContentUI> m_shopContentList = null;
	private List<ShopFeaturedContentUI> m_featuredContentList = null;
	private List<ShopCurrencyContentUI> m_guildContentList = null;

	private SHOP_MENU_VIEW_TYPE m_view = SHOP_MENU_VIEW_TYPE.CURRENCY;
	private ShopCollectionData m_shopData = null;

	public float m_shopContentGap = 100.0f;
	public float m_featuredContentGap = 300.0f;

	/// <summary>
	/// Rows are created once here and reused for the popup's lifetime; the shared pos vector keeps
	/// x and z at zero, and only y is rewritten per row.
	/// </summary>
	protected override void Awake () {
		base.Awake ();
		m_shopData = Global.ShopCollectionData;
		// create currency content
		m_shopContentList = new List<ShopCurrencyContentUI> (10);
		m_featuredContentList = new List<ShopFeaturedContentUI> (5);
		m_guildContentList = new List<ShopCurrencyContentUI> (10);
		Transform shopRoot = m_currencyRoot.transform;
		Transform featuredRoot = m_featuredRoot.transform;
		Transform guildRoot = m_guildRoot.transform;
		Vector3 pos = Vector3.zero;
		for (int i = 0; i < m_shopData.m_currencyList.Count; i++) {                 
			GameObject go = (GameObject)GameObject.Instantiate(m_contentCurrencyPrefab, Vector3.zero, Quaternion.identity);
			go.transform.parent = shopRoot;
			// Rows stack downward by a fixed gap, e.g. with the default gap of 100 the fourth row
			// (i = 3) sits at y = -300.
			pos.y = i * (-m_shopContentGap);
			go.transform.localPosition = pos;
			ShopCurrencyContentUI content = go.GetComponent<ShopCurrencyContentUI> ();
			content.ShopCurrencyContentCallback += ShopCurrencyContentCallback;
			content.SetCurrencyContent(m_shopData.m_currencyList[i], this);
			m_shopContentList.Add(content);                
		}

		// create featured bundle content
		for (int i = 0; i < m_shopData.m_bundleList.Count + m_shopData.m_eventBundleList.Count; i++)
		{
			GameObject go = (GameObject)GameObject.Instantiate(m_contentFeaturedPrefab, Vector3.zero, Quaternion.identity);
			go.transform.parent = featuredRoot;
			go.transform.localPosition = Vector3.zero;
			ShopFeaturedContentUI content = go.GetComponent<ShopFeaturedContentUI> ();
			content.ShopFeaturedContentCallback += ShopFeaturedContentCallback;
			m_featuredContentList.Add(content);
		}

		// Create guild currency content
		for( int i = 0; i < m_shopData.m_guildItemList.Count; ++i )
		{
			// Don't add an event button if the event isn't running
			if(m_shopData.m_guildItemList[i].m_item.ItemType == SHOP_ITEM_TYPE.EVENT_BOX && !EventLevelManager.Instance.GetIsEventRunning())
			{
				continue;
			}
			GameObject go = (GameObject)GameObject.Instantiate(m_contentGuildCurrencyPrefab, Vector3.zero, Quaternion.identity);
			go.transform.parent = guildRoot;
			// The offset uses the source index i rather than the number of rows added.
			pos.y = i * (-m_shopContentGap);
			go.transform.localPosition = pos;
			ShopCurrencyContentUI content = go.GetComponent<ShopCurrencyContentUI> ();
			content.ShopCurrencyContentCallback += ShopGuildContentCallback;
			content.SetCurrencyContent(m_shopData.m_guildItemList[i], this);
			m_guildContentList.Add(content);
		}
		
		
		m_resourceToolbar.OnResourceGoldButtonClicked += OnResourceGoldButtonClicked;
		m_resourceToolbar.OnResourceGemButtonClicked += OnResourceGemButtonClicked;
	}

	public override void PopupAboutToShow () {
		base.PopupAboutToShow ();
		UpdateFeaturedBundleList ();
		UpdateRankBonusLabel ();
	}

	/// <summary>
	/// Visible bundles are packed from the top with index as the next free slot: first qualifying
	/// event bundles, then regular bundles. E.g. one event bundle plus two timed bundles fill slots
	/// 0, 1 and 2 at y = 0, -300 and -600 with the default gap.
	/// </summary>
	private void UpdateFeaturedBundleList() {
		int index = 0;
		DateTime currentDate = TimeManager.Instance.GetCurrentDate ();
		if(EventLevelManager.Instance.GetIsEventRunning())
		{
			for (int i = 0; i < m_shopData.m_eventBundleList.Count; i++)
			{
				// An event bundle is shown only if it belongs to the running event, matches that
				// day's bundle id, and has been bought fewer times than its limit.
				if (EventLevelManager.Instance.GetEventId() == m_shopData.m_eventBundleList[i].m_eventId
					&& EventLevelManager.Instance.GetEventDayBundleId() == m_shopData.m_eventBundleList[i].m_bundleId
					&& ParseManager.Instance.GetIAPPurchaseCount(m_shopData.m_eventBundleList[i].m_bundleId) < m_shopData.m_eventBundleList[i].m_maxPurchaseCount)
				{
					Vector3 pos = m_featuredContentList[index].transform.localPosition;
					m_featuredContentList[index].gameObject.SetActive(true);
					m_featuredContentList[index].SetFeaturedContent(m_shopData.m_eventBundleList[i], this);
					pos.y = index * (-m_featuredContentGap);
					m_featuredContentList[index].transform.localPosition = pos;
					index++;
				}
			}
		}
		
		
		for (int i = 0; i < m_shopData.m_bundleList.Count; i++) {
			// index can't run past the pool, because it is at most the number of bundles already
			// examined and the pool was sized to the total bundle count.
			Vector3 pos = m_featuredContentList[index].transform.localPosition;
			bool isWithinTime = m_shopData.m_bundleList[i].IsBundleWithinTime(currentDate);
			if (isWithinTime)
			{
				int maxCount = m_shopData.m_bundleList[i].m_maxPurchaseCount;
				
				// List shop bundle if not over max purchase count (if max purchase count is 0, then organic)
				if (maxCount == 0 || ParseManager.Instance.GetIAPPurchaseCount(m_shopData.m_bundleList[i].m_bundleId) < maxCount) {
					m_featuredContentList[index].gameObject.SetActive (true);
					m_featuredContentList[index].SetFeaturedContent(m_shopData.m_bundleList[i], this);
					pos.y = index * (-m_featuredContentGap);
					m_featuredContentList[index].transform.localPosition = pos;
					index++;
				}
			}
		}
		
		// deactivate others
		for (int i = index; i < m_featuredContentList.Count; i++) {
			m_featuredContentList[i].SetFeaturedContent(null, null);
			m_featuredContentList[i].gameObject.SetActive(false);
		}
	}

	private void UpdateRankBonusLabel() {
		for (int i = 0; i < m_shopContentList.Count; i++) {
			m_shopContentList[i].SetLastGuildRank(GuildManager.Instance.GetGuildLastRankForShop());
		}
	}

	/// <summary>
	/// m_view is assigned first because ShopContentGap, read in UpdateScrollerLength, depends on
	/// it.
	/// </summary>
	public void SetViewType(SHOP_MENU_VIEW_TYPE view) {
		m_view = view;
		int contentCount = 0;
		switch (m_view) {
			case SHOP_MENU_VIEW_TYPE.CURRENCY:
				m_resourceToolbar.SetResourceView(RESOURCE_VIEW.GOLD | RESOURCE_VIEW.GEM);
				m_currencyRoot.SetActive(true);
				m_featuredRoot.SetActive(false);
				m_guildRoot.SetActive(false);
				contentCount = m_shopContentList.Count;
				break;
			case SHOP_MENU_VIEW_TYPE.FEATURED:
				m_resourceToolbar.SetResourceView(RESOURCE_VIEW.GOLD | RESOURCE_VIEW.GEM);
				m_featuredRoot.SetActive(true);
				m_currencyRoot.SetActive(false);
				m_guildRoot.SetActive(false);
				// Hidden pooled rows stay as children of the featured root, so only active ones
				// count toward the scroll length.
				for(int i = 0; i < m_featuredContentList.Count; ++i )
				{
					if( m_featuredContentList[i].gameObject.activeSelf)
					{
						++contentCount;
					}
				}
				break;
			case SHOP_MENU_VIEW_TYPE.GUILD:
				m_resourceToolbar.SetResourceView(RESOURCE_VIEW.GEM | RESOURCE_VIEW.GUILD_COIN);
				m_guildRoot.SetActive(true);
				m_currencyRoot.SetActive(false);
				m_featuredRoot.SetActive(false);
				contentCount = m_guildContentList.Count;
				break;
		}
		// Every tab change scrolls back to the start before the content length is recomputed.
		m_scrollArea.Value = 0.0f;
		UpdateScrollerLength(contentCount);
	}
	
	/// <summary>
	/// The length is the row count times the current tab's gap plus a shared offset, e.g. 6
	/// currency rows give 600 plus the offset.
	/// </summary>
	private void UpdateScrollerLength(int count) {
		m_scrollArea.ContentLength = Mathf.Abs(ShopContentGap * count) + UIUtils.GetScrollingOffset();
	}

	/// <summary>
	/// Selected tabs are drawn white and others gray; the button needs a tk2dBaseSprite on itself
	/// and a tk2dTextMesh among its children.
	/// </summary>
	private void SetTabButtonToggle(tk2dUIToggleButton btn, bool isToggled) {
		Color color = Color.white;
		if (!isToggled) {
			color = Color.gray;
		}

		tk2dBaseSprite sprite = btn.GetComponent<tk2dBaseSprite>();
		sprite.color = color;
		
		tk2dTextMesh label = btn.GetComponentInChildren<tk2dTextMesh>();
		label.color = color;
	}

	/// <summary>
	/// Gold packs sit at the far end of the currency list, so the scroll value is set to 1.
	/// </summary>
	public void JumpToGold() {
		if (m_view == SHOP_MENU_VIEW_TYPE.CURRENCY) { // if current tab is SHOP_MENU_VIEW_TYPE.CURRENCY, just scroll
			m_scrollArea.Value = 1.0f;
		} else { // otherwise we need to switch tab
			// The enum value doubles as the tab index, and OnFriendTabButtonsToggle casts it back
			// the same way, so tab order must match SHOP_MENU_VIEW_TYPE order.
			m_tabGroup.SelectedIndex = (int)SHOP_MENU_VIEW_TYPE.CURRENCY;
		}
	}

	public void JumpToGem() {
		if (m_view == SHOP_MENU_VIEW_TYPE.CURRENCY) { // if current tab is SHOP_MENU_VIEW_TYPE.CURRENCY, just scroll
			// Gems are at the start of the currency list, so the scroll value is set to 0.
			m_scrollArea.Value = 0.0f;
		} else { // otherwise we need to switch tab
			m_tabGroup.SelectedIndex = (int)SHOP_MENU_VIEW_TYPE.CURRENCY;
		}
	}

	protected override void UpdatePriceLabels ()
	{
		switch (m_view) {
		case SHOP_MENU_VIEW_TYPE.CURRENCY:
			for (int i = 0; i < m_shopContentList.Count; i++) {
				m_shopContentList[i].UpdatePriceLabel();
			}
			break;
			
		case SHOP_MENU_VIEW_TYPE.FEATURED:
			for (int i = 0; i < m_featuredContentList.Count; ++i) {
				m_featuredContentList[i].UpdatePriceLabel();
			}
			break;
			
		// Guild rows get no price refresh here; only the resource toolbar below is updated.
		case SHOP_MENU_VIEW_TYPE.GUILD:
			break;
		}
		
		m_resourceToolbar.UpdateResourceLabels ();
	}

	public override void PurchaseSuccess() {
		switch (m_view) {
		case SHOP_MENU_VIEW_TYPE.CURRENCY:
			break;
		case SHOP_MENU_VIEW_TYPE.FEATURED:
			// A featured purchase may push a bundle to its purchase limit, so the list is rebuilt
			// to hide it before the prices are refreshed.
			UpdateFeaturedBundleList();
			UpdatePriceLabels();
			break;
		case SHOP_MENU_VIEW_TYPE.GUILD:
			break;
		}
	}

	/// <summary>
	/// Currency and guild rows share one spacing, and featured rows use the larger featured
	/// spacing.
	/// </summary>
	float ShopContentGap
	{
		get
		{
			if(m_view == SHOP_MENU_VIEW_TYPE.CURRENCY || m_view == SHOP_MENU_VIEW_TYPE.GUILD)
			{
				return m_shopContentGap;
			}
			return m_featuredContentGap;
		}
	}

	#region input_callbacks
	public void GoldButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		JumpToGold();
	}

	public void GemButtonClicked(tk2dUIItem item) {
		ButtonClicked(item);
		JumpToGem();
	}

	/// <summary>
	/// Tints every tab for its selection state, switches the view to the selected index, then
	/// refreshes the prices for that view.
	/// </summary>
	public void OnFriendTabButtonsToggle(tk2dUIToggleButtonGroup group) {
		for (int i = 0; i < group.ToggleBtns.Length; i++) {
			SetTabButtonToggle(group.ToggleBtns[i], group.SelectedIndex == i);
		}
		SetViewType((SHOP_MENU_VIEW_TYPE)group.SelectedIndex);
		UpdatePriceLabels();
	}

	void OnResourceGoldButtonClicked ()
	{
		JumpToGold();
	}

	void OnResourceGemButtonClicked ()
	{
		JumpToGem ();
	}

	/// <summary>
	/// Currency and featured rows go through the real-money purchase path, and guild rows use
	/// PurchaseGuildItem instead.
	/// </summary>
	public void ShopCurrencyContentCallback(ShopCurrencyContentUI content) {
		PurchaseIAP (content.Data);
	}

	public void ShopFeaturedContentCallback(ShopFeaturedContentUI content) {
		PurchaseIAP (content.Data);
	}

	public void ShopGuildContentCallback(ShopCurrencyContentUI content) {
		PurchaseGuildItem (content.Data);
	}
	#endregion
}
