// Stand-in for NGUI 2.x UITable and UIGrid: on Reposition they order their active children (by name when sorted) and place them in rows and columns.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public int columns;
	public bool sorted;
	public bool sortedReverse;
	public bool repositionNow;
	public OnReposition onReposition;

	void Start() { Reposition(); }

	void LateUpdate()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		List<Transform> list = UIGrid.Children(transform, sorted);
		if (sortedReverse) list.Reverse();
		int n = list.Count, cols = columns > 0 ? columns : Mathf.Max(n, 1), rows = (n + cols - 1) / cols;
		Bounds[] b = new Bounds[n];
		float[] w = new float[cols], h = new float[rows];
		for (int i = 0; i < n; i++)
		{
			Bounds cb = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
			Vector3 s = list[i].localScale;
			b[i] = new Bounds(Vector3.Scale(cb.center, s), Vector3.Scale(cb.size, s));
			w[i % cols] = Mathf.Max(w[i % cols], b[i].size.x);
			h[i / cols] = Mathf.Max(h[i / cols], b[i].size.y);
		}
		float y = 0f;
		for (int r = 0; r < rows; r++)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < n; c++)
			{
				int i = r * cols + c;
				Vector3 pos = list[i].localPosition;
				pos.x = x - b[i].min.x;
				pos.y = -y - b[i].max.y;
				list[i].localPosition = pos;
				x += w[c];
			}
			y += h[r];
		}
		if (onReposition != null) onReposition();
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;
	public bool repositionNow;

	void Start() { Reposition(); }

	void LateUpdate()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		List<Transform> list = Children(transform, sorted);
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}

	internal static List<Transform> Children(Transform parent, bool sorted)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform t = parent.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		if (sorted) list.Sort((a, b) => string.Compare(a.name, b.name));
		return list;
	}
}
