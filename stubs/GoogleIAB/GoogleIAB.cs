// Stand-in for Google in-app billing: this machine has no billing, so every request answers unpaid unless a test opens a store.
using System;
using System.Collections.Generic;
using System.Linq;

public class GooglePurchase
{
	public string productId { get; set; }
}

public class GoogleSkuInfo
{
	public string productId { get; set; }
	public string title { get; set; }
	public string description { get; set; }
	public string price { get; set; }
}

/// <summary>
/// A store that sells products and remembers what was bought. Only a test opens one (GoogleIAB.testStore).
/// </summary>
public class GoogleTestStore
{
	public readonly List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
	public readonly List<GooglePurchase> purchases = new List<GooglePurchase>();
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
/// Answers at once through GoogleIABManager's events.
/// </summary>
public static class GoogleIAB
{
	const string unavailable = "Billing is not available on this device";

	/// <summary>
	/// Null unless a test sets it; nothing in the game or the start program does.
	/// </summary>
	public static GoogleTestStore testStore;

	/// <summary>
	/// The test store's purchases carry no signatures to verify.
	/// </summary>
	public static void setAutoVerifySignatures(bool shouldVerify)
	{
	}

	public static void init(string publicKey)
	{
		if (testStore == null)
		{
			GoogleIABManager.billingNotSupportedEvent?.Invoke(unavailable);
		}
		else
		{
			GoogleIABManager.billingSupportedEvent?.Invoke();
		}
	}

	public static void queryInventory(string[] skus)
	{
		if (testStore == null)
		{
			GoogleIABManager.queryInventoryFailedEvent?.Invoke(unavailable);
		}
		else
		{
			GoogleIABManager.queryInventorySucceededEvent?.Invoke(testStore.purchases.Where(p => skus.Contains(p.productId)).ToList(),
				testStore.products.Where(p => skus.Contains(p.productId)).ToList());
		}
	}

	public static void purchaseProduct(string sku)
	{
		if (testStore == null)
		{
			GoogleIABManager.purchaseFailedEvent?.Invoke(unavailable);
		}
		else if (!testStore.products.Any(p => p.productId == sku))
		{
			GoogleIABManager.purchaseFailedEvent?.Invoke("Item unavailable");
		}
		else
		{
			GooglePurchase purchase = new GooglePurchase { productId = sku };
			testStore.purchases.Add(purchase);
			GoogleIABManager.purchaseSucceededEvent?.Invoke(purchase);
		}
	}
}
