/*
 * Drives the main menu and the scenes opened from it through a Behind session: planets and level
 * info, the main and sub buttons, stamina refills, the supply ship, the card shop and the gallery.
 * Helpers bring a new guest past the opening story to the main menu, to level 1's info with too
 * little stamina, or into the card shop, and each test goes on from there. Checks read
 * Game.Screen() lines through Sees or the game's singletons, with private fields read through
 * Behind.Get. Gem and stamina numbers follow from a new guest's 50 gems.
 */
using System.Collections.Generic;
using Xunit;

public class MenuTests
{
    // A new guest on the main menu, past the opening story (a tap a page).
    static MainMenuController MainMenu(Behind b)
    {
        b.NewGuest("Tester");
        // Four story pages, each tapped after a 1.5-second wait.
        for (int i = 0; i < 4; i++) b.Exec("wait 1.5", "tap StoryController.NextPage");
        b.Game.RunSeconds(1);
        // After the last page and a second more, the story controller must be gone before the menu
        // is looked up.
        Assert.Null(Behind.Find<StoryController>());
        return Behind.Find<MainMenuController>();
    }

    /// <summary>
    /// Any ending matches, so the text can carry the label's name, as in "m_planetLabel: MERCURY
    /// OUTPOST".
    /// </summary>
    static void Sees(Behind b, string text) { Assert.Contains(b.Game.Screen(), l => l.EndsWith(text)); }

    [Fact]
    public void MainMenuOpensAZoneAndALevelsInfo()
    {
        using (Behind b = new Behind())
        {
            MainMenuController menu = MainMenu(b);
            // The click on the second planet succeeds but only opens a message box, which is
            // confirmed before the first planet is tried.
            Assert.True(menu.m_planets[1].GetButton().SimulateClick());
            Sees(b, "m_description: Complete the previous planet to unlock this one.");
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1");

            Assert.True(menu.m_planets[0].GetButton().SimulateClick());
            b.Game.RunSeconds(1);
            Sees(b, "m_planetLabel: MERCURY OUTPOST");
            List<LevelButtonUI> levels = (List<LevelButtonUI>)Behind.Get(menu, "m_levelButtonList");
            // Only active buttons count: exactly two, the first unlocked and the second locked, in
            // that order.
            Assert.Equal(new[] { LEVEL_STATUS.UNLOCKED, LEVEL_STATUS.LOCKED }, levels.FindAll(l => l.gameObject.activeSelf).ConvertAll(l => l.LevelStatus));

            Assert.True(levels[0].GetComponent<tk2dUIItem>().SimulateClick());
            b.Game.RunSeconds(1);
            Sees(b, "LEVEL_INFO(Clone)/m_levelLabel: Stage 1");
            // Level 1 costs 5 stamina, the number the stamina tests below build on.
            Sees(b, "LEVEL_INFO(Clone)/m_staminaLabel: 5");
            // Back from the map, its title and level buttons go with it.
            b.Exec("tap PopupLevelUI.CancelButtonClicked", "wait 1", "tap MainMenuController.LevelBackButtonClicked", "wait 1");
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_planetLabel") || l.Contains("LevelButtonUI"));
        }
    }

    // With the main buttons unlocked, each main button's touch opens its sub-buttons (another's switches them, its own again hides them),
    // and a sub-button's touch opens its place; the shop's button, still locked, answers with its message.
    [Fact]
    public void MainButtonsOpenTheirSubButtonsAndThoseTheirPlaces()
    {
        using (Behind b = new Behind())
        {
            MainMenu(b);
            b.Unlock(Global.KEY_UNLOCK_MAIN_BUTTONS);
            MainMenuController menu = Behind.Find<MainMenuController>();
            // The enum value is cast to an index into m_mainButtons, so the enum order must match
            // the array order; the lambda returns the click result after running one second.
            System.Func<MAIN_MENU_SUB_TYPE, bool> touch = t => { bool done = menu.m_mainButtons[(int)t].GetComponent<tk2dUIItem>().SimulateClick(); b.Game.RunSeconds(1); return done; };
            // TrueForAll on an empty array returns true, so an empty button list would count as
            // shown.
            System.Func<UnityEngine.Transform[], bool> shown = l => System.Array.TrueForAll(l, x => x.gameObject.activeSelf);
            Assert.True(touch(MAIN_MENU_SUB_TYPE.SHOP_BTN));
            Sees(b, "m_description: The shop unlocks as you progress.");
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1");

            Assert.True(touch(MAIN_MENU_SUB_TYPE.EXTRA_BTN) && shown(menu.m_optionButtons));
            Assert.True(touch(MAIN_MENU_SUB_TYPE.ALIEN_BTN) && shown(menu.m_alienButtons));
            // The || short-circuits: if the first option button is still active the assertion
            // fails at once, otherwise a click is tried and must return false.
            Assert.False(menu.m_optionButtons[0].gameObject.activeSelf || menu.m_optionButtons[0].GetComponent<tk2dUIItem>().SimulateClick());
            // Touching the alien button a second time hides its sub-buttons.
            Assert.True(touch(MAIN_MENU_SUB_TYPE.ALIEN_BTN) && !menu.m_alienButtons[0].gameObject.activeSelf);

            Assert.True(touch(MAIN_MENU_SUB_TYPE.EXTRA_BTN) && menu.m_optionButtons[0].GetComponent<tk2dUIItem>().SimulateClick());
            b.Game.RunSeconds(1);
            Assert.True(Behind.Shown<PopupSettingUI>());
            b.Exec("back", "wait 1");
            // The third alien sub-button leads to the card menu scene within four seconds.
            Assert.True(touch(MAIN_MENU_SUB_TYPE.ALIEN_BTN) && menu.m_alienButtons[2].GetComponent<tk2dUIItem>().SimulateClick());
            b.Game.RunSeconds(4);
            Assert.Equal(SCENE_TYPE.CARD_MENU_SCENE, LoadingManager.Instance.LoadedScene);
        }
    }

