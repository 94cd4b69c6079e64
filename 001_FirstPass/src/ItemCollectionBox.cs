/*
 * A plain holder pairing a collection box object with its label.
 */
using UnityEngine;
using NinjaWarriorClassLib;

public class ItemCollectionBox
{
	public GameObject collectionBox;
	public UILabel collectionBoxLabel;
}
