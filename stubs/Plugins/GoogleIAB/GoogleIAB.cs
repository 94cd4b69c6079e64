// Stand-in for Prime31's In-App Billing plug-in for Android (GoogleIAB, GoogleIABManager, GoogleIABEventListener): billing initialises, nothing is owned and every purchase fails, unless a test sets GoogleIAB.testPaid.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public string productId;
}

public class GoogleSkuInfo
{
	public string productId;
}

public static class GoogleIAB
{
	// Test hook: when true, purchases succeed and queryInventory reports them owned.
	public static bool testPaid;
	static List<GooglePurchase> owned = new List<GooglePurchase>();

	public static void init(string publicKey) { GoogleIABManager.Raise(GoogleIABManager.billingSupportedEvent); }

	public static void setAutoVerifySignatures(bool shouldVerify) { }

	public static void queryInventory(string[] skus)
	{
		Action<List<GooglePurchase>, List<GoogleSkuInfo>> e = GoogleIABManager.queryInventorySucceededEvent;
		if (e != null) e(testPaid ? new List<GooglePurchase>(owned) : new List<GooglePurchase>(), new List<GoogleSkuInfo>());
	}

	public static void purchaseProduct(string sku)
	{
		if (!testPaid)
		{
			Action<string> f = GoogleIABManager.purchaseFailedEvent;
			if (f != null) f("purchase failed: billing is not available");
			return;
		}
		GooglePurchase p = new GooglePurchase { productId = sku };
		owned.Add(p);
		Action<GooglePurchase> e = GoogleIABManager.purchaseSucceededEvent;
		if (e != null) e(p);
	}
}

public class GoogleIABManager : MonoBehaviour
{
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent;
	public static Action<string> purchaseFailedEvent;

	internal static void Raise(Action e) { if (e != null) e(); }
}

public class GoogleIABEventListener : MonoBehaviour { }
