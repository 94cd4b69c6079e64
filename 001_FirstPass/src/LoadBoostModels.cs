/*
 * A coroutine loads one prefab per boost ref, one per frame, from Resources at "Art/Props/" plus
 * its assetName. Each prefab is stored in the shared boost models by ref _id, and isDone turns
 * true after the last one.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class LoadBoostModels : MonoBehaviour {

	public bool isDone;

	public void LoadModels()
	{
		StartCoroutine(LoadModelsCo());
	}


	private IEnumerator LoadModelsCo()
	{
		foreach(var boost in InventoryManager.Inventory.boostsRef.Values)
		{
			var boostModel = (GameObject)Resources.Load("Art/Props/" + boost.assetName);
			// Dictionary.Add throws on a duplicate key, so boostModels must not already hold these
			// ids when loading runs.
			InventoryManager.BoostItems.boostModels.Add(boost._id, boostModel);
			yield return Globals.waitForEndOfFrame;
		}
        isDone = true;
	}
}
