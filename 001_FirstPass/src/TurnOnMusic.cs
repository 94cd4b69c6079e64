/*
 * Starts the intro music and finds the "bg_black_end" object; introDone becomes true once that
 * object has been seen and then disappears.
 */
using UnityEngine;

public class TurnOnMusic : MonoBehaviour 
{
	public bool introDone;
	bool levelLoaded;

	GameObject lastItem;

	public TurnOnMusic()
	{
		levelLoaded = false;
		introDone = false;
	}

	void Start()
	{
		AudioController.PlayMusic("IntroMusic");
		foreach(Transform child in transform.parent)
		{
			if(child.name.Equals("bg_black_end"))
			{
				lastItem = child.gameObject;
				break;
			}
		}
	}

	void Update()
	{
		if(lastItem == null)
		{
			if(!levelLoaded)
			{
				lastItem = GameObject.Find("bg_black_end");
			}
			else
			{
				introDone = true;
			}
		}
		else
		{
			levelLoaded = true;
		}
	}
}
