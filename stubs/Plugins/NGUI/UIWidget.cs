// Stand-in for NGUI 2.x widgets (UIWidget, UILabel, UISprite, UISlicedSprite, UIFilledSprite, UITexture): they hold what is set on them and draw nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Center }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;

	public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }

	// Size in local units before the transform's scale (sprites are sized by their scale, as in NGUI).
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	// Lower left corner of the widget's rectangle, in units of relativeSize.
	public Vector2 pivotOffset { get { return pivot == Pivot.TopLeft ? new Vector2(0f, -1f) : new Vector2(-0.5f, -0.5f); } }
}

public class UILabel : UIWidget
{
	public string text = "";
	public UIFont font;
	public int lineWidth;

	public string processedText { get { return text; } }

	public override Vector2 relativeSize { get { return UIFont.PrintedSize(text); } }
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
	public float fillAmount = 1f;

	public UIAtlas.Sprite sprite { set { spriteName = value.name; } }
}

public class UISlicedSprite : UISprite { }

public class UIFilledSprite : UISprite { }

public class UITexture : UIWidget
{
	public Shader shader;
	Material mMat;

	public Material material
	{
		get { if (mMat == null) mMat = new Material(shader); return mMat; }
		set { mMat = value; }
	}

	public Texture mainTexture { get { return material.mainTexture; } set { material.mainTexture = value; } }
}
