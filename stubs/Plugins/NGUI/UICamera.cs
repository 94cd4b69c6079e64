// Stand-in for NGUI 2.x UICamera: no raycasts; the host hands a tap on to an object as NGUI would (OnPress(true), OnPress(false), OnClick).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static GameObject selectedObject;

	// Host-facing: the player tapped go.
	public static void Tap(GameObject go)
	{
		selectedObject = go;
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}
