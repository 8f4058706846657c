using Parse;
using UnityEngine;
using Xunit;

public class SocialTests
{
    static void FriendTab(Behind b, FRIEND_MENU_VIEW_TYPE tab)
    {
        Behind.Find<PopupFriendUI>().m_friendTabGroup.SelectedIndex = (int)tab;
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
            b.Call(ParseManager.Instance, "_RegisterParseUser", "bob-friend", "bob-pw", r);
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

    static void GuildTab(Behind b, GUILD_MENU_VIEW_TYPE tab)
    {
        Behind.Find<PopupGuildUI>().m_guildTabGroup.SelectedIndex = (int)tab;
        b.Exec("wait 2");
    }

    static void OpenGuild(Behind b)
    {
        ParseManager.Instance.AddCompletedTutorial(Global.KEY_UNLOCK_GUILD);
        b.Exec("tap MainMenuController.GuildButtonClicked", "wait 3");
    }

    // Alice's guild takes members by approval: Bob finds it and asks to join, she accepts him and greets him in the
    // chat; Bob, a plain member, is not offered to kick her.
    [Fact]
    public void GuildJoinRequestChatAndRoles()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Alice");
            string aliceSession = PlayerPrefs.GetString("SessionToken");
            OpenGuild(b);
            b.Exec("tap PopupGuildUI.CreateGuildButtonClicked", "wait 2", "type PopupGuildEditUI.m_nameInput Swarm",
                "tap PopupGuildEditUI.NextGuildTypeButtonClicked", "tap PopupGuildEditUI.CreateGuildButtonClicked", "wait 3", "back", "wait 1", "back", "wait 1");
            ParseResult r = new ParseResult();
            b.Call(ParseManager.Instance, "_RegisterParseUser", "bob-guild", "bob-pw", r);
            b.Call(ParseManager.Instance, "InitFirstTimePlayerData", "Bob", r = new ParseResult());
            OpenGuild(b);
            GuildTab(b, GUILD_MENU_VIEW_TYPE.SEARCH);
            b.Exec("type PopupGuildUI.m_searchInput Swarm", "tap PopupGuildUI.SearchButtonClicked", "wait 2");
            Assert.True(Behind.Find<GuildContentUI>().GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("wait 2", "tap PopupGuildInfoUI.ConfirmButtonClicked", "wait 2", "back", "wait 1", "back", "wait 1", "back", "wait 1");

            b.Call(ParseManager.Instance, "SignInAnonymousUser", aliceSession, r = new ParseResult());
            OpenGuild(b);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_guildRequestPrefab(Clone)/m_nameLabel: Bob"));
            b.Exec("tap GuildRequestContentUI.AcceptButtonClicked", "wait 3");
            Assert.Contains("PopupManager/GUILD(Clone)/m_memberLabel: 2/20", b.Game.Screen());
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_guildUserContentPrefab(Clone)/m_nameLabel: Bob"));
            b.Exec("tap PopupGuildUI.ChatButtonClicked", "wait 2", "type PopupGuildChatUI.m_msgInput Hello Bob", "tap PopupGuildChatUI.SendButtonDown", "wait 3");
            Assert.Contains(b.Game.Screen(), l => l.Contains("m_msgPrefab(Clone)") && l.EndsWith("Alice</color>: Hello Bob"));
            b.Exec("back", "wait 1", "back", "wait 1");

            b.Call(ParseManager.Instance, "LoginParseUser", "bob-guild", "bob-pw", r = new ParseResult());
            OpenGuild(b);
            GuildUserContentUI alice = System.Array.Find(Object.FindObjectsOfType<GuildUserContentUI>(), u => u.m_nameLabel.text == "Alice");
            Assert.True(alice.GetComponent<tk2dUIItem>().SimulateClick());
            b.Exec("wait 2");
            Assert.False(Behind.Find<PopupGuildUserInfoUI>().m_kickButton.gameObject.activeInHierarchy);
        }
    }
}
