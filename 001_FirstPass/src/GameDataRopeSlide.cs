/*
 * Holds a slide speed and a time value as plain tunable fields.
 */
using UnityEngine;

public class GameDataRopeSlide : MonoBehaviour 
{
	public float slideSpeed = 15.0f;
	public float legUpTime = 0.75f;
}
