/*
 * Buys and converts currencies through the shop, spark and promotion popups, claims a daily
 * mission, reads the quest tab, and claims a gift mail, all by tapping real buttons under the
 * Behind harness. Each test makes a guest, reads balances from ParseManager, then acts through
 * taps and waits. It then checks the new balances and on-screen labels. Store packs are checked to
 * end unpaid. The subscription test sets StandardPurchasingModule.TestPurchasesSucceed only inside
 * a try block and clears it in finally, so later code sees it off.
 */
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    // Opens the shop from the main menu and taps the buy button of the item with that identifier.
    static void Buy(Behind b, string identifier)
    {
        b.Exec("tap MainMenuController.ShopButtonClicked", "wait 1");
        // First throws when no row has the identifier, which stops the test at once.
        ShopCurrencyContentUI item = Object.FindObjectsOfType<ShopCurrencyContentUI>().First(c => c.Data.m_identifier == identifier);
        // A row shows either a gem or a gold buy button; the gem button is taken whenever it is
        // active.
        Assert.True((item.m_buyGemButton.activeSelf ? item.m_buyGemButton : item.m_buyGoldButton).GetComponent<tk2dUIItem>().SimulateClick());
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
            // The gold1 row is expected to take 10 gems and add 1000 gold.
            Assert.Equal(gem - 10, ParseManager.Instance.GetGem());
            Assert.Equal(gold + 1000, ParseManager.Instance.GetGold());
            Assert.True(Behind.Find<PopupShopNoticeUI>().gameObject.activeInHierarchy);

            // Two sparks from spirit spend the gold; a third opens the gold shop, whose rows sell gold for gems.
            ParseManager.Instance.SetGold(2000);
            // These set a known start. The 150-gem row must be refused, leaving 50 gems, and the
            // 45-gem row leaves 50 - 45 = 5. Gold ends at exactly 5000 only if the three
            // conversions spent all 2000.
            ParseManager.Instance.SetGem(50);
            for (int i = 0; i < 3; i++)
                b.Exec("tap MainMenuController.SparkButtonClicked", "wait 1", "tap PopupSparkUI.SpiritButtonClicked", "wait 1",
                    "tap PopupConvertSparkUI.ConfirmButtonClicked", "wait 3");
            // The cast throws if the mini gold shop is not the top popup after the third
            // conversion.
            PopupShopMini mini = (PopupShopMini)Behind.Find<PopupManager>().GetTopPopup();
            ShopCurrencyContentUI[] rows = mini.GetComponentsInChildren<ShopCurrencyContentUI>();
            // 150 gems exceed the 50 held, so the purchase must show the no-gems message and leave
            // the gems untouched.
            Assert.True(rows[1].m_buyGoldButton.GetComponent<tk2dUIItem>().SimulateClick()); // 20,000 coins for 150 gems
            b.Exec("wait 2");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith(": " + Language.Get("msg_no_gems", "Message")));
            Assert.Equal(50, ParseManager.Instance.GetGem());
            // The message box is dismissed before the next row is tapped.
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1");
            Assert.True(rows[0].m_buyGoldButton.GetComponent<tk2dUIItem>().SimulateClick()); // 5,000 coins for 45 gems
            b.Exec("wait 3");
            Assert.Equal(5, ParseManager.Instance.GetGem());
            Assert.Equal(5000, ParseManager.Instance.GetGold());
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
            // Confirming the message box afterwards leaves the gem count as it was, with Error 13
            // shown.
            Buy(b, "com.evmevan.alienpath.gem1");
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 2");
            Assert.Equal(gem, ParseManager.Instance.GetGem());
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("Error 13: " + Language.Get("msg_iap_error", "Message")));

            // Past the second planet's first level, the main menu shows the promotions; the starter bundle's ends unpaid too.
            ParseManager.Instance.SetLevelProgress(ZONE_TYPE.ZONE_1, ZONE_DIFFICULTY_TYPE.NORMAL, 0, LEVEL_STATUS.COMPLETED);
            // The trip to the gallery and back returns to a main menu shown after the progress was
            // set, where the promotion items are then searched.
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1", "tap MainMenuController.GalleryButtonClicked", "wait 4",
                "tap GalleryMenuController.BackButtonClicked", "wait 4");
            // First throws if the starter promotion is not shown, which stops the test.
            PromotionItem starter = Object.FindObjectsOfType<PromotionItem>().First(p => p.PromotionData.m_promoId == "promo_starter");
            Assert.True(starter.GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("wait 2");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_titleLabel: Starter Bundle"));
            Assert.True(Behind.Find<PopupShopPromotion>().GetComponentInChildren<ShopFeaturedContentUI>().m_buyButton.GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 2");
            Assert.Equal(gem, ParseManager.Instance.GetGem());
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("Error 13: " + Language.Get("msg_iap_error", "Message")));
        }
    }

    [Fact]
    public void PaidSubscriptionMakesVip()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            int gem = ParseManager.Instance.GetGem();
            PopupManager popups = Behind.Find<PopupManager>();
            // The subscribe popup is opened directly through PopupManager, not from a menu button.
            popups.ShowPopup(popups.GetPopup(POPUP_TYPE.SHOP_SUBSCRIBE), true, true);
            StandardPurchasingModule.TestPurchasesSucceed = true;
            // The flag is cleared in finally, so a failing tap does not leave test purchases
            // succeeding.
            try { b.Exec("tap PopupShopSubscribe.ConfirmButtonClicked", "wait 3"); }
            finally { StandardPurchasingModule.TestPurchasesSucceed = false; }
            Assert.Equal(1, ParseManager.Instance.GetVIPLevel());
            // Only an increase in gems is checked, not the amount.
            Assert.True(ParseManager.Instance.GetGem() > gem);
            Assert.True(Behind.Find<PopupShopNoticeUI>().gameObject.activeInHierarchy);
        }
    }

    [Fact]
    public void SparkMadeFromSpirit()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            int spirit = ParseManager.Instance.GetSpirit(), gold = ParseManager.Instance.GetGold();
            b.Exec("tap MainMenuController.SparkButtonClicked", "wait 1", "tap PopupSparkUI.SpiritButtonClicked", "wait 1",
                "tap PopupConvertSparkUI.ConfirmButtonClicked", "wait 3");
            // One conversion takes CONVERT_SPIRIT_TO_SPARKS spirit and
            // CONVERT_SPIRIT_TO_SPARKS_PRICE gold and yields one small spark, so the sum across
            // all colours is 1.
            Assert.Equal(spirit - Global.GameData.CONVERT_SPIRIT_TO_SPARKS, ParseManager.Instance.GetSpirit());
            Assert.Equal(gold - Global.GameData.CONVERT_SPIRIT_TO_SPARKS_PRICE, ParseManager.Instance.GetGold());
            Assert.Equal(1, ParseManager.Instance.GetSmallColorSparks().Sum());
            // The spirit label must match the saved value after the conversion.
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_spiritLabel: " + ParseManager.Instance.GetSpirit()));
        }
    }

    [Fact]
    public void GuildTabShowsTheGuildItems()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            b.Exec("tap MainMenuController.ShopButtonClicked", "wait 1");
            // The shop first opens on a tab with no guild root.
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_guildRoot"));
            Assert.True(Behind.Find<PopupShopUI>().m_tabGroup.ToggleBtns[(int)SHOP_MENU_VIEW_TYPE.FEATURED].uiItem.SimulateClick());
            b.Exec("wait 1");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_titleLabel: Alien Suit Bundle")); // a bundle without a purchase bonus shows too
            // The enum value is the tab's index in ToggleBtns, and the same cast picks the
            // featured tab above.
            Assert.True(Behind.Find<PopupShopUI>().m_tabGroup.ToggleBtns[(int)SHOP_MENU_VIEW_TYPE.GUILD].uiItem.SimulateClick());
            b.Exec("wait 1");
            Assert.Contains("PopupManager/SHOP_ALL(Clone)/m_guildRoot/ShopCurrencyContent(Clone)/m_titleLabel: EPIC POWER CARD", b.Game.Screen());
            // The guild tab shows only guild items and the guild coin bar, which is 0 for a new
            // guest; the currency rows and the gold and spirit labels are gone.
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_currencyRoot"));
            Assert.Contains("PopupManager/SHOP_ALL(Clone)/m_resourceToolbar/m_guildCoinBar/m_guildCoinLabel: 0", b.Game.Screen());
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_goldLabel") || l.Contains("m_spiritLabel"));
        }
    }
}

