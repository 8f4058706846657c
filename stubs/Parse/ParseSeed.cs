// Stands in for the data on the game's Parse server: its config and its public data classes, read from the game's Resources beside the assembly.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Parse
{
    internal static class ParseSeed
    {
        private static readonly string[] s_gameDataFiles =
        {
            "Common/game_data", "Common/promo_data", "Expedition/expedition_data", "Monster/monster",
            "MonsterPower/monster_power", "MonsterPower/monster_power_active", "Power/power_player",
            "CardPassive/card_passive", "BalancingData/card_pack_balance", "BalancingData/card_balance",
            "BalancingData/exp_data", "Alien/alien_data", "Loot/lootset", "Shop/shop_data",
            "Achievement/daily_data", "Achievement/quest_data"
        };

        private static readonly string[] s_difficulties = { "NORMAL", "HARD", "EXTREME" };

        private static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        internal static void Seed()
        {
            Dictionary<string, object> config = ReadJson("ParseConfig") as Dictionary<string, object>;
            if (config != null)
            {
                foreach (KeyValuePair<string, object> kv in config)
                {
                    ParseConfig.ServerValues[kv.Key] = kv.Value;
                }
            }

            foreach (string file in s_gameDataFiles)
            {
                string text = ReadText("GameData/" + file);
                if (text != null)
                {
                    Add("GameData", "FileName", Path.GetFileName(file), "Data", text);
                }
            }

            object eventId;
            ParseConfig.ServerValues.TryGetValue("EventId", out eventId);
            string eventText = ReadText("GameData/Event/event_data");
            if (eventText != null && eventId != null)
            {
                Add("EventData", "EventId", eventId, "Data", eventText);
            }

            string levelRoot = Path.Combine(Root, "LevelData");
            if (!Directory.Exists(levelRoot))
            {
                return;
            }
            foreach (string zoneDir in Sorted(Directory.GetDirectories(levelRoot)))
            {
                string zone = Path.GetFileName(zoneDir);
                if (zone == "ZONE_TEST")
                {
                    continue;
                }
                if (zone == "DAILY" || zone == "COLOR" || zone == "EVENT")
                {
                    foreach (string file in Sorted(Directory.GetFiles(zoneDir)))
                    {
                        string text = File.ReadAllText(file);
                        Dictionary<string, object> level = ParseJson(text) as Dictionary<string, object>;
                        if (zone == "COLOR")
                        {
                            Add("ZONE_COLOR", "Data", text);
                        }
                        else if (zone == "EVENT")
                        {
                            Add("ZONE_EVENT", "EventId", eventId, "LevelIndex", Value(level, "m_levelIndex"), "Data", text);
                        }
                        else if (level != null)
                        {
                            Add("ZONE_DAILY", "MinPlayerLevel", Value(level, "m_fromLevel"), "MaxPlayerLevel", Value(level, "m_toLevel"), "Data", text);
                        }
                    }
                    continue;
                }
                Dictionary<string, object> zoneRow = new Dictionary<string, object>();
                zoneRow["ZoneName"] = zone;
                for (int d = 0; d < s_difficulties.Length; d++)
                {
                    string diffDir = Path.Combine(zoneDir, s_difficulties[d]);
                    string[] files = Directory.Exists(diffDir) ? Sorted(Directory.GetFiles(diffDir)) : new string[0];
                    zoneRow[s_difficulties[d]] = (long)files.Length;
                    foreach (string file in files)
                    {
                        string text = File.ReadAllText(file);
                        Dictionary<string, object> level = ParseJson(text) as Dictionary<string, object>;
                        Add(zone, "DifficultyIndex", (long)d, "LevelIndex", Value(level, "m_levelIndex"), "Data", text);
                    }
                }
                ParseServer.Insert("ZoneData", zoneRow);
            }
        }

        // A data file under Resources (name without extension), as JSON values: maps, lists, long, double, DateTime.
        internal static object ReadJson(string name)
        {
            string text = ReadText(name);
            return text != null ? ParseJson(text) : null;
        }

        // The engine's Resources serves the same files as the game loads.
        private static string ReadText(string name)
        {
            TextAsset asset = Resources.Load<TextAsset>(name);
            return asset != null ? asset.text : null;
        }

        internal static object ParseJson(string text)
        {
            try
            {
                JsonTextReader reader = new JsonTextReader(new StringReader(text));
                reader.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                return Plain(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Plain(JToken token)
        {
            JObject obj = token as JObject;
            if (obj != null)
            {
                Dictionary<string, object> d = new Dictionary<string, object>();
                foreach (JProperty p in obj.Properties())
                {
                    d[p.Name] = Plain(p.Value);
                }
                return d;
            }
            JArray arr = token as JArray;
            if (arr != null)
            {
                List<object> l = new List<object>();
                foreach (JToken t in arr)
                {
                    l.Add(Plain(t));
                }
                return l;
            }
            return ParseServer.Encode(((JValue)token).Value);
        }

        private static string[] Sorted(string[] paths)
        {
            Array.Sort(paths, StringComparer.Ordinal);
            return paths;
        }

        private static object Value(Dictionary<string, object> dict, string key)
        {
            object v = null;
            if (dict != null)
            {
                dict.TryGetValue(key, out v);
            }
            return v ?? 0L;
        }

        private static void Add(string className, params object[] keyValues)
        {
            Dictionary<string, object> row = new Dictionary<string, object>();
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                row[(string)keyValues[i]] = keyValues[i + 1];
            }
            ParseServer.Insert(className, row);
        }
    }
}
