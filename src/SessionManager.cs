/*
 * Keeps player statistics as integer counters in two dictionaries held by ParseManager: an
 * all-time one and a daily one. Nearly every write goes through SetTotalSessionValue, which adds
 * to or overwrites the value in both dictionaries, or through SetTopSessionValue, which keeps the
 * larger value in each dictionary separately. The getters read either dictionary depending on a
 * daily flag, and a missing key reads as 0. UpdateFromGameSession copies end-of-play figures from
 * GameSession and UserPlayer into these setters, while the Add methods record single events as +1.
 * CreateSessionDict builds the zero-filled starting key set, and several keys carry numeric
 * suffixes built by string concatenation.
 */
using System.Collections.Generic;

public class SessionManager : Singleton<SessionManager> {

	//Keys
	private const string TotalCombo = "total_combo";
	private const string TopCombo = "top_combo";
	private const string TotalComboCount = "total_combo_count";

	private const string TotalAlienHatch = "total_alien_hatch";
	private const string TotalAlienType = "total_alien_type";
	private const string TopAlienStar = "top_alien_star";
	private const string TopAlienLevel = "top_alien_level";
	private const string TotalAlienUpgrade = "total_alien_upgrade";

	private const string TopCardImbueLevel = "top_card_imbue_level";
	private const string TotalCardImbue = "total_card_imbue";
	private const string TopCardUpgradeLevel = "top_card_upgrade_level";
	private const string TotalCardUpgrade = "total_card_upgrade";
	private const string TotalCardDisenchant = "total_card_disenchant";

	private const string TotalMonsterKill = "total_monster_kill";
	/// <summary>
	/// Prefix for per-monster-type kill keys: a type index is appended, so index 2 gives
	/// "monster_kill_2". CreateSessionDict seeds suffixes 0 to 3.
	/// </summary>
	private const string MonsterKill = "monster_kill_";
	private const string TopMeleeDamage = "top_melee_damage";

	private const string TopCoinCollected = "top_coin_collected";
	private const string TotalCoinCollected = "total_coin_collected";

	private const string TopPowerUse = "top_power_use";
	private const string TotalPowerUse = "total_power_use";

	private const string TotalSpiritSent = "total_spirit_sent";
	private const string TotalSpiritReceived = "total_spirit_received";

	private const string TotalAllTilesDestroyed = "all_tile";
	private const string TopAllTilesDestroyed = "top_all_tile";
	/// <summary>
	/// Both tile prefixes get a tile index appended (0 to 21 are seeded). For example, TotalTile +
	/// 5 gives "total_tile_5".
	/// </summary>
	private const string TopTile = "top_tile_";
	private const string TotalTile = "total_tile_";

	private const string TopGameTurn = "top_game_turn";
	private const string EndManaDepleted = "end_mana_depleted";

	private const string TotalDailyEvent = "total_daily_event";
	private const string TotalDailyMission = "total_daily_mission";

	private const string TotalFriends = "total_friends";
	private const string TotalInventoryUpgrade = "total_inv_upgrade";

	/// <summary>
	/// Prefix for completed-level keys; GetLevelSessionKey appends the zone number and then the
	/// difficulty number.
	/// </summary>
	private const string TotalLevelComplete = "total_level_";
	private const string TotalLevelLost = "total_level_lost";

	private const string TotalSpeedRewards = "total_speed_rewards";

	public SessionManager() {
	}

	public override void Reset ()
	{
	}

