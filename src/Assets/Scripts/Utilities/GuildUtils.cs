/*
 * Extension and static helpers that read and write fields on Parse records by fixed string keys:
 * users, guilds, join requests, invites, notices, rewards, game tickets, chat messages and chests.
 * Most getters coerce the raw value with Convert rather than casting it, and a few check
 * ContainsKey and fall back to a default. Member lookups share one path: GetGuildMemberList
 * returns the guild's Members list of dictionaries, which is scanned linearly by its id entry.
 * Tier experience combines guild fields with GuildManager's tier requirements, and label helpers
 * resolve text through Language.Get.
 */
using System;
using System.Collections.Generic;
using Parse;

public static class GuildUtils {
	/// <summary>
	/// A missing PowerSuit key means false; Convert.ToBoolean also accepts the strings "true" and
	/// "false".
	/// </summary>
	public static bool GetUserHasAlienPowerSuit(this ParseObject obj){
		if (obj.ContainsKey ("PowerSuit"))
			return Convert.ToBoolean (obj ["PowerSuit"]);
		return false;
	}

	public static string GetUserName(this ParseObject obj){
		return Convert.ToString(obj["PlayerName"]);
	}

	public static int GetUserLevel(this ParseObject obj){
		return Convert.ToInt32 (obj ["PlayerLevel"]);
	}

	/// <summary>
	/// Convert.ToDateTime passes a stored DateTime through or parses a string value such as an ISO
	/// date.
	/// </summary>
	public static DateTime GetUserJoinDate(this ParseObject obj){
		return Convert.ToDateTime (obj ["JoinDate"]);
	}

	public static DateTime GetUserLastActiveDate(this ParseObject obj){
		return Convert.ToDateTime (obj ["LastActiveDate"]);
	}

	public static int GetUserKillRewardCount(this ParseObject obj){
		return Convert.ToInt32 (obj ["KillRewardCount"]);
	}

	public static int GetUserCoinRewardCount(this ParseObject obj){
		return Convert.ToInt32 (obj ["CoinRewardCount"]);
	}

	/// <summary>
	/// Only the EquippedAlien id is stored on the record; the sprite name is resolved through
	/// Global.AlienCollectionData.
	/// </summary>
	public static string GetUserAlienSpriteName(this ParseObject obj){
		string alienId = Convert.ToString(obj["EquippedAlien"]);
		return Global.AlienCollectionData.GetBigAlienSpriteName (alienId);
	}

	public static string GetUserGuildId(this ParseObject obj){
		return Convert.ToString(obj["GuildId"]);
	}

	public static string GetUserId(this ParseObject obj){
		return Convert.ToString(obj["UserId"]);
	}

	/// <summary>
	/// Convert.ToString turns a null field into an empty string, so both a missing and an empty
	/// GuildCard return null here and callers must null-check. Otherwise the string is handed to
	/// the PowerCardData constructor to parse.
	/// </summary>
	public static PowerCardData GetUserGuildCardData(this ParseObject obj){
		string data = Convert.ToString (obj ["GuildCard"]);
		if (!string.IsNullOrEmpty (data)) {
			return new PowerCardData (data);
		}
		return null;
	}

	/// <summary>
	/// Only assigns the field on the local object; nothing here saves it.
	/// </summary>
	public static void SetUserGuildCardData(this ParseObject user, string cardDataString){
		user ["GuildCard"] = cardDataString;
	}

	/// <summary>
	/// Subtracts the summed requirements of every tier from the current tier plus one up to
	/// GetDefaultTier from the total missions completed. Example: tier 3, default tier 5,
	/// requirements 10 for tier 4 and 20 for tier 5 give exp 30, so 45 missions yield 15. If the
	/// tier is already at or above the default tier, the loop does not run and the full total is
	/// returned.
	/// </summary>
	public static int GetGuildTierExp(this ParseObject obj){
		int exp = 0;
		for (int i = GetGuildTier (obj) + 1; i <= GuildManager.Instance.GetDefaultTier(); i++) {
			exp += GuildManager.Instance.GetTierRequirement (i);
		}
		return GetTotalMissionCompleted(obj) - exp;
	}

	/// <summary>
	/// Missions are the guild's coin reward count plus its kill reward count.
	/// </summary>
	public static int GetTotalMissionCompleted(this ParseObject obj){
		return GetGuildCoinRewardCount (obj) + GetGuildKillRewardCount (obj);
	}

	/// <summary>
	/// Appends the tier number to a fixed prefix, e.g. tier 2 gives ui_guild_tier_2.
	/// </summary>
	public static string GetGuildTierIconSpriteName(int tier){
		return "ui_guild_tier_" + tier;
	}