public class AchievementTests
{
    [Fact]
    public void DailyMissionRewardClaimed()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            // Holds the count of done missions against the list size; with 5 missions, formatting
            // 0 gives m_countLabel: 0/5.
            string cleared = "m_countLabel: {0}/" + Global.DailyMissionList.Count;
            b.Exec("tap MainMenuController.AchievementButtonClicked", "wait 1");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith(string.Format(cleared, 0)));
            // The popup is hidden before progress changes, so the count is read again from a newly
            // opened popup.
            Behind.Find<PopupManager>().HidePopup(true, false);
            // Three completions are recorded in SessionManager before CheckAllAchievements runs;
            // the count moving from 0 to 1 shows d_level_complete was met.
            for (int i = 0; i < 3; i++) Singleton<SessionManager>.Instance.SetTotalLevelComplete(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL);
            Singleton<AchievementManager>.Instance.CheckAllAchievements();
            // Gold is read before the claim, so the difference is the mission's reward alone.
            int gold = ParseManager.Instance.GetGold();
            b.Exec("wait 1", "tap MainMenuController.AchievementButtonClicked", "wait 1");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith(string.Format(cleared, 1)));
            // Some rows have null AchievementData, so that is checked before m_id is read.
            AchievementContentUI mission = Object.FindObjectsOfType<AchievementContentUI>().First(c => c.AchievementData != null && c.AchievementData.m_id == "d_level_complete");
            Assert.Equal(Language.Get("ui_claim", "Common"), mission.m_buttonLabel.text);
            Assert.True(mission.m_button.SimulateClick());
            b.Exec("wait 2");
            // The d_level_complete claim pays 500 gold and saves the mission as CLAIMED.
            Assert.Equal(gold + 500, ParseManager.Instance.GetGold());
            Assert.Equal(ACHIEVEMENT_STATUS.CLAIMED, ParseManager.Instance.GetDailyMissionStatus("d_level_complete"));
            Assert.Equal(Language.Get("ui_claimed", "Common"), mission.m_buttonLabel.text);
            // Each daily mission still shows exactly one button or progress label after the claim,
            // so the count equals the list size.
            Assert.Equal(Global.DailyMissionList.Count, b.Game.Screen().Count(l => l.Contains("/m_buttonLabel: ") || l.Contains("/m_progressLabel: ")));
        }
    }

    [Fact]
    public void QuestsTabShowsTheQuests()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            b.Exec("tap MainMenuController.AchievementButtonClicked", "wait 1");
            Assert.True(Behind.Find<PopupAchievementUI>().m_tabGroup.ToggleBtns[(int)ACHIEVEMENT_MENU_VIEW_TYPE.QUEST].uiItem.SimulateClick());
            b.Exec("wait 1");
            // The quest tab lists its content under m_questRoot, and the daily root is no longer
            // shown.
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_questRoot/AchievementContent(Clone)/m_contentLabel2: Complete 5 levels."));
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_dailyRoot"));
        }
    }
}