	/// <summary>
	/// Static, so a zero-filled dictionary can be built without an instance. Dictionary.Add throws
	/// on a repeated key, so every key added here must stay distinct. Per-power keys
	/// ("total_power_N_use") are not seeded; they appear the first time SetTotalSessionValue writes
	/// them.
	/// </summary>
	public static Dictionary<string, int> CreateSessionDict() { 
		var session = new Dictionary<string, int>(); 
		session.Add(TopCombo, 0);
		session.Add(TotalCombo, 0);
		session.Add(TotalComboCount, 0);

		session.Add(TopAlienStar, 0);
		session.Add(TotalAlienHatch, 0); 
		session.Add(TotalAlienType, 0); 
		session.Add(TopAlienLevel, 0); 
		session.Add(TotalAlienUpgrade, 0); 

		session.Add(TopCardImbueLevel, 0);
		session.Add(TotalCardImbue, 0); 
		session.Add(TopCardUpgradeLevel, 0); 
		session.Add(TotalCardUpgrade, 0); 
		session.Add(TotalCardDisenchant, 0); 

		session.Add(TotalMonsterKill, 0); 
		// Four per-type kill counters, matching the indexes SetMonsterKills writes when it
		// receives four entries.
		for (int i = 0; i < 4; i++) {
			session.Add(MonsterKill + i, 0);
		}

		session.Add(TopMeleeDamage, 0);

		session.Add(TopCoinCollected, 0);
		session.Add(TotalCoinCollected, 0);

		session.Add(TopPowerUse, 0);
		session.Add(TotalPowerUse, 0);

		session.Add(TotalSpiritSent, 0);
		session.Add(TotalSpiritReceived, 0);

		session.Add(TotalAllTilesDestroyed, 0);
		session.Add(TopAllTilesDestroyed, 0);
		// 22 tile types, each with a top key and a total key, giving 44 keys in all.
		for (int i = 0; i < 22; i++) {
			session.Add(TopTile + i, 0);
			session.Add(TotalTile + i, 0);
		}

		session.Add(TopGameTurn, 0);
		session.Add(EndManaDepleted, 0);

		session.Add(TotalDailyEvent, 0);
		session.Add(TotalDailyMission, 0);

		session.Add(TotalFriends, 0);
		session.Add(TotalInventoryUpgrade, 0);

		for (int i = 0; i < 7; i++) {
			for (int j = 0; j < 3; j++) {
				// The left operand is a string, so both ints are concatenated rather than summed.
				// For example, i = 0 and j = 2 give "total_level_02". This is the same form
				// GetLevelSessionKey produces: 7 zones × 3 difficulties = 21 keys.
				session.Add(TotalLevelComplete + i + j, 0);
			}
		}

		session.Add(TotalLevelLost, 0);

		session.Add(TotalSpeedRewards, 0);

		return session;
	}

	/// <summary>
	/// This grabs all session values from the multiple places they are originally located, consolidates them
	/// and sets them.
	/// </summary>
	public void UpdateFromGameSession() {

		//Combos
		SetTotalCombo(Singleton<GameSession>.Instance.GetTotalCombo());
		// Totals are accumulated with each call, while tops keep only the best value.
		SetTopCombo(Singleton<GameSession>.Instance.GetTopCombo());
		SetTotalComboCount(Singleton<GameSession>.Instance.GetTotalComboCount());

		//Coins
		SetTotalCoinCollected(Singleton<GameSession>.Instance.GetGold());
		// The same gold figure feeds both stats: the total adds it to the running sum, and the top
		// keeps it only if it beats the stored best.
		SetTopCoinCollected(Singleton<GameSession>.Instance.GetGold());

		//GameplayTurn
		SetTopGameTurnSpent(Singleton<GameSession>.Instance.GetTotalGameTurnSpent());

		//Monster kills
		SetMonsterKills(Singleton<GameSession>.Instance.GetMonsterKills());

		//PowerUse
		SetTopPowerUse(Singleton<GameSession>.Instance.GetTotalPowerUseCount());
		// One overall power-use count serves as both the per-run best and an amount added to the
		// running total.
		SetTotalPowerUse(Singleton<GameSession>.Instance.GetTotalPowerUseCount());

		// Slot i of powerUseCounts lines up with EquippedPowers[i]; the indexing assumes
		// EquippedPowers is at least as long. Empty slots and zero counts are skipped, so no
		// per-power key is written for them. The key uses the power's own m_powerIndex, not the
		// slot number.
		int[] powerUseCounts = Singleton<GameSession>.Instance.GetPowerUseCounts();
		for (int i = 0; i < powerUseCounts.Length; i++) {
			if (Singleton<UserPlayer>.Instance.EquippedPowers[i] != null) {
				if (powerUseCounts[i] > 0) {
					SetTotalPowerUse((int)Singleton<UserPlayer>.Instance.EquippedPowers[i].m_powerIndex, powerUseCounts[i]);
				}
			}
		}

		//Tiles destroyed
		SetTopTilesDestroyed(Singleton<GameSession>.Instance.GetTopTravelledTiles());
		// Array position i becomes the tile-key suffix, so the arrays' order must match the seeded
		// tile indexes.
		SetTotalTilesDestroyed(Singleton<GameSession>.Instance.GetTotalTravelledTiles());
		SetTopAllTilesDestroyed(Singleton<GameSession>.Instance.GetTopTotalTilesDestroyed());
		SetTotalAllTilesDestroyed(Singleton<GameSession>.Instance.GetTotalTilesDestroyed());

		//Post Level
		SetIsManaDepleted(Singleton<GameSession>.Instance.GetIsManaDepleted());
		SetTopMeleeDamage(Singleton<GameSession>.Instance.GetTopMeleeDamage());
		// One speed reward is counted per update, and only when the bonus status is AVAILABLE.
		if (Singleton<GameSession>.Instance.GetBonusStatus() == BONUS_REWARD_STATUS.AVAILABLE) {
			AddTotalSpeedRewards();
		}
		UnityEngine.Debug.Log("Updated Session Manager");
	}