	public static string GetGuildTierLabel(int tier){
		return Language.Get("ui_tier", "Common") + " " + tier;
	}

	/// <summary>
	/// Any role not listed returns null, so callers must handle a missing sprite name.
	/// </summary>
	public static string GetGuildRoleIconSpriteName(GUILD_ROLE role){
		switch (role) {
		case GUILD_ROLE.LEADER:
			return "icon_guild_rank_leader";
		case GUILD_ROLE.SUB_LEAD:
			return "icon_guild_rank_sublead";
		case GUILD_ROLE.WARRIOR:
			return "icon_guild_rank_warrior";
		case GUILD_ROLE.MEMBER:
			return "icon_guild_rank_squire";
		}
		return null;
	}

	/// <summary>
	/// Unlisted roles fall back to the member label, unlike the icon helper, which returns null.
	/// </summary>
	public static string GetGuildRoleLabel(GUILD_ROLE role){
		switch (role) {
		case GUILD_ROLE.LEADER:
			return Language.Get("ui_leader", "Common");
		case GUILD_ROLE.SUB_LEAD:
			return Language.Get("ui_sub_lead", "Common");
		case GUILD_ROLE.WARRIOR:
			return Language.Get("ui_warrior", "Common");
		case GUILD_ROLE.MEMBER:
			return Language.Get("ui_member", "Common");
		}
		return Language.Get("ui_member", "Common");
	}

	public static DateTime GetGuildLastActiveDate(this ParseObject obj){
		return Convert.ToDateTime(obj["LastActiveDate"]);
	}

	/// <summary>
	/// Records without CreatedDate fall back to the Parse CreatedAt timestamp. Casting that
	/// nullable value throws if it is null.
	/// </summary>
	public static DateTime GetGuildCreatedDate(this ParseObject obj){
		if(!obj.ContainsKey("CreatedDate")) {
			return (DateTime) obj.CreatedAt;
		}
		return Convert.ToDateTime(obj["CreatedDate"]);
	}

	public static string GetGuildLeaderId(this ParseObject obj){
		return Convert.ToString(obj["LeaderId"]);
	}

	/// <summary>
	/// A guild record without a GuildId field is identified by its own ObjectId.
	/// ConvertToGuildObject copies objectId into GuildId, so both kinds of record yield the same
	/// id.
	/// </summary>
	public static string GetGuildId(this ParseObject obj){
		if(!obj.ContainsKey("GuildId")) {
			return obj.ObjectId;
		}
		return Convert.ToString(obj["GuildId"]);
	}

	public static string GetGuildName(this ParseObject obj){
		return Convert.ToString(obj["GuildName"]);
	}

	public static string GetGuildScoreWeekId(this ParseObject obj){
		return Convert.ToString(obj["WeekId"]);
	}

	public static string GetGuildDescription(this ParseObject obj){
		return Convert.ToString(obj["GuildDesc"]);
	}

	public static int GetGuildTotalScore(this ParseObject obj){
		return Convert.ToInt32(obj["TotalScore"]);
	}

	public static int GetGuildTier(this ParseObject obj){
		return Convert.ToInt32(obj["Tier"]);
	}

	public static int GetGuildWeeklyPenaltyScore(this ParseObject obj){
		return Convert.ToInt32(obj["WeeklyPenalty"]);
	}

	public static int GetGuildWeeklyKillRewardCount(this ParseObject obj){
		return Convert.ToInt32(obj["WeeklyKillRewardCount"]);
	}

	public static int GetGuildWeeklyKillContributors(this ParseObject obj){
		return Convert.ToInt32(obj["WeeklyKillContributors"]);
	}

	public static int GetGuildKillRewardCount(this ParseObject obj){
		return Convert.ToInt32(obj["KillRewardCount"]);
	}

	public static int GetGuildWeeklyCoinRewardCount(this ParseObject obj){
		return Convert.ToInt32(obj["WeeklyCoinRewardCount"]);
	}

	public static int GetGuildWeeklyCoinContributors(this ParseObject obj){
		return Convert.ToInt32(obj["WeeklyCoinContributors"]);
	}

	public static int GetGuildCoinRewardCount(this ParseObject obj){
		return Convert.ToInt32(obj["CoinRewardCount"]);
	}

	public static int GetGuildWeeklyCompletedGames(this ParseObject obj){
		return Convert.ToInt32(obj["WeeklyCompletedGames"]);
	}

