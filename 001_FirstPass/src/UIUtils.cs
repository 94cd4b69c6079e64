using System;
using System.Collections.Generic;
using UnityEngine;
public static class UIUtils
{

	//Variables:
	//
	//
	//used to keep track of external screen definition
	public static Camera UIMainCamera = null;
	public static Camera CurrentUICamera = null;
	public static Camera MapCamera = null;
	
	private static List<GameObject> DisableList;
	
	public static void AttachCollider(GameObject obj)
	{
		NGUITools.AddWidgetCollider(obj);
	}
	
	public static GameObject LoadUIPrefab(string prefabPath)
	{
		GameObject returnGO = null;
		try
		{
			// Resources.Load returns null for a bad path, and Instantiate throws on null, so a
			// missing prefab lands in the catch block.
			returnGO = (GameObject)GameObject.Instantiate(Resources.Load(prefabPath));
		}
		catch
		{
			IxnonexDebug.LogError("Error loading prefab " + prefabPath);
			// On failure an empty GameObject is returned instead of null, so callers never receive
			// null from this method.
			returnGO = new GameObject();
		}
		
		
		return returnGO;
	}
	
	public static GameObject LoadUIPrefab(string prefabPath, Transform parent, Vector3 position, Vector3 scale, string name)
	{
		GameObject returnGO = LoadUIPrefab(prefabPath);
		// LoadUIPrefab never returns null, so this check always passes and the error below is not
		// reached.
		if(returnGO != null)
		{
			returnGO.name = name;
			returnGO.transform.parent = parent;
			returnGO.transform.localScale = scale;
			returnGO.transform.localPosition = position;
			if(parent != null)
			{
				returnGO.transform.gameObject.layer = parent.gameObject.layer;
				// Only direct children get the parent's layer; grandchildren keep their own. Use
				// AssignLayerRecursively for a full hierarchy.
				foreach(Transform trans in returnGO.GetComponent<Transform>())
				{
					trans.gameObject.layer = parent.gameObject.layer;
				}
			}
			return returnGO;
		}
		IxnonexDebug.LogError("The prefab: " + prefabPath + " could not be found!");
		return new GameObject();
	}
	
	public static GameObject CreateNewSprite(string atlasResourcePath, string spriteName)
	{	
		GameObject newSpriteGO = new GameObject();
		UISprite newSprite = newSpriteGO.AddComponent<UISprite>();
		UIAtlas tempAtlas = (UIAtlas)Resources.Load(atlasResourcePath, typeof(UIAtlas));
		if(tempAtlas != null)
		{
			newSprite.atlas = tempAtlas;
			UIAtlas.Sprite tempSprite = tempAtlas.GetSprite(spriteName);
			if(tempSprite != null)
			{
				newSprite.sprite = tempSprite;
			}
			else
			{
				IxnonexDebug.LogError("The Requested sprite in UIUtils.cs --> CreateNewSprite() could not be found! Make sure the name is correct!");
			}
		}
		else
		{
			IxnonexDebug.LogError("The Requested atlas in UIUtils.cs --> CreateNewSprite() could not be found! Make sure the path is correct!");
		}
		return(newSpriteGO);
	}
	
	public static GameObject CreateNewSprite(string atlasResourcePath, string spriteName, Vector3 position, Vector3 scale, Transform parent, string name)
	{	
		GameObject newSprite = CreateNewSprite (atlasResourcePath, spriteName);
		newSprite.name 	= name;
		newSprite.transform.parent = parent;
		newSprite.transform.localScale = scale;
		newSprite.transform.localPosition = position;
		// Unlike the two-argument overload, this one also adds a widget collider so the sprite can
		// receive input.
		AttachCollider(newSprite);
		return(newSprite);
	}
	
	public static GameObject CreateNewSlicedSprite(string atlasResourcePath, string spriteName)
	{	
		GameObject newSpriteGO = new GameObject();
		UISprite newSprite = newSpriteGO.AddComponent<UISlicedSprite>();
		UIAtlas tempAtlas = (UIAtlas)Resources.Load(atlasResourcePath, typeof(UIAtlas));
		if(tempAtlas != null)
		{
			newSprite.atlas = tempAtlas;
			UIAtlas.Sprite tempSprite = tempAtlas.GetSprite(spriteName);
			if(tempSprite != null)
			{
				newSprite.sprite = tempSprite;
				// The sliced variant also sets spriteName, which the plain CreateNewSprite leaves
				// unset.
				newSprite.spriteName = spriteName;
			}
			else
			{
				IxnonexDebug.LogError("The Requested sprite in UIUtils.cs --> CreateNewSprite() could not be found! Make sure the name is correct!");
			}
		}
		else
		{
			IxnonexDebug.LogError("The Requested atlas in UIUtils.cs --> CreateNewSprite() could not be found! Make sure the path is correct!");
		}
		return(newSpriteGO);
	}
	
