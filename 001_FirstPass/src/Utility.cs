public static class DevOrAlive
{
	/// <summary>
	/// Returns the same array every call, so a caller that edits it changes the hosts for every
	/// later caller.
	/// </summary>
	private static string[] AvailableHosts = new string[] { "livegame.example" };

	// The live picture host; UpdateAvailableHosts.overrideIP sets it to null: the file store's profilepics bucket.
	public static string ProfilePicURL = "http://profilepics.example/";

	public static string GetProfilePicURL()
    {
		return ProfilePicURL ?? Ixnonex.NinjaWarrior.Globals.S3DownloadURL + "/" + Ixnonex.NinjaWarrior.Globals.BUCKET_PROFILEPICS + "/";
    }

	public static string[] GetAvailableHosts()
    {
		return AvailableHosts;
    }
}


/// <summary>
/// Extends the pair type by adding Item3; the empty constructor leaves all three values at their
/// defaults.
/// </summary>
public class Triplet<X, Y, Z>: Pair<X, Y>
{
	public Z Item3;

	public Triplet(X x, Y y, Z z): base(x, y)
	{
		this.Item3 = z;
	}

	public Triplet() {}
}
