// Stands in for the game's Parse cloud code: one plain handler for each function that the game calls, working on the in-process store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;

namespace Parse
{
    internal static partial class CloudCode
    {
        // The keys that the game's managers share with their cloud functions (ParseManager, GuildManager, EventLevelManager).
        private const string UserKey = "CIPHER_KEY_PLACEHOLDER";
        private const string GuildKey = "YOUR_CIPHER_KEY";
        private const string EventKey = "EVENT_LEVEL_KEY_PLACEHOLDER";

        internal static readonly Dictionary<string, Func<IDictionary<string, object>, object>> Functions =
            new Dictionary<string, Func<IDictionary<string, object>, object>>
            {
                { "createAnonymous", CreateAnonymous },
                { "registerAnonymous", RegisterAnonymous },
                { "getUserStatus", GetUserStatus },
                { "updateUserStatus", UpdateUserStatus },
                { "sendEventTicket", SendEventTicket },
                { "claimEventReward", ClaimEventReward },
                { "getGuildConstants", p => ToJson(Constants()) },
                { "serverweekids", ServerWeekIds },
                { "servergracedate", ServerGraceDate },
                { "queryMyGuildRanking", QueryMyGuildRanking },
                { "createGuild", CreateGuild },
                { "createDummyGuild", CreateDummyGuild },
                { "editGuild", EditGuild },
                { "leaveGuild", LeaveGuild },
                { "joinGuild", JoinGuild },
                { "createJoinGuildRequest", CreateJoinGuildRequest },
                { "acceptJoinGuildRequest", AcceptJoinGuildRequest },
                { "deleteJoinGuildRequest", DeleteJoinGuildRequest },
                { "kickPlayer", KickPlayer },
                { "transferGuildLeader", TransferGuildLeader },
                { "assignWarrior", p => SetRole(p, "WarriorIds", true) },
                { "removeWarrior", p => SetRole(p, "WarriorIds", false) },
                { "assignSubLead", p => SetRole(p, "SubLeadIds", true) },
                { "removeSubLead", p => SetRole(p, "SubLeadIds", false) },
                { "assignGuildCard", AssignGuildCard },
                { "requestGameToken", RequestGameToken },
                { "winGame", WinGame },
                { "claimRewards", ClaimRewards },
                { "sendChat", SendChat },
                { "purchaseGems", p => { throw Error("Purchase not verified"); } },
                { "sendCardPoints", SendCardPoints },
                { "claimChest", ClaimChest },
            };

        // ---- users ----

        private static object CreateAnonymous(IDictionary<string, object> p)
        {
            Dictionary<string, object> row = new Dictionary<string, object>();
            row["username"] = Convert.ToString(p["guid"]);
            row["password"] = ParseServer.NewId() + ParseServer.NewId();
            ParseServer.Insert("_User", row);
            return ToJson(new Dictionary<string, object> { { "sessionToken", ParseUser.CreateSession((string)row["objectId"]) } });
        }

        private static object RegisterAnonymous(IDictionary<string, object> p)
        {
            ParseUser owner = ParseUser.UserOfSession(Convert.ToString(p["sessionToken"]));
            if (owner == null || owner.ObjectId != Convert.ToString(p["objectId"]))
            {
                throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
            }
            if (ParseUser.FindRow("username", Convert.ToString(p["username"])) != null)
            {
                throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
            }
            Dictionary<string, object> row = ParseServer.Find("_User", owner.ObjectId);
            row["username"] = Convert.ToString(p["username"]);
            row["password"] = Convert.ToString(p["password"]);
            return "registered";
        }

        private static object GetUserStatus(IDictionary<string, object> p)
        {
            object status;
            return Encrypt(UserKey, UserRow().TryGetValue("UserStatus", out status) ? (string)status : "safe");
        }

        private static object UpdateUserStatus(IDictionary<string, object> p)
        {
            UserRow()["UserStatus"] = "cheat";
            return "cheat";
        }

        // ---- events ----