	/// <summary>
	/// WeeklyStamina is optional and defaults to 0 when absent.
	/// </summary>
	public static int GetGuildWeeklyStamina(this ParseObject obj){
		if(obj.ContainsKey("WeeklyStamina"))
			return Convert.ToInt32(obj["WeeklyStamina"]);
		else
			return 0;
	}

	public static int GetGuildTotalKillCount(this ParseObject obj){
		return Convert.ToInt32(obj["TotalKillCount"]);
	}

	public static int GetGuildTotalCoinCount(this ParseObject obj){
		return Convert.ToInt32(obj["TotalCoinCount"]);
	}

	/// <summary>
	/// Returns -1 when no Rank is stored, which keeps an unranked guild distinct from any real
	/// rank.
	/// </summary>
	public static int GetGuildRank(this ParseObject obj){
		if(obj.ContainsKey("Rank"))
			return Convert.ToInt32(obj["Rank"]);
		else
			return -1;
	}

	/// <summary>
	/// The stored integer is cast straight to the enum, so the value is whatever number was saved.
	/// </summary>
	public static GUILD_TYPE GetGuildType(this ParseObject obj){
		return (GUILD_TYPE)Convert.ToInt32(obj["GuildType"]);
	}

	/// <summary>
	/// The localization key is built from the numeric type, e.g. type 1 reads ui_guild_type_1 from
	/// Common.
	/// </summary>
	public static string GetGuildTypeLabel(this ParseObject obj){
		int guildType = (int)GetGuildType (obj);
		return Language.Get("ui_guild_type_" + guildType, "Common");
	}

	public static Dictionary<string, object> GetGuildAvatar(this ParseObject obj){
		// Unlike the Convert-based getters, Get<T> needs the stored value to be convertible to the
		// requested dictionary type.
		return obj.Get<Dictionary<string, object>> ("Avatar");
	}

	/// <summary>
	/// A null user yields false. Otherwise membership depends on the user's UserId appearing in the
	/// guild's Members list.
	/// </summary>
	public static bool IsUserInGuild(this ParseObject user, ParseObject guild){
		if (user != null) {
			string userId = GetUserId (user);
			return IsUserInGuild (userId, guild);
		}
		return false;
	}

