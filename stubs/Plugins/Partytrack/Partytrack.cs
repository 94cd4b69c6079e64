// Stand-in for the Partytrack SDK (Adways) Unity plug-in: it writes each call to the engine's log and sends nothing.
using UnityEngine;

public static class Partytrack
{
	public static void openDebugInfo() { Debug.Log("Partytrack: openDebugInfo"); }

	public static void start(int appId, string appKey) { Debug.Log("Partytrack: start " + appId + " " + appKey); }

	public static void sendEvent(string eventName) { Debug.Log("Partytrack: sendEvent " + eventName); }
}
