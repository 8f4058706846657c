/*
 * Accumulates reward amounts in counters and in per-variant arrays, where the array index is the
 * variant. GenerateShopItemList converts them into a list of ShopItem values. The Add methods and
 * SetDNA merge further amounts into the same fields, and GetTotalTypes and GetFirstRowCount count
 * which categories are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopNoticeData
{
	public string m_title;
	public int m_gold;
	public int m_gem;
	/// <summary>
	/// The array fields stay null until first set, and null means the category is absent, which
	/// GetTotalTypes and GenerateShopItemList test for.
	/// </summary>
	public int[] m_dna;
	public int[] m_smallSparks;
	public int[] m_bigSparks;
	public int[] m_supremeSparks;
	public int m_boltSparks;
	public int m_stamina;
	public int m_spirit;
	public int m_guildCoin;
	public List<PowerCardData> m_powerCardList;
	public bool m_hasAlienSuit;

	public ShopNoticeData()
	{
		m_title = string.Empty;
		m_gold = 0;
		m_gem = 0;
		m_stamina = 0;
		m_spirit = 0;
		m_boltSparks = 0;
		m_guildCoin = 0;
		m_dna = null;
		m_hasAlienSuit = false;
		
		m_smallSparks = null;
		m_bigSparks = null;
		m_supremeSparks = null;
		
		m_powerCardList = new List<PowerCardData>();
	}
	
	/// <summary>
	/// Counts categories, not amounts: gold and gem together count once, each non-null array counts
	/// once even if all zero, and m_hasAlienSuit does not count. Example: gold 100, gem 5 and three
	/// power cards give 2.
	/// </summary>
	public int GetTotalTypes()
	{
		int total = 0;
		if (m_gold > 0 || m_gem > 0)	{ total++; }
		if (m_dna != null)				{ total++; }
		if (m_smallSparks != null)		{ total++; }
		if (m_bigSparks != null)		{ total++; }
		if (m_supremeSparks != null)	{ total++; }
		if (m_powerCardList.Count > 0)	{ total++; }
		if (m_stamina > 0)				{ total++; }
		if (m_spirit > 0)				{ total++; }
		if (m_boltSparks > 0)			{ total++; }
		if (m_guildCoin > 0)			{ total++; }
		return total;
	}
	
	/// <summary>
	/// The first call keeps the caller's array itself, so later additions also change that array.
	/// After that, dnas must be at least as long as m_dna. The three spark methods below follow the
	/// same pattern.
	/// </summary>
	public void AddDNA(int[] dnas)
	{
		if (m_dna == null)
		{
			m_dna = dnas;
		}
		else
		{
			for (int i = 0; i < m_dna.Length; i++)
			{
				m_dna[i] += dnas[i];
			}
		}
	}
	
	public void AddSupremeSparks(int[] supremeSparks)
	{
		if (m_supremeSparks == null)
		{
			m_supremeSparks = supremeSparks;
		}
		else
		{
			for (int i = 0; i < m_supremeSparks.Length; i++)
			{
				m_supremeSparks[i] += supremeSparks[i];
			}
		}
	}
	
	public void AddSmallSparks(int[] smallSparks)
	{
		if (m_smallSparks == null)
		{
			m_smallSparks = smallSparks;
		}
		else
		{
			for (int i = 0; i < m_smallSparks.Length; i++)
			{
				m_smallSparks[i] += smallSparks[i];
			}
		}
	}
	
	public void AddBigSparks(int[] bigSparks)
	{
		if (m_bigSparks == null)
		{
			m_bigSparks = bigSparks;
		}
		else
		{
			for (int i = 0; i < m_bigSparks.Length; i++)
			{
				m_bigSparks[i] += bigSparks[i];
			}
		}
	}

	/// <summary>
	/// Unlike GetTotalTypes, gold and gem count separately here, and the alien suit counts too.
	/// </summary>
	public int GetFirstRowCount()
	{
		int firstRowCount = 0;
		if (m_gold > 0) { firstRowCount++; }
		if (m_gem > 0) { firstRowCount++; }
		if (m_hasAlienSuit) { firstRowCount++; }
		return firstRowCount;
	}
	
	/// <summary>
	/// Sets the DNA.
	/// </summary>
	/// <param name='relative'>
	/// false = Absolute Value
	/// true = Relative Value
	/// </param>
	public void SetDNA(int x, int y, int z, bool relative = false)
	{
		// Creates a three-element array on first use, so relative mode adds to zeros. Example:
		// SetDNA(1, 2, 3) followed by SetDNA(1, 0, 0, true) leaves [2, 2, 3].
		if (m_dna == null)
		{
			m_dna = new int[3];
		}
		
		if (!relative)
		{
			m_dna[0] = x;
			m_dna[1] = y;
			m_dna[2] = z;
		}
		else
		{
			m_dna[0] += x;
			m_dna[1] += y;
			m_dna[2] += z;
		}
	}
	
	/// <summary>
	/// Builds items in a fixed order: gold, gem, stamina, spirit, bolt sparks and guild coin, then
	/// DNA, then small, big and supreme sparks, then power cards. Zero amounts produce no item, and
	/// m_hasAlienSuit adds none.
	/// </summary>
	public List<ShopItem> GenerateShopItemList()
	{
		List<ShopItem> shopItemList = new List<ShopItem>();
		
		if (m_gold > 0) 
		{
			ShopItem item = new ShopItem(SHOP_ITEM_TYPE.GOLD, m_gold);
			shopItemList.Add(item);
		}
		
		if (m_gem > 0) 
		{
			ShopItem item = new ShopItem(SHOP_ITEM_TYPE.GEM, m_gem);
			shopItemList.Add(item);
		}

		if (m_stamina > 0)
		{
			ShopItem item = new ShopItem(SHOP_ITEM_TYPE.STAMINA, m_stamina);
			shopItemList.Add(item);
		}

		if (m_spirit > 0)
		{
			ShopItem item = new ShopItem(SHOP_ITEM_TYPE.SPIRIT, m_spirit);
			shopItemList.Add(item);
		}

		if (m_boltSparks > 0)
		{
			ShopItem item = new ShopItem(SHOP_ITEM_TYPE.BOLT_SPARK, m_boltSparks);
			shopItemList.Add(item);
		}

		if (m_guildCoin > 0)
		{
			ShopItem item = new ShopItem(SHOP_ITEM_TYPE.GUILD_COIN, m_guildCoin);
			shopItemList.Add(item);
		}
		
		if (m_dna != null)
		{
			for (int i = 0; i < m_dna.Length; i++)
			{
				if (m_dna[i] > 0)
				{
					SHOP_ITEM_TYPE type = SHOP_ITEM_TYPE.DNA_X;
					// Indexes 0, 1 and 2 map to DNA_X, DNA_Y and DNA_Z. A higher index logs a
					// warning and keeps DNA_X.
					if (i == 0) { type = SHOP_ITEM_TYPE.DNA_X; }
					else if (i == 1) { type = SHOP_ITEM_TYPE.DNA_Y; }
					else if (i == 2) { type = SHOP_ITEM_TYPE.DNA_Z; }
					else { Debug.LogWarning("DNA Type not found!"); }
					
					ShopItem item = new ShopItem(type, m_dna[i]);
					shopItemList.Add(item);
				}
			}
		}
		
		if (m_smallSparks != null)
		{
			for (int i = 0; i < m_smallSparks.Length; i++)
			{
				if (m_smallSparks[i] > 0)
				{
					// The array index becomes the Tag, so each spark variant yields its own
					// specific item.
					ShopItem item = new ShopItem(SHOP_ITEM_TYPE.SMALL_SPARK, m_smallSparks[i], i);
					shopItemList.Add(item);
				}
			}
		}
		
		if (m_bigSparks != null)
		{
			for (int i = 0; i < m_bigSparks.Length; i++)
			{
				if (m_bigSparks[i] > 0)
				{
					ShopItem item = new ShopItem(SHOP_ITEM_TYPE.BIG_SPARK, m_bigSparks[i], i);
					shopItemList.Add(item);
				}
			}
		}

		if (m_supremeSparks != null)
		{
			for (int i = 0; i < m_supremeSparks.Length; i++)
			{
				if (m_supremeSparks[i] > 0)
				{
					ShopItem item = new ShopItem(SHOP_ITEM_TYPE.SUPREME_SPARK, m_supremeSparks[i], i);
					shopItemList.Add(item);
				}
			}
		}
		
		if (m_powerCardList.Count > 0)
		{
			// All power cards collapse into one item whose Value is the card count; the
			// PowerCardData entries are not passed on.
			ShopItem item = new ShopItem(SHOP_ITEM_TYPE.POWER_CARD, m_powerCardList.Count);
			shopItemList.Add(item);
		}
		else if (m_boltSparks > 0)
		{
			Debug.LogWarning("Bolt Spark Shop Item isn't implemented yet!");
		}
		
		return shopItemList;
	}
	
	public override string ToString()
	{
		string text = "Gold: " + m_gold;
		text += "\nGem: " + m_gem;
		text += "\nDNA: " + m_dna;
		text += "\nCards: " + m_powerCardList.Count;
		return text;
	}
}
