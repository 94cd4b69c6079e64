/*
 * Captures the starting sun and ambient lighting at Start and exposes itself through a static
 * field. It also provides coroutines, run by callers' StartCoroutine, that ease the sun light and
 * RenderSettings.ambientLight toward target values. transitiontime is a speed: each frame closes
 * the fraction transitiontime*Time.deltaTime of the remaining gap.
 */
using UnityEngine;
using System.Collections;

public class ControlTheLight : MonoBehaviour {

	public Color startDirectionalLightColor;
	public Color startAmbientLightColor;
	public float startDirectionalIntensity;
	
	private Light dirLight;
	public static ControlTheLight LIGHTCONTROLMASTER;
	
	// Use this for initialization
	void Start () {
		// The new name is what ChangeTheLights looks up with GameObject.Find.
		LIGHTCONTROLMASTER = this.GetComponent<ControlTheLight>();
		this.gameObject.name = "TheSun";
		startAmbientLightColor = RenderSettings.ambientLight;
		dirLight = transform.GetComponent<Light>();
		startDirectionalLightColor = dirLight.color;
		startDirectionalIntensity = dirLight.intensity;
	}
	
	public IEnumerator ChangeTheLights(Color newcolor,float newintensity, float transitiontime){
		Light l = (Light)GameObject.Find("TheSun").transform.GetComponent<Light>();
		// Color converts to Vector4, so the loop ends when RGBA is within 0.01; with
		// transitiontime 2 and deltaTime 0.02, each frame closes 4% of the gap.
		while(Vector4.Distance(l.color,newcolor)>0.01f){
			l.color = Color.Lerp(l.color,newcolor,transitiontime*Time.deltaTime);			
			l.intensity = Mathf.Lerp(l.intensity,newintensity,transitiontime*Time.deltaTime);
			yield return null;
		}
	}
		
	public IEnumerator ChangeTheLights(Color newcolor,float newintensity, float transitiontime,Color newambientcolor){
		Light l = (Light)GameObject.Find("TheSun").transform.GetComponent<Light>();
		while(Vector4.Distance(l.color,newcolor)>0.01f){
			l.color = Color.Lerp(l.color,newcolor,transitiontime*Time.deltaTime);			
			l.intensity = Mathf.Lerp(l.intensity,newintensity,transitiontime*Time.deltaTime);
			RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight,newambientcolor ,transitiontime*Time.deltaTime);	
			yield return null;
		}
	}
	
	public IEnumerator ChangeTheLights(float transitiontime, Color newambientcolor)
	{
		while(Vector4.Distance(RenderSettings.ambientLight,newambientcolor)>0.01f){
			RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, newambientcolor ,transitiontime*Time.deltaTime);	
			yield return null;
		}
	}
}