	#region Utility Functions
	/// <summary>
	/// With relative = true the value is added to what is stored. For example, total 40, daily 5
	/// and value 3 give 43 and 8. With relative = false both are overwritten. A missing key reads
	/// as 0, so the first write creates it.
	/// </summary>
	private void SetTotalSessionValue(string key, int value, bool relative = true) {
		var totalSession = ParseManager.Instance.GetTotalSessionDict();
		if (relative) {
			var total = GetTotalSessionValue(key);
			totalSession[key] = value + total;
		} else {
			totalSession[key] = value;
		}

		// The daily dictionary is updated by the same rule, independently of the total.
		var dailySession = ParseManager.Instance.GetDailySessionDict();
		if (relative) {
			var daily = GetDailySessionValue(key);
			dailySession[key] = value + daily;
		} else { 
			dailySession[key] = value;
		}
		// The changed dictionaries are handed back to ParseManager after both are updated.
		ParseManager.Instance.SetTotalSessionDict(totalSession);
		ParseManager.Instance.SetDailySessionDict(dailySession);
	}

	/// <summary>
	/// Keeps the larger value, comparing against the total and the daily dictionary separately. For
	/// example, with total 12, daily 4 and value 7, total stays 12 and daily becomes 7. An equal or
	/// smaller value writes nothing, and a negative value never replaces a missing key, which reads
	/// as 0.
	/// </summary>
	private void SetTopSessionValue(string key, int value) {
		var totalValue = GetTotalSessionValue(key);
		if (totalValue < value) {
			//Update it
			var totalSession = ParseManager.Instance.GetTotalSessionDict();
			totalSession[key] = value;
			ParseManager.Instance.SetTotalSessionDict(totalSession);
		}

		var dailyValue = GetDailySessionValue(key);
		if (dailyValue < value) {
			//Update it
			var dailySession = ParseManager.Instance.GetDailySessionDict();
			dailySession[key] = value;
			ParseManager.Instance.SetDailySessionDict(dailySession);
		}
	}

	/// <summary>
	/// An absent key returns 0. Convert.ToInt32 accepts any boxed numeric type, so stored values
	/// need not be int.
	/// </summary>
	private int GetTotalSessionValue(string key) {

		var totalSession = ParseManager.Instance.GetTotalSessionDict();
		object value;
		if (totalSession.TryGetValue(key, out value)) {
			return System.Convert.ToInt32(value);
		}
		return 0;
	}

