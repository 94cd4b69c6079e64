// Stand-in for Prime31's Flurry plug-in (FlurryBinding): it keeps the events given to it in a list and sends nothing.
using System.Collections.Generic;

public static class FlurryBinding
{
	public static List<string> events = new List<string>();

	public static void logEvent(string eventName, bool isTimed) { events.Add(eventName); }

	public static void endTimedEvent(string eventName) { events.Add("end " + eventName); }
}
