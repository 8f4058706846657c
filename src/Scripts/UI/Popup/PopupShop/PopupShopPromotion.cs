/*
 * Shows one featured bundle. Awake instantiates the content prefab under m_contentRoot and
 * subscribes to its callback, and SetShopBundleData fills it. A tap on the content passes its Data
 * to the base purchase flow, and a completed purchase hides the popup.
 */
using UnityEngine;
using DG.Tweening;
using BestHTTP;

public class PopupShopPromotion : PopupShopBase
{
    public GameObject m_contentPrefab = null;
    public Transform m_contentRoot = null;

    private ShopFeaturedContentUI m_content = null;

    protected override void Awake()
    {
        base.Awake();

        GameObject g = Instantiate(m_contentPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        g.transform.parent = m_contentRoot;
        g.transform.localPosition = Vector3.zero;
        g.transform.localScale = Vector3.one;

        m_content = g.GetComponent<ShopFeaturedContentUI>();
        m_content.ShopFeaturedContentCallback += ShopFeaturedContentCallback;
    }

    protected override void UpdatePriceLabels()
    {
        m_content.UpdatePriceLabel();
    }

    public override void PurchaseSuccess()
    {
        m_manager.HidePopup();
    }

    public void SetShopBundleData(ShopBundleData data)
    {
        m_content.SetFeaturedContent(data, this);
    }

    private void ShopFeaturedContentCallback(ShopFeaturedContentUI content)
    {
        PurchaseIAP(content.Data);
    }
}
