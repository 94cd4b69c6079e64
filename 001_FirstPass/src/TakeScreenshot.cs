/// <summary>
/// Set while avatar screenshots are exported; Avatar then leaves the skin colour of the parts
/// alone.
/// </summary>
public class TakeScreenshot
{
	public static bool exportingScreenshot = false;
}
