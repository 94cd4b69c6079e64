// Stand-in for the Partytrack SDK (Adways) Unity plug-in: it sends nothing.

public static class Partytrack
{
	public static void openDebugInfo() { }

	public static void start(int appId, string appKey) { }

	public static void sendEvent(string eventName) { }
}
