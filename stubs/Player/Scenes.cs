// The game's scenes for the Player: build index (SCENE_TYPE) -> the root objects that scene holds, with the data a scene would set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Scenes
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly HashSet<string> s_warned = new HashSet<string>();
        static readonly List<Component> s_roots = new List<Component>();
        static string s_prefab;
        static int s_parts;
        static int s_assets;

        // Game types are found by name at run time; a type that is not in the build is left out, with a warning.
        // Roots wake in the order they are built: the managers before the controller that looks them up.
        public static void Register()
        {
            Scene(0, "Intro", () =>
            {
                MainCamera();
                Root("AndroidInputHandler");
                Root("AudioMapper", "m_audioIds", Values("Audio"), "m_audioPaths", Paths("Audio", "Sounds/{0}.wav"),
                    "m_musicIds", Values("Music"), "m_musicPaths", Paths("Music", "Music/{0}.ogg"),
                    "m_loopAudioIds", Values("LoopAudio"), "m_loopAudioPaths", Paths("LoopAudio", "Sounds/{0}.wav"));
                Root("AudioManager", "m_isStreamingAssets", true);
                Template(Root("LoadingManager"), "m_storyPrefab", "StoryController", "m_spriteList", 4);
                Root("ParseManager");
                Root("IAPManager");
                Root("FBManager");
                Root("AdSupplyManager");
                Root("GuildManager", "m_guildBgColors", Palette(), "m_guildIconColors", Palette());
                Root("FriendManager");
                Root("EventLevelManager");
                Root("ZoneManager");
                Root("SpriteCollectionCache");
                Root("IntroMenuController");
            });
            // The loading screen's hints: an icon for each of the Hint sheet's ten (hint_1...), the last one's words for a lost level.
            Scene(1, "Loading", () => { MainCamera(); Root("LoadingMenuController", "m_hintUI", new object[] { "m_hintIconList",
                Enumerable.Range(1, 10).Select(i => "hint_" + i).ToList(), "m_loseHintIndex", 9 }); });
            Scene(2, "Login", () =>
            {
                Menu();
                Hidden(Inside(Inside(Root("LoginMenuController"), "m_optionRoot", "m_loginGSIcon", "m_loginGSLabel"), "m_namingRoot", "m_portraitIcon", "m_nameInput"),
                    "m_optionRoot", "m_namingRoot");
            });
            Scene(3, "MainMenu", () =>
            {
                Menu();
                Component menu = Root("MainMenuController", "m_planets", Total("ZONE_TYPE"), "m_mainButtons", Total("MAIN_MENU_SUB_TYPE"), "m_expeditionTimers", 3,
                    "m_eventMapUI", false, "m_colorMapUI", false, "m_eventSpaceshipUI", false);
                Planets(menu);
                SubButtons(menu);
                foreach (string back in new[] { "m_levelBackButton", "m_colorLevelBackButton", "m_eventLevelBackButton" }) Set(menu, back, false);
                Inside(Inside(Inside(Inside(menu, "m_mapScrollable", "m_mapBg"), "m_levelBackButton", "m_planetLabel"), "m_colorLevelBackButton", "m_colorPlanetLabel"),
                    "m_eventLevelBackButton", "m_eventPlanetLabel");
                Set(Inside(Get(menu, "m_eventMapUI"), "m_boxRoot", "m_rewardBox", "m_rewardProgressLabel", "m_rewardProgressBar"), "m_contentPrefab",
                    Buttons(Popup("EventMapContent", "EventMapContentUI"), "m_unlockedRoot", "PlayButtonClicked").gameObject);
                Template(menu, "m_levelButtonPrefab", "LevelButtonUI");
                Component pages = Get(Counted(Popup("LEVEL_INFO", "PopupLevelUI"), "m_powerSlots", Total("POWER_INDEX")), "m_pageIndicator");
                Counted(Counted(Counted(pages, "m_pageIndicators", 8, GameType("tk2dSprite")), "m_selectedColors", 8), "m_deselectedColors", 8);
                Set(menu, "m_tutorialMenuManager", new object[] { "m_tutorialSets", FirstTutorial(menu) });
                Set(menu, "m_dailyPlanet", new object[] { "m_unlockKey", "tut_unlock_shop" });
                Unlocks("MainMenuController", new object[] { "tut_gain_card", MenuOrMap, "m_matchType", "BY_COMPLETED_LEVEL", "m_zone", "ZONE_0", "m_difficulty", "NORMAL", "m_levelIndex", 0 },
                    new object[] { "tut_unlock_shop", MenuOrMap, "m_matchType", "BY_COMPLETED_LEVEL", "m_zone", "ZONE_0", "m_difficulty", "NORMAL", "m_levelIndex", 1 },
                    new object[] { "tut_event_level", MenuOrMap, "m_matchKey", "tut_unlock_shop" },
                    new object[] { "tut_unlock_social", MenuOrMap, "m_matchType", "BY_PLAYER_LEVEL", "m_levelIndex", 5 },
                    new object[] { "tut_go_social", MenuOrMap, "m_matchKey", "tut_unlock_social" },
                    new object[] { "tut_unlock_guild", MenuOrMap, "m_matchType", "BY_PLAYER_LEVEL", "m_levelIndex", 10 },
                    new object[] { "tut_color_planet", "MAIN_MENU", "m_matchType", "BY_COMPLETED_LEVEL", "m_zone", "ZONE_3", "m_difficulty", "NORMAL", "m_levelIndex", 4 });
                foreach (Component row in List(Counted(Popup("EXPEDITION", "PopupExpeditionUI"), "m_contentList", 3), "m_contentList")) Buttons(row, "m_button", "ConfirmButtonClicked");
                Counted(Counted(Popup("EXPEDITION_CRAFT", "PopupExpeditionCraftUI"), "m_alienList", 3), "m_bonusAliens", 3);
                Counted(Popup("EXPEDITION_ASSIGN", "PopupExpeditionAssignUI"), "m_bonusAliens", 3, GameType("tk2dSprite"));
            });
            Scene(4, "Game", () =>
            {
                Menu();
                Root("EffectManager");
                Root("RobotLinkController");
                Root("TouchInputUI");
                Root("MonsterManager");
                Root("WallManager");
                Root("WeaponManager");
                Root("PowerManager");
                Counted(Asset(Root("LevelManager"), "m_monsterPrefab", "TileMonster"), "m_iconSprites", 3);
                Component levelUp = Popup("LEVEL_UP", "PopupLevelUpUI");
                for (int i = 1; i <= 3; i++) Apart(Counted(levelUp, "m_digit" + i + "Sprites", i), "m_digit" + i + "Sprites", "m_digit" + i + "Sprites");
                Root("BoardManager");
                object slots = Total("POWER_INDEX");
                Root("HUDManager", "m_powerSlotList", new object[] { slots, "m_showInfoDelay", 1f }, "m_powerHLs", slots);
                Component tutorial = Root("TutorialManager");
                Template(Get(tutorial, "m_pathEffect"), "m_prefab", "tk2dTiledSprite");
                Set(tutorial, "m_tutorialSets", LevelTutorial(tutorial));
                Root("GameManager", "m_lightningController", Lightning());
            });
            Scene(5, "Hive", () =>
            {
                Menu();
                object slots = Total("POWER_INDEX");
                Slots(Inside(Inside(Toolbar(Root("HiveMenuController", "m_powerSlots", slots, "m_slotIndicators", slots, "m_cardSelections", slots, "m_guildCardSelections", slots,
                    "m_cardBonusIcon", "CardBonus", "m_cardCountLabel", "CardCount", "m_pageIndicator", new object[] { "m_pageIndicators", 6, "m_selectedColors", new Color[6], "m_deselectedColors", new Color[6] },
                    "m_cardDetail", new object[] { "m_specialLabel", "Special", "m_runeIcons", 3 }, "m_cardPrefab", Prefab("PowerCard", "PowerCard", CardParts),
                    "m_lightningController", Lightning())), "m_upgradeButton", "m_upgradeLabel"), "m_details", "m_cardDetail", "m_upgradeButton"));
                Unlocks("HiveMenuController", new object[] { "tut_after_equip_card", "INVENTORY_MENU", "m_matchKey", "tut_gain_card" },
                    new object[] { "tut_gain_spark", "INVENTORY_MENU", "m_matchKey", "tut_after_equip_card" });
                Prefab("CARD_UPGRADE", "PopupUpgradeUI", "m_previewCard", CardParts, "m_upgradeBars", 3, "m_upgradeBarDurations", new float[3],
                    "m_bonusContents", 3, "m_evolveContents", 2, "m_priceLabel", "Price");
                object colors = Total("POWER_CARD_COLOR");
                Prefab("CARD_ENCHANT", "PopupEnchantUI", "m_previewCard", CardParts,
                    "m_enchantContents", new object[] { Total("SUPREME_SPARK_TYPE"), "m_supremeType", Values("SUPREME_SPARK_TYPE") });
                Prefab("CARD_EVOLVE", "PopupCardEvolveUI", "m_previewCard", CardParts, "m_reqIcons", 6, "m_animReqIcons", 6, "m_runeContents", Runes);
                Prefab("CARD_RUNE", "PopupCardRuneUI", "m_previewCard", CardParts, "m_runeContents", Runes, "m_rerollDefaultContent", RuneParts,
                    "m_rerollRuneContents", Runes);
                Prefab("CARD_RUNE_REPLACE", "PopupCardRuneReplaceUI", "m_defaultRuneContent", RuneParts, "m_newRuneContent", RuneParts);
                Prefab("CARD_DISENCHANT", "PopupDisenchantUI", "m_previewCard", CardParts, "m_inventoryUI", new object[] { "m_sparkIcons", colors, "m_countLabels", colors });
                Wired(Popup("CARD_ENCHANT", "PopupEnchantUI"), "m_enchantContents", "EnchantButtonClicked");
                Wired(Popup("CARD_EVOLVE", "PopupCardEvolveUI"), "m_runeContents", "RuneButtonDown", true);
                Wired(Popup("CARD_RUNE", "PopupCardRuneUI"), "m_runeContents", "RuneContentButtonClicked");
                Wired(Popup("CARD_RUNE", "PopupCardRuneUI"), "m_rerollRuneContents", "RerollRuneContentButtonClicked");
                Inside(Inside(Popup("CARD_UPGRADE", "PopupUpgradeUI"), "m_nextLevelButton", "m_nextLevelLabel"), "m_evolveContentRoot", "m_evolveContents");
                Inside(Inside(Popup("CARD_EVOLVE", "PopupCardEvolveUI"), "m_evolveContentRoot", "m_goldLabel", "m_reqIcons"), "m_runeContentRoot", "m_runeContents",
                    "m_runeSelectSprite", "m_confirmButton", "m_confirmButtonLabel");
                Inside(Inside(Inside(Popup("CARD_RUNE", "PopupCardRuneUI"), "m_rerollResultRoot", "m_rerollRuneContents"), "m_rerollContentRoot", "m_rerollResultRoot",
                    "m_rerollDefaultContent", "m_rerollPriceLabel"), "m_runeContentRoot", "m_runeContents");
            });
            Scene(6, "Evolve", () =>
            {
                Menu();
                object dna = Total("ALIEN_DNA");
                Component evolve = Toolbar(Root("EvolveMenuController", "m_incubatorRoot", 1, "m_evolveMenus", new object[] { 2, "m_upgradeEft", new object[] { "m_labels", 7, "m_particles", 7 }, "m_tubeLight", new object[] { "m_lights", 7 },
                    "m_alienSuit", new object[] { "m_wings", 2, "m_particles", 2 } },
                    "m_warpEffect", new object[] { "m_sprites", dna, "m_startDegrees", new float[] { 90, 210, 330 } }, "m_leftSlider", "LeftSlider", "m_rightSlider", "RightSlider",
                    "m_hatchGoldLabel", "HatchGold", "m_goldLabel", "Gold", "m_dnaIcons", dna, "m_dnaLabels", dna, "m_dnaSampleIcons", dna), "EVOLVE_MENU_SCENE");
                Inside(Inside(Inside(Inside(evolve, "m_upgradeResourceRoot", "m_goldLabel", "m_sparkIcon", "m_sparkLabel"), "m_evolveRoot", "m_evolveMenus",
                    "m_upgradeMaxRoot", "m_upgradeResourceRoot", "m_useButton", "m_useButtonLabel"), "m_incubatorRoot", "m_hatchGoldLabel", "m_hatchLabel",
                    "m_dnaIcons", "m_dnaLabels"), "m_plateEquip", "m_plateEquipLabel", "m_plateEquipButton");
                Unlocks("EvolveMenuController", new object[] { "tut_hatch_alien", "EVOLVE_MENU", "m_matchType", "BY_RESOURCES", "m_itemType", "DNA_SET", "m_itemValue", 10 },
                    new object[] { "tut_upgrade_alien", "EVOLVE_MENU, EVOLVE_UPGRADE_MENU", "m_matchKey", "tut_after_hatch" });
            });
            Scene(7, "CardMenu", () =>
            {
                Menu();
                Component plate = Root("CardPlate", "m_cards", 6, "m_shadowSprites", 6, "m_shadowLocks", 6, "m_hoverEffects", 6,
                    "m_lefts", 3, "m_rights", 3, "m_backCardPlates", 4, "m_glowCardPlates", 4, "m_trackLights", 4);
                if (plate != null) plate.gameObject.AddComponent<BoxCollider2D>();
                Template(plate, "m_legendParticlePrefab", "LegendaryCardParticle", "m_particles", 2);
                foreach (Component card in plate == null ? new Component[0] : List(plate, "m_cards")) With(card, CardDetailParts);
                List<string> packs = PackIds();
                object n = packs == null ? null : (object)packs.Count;
                Inside(Toolbar(Root("CardShopMenuController", "m_cardPackIdList", packs, "m_packButtons", n, "m_packPriceIcons", n, "m_packPrices", n,
                    "m_packBuyLabels", n, "m_packIcons", n, "m_highlights", n, "m_packCardCounts", n), "CARD_MENU_SCENE"), "m_shopItems", "m_packButtons",
                    "m_packPriceIcons", "m_packPrices", "m_packBuyLabels", "m_packIcons", "m_highlights", "m_packCardCounts");
                Unlocks("CardShopMenuController", new object[] { "tut_buy_card", "CARD_MENU", "m_matchKey", "tut_gain_card" });
            });
            Scene(8, "Gallery", () =>
            {
                Menu();
                Component slot = Asset(Root("GalleryMenuController"), "m_gallerySlotPrefab", "GallerySlot");
                Component button = Get(slot, "m_button");
                if (slot != null) Wire(button, Touched(slot, button.gameObject), "OnClicked");
            });
            SocialPopups();
            Tabs(Popup("ACHIEVEMENT", "PopupAchievementUI"), "m_tabGroup", "OnAchievementTabButtonsToggle", "ACHIEVEMENT_MENU_VIEW_TYPE");
            Set(Popup("ACHIEVEMENT", "PopupAchievementUI"), "m_achievementContentPrefab",
                Buttons(Inside(Inside(Popup("AchievementContent", "AchievementContentUI"), "m_button", "m_buttonLabel"), "m_progressBar", "m_progressLabel"),
                "m_button", "ClaimButtonClicked").gameObject);
            Set(Popup("MAILBOX", "PopupMailboxUI"), "m_mailboxContentPrefab",
                Buttons(Popup("MailboxContent", "MailboxContentUI"), "m_openButton", "OpenButtonClicked", "m_claimButton", "ClaimButtonClicked").gameObject);
            Tabs(Popup("MAILBOX", "PopupMailboxUI"), "m_tabGroup", "OnFriendTabButtonsToggle", "MAILBOX_MENU_VIEW_TYPE");
            Component shop = Popup("SHOP_ALL", "PopupShopUI");
            Tabs(shop, "m_tabGroup", "OnFriendTabButtonsToggle", "SHOP_MENU_VIEW_TYPE");
            Hidden(shop, "m_featuredRoot", "m_guildRoot");
            GameObject featured = Buttons(Apart(Popup("ShopFeaturedContent", "ShopFeaturedContentUI"), "m_bonusLabel1", "m_bonusLabel1Bar"),
                "m_buyButton", "BuyButtonClicked").gameObject;
            Set(shop, "m_contentFeaturedPrefab", featured);
            Set(Popup("SHOP_PROMOTION", "PopupShopPromotion"), "m_contentPrefab", featured);
            GameObject currency = Buttons(Popup("ShopCurrencyContent", "ShopCurrencyContentUI"), "m_buyGemButton", "BuyButtonClicked", "m_buyGoldButton", "BuyButtonClicked").gameObject;
            Set(shop, "m_contentCurrencyPrefab", currency);
            Set(shop, "m_contentGuildCurrencyPrefab", currency);
            foreach (string mini in new[] { "GOLD_SHOP", "GEM_SHOP" }) Set(Popup(mini, "PopupShopMini"), "m_currencyContentPrefab", currency);
            foreach (Component bar in new[] { Get(shop, "m_resourceToolbar"), Popup("ResourceToolbar", "ResourceToolbar") })
                foreach (string r in new[] { "m_gold", "m_gem", "m_spirit", "m_guildCoin" }) Inside(bar, r + "Bar", r + "Label");
            InfoPopups();
        }

        // What the friend and guild popups' prefabs hold that their code relies on: labels it shows and hides through their
        // own bars, tab groups wired to their handlers, the guild row, the deck's slots (a leader, 3 deputies, 6 warriors),
        // the chest rewards' icons (guild coins, gold, gems, DNA) and the avatar picker's grids: a column a tier, from DefaultTier 5
        // down to 1 (GuildConstants.json), of NEXT_TIER_FRAME_COUNT frames (10 in all) and NEXT_TIER_ICON_COUNT totems (15 in all),
        // each touched through its own collider, with its tier's label in the overlay that hides it once open.
        static void SocialPopups()
        {
            Component guild = Popup("GUILD", "PopupGuildUI"), invite = Popup("GUILD_INVITE", "PopupGuildInviteUI");
            if (guild == null || invite == null) return;
            Tabs(Apart(Popup("FRIEND", "PopupFriendUI"), "m_contentLabelLeft", "m_contentLabelLeftBar", "m_contentLabelRight"), "m_friendTabGroup", "OnFriendTabButtonsToggle", "FRIEND_MENU_VIEW_TYPE");
            Tabs(Apart(guild, "m_rewardCountLabel", "m_rewardCountLabelBar"), "m_guildTabGroup", "OnGuildTabButtonsToggle", "GUILD_MENU_VIEW_TYPE");
            Tabs(invite, "m_tabGroup", "OnTabButtonsToggle", "GUILD_INVITE_VIEW");
            GameObject row = Apart(Popup("GuildContent", "GuildContentUI"), "m_friendCountLabel", "m_friendCountLabelBar").gameObject;
            Set(guild, "m_guildContentPrefab", row);
            Set(invite, "m_guildContentPrefab", row);
            Component ranking = Popup("GUILD_RANKING", "PopupGuildRankingUI");
            Set(ranking, "m_guildContentPrefab", row);
            Apart(Get(ranking, "m_myGuildContent"), "m_friendCountLabel", "m_friendCountLabelBar");
            Tabs(ranking, "m_tabGroup", "OnRankingTabToggle");
            foreach (Component slot in List(Counted(guild, "m_deckSlots", 10), "m_deckSlots")) Wire(slot, slot, "GuildDeckSlotClicked");
            Buttons(Asset(Popup("FRIEND", "PopupFriendUI"), "m_friendContentPrefab", "FriendContentUI"), "m_spiritButton", "SpiritButtonClicked",
                "m_inviteButton", "InviteButtonClicked", "m_deleteButton", "DeleteButtonClicked", "m_acceptButton", "AcceptButtonClicked");
            Buttons(Asset(invite, "m_friendContentPrefab", "GuildFriendContentUI"), "m_inviteButton", "InviteButtonClicked");
            Buttons(Asset(guild, "m_guildRequestPrefab", "GuildRequestContentUI"), "AcceptButton", "AcceptButtonClicked", "RejectButton", "RejectButtonClicked");
            Buttons(Asset(Popup("GUILD_REWARD", "PopupGuildRewardUI"), "m_rewardContentPrefab", "GuildRewardContentUI"), "ClaimButton", "ClaimButtonClicked");
            Set(guild, "m_guildCardPrefab", Prefab("PowerCard", "PowerCard", CardParts));
            foreach (string f in new[] { "m_currChestRewardContent", "m_nextChestRewardContent", "m_yourChestRewardContent" })
                Counted(Get(guild, f), "m_rewardIcons", 4);
            Prefab("GUILD_AVATAR", "PopupGuildAvatarUI", "m_frameGrid", new Vector2(5, 2), "m_iconGrid", new Vector2(5, 3));
            foreach (string f in new[] { "m_framePrefab", "m_iconPrefab" })
            {
                Component unlock = Asset(Popup("GUILD_AVATAR", "PopupGuildAvatarUI"), f, "GuildAvatarUnlockUI");
                Inside(Touched(unlock, unlock.gameObject), "m_overlay", "m_unlockTierLabel");
            }
            Views(guild, "m_deckInstructionLabel");
            Inside(Popup("GUILD_EDIT", "PopupGuildEditUI"), "m_createButton", "m_gemCountLabel");
            Inside(Inside(Inside(Popup("GUILD_USER_INFO", "PopupGuildUserInfoUI"), "m_guildStatRoot", "m_guildRobotKilledLabel", "m_guildCoinCollectedLabel",
                "m_boltMissionCompletedLabel", "m_coinMissionCompletedLabel", "m_joinDateLabel"), "m_roleContent", "m_roleSelectLabel", "m_assignBtnLabel"),
                "m_addFriendButton", "m_addFriendLabel");
            Hidden(guild, "m_searchView", "m_deckView", "m_chestView");
        }

        // A popup's parts listed under a view's header, after the view's own object, sit inside that view, which the code shows and
        // hides with them (the suggested guilds in the create-guild view, the guild's labels in its own, the deck slots in the deck's),
        // but for the given ones, which the code shows while their view is hidden.
        static void Views(Component popup, params string[] apart)
        {
            Transform view = null;
            foreach (FieldInfo f in popup.GetType().GetFields(All))
            {
                if (f.IsDefined(typeof(HeaderAttribute), false)) view = f.Name.EndsWith("View") ? ((GameObject)f.GetValue(popup)).transform : null;
                else if (view != null && !apart.Contains(f.Name))
                    foreach (object o in f.GetValue(popup) as IList ?? new[] { f.GetValue(popup) }) Into(popup, o, view);
            }
        }

        // A prefab's parts that its code shows and hides with another of its parts, which the prefab holds them in: a label in its
        // bar or button, a view's items in their root.
        static Component Inside(Component c, string parent, params string[] fields)
        {
            if (c == null) return null;
            Transform p = ((List(c, parent)?[0] as Component) ?? Get(c, parent)).transform;
            foreach (string f in fields) foreach (object o in List(c, f) ?? new[] { Get(c, f) }) Into(c, o, p);
            return c;
        }

        // A prefab's part, or the holder of a list's parts, moved from under the prefab into the given parent, unless already in it.
        static void Into(Component c, object part, Transform parent)
        {
            Transform t = part is GameObject ? ((GameObject)part).transform : part is Component ? ((Component)part).transform : null;
            while (t != null && t.parent != null && t.parent != c.transform) t = t.parent;
            for (Transform x = parent; t != null && x != null; x = x.parent) if (x == t) return;
            if (t != null && t.parent == c.transform) t.SetParent(parent, false);
        }

        // What the credits, follow-us and guild help popups' prefabs hold: the credits' titles (Credits sheet) with their names and
        // a footer, a row for each network's reward label, and the guild help's pages one under another in its scroll area,
        // each a label that the game's localizer fills with its words (Help sheet).
        static void InfoPopups()
        {
            Type wrapper = GameType("ListWrapper"), localize = GameType("UGUILocalizeM2H");
            IList names = wrapper == null ? null : ListOf(wrapper);
            foreach (string[] team in new[] { new[] { "Design Team" }, new[] { "Client Team", "Server Team" }, new[] { "Art Team" }, new[] { "Sound Team" }, new[] { "QA Team" } })
                if (names != null) names.Add(New(wrapper, "List", team.ToList()));
            Prefab("CREDITS", "PopupCreditUI", "m_titleList", new List<string> { "credit_design", "credit_programming", "credit_art", "credit_sound", "credit_qa" },
                "m_nameList", names, "m_footerList", new List<string> { "credit_thanks" });
            foreach (string label in new[] { "m_fbRewardLabel", "m_twitterRewardLabel", "m_instaRewardLabel", "m_youtubeRewardLabel" })
                Apart(Popup("FOLLOW_US", "PopupFollowUsUI"), label, label + "Row");
            tk2dUIScrollableArea area = (tk2dUIScrollableArea)Get(Popup("GUILD_HELP", "PopupGuildHelpUI"), "m_scrollArea");
            if (area == null || localize == null) return;
            for (int i = 0; i < 5; i++)
            {
                Component page = (Component)Fresh("m_page" + i, localize);
                page.transform.SetParent(area.contentContainer.transform, false);
                page.transform.localPosition = new Vector3(0, i * -100);
                Set(page, "key", "guild_help_p" + (i + 1));
            }
            area.ContentLength = 5 * 100;
        }

        // A prefab's parts that it holds hidden until the code shows them: a popup's views of the tabs it doesn't open on.
        static void Hidden(Component c, params string[] fields)
        {
            foreach (string f in fields) if (c != null) ((GameObject)Field(c.GetType(), f).GetValue(c)).SetActive(false);
        }

        // A prefab's tab group, wired to call the popup's handler when the selected tab changes, holding a toggle button (a sprite
        // with its label) for each tab that the handler switches on: one for each value of its view enum, else two.
        static void Tabs(Component popup, string field, string method, string views = null)
        {
            if (popup == null) return;
            tk2dUIToggleButtonGroup group = (tk2dUIToggleButtonGroup)Get(popup, field);
            group.sendMessageTarget = popup.gameObject;
            group.SendMessageOnChangeMethodName = method;
            tk2dUIToggleButton[] buttons = new tk2dUIToggleButton[views == null ? 2 : Names(views).Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = (tk2dUIToggleButton)Part(group.transform, "Tab" + i, typeof(tk2dUIToggleButton), true);
                Held(buttons[i].gameObject, typeof(tk2dSprite));
                Part(buttons[i].transform, "m_label", typeof(tk2dTextMesh), true);
            }
            group.AddNewToggleButtons(buttons);
        }

        // Items a player touches one of, held in the owner's list: each wired to call the owner's handler with itself.
        static void Wired(Component owner, string field, string method, bool down = false)
        {
            IList items = owner == null ? null : List(owner, field);
            for (int i = 0; items != null && i < items.Count; i++) Wire((Component)items[i], owner, method, down);
        }

        // A row's buttons, each wired to the row's own handler: field, method, ...; a button that no field holds is a part of its own.
        static Component Buttons(Component row, params string[] buttons)
        {
            for (int i = 0; row != null && i + 1 < buttons.Length; i += 2)
            {
                Component button = Get(row, buttons[i]) ?? row.transform.Find(buttons[i]);
                if (button == null)
                {
                    button = (Component)Fresh(buttons[i], typeof(tk2dUIItem));
                    button.transform.SetParent(row.transform, false);
                }
                Wire(button, row, buttons[i + 1]);
            }
            return row;
        }

        // An item as the scene wires it: its tk2dUIItem calls the target's handler with the item, on click (or on down).
        static void Wire(Component c, Component target, string method, bool down = false)
        {
            tk2dUIItem item = (tk2dUIItem)Held(c.gameObject, typeof(tk2dUIItem));
            item.sendMessageTarget = target.gameObject;
            if (down) item.SendMessageOnDownMethodName = method; else item.SendMessageOnClickMethodName = method;
        }

        // A prefab's part that its code shows and hides through the part's parent (a label, a list's items), put in a parent of its own,
        // with the given parts that the code shows in it (a bar's other label).
        static Component Apart(Component c, string field, string parent, params string[] with)
        {
            IList items = c == null ? null : List(c, field) ?? new[] { Get(c, field) };
            if (items == null || items.Count == 0 || ((Component)items[0]).transform.parent != c.transform) return c;
            Transform p = ((GameObject)Fresh(parent, typeof(GameObject))).transform;
            p.SetParent(c.transform, false);
            foreach (Component e in items.Cast<Component>().Concat(with.Select(w => Get(c, w)))) e.transform.SetParent(p, false);
            return c;
        }

        // A menu's resource toolbar: a copy of the toolbar prefab, which holds each amount's label inside its bar, as the shop's does,
        // set to the scene it is in, which picks the amounts it shows (the hive's: the main menu's).
        static Component Toolbar(Component menu, string scene = "MAIN_MENU_SCENE")
        {
            if (menu == null) return menu;
            Component bar = UnityEngine.Object.Instantiate(Popup("ResourceToolbar", "ResourceToolbar"), menu.transform);
            Set(bar, "m_sceneType", Enum.Parse(GameType("SCENE_TYPE"), scene));
            Set(menu, "m_resourceToolbar", bar);
            return menu;
        }

        static Color[] Palette() { return new[] { Color.white, Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, new Color(1f, 0f, 1f) }; }

        // A scene's roots are built, then each one's (and its parts') empty fields of a component type that another root holds are
        // wired to it (a controller's PopupManager, the game's managers, the camera), as the scene would have them.
        static void Scene(int index, string name, Action build)
        {
            SceneManager.Register(index, name, () =>
            {
                s_roots.Clear();
                build();
                // Fields are linked only after every root of the scene exists, so a root can get a
                // root built after it. This stub fills each empty serialized component field with
                // the first other root of that field's type. Unity, on loading a scene, assigns
                // only the references saved in the scene file, so a field left unset there stays
                // null.
                foreach (Component c in s_roots.ToArray()) foreach (Component k in c.GetComponentsInChildren<Component>(true)) Link(k);
                s_roots.Clear();
            });
        }

        // What every menu scene holds before its controller: the camera, and the popup manager with a prefab name for each POPUP_TYPE.
        static void Menu()
        {
            MainCamera();
            Root("PopupManager", "m_popupNames", Names("POPUP_TYPE"));
            Prefab("SHOP_NOTICE", "PopupShopNoticeUI", "m_rows", 6);
            Prefab("REWARD", "PopupRewardUI", "m_rewardRoots", 3);
            Prefab("HELP", "PopupHelpUI", "m_pageObjs", 6);
            Prefab("POWER_CARD_PREVIEW", "PopupPowerCardPreview", "m_card", CardDetailParts);
            object colors = Total("POWER_CARD_COLOR");
            Prefab("SPARK_MENU", "PopupSparkUI", "m_smallSparkCountList", colors, "m_bigSparkCountList", colors,
                "m_smallSparkEffectList", colors, "m_supremeSparkCountList", Total("SUPREME_SPARK_TYPE"));
            Prefab("GEM_SHOP", "PopupShopMini", "m_isGemShop", true);
        }

        // The camera, tagged MainCamera for the code that reads Camera.main, with tk2d's camera and UI camera.
        static void MainCamera()
        {
            GameObject go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            s_roots.Add(go.AddComponent<Camera>());
            foreach (string n in new[] { "tk2dCamera", "tk2dUICamera" })
            {
                Type t = GameType(n);
                if (t != null) s_roots.Add(go.AddComponent(t));
            }
        }

        // A root object named after the type, holding it, with the given field values; a type not in the build is skipped.
        static Component Root(string typeName, params object[] fields)
        {
            Type t = GameType(typeName);
            if (t == null) return null;
            Component c = With(new GameObject(typeName).AddComponent(t), fields);
            s_roots.Add(c);
            return c;
        }

        // A component given its field values, set as Set makes them.
        static Component With(Component c, object[] fields)
        {
            for (int i = 0; i + 1 < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1]);
            return c;
        }

        static Type GameType(string name)
        {
            Type t = Game.FindType(name);
            if (t == null && s_warned.Add(name)) Debug.LogWarning("Scenes: " + name + " is not in the build; its scenes go without it");
            return t;
        }

        // A field's value from the scene data: a count for a list gives that many children, false an inactive part, a string a
        // part inside a panel of that name, field values a part with them (after a count: that many parts, each with them).
        static void Set(Component c, string name, object value)
        {
            FieldInfo f = Field(c.GetType(), name);
            Type t = f == null ? null : f.FieldType;
            if (t != null && value is int && t != typeof(int)) value = new object[] { value };
            if (t != null && false.Equals(value) && t != typeof(bool)) value = Part(c.transform, name, t, false);
            if (t != null && value is string && t != typeof(string)) value = Part(Blank((string)value, c.transform).transform, name, t, true);
            object[] parts = value != null && value.GetType() == typeof(object[]) ? (object[])value : null;
            if (t != null && parts != null && parts.Length > 0 && parts[0] is int) value = Each(Children(c, name, t, (int)parts[0]), parts);
            else if (t != null && parts != null) value = Part(c.transform, name, t, true, parts);
            if (f == null || value == null) { Debug.LogWarning("Scenes: can't set " + c.GetType().Name + "." + name); return; }
            f.SetValue(c, value);
        }

        // For an array or List field given a count: that many objects under a child named after it, each holding its element
        // type (slots, icons, labels...).
        static IList Children(Component c, string name, Type listType, int n)
        {
            Transform holder = new GameObject(name).transform;
            holder.SetParent(c.transform, false);
            return Make(listType, n, (e, i) =>
            {
                GameObject go = Blank(name + i, holder);
                return e == typeof(GameObject) ? go : e == typeof(Transform) ? go.transform : (object)Held(go, e);
            });
        }

        // An array or List of the given type with n items, each made from its element type and index.
        static IList Make(Type listType, int n, Func<Type, int, object> item)
        {
            Type e = listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
            IList list = listType.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(listType);
            for (int i = 0; i < n; i++)
                if (listType.IsArray) list[i] = item(e, i); else list.Add(item(e, i));
            return list;
        }

        // A part: a child holding the type with the given field values, active or kept inactive until the code shows it.
        static Component Part(Transform parent, string name, Type t, bool active, params object[] fields)
        {
            GameObject go = Blank(name, parent);
            if (!active) go.SetActive(false);
            return With(Held(go, t), fields);
        }

        // For a list given a count and field values: that many children, each with them; an enum's values give one to each.
        static IList Each(IList list, object[] parts)
        {
            for (int k = 0; k < list.Count; k++)
                for (int i = 1; i + 1 < parts.Length; i += 2)
                {
                    Array each = parts[i + 1] as Array;
                    Set((Component)list[k], (string)parts[i], each != null && each.GetType().GetElementType().IsEnum ? each.GetValue(k) : parts[i + 1]);
                }
            return list;
        }

        // A prefab that a scene object holds in a field to copy: an inactive part under it named after the type, with the given field values.
        static void Template(Component owner, string field, string typeName, params object[] fields)
        {
            Type t = GameType(typeName);
            if (owner != null && t != null) Set(owner, field, Part(owner.transform, typeName, t, false, fields).gameObject);
        }

        // A prefab's item that its code turns on and off through its m_collider: the collider of the object that it is touched through.
        static Component Touched(Component c, GameObject touched)
        {
            Set(c, "m_collider", Held(touched, typeof(BoxCollider2D)));
            return c;
        }

        // A prefab that a root holds in a field and instantiates as it is, active: a prefab asset holding the type.
        static Component Asset(Component owner, string field, string typeName)
        {
            Type t = GameType(typeName);
            if (owner == null || t == null) return null;
            Component c = (Component)Fresh(field, t);
            Set(owner, field, c.gameObject);
            return c;
        }

        // A popup prefab as the PopupManager loads it (Resources "Prefabs/<POPUP_TYPE>"), holding its popup type.
        static Component Popup(string popup, string typeName)
        {
            Type t = GameType(typeName);
            if (t == null) return null;
            return (Component)typeof(GameObject).GetMethod("GetComponent", Type.EmptyTypes).MakeGenericMethod(t).Invoke(Resources.Load<GameObject>("Prefabs/" + popup), null);
        }

        // A prefab's array or list field given a count, while still empty (prefabs are loaded once and kept): that many blank
        // children of the prefab holding the element type (or the given one), or plain values; gives the field's component.
        static Component Counted(Component c, string field, object count, Type element = null)
        {
            FieldInfo f = c == null || count == null ? null : Field(c.GetType(), field);
            if (f == null) return null;
            IList old = f.GetValue(c) as IList;
            if (old != null && old.Count > 0) return c;
            f.SetValue(c, Make(f.FieldType, (int)count, (e, i) =>
            {
                object o = e.IsValueType ? Activator.CreateInstance(e) : Fresh(field + i, element ?? e);
                if (o is Component) ((Component)o).transform.SetParent(c.transform, false);
                return o;
            }));
            return c;
        }

        // A prefab's component field (an object field's transform), made a blank child now if still empty (a prefab loaded in a
        // scene's build is filled after it); a scene object's is a part of the scene.
        static Component Get(Component c, string field)
        {
            FieldInfo f = c == null ? null : Field(c.GetType(), field);
            if (f == null) return null;
            object v = f.GetValue(c);
            if (v as UnityEngine.Object != null) return v as Component ?? ((GameObject)v).transform;
            // An empty field is filled on first read: with a blank child for a scene object, or a
            // fresh asset for a prefab. In Unity, a reference that was never assigned stays null
            // however often it is read.
            GameObject go = s_roots.Exists(r => r.transform == c.transform.root) ? Blank(field, c.transform) : null;
            f.SetValue(c, v = go == null ? Fresh(field, f.FieldType) : f.FieldType == typeof(GameObject) ? go : (object)Held(go, f.FieldType));
            Component k = v as Component ?? ((GameObject)v).transform;
            k.transform.SetParent(c.transform, false);
            return k;
        }

        // A new player's first tutorial (tut_go_lvl_1): a welcome to tap through, then the first planet and its first level to tap.
        static IList FirstTutorial(Component menu)
        {
            Type e = GameType("TutorialMenuEvent"), set = GameType("TutorialMenuSet"), script = GameType("TutorialMenuScript");
            if (menu == null || e == null || set == null || script == null) return null;
            IList events = ListOf(e);
            GameObject planet = ((Component)List(menu, "m_planets")[0]).gameObject;
            events.Add(New(e, "m_type", "SHOW_MESSAGE", "m_triggerState", "MAIN_MENU", "m_step", 0, "m_msg", "tut_go_lvl_1_0"));
            events.Add(New(e, "m_type", "CLICK_BUTTON", "m_triggerState", "MAIN_MENU", "m_step", 0, "m_msg", "tut_go_lvl_1_1", "m_targetButton", planet));
            events.Add(New(e, "m_type", "CLICK_BUTTON", "m_triggerState", "MAIN_MAP_MENU", "m_step", 2, "m_msg", "tut_go_lvl_1_2",
                "m_buttonByTag", true, "m_targetButtonTag", "LevelBtn0"));
            events.Add(New(e, "m_type", "SHOW_MESSAGE", "m_triggerState", "MAIN_LEVEL_MENU", "m_step", 3, "m_msg", "tut_go_lvl_1_3"));
            Component c = Part(menu.transform, "m_menuScript", script, true);
            Field(script, "m_eventList").SetValue(c, events);
            return One(set, "m_tutorialKey", "tut_go_lvl_1", "m_matchKey", "", "m_menuScript", c);
        }

        // A new player's first level (tut_lvl_1): a word to tap through, a swipe up to make, then a word on winning.
        static IList LevelTutorial(Component manager)
        {
            Type e = GameType("TutorialEvent"), set = GameType("TutorialSet"), script = GameType("TutorialScript");
            if (manager == null || e == null || set == null || script == null) return null;
            IList events = ListOf(e);
            events.Add(New(e, "m_type", "SHOW_MESSAGE", "m_step", 0, "m_msg", "tut_lvl_1_0", "m_highlightList", new List<Vector2>()));
            events.Add(New(e, "m_type", "MOVE_ALIEN", "m_step", 0, "m_msg", "tut_lvl_1_1", "m_direction", "UP", "m_highlightList", new List<Vector2>()));
            events.Add(New(e, "m_type", "SHOW_MESSAGE", "m_step", 1, "m_msg", "tut_lvl_1_2", "m_highlightList", new List<Vector2>()));
            Component c = Part(manager.transform, "m_scriptPrefab", script, false);
            Field(script, "m_playerEventList").SetValue(c, events);
            foreach (string f in new[] { "m_monsterEventList", "m_tileRefillEventList" }) Field(script, f).SetValue(c, ListOf(e));
            return One(set, "m_tutorialKey", "tut_lvl_1", "m_worldType", "MAIN_WORLD", "m_zone", "ZONE_0", "m_difficulty", "NORMAL", "m_levelIndex", 0, "m_scriptPrefab", c.gameObject);
        }

        // Sets that unlock a place: each, once its match is met, shows one message (its key's words) in the given menu states, which
        // completes its key. Each is { key, states, the match: another key (m_matchKey), or a match type with a completed level's zone,
        // difficulty and index, a player level (m_levelIndex) or a count of DNA sets, one of each kind (a hatch takes 10: alien_data's
        // m_hatchDNACosts) }; added to the scene controller's tutorial sets.
        static void Unlocks(string controllerType, params object[][] sets)
        {
            Component controller = s_roots.Find(r => r.GetType().Name == controllerType);
            Type e = GameType("TutorialMenuEvent"), set = GameType("TutorialMenuSet"), script = GameType("TutorialMenuScript");
            if (controller == null || e == null || set == null || script == null) return;
            if (Field(controller.GetType(), "m_tutorialMenuManager").GetValue(controller) as Component == null)
                Set(controller, "m_tutorialMenuManager", new object[] { "m_tutorialSets", ListOf(set) });
            IList list = List((Component)Field(controller.GetType(), "m_tutorialMenuManager").GetValue(controller), "m_tutorialSets");
            foreach (object[] s in sets)
            {
                Component c = Part(controller.transform, (string)s[0], script, true);
                Field(script, "m_eventList").SetValue(c, One(e, "m_type", "SHOW_MESSAGE", "m_triggerState", s[1], "m_step", 0, "m_msg", s[0]));
                list.Add(New(set, new object[] { "m_tutorialKey", s[0], "m_menuScript", c }.Concat(s.Skip(2)).ToArray()));
            }
        }

        // The main menu's planet view, or a planet's map where a player comes back to after a level.
        const string MenuOrMap = "MAIN_MENU, MAIN_MAP_MENU";

        // A plain object of the game's with the given field values (an enum's by name).
        static object New(Type t, params object[] fields)
        {
            object o = Activator.CreateInstance(t);
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                FieldInfo f = Field(t, (string)fields[i]);
                object v = fields[i + 1];
                f.SetValue(o, f.FieldType.IsEnum && v is string ? Enum.Parse(f.FieldType, (string)v) : v);
            }
            return o;
        }

        // A blank prefab's copy, as the engine makes for placeholders: asking it for a component adds one.
        // While a prefab is given its data, its parts are assets kept with it instead.
        static GameObject Blank(string name, Transform parent)
        {
            GameObject go = s_prefab != null ? Resources.Load<GameObject>(s_prefab + "/" + s_parts++) : UnityEngine.Object.Instantiate(Resources.Load<GameObject>(name));
            go.name = name;
            go.transform.SetParent(parent, false);
            return go;
        }

        // A fresh blank asset of its own, for a prefab's part.
        static UnityEngine.Object Fresh(string name, Type t) { return Resources.Load("Scenes/" + (++s_assets) + "/" + name, t); }

        static Component Held(GameObject go, Type t) { return go.GetComponent(t) ?? go.AddComponent(t); }

        // A prefab as its file would hold it, which the code loads as Prefabs/<name> (a popup by its POPUP_TYPE name, a card):
        // its component with the given field values, its parts (rows, labels...) kept with it as assets.
        static GameObject Prefab(string name, string typeName, params object[] fields)
        {
            Type t = GameType(typeName);
            GameObject go = Resources.Load<GameObject>("Prefabs/" + name);
            if (t == null) return go;
            s_prefab = "Prefabs/" + name;
            s_parts = 0;
            With(Held(go, t), fields);
            s_prefab = null;
            return go;
        }

        // The power slots side by side, each with its touch box, for a card dragged onto one.
        static void Slots(Component menu)
        {
            IList slots = menu == null ? null : List(menu, "m_powerSlots");
            for (int i = 0; slots != null && i < slots.Count; i++)
            {
                Component slot = (Component)slots[i];
                slot.transform.localPosition = new Vector3(i * 150, -500);
                slot.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(120, 120);
            }
        }

        // A power card as its prefab holds it (three rune icons, a line for each stat), a rune's three stats, and three runes.
        static readonly object[] CardParts = { "m_runeIcons", 3, "m_cardStatList", 4 };
        // A power card's face (PowerCardDetail): its special power's label in a panel of its own, its three rune icons and a line for
        // each of its stats (one, and one a bonus stage).
        static readonly object[] CardDetailParts = { "m_specialLabel", "Special", "m_runeIcons", 3, "m_statList", 4 };
        static readonly object[] RuneParts = { "m_statIcons", 3, "m_statLabels", 3 };
        static readonly object[] Runes = { 3, "m_statIcons", 3, "m_statLabels", 3 };

        static IList List(Component c, string field) { return Field(c.GetType(), field).GetValue(c) as IList; }
        static IList ListOf(Type t) { return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t)); }
        static IList One(Type t, params object[] fields) { IList l = ListOf(t); l.Add(New(t, fields)); return l; }

        // A lightning controller's data: where its bolt starts and how thick it is.
        static object[] Lightning() { return new object[] { "m_startPosList", new List<Vector2> { Vector2.zero }, "m_thickScale", new List<float> { 1f } }; }

        static FieldInfo Field(Type t, string name)
        {
            for (Type x = t; x != null; x = x.BaseType)
            {
                FieldInfo f = x.GetField(name, All);
                if (f != null) return f;
            }
            return null;
        }

        static void Link(Component c)
        {
            for (Type x = c.GetType(); x != null && x.Assembly != typeof(Component).Assembly; x = x.BaseType)
                foreach (FieldInfo f in x.GetFields(All))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    if (!serialized || f.IsStatic || f.IsInitOnly || !typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract) continue;
                    if (f.FieldType == typeof(Transform) || f.FieldType == typeof(Component) || f.FieldType == typeof(Behaviour) || f.FieldType == typeof(MonoBehaviour)) continue;
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.GetValue(c) as Component != null) continue;
                    Component other = s_roots.Find(r => r != c && f.FieldType.IsInstanceOfType(r));
                    if (other != null) f.SetValue(c, other);
                }
        }

        // An enum's names, its values, its count (TOTAL) and a path for each name, for the scene data that lists them.
        static string[] Names(string enumName)
        {
            Type t = GameType(enumName);
            return t == null ? null : Enum.GetNames(t);
        }

        static Array Values(string enumName)
        {
            Type t = GameType(enumName);
            return t == null ? null : Enum.GetValues(t);
        }

        static object Total(string enumName)
        {
            Type t = GameType(enumName);
            return t == null ? null : (object)Convert.ToInt32(Enum.Parse(t, "TOTAL"));
        }

        static string[] Paths(string enumName, string format)
        {
            string[] names = Names(enumName);
            return names == null ? null : Array.ConvertAll(names, n => string.Format(format, n));
        }

        // The zone map: each zone's planet holds its zone at NORMAL, with a planet for each harder difficulty beside it.
        static void Planets(Component menu)
        {
            Type zone = GameType("ZONE_TYPE"), difficulty = GameType("ZONE_DIFFICULTY_TYPE");
            if (menu == null || zone == null || difficulty == null) return;
            int harder = Convert.ToInt32(Total("ZONE_DIFFICULTY_TYPE")) - 1;
            IList planets = List(menu, "m_planets");
            for (int i = 0; planets != null && i < planets.Count; i++)
            {
                Component planet = (Component)planets[i];
                Set(planet, "m_zone", Enum.ToObject(zone, i));
                Wire(planet, menu, "PlanetButtonClicked");
                Set(planet, "m_nextPlanetList", harder);
                Set(planet, "m_planetAuraList", harder);
                IList next = List(planet, "m_nextPlanetList");
                for (int j = 0; j < next.Count; j++)
                {
                    Set((Component)next[j], "m_zone", Enum.ToObject(zone, i));
                    Set((Component)next[j], "m_difficulty", Enum.ToObject(difficulty, j + 1));
                    Wire((Component)next[j], menu, "PlanetButtonClicked");
                }
            }
        }

        // The main menu's buttons (by MAIN_MENU_SUB_TYPE) in a row, each wired to open its group of sub-buttons, which sit in a column
        // above it, hidden until it shows them, each with its touch box and wired to the place it opens; the overlay behind them closes them.
        static void SubButtons(Component menu)
        {
            IList main = menu == null ? null : List(menu, "m_mainButtons");
            string[][] groups = { new[] { "m_alienButtons", "AlienButtonClicked", "HiveMenuButtonClicked", "EvolveButtonClicked", "CardButtonClicked", "GalleryButtonClicked" },
                new[] { "m_friendButtons", "SocialButtonClicked", "FriendButtonClicked", "MailButtonClicked" },
                new[] { "m_optionButtons", "ExtraButtonClicked", "SettingButtonClicked", "HelpButtonClicked", "FollowUsButtonClicked", "StoryButtonClicked",
                    "GameServiceButtonClicked", "MoreGamesButtonClicked" },
                new[] { "m_shopButtons", "ShopsButtonClicked", "ShopButtonClicked", "SparkButtonClicked" } };
            for (int i = 0; main != null && i < main.Count; i++)
            {
                Component button = (Component)main[i];
                button.transform.localPosition = new Vector3(-300 + i * 200, -550);
                Wire(button, menu, groups[i][1]);
                Set(menu, groups[i][0], groups[i].Length - 2);
                IList subs = List(menu, groups[i][0]);
                for (int j = 0; j < subs.Count; j++)
                {
                    Component sub = (Component)subs[j];
                    sub.transform.localPosition = button.transform.localPosition + new Vector3(0, 150 + j * 120);
                    sub.gameObject.AddComponent<BoxCollider2D>();
                    sub.gameObject.SetActive(false);
                    Wire(sub, menu, groups[i][j + 2]);
                }
            }
            if (main != null) Wire(Get(menu, "m_subMenuOverlay"), menu, "SubMenuOverlayClicked");
        }

        // The card packs on sale, one a CARD_PLATE_TYPE: social_pack, small_pack... as in card_pack_balance.
        static List<string> PackIds()
        {
            string[] names = Names("CARD_PLATE_TYPE");
            return names == null ? null : Array.ConvertAll(names, x => x.ToLowerInvariant()).Where(x => x != "none").ToList();
        }
    }
}
