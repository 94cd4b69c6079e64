// Stand-in for Prime31's In-App Billing plug-in for Android (GoogleIAB, GoogleIABManager, GoogleIABEventListener, GooglePurchase):
// the store answers unpaid, so a purchase fails through GoogleIABManager.purchaseFailedEvent and nothing is owned; only a test's own
// call (GoogleIAB.paid = true) makes it answer paid, through purchaseSucceededEvent with the order's receipt.
using System;
using UnityEngine;

public static class GoogleIAB
{
	static bool initialized;

	// Whether the store takes payment: never, unless a test sets it.
	public static bool paid;

	public static void init(string publicKey) { initialized = true; }

	public static void setAutoVerifySignatures(bool shouldVerify) { }

	public static void purchaseProduct(string sku)
	{
		if (!initialized || !paid)
		{
			GoogleIABManager.Fail(initialized ? "Payment declined for " + sku : "Billing is not initialised");
			return;
		}
		string order = Guid.NewGuid().ToString("N");
		GoogleIABManager.Succeed(new GooglePurchase { originalJson = "{\"orderId\":\"" + order + "\",\"productId\":\"" + sku + "\",\"purchaseToken\":\"" + order + "\"}", signature = "" });
	}
}

public class GooglePurchase
{
	public string originalJson, signature;
}

public class GoogleIABManager : MonoBehaviour
{
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;

	internal static void Succeed(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }

	internal static void Fail(string error) { purchaseFailedEvent?.Invoke(error); }
}

public class GoogleIABEventListener : MonoBehaviour { }
