using UnityEngine;

/// <summary>
/// Turns an item model shown in the menus about its vertical axis.
/// </summary>
public class Spin : MonoBehaviour
{
	public float degreesPerSecond = 45f;

	void Update()
	{
		transform.Rotate(Vector3.up, degreesPerSecond * Time.deltaTime);
	}
}
