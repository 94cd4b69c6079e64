// Stand-in for Prime31's ChartBoost plug-in for Android (ChartBoostAndroid): it sends nothing.
using System.Collections.Generic;

public static class ChartBoostAndroid
{
	public static void init(string appId, string appSignature) { }

	public static void trackEvent(string eventIdentifier, double value, Dictionary<string, object> metaData) { }
}
