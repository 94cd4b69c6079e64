/*
 * Acts as the entry menu for multiplayer: it shows the random-opponent price, and a click on the
 * random-opponent button checks coins and then an active shield before opening the random-opponent
 * menu. A coin shortfall or an active shield each raises a confirmation popup. Each popup runs as
 * a coroutine that polls PopupManager at every end of frame until a choice is made. isDrawDone is
 * false during setup and exit, and becomes true only once Enter has finished showing the widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class Menu_MultiplayerSelect : Menu_Base 
{
	public Menu_MultiplayerSelect () {}
	public bool isDrawDone {get; private set;}
	public override void Initialize()
	{
		isDrawDone = false;
		
		transform.FindChild("center_box/btn_random_opp/lbl_price").GetComponent<UILabel>().text = 
			Globals.GetRandomOpponentCost().ToString();
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

	public override void Enter(string opParams)
	{
		isDrawDone = false;
		
		// Any parameter containing "back" drops the chosen opponent. The random-opponent menu
		// redraws an existing Globals.multiplayerOpponent rather than starting fresh, so clearing
		// it makes that menu begin from its entry state.
		if (opParams.Contains("back"))
		{
			Globals.multiplayerOpponent = null;
		}
		
		
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		isDrawDone = true;
	}

	public override void Update()
	{
		
	}

	public override void Exit()
	{
		isDrawDone = false;
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

	public override void ReceiveEvent(Menu_Base.MenuEventParam param)
	{
		if (param.eventType == MenuEvents.ButtonClicked)
		{
			if (param.sender.name == "btn_random_opp")
			{
				// The coin check here uses the same Globals.GetRandomOpponentCost() that the
				// price label shows.
				if (Globals.Player.Data.countCoins < Globals.GetRandomOpponentCost())
				{
					StartCoroutine(NotEnoughCoinsCo());
				}
				else if (Globals.Player.Data.dateShieldOver > DateTime.UtcNow)
				{
					// The shield counts as active only while its end time is still in the future.
					StartCoroutine(ConfirmShieldLossCo());	
				}
				else
				{
		        	MenuManager.Instance.ShowMenu(MenusToDisplay.RandomOpponent, string.Empty);
				}
			}
		}
	}
	
	public GameObject GetParentUI()
	{
		return gameObject.transform.FindChild("center_box").gameObject;	
	}
	
	IEnumerator NotEnoughCoinsCo()
	{
		string messagePrompt = "You don't have enough coins, go to the store to buy some?";
		PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, "Go To Store?", messagePrompt);
		
		while (!PopupManager.DecisionMade())
			yield return Globals.waitForEndOfFrame;
		
		if (PopupManager.GetDecision()) {}
	}

	IEnumerator ConfirmShieldLossCo()
	{
		PopupManager.CreatePopup(Popup.PopupTypes.ConfirmationPopup, "Shield Loss", 
			"WARNING! You currently have a shield up. If you challenge an opponent " +
			"you will lose your shield. Continue anyway?");
				
		while (!PopupManager.DecisionMade())
			yield return Globals.waitForEndOfFrame;
		
		if (PopupManager.GetDecision())
		{
			// Accepting ends the shield by moving its end time to now, so the shield check above
			// no longer fires. The top bar flag is raised before the random-opponent menu opens.
			Globals.Player.Data.dateShieldOver = DateTime.UtcNow;
			TopBar.newShieldPurchased = true;
			MenuManager.Instance.ShowMenu(MenusToDisplay.RandomOpponent, string.Empty);
		}
	}
}
