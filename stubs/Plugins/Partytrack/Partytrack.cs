// Stand-in for the Partytrack SDK (Adways) Unity plug-in: it keeps the events given to it in a list and sends nothing.
using System.Collections.Generic;

public static class Partytrack
{
	public static List<string> events = new List<string>();

	public static void openDebugInfo() { }

	public static void start(int appId, string appKey) { }

	public static void sendEvent(string eventName) { events.Add(eventName); }
}
