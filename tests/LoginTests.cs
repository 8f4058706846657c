/*
 * Drives the game through a Behind session to cover the login and the first screens after it:
 * startup checks, maintenance and version gating, guest and email accounts, name checks, refused
 * social sign-ins, the back key, settings, language and the follow-us rewards. Each test opens its
 * own Behind in a using block and feeds it text commands such as tap, type, wait and back. It then
 * checks the lines of Game.Screen() or the state of the game's singletons. Some steps reach
 * private members through Behind.Get, Behind.Call or reflection. RegisterThenLogInAgain relies on
 * accounts made in one session still being there in a later one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LoginTests
{
    /// <summary>
    /// Screen lines read as an object path, a colon and the label text, so matching the end against
    /// ": " plus text requires the whole label to equal text; a label reading "Game data updated.
    /// Retry" would not match.
    /// </summary>
    static void Shows(Behind b, string text) { Assert.Contains(b.Game.Screen(), l => l.EndsWith(": " + text)); }


    [Fact]
    public void LoginChecksLoadTheGameData()
    {
        using (Behind b = new Behind())
        {
            // PassLoginChecks hands back the LoginMenuController it ran, which the checks below
            // read private fields from.
            LoginMenuController login = b.PassLoginChecks();
            Shows(b, "Game data updated.");
            // m_touchToStart is private, so it is read by name; its being active is taken as the
            // login checks having finished.
            Assert.True(((GameObject)Behind.Get(login, "m_touchToStart")).activeSelf);
            Assert.NotEmpty(Global.MonsterDataList);
            Assert.NotNull(Global.GameData);
            Assert.True(GuildManager.Instance.GetMemberInactiveDays() > 0);
            // The server date must lie within one minute either way of the local clock; a server
            // 30 seconds ahead gives -0.5 minutes, which passes.
            Assert.InRange((DateTime.Now - TimeManager.Instance.GetCurrentDate()).TotalMinutes, -1, 1);
            Assert.Equal("event_1", EventLevelManager.Instance.GetEventId());
            Assert.True(EventLevelManager.Instance.GetIsEventRunning());
        }
    }

    [Fact]
    public void MaintenanceOrANewerVersionStopsTheLogin()
    {
        // The file's text is saved before the session starts, so the finally block can write back
        // exactly what was there even when an assertion fails midway.
        string status = Path.Combine(Application.streamingAssetsPath, "status.json");
        string saved = File.ReadAllText(status);
        using (Behind b = new Behind())
        {
            LoginMenuController login = Behind.Find<LoginMenuController>();
            // ServerValues is a private static dictionary, reached by reflection so the test can
            // change the Version it holds; the old value is kept for the finally block.
            IDictionary<string, object> config = (IDictionary<string, object>)typeof(Parse.ParseConfig)
                .GetField("ServerValues", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object version = config["Version"];
            try
            {
                // Replace only matches the exact text with one space after the colon; if the file
                // spells it differently, nothing changes and the maintenance assertion fails.
                File.WriteAllText(status, saved.Replace("\"maintenance\": false", "\"maintenance\": true"));
                ParseMaintenanceResult rm = new ParseMaintenanceResult();
                // The private sync step is called directly with a fresh result object, which it
                // fills in; a maintenance status must also mark the sync as not successful.
                b.Call(login, "SyncMaintenanceStatus", rm);
                Assert.True(rm.IsMaintenance);
                Assert.False(rm.Success);
                // With Version set to 9.0.0 the config sync itself still succeeds, but the test
                // expects the running build not to count as equal to or newer than that version.
                config["Version"] = "9.0.0";
                ParseConfigResult rc = new ParseConfigResult();
                b.Call(login, "SyncGameConfig", rc);
                Assert.True(rc.Success);
                Assert.False(ParseManager.IsNewerVersionOrEqualsTo(rc.Version));
            }
            finally
            {
                // Both the status file and the shared config value are put back, since later tests
                // in the same process read them.
                File.WriteAllText(status, saved);
                config["Version"] = version;
            }
        }
    }

    [Fact]
    public void NewGuestReachesTheMainMenu()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            Assert.Equal("Tester", ParseManager.Instance.GetPlayerName());
        }
    }

    [Fact]
    public void ABadOrShortNameStaysOnTheLogin()
    {
        using (Behind b = new Behind())
        {
            b.PassLoginChecks();
            // Quick play first shows a message box that must be confirmed before the name input
            // can be typed into; Bad! is refused with the not-allowed message.
            b.Exec("tap LoginMenuController.TouchToStartClicked", "tap LoginMenuController.QuickPlayButtonClicked", "wait 1",
                "tap PopupMessageBox.ConfirmButtonClicked", "wait 2", "type LoginMenuController.m_nameInput Bad!",
                "tap LoginMenuController.ConfirmNameButtonClicked", "wait 1");
            Shows(b, "This name is not allowed.");
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_loginGSLabel")); // the login options are hidden while naming
            // The error box is dismissed before typing again; two letters then trip the length
            // check, so both name checks run in one session.
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1", "type LoginMenuController.m_nameInput Ab",
                "tap LoginMenuController.ConfirmNameButtonClicked", "wait 3");
            Shows(b, "This name is too short.");
            // After both refusals the player is still on the login scene and has no name, so
            // neither refusal created anything.
            Assert.Equal(SCENE_TYPE.LOGIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            Assert.False(ParseManager.Instance.IsPlayerNameCreated());
        }
    }

    [Fact]
    public void RegisterThenLogInAgain()
    {
        using (Behind b = new Behind())
        {
            b.PassLoginChecks();
            b.Exec("tap LoginMenuController.TouchToStartClicked", "tap LoginMenuController.ParseButtonClicked", "wait 1",
                "tap PopupLoginUI.RegisterButtonClicked", "wait 1", "type PopupRegisterUI.m_emailInput ace@mail.com",
                "type PopupRegisterUI.m_pwdInput secret", "type PopupRegisterUI.m_pwd2Input secret",
                "tap PopupRegisterUI.ConfirmButtonClicked", "wait 2", "type LoginMenuController.m_nameInput Ace",
                "tap LoginMenuController.ConfirmNameButtonClicked", "wait 8");
            Assert.Equal(SCENE_TYPE.MAIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
        }
        // A fresh session: the login below only works if the account registered in the first
        // session was kept.
        using (Behind b = new Behind())
        {
            b.PassLoginChecks();
            b.Exec("tap LoginMenuController.TouchToStartClicked", "tap LoginMenuController.ParseButtonClicked", "wait 1",
                "tap PopupLoginUI.ForgotPasswordButtonClicked", "wait 1", "type PopupResetPasswordUI.m_emailInput ace",
                "tap PopupResetPasswordUI.ConfirmButtonClicked");
            // No wait follows the confirm tap, so the invalid-address message for "ace" must show
            // at once.
            Shows(b, "Invalid email address.");
            b.Exec("type PopupResetPasswordUI.m_emailInput ace@mail.com", "tap PopupResetPasswordUI.ConfirmButtonClicked", "wait 2");
            // A valid address closes the reset popup, and the login popup's fields are typed into
            // next.
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("RESET_PASSWORD"));
            b.Exec("type PopupLoginUI.m_emailInput ace@mail.com", "type PopupLoginUI.m_pwdInput wrong",
                "tap PopupLoginUI.ConfirmButtonClicked", "wait 2");
            // The wrong password is refused; the correct one is then typed into the same popup,
            // and the name Ace comes back from the account.
            Shows(b, "Failed to login.");
            b.Exec("type PopupLoginUI.m_pwdInput secret", "tap PopupLoginUI.ConfirmButtonClicked", "wait 8");
            Assert.Equal(SCENE_TYPE.MAIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            Assert.Equal("Ace", ParseManager.Instance.GetPlayerName());
        }
        // Registered and left before naming: logging in again asks for the name, with nothing in front of it.
        using (Behind b = new Behind())
        {
            b.PassLoginChecks();
            b.Exec("tap LoginMenuController.TouchToStartClicked", "tap LoginMenuController.ParseButtonClicked", "wait 1",
                "tap PopupLoginUI.RegisterButtonClicked", "wait 1", "type PopupRegisterUI.m_emailInput bo@mail.com",
                "type PopupRegisterUI.m_pwdInput secret", "type PopupRegisterUI.m_pwd2Input secret",
                "tap PopupRegisterUI.ConfirmButtonClicked", "wait 2");
        }
        using (Behind b = new Behind())
        {
            b.PassLoginChecks();
            b.Exec("tap LoginMenuController.TouchToStartClicked", "tap LoginMenuController.ParseButtonClicked", "wait 1",
                "type PopupLoginUI.m_emailInput bo@mail.com", "type PopupLoginUI.m_pwdInput secret",
                "tap PopupLoginUI.ConfirmButtonClicked", "wait 2");
            // IsProgressing is false, so no scene load has started; the name input is filled in
            // right after, and only then does the main menu load.
            Assert.False(LoadingManager.Instance.IsProgressing);
            b.Exec("type LoginMenuController.m_nameInput Bob", "tap LoginMenuController.ConfirmNameButtonClicked", "wait 8");
            Assert.Equal(SCENE_TYPE.MAIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
        }
    }

    [Fact]
    public void FacebookAndGameServiceSignInAreRefused()
    {
        using (Behind b = new Behind())
        {
            LoginMenuController login = b.PassLoginChecks();
            b.Exec("tap LoginMenuController.TouchToStartClicked", "tap LoginMenuController.FBButtonClicked", "wait 2");
            Shows(b, "Facebook login failed.");
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1", "tap LoginMenuController.GameServiceButtonClicked", "wait 2");
            Shows(b, "Google Play login failed.");
            Assert.Equal(SCENE_TYPE.LOGIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            // m_state is still LOGIN_OPTION after both failures, so a refused sign-in leaves the
            // player on the login options.
            Assert.Equal(LOGIN_MENU_STATE.LOGIN_OPTION, Behind.Get(login, "m_state"));
        }
    }

    // The log of the given commands: what the game asks of the native side (a toast, a dialog) shows there.
    static string Log(Behind b, params string[] commands)
    {
        // Console.Out is swapped for a StringWriter only while the commands run and put back in
        // the finally block, so a failing command still restores it.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { b.Exec(commands); } finally { Console.SetOut(console); }
        return log.ToString();
    }

    // Tutorials hold the back key; a player past the first ones comes back to the main menu.
    [Fact]
    public void BackKeyClosesPopupsLeavesMenusAsksToQuitAndPausesTheGame()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            // The first back press comes while the new guest is still in the tutorials, so it only
            // yields the toast.
            Assert.Contains("Toast: Back button is temporary disabled", Log(b, "back", "wait 1"));
            // Unlocking the level 1 key puts the player past the first tutorials, after which back
            // acts on the menus.
            b.Unlock(Global.KEY_LEVEL_1);
            MainMenuController menu = Behind.Find<MainMenuController>();
            // Each back press undoes one layer: the settings popup closes, then the planet map
            // closes with its back button, then the extra sub-buttons clear so m_currentButtons is
            // null.
            b.Exec("tap MainMenuController.SettingButtonClicked", "wait 1", "back", "wait 1");
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("SETTINGS"));
            Assert.True(menu.m_planets[0].GetButton().SimulateClick());
            b.Exec("wait 1", "back", "wait 1");
            Assert.False(menu.m_levelBackButton.gameObject.activeSelf);
            b.Exec("tap MainMenuController.ExtraButtonClicked", "wait 1", "back", "wait 1");
            Assert.Null(Behind.Get(menu, "m_currentButtons"));
            // The hive menu is a scene of its own, hence the five-second waits on the way in and
            // back out to the main menu scene.
            b.Exec("tap MainMenuController.HiveMenuButtonClicked", "wait 5", "back", "wait 5");
            Assert.Equal(SCENE_TYPE.MAIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            Assert.Contains("Dialog: Are you sure you want to quit? [Yes / No]", Log(b, "back", "wait 1"));
            // The quit dialog is answered through the plugin callback with "0" and the test
            // carries on in the game; the last assertion checks that no quit was requested.
            PluginAgent.Instance.OnDialogBoxResult("0");
            // The menu is looked up again after the dialog before its planet is tapped.
            menu = Behind.Find<MainMenuController>();
            Assert.True(menu.m_planets[0].GetButton().SimulateClick());
            b.Exec("wait 1");
            // The first level button is clicked through its tk2dUIItem, since the private
            // m_levelButtonList holds the buttons.
            Assert.True(((List<LevelButtonUI>)Behind.Get(menu, "m_levelButtonList"))[0].GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("wait 1", "tap PopupLevelUI.ConfirmButtonClicked", "wait 8");
            // In the game scene the first back closes the new-monster popup, the next opens the
            // pause popup and the third closes it.
            Assert.True(Behind.Shown<PopupNewMonsterUI>());
            b.Exec("back", "wait 2");
            Assert.False(Behind.Shown<PopupNewMonsterUI>());
            b.Exec("back", "wait 1");
            Assert.True(Behind.Shown<PopupPauseUI>());
            b.Exec("back", "wait 1");
            Assert.False(Behind.Shown<PopupPauseUI>());
            Assert.False(Application.isQuitRequested);
        }
    }

    [Fact]
    public void SettingsFromTheMainMenu()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            // One tap on the sound button turns sound effects off, and the settings label then
            // reads Off.
            b.Exec("tap MainMenuController.SettingButtonClicked", "wait 1", "tap PopupSettingUI.SoundButtonClicked");
            Assert.False(AudioManager.Instance.m_sfxOnOff);
            Assert.Contains("PopupManager/SETTINGS(Clone)/m_soundLabel: Off", b.Game.Screen());
            // Both sign-in buttons in settings fail with the same messages as on the login menu,
            // each closed before the next tap.
            b.Exec("tap PopupSettingUI.FacebookButtonClicked", "wait 2");
            Shows(b, "Facebook login failed.");
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1", "tap PopupSettingUI.EmailButtonClicked", "wait 2");
            Shows(b, "Google Play login failed.");
            // Tester is the player's current name, and it is refused as already taken.
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1", "tap PopupSettingUI.ChangeNameButtonClicked", "wait 1",
                "type PopupChangeNameUI.m_input Tester", "tap PopupChangeNameUI.ConfirmButtonClicked");
            Shows(b, "This name is already taken.");
            // Neo is accepted after two seconds; cancel then closes the change-name popup.
            b.Exec("type PopupChangeNameUI.m_input Neo", "tap PopupChangeNameUI.ConfirmButtonClicked", "wait 2", "tap PopupChangeNameUI.CancelButtonClicked", "wait 1");
            Assert.Equal("Neo", ParseManager.Instance.GetPlayerName());
            b.Exec("tap PopupSettingUI.CreditButtonClicked", "wait 1", "tap PopupCreditUI.CancelButtonClicked", "wait 1", "tap PopupSettingUI.CancelButtonClicked", "wait 1",
                "tap MainMenuController.HelpButtonClicked", "wait 1", "tap PopupHelpUI.NextPageButtonClicked");
            // Help opens on its first page of six, so one next-page tap shows 2/6.
            Shows(b, "2/6");
            b.Exec("tap PopupHelpUI.CancelButtonClicked", "wait 1", "tap MainMenuController.FollowUsButtonClicked", "wait 1", "tap PopupFollowUsUI.TwitterFollowButtonClicked");
            int gems = ParseManager.Instance.GetGem();
            // The reward is paid when OnApplicationPause is called with false, reached through
            // Behind.Call; gems must rise by exactly FOLLOW_TWITTER_REWARD.
            b.Call(Behind.Find<PopupFollowUsUI>(), "OnApplicationPause", false);
            b.Exec("wait 2");
            Assert.Equal(gems + Global.GameData.FOLLOW_TWITTER_REWARD, ParseManager.Instance.GetGem());
            // The reward popup shows the amount after an x.
            Shows(b, "x" + Global.GameData.FOLLOW_TWITTER_REWARD);
            b.Exec("tap PopupRewardUI.ConfirmButtonClicked", "wait 1", "tap PopupFollowUsUI.CancelButtonClicked", "wait 1");
        }
    }

    [Fact]
    public void ChosenLanguageShowsAfterTheRestartAndStays()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            // Choosing Japanese reloads the login scene, so after three seconds the screen is back
            // on the login menu.
            b.Exec("tap MainMenuController.SettingButtonClicked", "wait 1", "tap PopupSettingUI.LanguageButtonClicked", "wait 1", "tap PopupLanguageUI.JPButtonClicked", "wait 3");
            Assert.Equal(SCENE_TYPE.LOGIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            Assert.Contains("LoginMenuController/m_syncLabel: 初期化中...", b.Game.Screen());
            Assert.Contains("PopupManager/MESSAGE_BOX(Clone)/m_titleLabel: お知らせ", b.Game.Screen());
            // A second guest goes through the login in Japanese and gets the Japanese welcome
            // line.
            b.NewGuest("Neo");
            Shows(b, "ようこそ、司令官！エイリアンは最初のミッションの準備ができています。");
            b.Exec("tap MainMenuController.SettingButtonClicked", "wait 1");
            // The sound label shows the Japanese word for On, as sound was never turned off in
            // this test.
            Assert.Contains("PopupManager/SETTINGS(Clone)/m_soundLabel: オン", b.Game.Screen());
            b.Exec("tap PopupSettingUI.LanguageButtonClicked", "wait 1", "tap PopupLanguageUI.ENButtonClicked", "wait 3");
            // Switching back to English again reloads the login scene, now in English.
            Shows(b, "Initializing...");
            // A second start, as a new process: Language reads the saved choice again.
            typeof(Language).GetField("m_sheets", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The new Game shares persistentDataPath with the session, so it finds the saved
            // choice; five seconds bring it to the login screen's sync label.
            Player.Game again = new Player.Game(Application.persistentDataPath);
            again.Start();
            again.RunSeconds(5);
            Assert.Contains("LoginMenuController/m_syncLabel: Initializing...", again.Screen());
        }
    }

    // The credits list their titles and names; follow us gives each network's reward once and stays open between them.
    [Fact]
    public void CreditsAndFollowUs()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            b.Exec("tap MainMenuController.SettingButtonClicked", "wait 1", "tap PopupSettingUI.CreditButtonClicked", "wait 1");
            // Each heading must be a whole label text, since Shows matches after the colon.
            foreach (string line in new[] { "Game Design", "Design Team", "Programming", "Server Team", "Thank you for playing!" }) Shows(b, line);
            b.Exec("tap PopupCreditUI.CancelButtonClicked", "wait 1", "tap PopupSettingUI.CancelButtonClicked", "wait 1", "tap MainMenuController.FollowUsButtonClicked", "wait 1");
            int gems = ParseManager.Instance.GetGem();
            // Facebook comes twice: from G gems the end must be G + FOLLOW_FACEBOOK_REWARD +
            // FOLLOW_TWITTER_REWARD, not two Facebook rewards.
            foreach (string network in new[] { "Facebook", "Twitter", "Facebook" })
            {
                b.Exec("tap PopupFollowUsUI." + network + "FollowButtonClicked");
                b.Call(Behind.Find<PopupFollowUsUI>(), "OnApplicationPause", false);
                b.Exec("wait 2");
                // The reward popup is swiped away when present; the check allows a turn with no
                // popup, as after the repeated follow.
                if (Behind.Shown<PopupRewardUI>()) b.Exec("swipe UP", "wait 1");
                // After every turn the follow-us popup must still be open for the next network.
                Assert.True(Behind.Shown<PopupFollowUsUI>());
            }
            Assert.Equal(gems + Global.GameData.FOLLOW_FACEBOOK_REWARD + Global.GameData.FOLLOW_TWITTER_REWARD, ParseManager.Instance.GetGem());
        }
    }
}
