/*
 * Builds, reads and writes the fields of Parse user and request objects so callers share the same
 * field names and fallback values. InitDefaultUserData seeds a new player's state. It sets the
 * data on a ParseUser when ParseManager reports online, and writes it to PlayerPrefs otherwise,
 * with nested dictionaries serialized to JSON. The Create methods return ParseObjects for friend,
 * gift, notice and ban requests without saving them. The getters read fields back, mostly with
 * TryGetValue, and return fixed defaults when a field is absent. Level progress and other flags
 * live inside the DataDict dictionary under keys built by GetLevelKey, and the helpers at the end
 * turn comma-separated strings and object lists into typed arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Parse;

/// <summary>
/// Class: Parse util
/// Description: Cache the common parse fields and type, provide a centralized place to modified the common usage
/// It serves the purpose to prevent change the order of fields causing crashes. etc
/// </summary>
public static class ParseUtils {

    /// <summary>
    /// Marker stored in a request's Item field when there is no reward. GetGiftItem maps it back to
    /// null instead of parsing it as JSON.
    /// </summary>
    public static string EMPTY_NOTICE_REWARD = "NONE";

    ///////////////////////// User Data //////////////////////////////////////////////////////////

    //Initializes the default user data
    public static void InitDefaultUserData(ParseUser user, string userVersion, string playerName = "") {

        #region Level Info
        // Collects the DataDict entries. Online it is stored as a nested dictionary on the user,
        // and offline it is serialized to JSON for PlayerPrefs.
        Dictionary<string, object> dataDict = new Dictionary<string, object>();
        
        // Both alien dictionaries are keyed by alien id and presized to the alien count. Add
        // throws if two aliens in the list share an id.
        Dictionary<string, object> aliensLevelDict = new Dictionary<string, object>(Global.AlienCollectionData.GetTotalAliens());
        Dictionary<string, object> aliensStarDict = new Dictionary<string, object>(Global.AlienCollectionData.GetTotalAliens());

        //Initliaze default alien levels/Star only Strike is unlocked
        for (int i = 0; i < Global.AlienCollectionData.m_alienList.Count; i++) {
            AlienData data     = Global.AlienCollectionData.m_alienList[i];
            
            int     alevel = 0;
            int     astar  = 0;

            //The first alien is unlocked by default
            if (i == 0) {
                alevel = 1;
                astar  = 1;
            }

            // Every alien gets an entry, so a lookup by id finds 0 for a locked alien rather than
            // a missing key.
            aliensLevelDict.Add(data.m_alienId, alevel);
            aliensStarDict.Add(data.m_alienId, astar);
        }

        //Use custom default inventory cap 
        int invenCap     = Global.GameData.DEFAULT_INVENTORY_CAP;
        int defaultExp        = 0; 
        
        int defaultCollectIndex   = 0;
        int defaultPowerPageCount = 4;   

        // GetUserPowerPageCount and GetUserInventoryCap read power_pages and inventory_cap by
        // indexer, with no presence check, so these entries have to exist for every user.
        dataDict.Add("power_pages", defaultPowerPageCount);

        dataDict.Add("card_status", new List<object>());
        dataDict.Add("card_legend_status", new List<object>());
        dataDict.Add("inventory_cap", invenCap);
        dataDict.Add("exp", defaultExp);
        dataDict.Add("collected_index", defaultCollectIndex);
        dataDict.Add("vip_rewarded", false);
        dataDict.Add("daily_event_level", 0);
        dataDict.Add("daily_event_seed", -1);
        dataDict.Add("daily_player_level", 1);
        

        //Meta stats
        dataDict.Add("color_map_completed", 0);

        //Rate Us state
        dataDict.Add("player_rated_state", (int)RATE_US_STATE.NONE);

        //Some regular prompt will encourage users to rate the game
        dataDict.Add("rate_us_status", 0);
        // Records the version the user was created with, the same value that is saved as
        // UserVersion.
        dataDict.Add("last_rate_us_version", userVersion);

        //NPC related
        dataDict.Add("npc_gift_received", false);

        // GetUserIsAdsRemoved reads this entry by indexer, so it must be present in every
        // DataDict.
        dataDict.Add("ads_removed", false);
        dataDict.Add("new_monster_info", new List<object>());


        //Add default levels based on seq
        int[] temp;
        // Walks 7 zone indices by 3 difficulty indices and casts each to its enum. For ZONE_0 the
        // break after the first difficulty leaves that zone with one key, while every other zone
        // gets three.
        for (int i = 0; i < 7; i++) {
            for (int j = 0; j < 3; j++) {

                ZONE_TYPE              z = (ZONE_TYPE)i;
                ZONE_DIFFICULTY_TYPE d = (ZONE_DIFFICULTY_TYPE)j;
                // The key is "lvl_" followed by the zone and difficulty digits. For example, zone
                // 2 with difficulty 1 gives "lvl_21".
                string   key = GetLevelKey(i, j);

                LEVEL_STATUS status1 = LEVEL_STATUS.NEW;

                //Unlock first level and first stage
                if (z == ZONE_TYPE.ZONE_0 && d == ZONE_DIFFICULTY_TYPE.NORMAL) {
                    status1 = LEVEL_STATUS.NEW_UNLOCKED;
                }

                // Each level's progress is an array of LEVEL_STATUS values cast to int, seeded
                // with one element. GetUserTotalLevelCompleted counts the COMPLETED and
                // BEST_COMPLETED entries in it.
                int[] status = new int[1]{
                    (int)status1
                };

                dataDict.Add(key, status);

                if(z == ZONE_TYPE.ZONE_0){
                    break;
                }
            }
        }
        #endregion

        //Clean data for new players
        temp = new int[]{ Global.GameData.DEFAULT_DNA_X, Global.GameData.DEFAULT_DNA_Y, Global.GameData.DEFAULT_DNA_Z};
        // DNA is stored as a string of the three default values. GetUserDNA reads it back with
        // ConvertToIntArray, which splits on commas by default, so the two formats have to agree.
        string dnaS  = FileUtils.CreateDefaultArrayData(temp);

        // The counts 5, 5 and 7 match the lengths of the zeroed arrays the spark getters return
        // when a field is missing.
        string smallS = FileUtils.CreateDefaultArrayData(5, Global.GameData.DEFAULT_SMALL_SPARKS);
        string bigS   = FileUtils.CreateDefaultArrayData(5, Global.GameData.DEFAULT_BIG_SPARKS);
        string superS = FileUtils.CreateDefaultArrayData(7, Global.GameData.DEFAULT_SUPREME_SPARKS);
        

        //TimeDict
        Dictionary<string, object> timeDict = new Dictionary<string, object>();
        // Null marks a time not yet recorded. Only the stamina timer gets a starting value.
        timeDict.Add("last_stamina_saved", null);
        timeDict.Add("last_stamina_timer", TimeManager.Instance.GetStaminaTimer());

        //Mini task stuff
        timeDict.Add("last_planet_ads_time", null);
        timeDict.Add("last_map_ads_time", null);
        timeDict.Add("guild_deck_refresh_time", null);


        //Default starting value
        int level = 1;

        // Online, fields are set on the ParseUser in memory and nothing is saved here. Offline,
        // the same data goes to PlayerPrefs keys, with dictionaries turned into JSON strings.
        if (ParseManager.Instance.GetIsOnline()) {

            // An empty name leaves PlayerName unset, so GetIsUserNameCreated stays false until a
            // name is stored.
            if (playerName != string.Empty) {
                user["PlayerName"]  = playerName;
            }
            
            user["EquippedAlien"]   = Global.AlienCollectionData.GetDefaultAlienName();
            user["VIPExpiryDate"]   = null;

            //Alien Levels and stars
            user["AliensLevel"]     = aliensLevelDict;
            user["AliensStar"]      = aliensStarDict;          

            //Keep track of the cards for all your aliens
            user["CardInventory"]   = new List<object>();
            user["EquippedIndex"]   = 1;

            //DNA
            user["DNA"]             = dnaS;
            user["SmallSparks"]     = smallS;
            user["BigSparks"]       = bigS;
            user["SupremeSparks"]   = superS;
            user["BoltSpark"]       = 0;
            user["GuildCoin"]       = 0;

            //Noticies
            user["Notices"]         = new List<object>();
            // DataDict and TimeDict are attached as dictionaries here, whereas the offline branch
            // stores their JSON text.
            user["DataDict"]        = dataDict;
            user["TimeDict"]        = timeDict;

            //Meta data
            user["DoneQuestDict"]   = new Dictionary<string, object>();
            user["QuestLevelDict"]  = new Dictionary<string, object>();
            user["DoneDailyDict"]   = new Dictionary<string, object>();

            //Analytic
            user["DailySessionDict"] = new Dictionary<string, object>();
            user["TotalSessionDict"] = new Dictionary<string, object>();

            //Tutorial dict
            user["TutorialDict"]     = new Dictionary<string, object>();

            //Expedition dict
            user["Expedition"]       = new Dictionary<string, object>();

            //Save the login time
            user["LastLoginDate"]   = TimeManager.Instance.CreateNextDate(0);
            user["UserVersion"]     = userVersion;

            //Equipped powers
            user["EquippedPowers"] = new List<object>();
            // Six empty strings reserve six power slots in the list.
            for (int i = 0; i < 6; i++) {
                user.AddToList("EquippedPowers", string.Empty);
            }
           
            //Friend related
            user["FriendIds"]     = new List<object>();
            user["GiftSentIds"]   = new List<object>();
            user["GiftReceivedIds"] = new List<object>();
        }
        else {

            //Convert to JSON string
            string dataS = FileUtils.ConvertToJSON(dataDict);
            string levelS = FileUtils.ConvertToJSON(aliensLevelDict);
            string starS = FileUtils.ConvertToJSON(aliensStarDict);
            string timeS = FileUtils.ConvertToJSON(timeDict);

            // Each empty dictionary is serialized separately, so every offline key holds JSON text
            // from the start.
            string doneQS = FileUtils.ConvertToJSON(new Dictionary<string, object>());
            string levelQS = FileUtils.ConvertToJSON(new Dictionary<string, object>());
            string doneDayS = FileUtils.ConvertToJSON(new Dictionary<string, object>());
            string dailyDS = FileUtils.ConvertToJSON(new Dictionary<string, object>());
            string sessionS = FileUtils.ConvertToJSON(new Dictionary<string, object>());
            string tutoS = FileUtils.ConvertToJSON(new Dictionary<string, object>());
            string expS = FileUtils.ConvertToJSON(new Dictionary<string, object>());

            PlayerPrefs.SetString("EquippedAlien", Global.AlienCollectionData.GetDefaultAlienName());
            
            PlayerPrefs.SetString("PlayerName", playerName);
            PlayerPrefs.SetInt("PlayerLevel", level);
            PlayerPrefs.SetInt("Gold", Global.GameData.DEFAULT_GOLD);
            PlayerPrefs.SetInt("Gem", Global.GameData.DEFAULT_GEMS);
            PlayerPrefs.SetInt("Spirit", Global.GameData.DEFAULT_SPIRITS);
            // Stamina starts at the maximum returned for level - 1, which is 0 for a new player at
            // level 1.
            PlayerPrefs.SetInt("Stamina", Global.PlayerExpData.GetMaxStamina(level-1));



            //Alien data
            PlayerPrefs.SetString("DataDict", dataS);
            PlayerPrefs.SetString("TimeDict", timeS);
            PlayerPrefs.SetString("AliensLevel", levelS);
            PlayerPrefs.SetString("AliensStar", starS);
            PlayerPrefs.SetString("CardInventory", string.Empty);
            PlayerPrefs.SetInt("EquippedIndex", 1);


            //DNA
            PlayerPrefs.SetString("DNA",         dnaS);
            PlayerPrefs.SetString("SmallSparks", smallS);
            PlayerPrefs.SetString("BigSparks",   bigS);
            PlayerPrefs.SetString("SupremeSparks",superS);
            PlayerPrefs.SetInt("BoltSpark",      0);
            PlayerPrefs.SetInt("GuildCoin",      0);
            PlayerPrefs.SetInt("VIPLevel",       0);

            //Meta data
            PlayerPrefs.SetString("DoneQuestDict", doneQS);
            PlayerPrefs.SetString("QuestLevelDict", levelQS);
            PlayerPrefs.SetString("DoneDailyDict", doneDayS);

            //Analytic
            PlayerPrefs.SetString("DailySessionDict", dailyDS);
            PlayerPrefs.SetString("TotalSessionDict", sessionS);

            //Tutorial dict
            PlayerPrefs.SetString("TutorialDict", tutoS);

            //Expedition dict
            PlayerPrefs.SetString("Expedition", expS);


            //Login
            PlayerPrefs.SetString("LastLoginDate", TimeManager.Instance.CreateNextDate(0).ToString());
            PlayerPrefs.SetString("UserVersion", userVersion);

            //Equipped powers
            for (int i = 0; i < 6; i++) {
                // Offline keeps the six power slots as separate keys, EquippedPowers0 through
                // EquippedPowers5, instead of a list.
                PlayerPrefs.SetString("EquippedPowers" + i, string.Empty);
            }
        }
    }

    /////////////////////////Parse Object Creation/////////////////////////////
    public static ParseObject CreateNPCFriendRequest(){

        // Builds an unsaved request addressed to the current user from an in-memory NPC sender.
        // The IsNPC field lets IsNPC() tell it apart from real requests.
        ParseObject obj = new ParseObject("FriendRequest");
        obj["Receiver"]     = ParseUser.CurrentUser;
        obj["Sender"]       = CreateNPCUser();

        obj["RequestState"] = (int)REQUEST_STATE.NEW;
        obj["IsNPC"]        = true;

        return obj;
    }

    public static ParseObject CreateNPCGiftRequest(int value){
        // The gift is a SHOP_ITEM_TYPE.SPIRIT item built from value and stored as JSON in Item,
        // the form GetGiftItem parses.
        ShopItem shopItem = new ShopItem(SHOP_ITEM_TYPE.SPIRIT, value);

        ParseObject obj = new ParseObject("GiftRequest");
        obj["Receiver"]     = ParseUser.CurrentUser;
        obj["Sender"]       = CreateNPCUser();
        obj["Item"]         = FileUtils.ConvertToJSON(shopItem);

        obj["RequestState"] = (int)REQUEST_STATE.NEW;
        obj["IsNPC"] = true;

        return obj;
    }

    /// <summary>
    /// Returns an unsaved ParseUser that carries only the IsNPC flag, with no username or password.
    /// </summary>
    public static ParseUser CreateNPCUser(){
        //Doesn't create an actual user from database, the items are hard coded within the app
        ParseUser user = new ParseUser();
        user["IsNPC"] = true;

        return user;
    }

    public static bool IsNPC(ParseObject obj){
        // Checks only that the IsNPC key exists, not its value, so a stored false still counts as
        // NPC.
        return obj != null && obj.ContainsKey("IsNPC");
    }

    public static bool IsGMGift(ParseObject obj){
        // Among the builders here, only CreateGMGiftRequest sets IsClaimed, so its presence marks
        // a GM gift. The flag's value is not checked.
        return obj != null && obj.ContainsKey("IsClaimed");
    }

    /// <summary>
    /// Only sets the credentials. It does not sign up or save the user.
    /// </summary>
    public static ParseUser CreateNewParseUser(string id, string pwd){
        ParseUser user      = new ParseUser();
        user.Username       = id;
        user.Password       = pwd;

        return user;
    }

    /// <summary>
    /// Addresses the gift by a receiver id string rather than a ParseUser reference, and starts it
    /// unclaimed.
    /// </summary>
    public static ParseObject CreateGMGiftRequest(string receiverId, string title, string shortMsg, string msg, ShopItem item) {

        ParseObject obj        = new ParseObject("GMGiftRequest");

        obj["Title"]            = title;
        obj["ShortMessage"]     = shortMsg;
        obj["Message"]          = msg;
        obj["ReceiverId"]       = receiverId;

        //Shop item should be the server data
        if(item != null){
            // A null item stores EMPTY_NOTICE_REWARD instead, which GetGiftItem turns back into
            // null.
            obj["Item"]         = FileUtils.ConvertToJSON(item);
        }
        else{
            obj["Item"]         = EMPTY_NOTICE_REWARD;
        }

        obj["IsClaimed"] = false;

        return obj;
    }

    /// <summary>
    /// Unlike the other request types, no receiver or sender is set.
    /// </summary>
    public static ParseObject CreateNoticeRequest(string title, string shortMsg, string msg, ShopItem item, DateTime availableDate, int expiryDays = 7) {

        ParseObject obj        = new ParseObject("NoticeRequest");

        obj["Title"]            = title;
        obj["ShortMessage"]     = shortMsg;
        obj["Message"]          = msg;

        //Shop item should be the server data
        if(item != null){
            obj["Item"]         = FileUtils.ConvertToJSON(item);
        }
        else{
            obj["Item"]         = EMPTY_NOTICE_REWARD;
        }

        //Date
        obj["AvailableDate"]    = availableDate;
        // Expiry is availableDate plus expiryDays. For example, available on the 10th with the
        // default 7 expires on the 17th.
        obj["ExpiryDate"]       = availableDate.AddDays(expiryDays);

        return obj;
    }

   

    /// <summary>
    /// Sent from the current user to receiver, with the item serialized to JSON and the state
    /// starting at NEW.
    /// </summary>
    public static ParseObject CreateGiftRequest(ParseUser receiver, ShopItem item) {

        ParseObject obj       = new ParseObject("GiftRequest");
        obj["Receiver"]       = receiver;
        obj["Sender"]         = ParseUser.CurrentUser;
        obj["Item"]           = FileUtils.ConvertToJSON(item);
        obj["RequestState"]   = (int)REQUEST_STATE.NEW;

        return obj;
    }

    /// <summary>
    /// A deletion is recorded as a new FriendRequest in the DELETED state. The earlier request
    /// object is not touched here.
    /// </summary>
    public static ParseObject CreateDeleteFriendRequest(ParseUser receiver) {

        ParseObject obj       = new ParseObject("FriendRequest");
        obj["Receiver"]       = receiver;
        obj["Sender"]         = ParseUser.CurrentUser;

        obj["RequestState"]   = (int)REQUEST_STATE.DELETED;

        return obj;
    }

    public static ParseObject CreateNewFriendRequest(ParseUser receiver) {

        ParseObject obj       = new ParseObject("FriendRequest");
        obj["Receiver"]       = receiver;
        obj["Sender"]         = ParseUser.CurrentUser;

        obj["RequestState"]   = (int)REQUEST_STATE.NEW;

        return obj;
    }

    public static ParseObject CreateBannedUserRequest(string userId) {

        ParseObject obj       = new ParseObject("BannedUser");
        obj["UserId"]         = userId;

        return obj;
    }

    /// <summary>
    /// Stored as a double, which GetUserTotalPlayTime reads back with TryGetValue&lt;double&gt;.
    /// </summary>
    public static void SetUserTotalPlayTime(ParseUser user, double totalMins){
        user["TotalPlayTime"] = totalMins;
    }

    public static void SetRequestState(ParseObject obj, REQUEST_STATE state) {
        obj["RequestState"] = (int)state;
    }


    /// <summary>
    /// The field name comes from GetLoginKey. For example, FACEBOOK writes the id to FBID.
    /// </summary>
    public static void SetUserAccountLinkedId(ParseUser user, LOGIN_TYPE type, string id) {
        string key = GetLoginKey(type);
        user[key] = id;
    }


    /// <summary>
    /// These setters only change the user in memory. The getters below return 0 when a field is
    /// absent.
    /// </summary>
    public static void SetUserGold(ParseUser user, int gold) {
        user["Gold"] = gold;
    }

    public static void SetUserGem(ParseUser user, int gem) {
        user["Gem"] = gem;
    }

    public static void SetUserSpirit(ParseUser user, int spirit) {
        user["Spirit"] = spirit;
    }

    public static void SetUserStamina(ParseUser user, int stamina) {
        user["Stamina"] = stamina;
    }

    public static void SetUserLevel(ParseUser user, int level) {
        user["PlayerLevel"] = level;
    }

    public static void SetUserVIPLevel(ParseUser user, int vipLevel) {
        user["VIPLevel"] = vipLevel;
    }

    public static void SetUserBoltSpark(ParseUser user, int boltSpark) {
        user["BoltSpark"] = boltSpark;
    }

    public static void SetUserGuildCoin(ParseUser user, int guildCoin) {
        user["GuildCoin"] = guildCoin;
    }

    public static int GetUserTotalMonsterKills(ParseUser user){
        return GetUserTotalSessionValue(user, "total_monster_kill");
    }

    public static int GetUserTopMeleeDamage(ParseUser user){
        return GetUserTotalSessionValue(user, "top_melee_damage");
    }

    public static int GetUserTotalCoinCollected(ParseUser user){
        return GetUserTotalSessionValue(user, "total_coin_collected");
    }

    public static int GetUserTotalAlienHatched(ParseUser user){
        return GetUserTotalSessionValue(user, "total_alien_hatch");
    }

    /// <summary>
    /// Reads one counter from TotalSessionDict and returns 0 when the key is absent.
    /// Convert.ToInt32 accepts any numeric type stored there.
    /// </summary>
    public static int GetUserTotalSessionValue(ParseUser user, string key){
        Dictionary<string, object> aggregateDict = GetUserTotalSessionDict(user);

        object current = null;
        if(aggregateDict.TryGetValue(key, out current)){
            return Convert.ToInt32(current);
        }

        return 0;
    }

    public static Dictionary<string, object> GetUserTotalSessionDict(ParseUser user){
        // The as-cast yields null when the field holds anything other than a Dictionary<string,
        // object>.
        return user["TotalSessionDict"] as Dictionary<string, object>; 
    }

    /// <summary>
    /// Each numeric getter of this shape returns 0 when the field is missing or cannot be read as
    /// an int.
    /// </summary>
    public static int GetUserGuildCoins(ParseUser user) {
        int total = 0;

        bool result = user.TryGetValue<int>("GuildCoin", out total);
        if (!result) {
            total = 0;
        }

        return total;
    }

    public static int GetUserGold(ParseUser user) {
        int total = 0;

        bool result = user.TryGetValue<int>("Gold", out total);
        if (!result) {
            total = 0;
        }

        return total;
    }

    public static int GetUserGem(ParseUser user) {
        int total = 0;

        bool result = user.TryGetValue<int>("Gem", out total);
        if (!result) {
            total = 0;
        }

        return total;
    }

    public static int GetUserSpirit(ParseUser user) {
        int total = 0;

        bool result = user.TryGetValue<int>("Spirit", out total);
        if (!result) {
            total = 0;
        }

        return total;
    }

    public static int GetUserStamina(ParseUser user) {
        int total = 0;

        bool result = user.TryGetValue<int>("Stamina", out total);
        if (!result) {
            total = 0;
        }

        return total;
    }

    public static int GetUserVIPLevel(ParseUser user) {
        int total = 0;

        bool result = user.TryGetValue<int>("VIPLevel", out total);
        if (!result) {
            total = 0;
        }

        return total;
    }

    public static int GetUserBoltSpark(ParseUser user) {
        int total = 0;

        bool result = user.TryGetValue<int>("BoltSpark", out total);
        if (!result) {
            total = 0;
        }

        return total;
    }

    public static int GetUserLevel(ParseUser user) {
        int level = 0;

        bool result = user.TryGetValue<int>("PlayerLevel", out level);
        if (!result) {
            level = 0;
        }

        return level;
    }

    public static string GetUserName(ParseUser user) {

        string name = string.Empty;
        bool result = user.TryGetValue<string>("PlayerName", out name);

        if (result) {
            return name;
        } else {
            return string.Empty;
        }
    }

    public static string GetUserVersion(ParseUser user) {

        string version = string.Empty;
        bool result = user.TryGetValue<string>("UserVersion", out version);
        
        if (!result) {
            // A user with no UserVersion field is treated as having this fixed version.
            version = "2.4.0";
        } 

        return version;
    }

    public static bool GetUserVIPExpiryDate(ParseUser user, out DateTime expiry) {

        // Returns whether the field could be read as a DateTime. Callers need to check the result
        // before using expiry.
        bool result = user.TryGetValue<DateTime>("VIPExpiryDate", out expiry);

        return result;
    }

    /// <summary>
    /// Missing DNA yields three zeros, matching the three default values seeded at creation.
    /// </summary>
    public static int[] GetUserDNA(ParseUser user) {

        string dataS = string.Empty;
        bool result = user.TryGetValue<string>("DNA", out dataS);

        if (result) {
            return ConvertToIntArray(dataS);
        } else {
            return new int[3];
        }
    }

    public static int[] GetUserSmallSparks(ParseUser user) {

        string dataS = string.Empty;
        bool result = user.TryGetValue<string>("SmallSparks", out dataS);

        if (result) {
            return ConvertToIntArray(dataS);
        } else {
            return new int[5];
        }
    }

    public static int[] GetUserBigSparks(ParseUser user) {

        string dataS = string.Empty;
        bool result = user.TryGetValue<string>("BigSparks", out dataS);

        if (result) {
            return ConvertToIntArray(dataS);
        } else {
            return new int[5];
        }
    }

    public static int[] GetUserSupremeSparks(ParseUser user) {

        string dataS = string.Empty;
        bool result = user.TryGetValue<string>("SupremeSparks", out dataS);

        if (result) {
            return ConvertToIntArray(dataS);
        } else {
            return new int[7];
        }
    }


    public static string GetUserEquippedAlien(ParseUser user) {

        string name = string.Empty;
        bool result = user.TryGetValue<string>("EquippedAlien", out name);

        if (result) {
            return name;
        } else {
            // Falls back to a fixed alien name. GetUserAlienLevelInfo then looks that name up in
            // AliensLevel.
            return "Strike";
        }
    }

    
    //FB, GC
    public static string GetUserLoginID(ParseUser user, LOGIN_TYPE login) {
        string key = GetLoginKey(login);
        string id = null;

        bool result = user.TryGetValue<string>(key, out id);

        // Returns null rather than an empty string when the user has no id for this login.
        if (!result) {
            id = null;
        }

        return id;
    }


    public static int GetUserAlienLevel(ParseUser user) {
        int[] info = GetUserAlienLevelInfo(user);
        // Index 0 of the info array holds the level, and index 1 holds the stars.
        return info[0];
    }

    public static int GetUserAlienStar(ParseUser user) {
        int[] info = GetUserAlienLevelInfo(user);
        return info[1];
    }

    public static int[] GetUserAlienLevelInfo(ParseUser user) {
        string name = GetUserEquippedAlien(user);
        return GetUserAlienLevelInfo(user, name);
    }

    /// <summary>
    /// Returns [level, stars] for the named alien. If the name is not in AliensLevel, both stay 0
    /// and a log line is written. The star dictionary is read by indexer only after the level
    /// dictionary has the name.
    /// </summary>
    public static int[] GetUserAlienLevelInfo(ParseUser user, string name) {
        Dictionary<string, object> levelDict = GetUserAliensLevelDict(user);
        Dictionary<string, object> starDict = GetUserAliensStarDict(user);

        int[] info = new int[2];
        if (levelDict.ContainsKey(name)) {
            info[0] = Convert.ToInt32(levelDict[name]);
            info[1] = Convert.ToInt32(starDict[name]);
        } else {
            //Default level
            Debug.Log(name + " Alien not found!");
        }

        return info;
    }

    public static Dictionary<string, object> GetUserAliensStarDict(ParseUser user) {            
        // Get throws when the field is missing, unlike the TryGetValue-based getters above.
        return user.Get<Dictionary<string, object>>("AliensStar");
    }

    public static Dictionary<string, object> GetUserAliensLevelDict(ParseUser user) {            
        return user.Get<Dictionary<string, object>>("AliensLevel");
    }

    public static Dictionary<string, object> GetUserDataDict(ParseUser user) {            
        return user.Get<Dictionary<string, object>>("DataDict");
    }

    public static Dictionary<string, object> GetUserTutorialDict(ParseUser user) {
        return user.Get<Dictionary<string, object>>("TutorialDict");
    }

    public static bool GetIsUserNameCreated(ParseUser user) {

        bool b_created = false;

        // True only for a non-null user whose PlayerName exists and is not empty.
        if (user != null) {
            if (user.ContainsKey("PlayerName")) {
                if (GetUserName(user) != string.Empty) {
                    b_created = true;
                }
            }
        }

        return b_created;

    }

    public static List<object> GetUserInventoryDataList(ParseUser user) {
        return user.Get<List<object>>("CardInventory");
    }

    public static List<object> GetUserFriendIdList(ParseUser user) {
        return user.Get<List<object>>("FriendIds");
    }
        
    ///Stats
    public static double GetUserTotalPlayTime(ParseUser user) {

        double hours = 0;
        bool result = user.TryGetValue<double>("TotalPlayTime", out hours);

        if (result) {
            return hours;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Sums completed levels over all 7 × 3 zone and difficulty pairs. Pairs without a key, such as
    /// the extra ZONE_0 difficulties, add 0.
    /// </summary>
    public static int GetUserTotalLevelCompleted(ParseUser user) {
        int total = 0;

        for (int i = 0; i < 7; i++) {
            for (int j = 0; j < 3; j++) {

                ZONE_TYPE z = (ZONE_TYPE)i;
                ZONE_DIFFICULTY_TYPE d = (ZONE_DIFFICULTY_TYPE)j;

                total += GetUserTotalLevelCompleted(user, z, d);
            }
        }

        return total;
    }

    public static int GetUserTotalLevelCompleted(ParseUser user, ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type) {

        string key = GetLevelKey(zone, type);
        Dictionary<string, object> dict = ParseUtils.GetUserDataDict(user);

        int total = 0;

        if (dict.ContainsKey(key)) {

            // The stored status array is cast to List<object> and converted element by element to
            // ints.
            int[] data = CastToIntArray((List<object>)dict[key]);
            for (int i = 0; i < data.Length; i++) {

                LEVEL_STATUS ls = (LEVEL_STATUS)data[i];

                // Both COMPLETED and BEST_COMPLETED count. For example, [COMPLETED, NEW,
                // BEST_COMPLETED] adds 2.
                if (ls == LEVEL_STATUS.COMPLETED || ls == LEVEL_STATUS.BEST_COMPLETED) {
                    total++;
                }
            } 

        } else {
            total = 0;
        }

        return total;
    }

    public static bool GetUserIsAdsRemoved(ParseUser user){
        Dictionary<string, object> dict = ParseUtils.GetUserDataDict(user);

        // Indexer read, so a DataDict without ads_removed throws KeyNotFoundException.
        bool currentB = Convert.ToBoolean(dict["ads_removed"]);
        return currentB;
    }

    public static int GetUserPowerPageCount(ParseUser user){
        Dictionary<string, object> dict = ParseUtils.GetUserDataDict(user);

        int highestPage = Convert.ToInt32(dict["power_pages"]);
        return highestPage;
    }

    public static int GetUserInventoryCap(ParseUser user){
        Dictionary<string, object> dict = ParseUtils.GetUserDataDict(user);

        int currentInvenCap = Convert.ToInt32(dict["inventory_cap"]);
        return currentInvenCap;
    }

    public static bool GetUserIsUniqueIAPPurchased(ParseUser user, string bundleId){
        Dictionary<string, object> dict = ParseUtils.GetUserDataDict(user);

        // Each unique purchase is a flag in DataDict under "iap_" plus the bundle id. An absent
        // key means not purchased.
        string key = "iap_" + bundleId;


        if (dict.ContainsKey(key)) {
            return Convert.ToBoolean(dict[key]);
        }

        return false;
    }

    public static string GetNoticeTitle(ParseObject obj) {

        string title = string.Empty;
        bool result = obj.TryGetValue<string>("Title", out title);

        if (result) {
            return title;
        } else {
            // When the field is missing, this and the two message getters below return their own
            // field name as placeholder text.
            return "Title";
        }
    }

    public static string GetNoticeMessage(ParseObject obj) {

        string message = string.Empty;
        bool result = obj.TryGetValue<string>("Message", out message);

        if (result) {
            return message;
        } else {
            return "Message";
        }
    }

    public static string GetNoticeShortMessage(ParseObject obj) {

        string message = string.Empty;
        bool result = obj.TryGetValue<string>("ShortMessage", out message);

        if (result) {
            return message;
        } else {
            return "ShortMessage";
        }
    }

    public static ParseUser GetSender(ParseObject obj) {

        ParseUser sender = null;
        bool result = obj.TryGetValue<ParseUser>("Sender", out sender);

        if (result) {
            return sender;
        } else {
            return null;
        }
    }

    public static ParseUser GetReceiver(ParseObject obj) {

        ParseUser receiver = null;
        bool result = obj.TryGetValue<ParseUser>("Receiver", out receiver);

        if (result) {
            return receiver;
        } else {
            return null;
        }
    }

    public static REQUEST_STATE GetRequestState(ParseObject obj) {

        int state = 0;
        bool result = obj.TryGetValue<int>("RequestState", out state);

        if (result) {
            return (REQUEST_STATE)state;
        } else {
            // A missing or non-int RequestState is read as CLOSED.
            return REQUEST_STATE.CLOSED;
        }
    }

    /// <summary>
    /// Has three outcomes: a parsed ShopItem, null when Item holds EMPTY_NOTICE_REWARD, or a new
    /// default ShopItem when Item is missing.
    /// </summary>
    public static ShopItem GetGiftItem(ParseObject obj) {

        string data = string.Empty;
        bool result = obj.TryGetValue<string>("Item", out data);

        if (result) {
            if(data != ParseUtils.EMPTY_NOTICE_REWARD){
                return FileUtils.ParseDataFromJSON<ShopItem>(data);
            }
            else{
                return null;
            }
        } else {
            ShopItem item = new ShopItem();
            return item;
        }
    }


   
    public static string GetLevelKey(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type) {
        return GetLevelKey((int)zone, (int)type);
    }

    /// <summary>
    /// Shifts the zone down by one before building the key. For example, zone 3 with type 1 gives
    /// "lvl_21".
    /// </summary>
    public static string GetOldLevelKey(int zone, int type){
        return GetLevelKey(zone - 1, type);
    }

    public static string GetLevelKey(int zone, int type) {
        return "lvl_" + zone.ToString() + type.ToString();
    }

    public static string GetBuyCardPackKey(string packId){
        return "buy_card_" + packId;
    }

    /// <summary>
    /// Returns the id unchanged, as GetDescryptedUserId does, so the two stay inverse of each
    /// other.
    /// </summary>
    public static string GetEncryptedUserId(string id) {
        return id;
    }

    public static string GetDescryptedUserId(string id) {
        return id;
    }

    /// <summary>
    /// Get the user status
    /// </summary>
    /// <param name="statusKey">
    /// Status.
    /// safe -> Normal
    /// ban -> Banned
    /// cheat -> Cheated
    /// </param>
    public static USER_STATUS GetUserStatus(string statusKey) {

        // Null and unknown keys both map to NORMAL, and an unknown key also logs a warning.
        if (statusKey == null) {
            return USER_STATUS.NORMAL;
        }

        switch (statusKey) {
            case "safe":
                return USER_STATUS.NORMAL;
            case "ban":
                return USER_STATUS.BANNED;
            case "cheat":
                return USER_STATUS.CHEATED;
            default:
                Debug.LogWarning(statusKey + " user status not found!");
                return USER_STATUS.NORMAL;
        }    
    }

    public static LOGIN_TYPE GetGameServiceType() {
        // Always reports Google Play as the game service.
        return LOGIN_TYPE.GOOGLE_PLAY;
    }



    /// <summary>
    /// Maps each login type to the user field that holds its linked id. Any other type gives null.
    /// </summary>
    public static string GetLoginKey(LOGIN_TYPE type) {

        switch (type) {
            case LOGIN_TYPE.FACEBOOK:
                return "FBID";
            case LOGIN_TYPE.GAME_CENTER:
                return "GCID";
            case LOGIN_TYPE.GOOGLE_PLAY:
                return "GPID";
            default:
                return null;
        }

    }

    /// <summary>
    /// Returns the first inner exception if it is a ParseException. Returns null when exception is
    /// null, when there are no inner exceptions, or when the first one is another type.
    /// </summary>
    public static ParseException GetParseError(AggregateException exception) {

        if (exception != null) {
            if (exception.InnerExceptions != null && exception.InnerExceptions.Count > 0) {

                //Only the first exception is useful
                ParseException parseException = exception.InnerExceptions[0] as ParseException;
                return parseException;
            } else {
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Copies every entry into a new, unsaved object of className.
    /// </summary>
    public static ParseObject ConvertToParseObject(Dictionary<string, object> dict, string className) {

        //Cast to parse object inorder to add to database
        ParseObject obj = new ParseObject(className);

        //Add to parse collection
        foreach (string key in dict.Keys) {
            obj.Add(key, dict[key]);
        }

        return obj;
    }

    /// <summary>
    /// Splits on separator and converts each piece. For example, "3,0,12" gives [3, 0, 12]. An
    /// empty or non-numeric piece makes Convert.ToInt32 throw FormatException.
    /// </summary>
    public static int[] ConvertToIntArray(string data, char separator = ',') {

        string[] arr = data.Split(separator);
        int[] convertedArr = new int[arr.Length];

        for (int i = 0; i < convertedArr.Length; i++) {
            convertedArr[i] = Convert.ToInt32(arr[i]);
        }

        return convertedArr;
    }

    //Comes from server
    public static bool[] CastToBoolArray(List<object> objList) {
        // Converts each value with Convert.ToBoolean, so a non-zero number becomes true.
        bool[] convertedArr = new bool[objList.Count];

        for (int i = 0; i < objList.Count; i++) {
            convertedArr[i] = Convert.ToBoolean(objList[i]);
        }

        return convertedArr;
    }

    public static int[] CastToIntArray(List<object> objList) {
        // Same conversion for ints. The result has the same length and order as the list.
        int[] convertedArr = new int[objList.Count];

        for (int i = 0; i < objList.Count; i++) {
            convertedArr[i] = Convert.ToInt32(objList[i]);
        }

        return convertedArr;
    }
}
