// Stand-in for NGUI 2.x helpers NGUITools, NGUIMath and BetterList<T>.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) box = go.AddComponent<BoxCollider>();
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}
}

public static class NGUIMath
{
	// Bounds of the widgets under t, in t's local space.
	public static Bounds CalculateRelativeWidgetBounds(Transform t) { return WidgetBounds(t, false); }

	// Bounds of the widgets under t, in world space.
	public static Bounds CalculateAbsoluteWidgetBounds(Transform t) { return WidgetBounds(t, true); }

	static Bounds WidgetBounds(Transform root, bool world)
	{
		Bounds b = new Bounds(world ? root.position : Vector3.zero, Vector3.zero);
		bool first = true;
		foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>())
		{
			Vector2 size = w.relativeSize, off = w.pivotOffset;
			for (int i = 0; i < 2; i++)
			{
				Vector3 p = w.transform.TransformPoint(new Vector3((off.x + i) * size.x, (off.y + i) * size.y, 0f));
				if (!world) p = root.InverseTransformPoint(p);
				if (first) b = new Bounds(p, Vector3.zero);
				else b.Encapsulate(p);
				first = false;
			}
		}
		return b;
	}
}

/// <summary>
/// Unlike NGUI's BetterList, which keeps its own buffer array and size fields, this stub is only a
/// List&lt;T&gt;, so just the List members exist.
/// </summary>
public class BetterList<T> : List<T> { }
