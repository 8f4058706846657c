/*
 * Plain data for store listings, verified purchases, and a serialized status holding a list of
 * version numbers.
 */
using System;
using System.Collections.Generic;

public class IAPProduct
{
	public string m_id;
	public string m_name;
	public string m_description;
	public string m_formattedPrice;
	public string m_currencyCode;
	public double m_currencyAmount;
}

public class IAPVerifiedProduct
{
	public string productId;
	public string validationData;

	public static IAPVerifiedProduct EmptyProduct
	{
		// Each read builds a new object, so callers may fill it in without touching any other
		// copy.
		get { return new IAPVerifiedProduct(); }
	}

	public IAPVerifiedProduct()
	{
		productId = string.Empty;
		validationData = null;
	}
}

[Serializable]
public class IAPStatus
{
	public IAPCode status;
	public List<int> versions;
}