	public static GameObject CreateNewSlicedSprite(string atlasResourcePath, string spriteName, Vector3 position, Vector3 scale, Transform parent, string name)
	{	
		GameObject newSprite 		= CreateNewSlicedSprite (atlasResourcePath, spriteName);
		newSprite.name				= name;
		// The parent is dereferenced here, so this overload requires a non-null parent.
		newSprite.layer 			= parent.gameObject.layer;
		newSprite.transform.parent 	= parent;
		newSprite.transform.localScale 		= scale;
		newSprite.transform.localPosition 	= position;
		AttachCollider(newSprite);
		return(newSprite);
	}
	
	public static GameObject CreateNewLabel(string fontResourcePath, string text, Vector3 position, Vector3 scale, Transform parent, int layer, string name)
	{
		
		GameObject newLabel	 = new GameObject(name);
		
		UIFont tempFont	 	 = (UIFont)Resources.Load(fontResourcePath, typeof(UIFont));
		if(tempFont == null)
		{
			IxnonexDebug.LogError("Incorrect font resource path! Make sure the font has not been moved or deleted");
			// On a bad font path the object is returned without a UILabel and without parent,
			// position or layer being set.
			return newLabel;
		}
		
		UILabel widgetLabel = newLabel.AddComponent<UILabel>();
		widgetLabel.text 	= text;
		widgetLabel.font 	= tempFont;
		widgetLabel.transform.parent = parent;
		widgetLabel.transform.localScale = scale;
		widgetLabel.transform.localPosition = position;
		newLabel.layer		= layer;
		
		return newLabel;
	}
	
