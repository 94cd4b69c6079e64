// Stand-in for NGUI 2.x assets and layout helpers (UIAtlas, UIFont, UIButton, UIAnchor, UIStretch, UIViewport): they hold what is set on them; an atlas holds no sprites.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public class Sprite
	{
		public string name;
	}

	public Sprite GetSprite(string name) { return null; }

	public BetterList<string> GetListOfSprites() { return new BetterList<string>(); }
}

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle { Colored }

	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbols) { return PrintedSize(text); }

	// In units of the font size: half a unit per character of the longest line, one unit per line.
	internal static Vector2 PrintedSize(string text)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
		return new Vector2(longest * 0.5f, lines.Length);
	}
}

public class UIButton : MonoBehaviour
{
	public void UpdateColor(bool shouldBeEnabled, bool immediate) { }
}

public class UIAnchor : MonoBehaviour
{
	public Camera uiCamera;
	public float depthOffset;
}

public class UIStretch : MonoBehaviour
{
	public enum Style { Both }

	public UIWidget widgetContainer;
	public Style style;
}

public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;
}
