// Stand-in for Prime31's In-App Billing plug-in for Android (GoogleIAB, GoogleIABManager, GoogleIABEventListener): unpaid; the game only initialises it, so nothing is ever bought or owned.
using UnityEngine;

public static class GoogleIAB
{
	public static void init(string publicKey) { }

	public static void setAutoVerifySignatures(bool shouldVerify) { }
}

public class GoogleIABManager : MonoBehaviour { }

public class GoogleIABEventListener : MonoBehaviour { }
