/*
 * On start, attaches the Google billing manager and event listener components to this object, then
 * initializes billing with automatic signature verification.
 */
using UnityEngine;

public class AndroidIAPManager : MonoBehaviour {

	// Use this for initialization
	public void Start () {

		this.gameObject.AddComponent<GoogleIABManager>();
		this.gameObject.AddComponent<GoogleIABEventListener>();

		GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_KEY");
		GoogleIAB.setAutoVerifySignatures(true);
	}
}
