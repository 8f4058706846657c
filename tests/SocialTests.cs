using Parse;
using UnityEngine;
using Xunit;

public class SocialTests
{
    static void FriendTab(Behind b, FRIEND_MENU_VIEW_TYPE tab)
    {
        PopupFriendUI popup = Behind.Find<PopupFriendUI>();
        popup.m_friendTabGroup.SelectedIndex = (int)tab;
        b.Call(popup, "OnFriendTabButtonsToggle", popup.m_friendTabGroup);
        b.Exec("wait 2");
    }

    // Bob, a second player, finds Alice by her id and asks her; she accepts him and sends him spirits.
    [Fact]
    public void FriendsSearchAddAcceptGift()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Alice");
            string aliceId = ParseManager.Instance.GetUserId(), aliceSession = PlayerPrefs.GetString("SessionToken");
            ParseResult r = new ParseResult();
            b.Call(ParseManager.Instance, "_RegisterParseUser", "bob", "bob-pw", r);
            b.Call(ParseManager.Instance, "InitFirstTimePlayerData", "Bob", r = new ParseResult());
            string bob = ParseUser.CurrentUser.ObjectId;
            b.Exec("tap MainMenuController.FriendButtonClicked", "wait 2");
            FriendTab(b, FRIEND_MENU_VIEW_TYPE.INVITE);
            b.Exec("type UserInfoUI.m_textInput " + aliceId, "tap UserInfoUI.InviteButtonClicked", "wait 2");

            b.Call(ParseManager.Instance, "SignInAnonymousUser", aliceSession, r = new ParseResult());
            FriendTab(b, FRIEND_MENU_VIEW_TYPE.RECEIVED);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_contentLabel1: Bob"));
            b.Exec("tap FriendContentUI.AcceptButtonClicked", "wait 2");
            FriendTab(b, FRIEND_MENU_VIEW_TYPE.FRIENDLIST);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_contentLabel1: Bob"));
            Assert.True(ParseManager.Instance.IsFriendWithUser(bob));
            b.Exec("tap FriendContentUI.SpiritButtonClicked", "wait 2");
            Assert.Contains(bob, ParseManager.Instance.GetGiftSentIdList());
        }
    }

    // A player with gems creates a guild from the main menu and sees it as their own, with them in it.
    [Fact]
    public void GuildCreateFromMainMenu()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Alice");
            ParseManager.Instance.AddCompletedTutorial(Global.KEY_UNLOCK_GUILD);
            int gems = ParseManager.Instance.GetGem();
            b.Exec("tap MainMenuController.GuildButtonClicked", "wait 3", "tap PopupGuildUI.CreateGuildButtonClicked", "wait 2",
                "type PopupGuildEditUI.m_nameInput Aliens", "type PopupGuildEditUI.m_descInput We fight",
                "tap PopupGuildEditUI.CreateGuildButtonClicked", "wait 3");
            Assert.Contains("PopupManager/GUILD(Clone)/m_nameLabel: Aliens", b.Game.Screen());
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_guildUserContentPrefab(Clone)/m_nameLabel: Alice"));
            Assert.Equal(gems - (int)Global.GameData.GUILD_CREATE_COST, ParseManager.Instance.GetGem());
            Assert.True(GuildManager.Instance.GetHasGuild());
        }
    }
}
