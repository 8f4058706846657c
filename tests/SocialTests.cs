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
}
