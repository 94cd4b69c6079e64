/*
 * Shows a reminder with a home button and a daily-chance button. ReceiveEvent records which button
 * was clicked, and Exit reads it to rebuild the menu history when the daily chance was chosen.
 */
using UnityEngine;

public class Menu_ChanceReminder : Menu_Base {
	
	/// <summary>
	/// Name of the last clicked button, read later by Exit.
	/// </summary>
	private string senderName;
	
	public override void Initialize ()
	{
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void Enter (string opParams)
	{	
		UIUtils.SetUIWidgetRecursively(gameObject, true);
	}

	public override void Update ()
	{}

	// Exit is called once when the menu is asked to exit
	public override void Exit ()
	{
		UIUtils.SetUIWidgetRecursively(gameObject, false);
		
		//If player isn't quitting free daily chance, then show menus again
		if(senderName == "btn_daily_chance"){
			// Leaves only Home then Chance in the history after the daily chance is opened from
			// here.
			MenuManager.Instance.ClearMenuHistory();
			MenuManager.Instance.AddToMenuHistory(MenusToDisplay.HomeMenu);
			MenuManager.Instance.AddToMenuHistory(MenusToDisplay.Chance);
		}
	}
	
	public override void ReceiveEvent(MenuEventParam param)
	{
		if(param.eventType == MenuEvents.ButtonClicked)
		{
			senderName = param.sender.name;
			if(param.sender.name == "btn_home"){
				
				
				
				// DisplayBanner decides whether the event menu is shown instead of the home menu.
				if(Ixnonex.NinjaWarrior.Globals.DisplayBanner)
					MenuManager.Instance.ShowMenu(MenusToDisplay.EventMenu, string.Empty);
				else
					MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu, string.Empty);
				
			}else if(param.sender.name == "btn_daily_chance"){
				MenuManager.Instance.ShowMenu(MenusToDisplay.Chance, "free");
			}
			
		}
	}
}
