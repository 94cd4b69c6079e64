// Stand-in for Prime31's Flurry plug-in (FlurryBinding): it writes each call to the engine's log and sends nothing.
using UnityEngine;

public static class FlurryBinding
{
	public static void logEvent(string eventName, bool isTimed) { Debug.Log("Flurry: logEvent " + eventName + (isTimed ? " (timed)" : "")); }

	public static void endTimedEvent(string eventName) { Debug.Log("Flurry: endTimedEvent " + eventName); }
}
