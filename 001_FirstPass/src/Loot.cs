using UnityEngine;

/// <summary>
/// Sits on a loot box trigger of a Midoriyama course; PlayerLocomotion records lootTableName when
/// the box is collected.
/// </summary>
public class Loot : MonoBehaviour
{
	public string lootTableName;
}