	/// <summary>
	/// Linear scan comparing each member's id, converted to string, with userId. Every entry must
	/// be a Dictionary&lt;string, object&gt; holding an id key, or the cast or lookup throws.
	/// </summary>
	public static bool IsUserInGuild(string userId, ParseObject guild){
		List<object> memberList = GetGuildMemberList (guild);

		for (int i = 0; i < memberList.Count; i++) {
			Dictionary<string, object> member = (Dictionary<string, object>) memberList [i];
			string id = Convert.ToString (member ["id"]);
			if (userId == id) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Compares the user's stored GuildId with the guild's id and ignores the member list, so it
	/// can disagree with IsUserInGuild if the two records differ.
	/// </summary>
	public static bool IsUserGuild(this ParseObject user, ParseObject guild){
		if (user != null) {
			return GetUserGuildId (user) == GetGuildId (guild);
		}
		return false;
	}

	public static int GetGuildMemberCount(this ParseObject obj){
		return GetGuildMemberList (obj).Count;
	}

	/// <summary>
	/// Members holds one dictionary per member, with the id, coin, kill, totalCoins and totalKills
	/// entries read by the helpers in this class.
	/// </summary>
	public static List<object> GetGuildMemberList(this ParseObject obj){
		return obj.Get<List<object>>("Members");
	}

	/// <summary>
	/// Collects each member's raw id in member-list order, keeping its original type instead of
	/// converting it to string. The list is pre-sized to the member count.
	/// </summary>
	public static List<object> GetGuildMemberIdList(this ParseObject obj){
		List<object> memberList = GetGuildMemberList (obj);
		List<object> member_id_list = new List<object> (memberList.Count);
		for (int i = 0; i < memberList.Count; i++) {
			Dictionary<string, object> member = (Dictionary<string, object>) memberList [i];
			member_id_list.Add (member["id"]);
		}
		return member_id_list;
	}

	public static List<object> GetWarriorIdList(this ParseObject obj){
		return obj.Get<List<object>>("WarriorIds");
	}

	public static List<object> GetSubLeadIdList(this ParseObject obj){
		return obj.Get<List<object>>("SubLeadIds");
	}

	/// <summary>
	/// Finds the member whose id matches the user's UserId and returns that member's coin entry, or
	/// 0 when the user is not listed. The next three helpers repeat this scan for kill, totalCoins
	/// and totalKills.
	/// </summary>
	public static int GetGuildUserCoinContribution(this ParseObject guild, ParseObject guildUser) {
		List<object> memberList = GetGuildMemberList (guild);

		for (int i = 0; i < memberList.Count; i++) {
			Dictionary<string, object> member = (Dictionary<string, object>) memberList [i];
			string id = Convert.ToString (member ["id"]);
			if (id == GetUserId(guildUser)) {
				return Convert.ToInt32 (member["coin"]);
			}
		}
		return 0;
	}

	public static int GetGuildUserKillContribution(this ParseObject guild, ParseObject guildUser) {
		List<object> memberList = GetGuildMemberList (guild);

		for (int i = 0; i < memberList.Count; i++) {
			Dictionary<string, object> member = (Dictionary<string, object>) memberList [i];
			string id = Convert.ToString (member ["id"]);
			if (id == GetUserId(guildUser)) {
				return Convert.ToInt32 (member["kill"]);
			}
		}
		return 0;
	}

	public static int GetGuildUserTotalCoinContribution(this ParseObject guild, ParseObject guildUser) {
		List<object> memberList = GetGuildMemberList (guild);

		for (int i = 0; i < memberList.Count; i++) {
			Dictionary<string, object> member = (Dictionary<string, object>) memberList [i];
			string id = Convert.ToString (member ["id"]);
			if (id == GetUserId(guildUser)) {
				return Convert.ToInt32 (member["totalCoins"]);
			}
		}
		return 0;
	}

	public static int GetGuildUserTotalKillContribution(this ParseObject guild, ParseObject guildUser) {
		List<object> memberList = GetGuildMemberList (guild);

		for (int i = 0; i < memberList.Count; i++) {
			Dictionary<string, object> member = (Dictionary<string, object>) memberList [i];
			string id = Convert.ToString (member ["id"]);
			if (id == GetUserId(guildUser)) {
				return Convert.ToInt32 (member["totalKills"]);
			}
		}
		return 0;
	}

	/// <summary>
	/// Converts a raw dictionary into a Guild ParseObject, then rewrites the fields the guild
	/// getters expect. The nested LastActiveDate dictionary is flattened, createdAt becomes
	/// CreatedDate, and objectId becomes GuildId. All three keys must exist in dict, or the
	/// dictionary lookups throw.
	/// </summary>
	public static ParseObject ConvertToGuildObject(this Dictionary<string, object> dict){
		ParseObject obj = ParseUtils.ConvertToParseObject (dict, "Guild");

		Dictionary<string, object> lastActiveDate = (Dictionary<string, object>) dict ["LastActiveDate"];

		// Stores only the iso string, which GetGuildLastActiveDate later parses with
		// Convert.ToDateTime.
		obj ["LastActiveDate"] = lastActiveDate ["iso"];

		// Fills CreatedDate, which GetGuildCreatedDate prefers over the object's own CreatedAt.
		obj ["CreatedDate"] = dict ["createdAt"];

		obj ["GuildId"] = dict ["objectId"];

		return obj;
	}

	public static REQUEST_STATE GetGuildRequestState(this ParseObject obj){
		return (REQUEST_STATE) Convert.ToInt32(obj["RequestState"]);
	}

	public static string GetGuildRequestGuildId(this ParseObject obj){
		return Convert.ToString (obj ["GuildId"]);
	}

	public static string GetGuildRequestUserId(this ParseObject obj){
		return Convert.ToString (obj ["UserId"]);
	}

	public static ParseObject GetGuildRequestGuildUser(this ParseObject obj) {
		return (ParseObject) obj ["GuildUser"];
	}

	public static string GetGuildInviteSenderId(this ParseObject obj){
		return Convert.ToString (obj ["SenderId"]);
	}

	public static string GetGuildInviteReceiverId(this ParseObject obj){
		return Convert.ToString (obj ["ReceiverId"]);
	}

	public static string GetGuildInviteGuildId(this ParseObject obj){
		return Convert.ToString (obj ["GuildId"]);
	}

	/// <summary>
	/// Builds an unsaved GuildInvite object; persisting it is up to the caller.
	/// </summary>
	public static ParseObject CreateInviteFriendRequest(string senderId, string receiverId, string guildId, DateTime expiryDate){
		ParseObject obj = new ParseObject ("GuildInvite");

		obj ["SenderId"] = senderId;
		obj ["ReceiverId"] = receiverId;
		obj ["GuildId"] = guildId;
		obj ["ExpiryDate"] = expiryDate;

		return obj;
	}

	public static GUILD_NOTICE_TYPE GetGuildNoticeType(this ParseObject obj){
		return (GUILD_NOTICE_TYPE) Convert.ToInt32(obj["NoticeType"]);
	}

	public static string GetGuildNoticeGuildId(this ParseObject obj){
		return Convert.ToString (obj ["GuildId"]);
	}

	public static string GetGuildNoticeUserId(this ParseObject obj){
		return Convert.ToString (obj ["UserId"]);
	}

	public static int GetGuildNoticeTag(this ParseObject obj){
		return Convert.ToInt32 (obj ["Tag"]);
	}

	public static string GetGuildNoticeContent(this ParseObject obj){
		return  Convert.ToString (obj ["Content"]);
	}

	public static GUILD_REWARD_TYPE GetGuildRewardType(this ParseObject obj){
		return (GUILD_REWARD_TYPE) Convert.ToInt32(obj["RewardType"]);
	}

	public static int GetGuildRewardValue(this ParseObject obj){
		return Convert.ToInt32 (obj ["Value"]);
	}

	public static int GetGuildRewardExtraValue(this ParseObject obj){
		return Convert.ToInt32 (obj ["ExtraValue"]);
	}

	public static List<object> GetGuildRewardContributedList(this ParseObject obj){
		return obj.Get<List<object>> ("ContributedList");
	}

	public static List<object> GetGuildRewardClaimedList(this ParseObject obj){
		return obj.Get<List<object>> ("ClaimedList");
	}

	public static string GetGuildRewardGuildId(this ParseObject obj){
		return Convert.ToString (obj ["GuildId"]);
	}

	public static DateTime GetGuildRewardExpiryDate(this ParseObject obj){
		return Convert.ToDateTime (obj ["ExpiryDate"]);
	}

	public static string GetGuildRewardIAPId(this ParseObject obj){
		return Convert.ToString (obj ["IAPId"]);
	}

	public static string GetGuildRewardPlayerName(this ParseObject obj){
		return Convert.ToString (obj ["PlayerName"]);
	}

	public static string GetGameTicketUserId(this ParseObject obj){
		return Convert.ToString (obj ["UserId"]);
	}

	public static string GetGameTicketGuildId(this ParseObject obj){
		return Convert.ToString (obj ["GuildId"]);
	}

	public static int GetGameTicketIndex(this ParseObject obj){
		return Convert.ToInt32 (obj ["TicketIndex"]);
	}

	public static int GetGameTicketValue(this ParseObject obj){
		return Convert.ToInt32 (obj ["Value"]);
	}

	public static GUILD_REWARD_TYPE GetGameTicketRewardType(this ParseObject obj){
		return (GUILD_REWARD_TYPE)Convert.ToInt32(obj["RewardType"]);
	}

	/// <summary>
	/// The initial white value is always overwritten: MEMBER and any role not named in a case take
	/// the default colour.
	/// </summary>
	public static string GetGuildChatColorCode(GUILD_ROLE role){
		string guildChatColorCode = "#FFFFFFFF";
		switch (role) {
		case GUILD_ROLE.LEADER:
			guildChatColorCode = "#ff41f8";
			break;
		case GUILD_ROLE.SUB_LEAD:
			guildChatColorCode = "#fd894b";
			break;
		case GUILD_ROLE.WARRIOR:
			guildChatColorCode = "#ffda6b";
			break;
		default:
			guildChatColorCode = "#85c5ba";
			break;
		}
		return guildChatColorCode;
	}

	public static string GetGuildChatGuildId(this ParseObject obj){
		return Convert.ToString (obj ["GuildId"]);
	}

	public static string GetGuildChatUserId(this ParseObject obj){
		return Convert.ToString (obj ["UserId"]);
	}

	public static string GetGuildChatMessage(this ParseObject obj){
		return Convert.ToString (obj ["Message"]);
	}

	public static string GetGuildChatPlayerName(this ParseObject obj){
		return Convert.ToString (obj ["PlayerName"]);
	}

	public static GUILD_NOTICE_TYPE GetGuildChatNoticeType (this ParseObject obj){
		return (GUILD_NOTICE_TYPE) Convert.ToInt32(obj ["NoticeType"]);
	}

	public static string GetGuildChestGuildId(this ParseObject obj){
		return Convert.ToString (obj ["GuildId"]);
	}

	public static string GetGuildChestUserId(this ParseObject obj){
		return Convert.ToString (obj ["UserId"]);
	}

	public static int GetGuildChestPoint(this ParseObject obj){
		return Convert.ToInt32 (obj ["Point"]);
	}

	public static string GetGuildChestWeekId(this ParseObject obj){
		return Convert.ToString (obj ["WeekId"]);
	}

	public static string GetGuildChestPlayerName(this ParseObject obj){
		return Convert.ToString (obj ["PlayerName"]);
	}
}