        private static Dictionary<string, object> EventTicket(string eventId)
        {
            string userId = UserId();
            foreach (Dictionary<string, object> row in ParseServer.Rows("EventTicket").Values)
            {
                if ((string)row["UserId"] == userId && (string)row["EventId"] == eventId)
                {
                    return row;
                }
            }
            return ParseServer.Insert("EventTicket", new Dictionary<string, object>
            {
                { "UserId", userId }, { "EventId", eventId }, { "TicketPoint", 0L }, { "RewardLevel", 0L },
                { "CompletedLevelList", new List<object>() }, { "SpeedBonusList", new List<object>() }
            });
        }

        private static object SendEventTicket(IDictionary<string, object> p)
        {
            Dictionary<string, object> value = Secret(p, EventKey);
            Dictionary<string, object> ticket = EventTicket(Convert.ToString(value["EventId"]));
            long level = Convert.ToInt64(value["LevelIndex"]);
            ticket["TicketPoint"] = Convert.ToInt64(ticket["TicketPoint"]) + Convert.ToInt64(value["TicketCount"]);
            AddUnique((List<object>)ticket["CompletedLevelList"], level);
            if (Convert.ToInt64(value["IsCompleted"]) == 1)
            {
                AddUnique((List<object>)ticket["SpeedBonusList"], level);
            }
            Touch(ticket);
            return "sent";
        }

        private static object ClaimEventReward(IDictionary<string, object> p)
        {
            Dictionary<string, object> value = Secret(p, EventKey);
            Dictionary<string, object> ticket = EventTicket(Convert.ToString(value["EventId"]));
            ticket["RewardLevel"] = Convert.ToInt64(ticket["RewardLevel"]) + 1;
            Touch(ticket);
            return "claimed";
        }

        // ---- helpers ----

        private static ParseException Error(string message)
        {
            return new ParseException(ParseException.ErrorCode.ScriptFailed, message);
        }

        private static string UserId()
        {
            if (ParseUser.CurrentUser == null || ParseServer.Find("_User", ParseUser.CurrentUser.ObjectId) == null)
            {
                throw Error("ERR_NO_USER");
            }
            return ParseUser.CurrentUser.ObjectId;
        }

        private static Dictionary<string, object> UserRow()
        {
            return ParseServer.Find("_User", UserId());
        }

        private static void Touch(Dictionary<string, object> row)
        {
            row["updatedAt"] = DateTime.UtcNow;
        }

        private static void AddUnique(List<object> list, object value)
        {
            if (!list.Exists(o => ParseServer.ValueEquals(o, value)))
            {
                list.Add(value);
            }
        }

        private static List<Dictionary<string, object>> Where(string className, string key, object value)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> row in ParseServer.Rows(className).Values)
            {
                object v;
                if (row.TryGetValue(key, out v) && ParseServer.ValueEquals(v, value))
                {
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings { DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ" });
        }

        // A value of one of the game's enums, which the server shares with the game.
        private static long GameEnum(string type, string name)
        {
            return Convert.ToInt64(Enum.Parse(Type.GetType(type + ", Assembly-CSharp", true), name));
        }

        // The game's own cipher (ISec) with the key that the server shares with the calling manager.
        private static object Cipher(string key)
        {
            return Activator.CreateInstance(Type.GetType("ISec, Assembly-CSharp", true), key);
        }

        private static string Encrypt(string key, string text)
        {
            object cipher = Cipher(key);
            return (string)cipher.GetType().GetMethod("EncryptS", new[] { typeof(string) }).Invoke(cipher, new object[] { text });
        }

        private static Dictionary<string, object> Secret(IDictionary<string, object> p, string key)
        {
            object cipher = Cipher(key);
            object[] args = { Convert.ToString(p["Value"]), null };
            MethodInfo decrypt = cipher.GetType().GetMethod("TryDecryptS");
            Dictionary<string, object> value = (bool)decrypt.Invoke(cipher, args) ? ParseSeed.ParseJson((string)args[1]) as Dictionary<string, object> : null;
            if (value == null)
            {
                throw Error("ERR_INVALID_GAME_TOKEN");
            }
            return value;
        }
    }
}
