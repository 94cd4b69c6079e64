// Stand-in for Prime31's Flurry plug-in (FlurryBinding): it sends nothing.

public static class FlurryBinding
{
	public static void logEvent(string eventName, bool isTimed) { }

	public static void endTimedEvent(string eventName) { }
}
