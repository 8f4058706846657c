/*
 * Defines the shop's serializable data: reward items (ShopItem and its colour-spark and power-card
 * subclasses), currency-priced offers, bundles with availability rules, and a collection that
 * holds and searches offers and bundles. An offer carries one item, a bundle carries item lists,
 * and the collection carries lists of both. Each ISerializable type writes its fields under string
 * keys in GetObjectData and reads the same keys in its (SerializationInfo, StreamingContext)
 * constructor, so keys and types must match on both sides. Bundle availability reads player
 * progress through ParseManager and can write to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

#region Shop Item

[Serializable]
public class ShopItem : ISerializable, IComparable<ShopItem>
{
	public SHOP_ITEM_TYPE ItemType;
	/// <summary>
	/// ObscuredInt converts implicitly to and from int, which is how the constructors and
	/// GetObjectData move the amount in and out.
	/// </summary>
	public ObscuredInt Value;
	/// <summary>
	/// TAG_RANDOM_TYPE (-1) and TAG_FIXED_TYPE (-2) are marker values, and any Tag of 0 or more
	/// counts as specific. For example, ShopNoticeData stores a spark's array index here.
	/// </summary>
	public int Tag;

	public static int TAG_RANDOM_TYPE = -1;
	public static int TAG_FIXED_TYPE = -2;

	/// <summary>
	/// Reads the keys GetObjectData writes: Value comes back as a plain int and is wrapped in
	/// ObscuredInt again, and the enums are read as ints and cast.
	/// </summary>
	public ShopItem(SerializationInfo info, StreamingContext context)
	{
		int value = (int)info.GetValue("Value", typeof(int));
		Value = (ObscuredInt)value;
		ItemType = (SHOP_ITEM_TYPE)info.GetValue("ItemType", typeof(int));
		Tag = (int)info.GetValue("Tag", typeof(int));
	}

	/// <summary>
	/// Tag defaults to TAG_RANDOM_TYPE here and in the two-argument form, and ItemType keeps the
	/// enum default until a caller sets it.
	/// </summary>
	public ShopItem()
	{
		Tag = TAG_RANDOM_TYPE;
	}

	public ShopItem(SHOP_ITEM_TYPE type, int value)
	{
		ItemType = type;
		Value = value;
		Tag = TAG_RANDOM_TYPE;
	}

	public ShopItem(SHOP_ITEM_TYPE type, int value, int tag)
	{
		ItemType = type;
		Value = value;
		Tag = tag;
	}

	public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		// Value is unwrapped first so the stream holds an ordinary int under "Value", which
		// matches the int cast on read.
		int value = Value;
		info.AddValue("Value", value, typeof(int));
		info.AddValue("ItemType", ItemType, typeof(int));
		info.AddValue("Tag", Tag, typeof(int));
	}

	/// <summary>
	/// isPlural becomes a count of 2 or 1, which is passed to UIUtils.GetGiftIconLabel together
	/// with Tag.
	/// </summary>
	public virtual string GetItemName(bool isPlural)
	{
		int num = 2;
		if (!isPlural)
		{
			num = 1;
		}
		return UIUtils.GetGiftIconLabel(ItemType, num, Tag);
	}

	public virtual string GetIconName()
	{
		return UIUtils.GetGiftIconName(ItemType, Tag);
	}

	public bool GetIsRandomType()
	{
		return Tag == ShopItem.TAG_RANDOM_TYPE;
	}

	public bool GetIsFixedType()
	{
		return Tag == ShopItem.TAG_FIXED_TYPE;
	}

	public bool GetIsSpecificType()
	{
		return Tag >= 0;
	}

	public override string ToString()
	{
		return string.Format("{0} ({1})", ItemType.ToString(), Value.ToString());
	}

	/// <summary>
	/// Rank used by SortByType. COLOR, SMALL and BIG sparks share 4, the DNA kinds share 7, and any
	/// unlisted type gets 10. Example: GEM (1) sorts before DNA_X (7), and STAMINA (10) sorts after
	/// POWER_CARD (8).
	/// </summary>
	public int GetItemSortingOrder()
	{
		switch (ItemType)
		{
			case SHOP_ITEM_TYPE.GOLD: return 0;
			case SHOP_ITEM_TYPE.GEM: return 1;
			case SHOP_ITEM_TYPE.SPIRIT: return 2;
			case SHOP_ITEM_TYPE.GUILD_COIN: return 3;
			case SHOP_ITEM_TYPE.COLOR_SPARK: return 4;
			case SHOP_ITEM_TYPE.SMALL_SPARK: return 4;
			case SHOP_ITEM_TYPE.BIG_SPARK: return 4;
			case SHOP_ITEM_TYPE.SUPREME_SPARK: return 5;
			case SHOP_ITEM_TYPE.BOLT_SPARK: return 6;
			case SHOP_ITEM_TYPE.DNA_SET: return 7;
			case SHOP_ITEM_TYPE.DNA_X: return 7;
			case SHOP_ITEM_TYPE.DNA_Y: return 7;
			case SHOP_ITEM_TYPE.DNA_Z: return 7;
			case SHOP_ITEM_TYPE.DNA_SINGLE: return 7;
			case SHOP_ITEM_TYPE.POWER_CARD: return 8;
		}
		return 10;
	}

	#region IComparable

	int IComparable<ShopItem>.CompareTo(ShopItem obj)
	{
		return 0;
	}

	/// <summary>
	/// Returns a new comparer on each call, which orders items ascending by GetItemSortingOrder.
	/// </summary>
	public static IComparer<ShopItem> SortByType()
	{
		return new SortByItemTypeHelper();
	}

	private class SortByItemTypeHelper : IComparer<ShopItem>
	{
		int IComparer<ShopItem>.Compare(ShopItem a, ShopItem b)
		{
			int scoreA = a.GetItemSortingOrder();
			int scoreB = b.GetItemSortingOrder();

			// Equal ranks return 0, so the order among tied items is left to the sorting algorithm
			// that uses this comparer.
			if (scoreA < scoreB)
			{
				return -1;
			}
			else if (scoreA > scoreB)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}

	#endregion

}

[Serializable]
public class ShopItemColorSpark : ShopItem
{
	public int MinBigSparkCount;
	public int MaxBigSparkCount;

	/// <summary>
	/// The base constructor reads the shared keys first, then this one reads the two extra counts.
	/// GetObjectData below writes the same pair, so a new field needs a key on both sides.
	/// </summary>
	public ShopItemColorSpark(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
		MinBigSparkCount = (int) info.GetValue("MinBigSparkCount", typeof(int));
		MaxBigSparkCount = (int) info.GetValue("MaxBigSparkCount", typeof(int));
	}

	public ShopItemColorSpark()
		: base()
	{
		// Only the parameterless constructor fixes ItemType here; Tag stays TAG_RANDOM_TYPE from
		// base().
		ItemType = SHOP_ITEM_TYPE.COLOR_SPARK;
	}

	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
		info.AddValue("MinBigSparkCount", MinBigSparkCount, typeof(int));
		info.AddValue("MaxBigSparkCount", MaxBigSparkCount, typeof(int));
	}

	public override string ToString()
	{
		return string.Format("{0} : MinBig: {1}, MaxBig: {2} ({3})", ItemType.ToString(), MinBigSparkCount.ToString(), MaxBigSparkCount.ToString(), Value.ToString());
	}
}

[Serializable]
public class ShopItemPowerCard : ShopItem
{
	public POWER_CARD_RARITY Rarity;
	public string CardPackId;
	public int CardPackIndex;
	public bool IsSingleRarity;

	// Power Card Specific
	public int PowerId;
	public CARD_STAT_TYPE m_firstStat;
	public int m_firstStatValue;

	public ShopItemPowerCard(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
		Rarity = (POWER_CARD_RARITY)info.GetValue("Rarity", typeof(int));
		CardPackId = (string)info.GetValue("CardPackId", typeof(string));
		CardPackIndex = (int)info.GetValue("CardPackIndex", typeof(int));
		IsSingleRarity = (bool)info.GetValue("IsSingleRarity", typeof(bool));
		PowerId = (int)info.GetValue("PowerId", typeof(int));
		m_firstStat = (CARD_STAT_TYPE)info.GetValue("m_firstStat", typeof(int));
		m_firstStatValue = (int)info.GetValue("m_firstStatValue", typeof(int));
	}

	/// <summary>
	/// Starts with PowerId at TAG_RANDOM_TYPE (-1), m_firstStat at TOTAL and m_firstStatValue at
	/// -1, with ItemType set to POWER_CARD.
	/// </summary>
	public ShopItemPowerCard()
		: base()
	{
		PowerId = ShopItem.TAG_RANDOM_TYPE;
		ItemType = SHOP_ITEM_TYPE.POWER_CARD;
		m_firstStat = CARD_STAT_TYPE.TOTAL;
		m_firstStatValue = -1;
	}

	/// <summary>
	/// Copies every field from card except Value, which is set to 1 whatever amount the source
	/// held. The implicit base() call sets Tag before it is overwritten from card.
	/// </summary>
	public ShopItemPowerCard(ShopItemPowerCard card)
	{
		Value = 1;
		PowerId = card.PowerId;
		ItemType = SHOP_ITEM_TYPE.POWER_CARD;
		m_firstStat = card.m_firstStat;
		m_firstStatValue = card.m_firstStatValue;
		Tag = card.Tag;
		Rarity = card.Rarity;
		IsSingleRarity = card.IsSingleRarity;
		CardPackId = card.CardPackId;
		CardPackIndex = card.CardPackIndex;
	}

	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
		info.AddValue("Rarity", Rarity, typeof(int));
		info.AddValue("CardPackId", CardPackId, typeof(string));
		info.AddValue("CardPackIndex", CardPackIndex, typeof(int));
		info.AddValue("IsSingleRarity", IsSingleRarity, typeof(bool));
		info.AddValue("PowerId", PowerId, typeof(int));
		info.AddValue("m_firstStat", m_firstStat, typeof(int));
		info.AddValue("m_firstStatValue", m_firstStatValue, typeof(int));
	}

	public override string ToString()
	{
		return string.Format("{0} : {1} ({2})", ItemType.ToString(), Rarity.ToString(), Value.ToString());
	}

	/// <summary>
	/// Builds the name one of three ways. A single rarity other than TOTAL gives the localized
	/// rarity plus the base name, with the colour in brackets when Tag is not TAG_RANDOM_TYPE.
	/// Rarity TOTAL gives just the base name. Anything else uses the localized "ui_" + CardPackId
	/// key. Example: IsSingleRarity true with Tag -1 gives "&lt;rarity&gt; &lt;base name&gt;" with
	/// no colour.
	/// </summary>
	public override string GetItemName(bool isPlural)
	{
		string color = string.Empty;
		if (Tag != ShopItem.TAG_RANDOM_TYPE)
		{
			// Here Tag is read as a POWER_CARD_COLOR value.
			POWER_CARD_COLOR type = (POWER_CARD_COLOR)Tag;
			color = PowerCardFactory.GetColorNameInText(type);
		}

		if (IsSingleRarity && Rarity != POWER_CARD_RARITY.TOTAL)
		{
			if (color == string.Empty) {
				return Language.Get(PowerCardFactory.GetPowerRarityKey(Rarity), "Common") + " " + base.GetItemName(isPlural);
			} else {
				return Language.Get(PowerCardFactory.GetPowerRarityKey(Rarity), "Common") + " " + base.GetItemName(isPlural) + " (" + color + ")";
			}
		}
		else if (Rarity == POWER_CARD_RARITY.TOTAL)
		{
			return base.GetItemName(isPlural);
		}
		else
		{
			return Language.Get("ui_" + CardPackId, "Common");
		}
	}

	public override string GetIconName()
	{
		// Only a single-rarity legendary uses icon variant 1; every other card, packs included,
		// uses 0. The variant goes in the argument where the base class passes Tag.
		if (IsSingleRarity && Rarity == POWER_CARD_RARITY.LEGENDARY)
		{
			return UIUtils.GetGiftIconName(ItemType, 1);
		}
		else
		{
			return  UIUtils.GetGiftIconName(ItemType, 0);
		}
	}
}

#endregion

[Serializable]
public class ShopCurrencyData : ISerializable
{
	public string m_identifier;
	public string m_iconName;
	public int m_extra;
	public SHOP_CURRENCY_TYPE m_currencyType;
	public ObscuredInt m_price;
	public ShopItem m_item;
	public SHOP_ITEM_STATUS m_status;

	public ShopCurrencyData(SerializationInfo info, StreamingContext context)
	{
		int price = (int)info.GetValue("m_price", typeof(int));
		m_price = (ObscuredInt) price;
		m_extra = (int)info.GetValue("m_extra", typeof(int));

		m_identifier = (string)info.GetValue("m_identifier", typeof(string));
		m_iconName = (string)info.GetValue("m_iconName", typeof(string));
		m_item = (ShopItem)info.GetValue("m_item", typeof(ShopItem));
		m_status = (SHOP_ITEM_STATUS)info.GetValue("m_status", typeof(int));
		m_currencyType = (SHOP_CURRENCY_TYPE)info.GetValue("m_currency", typeof(int));
	}

	/// <summary>
	/// Defaults are empty strings, price 0, a ShopItem with a random tag, status NONE and currency
	/// MONEY.
	/// </summary>
	public ShopCurrencyData()
	{
		m_identifier = string.Empty;
		m_iconName = string.Empty;
		m_extra = 0;
		m_price = 0;
		m_item = new ShopItem();
		m_status = SHOP_ITEM_STATUS.NONE;
		m_currencyType = SHOP_CURRENCY_TYPE.MONEY;
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		int price = m_price;
		info.AddValue("m_price", price, typeof(int));
		info.AddValue("m_extra", m_extra, typeof(int));
		info.AddValue("m_identifier", m_identifier, typeof(string));
		info.AddValue("m_iconName", m_iconName, typeof(string));
		info.AddValue("m_item", m_item, typeof(ShopItem));
		info.AddValue("m_status", m_status, typeof(int));
		// The currency type is stored under "m_currency", not under its field name, and the
		// constructor reads that same key.
		info.AddValue("m_currency", m_currencyType, typeof(int));
	}

	/// <summary>
	/// POPULAR and POPULAR_2 share one sprite. Statuses with no tag sprite, NONE included, return
	/// null, so callers need a null check.
	/// </summary>
	public static string GetShopItemStatusSpriteName(SHOP_ITEM_STATUS status)
	{
		switch (status)
		{
			case SHOP_ITEM_STATUS.BEST_DEAL: return "iap_tag_01";
			case SHOP_ITEM_STATUS.POPULAR: return "iap_tag_02";
			case SHOP_ITEM_STATUS.POPULAR_2: return "iap_tag_02";
			case SHOP_ITEM_STATUS.RECOMMENDED: return "iap_tag_03";
		}
		return null;
	}

}

/// <summary>
/// Unlike the classes above, this has no ISerializable, so [Serializable] lets the formatter save
/// every field. The empty constructor leaves the lists and strings null until they are filled in.
/// </summary>
[Serializable]
public class ShopBundleData
{
	public string m_title;
	public string m_bundleId;
	public string m_identifier;
	public string m_refIdentifier;
	public string m_iconName;
	public string m_customBundleDesc;
	public IAP_ITEM_TYPE m_iapType;
	public UNIQUE_ITEM_TYPE m_uniqueItemType;
	public bool m_isOneTimePurchase;
	public bool m_alwaysAvailable;
	public int m_maxPurchaseCount;
	public string m_unlockAfterTutorialKey;
	public int m_unlockedLevel;
	public ZONE_TYPE m_unlockedZone;
	public ZONE_DIFFICULTY_TYPE m_unlockedDifficulty;
	public int m_durationHours;
	public int m_refreshDays;
	public int m_subscriptionDays;
	public string m_eventId;
	public List<ShopItem> m_itemList;

	public ShopItem m_purchaseBonusItem;
	public List<ShopItem> m_specialBonusItemList;

	public ShopBundleData()
	{
	}

	/// <summary>
	/// An event bundle uses the key m_title + "_" + m_eventId. For example, title "bundle_a" with
	/// event "e1" looks up "bundle_a_e1".
	/// </summary>
	public string GetBundleTitle()
	{
		if (string.IsNullOrEmpty(m_eventId))
		{
			return Language.Get(m_title, "Shop");
		}
		else
		{
			string eventTitle = string.Format("{0}_{1}", m_title, m_eventId);
			return Language.Get(eventTitle, "Shop");
		}
	}

	/// <summary>
	/// Returns null, not an empty string, when no custom description key is set.
	/// </summary>
	public string GetBundleDescription()
	{
		if (string.IsNullOrEmpty(m_customBundleDesc))
		{
			return null;
		}
		else
		{
			return Language.Get(m_customBundleDesc, "Shop");
		}
	}

	public bool HasReferencePriceId()
	{
		return !string.IsNullOrEmpty(m_refIdentifier);
	}

	/// <summary>
	/// Bundles marked always available pass at once. Otherwise the bundle needs its tutorial key
	/// completed or, if it has none, level m_unlockedLevel - 1 completed in its zone and
	/// difficulty. An event bundle then only needs its event to be the current one. A non-event
	/// bundle also needs fewer purchases than m_maxPurchaseCount and, if an expiry date is stored,
	/// now must be before it. With no stored date, the dates are written starting from the current
	/// date and the bundle counts as available, so this check can change the profile.
	/// </summary>
	public bool IsBundleWithinTime(DateTime now)
	{
		if (m_alwaysAvailable == true)
		{
			return true;
		}
		else
		{
			bool isAvailable = false;
			if (string.IsNullOrEmpty(m_unlockAfterTutorialKey))
			{
				isAvailable = ParseManager.Instance.IsLevelCompleted(m_unlockedZone, m_unlockedDifficulty, m_unlockedLevel - 1);
			}
			else
			{
				isAvailable = ParseManager.Instance.IsTutorialCompleted(m_unlockAfterTutorialKey);
			}

			// Check if event is still ongoing, if the event ID of the bundle doesn't match the current event, this is not available
			if (isAvailable && m_eventId != string.Empty && m_eventId != EventLevelManager.Instance.GetEventId())
			{
				isAvailable = false;
			}

			if (isAvailable && m_eventId == string.Empty)
			{
				// Example: with m_maxPurchaseCount 1, one recorded purchase returns false, while
				// zero purchases moves on to the expiry check.
				if (ParseManager.Instance.GetIAPPurchaseCount(m_bundleId) < m_maxPurchaseCount)
				{
					DateTime expireDate;
					if (ParseManager.Instance.GetIAPExpiryDate(m_bundleId, out expireDate))
					{
						return now < expireDate;
					}
					else
					{
						// Set the expiry & refresh date for this IAP in profile and save it
						DateTime currentDate = TimeManager.Instance.GetCurrentDate();
						ParseManager.Instance.SetIAPExpiryRefreshDates(this, currentDate);
						return true;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return isAvailable;
			}
		}
	}

	public bool IsEventBundle()
	{
		return !string.IsNullOrEmpty(m_eventId);
	}

	/// <summary>
	/// Any positive m_subscriptionDays marks a subscription, which GetVIPBundleData and
	/// GetPromoBundleDataList rely on.
	/// </summary>
	public bool IsSubscription()
	{
		return m_subscriptionDays > 0;
	}

	public override string ToString()
	{
		string result = "Title: " + m_title + ", ID: " + m_identifier;
		return result;
	}

	/// <summary>
	/// Only ALIEN_SUIT is mapped, here and in GetUniqueItemDescription; any other type logs a
	/// warning and returns an empty string.
	/// </summary>
	public static string GetUniqueItemName(UNIQUE_ITEM_TYPE type)
	{
		switch (type)
		{
			case UNIQUE_ITEM_TYPE.ALIEN_SUIT: return Language.Get("ui_alien_suit", "Common");
		}
		Debug.LogWarning(type + " not found!");
		return string.Empty;
	}

	public static string GetUniqueItemDescription(UNIQUE_ITEM_TYPE type)
	{
		switch (type)
		{
			case UNIQUE_ITEM_TYPE.ALIEN_SUIT: return Language.Get("ui_alien_suit_desc", "Common");
		}
		Debug.LogWarning(type + " not found!");
		return string.Empty;
	}

}

[Serializable]
public class ShopCollectionData
{
	public List<ShopCurrencyData> m_currencyList;
	public List<ShopBundleData> m_bundleList;
	public List<ShopCurrencyData> m_guildItemList;
	public List<ShopBundleData> m_eventBundleList;

	/// <summary>
	/// All four lists are created empty, so the lookups below can loop over them without null
	/// checks.
	/// </summary>
	public ShopCollectionData()
	{
		m_currencyList = new List<ShopCurrencyData>();
		m_bundleList = new List<ShopBundleData>();
		m_guildItemList = new List<ShopCurrencyData>();
		m_eventBundleList = new List<ShopBundleData>();
	}

	/// <summary>
	/// Linear search that returns the first offer with a matching identifier, or null.
	/// m_guildItemList is not searched.
	/// </summary>
	public ShopCurrencyData GetCurrencyData(string identifier)
	{
		for (int i = 0; i < m_currencyList.Count; i++)
		{
			if (m_currencyList[i].m_identifier == identifier)
			{
				return m_currencyList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first offer matching both currency type and status, or null if none does.
	/// </summary>
	public ShopCurrencyData GetCurrencyData(SHOP_ITEM_STATUS status, bool isGem)
	{
		SHOP_CURRENCY_TYPE type = isGem ? SHOP_CURRENCY_TYPE.MONEY : SHOP_CURRENCY_TYPE.GEM;
		for (int i = 0; i < m_currencyList.Count; i++)
		{
			if (type == m_currencyList[i].m_currencyType && m_currencyList[i].m_status == status)
			{
				return m_currencyList[i];
			}
		}
		return null;
	}

	public List<ShopCurrencyData> GetCurrencyDataList(bool isGemShop)
	{
		SHOP_CURRENCY_TYPE type = isGemShop ? SHOP_CURRENCY_TYPE.MONEY : SHOP_CURRENCY_TYPE.GEM;
		List<ShopCurrencyData> resultList = new List<ShopCurrencyData>();
		for (int i = 0; i < m_currencyList.Count; i++)
		{
			if (m_currencyList[i].m_currencyType == type)
			{
				resultList.Add(m_currencyList[i]);
			}
		}

		return resultList;
	}

	/// <summary>
	/// Regular bundles are searched before event bundles, so a duplicate identifier resolves to the
	/// regular one, and null comes back if neither list matches. GetBundleDataByBundleId follows
	/// the same order.
	/// </summary>
	public ShopBundleData GetBundleDataByIdentifier(string identifier)
	{
		for (int i = 0; i < m_bundleList.Count; i++)
		{
			if (m_bundleList[i].m_identifier == identifier)
			{
				return m_bundleList[i];
			}
		}
		for (int i = 0; i < m_eventBundleList.Count; i++)
		{
			if (m_eventBundleList[i].m_identifier == identifier)
			{
				return m_eventBundleList[i];
			}
		}
		return null;
	}

	public ShopBundleData GetBundleDataByBundleId(string bundleId)
	{
		for (int i = 0; i < m_bundleList.Count; i++)
		{
			if (m_bundleList[i].m_bundleId == bundleId)
			{
				return m_bundleList[i];
			}
		}
		for (int i = 0; i < m_eventBundleList.Count; i++)
		{
			if (m_eventBundleList[i].m_bundleId == bundleId)
			{
				return m_eventBundleList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Takes the first subscription in m_bundleList only, without looking at event bundles. No
	/// match logs an error and returns null.
	/// </summary>
	public ShopBundleData GetVIPBundleData()
	{
		for (int i = 0; i < m_bundleList.Count; i++)
		{
			if (m_bundleList[i].IsSubscription())
			{
				return m_bundleList[i];
			}
		}

		Debug.LogError("VIP Bundle Data not found!");
		return null;
	}

	/// <summary>
	/// Collects regular bundles that are neither always available nor subscriptions, leaving out
	/// event bundles, into a new list on each call.
	/// </summary>
	public List<ShopBundleData> GetPromoBundleDataList()
	{
		List<ShopBundleData> resultList = new List<ShopBundleData>();
		for (int i = 0; i < m_bundleList.Count; i++)
		{
			if (m_bundleList[i].m_alwaysAvailable == false && m_bundleList[i].IsSubscription() == false)
			{
				resultList.Add(m_bundleList[i]);
			}
		}

		return resultList;
	}

	/// <summary>
	/// Matches only bundles whose IAP type is UNIQUE_ITEM, so a bundle with the right
	/// m_uniqueItemType but another IAP type is skipped.
	/// </summary>
	public ShopBundleData GetUniqueBundleDataByUniqueItemType(UNIQUE_ITEM_TYPE type)
	{
		for (int i = 0; i < m_bundleList.Count; i++)
		{
			if (m_bundleList[i].m_iapType == IAP_ITEM_TYPE.UNIQUE_ITEM && 
					m_bundleList[i].m_uniqueItemType == type)
			{
				return m_bundleList[i];
			}
		}

		return null;
	}

}
