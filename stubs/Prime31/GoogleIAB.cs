// Stands in for Prime31's GoogleIAB, the Google Play in-app billing plugin. There is no store here: it answers unpaid,
// at once, through GoogleIABManager's events. init reports billing supported; queryInventory finds no purchases and
// no products; purchaseProduct fails; consumeProduct fails. Only a test's own call to TestCompletePurchase makes the
// next purchase report as completed.
using System.Collections.Generic;
using UnityEngine;

public static class GoogleIAB
{
	static string[] nextPurchase;

	public static void enableLogging(bool shouldEnable)
	{
		Debug.Log("GoogleIAB.enableLogging(" + shouldEnable + ")");
	}

	public static void setAutoVerifySignatures(bool shouldVerify)
	{
		Debug.Log("GoogleIAB.setAutoVerifySignatures(" + shouldVerify + ")");
	}

	public static void init(string publicKey)
	{
		Debug.Log("GoogleIAB.init");
		GoogleIABManager.RaiseBillingSupported();
	}

	public static void queryInventory(string[] skus)
	{
		Debug.Log("GoogleIAB.queryInventory(" + string.Join(",", skus) + ")");
		GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), new List<GoogleSkuInfo>());
	}

	public static void purchaseProduct(string sku)
	{
		Debug.Log("GoogleIAB.purchaseProduct(" + sku + ")");
		string[] paid = nextPurchase;
		nextPurchase = null;
		if (paid != null)
			GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(paid[0], paid[1]);
		else
			GoogleIABManager.RaisePurchaseFailed("Billing unavailable: " + sku + " was not purchased");
	}

	public static void consumeProduct(string sku)
	{
		Debug.Log("GoogleIAB.consumeProduct(" + sku + ")");
		GoogleIABManager.RaiseConsumePurchaseFailed("Billing unavailable: " + sku + " is not owned");
	}

	// For tests only (nothing in the game or the host calls it): the next purchaseProduct reports this purchase as
	// completed, awaiting verification, as the store would after the player paid (the game listens only while buying).
	public static void TestCompletePurchase(string json, string signature)
	{
		nextPurchase = new[] { json, signature };
	}
}
