// Stands in for the game's guild cloud code: guilds, members and roles, requests, chat, game tokens, weekly ranking and chests, on the in-process store.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Parse
{
    internal static partial class CloudCode
    {
        private static Dictionary<string, object> Constants()
        {
            Dictionary<string, object> constants = ParseSeed.ReadJson("GuildConstants") as Dictionary<string, object>;
            if (constants == null)
            {
                throw Error("ERR_UNKNOWN");
            }
            return constants;
        }

        private static int Constant(string key, Dictionary<string, object> guild)
        {
            Dictionary<string, object> c = Constants();
            List<object> list = (List<object>)c[key];
            int index = Convert.ToInt32(c["DefaultTier"]) - Convert.ToInt32(guild["Tier"]);
            return Convert.ToInt32(list[Math.Max(0, Math.Min(list.Count - 1, index))]);
        }

        private static DateTime Monday(DateTime utc)
        {
            return utc.Date.AddDays(-(((int)utc.DayOfWeek + 6) % 7));
        }

        private static string WeekId(DateTime utc)
        {
            return ISOWeek.GetYear(utc) + "_" + ISOWeek.GetWeekOfYear(utc);
        }

        private static object ServerWeekIds(IDictionary<string, object> p)
        {
            DateTime now = DateTime.UtcNow;
            return ToJson(new Dictionary<string, object>
            {
                { "weekId", WeekId(now) }, { "lastWeekId", WeekId(now.AddDays(-7)) }, { "lastTwoWeekId", WeekId(now.AddDays(-14)) }
            });
        }

        private static object ServerGraceDate(IDictionary<string, object> p)
        {
            DateTime monday = Monday(DateTime.UtcNow);
            return ToJson(new Dictionary<string, object>
            {
                { "grace", monday.AddMinutes(30) }, { "monday", monday }, { "sunday", monday.AddDays(7).AddSeconds(-1) }
            });
        }

        private static Dictionary<string, object> GuildUser(string userId, bool create)
        {
            List<Dictionary<string, object>> rows = Where("GuildUser", "UserId", userId);
            if (rows.Count > 0 || !create)
            {
                return rows.Count > 0 ? rows[0] : null;
            }
            Dictionary<string, object> user = ParseServer.Find("_User", userId);
            if (user == null)
            {
                throw Error("ERR_NO_USER");
            }
            object name, level, alien;
            user.TryGetValue("PlayerName", out name);
            user.TryGetValue("PlayerLevel", out level);
            user.TryGetValue("EquippedAlien", out alien);
            return ParseServer.Insert("GuildUser", new Dictionary<string, object>
            {
                { "UserId", userId }, { "GuildId", string.Empty }, { "PlayerName", name ?? string.Empty }, { "PlayerLevel", level ?? 1L },
                { "EquippedAlien", alien ?? string.Empty }, { "PowerSuit", false }, { "JoinDate", DateTime.UtcNow },
                { "LastActiveDate", DateTime.UtcNow }, { "KillRewardCount", 0L }, { "CoinRewardCount", 0L }, { "GuildCard", string.Empty }
            });
        }

        private static Dictionary<string, object> GuildOf(string userId)
        {
            Dictionary<string, object> guildUser = GuildUser(userId, false);
            string guildId = guildUser != null ? guildUser["GuildId"] as string : null;
            return string.IsNullOrEmpty(guildId) ? null : ParseServer.Find("Guild", guildId);
        }

        private static Dictionary<string, object> MyGuild()
        {
            Dictionary<string, object> guild = GuildOf(UserId());
            if (guild == null)
            {
                throw Error("ERR_NO_GUILD");
            }
            return guild;
        }

        private static Dictionary<string, object> GuildById(object guildId)
        {
            Dictionary<string, object> guild = ParseServer.Find("Guild", Convert.ToString(guildId));
            if (guild == null)
            {
                throw Error("ERR_NO_GUILD");
            }
            return guild;
        }

        private static List<object> Members(Dictionary<string, object> guild)
        {
            return (List<object>)guild["Members"];
        }

        private static Dictionary<string, object> Member(Dictionary<string, object> guild, string userId)
        {
            foreach (Dictionary<string, object> m in Members(guild))
            {
                if ((string)m["id"] == userId)
                {
                    return m;
                }
            }
            return null;
        }

        private static bool IsIn(Dictionary<string, object> guild, string listKey, string userId)
        {
            return ((List<object>)guild[listKey]).Contains(userId);
        }

        private static void RequireManager(Dictionary<string, object> guild, string userId)
        {
            if ((string)guild["LeaderId"] != userId && !IsIn(guild, "SubLeadIds", userId))
            {
                throw Error("ERR_INVALID_PERMISSION");
            }
        }

        private static void AddMember(Dictionary<string, object> guild, string userId)
        {
            if (GuildOf(userId) != null)
            {
                throw Error(userId == UserId() ? "ERR_YOU_HAVE_GUILD" : "ERR_USER_HAS_OTHER_GUILD");
            }
            if (Members(guild).Count >= Constant("MaxMemberCounts", guild))
            {
                throw Error("ERR_MAX_MEMBER_COUNT");
            }
            Members(guild).Add(new Dictionary<string, object> { { "id", userId }, { "coin", 0L }, { "kill", 0L }, { "totalCoins", 0L }, { "totalKills", 0L } });
            Dictionary<string, object> guildUser = GuildUser(userId, true);
            guildUser["GuildId"] = guild["objectId"];
            guildUser["JoinDate"] = DateTime.UtcNow;
            Touch(guildUser);
            foreach (Dictionary<string, object> request in Where("GuildRequest", "UserId", userId))
            {
                ParseServer.Delete("GuildRequest", (string)request["objectId"]);
            }
            UpdateGuild(guild);
        }

        private static void RemoveMember(Dictionary<string, object> guild, string userId)
        {
            Dictionary<string, object> member = Member(guild, userId);
            if (member == null)
            {
                throw Error("ERR_NO_USER");
            }
            Members(guild).Remove(member);
            ((List<object>)guild["WarriorIds"]).Remove(userId);
            ((List<object>)guild["SubLeadIds"]).Remove(userId);
            Dictionary<string, object> guildUser = GuildUser(userId, false);
            if (guildUser != null)
            {
                guildUser["GuildId"] = string.Empty;
                guildUser["GuildCard"] = string.Empty;
                Touch(guildUser);
            }
            UpdateGuild(guild);
        }

        private static void UpdateGuild(Dictionary<string, object> guild)
        {
            guild["IsFull"] = Members(guild).Count >= Constant("MaxMemberCounts", guild);
            guild["LastActiveDate"] = DateTime.UtcNow;
            Touch(guild);
        }

        private static void Notice(Dictionary<string, object> guild, string userId, string noticeType, string message)
        {
            Dictionary<string, object> user = ParseServer.Find("_User", userId);
            object name = null;
            if (user != null)
            {
                user.TryGetValue("PlayerName", out name);
            }
            ParseServer.Insert("GuildChat", new Dictionary<string, object>
            {
                { "GuildId", guild["objectId"] }, { "UserId", userId }, { "PlayerName", name ?? string.Empty },
                { "Message", message }, { "NoticeType", GameEnum("GUILD_NOTICE_TYPE", noticeType) }
            });
        }

        private static Dictionary<string, object> NewGuild(IDictionary<string, object> p, string leaderId)
        {
            string name = p.ContainsKey("GuildName") ? Convert.ToString(p["GuildName"]) : string.Empty;
            if (string.IsNullOrEmpty(name.Trim()) || Where("Guild", "GuildName", name).Count > 0)
            {
                throw Error("ERR_NO_GUILD_NAME");
            }
            Dictionary<string, object> guild = new Dictionary<string, object>
            {
                { "GuildName", name }, { "GuildDesc", Convert.ToString(p["GuildDesc"]) }, { "Avatar", ParseServer.Encode(p["Avatar"]) },
                { "GuildType", p.ContainsKey("GuildType") ? Convert.ToInt64(p["GuildType"]) : 0L }, { "LeaderId", leaderId },
                { "Members", new List<object>() }, { "WarriorIds", new List<object>() }, { "SubLeadIds", new List<object>() },
                { "Tier", Convert.ToInt64(Constants()["DefaultTier"]) }, { "WeekId", WeekId(DateTime.UtcNow) },
                { "TotalScore", p.ContainsKey("TotalScore") ? Convert.ToInt64(p["TotalScore"]) : 0L }, { "IsFull", false },
                { "LastActiveDate", DateTime.UtcNow }, { "CreatedDate", DateTime.UtcNow }
            };
            foreach (string key in new[] { "WeeklyPenalty", "WeeklyKillRewardCount", "WeeklyKillContributors", "KillRewardCount",
                "WeeklyCoinRewardCount", "WeeklyCoinContributors", "CoinRewardCount", "WeeklyCompletedGames", "WeeklyStamina",
                "TotalKillCount", "TotalCoinCount", "WeeklyKillCount", "WeeklyCoinCount" })
            {
                guild[key] = 0L;
            }
            return ParseServer.Insert("Guild", guild);
        }

        private static object CreateGuild(IDictionary<string, object> p)
        {
            string userId = UserId();
            if (GuildOf(userId) != null)
            {
                throw Error("ERR_YOU_HAVE_GUILD");
            }
            Dictionary<string, object> guild = NewGuild(p, userId);
            AddMember(guild, userId);
            return guild["objectId"];
        }

        private static object CreateDummyGuild(IDictionary<string, object> p)
        {
            Dictionary<string, object> guild = NewGuild(p, Convert.ToString(p["LeaderId"]));
            Members(guild).Add(new Dictionary<string, object> { { "id", guild["LeaderId"] }, { "coin", 0L }, { "kill", 0L }, { "totalCoins", 0L }, { "totalKills", 0L } });
            return guild["objectId"];
        }

        private static object EditGuild(IDictionary<string, object> p)
        {
            Dictionary<string, object> guild = GuildById(p["GuildId"]);
            RequireManager(guild, UserId());
            guild["GuildDesc"] = Convert.ToString(p["GuildDesc"]);
            guild["Avatar"] = ParseServer.Encode(p["Avatar"]);
            guild["GuildType"] = Convert.ToInt64(p["GuildType"]);
            UpdateGuild(guild);
            return "edited";
        }

        private static object LeaveGuild(IDictionary<string, object> p)
        {
            string userId = UserId();
            Dictionary<string, object> guild = MyGuild();
            if ((string)guild["LeaderId"] == userId && Members(guild).Count > 1)
            {
                throw Error("ERR_GUILD_LEADER_LEAVE");
            }
            RemoveMember(guild, userId);
            if (Members(guild).Count == 0)
            {
                ParseServer.Delete("Guild", (string)guild["objectId"]);
            }
            else
            {
                Notice(guild, userId, "LEAVE_GUILD", string.Empty);
            }
            return "left";
        }

        private static object JoinGuild(IDictionary<string, object> p)
        {
            Dictionary<string, object> guild = GuildById(p["GuildId"]);
            if (Convert.ToInt64(guild["GuildType"]) != GameEnum("GUILD_TYPE", "PUBLIC"))
            {
                throw Error("ERR_BLOCK_JOIN");
            }
            AddMember(guild, UserId());
            return "joined";
        }

        private static object CreateJoinGuildRequest(IDictionary<string, object> p)
        {
            string userId = UserId();
            Dictionary<string, object> guild = GuildById(p["GuildId"]);
            if (GuildOf(userId) != null)
            {
                throw Error("ERR_YOU_HAVE_GUILD");
            }
            long pending = GameEnum("REQUEST_STATE", "PENDING");
            int sent = 0;
            foreach (Dictionary<string, object> request in Where("GuildRequest", "UserId", userId))
            {
                if ((string)request["GuildId"] == (string)guild["objectId"])
                {
                    return request["objectId"];
                }
                sent++;
            }
            if (sent >= Convert.ToInt32(Constants()["MaxJoinRequests"]))
            {
                throw Error("ERR_MAX_JOIN_REQUEST");
            }
            Dictionary<string, object> guildUser = GuildUser(userId, true);
            return ParseServer.Insert("GuildRequest", new Dictionary<string, object>
            {
                { "GuildId", guild["objectId"] }, { "UserId", userId }, { "RequestState", pending },
                { "GuildUser", new ParsePointer { ClassName = "GuildUser", ObjectId = (string)guildUser["objectId"] } }
            })["objectId"];
        }

        private static Dictionary<string, object> Request(IDictionary<string, object> p)
        {
            Dictionary<string, object> request = ParseServer.Find("GuildRequest", Convert.ToString(p["RequestId"]));
            if (request == null)
            {
                throw Error("ERR_NO_REQUEST");
            }
            return request;
        }

        private static object AcceptJoinGuildRequest(IDictionary<string, object> p)
        {
            Dictionary<string, object> request = Request(p);
            Dictionary<string, object> guild = GuildById(request["GuildId"]);
            RequireManager(guild, UserId());
            AddMember(guild, (string)request["UserId"]);
            return "accepted";
        }

        private static object DeleteJoinGuildRequest(IDictionary<string, object> p)
        {
            Dictionary<string, object> request = Request(p);
            string userId = UserId();
            if ((string)request["UserId"] != userId)
            {
                RequireManager(GuildById(request["GuildId"]), userId);
            }
            ParseServer.Delete("GuildRequest", (string)request["objectId"]);
            return "deleted";
        }

        private static object KickPlayer(IDictionary<string, object> p)
        {
            string target = Convert.ToString(p["UserId"]);
            Dictionary<string, object> guild = MyGuild();
            RequireManager(guild, UserId());
            if ((string)guild["LeaderId"] == target || (IsIn(guild, "SubLeadIds", target) && (string)guild["LeaderId"] != UserId()))
            {
                throw Error("ERR_INVALID_PERMISSION");
            }
            RemoveMember(guild, target);
            Notice(guild, target, "KICK_OUT", string.Empty);
            ParseServer.Insert("GuildNotice", new Dictionary<string, object>
            {
                { "UserId", target }, { "GuildId", guild["objectId"] }, { "NoticeType", GameEnum("GUILD_NOTICE_TYPE", "KICK_OUT") },
                { "Tag", 0L }, { "Content", guild["GuildName"] }
            });
            return "kicked";
        }

        private static object TransferGuildLeader(IDictionary<string, object> p)
        {
            string target = Convert.ToString(p["UserId"]);
            Dictionary<string, object> guild = MyGuild();
            if ((string)guild["LeaderId"] != UserId())
            {
                throw Error("ERR_INVALID_PERMISSION");
            }
            if (Member(guild, target) == null)
            {
                throw Error("ERR_NO_USER");
            }
            guild["LeaderId"] = target;
            ((List<object>)guild["WarriorIds"]).Remove(target);
            ((List<object>)guild["SubLeadIds"]).Remove(target);
            UpdateGuild(guild);
            Notice(guild, target, "ASSIGN_AS_LEADER", string.Empty);
            return "transferred";
        }

        private static object SetRole(IDictionary<string, object> p, string listKey, bool assign)
        {
            string target = Convert.ToString(p["UserId"]);
            Dictionary<string, object> guild = MyGuild();
            RequireManager(guild, UserId());
            if (Member(guild, target) == null)
            {
                throw Error("ERR_NO_USER");
            }
            List<object> list = (List<object>)guild[listKey];
            if (assign && !list.Contains(target))
            {
                bool warrior = listKey == "WarriorIds";
                if (list.Count >= Constant(warrior ? "MaxWarriorCounts" : "MaxSubLeadCounts", guild))
                {
                    throw Error(warrior ? "ERR_MAX_WARRIOR_COUNT" : "ERR_MAX_SUBLEAD_COUNT");
                }
                ((List<object>)guild[warrior ? "SubLeadIds" : "WarriorIds"]).Remove(target);
                list.Add(target);
                Notice(guild, target, warrior ? "ASSIGN_AS_WARRIOR" : "ASSIGN_AS_SUB_LEAD", string.Empty);
            }
            else if (!assign)
            {
                list.Remove(target);
            }
            UpdateGuild(guild);
            return "updated";
        }

        private static object AssignGuildCard(IDictionary<string, object> p)
        {
            string target = Convert.ToString(p["UserId"]);
            Dictionary<string, object> guildUser = GuildUser(target, true);
            string card = string.Empty;
            object inventory;
            Dictionary<string, object> user = ParseServer.Find("_User", target);
            if (p.ContainsKey("CardIndex") && user != null && user.TryGetValue("CardInventory", out inventory))
            {
                foreach (object entry in (List<object>)inventory)
                {
                    string[] info = Convert.ToString(entry).Split(';')[0].Split(',');
                    if (info.Length > 5 && info[5] == Convert.ToString(p["CardIndex"], CultureInfo.InvariantCulture))
                    {
                        card = Convert.ToString(entry);
                    }
                }
            }
            guildUser["GuildCard"] = card;
            Touch(guildUser);
            return "assigned";
        }

        private static object RequestGameToken(IDictionary<string, object> p)
        {
            string userId = UserId();
            Dictionary<string, object> guild = MyGuild();
            Dictionary<string, object> token = ParseServer.Insert("GuildGameToken", new Dictionary<string, object>
            {
                { "UserId", userId }, { "GuildId", guild["objectId"] }, { "KillIndex", guild["WeeklyKillRewardCount"] }, { "CoinIndex", guild["WeeklyCoinRewardCount"] }
            });
            return ToJson(new Dictionary<string, object>
            {
                { "GameToken", token["objectId"] }, { "KillIndex", token["KillIndex"] }, { "CoinIndex", token["CoinIndex"] }
            });
        }

        // Counts a won game toward the guild's week: kills and coins of the member and the guild, missions completed, the score.
        private static object WinGame(IDictionary<string, object> p)
        {
            Dictionary<string, object> value = Secret(p, GuildKey);
            string userId = UserId();
            Dictionary<string, object> token = ParseServer.Find("GuildGameToken", Convert.ToString(value["GameToken"]));
            if (token == null || (string)token["UserId"] != userId)
            {
                throw Error("ERR_INVALID_GAME_TOKEN");
            }
            ParseServer.Delete("GuildGameToken", (string)token["objectId"]);
            Dictionary<string, object> guild = GuildById(token["GuildId"]);
            Dictionary<string, object> member = Member(guild, userId);
            if (member == null)
            {
                throw Error("ERR_NO_USER");
            }
            NewWeek(guild);
            long kills = Convert.ToInt64(value["KillCount"]);
            long coins = Convert.ToInt64(value["CoinCount"]);
            member["kill"] = Convert.ToInt64(member["kill"]) + kills;
            member["coin"] = Convert.ToInt64(member["coin"]) + coins;
            member["totalKills"] = Convert.ToInt64(member["totalKills"]) + kills;
            member["totalCoins"] = Convert.ToInt64(member["totalCoins"]) + coins;
            guild["TotalKillCount"] = Convert.ToInt64(guild["TotalKillCount"]) + kills;
            guild["TotalCoinCount"] = Convert.ToInt64(guild["TotalCoinCount"]) + coins;
            guild["WeeklyKillCount"] = Convert.ToInt64(guild["WeeklyKillCount"]) + kills;
            guild["WeeklyCoinCount"] = Convert.ToInt64(guild["WeeklyCoinCount"]) + coins;
            guild["WeeklyCompletedGames"] = Convert.ToInt64(guild["WeeklyCompletedGames"]) + 1;
            guild["WeeklyStamina"] = Convert.ToInt64(guild["WeeklyStamina"]) + Convert.ToInt64(value["Stamina"]);
            Dictionary<string, object> c = Constants();
            Mission(guild, "Kill", Convert.ToInt64(guild["WeeklyKillCount"]) / Convert.ToInt64(c["KillRequirement"]), Convert.ToInt32(c["KillRewardCount"]));
            Mission(guild, "Coin", Convert.ToInt64(guild["WeeklyCoinCount"]) / Convert.ToInt64(c["CoinRequirement"]), Convert.ToInt32(c["CoinRewardCount"]));
            guild["TotalScore"] = Convert.ToInt64(guild["WeeklyKillCount"]) + Convert.ToInt64(guild["WeeklyCoinCount"]) - Convert.ToInt64(guild["WeeklyPenalty"]);
            UpdateGuild(guild);
            Dictionary<string, object> guildUser = GuildUser(userId, true);
            foreach (string key in new[] { "PlayerLevel", "PlayerName", "EquippedAlien", "PowerSuit" })
            {
                guildUser[key] = ParseServer.Encode(value[key]);
            }
            guildUser["LastActiveDate"] = DateTime.UtcNow;
            Touch(guildUser);
            return "won";
        }

        private static void NewWeek(Dictionary<string, object> guild)
        {
            string weekId = WeekId(DateTime.UtcNow);
            if ((string)guild["WeekId"] == weekId)
            {
                return;
            }
            guild["WeekId"] = weekId;
            foreach (string key in new[] { "WeeklyPenalty", "WeeklyKillRewardCount", "WeeklyKillContributors", "WeeklyCoinRewardCount",
                "WeeklyCoinContributors", "WeeklyCompletedGames", "WeeklyStamina", "WeeklyKillCount", "WeeklyCoinCount", "TotalScore" })
            {
                guild[key] = 0L;
            }
            foreach (Dictionary<string, object> m in Members(guild))
            {
                m["kill"] = 0L;
                m["coin"] = 0L;
            }
        }

        // A kill or coin mission completed this week gives a reward that every member may claim.
        private static void Mission(Dictionary<string, object> guild, string kind, long completed, int maxRewards)
        {
            completed = Math.Min(completed, maxRewards);
            string weeklyKey = "Weekly" + kind + "RewardCount";
            while (Convert.ToInt64(guild[weeklyKey]) < completed)
            {
                guild[weeklyKey] = Convert.ToInt64(guild[weeklyKey]) + 1;
                guild[kind + "RewardCount"] = Convert.ToInt64(guild[kind + "RewardCount"]) + 1;
                string contributorKey = kind == "Kill" ? "kill" : "coin";
                List<object> contributors = new List<object>();
                foreach (Dictionary<string, object> m in Members(guild))
                {
                    if (Convert.ToInt64(m[contributorKey]) > 0)
                    {
                        contributors.Add(m["id"]);
                    }
                }
                guild["Weekly" + kind + "Contributors"] = (long)contributors.Count;
                ParseServer.Insert("GuildReward", new Dictionary<string, object>
                {
                    { "GuildId", guild["objectId"] }, { "RewardType", GameEnum("GUILD_REWARD_TYPE", kind == "Kill" ? "BOLT_SPARK" : "COIN") },
                    { "Value", Convert.ToInt64(Constants()[kind + "MissionReward"]) }, { "ExtraValue", 0L },
                    { "ContributedList", contributors }, { "ClaimedList", new List<object>() },
                    { "ExpiryDate", Monday(DateTime.UtcNow).AddDays(14) }, { "PlayerName", string.Empty }, { "IAPId", string.Empty }
                });
            }
            // The guild moves up a tier (down to 1, the best) each time its missions completed, less the requirements of the tiers
            // passed, reach its tier's requirement, as GuildUtils.GetGuildTierExp and GuildManager.GetTierRequirement count them.
            Dictionary<string, object> c = Constants();
            List<object> requirements = (List<object>)c["TierRequirements"];
            long exp = Convert.ToInt64(guild["KillRewardCount"]) + Convert.ToInt64(guild["CoinRewardCount"]), tier = Convert.ToInt64(c["DefaultTier"]);
            for (int i = 0; tier > 1 && exp >= Convert.ToInt64(requirements[i]); i++)
            {
                exp -= Convert.ToInt64(requirements[i]);
                tier--;
            }
            guild["Tier"] = tier;
        }

        private static object ClaimRewards(IDictionary<string, object> p)
        {
            string userId = UserId();
            Dictionary<string, object> user = UserRow();
            long gems = 0, coins = 0, sparks = 0;
            foreach (object id in (System.Collections.IEnumerable)p["RewardList"])
            {
                Dictionary<string, object> reward = ParseServer.Find("GuildReward", Convert.ToString(id));
                if (reward == null || ((List<object>)reward["ClaimedList"]).Contains(userId) || (DateTime)reward["ExpiryDate"] < DateTime.UtcNow)
                {
                    continue;
                }
                ((List<object>)reward["ClaimedList"]).Add(userId);
                Touch(reward);
                long amount = Convert.ToInt64(reward["Value"]) + Convert.ToInt64(reward["ExtraValue"]);
                long type = Convert.ToInt64(reward["RewardType"]);
                if (type == GameEnum("GUILD_REWARD_TYPE", "GEM"))
                {
                    gems += amount;
                }
                else if (type == GameEnum("GUILD_REWARD_TYPE", "BOLT_SPARK"))
                {
                    sparks += amount;
                }
                else
                {
                    coins += amount;
                }
            }
            if (gems + coins + sparks == 0)
            {
                throw Error("ERR_NO_REWARDS");
            }
            Give(user, "Gem", gems);
            Give(user, "GuildCoin", coins);
            Give(user, "BoltSpark", sparks);
            return ToJson(new Dictionary<string, object> { { "gem", gems }, { "guildCoin", coins }, { "boltSpark", sparks } });
        }

        private static void Give(Dictionary<string, object> user, string key, long amount)
        {
            object current;
            user[key] = (user.TryGetValue(key, out current) && current != null ? Convert.ToInt64(current) : 0L) + amount;
            Touch(user);
        }

        private static object SendChat(IDictionary<string, object> p)
        {
            string userId = UserId();
            Dictionary<string, object> guild = MyGuild();
            Notice(guild, userId, "NONE", Convert.ToString(p["Message"]));
            return "sent";
        }

        private static object SendCardPoints(IDictionary<string, object> p)
        {
            Dictionary<string, object> value = Secret(p, GuildKey);
            string userId = UserId();
            Dictionary<string, object> guild = MyGuild();
            object name;
            UserRow().TryGetValue("PlayerName", out name);
            ParseServer.Insert("GuildChestTicket", new Dictionary<string, object>
            {
                { "GuildId", guild["objectId"] }, { "UserId", userId }, { "WeekId", WeekId(DateTime.UtcNow) },
                { "Point", Convert.ToInt64(value["CardPoint"]) }, { "PlayerName", name ?? string.Empty }
            });
            return "sent";
        }

        private static readonly Random s_random = new Random(7);

        // Opens last week's chest of the player's guild: its level from the week's card points, its rewards from the guild's rank;
        // its DNA is spread over the kinds at random.
        private static object ClaimChest(IDictionary<string, object> p)
        {
            string userId = UserId();
            Dictionary<string, object> guild = MyGuild();
            string lastWeekId = WeekId(DateTime.UtcNow.AddDays(-7));
            foreach (Dictionary<string, object> claimed in Where("GuildChestReward", "UserId", userId))
            {
                if ((string)claimed["WeekId"] == lastWeekId)
                {
                    throw Error("ERR_CHEST_CLAIMED");
                }
            }
            long points = 0;
            foreach (Dictionary<string, object> ticket in Where("GuildChestTicket", "GuildId", guild["objectId"]))
            {
                if ((string)ticket["WeekId"] == lastWeekId)
                {
                    points += Convert.ToInt64(ticket["Point"]);
                }
            }
            if (points == 0)
            {
                throw Error("ERR_NO_CHEST");
            }
            Dictionary<string, object> c = Constants();
            int level = 1;
            foreach (object requirement in (List<object>)c["ChestRequirements"])
            {
                if (points < Convert.ToInt64(requirement))
                {
                    break;
                }
                points -= Convert.ToInt64(requirement);
                level++;
            }
            List<object> rewards = (List<object>)c[ChestRewardsKey(LastRank(guild, lastWeekId))];
            Dictionary<string, object> reward = (Dictionary<string, object>)rewards[Math.Min(level, rewards.Count) - 1];
            Dictionary<string, object> user = UserRow();
            long[] dna = new long[3];
            for (long i = Convert.ToInt64(reward["dna"]); i > 0; i--)
            {
                dna[s_random.Next(dna.Length)]++;
            }
            object owned;
            string[] had = user.TryGetValue("DNA", out owned) && owned != null ? Convert.ToString(owned).Split(',') : new string[0];
            long[] total = new long[dna.Length];
            for (int i = 0; i < total.Length; i++)
            {
                total[i] = dna[i] + (i < had.Length && had[i].Length > 0 ? Convert.ToInt64(had[i]) : 0L);
            }
            user["DNA"] = string.Join(",", total);
            Give(user, "Gold", Convert.ToInt64(reward["gold"]));
            Give(user, "Gem", Convert.ToInt64(reward["gem"]));
            Give(user, "GuildCoin", Convert.ToInt64(reward["guildCoin"]));
            ParseServer.Insert("GuildChestReward", new Dictionary<string, object> { { "UserId", userId }, { "WeekId", lastWeekId }, { "Level", (long)level } });
            return ToJson(new Dictionary<string, object>
            {
                { "level", level }, { "gold", reward["gold"] }, { "gem", reward["gem"] }, { "guildCoin", reward["guildCoin"] },
                { "dna_x", dna[0] }, { "dna_y", dna[1] }, { "dna_z", dna[2] }
            });
        }

        private static int LastRank(Dictionary<string, object> guild, string weekId)
        {
            DateTime latest = DateTime.MinValue;
            List<object> ranking = null;
            foreach (Dictionary<string, object> row in Where("GuildLastRanking", "WeekId", weekId))
            {
                if ((DateTime)row["createdAt"] > latest)
                {
                    latest = (DateTime)row["createdAt"];
                    ranking = row["Guilds"] as List<object>;
                }
            }
            for (int i = 0; ranking != null && i < ranking.Count; i++)
            {
                if (Convert.ToString(((Dictionary<string, object>)ranking[i])["guildId"]) == (string)guild["objectId"])
                {
                    return i + 1;
                }
            }
            return 0;
        }

        private static string ChestRewardsKey(int rank)
        {
            if (rank == 1) return "ChestDiamondRewards";
            if (rank == 2) return "ChestTitaniumRewards";
            if (rank == 3) return "ChestPlatinumRewards";
            if (rank >= 4 && rank <= 10) return "ChestGoldRewards";
            if (rank >= 11 && rank <= 50) return "ChestSilverRewards";
            if (rank >= 51 && rank <= 100) return "ChestBronzeRewards";
            return "ChestLuckyRewards";
        }

        // The guild's place in this week's ranking, as the guild rows in the server's JSON form with their Rank.
        private static object QueryMyGuildRanking(IDictionary<string, object> p)
        {
            string guildId = Convert.ToString(p["GuildId"]);
            string weekId = WeekId(DateTime.UtcNow);
            List<Dictionary<string, object>> ranked = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> guild in ParseServer.Rows("Guild").Values)
            {
                if ((string)guild["WeekId"] == weekId && Convert.ToInt64(guild["TotalScore"]) > 0)
                {
                    ranked.Add(guild);
                }
            }
            ranked.Sort((a, b) => Convert.ToInt64(b["TotalScore"]).CompareTo(Convert.ToInt64(a["TotalScore"])));
            List<object> result = new List<object>();
            for (int i = 0; i < ranked.Count; i++)
            {
                if ((string)ranked[i]["objectId"] == guildId)
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(ranked[i]);
                    row["Rank"] = (long)(i + 1);
                    row["LastActiveDate"] = new Dictionary<string, object> { { "__type", "Date" }, { "iso", row["LastActiveDate"] } };
                    result.Add(row);
                }
            }
            return ToJson(result);
        }
    }
}