	/// <summary>
	/// Same lookup as GetTotalSessionValue, but on the daily dictionary.
	/// </summary>
	private int GetDailySessionValue(string key) {
		var dailySession = ParseManager.Instance.GetDailySessionDict();
		object value;
		if (dailySession.TryGetValue(key, out value)) {
			return System.Convert.ToInt32(value);
		}
		return 0;
	}
	#endregion

	#region Combo
	private void SetTotalCombo(int value) {
		SetTotalSessionValue(TotalCombo, value);
	}

	private void SetTopCombo(int value) {
		SetTopSessionValue(TopCombo, value);
	}

	private void SetTotalComboCount(int value) {
		SetTotalSessionValue(TotalComboCount, value);
	}

	/// <summary>
	/// As with every getter below, the daily flag selects which dictionary is read, not what is
	/// computed.
	/// </summary>
	public int GetTotalCombo(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalCombo);
		} else {
			return GetTotalSessionValue (TotalCombo);
		}
	}

	public int GetTopCombo(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopCombo);
		} else {
			return GetTotalSessionValue (TopCombo);
		}
	}

	public int GetTotalComboCount(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalComboCount);
		} else {
			return GetTotalSessionValue (TotalComboCount);
		}
	}
	#endregion

	#region Coins
	public void SetTopCoinCollected(int value) {
		SetTopSessionValue(TopCoinCollected, value);
	}

	public void SetTotalCoinCollected(int value) {
		SetTotalSessionValue(TotalCoinCollected, value);
	}

	public int GetTopCoinCollected(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopCoinCollected);
		} else {
			return GetTotalSessionValue (TopCoinCollected);
		}
	}

	public int GetTotalCoinCollected(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalCoinCollected);
		} else {
			return GetTotalSessionValue (TotalCoinCollected);
		}
	}

	#endregion

	#region AlienHatching
	/// <summary>
	/// Each Add method records one event by adding 1 to both the total and the daily counter.
	/// </summary>
	public void AddNewAlienType() {
		SetTotalSessionValue (TotalAlienType, 1);
	}

	public void AddAlienHatch() {
		SetTotalSessionValue(TotalAlienHatch, 1);
	}

	public void SetTopAlienStar(int value) {
		SetTopSessionValue(TopAlienStar, value);
	}

	public int GetNewAlienType(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalAlienType);
		} else {
			return GetTotalSessionValue (TotalAlienType);
		}
	}

	public int GetAlienHatch(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalAlienHatch);
		} else {
			return GetTotalSessionValue (TotalAlienHatch);
		}
	}

	public int GetTopAlienStar(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopAlienStar);
		} else {
			return GetTotalSessionValue (TopAlienStar);
		}
	}

	/// <summary>
	/// Reads element 1 of the array ParseManager returns for the alien; GetAlienLevel reads element
	/// 0 of the same array.
	/// </summary>
	public int GetAlienStarLevel(string alienId) {
		int[] alienLevel = ParseManager.Instance.GetAlienLevelInfo (alienId);
		return alienLevel[1];
	}
	#endregion

    #region AlienLeveling
	public int GetAlienLevel(string alienId) {
		int[] alienLevel = ParseManager.Instance.GetAlienLevelInfo (alienId);
		return alienLevel[0];
	}

	/// <summary>
	/// Top semantics: the stored value only rises within each period.
	/// </summary>
	public void SetTopAlienLevel(int level) {
		SetTopSessionValue(TopAlienLevel, level);
	}

	public void AddAlienUpgrade() {
		SetTotalSessionValue (TotalAlienUpgrade, 1);
	}

	public int GetTopAlienLevel(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopAlienLevel);
		} else {
			return GetTotalSessionValue (TopAlienLevel);
		}
	}

	public int GetAlienUpgrade(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalAlienUpgrade);
		} else {
			return GetTotalSessionValue (TotalAlienUpgrade);
		}
	}
    #endregion

	#region CardImbue
	public void SetTopCardImbueLevel(int level) {
		SetTopSessionValue(TopCardImbueLevel, level);
	}

	public void AddCardImbue() {
		SetTotalSessionValue(TotalCardImbue, 1);
	}

	public int GetTopCardImbueLevel(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopCardImbueLevel);
		} else {
			return GetTotalSessionValue (TopCardImbueLevel);
		}
	}

	public int GetCardImbue(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalCardImbue);
		} else {
			return GetTotalSessionValue (TotalCardImbue);
		}
	}
	#endregion

    #region CardUpgrade
	/// <summary>
	/// The stored value is the given level plus one. For example, level 2 is stored as 3, and
	/// GetTopCardLevel returns that shifted number as is.
	/// </summary>
	public void SetTopCardLevel(int level) {
		int val = level + 1;
		SetTopSessionValue(TopCardUpgradeLevel, val);
	}

	public void AddCardUpgrade() {
		SetTotalSessionValue(TotalCardUpgrade, 1);
	}

	public int GetTopCardLevel(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopCardUpgradeLevel);
		} else {
			return GetTotalSessionValue (TopCardUpgradeLevel);
		}
	}

	public int GetCardUpgrade(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalCardUpgrade);
		} else {
			return GetTotalSessionValue (TotalCardUpgrade);
		}
	}

	public void AddCardDisenchant() {
		SetTotalSessionValue(TotalCardDisenchant, 1);
	}

	public int GetTotalCardDisenchant(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalCardDisenchant);
		} else {
			return GetTotalSessionValue (TotalCardDisenchant);
		}
	}
    #endregion

    #region MonsterKills
	/// <summary>
	/// Each entry is added to its own per-type key, and their sum is added to the overall kill
	/// total. For example, [2,0,1,3] adds 6 to total_monster_kill. Entries beyond index 3 create
	/// keys CreateSessionDict did not seed.
	/// </summary>
	public void SetMonsterKills(int[] monsterKills) {
		int total = 0;
		for (int i = 0; i < monsterKills.Length; i++) {
			total += monsterKills[i];
			SetTotalSessionValue(MonsterKill + i, monsterKills[i]);
		}
		SetTotalSessionValue(TotalMonsterKill, total);
	}

	/// <summary>
	/// The MONSTER_TYPE value, cast to int, is the key suffix, so enum values must match the array
	/// indexes used by SetMonsterKills.
	/// </summary>
	public int GetMonsterKills(MONSTER_TYPE type, bool daily) {
		if (daily) {
			return GetDailySessionValue (MonsterKill + (int)type);
		} else {
			return GetTotalSessionValue (MonsterKill + (int)type);
		}
	}

	public int GetTotalMonsterKills(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalMonsterKill);
		} else {
			return GetTotalSessionValue (TotalMonsterKill);
		}
	}

	public void SetTopMeleeDamage(int value) {
		SetTopSessionValue(TopMeleeDamage, value);
	}

	public int GetTopMeleeDamage(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopMeleeDamage);
		} else {
			return GetTotalSessionValue (TopMeleeDamage);
		}
	}

    #endregion

	#region ManaDepleted
	/// <summary>
	/// Stored through the top rule, so once 1 is recorded, a later false (0) cannot lower it. Each
	/// dictionary therefore holds 1 if mana was ever depleted in its period.
	/// </summary>
	public void SetIsManaDepleted(bool value) {
		if (value) {
			SetTopSessionValue (EndManaDepleted, 1);
		} else {
			SetTopSessionValue(EndManaDepleted, 0);
		}
	}

    public int GetIsManaDepleted(bool daily) {
		if (daily) {
			return GetDailySessionValue (EndManaDepleted);
		} else {
			return GetTotalSessionValue (EndManaDepleted);
		}
    }

	#endregion

    #region PowerUse
	public void SetTotalPowerUse(int value) {
		SetTotalSessionValue(TotalPowerUse, value);
	}

	public void SetTopPowerUse(int value) {
		SetTopSessionValue(TopPowerUse, value);
	}

	/// <summary>
	/// The key is built inline here and in GetTotalPowerUse(int, bool); both must produce the same
	/// "total_power_N_use" string.
	/// </summary>
	public void SetTotalPowerUse(int powerIndex, int count) {
		string powerIndexString = "total_power_" + powerIndex + "_use";
		SetTotalSessionValue(powerIndexString, count);
	}

	public int GetTotalPowerUse(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalPowerUse);
		} else {
			return GetTotalSessionValue (TotalPowerUse);
		}
	}

	public int GetTopPowerUse(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopPowerUse);
		} else {
			return GetTotalSessionValue (TopPowerUse);
		}
	}

	/// <summary>
	/// Returns 0 for a power never written, because its key is absent.
	/// </summary>
	public int GetTotalPowerUse(int powerIndex, bool daily) {
		string powerIndexString = "total_power_" + powerIndex + "_use";
		if (daily) {
			return GetDailySessionValue (powerIndexString);
		} else {
			return GetTotalSessionValue (powerIndexString);
		}
	}
    #endregion

	#region SpiritUse
	public void SetTotalSpiritSent(int value) {
		SetTotalSessionValue(TotalSpiritSent, value);
	}

	public void SetTotalSpiritReceived(int value) {
		SetTotalSessionValue(TotalSpiritReceived, value);
	}

	public int GetTotalSpiritSent(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalSpiritSent);
		} else {
			return GetTotalSessionValue (TotalSpiritSent);
		}
	}

	public int GetTotalSpiritReceived(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalSpiritReceived);
		} else {
			return GetTotalSessionValue (TotalSpiritReceived);
		}
	}
	#endregion

	#region PowerCards
	/// <summary>
	/// Counts current inventory cards straight from ParseManager, not from the session
	/// dictionaries.
	/// </summary>
	public int GetPowerCards() {
		return ParseManager.Instance.GetInventoryCardList().Count;
	}

	public int GetPowerCardsColor(POWER_CARD_COLOR color) {
		List<PowerCardData> inventory = ParseManager.Instance.GetInventoryCardList();
		int count = 0;
		for (int i = 0; i < inventory.Count; i++) {
			if (inventory[i].m_color == color) {
				count++;
			}
		}
		return count;
	}

	public int GetPowerCardsRarity(POWER_CARD_RARITY rarity) {
		List<PowerCardData> inventory = ParseManager.Instance.GetInventoryCardList();
		int count = 0;
		for (int i = 0; i < inventory.Count; i++) {
			if (inventory[i].m_rarity == rarity) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// colorArray marks which color values have been seen; casting m_color to an index assumes
	/// values 0 to 4. For example, colors 0, 0, 3 give 2. The loop stops once all 5 are found.
	/// </summary>
	public int GetPowerCardsDifferentColor() {
		List<PowerCardData> inventory = ParseManager.Instance.GetInventoryCardList();
		int[] colorArray = new int[5];
		int count = 0;
		for (int i = 0; i < inventory.Count; i++) {
			if (colorArray[(int)inventory[i].m_color] == 0) {
				colorArray[(int)inventory[i].m_color] ++;
				count ++;

				if (count == 5) {
					break;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Same distinct-count approach for rarity, with four slots and an early stop at 4.
	/// </summary>
	public int GetPowerCardsDifferentRarity() {
		List<PowerCardData> inventory = ParseManager.Instance.GetInventoryCardList();
		int[] rarityArray = new int[4];
		int count = 0;
		for (int i = 0; i < inventory.Count; i++) {
			if (rarityArray[(int)inventory[i].m_rarity] == 0) {
				rarityArray[(int)inventory[i].m_rarity] ++;
				count ++;

				if (count == 4) {
					break;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Each power in Global.PlayerPowerList counts once if either its card or its legend card has
	/// been found; the else-if keeps a power with both from counting twice.
	/// </summary>
	public int GetPowerCardsDifferentPower() {
		int count = 0;
		for (int i = 0; i < Global.PlayerPowerList.Count; i++) {
			int id = Global.PlayerPowerList[i].m_powerInfo.m_powerIndex;
			if (ParseManager.Instance.GetCardFound(id)) {
				count++;
			} else if (ParseManager.Instance.GetCardLegendFound(id)) {
				count++;
			}
		}
		return count;
	}
	#endregion

    #region TilesTravelled
	/// <summary>
	/// Position i of the array is added to the total for tile index i.
	/// </summary>
	public void SetTotalTilesDestroyed(int[] tiles) {
		for (int i = 0; i < tiles.Length; i++) {
			SetTotalSessionValue(TotalTile + i, tiles[i]);
		}
	}

	/// <summary>
	/// Position i of the array competes for the best value of tile index i.
	/// </summary>
	public void SetTopTilesDestroyed(int[] tiles) {
		for (int i = 0; i < tiles.Length; i++) {
			SetTopSessionValue(TopTile + i, tiles[i]);
		}
	}

	public void SetTopAllTilesDestroyed(int value) {
		SetTopSessionValue(TopAllTilesDestroyed, value);
	}

	public void SetTotalAllTilesDestroyed(int value) {
		SetTotalSessionValue(TotalAllTilesDestroyed, value);
	}

	/// <summary>
	/// The TILE_TYPE value, cast to int, picks the key suffix, so it must match the array positions
	/// written above.
	/// </summary>
	public int GetTotalTilesDestroyed(TILE_TYPE type, bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalTile + (int)type);
		} else {
			return GetTotalSessionValue (TotalTile + (int)type);
		}
	}

	public int GetTopTilesDestroyed(TILE_TYPE type, bool daily) {
		if (daily) {
			return GetDailySessionValue (TopTile + (int)type);
		} else {
			return GetTotalSessionValue (TopTile + (int)type);
		}
	}

	public int GetTopAllTilesDestroyed(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopAllTilesDestroyed);
		} else {
			return GetTotalSessionValue (TopAllTilesDestroyed);
		}
	}

	public int GetTotalAllTilesDestroyed(bool daily) {
		if (daily) {
			return GetDailySessionValue (TotalAllTilesDestroyed);
		} else {
			return GetTotalSessionValue (TotalAllTilesDestroyed);
		}
	}
	#endregion

    #region InventorySlots
	public void AddTotalInventorySlotUpgrade() {
		SetTotalSessionValue(TotalInventoryUpgrade, 1);
	}

	public int GetTotalInventorySlotUpgrade(bool daily) {
		if (daily) {
			return GetDailySessionValue(TotalInventoryUpgrade);
		} else {
			return GetTotalSessionValue(TotalInventoryUpgrade);
		}
	}

	/// <summary>
	/// Read directly from ParseManager rather than from the session counters.
	/// </summary>
	public int GetInventorySlot() {
		return ParseManager.Instance.GetInventoryCap();
	}
    #endregion

    #region GameTurn
	public void SetTopGameTurnSpent(int value) {
		SetTopSessionValue(TopGameTurn, value);
	}

	public int GetTopGameTurnSpent(bool daily) {
		if (daily) {
			return GetDailySessionValue (TopGameTurn);
		} else {
			return GetTotalSessionValue (TopGameTurn);
		}
	}
	#endregion

    #region ZoneLevel
	/// <summary>
	/// Adds one completion to the counter for this zone and difficulty pair.
	/// </summary>
	public void SetTotalLevelComplete(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type) {
		string key = GetLevelSessionKey(zone, type);
		SetTotalSessionValue(key, 1);
	}

	/// <summary>
	/// MAIN_WORLD sums NORMAL over zones 0 to 6, and PARALLEL_WORLD sums HARD and EXTREME.
	/// isAnyPlanet sums all three whatever the world. For example, with isAnyPlanet true and one
	/// completion at each of 21 keys, the result is 21.
	/// </summary>
	public int GetTotalLevelComplete(WORLD_TYPE world, bool isAnyPlanet, bool isDaily) {
		int total = 0;
		if (world == WORLD_TYPE.MAIN_WORLD || isAnyPlanet) {
			for (int j = 0; j < 7; j++) {
				total += GetTotalLevelComplete((ZONE_TYPE)j, ZONE_DIFFICULTY_TYPE.NORMAL, isDaily);
			}
		}
		if (world == WORLD_TYPE.PARALLEL_WORLD || isAnyPlanet) {
			for (int j = 0; j < 7; j++) {
				total += GetTotalLevelComplete((ZONE_TYPE)j, ZONE_DIFFICULTY_TYPE.HARD, isDaily);
				total += GetTotalLevelComplete((ZONE_TYPE)j, ZONE_DIFFICULTY_TYPE.EXTREME, isDaily);
			}
		}
		return total;
	}

	public int GetTotalLevelComplete(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type, bool isDaily) {
		string key = GetLevelSessionKey(zone, type);
		if (isDaily) {
			return GetDailySessionValue(key);
		} else {
			return GetTotalSessionValue(key);
		}
	}

	/// <summary>
	/// Checks the status of the entry at level - 1, so for level 5 it queries 4. Any status whose
	/// enum value is at or above COMPLETED counts as done.
	/// </summary>
	public bool GetIsLevelCompleted(int level, ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type) {
		int prev = (int)ParseManager.Instance.GetLevelStatus(zone, type, level-1);
		if (prev >= (int)LEVEL_STATUS.COMPLETED) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Zone and difficulty numbers are concatenated. For example, zone 3 with difficulty 1 gives
	/// "total_level_31".
	/// </summary>
	public static string GetLevelSessionKey(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type) {
		return TotalLevelComplete + (int)zone + (int)type;
	}

	/// <summary>
	/// Shifts the zone down by one before building the key, so zone 3 with difficulty 1 gives
	/// "total_level_21".
	/// </summary>
	public static string GetOldLevelSessionKey(ZONE_TYPE zone, ZONE_DIFFICULTY_TYPE type) {
		zone = zone - 1;
		return GetLevelSessionKey(zone, type);
	}
	#endregion

	#region LevelLost
	public void AddTotalLevelLost() {
		SetTotalSessionValue(TotalLevelLost, 1);
	}

	public int GetTotalLevelLost(bool daily) {
		if (daily) {
			return GetDailySessionValue(TotalLevelLost);
		} else {
			return GetTotalSessionValue(TotalLevelLost);
		}
	}
	#endregion

	#region Daily
	public void AddDailyEventCompleted() {
		SetTotalSessionValue(TotalDailyEvent, 1);
	}

	public int GetTotalDailyEventCompleted(bool daily) {
		if (daily) {
			return GetDailySessionValue(TotalDailyEvent);
		} else {
			return GetTotalSessionValue(TotalDailyEvent);
		}
	}

	public void AddTotalDailyMissionsCompleted() {
		SetTotalSessionValue(TotalDailyMission, 1);
	}

	/// <summary>
	/// Takes no daily flag and always reads the all-time value.
	/// </summary>
	public int GetTotalDailyMissionsCompleted() {
		return GetTotalSessionValue(TotalDailyMission);
	}
	#endregion

	#region Friend
	/// <summary>
	/// Despite its name, this setter uses the top rule: it keeps the highest friend count seen and
	/// never adds.
	/// </summary>
	public void SetTotalFriendCount(int value) {
		SetTopSessionValue(TotalFriends, value);
	}

	/// <summary>
	/// Reads the all-time value only.
	/// </summary>
	public int GetTotalFriendCount() {
		return GetTotalSessionValue(TotalFriends);
	}
	#endregion

	#region Bonus
	/// <summary>
	/// Called by UpdateFromGameSession when a speed bonus is available, adding 1 to both counters.
	/// </summary>
	public void AddTotalSpeedRewards() {
		SetTotalSessionValue(TotalSpeedRewards, 1);
	}

	public int GetTotalSpeedRewards(bool daily) {
		if (daily) {
			return GetDailySessionValue(TotalSpeedRewards);
		} else {
			return GetTotalSessionValue(TotalSpeedRewards);
		}
	}
	#endregion
}
