using UnityEngine;
using Ixnonex.NinjaWarrior;

public class StageTargetTime : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Formats minutes:seconds:hundredths; e.g. 75.456 s gives 1:15:45.
		gameObject.GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}",
			(int)(Globals.stageBestTime / 60),
			(int)(Globals.stageBestTime % 60),
			(int)(Globals.stageBestTime * 100 % 100));
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
