/*
 * After waiting initialDelay seconds, starts two coroutines that ease this object's Light color
 * and intensity and RenderSettings.ambientLight toward the configured end values. Each coroutine
 * ends once its color is within 0.01 of the target.
 */
using UnityEngine;
using System.Collections;

public class LightController : MonoBehaviour {
	
	private float currentSunIntensity;
	public Color endAmbientColor;
	public Color endSunColor;
	public float ambientChangeTime;
	public float sunChangeTime;
	public float initialDelay;
	public float endSunIntensity;
	
	private float currentAmbientTime;
	private float currentSunTime;
	
	private float startCounter;
	
	private Color currentAmbientColor;
	private Color currentLightColor;
	
	// Use this for initialization
	void Start () 
	{
		currentLightColor = gameObject.GetComponent<Light>().color;
		currentAmbientColor = Color.white;
	}
	
	// Update is called once per frame
	void Update () 
	{	
		// Setting startCounter to -1 after launch makes the coroutines start only once.
		if(startCounter >= 0)
		{
			startCounter += Time.deltaTime;
			if(startCounter >= initialDelay)
			{
				StartCoroutine(ChangeSunColor());
				StartCoroutine(ChangeAmbientColor());
				startCounter = -1;
			}
		}
	}
	
	IEnumerator ChangeSunColor()
	{
		while(Vector4.Distance(currentLightColor, endSunColor) > 0.01f)
		{
			Light sun = gameObject.GetComponent<Light>();
			currentSunTime = currentSunTime + Time.deltaTime;
			// The blend factor grows with elapsed time: with sunChangeTime 10 and deltaTime 0.02,
			// after 5 seconds each frame closes 0.5*0.02 = 1% of the gap, so the change speeds up.
			currentLightColor = Color.Lerp(currentLightColor, endSunColor, currentSunTime/sunChangeTime*Time.deltaTime);
			// currentSunIntensity begins at 0, not at the light's intensity, so intensity is eased
			// up from zero.
			currentSunIntensity = Mathf.Lerp(currentSunIntensity, endSunIntensity, currentSunTime/sunChangeTime*Time.deltaTime);
			sun.color = currentLightColor;
			sun.intensity = currentSunIntensity;
			yield return null;
		}
	}
	
	IEnumerator ChangeAmbientColor()
	{
		while(Vector4.Distance(RenderSettings.ambientLight, endAmbientColor) > 0.01f)
		{
			currentAmbientTime = currentAmbientTime + Time.deltaTime;
			RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, endAmbientColor, currentAmbientTime/ambientChangeTime*Time.deltaTime);
			yield return null;
		}
	}
}
