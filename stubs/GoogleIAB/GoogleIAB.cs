// Stand-in for Google in-app billing: this machine has no billing, so every request answers unpaid.
using System;
using System.Collections.Generic;

public class GooglePurchase
{
}

public class GoogleSkuInfo
{
	public string title { get; set; }
	public string description { get; set; }
	public string price { get; set; }
}

public static class GoogleIABManager
{
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent;
	public static Action<string> purchaseFailedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
}

/// <summary>
/// Answers at once through GoogleIABManager's events: billing is not supported.
/// </summary>
public static class GoogleIAB
{
	const string unavailable = "Billing is not available on this device";

	public static void setAutoVerifySignatures(bool shouldVerify)
	{
	}

	public static void init(string publicKey)
	{
		GoogleIABManager.billingNotSupportedEvent?.Invoke(unavailable);
	}

	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.queryInventoryFailedEvent?.Invoke(unavailable);
	}

	public static void purchaseProduct(string sku)
	{
		GoogleIABManager.purchaseFailedEvent?.Invoke(unavailable);
	}
}