    // Level 1's info with 2 stamina left, and its start button tapped: the stamina refill shows.
    static void OutOfStamina(Behind b)
    {
        MainMenuController menu = MainMenu(b);
        Assert.True(menu.m_planets[0].GetButton().SimulateClick());
        Assert.True(((List<LevelButtonUI>)Behind.Get(menu, "m_levelButtonList"))[0].GetComponent<tk2dUIItem>().SimulateClick());
        // The argument is the change from the current stamina, so the result is 2 whatever the
        // start; from 10 it passes -8.
        ParseManager.Instance.SetStamina(2 - ParseManager.Instance.GetStamina(), true);
        b.Exec("wait 1", "tap PopupLevelUI.ConfirmButtonClicked", "wait 1");
        // The refill costs 10 gems, the amount the gem checks below subtract.
        Sees(b, "STAMINA_REFILL(Clone)/m_priceLabel: 10");
    }

    [Fact]
    public void ALevelWithoutStaminaAsksForARefillInGems()
    {
        using (Behind b = new Behind())
        {
            OutOfStamina(b);
            b.Exec("tap PopupStaminaUI.ConfirmButtonClicked", "wait 2");
            // The refill gives 30 stamina and takes 50 - 10 = 40 gems.
            Assert.Equal(30, ParseManager.Instance.GetStamina());
            Assert.Equal(40, ParseManager.Instance.GetGem());
            b.Exec("tap PopupLevelUI.ConfirmButtonClicked", "wait 2");
            Assert.Equal(SCENE_TYPE.GAME_SCENE, LoadingManager.Instance.LoadedScene);
            // Starting level 1 takes its 5 stamina: 30 - 5 = 25.
            Assert.Equal(25, ParseManager.Instance.GetStamina());
        }
    }

    [Fact]
    public void AVideoForStaminaFindsNoneAndGivesNothing()
    {
        using (Behind b = new Behind())
        {
            OutOfStamina(b);
            b.Exec("tap PopupStaminaUI.WatchAdsButtonClicked", "wait 1");
            Sees(b, "m_description: No video is available right now. Please try again later.");
            // With no video, neither stamina nor gems change: still 2 and 50.
            Assert.Equal(2, ParseManager.Instance.GetStamina());
            Assert.Equal(50, ParseManager.Instance.GetGem());
        }
    }

    [Fact]
    public void NoSupplyShipOffersAVideoWhenThereIsNone()
    {
        using (Behind b = new Behind())
        {
            MainMenu(b);
            // The tutorial key is added before the round trip through the gallery, so the reloaded
            // main menu is built with it.
            ParseManager.Instance.AddCompletedTutorial(Global.KEY_AFTER_ALIEN_UPGRADE);
            b.Exec("tap MainMenuController.GalleryButtonClicked", "wait 4", "tap GalleryMenuController.BackButtonClicked", "wait 4");
            // Neither supply is ready, and the spaceship on the planet stays hidden.
            Assert.False(AdSupplyManager.Instance.IsPlanetSupplyReady || AdSupplyManager.Instance.IsMapSupplyReady);
            Assert.False(Behind.Find<MainMenuController>().m_spaceshipPlanet.gameObject.activeSelf);
        }
    }

    static void CardShop(Behind b)
    {
        MainMenu(b);
        b.Exec("tap MainMenuController.CardButtonClicked", "wait 4");
        Assert.Equal(SCENE_TYPE.CARD_MENU_SCENE, LoadingManager.Instance.LoadedScene);
        // The small pack costs 20 gems.
        Sees(b, "m_packPrices1: 20");
    }

