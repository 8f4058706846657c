/*
 * Tests the hive's card screens and the evolve menu's alien screens through the Behind harness.
 * OpenCard gives a new guest one red common card through GainPowerCards, enters the hive and opens
 * the card's details. Card re-reads that card from the inventory each time it is used. The card
 * tests equip by drag, upgrade, evolve with a rune choice and a gem reroll, enchant, expand a full
 * inventory and disenchant. Each one checks ParseManager balances and screen text, first for the
 * shortfall and then after paying. AlienTests sets DNA through OpenEvolve and tests the alien
 * upgrade and hatching.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HiveTests
{
    // A new guest given one common red card (as a pack would; at its evolve level if asked), in the hive with the card's details open.
    static HiveMenuController OpenCard(Behind b, bool atEvolveLevel = false)
    {
        b.NewGuest("Tester");
        PowerCardData card = PowerCardFactory.CreateNewPowerCardData(POWER_CARD_RARITY.COMMON, POWER_CARD_COLOR.RED, -1, 0);
        // m_level counts from 0 while the detail label shows it plus one (level 0 shows 1, level 1
        // shows 2), so m_evolveLevel - 1 shows as the evolve level.
        card.m_level = atEvolveLevel ? Global.CardBalanceData.m_evolveLevel - 1 : 0;
        // Runs the server coroutine to its end so the card is in the inventory before the hive
        // loads.
        b.Run(ParseManager.Instance, ParseManager.Instance.GainPowerCards(new List<PowerCardData> { card }, 0, false, new ParseResult()));
        b.Exec("tap MainMenuController.HiveMenuButtonClicked", "wait 6");
        Assert.Equal(SCENE_TYPE.HIVE_MENU_SCENE, LoadingManager.Instance.LoadedScene);
        // One card against a capacity of 20.
        Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_cardCountLabel: 1/20"));
        Behind.Find<PowerCard>().GetComponent<tk2dUIItem>().SimulateClick();
        b.Exec("wait 1");
        return Behind.Find<HiveMenuController>();
    }

    /// <summary>
    /// Reads the first inventory card again on each use, so assertions see the state after each
    /// server call.
    /// </summary>
    static PowerCardData Card { get { return ParseManager.Instance.GetInventoryCardList()[0]; } }

    [Fact]
    public void OpenTheHiveSeeTheCardAndEquipIt()
    {
        using (Behind b = new Behind())
        {
            HiveMenuController hive = OpenCard(b);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_cardDetail/m_levelLabel: 1"));
            b.Exec("tap HiveMenuController.CardDetailButtonDown");
            // A drag: the button goes down on the detail card, the mouse moves to slot 0's screen
            // position, and the release there equips the card.
            Input.mousePosition = hive.m_camera.WorldToScreenPoint(hive.m_powerSlots[0].transform.position);
            b.Exec("wait 0.2", "tap HiveMenuController.CardDetailButtonUp", "wait 2");
            Assert.Equal(Card.m_collectedIndex, ParseManager.Instance.GetEquippedPowers()[0].m_collectedIndex);
            Assert.Same(Card, hive.m_powerSlots[0].PowerCardData);
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_cardDetail") || l.Contains("m_upgradeLabel")); // equipped, its details close
        }
    }

    [Fact]
    public void AnUpgradeNeedsSparksAndGoldThenSpendsThemAndRaisesTheLevel()
    {
        using (Behind b = new Behind())
        {
            OpenCard(b);
            b.Exec("tap HiveMenuController.UpgradeButtonClicked", "wait 2", "tap PopupUpgradeUI.ConfirmButtonClicked", "wait 2");
            // With no small sparks the upgrade is refused and the level stays at 0.
            Assert.Contains(b.Game.Screen(), l => l.EndsWith(": Not enough small sparks."));
            Assert.Equal(0, (int)Card.m_level);
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1");

            // Five red sparks but only 50 gold: the gold shop opens instead, and nothing is spent.
            ParseManager.Instance.SetSmallColorSparks(5, POWER_CARD_COLOR.RED);
            ParseManager.Instance.SetGold(50);
            b.Exec("tap PopupUpgradeUI.ConfirmButtonClicked", "wait 2");
            Assert.Contains(b.Game.Screen(), l => l.StartsWith("PopupManager/GOLD_SHOP(Clone)/"));
            Assert.Equal(0, (int)Card.m_level);
            Assert.Equal(50, ParseManager.Instance.GetGold());

            ParseManager.Instance.SetGold(2000);
            b.Exec("tap PopupUpgradeUI.ConfirmButtonClicked", "wait 4");
            Assert.Equal(1, (int)Card.m_level);
            // From 2000 gold and 5 sparks, this upgrade costs 100 gold and 2 red sparks, leaving
            // 1900 and 3.
            Assert.Equal(1900, ParseManager.Instance.GetGold());
            Assert.Equal(3, ParseManager.Instance.GetSmallColorSparks(POWER_CARD_COLOR.RED));
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_cardDetail/m_levelLabel: 2"));
        }
    }

    [Fact]
    public void ACardAtItsEvolveLevelEvolvesForBigSparksAndTakesARuneThatGemsReroll()
    {
        using (Behind b = new Behind())
        {
            OpenCard(b, true);
            b.Exec("tap HiveMenuController.UpgradeButtonClicked", "wait 2", "tap PopupCardEvolveUI.EvolveButtonClicked", "wait 2");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith(": Not enough big sparks."));
            Assert.False(Card.GetIsCardEvolved());
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1");
            // Before evolving the runes to choose from are hidden, and after it the evolve's requirements.
            PopupCardEvolveUI popup = Behind.Find<PopupCardEvolveUI>();
            // Before evolving, the rune choices refuse clicks.
            Assert.False(popup.m_runeContents[1].GetComponent<tk2dUIItem>().SimulateClick());
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_confirmButtonLabel"));

            // 50 big sparks of each of the five colors and 5 bolt sparks cover the evolve cost;
            // the checks below need some of each spent, with gold below the guest's 2000.
            ParseManager.Instance.SetBigColorSparks(new int[] { 50, 50, 50, 50, 50 });
            ParseManager.Instance.SetBoltSpark(5);
            b.Exec("tap PopupCardEvolveUI.EvolveButtonClicked", "wait 8");
            Assert.True(Card.GetIsCardEvolved());
            Assert.True(ParseManager.Instance.GetBigColorSparks(POWER_CARD_COLOR.RED) < 50 && ParseManager.Instance.GetBigColorSparks(POWER_CARD_COLOR.BLUE) < 50);
            Assert.True(ParseManager.Instance.GetGold() < 2000 && ParseManager.Instance.GetBoltSpark() < 5);
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("/m_reqIcons/"));
            Assert.True(popup.m_runeContents[1].GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("tap PopupCardEvolveUI.ConfirmRuneButtonClicked", "wait 3");
            // The rune picked at index 1 is now among the card's runes.
            Assert.Contains(popup.m_runeContents[1].RuneData, Card.Runes);

            // The rune rerolled for gems and replaced by one of the new ones.
            b.Exec("tap HiveMenuController.RuneButtonClicked", "wait 2");
            PopupCardRuneUI runes = Behind.Find<PopupCardRuneUI>();
            // The first filled rune slot is the rune just chosen.
            int slot = System.Array.FindIndex(Card.Runes, r => r != null);
            Assert.True(runes.m_runeContents[slot].GetComponent<tk2dUIItem>().SimulateClick());
            int gems = ParseManager.Instance.GetGem();
            b.Exec("wait 1", "tap PopupCardRuneUI.RerollButtonClicked", "wait 3");
            // After the reroll, the old rune no longer accepts clicks and the rune list is hidden;
            // the reroll's gem cost is taken.
            Assert.False(runes.m_runeContents[slot].GetComponent<tk2dUIItem>().SimulateClick());
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("/m_runeContents/"));
            Assert.Equal(gems - Global.CardBalanceData.m_runeRerollCost, ParseManager.Instance.GetGem());
            // Choosing the third rerolled rune opens the replace popup; confirming puts that exact
            // rune object in the slot.
            Assert.True(runes.m_rerollRuneContents[2].GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("wait 1");
            Assert.True(Behind.Shown<PopupCardRuneReplaceUI>());
            b.Exec("tap PopupCardRuneReplaceUI.ConfirmButtonClicked", "wait 3");
            Assert.Same(runes.m_rerollRuneContents[2].RuneData, Card.Runes[slot]);
        }
    }

    [Fact]
    public void AnEnchantNeedsASupremeSparkOfTheCardsStatThenSpendsItAndGold()
    {
        using (Behind b = new Behind())
        {
            OpenCard(b);
            b.Exec("tap HiveMenuController.EnchantButtonClicked", "wait 2");
            PopupEnchantUI popup = Behind.Find<PopupEnchantUI>();
            // Picks the enchant whose supreme type maps to a stat the card has; if none does, Find
            // returns null and the click throws.
            EnchantContentUI content = System.Array.Find(popup.m_enchantContents, c => Card.HasCardStatType(GameUtils.GetStatTypeBySupremeType(c.m_supremeType)));
            Assert.True(content.GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("tap PopupEnchantUI.ConfirmButtonClicked", "wait 2");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith(": Not enough supreme sparks."));
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1");

            // One spark of that type is enough; the enchant uses it up and costs the imbue gold
            // from the guest's 2000.
            ParseManager.Instance.SetSupremeSparks(1, content.m_supremeType);
            b.Exec("tap PopupEnchantUI.ConfirmButtonClicked", "wait 4");
            Assert.Equal(1, Card.GetImbueCount());
            Assert.Equal(0, ParseManager.Instance.GetSupremeSparks(content.m_supremeType));
            Assert.Equal(2000 - Global.CardBalanceData.GetImbueGold(), ParseManager.Instance.GetGold());
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_imbueCountLabel: 1 / 20"));
        }
    }

    [Fact]
    public void AFullInventoryStopsPlayUntilItIsExpandedForGems()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            List<PowerCardData> cards = new List<PowerCardData>();
            // i <= cap makes cap + 1 cards, one over the limit.
            for (int i = 0; i <= ParseManager.Instance.GetInventoryCap(); i++) cards.Add(PowerCardFactory.CreateNewPowerCardData(POWER_CARD_RARITY.COMMON, POWER_CARD_COLOR.RED, -1, 0));
            b.Run(ParseManager.Instance, ParseManager.Instance.GainPowerCards(cards, 0, false, new ParseResult()));
            b.Exec("tap MainMenuController.StartButtonClicked", "wait 2");
            Assert.NotNull(Behind.Find<PopupInventoryFullUI>());

            ParseManager.Instance.SetGem(0);
            // With 0 gems the expansion opens the gem shop, and the inventory stays over its
            // limit.
            b.Exec("tap PopupInventoryFullUI.ExpandButtonClicked", "wait 2", "tap PopupExpandUI.ConfirmButtonClicked", "wait 2");
            Assert.Contains(b.Game.Screen(), l => l.StartsWith("PopupManager/GEM_SHOP(Clone)/"));
            Assert.True(Singleton<UserPlayer>.Instance.IsInventoryExceedsLimit());

            ParseManager.Instance.SetGem(50);
            b.Exec("tap PopupExpandUI.ConfirmButtonClicked", "wait 2");
            // With 50 gems the expansion price is taken and the inventory fits again.
            Assert.Equal(50 - Global.GameData.INVENTORY_CAP_PRICE, ParseManager.Instance.GetGem());
            Assert.False(Singleton<UserPlayer>.Instance.IsInventoryExceedsLimit());
        }
    }

    [Fact]
    public void DisenchantGivesSparksBackAndRemovesTheCard()
    {
        using (Behind b = new Behind())
        {
            OpenCard(b);
            ParseManager.Instance.AddCompletedTutorial(Global.KEY_UNLOCK_SHOP);
            b.Exec("tap HiveMenuController.DisenchantButtonClicked", "wait 2");
            // The refund label is read before confirming, so it can be compared with the sparks
            // held afterwards.
            string refund = b.Game.Screen().Find(l => l.Contains("CARD_DISENCHANT(Clone)/m_sparkLabel: x "));
            Assert.NotNull(refund);
            b.Exec("tap PopupDisenchantUI.ConfirmButtonClicked", "wait 5");
            Assert.Empty(ParseManager.Instance.GetInventoryCardList());
            // The label's amount must equal the red small sparks held after disenchanting, and
            // that amount is not zero.
            Assert.EndsWith(": x " + ParseManager.Instance.GetSmallColorSparks(POWER_CARD_COLOR.RED), refund);
            Assert.NotEqual(0, ParseManager.Instance.GetSmallColorSparks(POWER_CARD_COLOR.RED));
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_cardCountLabel: 0/20"));
        }
    }
}

/// <summary>
/// Tests the evolve menu: upgrading an alien with gold and spirits, and hatching with DNA and gold.
/// </summary>
public class AlienTests
{
    // A new guest on the evolve menu, with no DNA, or with a hatch's DNA of each kind less the given count.
    static EvolveMenuController OpenEvolve(Behind b, int shortOfAHatch = -1)
    {
        b.NewGuest("Tester");
        // shortOfAHatch below 0 gives no DNA. Otherwise each of the three DNA kinds gets the DNA_X
        // hatch cost minus that count, so 1 leaves each kind one short.
        int dna = shortOfAHatch < 0 ? 0 : Global.AlienCollectionData.GetHatchDNACost(ALIEN_DNA.DNA_X) - shortOfAHatch;
        ParseManager.Instance.SetDNA(new int[] { dna, dna, dna });
        b.Exec("tap MainMenuController.EvolveButtonClicked", "wait 6");
        Assert.Equal(SCENE_TYPE.EVOLVE_MENU_SCENE, LoadingManager.Instance.LoadedScene);
        return Behind.Find<EvolveMenuController>();
    }

    [Fact]
    public void UpgradeTheAlienSpendingGoldAndSpirits()
    {
        using (Behind b = new Behind())
        {
            EvolveMenuController menu = OpenEvolve(b);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_alienSlotPrefab(Clone)/m_levelLabel: Lv 1"));
            Assert.True(Behind.Find<AlienSlot>().GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("wait 1", "tap EvolveMenuController.PlateUpgradeButtonClicked", "wait 1");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_nameLabel: Strike"));
            int gold = ParseManager.Instance.GetGold(), spirits = ParseManager.Instance.GetSpirit();
            b.Exec("tap EvolveMenuController.UpgradeButtonClicked", "wait 4");
            // Entry 0 of the alien level info is the level, raised from 1 to 2.
            Assert.Equal(2, ParseManager.Instance.GetAlienLevelInfo("alien_1")[0]);
            Assert.True(ParseManager.Instance.GetGold() < gold && ParseManager.Instance.GetGold() >= 0);
            Assert.True(ParseManager.Instance.GetSpirit() < spirits && ParseManager.Instance.GetSpirit() >= 0);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_alienSlotPrefab(Clone)/m_levelLabel: Lv 2"));
            // The spirit bar shows the balance left after the upgrade.
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_spiritBar/m_spiritLabel: " + ParseManager.Instance.GetSpirit()));
            // The upgrade view hides the hatch's DNA, and back in the hatch view the upgrade's stats and costs are hidden.
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_dnaLabels"));
            b.Exec("tap EvolveMenuController.BackButtonClicked", "wait 2");
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_nameLabel: Strike") || l.Contains("/Gold/m_goldLabel"));
        }
    }

    [Fact]
    public void HatchingNeedsDnaAndGoldThenSpendsThemForAnAlien()
    {
        using (Behind b = new Behind())
        {
            // One DNA short of the hatch's cost: no word of a hatch, and none; at its cost, the word, and the first hatch is free.
            OpenEvolve(b, 1);
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("TUTORIAL_CONTROL"));
            b.Exec("tap EvolveMenuController.HatchButtonClicked", "wait 2");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith(": Not enough DNA."));
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1");
            // Exact hatch costs and no gold. Reloading the scene brings up the hatch tutorial, and
            // the hatch afterwards takes all the DNA and no gold.
            ParseManager.Instance.SetDNA(Global.AlienCollectionData.GetHatchDNACosts());
            ParseManager.Instance.SetGold(0);
            LoadingManager.Instance.LoadScene(SCENE_TYPE.EVOLVE_MENU_SCENE);
            b.Game.RunSeconds(6);
            Assert.Contains("PopupManager/TUTORIAL_CONTROL(Clone)/m_label: " + Language.Get("tut_hatch_alien", "Tutorial"), b.Game.Screen());
            b.Exec("tap PopupTutorialControlUI.OnMessageBoxClicked", "wait 1", "tap EvolveMenuController.HatchButtonClicked", "wait 15");
            Assert.Equal(new int[3], ParseManager.Instance.GetDNA());
            Assert.Equal(0, ParseManager.Instance.GetGold());

            // Enough DNA but no gold: the gold shop opens and the DNA stays at 100.
            ParseManager.Instance.SetDNA(new int[] { 100, 100, 100 });
            b.Exec("tap EvolveMenuController.HatchButtonClicked", "wait 2");
            Assert.Contains(b.Game.Screen(), l => l.StartsWith("PopupManager/GOLD_SHOP(Clone)/"));
            Assert.Equal(100, ParseManager.Instance.GetDNA()[0]);

            ParseManager.Instance.SetGold(5000);
            // With 5000 gold the hatch spends DNA of every kind and exactly the hatch gold cost.
            b.Exec("tap EvolveMenuController.HatchButtonClicked", "wait 15");
            int[] dna = ParseManager.Instance.GetDNA();
            Assert.True(dna[0] < 100 && dna[1] < 100 && dna[2] < 100);
            Assert.Equal(5000 - Global.AlienCollectionData.GetHatchGoldCost(), ParseManager.Instance.GetGold());
            // Adds up entry 1 of every alien's level info; after the two hatches it totals 3.
            int hatched = 0;
            foreach (AlienData a in Global.AlienCollectionData.m_alienList)
                hatched += ParseManager.Instance.GetAlienLevelInfo(a.m_alienId)[1];
            Assert.Equal(3, hatched);
        }
    }
}
