using System.Collections.Generic;
using Parse;
using UnityEngine;
using Xunit;

public class SocialTests
{
    // Another account on this device, through ParseManager (_RegisterParseUser, LoginParseUser, SignInAnonymousUser);
    // the guild state starts again, as the game's restart after a login has it.
    static void Account(Behind b, string method, params object[] args)
    {
        // The ParseResult goes in as the last argument after the given ones, and its Success is
        // asserted with the method name as the message.
        ParseResult r = new ParseResult();
        object[] all = new object[args.Length + 1];
        args.CopyTo(all, 0);
        all[args.Length] = r;
        b.Call(ParseManager.Instance, method, all);
        Assert.True(r.Success, method);
        // Guild state is cleared after every account change, so the screens that follow don't show
        // the last account's guild.
        GuildManager.Instance.Reset();
    }

    // A second player, Bob, registered on this device with the data a new player gets; he stays signed in.
    static ParseUser NewBob(Behind b, string username)
    {
        Account(b, "_RegisterParseUser", username, "bob-pw");
        // This result is not checked; only the registration before it is asserted.
        b.Call(ParseManager.Instance, "InitFirstTimePlayerData", "Bob", new ParseResult());
        return ParseUser.CurrentUser;
    }

    static void FriendTab(Behind b, FRIEND_MENU_VIEW_TYPE tab)
    {
        // The tab is indexed by the enum's value, so the toggle order must match
        // FRIEND_MENU_VIEW_TYPE. SimulateClick's result is asserted, so a tab that takes no touch
        // fails here.
        Assert.True(Behind.Find<PopupFriendUI>().m_friendTabGroup.ToggleBtns[(int)tab].uiItem.SimulateClick());
        b.Exec("wait 2");
    }

    // Bob finds Alice by her id and asks her; she accepts him and sends him spirits.
    [Fact]
    public void FriendsSearchAddAcceptGift()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Alice");
            // Alice's id and session token are read before Bob registers, so Alice can be signed
            // back in later with SignInAnonymousUser.
            string aliceId = ParseManager.Instance.GetUserId(), aliceSession = PlayerPrefs.GetString("SessionToken");
            string bob = NewBob(b, "bob-friend").ObjectId;
            b.Exec("tap MainMenuController.FriendButtonClicked", "wait 2");
            FriendTab(b, FRIEND_MENU_VIEW_TYPE.INVITE);
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_contentLabelRight")); // no friend count above the invite
            b.Exec("type UserInfoUI.m_textInput " + aliceId, "tap UserInfoUI.InviteButtonClicked", "wait 2");

