// Stand-in for NGUI 2.x UITable and UIGrid: on Reposition they order their active children (a table by name when sorted) and place them, a table in rows and columns, a grid in one row.
using System.Collections.Generic;
using UnityEngine;

// What both do: reposition on Start and in the LateUpdate after repositionNow is set.
public abstract class UIRepositioned : MonoBehaviour
{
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

	public abstract void Reposition();

	protected List<Transform> Children(bool sorted)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		if (sorted) list.Sort((a, b) => string.Compare(a.name, b.name));
		return list;
	}
}

public class UITable : UIRepositioned
{
	public delegate void OnReposition();

	public int columns;
	public bool sorted;
	public bool sortedReverse;
	public OnReposition onReposition;

	public override void Reposition()
	{
		List<Transform> list = Children(sorted);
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

public class UIGrid : UIRepositioned
{
	const float cellWidth = 200f;

	public override void Reposition()
	{
		float x = 0f;
		foreach (Transform t in Children(false))
		{
			t.localPosition = new Vector3(x, 0f, t.localPosition.z);
			x += cellWidth;
		}
	}
}
