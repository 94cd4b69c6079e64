// Stand-in for NGUI 2.x UIInput: holds its text, shows it on its label, and on submit sends OnSubmit with the text to its event receiver (else its own object).
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public string defaultText = "";
	public GameObject eventReceiver;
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

	// Host-facing: the player typed text into the UIInput on go and pressed return.
	public static void Type(GameObject go, string text)
	{
		UIInput input = go.GetComponent<UIInput>();
		input.text = text;
		(input.eventReceiver ?? go).SendMessage("OnSubmit", text, SendMessageOptions.DontRequireReceiver);
	}
}
