// Stand-in for NGUI 2.x UIInput: holds its text, shows it on its label, and on submit sends functionName (OnSubmit) with the text to its event receiver.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	public string defaultText = "";
	string mText;

	public string text
	{
		get { return mText ?? ""; }
		set
		{
			mText = value;
			if (label == null) label = GetComponentInChildren<UILabel>();
			if (label != null) label.text = string.IsNullOrEmpty(value) ? defaultText : value;
		}
	}

	public void Submit()
	{
		current = this;
		(eventReceiver != null ? eventReceiver : gameObject).SendMessage(functionName, text, SendMessageOptions.DontRequireReceiver);
		current = null;
	}

	// Host-facing: the player typed text into the UIInput on go and pressed return.
	public static void Type(GameObject go, string text)
	{
		UIInput input = go.GetComponent<UIInput>();
		input.text = text;
		input.Submit();
	}
}
