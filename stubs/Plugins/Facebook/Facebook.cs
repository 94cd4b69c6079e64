// Stand-in for Prime31's Facebook plug-in (FacebookAndroid, Facebook): never logged in; graph requests answer with an error.
using System;

public static class FacebookAndroid
{
	public static void init(string appId) { }

	public static void logout() { }

	public static void loginWithRequestedPermissions(string[] permissions) { }

	public static bool isSessionValid() { return false; }
}

public class Facebook
{
	public static readonly Facebook instance = new Facebook();

	public void graphRequest(string graphPath, Action<string, object> completionHandler)
	{
		completionHandler("not logged in", null);
	}
}
