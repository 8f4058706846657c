/*
 * Sends game events to Unity Analytics as custom events, each with a name and a parameter
 * dictionary. Most senders pass one key and value through the short Send overload; the others
 * build their own dictionary. Events with no key go out with an empty dictionary. The id given to
 * SetUserId is passed straight to Unity Analytics.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

public class AnalyticManager : Singleton<AnalyticManager>
{
	/// <summary>
	/// The class holds no state, so there is nothing to reset.
	/// </summary>
	public override void Reset()
	{
	}

	public void SetUserId(string id)
	{
		Analytics.SetUserId(id);
	}

	private void Send(string eventName, string key = null, object value = null)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		// With no key, the value is ignored and the event has no parameters.
		if (key != null)
		{
			data.Add(key, value);
		}
		Send(eventName, data);
	}

	private void Send(string eventName, Dictionary<string, object> data)
	{
		Analytics.CustomEvent(eventName, data);
	}

	public void SendAlienLevel(string alienId, int level)
	{
		Send("alien_level", new Dictionary<string, object> { { "alien", alienId }, { "level", level } });
	}

	public void SendAlienRank(string alienId, int rank)
	{
		Send("alien_rank", new Dictionary<string, object> { { "alien", alienId }, { "rank", rank } });
	}

	public void SendAlienUse(string alienId)
	{
		Send("alien_use", "alien", alienId);
	}

	public void SendCardPackPurchased(string packId)
	{
		Send("card_pack_purchased", "pack", packId);
	}

	public void SendFirstTimeCardPackPurchased(string packId)
	{
		Send("card_pack_first_purchase", "pack", packId);
	}

	public void SendColorMapRefresh()
	{
		Send("color_map_refresh");
	}

	public void SendDailyQuestCompleted(string id)
	{
		Send("daily_quest_completed", "id", id);
	}

	public void SendFriendAchievementCompleted(string id)
	{
		Send("friend_achievement_completed", "id", id);
	}

	public void SendEquippedPowerTypeUse(int[] counts)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		// There is one parameter per slot, named by index. Counts {3, 0, 5} give slot_0 = 3,
		// slot_1 = 0 and slot_2 = 5, and an empty array sends the event with no parameters.
		for (int i = 0; i < counts.Length; i++)
		{
			data.Add("slot_" + i, counts[i]);
		}
		Send("equipped_power_use", data);
	}

	public void SendGuildChestLevel(int level)
	{
		Send("guild_chest_level", "level", level);
	}

	public void SendGuildDeckRefresh()
	{
		Send("guild_deck_refresh");
	}

	public void SendGuildDeckUse()
	{
		Send("guild_deck_use");
	}

	public void SendGuildTierLevelUp(int tier)
	{
		Send("guild_tier_level_up", "tier", tier);
	}

	public void SendImbueType(SUPREME_SPARK_TYPE type)
	{
		// Enum values are sent by name, not by number.
		Send("imbue_type", "type", type.ToString());
	}

	public void SendInventoryExpand()
	{
		Send("inventory_expand");
	}

	public void SendPowerPageUnlocked(int pageCount)
	{
		Send("power_page_unlocked", "pages", pageCount);
	}

	public void SendLevelProgression(bool completed)
	{
		// The flag is sent as a boolean, so completed and failed levels share one event name.
		Send("level_progression", "completed", completed);
	}

	public void SendSpeedBonusProgression(bool achieved)
	{
		Send("speed_bonus_progression", "achieved", achieved);
	}

	public void SendPlayerLevel(int level)
	{
		Send("player_level", "level", level);
	}

	public void SendPowerCardOwned(int powerIndex)
	{
		Send("power_card_owned", "power", powerIndex);
	}

	public void SendSpiritReceived(int count)
	{
		Send("spirit_received", "count", count);
	}

	public void SendTotalPowerUsed(int count)
	{
		Send("total_power_used", "count", count);
	}

	public void SendTotalRevive(int count)
	{
		Send("total_revive", "count", count);
	}

	public void SendUpgradeCardWithBolt(int level)
	{
		Send("upgrade_card_bolt", "level", level);
	}

	public void SendPurchaseGem(ShopCurrencyData data, POPUP_TYPE from, string receipt)
	{
		// Purchase events carry the item identifier, the name of the popup the purchase came from,
		// and the receipt text.
		Send("purchase_gem", new Dictionary<string, object> { { "item", data.m_identifier }, { "from", from.ToString() }, { "receipt", receipt } });
	}

	public void SendPurchaseBundle(ShopBundleData data, POPUP_TYPE from, string receipt)
	{
		Send("purchase_bundle", new Dictionary<string, object> { { "item", data.m_identifier }, { "from", from.ToString() }, { "receipt", receipt } });
	}

	public void SendPurchaseGold(int amount, POPUP_TYPE from, string identifier)
	{
		// Gold purchases carry an amount in place of a receipt.
		Send("purchase_gold", new Dictionary<string, object> { { "item", identifier }, { "amount", amount }, { "from", from.ToString() } });
	}
}
