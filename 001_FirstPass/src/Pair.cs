/// <summary>
/// Two values; Triplet (Utility.cs) adds a third. Fields, so callers can pass them as out.
/// </summary>
public class Pair<X, Y>
{
	public X Item1;
	public Y Item2;

	public Pair(X x, Y y)
	{
		this.Item1 = x;
		this.Item2 = y;
	}

	public Pair() {}
}
