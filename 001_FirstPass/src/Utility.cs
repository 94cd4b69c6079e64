public static class DevOrAlive
{
	/// <summary>
	/// Returns the same array every call, so a caller that edits it changes the hosts for every
	/// later caller.
	/// </summary>
	private static string[] AvailableHosts = new string[] { "livegame.example" };

	public static string GetProfilePicURL()
    {
		return "http://profilepics.example/";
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
