/*
 * On click, looks up the Chance menu once per frame until its component is found, then sets that
 * menu's gacha type to chanceType.
 */
using NinjaWarriorClassLib;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SetChanceType : MonoBehaviour {
	
	private Menu_Chance chanceMenu;
	
	public PurchaseType chanceType;
	
	void OnClick(){
		StartCoroutine(GetChanceMenu());
	}
	
	IEnumerator GetChanceMenu(){
		while(chanceMenu == null){
			// The lookup is retried every end of frame while chanceMenu is null.
			chanceMenu = MenuManager.Instance.GetMenu(MenusToDisplay.Chance).GetComponent<Menu_Chance>();
			yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		}
		
		chanceMenu.SetGachaType(chanceType);
	}
}