    [Fact]
    public void CardShopSellsAPackForGems()
    {
        using (Behind b = new Behind())
        {
            CardShop(b);
            // Two taps make one purchase: 50 - 20 = 30 gems, not 10, and the pack adds three
            // cards.
            b.Exec("tap CardShopMenuController.SmallPackButtonClicked", "tap CardShopMenuController.SmallPackButtonClicked", "wait 3");
            Assert.Equal(30, ParseManager.Instance.GetGem());
            Assert.Equal(3, ParseManager.Instance.GetTotalCards());
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_packPrices")); // the packs slid away with the shop's items

            // Drag the plate down to open it; the three cards show, and are swiped away one by one.
            CardPlate plate = Behind.Find<CardPlate>();
            b.Call(plate, "OnCardPlateDown", new object[] { null });
            // The mouse moves from y 600 down 20 a step, ending at -580, with one game step each
            // so the plate follows the drag.
            for (int i = 0; i < 60; i++) { UnityEngine.Input.mousePosition = new UnityEngine.Vector3(360, 600 - i * 20); b.Game.Step(); }
            b.Call(plate, "OnCardPlateReleased", new object[] { null });
            b.Game.RunSeconds(4);
            // Each of the three cards m_cards0 to m_cards2 shows level 1.
            for (int i = 0; i < 3; i++) Sees(b, "m_cards" + i + "/m_levelLabel: 1");
            // Three next-card taps swipe all three away, after which the shop's items show again.
            for (int i = 0; i < 3; i++) b.Exec("tap CardPlate.NextCardClicked", "wait 1");
            b.Game.RunSeconds(1);
            Assert.True(Behind.Find<CardShopMenuController>().m_shopItems.activeSelf);
        }
    }

    [Fact]
    public void CardShopRefusesAPackThePlayerCantAfford()
    {
        using (Behind b = new Behind())
        {
            CardShop(b);
            // The medium pack is out of reach with 50 gems, so the mini gem shop comes up instead
            // and nothing is spent or added.
            b.Exec("tap CardShopMenuController.MediumPackButtonClicked", "tap CardShopMenuController.MediumPackButtonClicked", "wait 2");
            PopupShopMini gemShop = Assert.IsType<PopupShopMini>(Behind.Find<PopupManager>().GetTopPopup());
            Assert.Equal(50, ParseManager.Instance.GetGem());
            Assert.Equal(0, ParseManager.Instance.GetTotalCards());
            // Its rows sell gems for real money, through their gem buy button.
            Assert.True(gemShop.GetComponentInChildren<ShopCurrencyContentUI>().m_buyGemButton.GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 2");
            Assert.Equal(50, ParseManager.Instance.GetGem());
            // The purchase ends in error 13 with the localized message from Language.Get, and gems
            // stay at 50.
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("Error 13: " + Language.Get("msg_iap_error", "Message")));
        }
    }

    [Fact]
    public void GalleryShowsTheCardsFoundAndPreviewsOne()
    {
        using (Behind b = new Behind())
        {
            CardShop(b);
            b.Exec("tap CardShopMenuController.SmallPackButtonClicked", "tap CardShopMenuController.SmallPackButtonClicked", "wait 3",
                "tap CardShopMenuController.BackButtonClicked", "wait 4", "tap MainMenuController.GalleryButtonClicked", "wait 4");
            Assert.Equal(SCENE_TYPE.GALLERY_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            // Cards count once per power: three cards with powers 4, 4 and 9 give 2.
            int found = new HashSet<int>(ParseManager.Instance.GetInventoryCardList().ConvertAll(c => (int)c.m_powerIndex)).Count;
            GallerySlot[] open = System.Array.FindAll(UnityEngine.Object.FindObjectsOfType<GallerySlot>(), s => s.m_collider.enabled);
            Assert.Equal(found, open.Length);
            Sees(b, "m_cardCountLabel: " + found + "/16");

            // Three cards open at most three of the 16 slots, so a locked one exists; clicking it
            // returns false.
            GallerySlot locked = System.Array.Find(UnityEngine.Object.FindObjectsOfType<GallerySlot>(), s => !s.m_collider.enabled);
            Assert.False(locked.m_button.SimulateClick());
            Assert.True(open[0].m_button.SimulateClick());
            b.Exec("back", "wait 1"); // back before the preview has slid in
            // The early back leaves the preview inactive.
            Assert.False(Behind.Find<GalleryCardPreview>().IsPreviewActive());
            Assert.True(open[0].m_button.SimulateClick());
            b.Game.RunSeconds(1);
            // The title shows the power's name from PowerFactory, and no title line starts with
            // pow_.
            Sees(b, "m_cardPreview/m_title: " + PowerFactory.GetPowerName(open[0].GetPowerIndex()));
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_title: pow_"));
            b.Exec("back", "wait 1");
            Assert.False(Behind.Find<GalleryCardPreview>().IsPreviewActive());
        }
    }
}
