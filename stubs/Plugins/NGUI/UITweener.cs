// Stand-in for NGUI 2.x tweens (UITweener, TweenPosition, TweenColor): the value goes from "from" to "to" over duration as frames step.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	/// <summary>
	/// NGUI's Style also has PingPong; this stub offers only Once and Loop.
	/// </summary>
	public enum Style { Once, Loop }

	public Style style;
	public float delay;
	public float duration = 1f;

	float mTime;
	float mFactor;

	void Start() { mTime = -delay; }

	void Update()
	{
		mTime += Time.deltaTime;
		if (mTime < 0f) return;
		mFactor += duration > 0f ? Time.deltaTime / duration : 1000f;
		if (mFactor > 1f && style == Style.Loop) mFactor -= Mathf.Floor(mFactor);
		else if (mFactor > 1f)
		{
			mFactor = 1f;
			enabled = false;
		}
		OnUpdate(mFactor);
	}

	protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor) { transform.localPosition = from * (1f - factor) + to * factor; }
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float factor)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, factor);
	}
}
