using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests
{
    // Opens the shop from the main menu and taps the buy button of the item with that identifier.
    static void Buy(Behind b, string identifier)
    {
        b.Exec("tap MainMenuController.ShopButtonClicked", "wait 1");
        ShopCurrencyContentUI item = Object.FindObjectsOfType<ShopCurrencyContentUI>().First(c => c.Data.m_identifier == identifier);
        b.Call(item, "BuyButtonClicked", new GameObject("BuyButton").AddComponent<tk2dUIItem>());
        b.Exec("wait 1");
    }

    [Fact]
    public void GoldBoughtWithGems()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            int gem = ParseManager.Instance.GetGem(), gold = ParseManager.Instance.GetGold();
            Buy(b, "gold1");
            b.Exec("wait 2");
            Assert.Equal(gem - 10, ParseManager.Instance.GetGem());
            Assert.Equal(gold + 1000, ParseManager.Instance.GetGold());
            Assert.True(Behind.Find<PopupShopNoticeUI>().gameObject.activeInHierarchy);
        }
    }

    [Fact]
    public void GemPackEndsUnpaid()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            int gem = ParseManager.Instance.GetGem();
            Buy(b, "com.evmevan.alienpath.gem1");
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 2");
            Assert.Equal(gem, ParseManager.Instance.GetGem());
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("Error 13: " + Language.Get("msg_iap_error", "Message")));
        }
    }
}
