/*
 * UI tests for the main menu's side modes, run through the Behind harness. Each test creates a new
 * guest and unlocks progress keys, then drives the game with Exec commands ("tap Class.Method",
 * "wait seconds", "swipe DIR", "back"). The tests then assert on the screen text and on
 * ParseManager values. They cover the event map and its stamina cost, filling and claiming the
 * event box, the daily and color planets, expeditions and the tutorials for new players.
 */
using System.Linq;
using Xunit;

public class EventTests
{
    /// <summary>
    /// Joining the lines with newlines lets Contains match text anywhere on the screen.
    /// </summary>
    static string Screen(Behind b) { return string.Join("\n", b.Game.Screen()); }

    /// <summary>
    /// Opens the event map and clicks the unlocked root of the ship that Find returns; it fails if
    /// that click is refused. The two seconds that follow let the level popup appear.
    /// </summary>
    static void OpenEventLevel(Behind b)
    {
        b.Exec("tap MainMenuController.EventPlanetButtonClicked", "wait 3");
        EventMapContentUI ship = Behind.Find<EventMapContentUI>();
        Assert.True(ship.m_unlockedRoot.GetComponent<tk2dUIItem>().SimulateClick());
        b.Game.RunSeconds(2);
    }

    [Fact]
    public void EventMapOpensALevelThatCostsStamina()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            b.Unlock(Global.KEY_LEVEL_1, Global.KEY_SHOW_EVENT_LEVEL);
            Assert.True(Behind.Find<MainMenuController>().m_eventSpaceshipUI.gameObject.activeSelf);
            b.Exec("tap MainMenuController.EventPlanetButtonClicked", "wait 3");
            string map = Screen(b);
            Assert.Contains("m_titleLabel: ROBOT SHIP 1", map);
            Assert.Contains("m_titleLabel: ROBOT SHIP 2", map);
            // The box shows 0/2 before any event tickets have been won.
            Assert.Contains("m_rewardProgressLabel: 0/2", map);
            EventMapContentUI[] ships = UnityEngine.Object.FindObjectsOfType<EventMapContentUI>();
            // In the order FindObjectsOfType returns them, the first ship is unlocked and the
            // second is locked.
            Assert.Equal(new[] { false, true }, ships.Select(s => s.m_lockedRoot.activeSelf));
            b.Exec("tap EventMapUI.InfoButtonClicked", "wait 1");
            Assert.DoesNotContain("m_rewardProgressLabel", Screen(b)); // the box's progress gives way to the reward info's
            b.Exec("tap EventMapUI.CloseInfoButtonClicked", "wait 1");
            OpenEventLevel(b);
            // Shows the event level's stamina cost of 5.
            Assert.Contains("LEVEL_INFO(Clone)/m_staminaLabel: 5", Screen(b));
            b.Exec("tap PopupLevelUI.ConfirmButtonClicked", "wait 6");
            Assert.Equal(SCENE_TYPE.GAME_SCENE, LoadingManager.Instance.LoadedScene);
            // Confirming loads the game scene and leaves 25 stamina after the 5-stamina cost.
            Assert.Equal(25, ParseManager.Instance.GetStamina());
        }
    }

    [Fact]
    public void EventLevelWantsStaminaTheToolbarLacks()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            // This leaves 3 stamina, less than the level's 5; the final check that stamina is
            // still 3 shows the refused level took nothing.
            ParseManager.Instance.SetStamina(-27, true);
            b.Unlock(Global.KEY_LEVEL_1, Global.KEY_SHOW_EVENT_LEVEL);
            OpenEventLevel(b);
            b.Exec("tap PopupLevelUI.ConfirmButtonClicked", "wait 2");
            Assert.NotNull(Behind.Find<PopupStaminaUI>());
            // The stamina popup appears instead, and the main menu stays loaded.
            Assert.Equal(SCENE_TYPE.MAIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            Assert.Equal(3, ParseManager.Instance.GetStamina());
        }
    }

    [Fact]
    public void WonTicketsFillTheEventBoxToClaim()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            b.Unlock(Global.KEY_LEVEL_1, Global.KEY_SHOW_EVENT_LEVEL);
            ParseResult r = new ParseResult();
            // Runs the ticket coroutine to its end; afterwards the map shows the box full at 2/2.
            b.Run(EventLevelManager.Instance, EventLevelManager.Instance.SendEventWinTicket(r, false, 0, 2));
            Assert.True(r.Success);
            b.Exec("tap MainMenuController.EventPlanetButtonClicked", "wait 3");
            Assert.Contains("m_rewardProgressLabel: 2/2", Screen(b));
            // The claim button is shown only when the box is full.
            Assert.True(Behind.Find<EventMapUI>().m_claimButton.gameObject.activeSelf);
            b.Exec("tap EventMapUI.ClaimButtonClicked", "wait 5");
            // Claiming pays 60 gems and 3000 gold to the new guest.
            Assert.Equal(60, ParseManager.Instance.GetGem());
            Assert.Equal(3000, ParseManager.Instance.GetGold());
            Assert.True(Behind.Shown<PopupRewardUI>());
            // Back closes the reward (no cards in it), the map is drawn again and a second back leaves it;
            // the next popup then waits for its own buttons, not for any touch.
            b.Exec("back", "wait 2");
            Assert.False(Behind.Find<EventMapUI>().IsAnimating);
            b.Exec("back", "wait 2", "tap MainMenuController.SettingButtonClicked", "wait 2");
            Assert.False(Behind.Find<EventMapUI>() != null && Behind.Find<EventMapUI>().gameObject.activeInHierarchy);
            Assert.True(Behind.Shown<PopupSettingUI>());
            Assert.False(Behind.Shown<TouchInputUI>());
        }
    }

    [Fact]
    public void DailyPlanetOpensOnceUnlockedAndColorMapByColor()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            b.Unlock(Global.KEY_LEVEL_1);
            b.Exec("tap MainMenuController.DailyPlanetButtonClicked", "wait 2");
            // Without the shop unlock, the daily planet shows this message instead of a level.
            Assert.Contains("Complete more levels to unlock the Daily Planet.", Screen(b));
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 2");
            // With KEY_UNLOCK_SHOP completed, the same tap opens a DAILY level in the game
            // session.
            b.Unlock(Global.KEY_UNLOCK_SHOP);
            b.Exec("tap MainMenuController.DailyPlanetButtonClicked", "wait 3");
            Assert.Equal(LEVEL_TYPE.DAILY, Singleton<GameSession>.Instance.GetLevelData().m_levelType);
            b.Exec("tap PopupLevelUI.CancelButtonClicked", "wait 2", "tap MainMenuController.ColorPlanetButtonClicked", "wait 2",
                "tap ColorMapUI.RedColorPlanetButtonClicked", "wait 3");
            // A red color planet limits collection to red tiles and sets the session's level type
            // to COLOR.
            Assert.Contains("m_msgLabel: Only Red tiles can be collected on this planet.", Screen(b));
            Assert.Equal(LEVEL_TYPE.COLOR, Singleton<GameSession>.Instance.GetLevelData().m_levelType);
        }
    }

    [Fact]
    public void ExpeditionSendsAnAlienThatIsNotInUse()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            // Gives the guest alien_2 as well, so one alien is free for an expedition.
            ParseManager.Instance.SetAlienLevelInfo("alien_2", 1, 1);
            b.Unlock(Global.KEY_LEVEL_1);
            b.Exec("tap MainMenuController.ExpeditionButtonClicked", "wait 2");
            Assert.Contains("m_contentList0/m_buttonLabel: Preparing Short Expedition", Screen(b));
            Assert.True(Behind.Find<PopupExpeditionUI>().m_contentList[0].m_button.SimulateClick());
            b.Exec("wait 2", "tap PopupExpeditionCraftUI.ChooseAlienButtonClicked", "wait 2");
            // Tapping alien_1 keeps the count at 0 / 1, because that alien is in use; tapping
            // alien_2 raises it to 1 / 1.
            foreach (string alien in new[] { "alien_1", "alien_2" })
            {
                UnityEngine.Object.FindObjectsOfType<AlienSlot>().First(s => s.AlienData != null && s.AlienData.m_alienId == alien)
                    .GetComponent<tk2dUIItem>().SimulateClick();
                b.Game.RunSeconds(1);
                Assert.Contains("m_selectedAlienLabel: " + (alien == "alien_1" ? "0 / 1" : "1 / 1"), Screen(b));
            }
            b.Exec("tap PopupExpeditionAssignUI.ConfirmButtonClicked", "wait 2");
            // The total alien level comes from alien_2 alone.
            Assert.Contains("EXPEDITION_CRAFT(Clone)/m_totalLevelLabel: Total Alien Level : 1", Screen(b));
            b.Exec("tap PopupExpeditionCraftUI.ConfirmButtonClicked", "wait 3");
            // The countdown is matched only down to tens of seconds, since the clock keeps running
            // during the waits.
            Assert.Contains("m_contentList0/m_buttonLabel: Returning in 00:29:5", Screen(b));
            Assert.Equal(EXPEDITION_STATE.LAUNCHED, ParseManager.Instance.GetExpeditionState("expe_1"));
            Assert.True(ParseManager.Instance.GetExpeditionAlienDict("expe_1").ContainsKey("alien_2"));
        }
    }

    [Fact]
    public void FirstTutorialLeadsANewPlayerToTheFirstLevel()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            Assert.Contains("TUTORIAL_CONTROL(Clone)/m_label: Welcome, commander!", Screen(b));
            // For a new guest, tut_go_lvl_1 is already marked complete while its welcome message
            // shows.
            Assert.True(ParseManager.Instance.IsTutorialCompleted("tut_go_lvl_1"));
            b.Exec("tap PopupTutorialControlUI.OnMessageBoxClicked", "wait 1");
            Assert.Contains("m_label: Tap the planet to see its levels.", Screen(b));
            MainMenuController menu = Behind.Find<MainMenuController>();
            Assert.True(menu.m_planets[0].GetButton().SimulateClick());
            b.Game.RunSeconds(2);
            Assert.Contains("m_label: Tap the first level.", Screen(b));
            // The first level button is found by its tag.
            UnityEngine.GameObject.FindWithTag("LevelBtn0").GetComponent<tk2dUIItem>().SimulateClick();
            b.Game.RunSeconds(3);
            Assert.Contains("LEVEL_INFO(Clone)/m_levelLabel: Stage 1", Screen(b));
            Assert.Contains("m_label: Tap Play to start the mission!", Screen(b));
        }
    }

    [Fact]
    public void FirstLevelTutorialGoesOnWithTheSwipeItAsksAndEndsWithTheWin()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            BoardManager board = PlayTests.StartLevel(b, 0, false);
            b.Exec("tap PopupNewMonsterUI.CancelButtonClicked", "wait 2");
            Assert.Contains("TUTORIAL_CONTROL(Clone)/m_label: Robots are attacking! Your alien fights them here.", Screen(b));
            int y = board.m_alien.Y;
            // A downward swipe, not the one the tutorial asks for, leaves the alien on its row and
            // keeps the prompt to swipe up.
            b.Exec("tap PopupTutorialControlUI.OnMessageBoxClicked", "wait 1", "swipe DOWN", "wait 3");
            Assert.Contains("m_label: Swipe up to move your alien.", Screen(b));
            Assert.Equal(y, board.m_alien.Y);
            b.Exec("swipe UP", "wait 3");
            Assert.True(board.m_alien.Y > y);
            Assert.Contains("m_label: Well done! Defeat every robot to win the level.", Screen(b));
            // Level 1's tutorial is marked complete only once the level is won.
            Assert.False(ParseManager.Instance.IsTutorialCompleted(Global.KEY_LEVEL_1));
            b.Exec("tap PopupTutorialControlUI.OnMessageBoxClicked", "wait 1");
            PlayTests.Win(b, board);
            Assert.True(ParseManager.Instance.IsTutorialCompleted(Global.KEY_LEVEL_1));
        }
    }

    // The unlock tutorials as a new player meets them: zone 0's first level won opens the main menu's buttons; then, played on to
    // zone 0's last level won (its progress as the win sets it) and player levels 5 and 10, the shop, social and the guild.
    [Fact]
    public void PlayingOnUnlocksTheMainButtonsShopSocialAndGuildWithTheirMessages()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            BoardManager board = PlayTests.StartLevel(b, 0, false);
            b.Exec("tap PopupNewMonsterUI.CancelButtonClicked", "wait 2", "tap PopupTutorialControlUI.OnMessageBoxClicked", "wait 1", "swipe UP", "wait 3",
                "tap PopupTutorialControlUI.OnMessageBoxClicked", "wait 1");
            PlayTests.Win(b, board);
            b.Exec("tap PopupEndGameUI.ConfirmButtonClicked", "wait 8");
            Assert.Contains("TUTORIAL_CONTROL(Clone)/m_label: Mission complete!", Screen(b));
            // After the first win, every main menu button is active.
            Assert.All(Behind.Find<MainMenuController>().m_mainButtons, x => Assert.True(x.gameObject.activeSelf));
            b.Exec("tap PopupTutorialControlUI.OnMessageBoxClicked", "wait 1", "tap MainMenuController.ShopsButtonClicked", "wait 2");
            Assert.Contains("The shop unlocks as you progress.", Screen(b));

            string[] messages = { "The shop is open!", "Social is open!", "Guilds are open!" };
            string[] buttons = { "ShopsButtonClicked", "SocialButtonClicked", "GuildButtonClicked" };
            for (int i = 0; i < 3; i++)
            {
                // i = 0 marks zone 0's normal level 1 as completed, and i = 1 and 2 set the player
                // level to 5 and 10. Each pass then reloads the main menu and expects that
                // feature's unlock message. Its button must no longer show the "as you progress"
                // text.
                if (i == 0) ParseManager.Instance.SetLevelProgress(ZONE_TYPE.ZONE_0, ZONE_DIFFICULTY_TYPE.NORMAL, 1, LEVEL_STATUS.COMPLETED);
                else ParseManager.Instance.SetPlayerLevel(i * 5);
                LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE);
                b.Game.RunSeconds(6);
                Assert.Contains("TUTORIAL_CONTROL(Clone)/m_label: " + messages[i], Screen(b));
                b.Exec("tap PopupTutorialControlUI.OnMessageBoxClicked", "wait 1", "tap MainMenuController." + buttons[i], "wait 3");
                Assert.DoesNotContain("as you progress.", Screen(b));
            }
            // The last pass's tap opens the guild popup.
            Assert.True(Behind.Shown<PopupGuildUI>());
        }
    }
}