	//Creates an exact copy of the GameObject and attempts to destroy everything except UIWidgets associated with it
	//Useful for creating a blur to a screen or for creating a ghost-like highlight
	public static void GhostPulse(GameObject obj)
	{
		GameObject tempGO = (GameObject)GameObject.Instantiate(obj, obj.transform.position, obj.transform.rotation);
		foreach(Component comp in tempGO.GetComponents<Component>())
		{
			// Every non-widget component is destroyed, which leaves only the rendered look of the
			// copy.
			if(!(comp is UIWidget) && !(comp is Transform))
			{
				GameObject.Destroy(comp);
			}
		}
		
		// Children are removed so the ghost copy is a single flat object.
		foreach(Transform child in tempGO.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
		
		// Parenting after Instantiate keeps the world position, and the local scale is then copied
		// from the source.
		tempGO.transform.parent = obj.transform.parent;
		tempGO.transform.localScale = obj.transform.localScale;
	}
	
	public static void DestroyChildren(GameObject obj)
	{
		DestroyChildren(obj.transform);
	}
	
	//Destroy all children
	public static void DestroyChildren(Transform obj)
	{
		foreach(Transform child in obj)
		{
			GameObject.Destroy (child.gameObject);
		}
	}
	
	
	public static void GhostPulse(UIWidget widget)
	{
		UIWidget tempWidget = (UIWidget)GameObject.Instantiate(widget, widget.transform.position, widget.transform.rotation);
		foreach(Component comp in tempWidget.GetComponents<Component>())
		{
			// Every other component is removed, including any other widgets, so only the cloned
			// widget remains.
			if(comp != tempWidget && !(comp is Transform))
			{
				GameObject.Destroy(comp);
			}
		}
		
		foreach(Transform child in tempWidget.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
		
		tempWidget.transform.parent = widget.transform.parent;
	}
	
	//This function is unnecessary if you instantiate a gameObject as a child of another gameObject which then shares its layer
	//In this situation however, its best to invoke this function after instantiating the prefab and assigning its parent
	public static void AssignLayerRecursively(this Transform parent, int layer)
	{
		parent.gameObject.layer = layer;
		
		foreach(Transform child in parent)
		{
			AssignLayerRecursively(child, layer);
		}
	}
	
	
	//Sets the camera currently used by the UI
	public static void SetCurrentUICamera(Camera currentCam)
	{
		CurrentUICamera = currentCam;
	}
	
	//Gets the center of the screen
	public static Vector3 GetScreenCenter()
	{
		// The null check is on CurrentUICamera, which is the camera read here.
		if(CurrentUICamera != null)
		{
			return CurrentUICamera.transform.position;		
		}
		return Vector3.zero;
	}
	
	
	//Translates world coordinates into screen coordinates and returns them
	public static Vector2 TranslateWorldToScreen(GameObject gO, Camera targetCamera)
	{
		return TranslateWorldToScreen(gO.transform, targetCamera);
	}
	
	//Different Definition of of TranslateWorldToScreen so it can accept a World object's transform instead of a gameObject
	public static Vector2 TranslateWorldToScreen(Transform trans, Camera targetCamera)
	{
		Vector3 screenPosition = targetCamera.WorldToScreenPoint(trans.position);
		
		// Depth (z) is dropped, so the result is only the pixel position on screen.
		return new Vector2(screenPosition.x, screenPosition.y);
	}
	
	
	//Functions relating to add removing objects and keeping track of them
	public static void AddToDisableList(GameObject obj)
	{
		// The list is created lazily, which lets all three list methods be called in any order.
		if(DisableList == null)
		{
			DisableList = new List<GameObject>();
		}
		
		// Objects are stored at most once, so one Remove clears an entry.
		if(!DisableList.Contains(obj))
		{
			DisableList.Add(obj);
		}
	}
	
	public static void RemoveFromDisableList(GameObject obj)
	{
		if(DisableList == null)
		{
			DisableList = new List<GameObject>();
		}
		
		DisableList.Remove(obj);
	}
	
	public static bool OnDisableList(GameObject obj)
	{
		if(DisableList == null)
		{
			DisableList = new List<GameObject>();
			return false;
		}
		return DisableList.Contains(obj);
	}
	
	//Sets all UI components on a gameObject to enabled or disabled
	public static void SetUIWidgetRecursively(GameObject obj, bool status)
	{
		if(obj == null)
		{
			return;
		}
		
		// GetComponentsInChildren includes the object itself, so its own panel is set by both
		// steps.
		UIPanel[] UIPanels 	= obj.GetComponentsInChildren<UIPanel>();
		UIWidget[] UIWidgets 	= obj.GetComponentsInChildren<UIWidget>();		
		UIPanel currentPanel	= obj.GetComponent<UIPanel>();
		
		Collider[] colliders = obj.GetComponentsInChildren<Collider>();
		
		if(currentPanel != null)
		{
			currentPanel.enabled = status;
		}
		
		foreach(UIWidget widget in UIWidgets)
		{
			widget.enabled = status;
		}
		
		foreach(UIPanel panel in UIPanels)
		{
			panel.enabled = status;
		}
		
		foreach(Collider coll in colliders)
		{
			coll.enabled = status;
		}
	}
	
	//Grays out the gameObject, it and all its child objects colors to gray if activate is false
	public static void GrayOutWidget(GameObject widget, bool activate)
	{
		UIWidget[] widgets = widget.GetComponentsInChildren<UIWidget>();
		Collider[] collider = widget.GetComponentsInChildren<Collider>();
		foreach(UIWidget iWidget in widgets)
		{
			//Don't recolor labels, you don't want them white or gray, they should be black at all times
			if(iWidget.GetType() != typeof(UILabel))
			{
				GrayOutWidget(iWidget, activate);
			}
		}
		foreach(Collider iCollider in collider)
		{
			// The colliders are enabled or disabled along with the color, so grayed widgets also
			// stop taking clicks.
			iCollider.enabled = activate;
		}
		
		if(widget.collider != null)
		{
			widget.collider.enabled = activate;
		}
	}
	
	//Grays out the widget, turns it into a light gray color
	public static void GrayOutWidget(UIWidget obj, bool activate)
	{
		//122/255 is the RGB value for Gray, the widget's alpha is kept
		if(!activate)
		{
			// 122/255 ≈ 0.478.
			float grayReference = 0.47843137f;
			obj.color = new Color(grayReference, grayReference, grayReference, obj.alpha);
		}
		else
		{
			obj.color = new Color(1,1,1,obj.alpha);
		}
	}
	
	//Gray out only one component, be it a label or a sprite
	public static void GrayOutOnly(GameObject obj, bool grayOut)
	{
		UIWidget baseWidget = obj.GetComponent<UIWidget>();
		List<UIWidget> widgets = new List<UIWidget>();
		
		// GetComponentsInChildren already includes obj, so the base widget shows up twice;
		// recoloring it twice gives the same result.
		widgets.AddRange(obj.GetComponentsInChildren<UIWidget>());
		if(baseWidget != null)
		{
			widgets.Add(baseWidget);
		}
			
		foreach(UIWidget widget in widgets)
		{
			//Don't recolor labels, you don't want them white or gray, they should be black at all times
			if(widget.GetType() != typeof(UILabel))
			{
				GrayOutWidget(widget, grayOut);
			}
		}
	}
	
	//Returns a USprite component
	public static UISprite GetUISprite(GameObject obj)
	{	
		return obj.GetComponent<UISprite>();
	}
	
	//Change the sprites in UISprites
	public static void SetSprite(UISprite sprite, string newSpriteName)
	{
		// An unknown name leaves the sprite unchanged and logs nothing.
		UIAtlas.Sprite newSprite = sprite.atlas.GetSprite(newSpriteName);
		if(newSprite != null)
		{
			sprite.sprite = newSprite;
		}
	}
	
	//Returns the atlas to which the sprite image belongs to
	public static UIAtlas GetSpriteAtlas(UISprite sprite)
	{
		return sprite.atlas;
	}
	
	//Returns a label
	public static UILabel GetUILabel(GameObject obj)
	{
		return obj.GetComponent<UILabel>();
	}
	
	//Gets the world and screen dimensions of the label
	public static Vector2 GetLabelDimensions(UILabel label)
	{
		// Printed size is in font units; multiplying by local scale gives the size as drawn. For
		// example, 40 units at scale 0.5 gives 20.
		float width = (label.font.CalculatePrintedSize(label.processedText, true, UIFont.SymbolStyle.Colored).x) * label.transform.localScale.x;
		float height = (label.font.CalculatePrintedSize(label.processedText, true, UIFont.SymbolStyle.Colored).y) * label.transform.localScale.y;
		return new Vector2(width, height);
	}
	
	//Sets the label's text based on a UILabel
	public static void SetLabelText(UILabel label, string text)
	{
		//Text still holding an ID_ key is ignored
		if(text.Contains("ID_"))
		{
			return;
		}
		else
		{
			label.text = text;
		}
	}
	
	//Sets the lable's text based on the gameObject with a UILabel attached to it
	public static void SetLabelText(GameObject obj, string text)
	{
		//Text still holding an ID_ key is ignored
		if(text.Contains("ID_"))
		{
			return;
		}
		else
		{
			obj.GetComponent<UILabel>().text = text;
		}
	}
	
	//Sets how many pixels before a newline character is inserted
	public static void SetLabelWidth(UILabel label, int width)
	{
		label.lineWidth = width;
	}
	
	//Sets how the label gets justified
	public static void SetLabelJustification(UILabel label, UIWidget.Pivot pivot)
	{
		label.pivot = pivot;
	}
	
	//Shrinks the "label", based on the callee's maximum parameters
	public static void ScaleBestFit(float maxX, float maxY, UILabel label)
	{
		Vector2 dimensions = GetLabelDimensions(label);
		Vector3 transformedScale = Vector3.one;

		// A max of zero means no limit on that axis.
		if(maxX != 0.0f && dimensions.x > maxX)
		{
			// Both axes are scaled by the same ratio of the current scale to keep the aspect.
			transformedScale.x = label.transform.localScale.x * (maxX/dimensions.x);
			transformedScale.y = label.transform.localScale.y * (maxX/dimensions.x);
			label.transform.localScale = transformedScale;
		}
		dimensions = GetLabelDimensions(label);
		
		if(maxY != 0.0f && dimensions.y > maxY)
		{
			transformedScale.y = label.transform.localScale.y * (maxY/dimensions.y);
			transformedScale.x = label.transform.localScale.x * (maxY/dimensions.y);
			label.transform.localScale = transformedScale;
		}
	}
	
	//Finds all widgets attached to an object and its children
	public static UIWidget[] GetUIWidgets(GameObject obj)
	{
		return obj.GetComponentsInChildren<UIWidget>();
	}
	
	//Grabs the correct widget on an object
	public static UIWidget GetUIWidget(GameObject obj)
	{
		return obj.GetComponent<UIWidget>();
	}
	
	//Sets a new color in R, G, B and A
	public static void SetColor(Color color, UIWidget widget)
	{
		widget.color = color;
	}
	
	//Sets a new color with R, G, B and A
	public static void SetColor(float r, float g, float b, float a, UIWidget widget)
	{
		widget.color = new Color(r, g, b, a);
	}
	
	//Recalculates the relative size of the widget based on its bounds
	//and places those dimensions into a vector2
	public static Vector2 CalculateRelativeSize(GameObject obj)
	{
		return CalculateRelativeSize(obj.transform);
	}	
	
	public static Vector2 CalculateRelativeSize(Transform trans)
	{
		Bounds newBounds = NGUIMath.CalculateRelativeWidgetBounds(trans);
		return new Vector2(newBounds.size.x, newBounds.size.y);
	}
	
	//Gets a widget's dimensions, taking into account localScale modification
	public static Vector2 GetWidgetDimensions(UIWidget widget)
	{
		float width = widget.relativeSize.x * widget.transform.localScale.x;
		float height = widget.relativeSize.y * widget.transform.localScale.y;
		
		return new Vector2(width, height);
	}
	
	//Returns the size of the widget, not including any transforms applied
	public static Vector2 GetWidgetAbsoluteDimensions(GameObject go)
	{
		return GetWidgetAbsoluteDimensions(go.transform);
	}
	
	//Returns the size of the widget, not including any transforms applied
	public static Vector2 GetWidgetAbsoluteDimensions(Transform trans)
	{
		Bounds newBounds = NGUIMath.CalculateAbsoluteWidgetBounds(trans);
		return new Vector2(newBounds.size.x, newBounds.size.y);
	}
	
	//Scales an object to best fit dimensions, useful in such as label to drop down list boxes, although there are
	//better ways to have handled this
	public static void ScaleBestFit(UIWidget widget, float maxX, float maxY)
	{
		Vector2 dimensions = GetWidgetDimensions(widget);
		Vector3 transformedScale = Vector3.one;

		if(maxX != 0.0f && dimensions.x > maxX)
		{
			// Both axes are scaled by the same ratio to keep the aspect. For example, width 200
			// with max 100 halves the scale.
			transformedScale.x = widget.transform.localScale.x * (maxX/dimensions.x);
			transformedScale.y = widget.transform.localScale.y * (maxX/dimensions.x);
			widget.transform.localScale = transformedScale;
		}
		// The size is measured again so the height check sees the width fit already applied.
		dimensions = GetWidgetDimensions(widget);
		if(maxY != 0.0f && dimensions.y > maxY)
		{
			transformedScale.y = widget.transform.localScale.y * (maxY/dimensions.y);
			transformedScale.x = widget.transform.localScale.x * (maxY/dimensions.y);
			widget.transform.localScale = transformedScale;
		}
	}
	
	//An interesting way to fit an object into a given space on the screen
	//Much superior function than the one above
	public static void ScaleToTargetRelativeSize(UIWidget widget, float targetX, float targetY)
	{
		Vector2 transformedSize = GetWidgetDimensions(widget);
		// A zero width or height gives an infinite ratio here.
		float xRatio = targetX/transformedSize.x;		
		float yRatio = targetY/transformedSize.y;
		// The smaller ratio is applied to both axes, so the widget fits inside the target without
		// distortion.
		if(xRatio < yRatio)
		{
			widget.transform.localScale *= xRatio;
		}
		else 
			widget.transform.localScale *= yRatio;
	}
	
	//Converts a string object into a Color
	public static Color StringToColor(string color)
	{
		if(color == "red")
		{
			return Color.red;
		}
		else if(color == "blue")
		{
			return Color.blue;
		}
		else if(color == "green")
		{
			return Color.green;
		}
		else if(color == "purple")
		{
			return Color.magenta;
		}
		else if(color == "yellow")
		{
			return Color.yellow;
		}
		// Unknown or null names fall back to white.
		return Color.white;
	}
}