public class MailboxTests
{
    [Fact]
    public void GiftMailReadAndClaimed()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            // The game's server leaves the player a gift mail.
            ParseUtils.CreateGMGiftRequest(ParseUser.CurrentUser.ObjectId, "Gift", "A gift for you", "Thanks for playing!",
                new ShopItem(SHOP_ITEM_TYPE.GEM, 50)).SaveAsync().Wait();
            // Gems are read after the gift is stored and before the mailbox opens.
            int gem = ParseManager.Instance.GetGem();
            b.Exec("tap MainMenuController.MailButtonClicked", "wait 1");
            PopupMailboxUI box = Behind.Find<PopupMailboxUI>();
            // The gift mail is listed on the NOTICE tab.
            Assert.True(box.m_tabGroup.ToggleBtns[(int)MAILBOX_MENU_VIEW_TYPE.NOTICE].uiItem.SimulateClick());
            b.Exec("wait 1");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_contentLabel2: A gift for you"));
            Assert.True(Behind.Find<MailboxContentUI>().m_openButton.SimulateClick());
            b.Exec("wait 1");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_description: Thanks for playing!"));
            // Confirming the notice claims the gift: 50 gems are added and the notice list is
            // emptied.
            b.Exec("tap PopupNoticeBox.ConfirmButtonClicked", "wait 2");
            Assert.Equal(gem + 50, ParseManager.Instance.GetGem());
            Assert.Empty(FriendManager.Instance.NoticeList);
            // Single also checks that the server holds exactly one GMGiftRequest row.
            Assert.True(ParseObject.GetQuery("GMGiftRequest").FindAsync().Result.Single().Get<bool>("IsClaimed"));
        }
    }
}
