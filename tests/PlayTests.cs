/*
 * Drives whole games through the Behind harness: each test opens a Behind in a using block, makes
 * a guest player, clicks from the main menu into a level and plays with tap, swipe and wait
 * commands. Assertions check the screen lines the harness reports and the player data kept by
 * ParseManager. StartLevel is the shared way into the game scene, reached directly or through
 * StartFirstLevel. Robots, Toward and Swipe pick each move from the live monster tiles, and Win
 * repeats them until the end popup shows. Each tap is followed by a wait, so the popup or scene it
 * opens is in place before the next step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
    // From the main menu: zone 0's planet, its first level, the level popup's start; the game scene loads.
    static BoardManager StartFirstLevel(Behind b)
    {
        b.NewGuest("Tester");
        return StartLevel(b, 0);
    }

    // A player past the first level's tutorial (EventTests plays it), unless asked for it.
    internal static BoardManager StartLevel(Behind b, int level, bool pastTutorial = true)
    {
        if (pastTutorial) ParseManager.Instance.AddCompletedTutorial(Global.KEY_LEVEL_1);
        MainMenuController menu = Behind.Find<MainMenuController>();
        // The click result is asserted, so a planet button that does not take the click fails here
        // and not at the later stage-label check.
        Assert.True(menu.m_planets[0].GetButton().SimulateClick());
        b.Game.RunSeconds(1);
        // m_levelButtonList is private and is read through Behind.Get. The level number is a
        // zero-based index into it.
        Assert.True(((List<LevelButtonUI>)Behind.Get(menu, "m_levelButtonList"))[level].GetComponent<tk2dUIItem>().SimulateClick());
        b.Exec("wait 1");
        // The popup must show Stage level+1, e.g. level 1 gives "Stage 2", which confirms the
        // right button opened it before it is confirmed.
        Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_levelLabel: Stage " + (level + 1)));
        b.Exec("tap PopupLevelUI.ConfirmButtonClicked", "wait 8");
        Assert.Equal(SCENE_TYPE.GAME_SCENE, LoadingManager.Instance.LoadedScene);
        // The BoardManager is looked up only after the scene assert, so it comes from the freshly
        // loaded game scene.
        return Behind.Find<BoardManager>();
    }

    // Closes the new-monster popup, then swipes the given way, or toward the nearest monster.
    static void Swipe(Behind b, BoardManager board, string dir = null)
    {
        // A monster-info popup can be up at level start, as the power-card test shows with
        // Freezer, so it is closed before swiping.
        if (Behind.Shown<PopupNewMonsterUI>()) b.Exec("tap PopupNewMonsterUI.CancelButtonClicked", "wait 2");
        b.Exec("swipe " + (dir ?? Toward(board)), "wait 3");
    }

    static IEnumerable<TileMonster> Robots(BoardManager board)
    {
        // Only active tiles sitting directly under the board's private m_tileRoot count, so
        // TileMonster objects that are inactive or parented elsewhere are skipped.
        return Object.FindObjectsOfType<TileMonster>().Where(x => x.gameObject.activeInHierarchy && x.transform.parent == (Transform)Behind.Get(board, "m_tileRoot"));
    }

    static string Toward(BoardManager board)
    {
        Alien a = board.m_alien;
        // The nearest monster is picked by Manhattan distance, and ties keep the first one found.
        // With no monsters left, the move is UP.
        TileMonster m = Robots(board).OrderBy(x => Mathf.Abs(x.X - a.X) + Mathf.Abs(x.Y - a.Y)).FirstOrDefault();
        if (m == null) return "UP";
        int dx = m.X - a.X, dy = m.Y - a.Y;
        // Horizontal moves win ties. With the alien at 2,2, a monster at 4,1 gives dx 2 and dy -1,
        // so RIGHT. A monster at 2,4 gives dx 0, so UP.
        if (dx != 0 && Mathf.Abs(dx) >= Mathf.Abs(dy)) return dx > 0 ? "RIGHT" : "LEFT";
        return dy > 0 ? "UP" : "DOWN";
    }

    // Swipes toward the monsters, reviving when the alien falls, until the end popup shows the win.
    internal static void Win(Behind b, BoardManager board)
    {
        // The loop is capped at 200 passes, so a level that never ends fails on the assert below
        // instead of hanging.
        for (int i = 0; i < 200 && !Behind.Shown<PopupEndGameUI>(); i++)
        {
            if (Behind.Shown<PopupReviveUI>()) b.Exec("tap PopupReviveUI.ConfirmButtonClicked", "wait 5");
            else Swipe(b, board);
        }
        b.Exec("wait 1");
        Assert.True(Behind.Shown<PopupEndGameUI>());
    }

    static string TurnAndPlace(BoardManager board)
    {
        // Joins the turn label and the alien's cell. Two readings are equal only if neither the
        // turn nor the position changed, which the pause test relies on.
        return Behind.Find<HUDManager>().m_gameTurnUI.m_turnLabel.text + " " + board.m_alien.X + "," + board.m_alien.Y;
    }

    [Fact]
    public void TheFirstLevelIsPlayedToAWinWithItsRewards()
    {
        using (Behind b = new Behind())
        {
            BoardManager board = StartFirstLevel(b);
            // Gold is read after the level has started, so only the win's reward should be added
            // to it.
            int gold = ParseManager.Instance.GetGold();
            Win(b, board);
            string won = b.Game.Screen().Single(l => l.Contains("END_GAME(Clone)/m_goldLabel: "));
            // The reward is the text after the last space of the single gold-label line, e.g.
            // "...m_goldLabel: 120" gives 120.
            int reward = int.Parse(won.Substring(won.LastIndexOf(' ') + 1));
            Assert.True(reward > 0);
            Assert.Equal(gold + reward, ParseManager.Instance.GetGold());
            // The cleared level must no longer be plain UNLOCKED, and the next level must now be
            // UNLOCKED.
            Assert.NotEqual(LEVEL_STATUS.UNLOCKED, ParseManager.Instance.GetLevelStatus(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL, 0));
            Assert.Equal(LEVEL_STATUS.UNLOCKED, ParseManager.Instance.GetLevelStatus(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL, 1));

            b.Exec("tap PopupEndGameUI.ConfirmButtonClicked", "wait 8");
            Assert.Equal(SCENE_TYPE.MAIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            // The toolbar shows gold with N0 grouping in the current culture, e.g. 1234 appears as
            // "1,234".
            Assert.Contains("MainMenuController/m_playerToolbar/m_gold: " + (gold + reward).ToString("N0"), b.Game.Screen());
        }
    }

    [Fact]
    public void AWinnerOfTheFirstLevelWinsTheSecond()
    {
        using (Behind b = new Behind())
        {
            Win(b, StartFirstLevel(b));
            b.Exec("tap PopupEndGameUI.ConfirmButtonClicked", "wait 8");
            // Level 1 is reached only through the end popup's confirm back to the menu. StartLevel
            // sets the tutorial flag again first.
            Win(b, StartLevel(b, 1));
            Assert.NotEqual(LEVEL_STATUS.UNLOCKED, ParseManager.Instance.GetLevelStatus(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL, 1));
        }
    }

    [Fact]
    public void AWinPastTheExpBarLevelsThePlayerUp()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            // Starting at 15 exp, the asserts expect player level index 1 with 5 exp left after
            // one win. The exp beyond the first bar carries over.
            ParseManager.Instance.SetExp(15);
            BoardManager board = StartLevel(b, 0);
            int gold = ParseManager.Instance.GetGold();
            Win(b, board);
            // The level-up popup can come after the end popup, so the test polls for it up to 20
            // times at half-second waits.
            for (int i = 0; i < 20 && !Behind.Shown<PopupLevelUpUI>(); i++) b.Exec("wait 0.5");
            Assert.Contains("PopupManager/LEVEL_UP(Clone)/m_goldLabel: +" + Global.PlayerExpData.GetLevelUpGold(1), b.Game.Screen());
            Assert.Contains("PopupManager/END_GAME(Clone)/m_levelLabel: Lv 2", b.Game.Screen());
            Assert.Equal(1, ParseManager.Instance.GetPlayerLevelIndex());
            Assert.Equal(5, ParseManager.Instance.GetExp());
            // The expected total is the gold before play, plus the gold the session earned, plus
            // the level-up gold for level 1.
            Assert.Equal(gold + Singleton<GameSession>.Instance.GetGold() + Global.PlayerExpData.GetLevelUpGold(1), ParseManager.Instance.GetGold());
        }
    }

    [Fact]
    public void APowerCardDraggedOntoARobotStrikesItForItsMana()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            PowerCardData meteor = PowerCardFactory.CreateNewPowerCardData(POWER_CARD_RARITY.COMMON, POWER_CARD_COLOR.RED, 0, 0);
            // A second meteor whose passive makes it cheaper keeps its own cost, not the first one's.
            PowerCardData cheaper = PowerCardFactory.CreateNewPowerCardData(POWER_CARD_RARITY.COMMON, POWER_CARD_COLOR.RED, 0, 0);
            // Passive index 4 with value 3 is set on the second card only, and slot 0 holds the
            // first card.
            cheaper.m_cardPassiveIndex = 4;
            cheaper.m_cardPassiveValue = 3;
            // Cards reach the inventory through GainPowerCards, run by the harness, before the
            // inventory list is read back.
            b.Run(ParseManager.Instance, ParseManager.Instance.GainPowerCards(new List<PowerCardData> { meteor, cheaper }, 0, false, new ParseResult()));
            List<PowerCardData> cards = ParseManager.Instance.GetInventoryCardList();
            // Two slots are filled and the third is left empty.
            ParseManager.Instance.SetEquippedPowers(new[] { cards[0], cards[1], null });
            BoardManager board = StartLevel(b, 0);
            Assert.Contains("PopupManager/NEW_MONSTER_INFO(Clone)/m_nameLabel: Freezer", b.Game.Screen());
            b.Exec("tap PopupNewMonsterUI.CancelButtonClicked", "wait 2");
            Assert.Contains("HUDManager/m_powerSlotList/m_powerSlotList0/m_manaLabel: 30", b.Game.Screen());

            TileMonster robot = Robots(board).First();
            // The robot's hp is a private MinMax, and its m_min is compared before and after the
            // strike.
            int hp = ((MinMax)Behind.Get(robot, "m_hp")).m_min;
            PowerSlot slot = Behind.Find<HUDManager>().m_powerSlotList[0];
            tk2dUIItem item = slot.GetComponent<tk2dUIItem>();
            // The drag is pressed, the pointer is moved, the button is released, time passes for
            // 0.3 s and then the card is let go. The drop point is set before ButtonUp.
            b.Call(slot, "ButtonDown", item);
            Vector3 target = ((Camera)Behind.Get(Behind.Find<GameManager>(), "m_camera")).WorldToScreenPoint(robot.transform.position);
            Input.mousePosition = new Vector3(target.x, target.y - 41f, target.z);
            b.Call(slot, "ButtonUp", item);
            b.Game.RunSeconds(0.3f);
            b.Call(slot, "ButtonRelease", item);
            b.Exec("wait 4");
            // The alien's mana label and the robot's lower hp together show the card was cast on
            // the robot.
            Assert.Contains("BoardManager/m_alien/m_manaLabel: 70 / 100", b.Game.Screen());
            Assert.True(((MinMax)Behind.Get(robot, "m_hp")).m_min < hp);
        }
    }

    [Fact]
    public void ThePlanetGateWantsMoreSpeedRewards()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            b.Exec("tap MainMenuController.PlanetGateButtonClicked", "wait 1");
            Assert.True(Behind.Shown<PopupSpeedRewardUI>());
            // A new guest has 0 speed rewards against the count needed to unlock the second world.
            Assert.Contains("PopupManager/SPEED_REWARD(Clone)/m_countLabel: 0 / " + Global.GameData.m_secondWorldUnlockCount, b.Game.Screen());
        }
    }

    [Fact]
    public void PauseStopsPlayAndResumeGoesOn()
    {
        using (Behind b = new Behind())
        {
            BoardManager board = StartFirstLevel(b);
            Swipe(b, board);
            b.Exec("tap HUDManager.PauseButtonClicked", "wait 1");
            Assert.True(Behind.Shown<PopupPauseUI>());
            // The reading is taken after pausing, and a swipe while paused must leave both the
            // turn and the position as they were.
            string before = TurnAndPlace(board);
            b.Exec("swipe " + Toward(board), "wait 3");
            Assert.Equal(before, TurnAndPlace(board));

            b.Exec("tap PopupPauseUI.CancelButtonClicked", "wait 1");
            Assert.Equal(GAME_STATE.GAMEPLAY, Behind.Find<GameManager>().GetGameState());
            b.Exec("swipe " + Toward(board), "wait 3");
            // After resuming, the same kind of swipe must change the reading.
            Assert.NotEqual(before, TurnAndPlace(board));
        }
    }

    [Fact]
    public void LosingOffersARevive()
    {
        using (Behind b = new Behind())
        {
            BoardManager board = StartFirstLevel(b);
            // The saved level status is read now, so the end of the test can show that losing
            // leaves it unchanged.
            LEVEL_STATUS status = ParseManager.Instance.GetLevelStatus(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL, 0);
            // The alien stays at the top edge and never strikes; the monsters wear it down.
            for (int i = 0; i < 40 && !Behind.Shown<PopupReviveUI>(); i++) Swipe(b, board, "UP");
            Assert.True(Behind.Shown<PopupReviveUI>());
            int gems = ParseManager.Instance.GetGem();
            b.Exec("tap PopupReviveUI.ConfirmButtonClicked", "wait 5");
            // Reviving costs exactly REVIVE_PRICE gems and puts play back in GAMEPLAY with a
            // living alien.
            Assert.Equal(gems - Global.GameData.REVIVE_PRICE, ParseManager.Instance.GetGem());
            Assert.Equal(GAME_STATE.GAMEPLAY, Behind.Find<GameManager>().GetGameState());
            Assert.False(board.m_alien.IsDied);

            for (int i = 0; i < 40 && !Behind.Shown<PopupReviveUI>(); i++) Swipe(b, board, "UP");
            Assert.True(Behind.Shown<PopupReviveUI>());
            // Declining the revive and confirming the message box gives no end popup. Only the
            // game-over instruction is shown.
            b.Exec("tap PopupReviveUI.CancelButtonClicked", "wait 1", "tap PopupMessageBox.ConfirmButtonClicked", "wait 3");
            Assert.False(Behind.Shown<PopupEndGameUI>());
            Assert.True(Behind.Find<HUDManager>().m_gameOverInstruction.gameObject.activeInHierarchy);
            ParseManager.Instance.SetPlayerLevel(3);
            b.Exec("swipe UP"); // a touch leaves, through the loading screen's hint for a lost level
            List<string> seen = new List<string>();
            // Every screen line from 240 steps is gathered, since the hint shows only while
            // loading and is gone once the main menu is up.
            for (int i = 0; i < 8 * 30; i++) { b.Game.Step(); seen.AddRange(b.Game.Screen()); }
            Assert.Contains(seen, l => l.EndsWith("m_hintLabel: " + Language.Get("hint_10", "Hint")));
            Assert.Equal(SCENE_TYPE.MAIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            Assert.Equal(status, ParseManager.Instance.GetLevelStatus(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL, 0));
        }
    }
}
