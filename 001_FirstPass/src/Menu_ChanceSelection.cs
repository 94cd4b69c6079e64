/*
 * Offers a daily chance, paid in coins but free once per UTC day, and a rare chance paid in gems.
 * Initialize fills the cost labels from the server globals. Enter hides the coin cost when the
 * last gacha was not today. Each button starts a coroutine that checks the date and balance again,
 * then either opens the Chance menu with "free", "daily" or "premium" or shows a popup.
 */
using UnityEngine;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using System;
using System.Collections;
using System.Collections.Generic;

public class Menu_ChanceSelection : Menu_Base {
	
	private Transform lblDaily;
	
	private GameObject lblDailyCost;
	private GameObject lblDailyCoinsNum;
	private GameObject sprDailyCoins;
	
	private Vector3 dailyLblPos;
	
	/// <summary>
	/// Set to false when Enter starts and to true when it ends; read through IsDone.
	/// </summary>
	private bool isDone;

	public override void Initialize ()
	{
		isDone = false;
		
		lblDaily = transform.FindChild("btn_daily/lbl_free_daily_chance");
		
		lblDailyCost = transform.FindChild("btn_daily/lbl_cost").gameObject;
		lblDailyCoinsNum = transform.FindChild("btn_daily/lbl_coins_num").gameObject;
		sprDailyCoins = transform.FindChild("btn_daily/spr_img_coins").gameObject;
		
		// Cached so Enter can put the label back when the daily chance is not free.
		dailyLblPos = lblDaily.localPosition;
		
		//Setup the cost values
		lblDailyCoinsNum.GetComponent<UILabel>().text = Globals.MongoGlobals.gachaDailyCoinCost.ToString();
		transform.FindChild("btn_rare/lbl_gem_num").GetComponent<UILabel>().text = Globals.MongoGlobals.gachaPremiumGemCost.ToString();
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void Enter (string opParams) {
		isDone = false;
		
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		// A last-gacha date other than today's UTC date means the daily chance is free, so the
		// coin widgets are hidden and the label is moved to the center.
		if(System.DateTime.UtcNow.Date != Globals.Player.Data.dateLastGacha.Date){
			UIUtils.SetUIWidgetRecursively(lblDailyCost, false);
			UIUtils.SetUIWidgetRecursively(lblDailyCoinsNum, false);
			UIUtils.SetUIWidgetRecursively(sprDailyCoins, false);
			
			lblDaily.localPosition = new Vector3(0, 0, -1);
		}else
			lblDaily.localPosition = dailyLblPos;
		
		//Turn on top bar
		TopBar.instance.ShowBanner(true);
		TopBar.instance.SetBannerText(Localization.instance.Localize("ID_CHANCE_HEADER"));
		
		isDone = true;
	}

	public override void Update ()
	{}

	// Exit is called once when the menu is asked to exit
	public override void Exit ()
	{
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void ReceiveEvent(MenuEventParam param)
	{
		if(param.eventType == MenuEvents.ButtonClicked)
		{
			switch(param.sender.name){
				
			case "btn_daily":
				AudioController.Play(Globals.menuClickSound);
			
				StartCoroutine(DailyChanceCo());
			
				break;
				
			case "btn_rare":
				AudioController.Play(Globals.menuClickSound);
				
				StartCoroutine(RareChanceCo());
				
				break;
			}
		}
	}
	
	public bool IsDone(){
		return isDone;
	}
	
	public GameObject GetParentUI(){
		return gameObject;
	}
	
	IEnumerator DailyChanceCo(){
		
		//Check if they can still get the reward
		if(Globals.Player.Data.dateLastGacha.Date != System.DateTime.UtcNow.Date){
			//Free chance :D
			MenuManager.Instance.ShowMenu(MenusToDisplay.Chance, "free");
			
			yield break;
		}
		
		//Otherwise we check daily chance...
		if(Globals.Player.Data.countCoins < Globals.MongoGlobals.gachaDailyCoinCost){
			//Not enough coins
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, 
				"Daily Chance", 
				"You don't have enough coins!");
			while(!PopupManager.DecisionMade())
				yield return Globals.waitForEndOfFrame;
			
			// The decision is read only to finish the popup; its value is discarded.
			PopupManager.GetDecision();
			
		}else{
			//We got no issues so show chance paying with coins
			MenuManager.Instance.ShowMenu(MenusToDisplay.Chance, "daily");
		}
	}
	
	IEnumerator RareChanceCo(){
		
		// Same gem check for the rare chance; Menu_Chance may still turn "premium" into the
		// tutorial type.
		if(Globals.Player.Data.countGems < Globals.MongoGlobals.gachaPremiumGemCost){
			//Not enough gems
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, 
				"Rare Chance", 
				"You don't have enough gems!");
			while(!PopupManager.DecisionMade())
				yield return Globals.waitForEndOfFrame;
			
			PopupManager.GetDecision();

		}else{
			//We got no issues so show chance paying with gems
			MenuManager.Instance.ShowMenu(MenusToDisplay.Chance, "premium");
		}
		
	}
}
