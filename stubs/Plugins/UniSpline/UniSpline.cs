// Stand-in for the UniSpline asset (UniSplineComponent, BaseSpline with SplineIterator, Ease): a spline through the local positions of the component's child nodes, walked piecewise-linearly.
using System.Collections.Generic;
using UnityEngine;

public class UniSplineComponent : MonoBehaviour
{
	BaseSpline spline;

	// The nodes are the object's children in order.
	public BaseSpline Spline
	{
		get
		{
			if (spline == null)
			{
				List<Vector3> nodes = new List<Vector3>();
				for (int i = 0; i < transform.childCount; i++) nodes.Add(transform.GetChild(i).localPosition);
				spline = new BaseSpline(nodes);
			}
			return spline;
		}
	}
}

public class BaseSpline
{
	List<Vector3> nodes;

	public BaseSpline(List<Vector3> nodes) { this.nodes = nodes; }

	public float Length
	{
		get
		{
			float length = 0f;
			for (int i = 1; i < nodes.Count; i++) length += Vector3.Distance(nodes[i - 1], nodes[i]);
			return length;
		}
	}

	public SplineIterator GetIterator() { return new SplineIterator(this); }

	public class SplineIterator
	{
		BaseSpline spline;
		Transform space;
		float offset;

		public SplineIterator(BaseSpline spline) { this.spline = spline; }

		public void SetTransform(Transform t) { space = t; }

		public void SetOffset(float distance) { offset = distance; }

		public Vector3 GetPosition()
		{
			Vector3 p = Vector3.zero;
			List<Vector3> n = spline.nodes;
			if (n.Count > 0) p = n[0];
			float left = offset;
			for (int i = 1; i < n.Count; i++)
			{
				float d = Vector3.Distance(n[i - 1], n[i]);
				p = n[i];
				if (left <= d)
				{
					p = d > 0f ? Vector3.Lerp(n[i - 1], n[i], left / d) : n[i];
					break;
				}
				left -= d;
			}
			return space != null ? space.TransformPoint(p) : p;
		}

		public Vector3 GetTangent()
		{
			List<Vector3> n = spline.nodes;
			if (n.Count < 2) return Vector3.forward;
			int i = 1;
			for (float left = offset; i < n.Count - 1; i++)
			{
				float d = Vector3.Distance(n[i - 1], n[i]);
				if (left <= d) break;
				left -= d;
			}
			Vector3 tangent = (n[i] - n[i - 1]).normalized;
			return space != null ? space.TransformDirection(tangent) : tangent;
		}
	}
}

public static class Ease
{
	public enum Easing { Linear }

	// The value at t (0..1) of a change from start over distance.
	public static float EaseByType(Easing type, float start, float distance, float t)
	{
		return start + distance * t;
	}
}
