// Stand-in for NGUI 2.x assets and layout helpers (UIAtlas, UIFont, UIButton, UIAnchor, UIStretch, UIViewport): they hold what is set on them.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[System.Serializable]
	public class Sprite
	{
		public string name;
	}

	public List<Sprite> spriteList = new List<Sprite>();

	public Sprite GetSprite(string name)
	{
		foreach (Sprite s in spriteList)
			if (s.name == name) return s;
		return null;
	}

	public BetterList<string> GetListOfSprites()
	{
		BetterList<string> list = new BetterList<string>();
		foreach (Sprite s in spriteList) list.Add(s.name);
		return list;
	}
}

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle { None, Uncolored, Colored }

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
	public enum Style { None, Horizontal, Vertical, Both, BasedOnHeight }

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