            Account(b, "SignInAnonymousUser", aliceSession);
            FriendTab(b, FRIEND_MENU_VIEW_TYPE.RECEIVED);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_contentLabel1: Bob"));
            // Only active rows count; the first active one is taken, so Bob's request must be the
            // only one shown.
            Click<FriendContentUI>(f => f.gameObject.activeInHierarchy, f => f.m_acceptButton);
            b.Exec("wait 2");
            FriendTab(b, FRIEND_MENU_VIEW_TYPE.FRIENDLIST);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_contentLabel1: Bob"));
            // This checks the friendship in ParseManager as well as the label on the list.
            Assert.True(ParseManager.Instance.IsFriendWithUser(bob));
            Click<FriendContentUI>(f => f.gameObject.activeInHierarchy, f => f.m_spiritButton);
            b.Exec("wait 2");
            Assert.Contains(bob, ParseManager.Instance.GetGiftSentIdList());
        }
    }

    static void OpenGuild(Behind b)
    {
        // Every new account needs the menu tutorial hidden and the guild unlock marked done before
        // the guild button is tapped.
        Behind.Find<TutorialMenuManager>().HideMenuTutorial();
        ParseManager.Instance.AddCompletedTutorial(Global.KEY_UNLOCK_GUILD);
        b.Exec("tap MainMenuController.GuildButtonClicked", "wait 3");
    }

    static void CreateGuild(Behind b, string name, bool byApproval)
    {
        b.Exec("tap PopupGuildUI.CreateGuildButtonClicked", "wait 2", "type PopupGuildEditUI.m_nameInput " + name);
        // Without approval the guild type is left as the popup starts; with it the type is stepped
        // on once.
        if (byApproval) b.Exec("tap PopupGuildEditUI.NextGuildTypeButtonClicked");
        // The trailing back closes the popup that follows creation.
        b.Exec("tap PopupGuildEditUI.CreateGuildButtonClicked", "wait 3", "back", "wait 1");
    }

    // Touches the item of the first T that matches, or the given button of it.
    static void Click<T>(System.Predicate<T> which, System.Func<T, Component> button = null) where T : Component
    {
        // Array.Find gives null when nothing matches, and the next line then throws instead of
        // failing an assertion. FindObjectsOfType returns objects in no set order, so the
        // predicate should single out one object.
        T found = System.Array.Find(Object.FindObjectsOfType<T>(), which);
        Assert.True((button == null ? found : button(found)).GetComponent<tk2dUIItem>().SimulateClick());
    }

    // A player with gems creates a guild from the main menu and sees it as their own, with them in it.
    [Fact]
    public void GuildCreateFromMainMenu()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Alice");
            int gems = ParseManager.Instance.GetGem();
            OpenGuild(b);
            CreateGuild(b, "Aliens", false);
            Assert.Contains("PopupManager/GUILD(Clone)/m_myGuildView/m_nameLabel: Aliens", b.Game.Screen());
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_guildUserContentPrefab(Clone)/m_nameLabel: Alice"));
            // Gems are read before the guild opens, so the cost must be taken exactly once.
            Assert.Equal(gems - Global.GameData.GUILD_CREATE_COST, ParseManager.Instance.GetGem());
            Assert.True(GuildManager.Instance.GetHasGuild());
        }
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
            CreateGuild(b, "Swarm", true);
            b.Exec("back", "wait 1");
            NewBob(b, "bob-guild");
            OpenGuild(b);
            Assert.True(Behind.Find<PopupGuildUI>().m_guildTabGroup.ToggleBtns[(int)GUILD_MENU_VIEW_TYPE.SEARCH].uiItem.SimulateClick());
            b.Exec("wait 2", "type PopupGuildUI.m_searchInput Swarm", "tap PopupGuildUI.SearchButtonClicked", "wait 2");
            // Inactive result items are skipped; the name picks the searched guild.
            Click<GuildContentUI>(g => g.gameObject.activeInHierarchy && g.m_nameLabel.text == "Swarm");
            // The backs return to the main menu before the account changes.
            b.Exec("wait 2", "tap PopupGuildInfoUI.ConfirmButtonClicked", "wait 2", "back", "wait 1", "back", "wait 1", "back", "wait 1");

            Account(b, "SignInAnonymousUser", aliceSession);
            OpenGuild(b);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_guildRequestPrefab(Clone)/m_nameLabel: Bob"));
            // Touching the row itself opens the applicant's info, not the accept.
            Click<GuildRequestContentUI>(r => r.gameObject.activeInHierarchy);
            b.Exec("wait 2");
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_guildRobotKilledLabel")); // an applicant has no guild stats
            b.Exec("back", "wait 1");
            // The accept is found as the child named AcceptButton.
            Click<GuildRequestContentUI>(r => r.gameObject.activeInHierarchy, r => r.transform.Find("AcceptButton"));
            b.Exec("wait 3");
            // Two members out of the 20 a new guild holds.
            Assert.Contains("PopupManager/GUILD(Clone)/m_myGuildView/m_memberLabel: 2/20", b.Game.Screen());
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_guildUserContentPrefab(Clone)/m_nameLabel: Bob"));
            b.Exec("tap PopupGuildUI.ChatButtonClicked", "wait 2", "type PopupGuildChatUI.m_msgInput Hello Bob", "tap PopupGuildChatUI.SendButtonDown", "wait 3");
            Assert.Contains(b.Game.Screen(), l => l.Contains("m_msgPrefab(Clone)") && l.EndsWith("Alice</color>: Hello Bob"));
            b.Exec("back", "wait 1", "back", "wait 1");

            Account(b, "LoginParseUser", "bob-guild", "bob-pw");
            OpenGuild(b);
            Click<GuildUserContentUI>(u => u.m_nameLabel.text == "Alice");
            b.Exec("wait 2");
            Assert.False(Behind.Find<PopupGuildUserInfoUI>().m_kickButton.gameObject.activeInHierarchy);
        }
    }

    // Alice invites her friend Bob into her guild; he finds the invitation and joins.
    [Fact]
    public void GuildInviteFriendJoins()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Alice");
            string aliceSession = PlayerPrefs.GetString("SessionToken");
            ParseUser bob = NewBob(b, "bob-invite");
            Account(b, "SignInAnonymousUser", aliceSession);
            // The friendship is made directly; the friend screens are covered by
            // FriendsSearchAddAcceptGift.
            ParseManager.Instance.AddFriend(bob);
            OpenGuild(b);
            CreateGuild(b, "Comets", false);
            b.Exec("tap PopupGuildUI.InviteButtonClicked", "wait 3");
            Click<GuildFriendContentUI>(f => f.gameObject.activeInHierarchy, f => f.m_inviteButton);
            b.Exec("wait 2");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_friendContentPrefab(Clone)/m_inviteLabel: Invited"));
            b.Exec("back", "wait 1", "back", "wait 1");

            Account(b, "LoginParseUser", "bob-invite", "bob-pw");
            OpenGuild(b);
            b.Exec("tap PopupGuildUI.InviteButtonClicked", "wait 3");
            // Limiting to the invite popup keeps a guild row with the same name elsewhere in the
            // guild popup from being touched.
            Click<GuildContentUI>(g => g.gameObject.activeInHierarchy && g.m_nameLabel.text == "Comets" && g.GetComponentInParent<PopupGuildInviteUI>() != null);
            b.Exec("wait 2", "tap PopupGuildInfoUI.ConfirmButtonClicked", "wait 3");
            Assert.True(GuildManager.Instance.GetHasGuild());
            Assert.Contains("PopupManager/GUILD(Clone)/m_myGuildView/m_memberLabel: 2/20", b.Game.Screen());
        }
    }

    // Alice's deck tab shows her cards and her guild card in the leader's slot; she picks another card as her guild card, which touching her slot previews.
    [Fact]
    public void GuildDeckShowsCardsAndPicksGuildCard()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Alice");
            List<PowerCardData> cards = new List<PowerCardData>();
            // Three common cards, one for each of the colors 0, 1 and 2 cast from the loop index.
            for (int i = 0; i < 3; i++) cards.Add(PowerCardFactory.CreateNewPowerCardData(POWER_CARD_RARITY.COMMON, (POWER_CARD_COLOR)i, -1, 0));
            b.Run(ParseManager.Instance, ParseManager.Instance.GainPowerCards(cards, 0, false, new ParseResult()));
            OpenGuild(b);
            CreateGuild(b, "Decks", false);
            // The tab is selected by index rather than by a touch.
            Behind.Find<PopupGuildUI>().m_guildTabGroup.SelectedIndex = (int)GUILD_MENU_VIEW_TYPE.DECK;
            b.Exec("wait 3");
            // One active PowerCard per inventory card, including any the new guest already had.
            Assert.Equal(ParseManager.Instance.GetInventoryCardList().Count, System.Array.FindAll(Object.FindObjectsOfType<PowerCard>(), c => c.gameObject.activeInHierarchy).Length);
            Assert.Equal("Alice", Behind.Find<PopupGuildUI>().m_deckSlots[0].m_nameLabel.text);
            PowerCardData pick = ParseManager.Instance.GetInventoryCardList()[1];
            Click<PowerCard>(c => c.gameObject.activeInHierarchy && c.PowerCardData == pick);
            b.Exec("wait 2", "tap PopupPowerCardPreview.ConfirmButtonClicked", "wait 3");
            // The cards are compared by their serialized strings, not as objects.
            Assert.Equal(pick.GetSerializedString(), GuildUtils.GetUserGuildCardData(GuildManager.Instance.User).GetSerializedString());
            Assert.True(Behind.Find<PopupGuildUI>().m_deckSlots[0].GetComponent<tk2dUIItem>().SimulateClick()); // the leader's slot shows it
            b.Exec("wait 2");
            Assert.Equal(pick.m_powerIndex, Behind.Find<PopupPowerCardPreview>().m_card.PowerCardData.m_powerIndex);
            // Disenchanting the guild card in the hive takes it off the guild too.
            b.Exec("back", "wait 1", "back", "wait 2", "tap MainMenuController.HiveMenuButtonClicked", "wait 6");
            // The shop unlock is marked done before the card in the hive is touched.
            ParseManager.Instance.AddCompletedTutorial(Global.KEY_UNLOCK_SHOP);
            Click<PowerCard>(c => c.gameObject.activeInHierarchy && c.PowerCardData == pick);
            b.Exec("wait 1", "tap HiveMenuController.DisenchantButtonClicked", "wait 2", "tap PopupDisenchantUI.ConfirmButtonClicked", "wait 5");
            // The card is looked for by m_collectedIndex, since the inventory may hold other
            // objects after the disenchant.
            Assert.DoesNotContain(ParseManager.Instance.GetInventoryCardList(), c => c.m_collectedIndex == pick.m_collectedIndex);
            Assert.Null(GuildUtils.GetUserGuildCardData(GuildManager.Instance.User));
            Assert.False(LoadingManager.Instance.IsProgressing);
        }
    }

    // Puts the given values into a row of the server's store and saves it; a row found by a key's value.
    static void Save(ParseObject row, params object[] values)
    {
        // Values come as key, value pairs; an odd last value has no pair and is skipped.
        for (int i = 0; i + 1 < values.Length; i += 2) row[(string)values[i]] = values[i + 1];
        // Wait blocks until the save ends; a failed save throws here.
        row.SaveAsync().Wait();
    }

    static ParseObject Row(string className, string key, string value)
    {
        // With no matching row this returns null, and Save then throws.
        return ParseObject.GetQuery(className).WhereEqualTo(key, value).FirstOrDefaultAsync().Result;
    }

    // Bob's guild completes its first mission and stays at tier 5. Alice's guild, in it since last week, is a kill short of its
    // kill mission and a mission short of its first tier's 5, and the server holds last week's chest tickets and ranking. She
    // wins a level: her guild moves up to tier 4 (25 members, the next frames and totems, which she can touch now), the contributions
    // show, the ranking lists both guilds and her own row, last week's tab opens, the mission's reward is bolt sparks, and the chest adds its DNA.
    [Fact]
    public void GuildWinRankingTierContributionsMissionAndChest()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Alice");
            string aliceSession = PlayerPrefs.GetString("SessionToken");
            NewBob(b, "bob-tier");
            OpenGuild(b);
            CreateGuild(b, "Bees", false);
            ParseGuildDictResult token = new ParseGuildDictResult();
            b.Run(GuildManager.Instance, GuildManager.Instance.RequestGameToken(token));
            // Bob's guild reports exactly the kill mission's requirement, so its first mission
            // completes.
            b.Run(GuildManager.Instance, GuildManager.Instance.SendEndGameResult(new ParseGuildResult(), token.Result, GuildManager.Instance.GetKillMissionRequirement(), 0, 0));
            b.Exec("back", "wait 1");
            Account(b, "SignInAnonymousUser", aliceSession);
            OpenGuild(b);
            CreateGuild(b, "Aces", false);
            string[] avatar = { "tap PopupGuildUI.MyGuildInfoButtonClicked", "wait 2", "tap PopupGuildInfoUI.EditButtonClicked", "wait 2", "tap PopupGuildEditUI.EditAvatarButtonClicked", "wait 2" };
            System.Func<int, bool> frame = i => Behind.Find<PopupGuildAvatarUI>().m_frameToggleGroup.ToggleBtns[i].uiItem.SimulateClick();
            b.Exec(avatar);
            Assert.False(frame(2)); // tier 4's first frame
            b.Exec("back", "wait 1", "back", "wait 1", "back", "wait 1", "back", "wait 1");
            string guildId = GuildUtils.GetGuildId(GuildManager.Instance.Guild), me = ParseUser.CurrentUser.ObjectId, lastWeek = GuildManager.Instance.LastWeekId;
            // One kill and one mission short, so Alice's single win completes the mission and the
            // tier's count.
            Save(Row("Guild", "objectId", guildId), "WeeklyKillCount", GuildManager.Instance.GetKillMissionRequirement() - 1,
                "KillRewardCount", GuildManager.Instance.GetTierRequirement(GuildManager.Instance.GetDefaultTier()) - 1);
            // The join date is set a week back so Alice counts as a member for last week's ticket
            // and ranking.
            Save(Row("GuildUser", "UserId", me), "JoinDate", System.DateTime.UtcNow.AddDays(-7));
            Save(new ParseObject("GuildChestTicket"), "GuildId", guildId, "UserId", me, "PlayerName", "Alice", "WeekId", lastWeek, "Point", 300);
            Save(new ParseObject("GuildLastRanking"), "WeekId", lastWeek, "Guilds", new List<object> { new Dictionary<string, object> { { "guildId", guildId }, { "totalScore", 900 } } });
            PlayTests.Win(b, PlayTests.StartLevel(b, 0));
            // The wait lets the end-game results reach the server before the guild opens.
            b.Exec("tap PopupEndGameUI.ConfirmButtonClicked", "wait 8");

            OpenGuild(b);
            // After moving up, the tier's progress starts again from 0.
            Assert.Contains("PopupManager/GUILD(Clone)/m_myGuildView/m_tierExpLabel: 0/10", b.Game.Screen());
            Assert.Contains("PopupManager/GUILD(Clone)/m_myGuildView/m_memberLabel: 1/25", b.Game.Screen());
            Assert.Contains(b.Game.Screen(), l => l.Contains("m_killContributionBar/m_progressLabel: ") && l.EndsWith("/1000"));
            b.Exec("tap PopupGuildUI.MyGuildInfoButtonClicked", "wait 2");
            Assert.Equal("ui_guild_tier_4", Behind.Find<PopupGuildInfoUI>().m_tierIcon.CurrentSprite.name);
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("GUILD_INFO(Clone)/m_memberCountLabel: 1/25"));
            b.Exec("tap PopupGuildInfoUI.EditButtonClicked", "wait 2", "tap PopupGuildEditUI.EditAvatarButtonClicked", "wait 2");
            List<string> locked = b.Game.Screen().FindAll(l => l.Contains("m_unlockTierLabel: "));
            // Each still-locked avatar item shows its tier, and all of them are tiers 1 to 3.
            Assert.Equal(6 + 9, locked.Count);
            Assert.All(locked, l => Assert.Matches("Tier [1-3]$", l));
            // The same frame that would not take a touch at the start takes one at tier 4.
            Assert.True(frame(2));
            Assert.Equal(2, Behind.Find<PopupGuildAvatarUI>().m_frameToggleGroup.SelectedIndex);
            // A frame past tier 4's stays locked.
            Assert.False(frame(4));
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_gemCountLabel")); // an edit costs nothing
            b.Exec("back", "wait 1", "back", "wait 1", "back", "wait 1");

            b.Exec("tap PopupGuildUI.RankingButtonClicked", "wait 2");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("GuildContent(Clone)/m_nameLabel: Aces"));
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("GuildContent(Clone)/m_nameLabel: Bees"));
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("GuildContent(Clone)/m_memberCountLabel: 1/20"));
            Assert.Contains("PopupManager/GUILD_RANKING(Clone)/m_myGuildContent/m_nameLabel: Aces", b.Game.Screen());
            // Tab 1 is last week's ranking.
            Behind.Find<PopupGuildRankingUI>().m_tabGroup.SelectedIndex = 1;
            b.Exec("wait 2");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("GuildContent(Clone)/m_scoreLabel: 900"));
            b.Exec("back", "wait 1", "tap PopupGuildUI.GuildRewardButtonClicked", "wait 2");
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_msgLabel1: Bolt sparks from your guild"));
            // The claim is the child named ClaimButton.
            Click<GuildRewardContentUI>(r => r.gameObject.activeInHierarchy, r => r.transform.Find("ClaimButton"));
            b.Exec("wait 3");
            Assert.Empty(GuildManager.Instance.GuildRewardList);
            b.Exec("back", "wait 1");
            Behind.Find<PopupGuildUI>().m_guildTabGroup.SelectedIndex = (int)GUILD_MENU_VIEW_TYPE.CHEST;
            b.Exec("wait 2", "tap PopupGuildUI.ClaimChestButtonClicked", "wait 3");
            int[] dna = ParseManager.Instance.GetDNA();
            // The chest's DNA is summed over the first three kinds and spread over more than one.
            Assert.Equal(21, dna[0] + dna[1] + dna[2]);
            Assert.True(System.Array.FindAll(dna, n => n > 0).Length > 1);

            // Ten missions more, as its other members would complete them: the same avatar popup opens tier 3's frames and shows no tier on them.
            Save(Row("Guild", "objectId", guildId), "Tier", 3, "KillRewardCount", 15);
            b.Exec("back", "wait 1", "back", "wait 1");
            OpenGuild(b);
            b.Exec(avatar);
            Assert.True(frame(4));
            locked = b.Game.Screen().FindAll(l => l.Contains("m_unlockTierLabel: "));
            Assert.Equal(4 + 6, locked.Count);
            Assert.All(locked, l => Assert.Matches("Tier [12]$", l));
        }
    }

    // Bob, with no guild, sees Alice's guild among the suggested ones on the guild tab only, and no guild's own view; the guild help shows its pages' words.
    [Fact]
    public void GuildSuggestedOnItsTabAndHelpPages()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Alice");
            OpenGuild(b);
            CreateGuild(b, "Nova", false);
            b.Exec("back", "wait 1");
            NewBob(b, "bob-help");
            OpenGuild(b);
            System.Predicate<string> suggested = l => l.Contains("m_guildScrollArea") && l.EndsWith("m_nameLabel: Nova");
            Assert.Contains(b.Game.Screen(), suggested);
            // && binds tighter than ||: no deck slot shows, and Nova shows nowhere outside the
            // suggested list.
            Assert.DoesNotContain(b.Game.Screen(), l => l.Contains("m_deckSlots") || l.EndsWith(": Nova") && !suggested(l));
            Behind.Find<PopupGuildUI>().m_guildTabGroup.SelectedIndex = (int)GUILD_MENU_VIEW_TYPE.SEARCH;
            b.Exec("wait 2");
            Assert.DoesNotContain(b.Game.Screen(), suggested);
            b.Exec("tap PopupGuildUI.HelpButtonClicked", "wait 1");
            // Expected text comes from the same Language lookup, so the check holds in any
            // language.
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_page0: " + Language.Get("guild_help_p1", "Help")));
            Assert.Contains(b.Game.Screen(), l => l.EndsWith("m_page4: " + Language.Get("guild_help_p5", "Help")));
        }
    }
}
