using System;
using System.IO;
using UnityEngine;
using Xunit;

public class LoginTests
{
    static void Shows(Behind b, string text) { Assert.Contains(b.Game.Screen(), l => l.EndsWith(": " + text)); }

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
            b.Exec("tap LoginMenuController.TouchToStartClicked", "tap LoginMenuController.QuickPlayButtonClicked", "wait 1",
                "tap PopupMessageBox.ConfirmButtonClicked", "wait 2", "type LoginMenuController.m_nameInput Bad!",
                "tap LoginMenuController.ConfirmNameButtonClicked", "wait 1");
            Shows(b, "This name is not allowed.");
            b.Exec("tap PopupMessageBox.ConfirmButtonClicked", "wait 1", "type LoginMenuController.m_nameInput Ab",
                "tap LoginMenuController.ConfirmNameButtonClicked", "wait 3");
            Shows(b, "This name is too short.");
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
        using (Behind b = new Behind())
        {
            b.PassLoginChecks();
            b.Exec("tap LoginMenuController.TouchToStartClicked", "tap LoginMenuController.ParseButtonClicked", "wait 1",
                "tap PopupLoginUI.ForgotPasswordButtonClicked", "wait 1", "type PopupResetPasswordUI.m_emailInput ace@mail.com",
                "tap PopupResetPasswordUI.ConfirmButtonClicked", "wait 2",
                "type PopupLoginUI.m_emailInput ace@mail.com", "type PopupLoginUI.m_pwdInput wrong",
                "tap PopupLoginUI.ConfirmButtonClicked", "wait 2");
            Shows(b, "Failed to login.");
            b.Exec("type PopupLoginUI.m_pwdInput secret", "tap PopupLoginUI.ConfirmButtonClicked", "wait 8");
            Assert.Equal(SCENE_TYPE.MAIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            Assert.Equal("Ace", ParseManager.Instance.GetPlayerName());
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
            Assert.Equal(LOGIN_MENU_STATE.LOGIN_OPTION, Behind.Get(login, "m_state"));
        }
    }

    [Fact]
    public void BackKeyClosesAPopupLeavesASubMenuAndAsksToQuit()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            MainMenuController menu = Behind.Find<MainMenuController>();
            b.Exec("tap MainMenuController.SettingButtonClicked", "wait 1", "back", "wait 1");
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("SETTINGS"));
            b.Exec("tap MainMenuController.ExtraButtonClicked", "wait 1", "back", "wait 1");
            Assert.Null(Behind.Get(menu, "m_currentButtons"));
            b.Exec("tap MainMenuController.HiveMenuButtonClicked", "wait 5", "back", "wait 5");
            Assert.Equal(SCENE_TYPE.MAIN_MENU_SCENE, LoadingManager.Instance.LoadedScene);
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            b.Exec("back", "wait 1");
            Console.SetOut(console);
            Assert.Contains("Dialog: Are you sure you want to quit? [Yes / No]", log.ToString());
            PluginAgent.Instance.OnDialogBoxResult("0");
            b.Exec("wait 1");
            Assert.False(Application.isQuitRequested);
            b.Exec("back");
            PluginAgent.Instance.OnDialogBoxResult("1");
            Assert.True(Application.isQuitRequested);
        }
    }
}
