/*
 * FrameData holds one keyframe. IntroData plays a list of them, interpolating position, scale,
 * rotation and texture alpha between consecutive frames. Positions are given in 960 by 640 units
 * and mapped through the UI camera's viewport, and the object destroys itself after the last
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;

//Frames are structured just like key frames, we'll interpolate the in betweens.

//This class is the base for the seqeuence, and each time is measured from the start of the sequence.
[System.Serializable]
public class FrameData
{
	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale;
	/// <summary>
	/// Used directly as alpha, so 0 is transparent and 1 opaque.
	/// </summary>
	public int opacity;
	
	public float time;

	public FrameData()
	{
		opacity = 1;
		position = Vector3.zero;
		rotation = Vector3.zero;
		scale = Vector3.one;
	}
}

public class IntroData : MonoBehaviour 
{
	public List<FrameData> frames = new List<FrameData>();

	List<Vector3> positions = new List<Vector3>();
	List<Vector3> rotations = new List<Vector3>();
	List<Vector3> scales = new List<Vector3>();
	List<float> times = new List<float>();

	float timeCount;
	int step;


	Camera cam;
	Vector3 size;
	UITexture texture;

	Color fadeInColor;
	Color fadeOutColor;

	float lerpTimer;
	float lerpColor;

	public IntroData()
	{
		step = 0;
		timeCount = 0.0f;
	}

	void Awake()
	{
		cam = GameObject.Find("UICamera").GetComponent<Camera>();
		texture = transform.GetChild(0).GetComponent<UITexture>();
		// Needs at least one frame, a "UICamera" object and a UITexture on the first child.
		transform.position = SizeRatio(frames[step].position);
		transform.eulerAngles = frames[step].rotation;
		transform.localScale = frames[step].scale;
		size = UIUtils.GetWidgetAbsoluteDimensions(transform);
	}

	void Update()
    {
        lerpTimer += Time.deltaTime;
        timeCount += Time.deltaTime;
		// At most one frame is passed per Update. For times 0 and 2, the first Update moves step
		// to 1, so frame 0 is always the start of a segment.
		if(step < frames.Count)
		{
			if(timeCount >= frames[step].time)
			{
				step++;
				lerpTimer = 0.0f;
			}
			if(step < frames.Count)
			{
				// Vector3.Lerp clamps t, so overshoot holds the end value. With segment times 1
				// and 3 and lerpTimer 1, t is 0.5.
				transform.position = Vector3.Lerp(SizeRatio(frames[step-1].position), 
					SizeRatio(frames[step].position), lerpTimer/(frames[step].time-frames[step-1].time));
				// A zero scale on either frame means no scale key, so scale is left unchanged.
				if(frames[step].scale != Vector3.zero && frames[step-1].scale != Vector3.zero)
				{
					transform.localScale = Vector3.Lerp(frames[step-1].scale, frames[step].scale, 
					                                    lerpTimer/(frames[step].time-frames[step-1].time));
				}
				// A zero rotation on the target frame leaves rotation unchanged.
				if(frames[step].rotation != Vector3.zero)
			        transform.eulerAngles = Vector3.Lerp(frames[step-1].rotation, frames[step].rotation, 
					                                     lerpTimer/(frames[step].time-frames[step-1].time));

				Color fromColor = new Color(1,1,1,frames[step-1].opacity);
				Color toColor = new Color(1,1,1,frames[step].opacity);

				texture.color = Color.Lerp(fromColor, toColor, lerpTimer/(frames[step].time-frames[step-1].time));
			}
		}
		else
		{
			Destroy(gameObject);
		}
	}

    /// <summary>
    /// Divides x by 960 and y by 640 to get viewport fractions and keeps the current z; (480, 320)
    /// maps to the screen centre.
    /// </summary>
    private Vector3 SizeRatio(Vector3 pixels)//use on x y
    {
        //pixels, numbers from inkscape!
        size = UIUtils.GetWidgetAbsoluteDimensions(transform);
        Resolution res = Screen.currentResolution;
        Vector3 posV3 = new Vector3(pixels.x / 960f, pixels.y / 640f, transform.position.z);
        posV3 = cam.ViewportToWorldPoint(posV3);
        return posV3;
    }

}
