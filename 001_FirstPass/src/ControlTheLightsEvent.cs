/*
 * Starts a lighting transition on the shared ControlTheLight instance when an object tagged player
 * enters this trigger or when Space is released, picking the ChangeTheLights overload from
 * whatToChange. The coroutines are started on this component, so their lifetime follows this
 * object rather than the light. With resetToStartColor set, the trigger path eases back to the
 * values ControlTheLight captured at Start instead of the new ones configured here.
 */
using UnityEngine;

public class ControlTheLightsEvent : MonoBehaviour 
{
	//what should be changed
	public WhatToDo whatToChange;
	public enum WhatToDo{
		ChangeAllLights,
		ChangeDirectionalLightOnly,
		ChangeAmbientLightOnly,
	}
	public bool resetToStartColor;  //after eventtriggered it changes back to default color
	//transition time
	public float transitionTime = 1.0f;
	//new light color
	public Color newLightColor;
	//new intensity
	public float newLightIntensity;
	//ambient light color
	public Color newAmbientLightColor;
	private ControlTheLight lightMaster;
	// Use this for initialization
	void Start () {
		// This depends on ControlTheLight.Start having run first; OnTriggerEnter and the Space
		// key take the instance again if it is still null.
		lightMaster = ControlTheLight.LIGHTCONTROLMASTER;
	}
	
	/// <summary>
	/// Draws two half-transparent cubes of half the object's width in the editor, the new sun color
	/// to the left and the new ambient color to the right along world x; with localScale.x 4 they
	/// are 2 wide and centered 2 units either side.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = new Color(newLightColor.r, newLightColor.g, newLightColor.b, 0.5f);
		Gizmos.DrawCube(new Vector3(transform.position.x - (transform.localScale.x*0.5f), transform.position.y, transform.position.z) , 
		                new Vector3((transform.localScale.x * 0.5f), transform.localScale.y, transform.localScale.z));
		
		Gizmos.color = new Color(newAmbientLightColor.r, newAmbientLightColor.g, newAmbientLightColor.b, 0.5f);
		Gizmos.DrawCube(new Vector3(transform.position.x + (transform.localScale.x*0.5f), transform.position.y, transform.position.z) , 
		                new Vector3((transform.localScale.x * 0.5f), transform.localScale.y, transform.localScale.z));
	}
	
	// Update is called once per frame
	void Update () {
		// The Space key path always applies the new values configured here; resetToStartColor is
		// only read on the trigger path.
		if(Input.GetKeyUp(KeyCode.Space))
		{
			if(lightMaster==null)
			{
				lightMaster = ControlTheLight.LIGHTCONTROLMASTER;
			}
			print("Should Start Changing The Lights " + lightMaster.transform.name);
			
			// Each enum value maps to one overload: all lights passes both colors, directional
			// only leaves ambient untouched, and ambient only leaves the sun untouched.
			switch(whatToChange)
			{
				case WhatToDo.ChangeAllLights:
				StartCoroutine(lightMaster.ChangeTheLights(newLightColor, newLightIntensity, transitionTime, newAmbientLightColor));
				break;
				
				case WhatToDo.ChangeAmbientLightOnly:
				StartCoroutine(lightMaster.ChangeTheLights(transitionTime, newAmbientLightColor));
				break;
				
				case WhatToDo.ChangeDirectionalLightOnly:
				StartCoroutine(lightMaster.ChangeTheLights(newLightColor, newLightIntensity, transitionTime));
				break;
			}
		}
	}
	
	void OnTriggerEnter(Collider col)
	{
		if(lightMaster==null)
		{
			lightMaster = ControlTheLight.LIGHTCONTROLMASTER;
		}
		
		// Lowercasing makes the tag test case-insensitive, so Player and PLAYER both match.
		if(col.gameObject.tag.ToLower().Equals("player"))
		{
			// Each reset case mirrors the forward case but reads the start values stored on the
			// light controller.
			if(resetToStartColor)
			{
				//play it back to start colors
				switch(whatToChange)
				{
					case WhatToDo.ChangeAllLights:
					StartCoroutine(lightMaster.ChangeTheLights(lightMaster.startDirectionalLightColor, lightMaster.startDirectionalIntensity, transitionTime, lightMaster.startAmbientLightColor));
					break;
					
					
					case WhatToDo.ChangeAmbientLightOnly:
					StartCoroutine(lightMaster.ChangeTheLights(transitionTime, lightMaster.startAmbientLightColor));
					break;
					
					
					case WhatToDo.ChangeDirectionalLightOnly:
					StartCoroutine(lightMaster.ChangeTheLights(lightMaster.startDirectionalLightColor, lightMaster.startDirectionalIntensity, transitionTime));
					break;
				}
			}
			else
			{
				switch(whatToChange)
				{
						case WhatToDo.ChangeAllLights:
						StartCoroutine(lightMaster.ChangeTheLights(newLightColor, newLightIntensity, transitionTime, newAmbientLightColor));
						break;
						
						case WhatToDo.ChangeAmbientLightOnly:
						StartCoroutine(lightMaster.ChangeTheLights(transitionTime, newAmbientLightColor));
						break;
						
						case WhatToDo.ChangeDirectionalLightOnly:
						StartCoroutine(lightMaster.ChangeTheLights(newLightColor, newLightIntensity, transitionTime));
						break;
				}
			}
		}
	}
}
