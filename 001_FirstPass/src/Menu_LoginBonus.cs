/*
 * Shows the login bonus calendar, requests the day's reward and then opens a reward popup.
 * Initialize caches the 30 day boxes and hides the screen. Enter shows the screen, sends the
 * reward request and starts highlighting the boxes. A button click waits for that request, then
 * picks the popup text from the loot type or falls back to the home menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Menu_LoginBonus : Menu_Base {

	private GameObject drgPanel;
	private List<TweenColor> dailyEventButton = new List<TweenColor>();
	private NWRewardLoginBonus reward = new NWRewardLoginBonus();
	
	
	public override void Initialize()
    {
		drgPanel = transform.FindChild("center_box/scrn_login_bonus_screen").gameObject;
		
		Transform uiCenterContainer = transform.FindChild("center_box/scrn_login_bonus_screen/tbl_calendar_boxes");
		for (int i = 0; i < 30; i++)
        {
			// Boxes are found by two-digit names, NW_UI_LOGIN_BONUS_BOX_00 to _29, so list index i
			// is box i.
			dailyEventButton.Add(uiCenterContainer.FindChild("NW_UI_LOGIN_BONUS_BOX_"+i.ToString("00")+"/spr_whitebox").GetComponent<TweenColor>());
		}
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
		
		int day = (int)Ixnonex.NinjaWarrior.Globals.Player.Data.countLogin;
				
		// The tracking event fires when Initialize runs while the login count is exactly 7.
		if( day == 7)
		{
			Partytrack.sendEvent("7day");
		}
	}//end Initialize
	
	
	public override void Enter (string opParams)
    {	
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		// The request is sent on each Enter; DisplayDailyBonus only polls its isDone and success.
		reward.Send();
		
		TopBar.instance.ShowBackArrow(false);
		TopBar.instance.ShowHomeButton(false);
		TopBar.instance.EnableCurrencyButtons(false);
		
		MainMenu.avatarStage.ShowStage(false);

		StartCoroutine( TweenColorsCo() );		
		
	}//end Enter
	
	
	public override void Update ()
    {

	}//end Update
	
	
	public override void Exit ()
    {
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}//end Exit
	
	
	public override void ReceiveEvent (MenuEventParam param)
    {
		// Any button click starts the wait, and each click starts another coroutine.
		if(param.eventType == MenuEvents.ButtonClicked)
        {
			StartCoroutine(DisplayDailyBonus());
		}
	}//end ReceiveEvent
	
	
	private IEnumerator DisplayDailyBonus()
    {
		//Wait until request is done
		while(!reward.isDone)
        {
            yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		}
		
		if(reward.success) //request is done and successful,open up the reward box
        {
			Menu_RewardPopup popUp = MenuManager.Instance.GetMenu(MenusToDisplay.RewardPopup) as Menu_RewardPopup;
			// Flagged before ShowMenu, so the popup has it when it opens.
			popUp.toChanceScreen = true;
			if( reward.reply.lootContainer.type == NinjaWarriorClassLib.LootType.Item)
            {
				MenuManager.Instance.ShowMenu(MenusToDisplay.RewardPopup, reward.reply.lootContainer.item._id.ToString()+"|"+reward.reply.lootContainer.item.itemType.ToString());
            }
			else if( reward.reply.lootContainer.type == NinjaWarriorClassLib.LootType.Coin)
			{
				// Coin and gem rewards reuse the popup's "text|itemType" format, with Reward
				// as the type.
				MenuManager.Instance.ShowMenu(MenusToDisplay.RewardPopup, reward.reply.lootContainer.moneyValue.ToString()+" coins|"+NinjaWarriorClassLib.ItemType.Reward.ToString());
			}
			else if( reward.reply.lootContainer.type == NinjaWarriorClassLib.LootType.Gem)
			{
				MenuManager.Instance.ShowMenu(MenusToDisplay.RewardPopup, reward.reply.lootContainer.moneyValue.ToString()+" gems|"+NinjaWarriorClassLib.ItemType.Reward.ToString());
			}
		}
		else
		{
			// A failed request skips the popup and goes straight to the home menu.
			MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu, string.Empty);
		}
		
	}//end DisplayDailyBonus
	
	
    private IEnumerator TweenColorsCo()
    {
		// countLogin is one-based, so it is shifted to a zero-based index into the 30 boxes.
		int curDay = Mathf.Clamp((int)Ixnonex.NinjaWarrior.Globals.Player.Data.countLogin - 1, 0, dailyEventButton.Count - 1);
		
		// move drgPanel toward day
		Vector3 newPos = drgPanel.transform.worldToLocalMatrix.MultiplyPoint3x4( dailyEventButton[curDay].transform.position );
		// Only the vertical offset is kept. The panel springs to minus a quarter of it with
		// strength 1.5, scrolling toward the current day's box.
		newPos.x = 0f;
		newPos.z = 0f;
		SpringPanel.Begin( drgPanel, -newPos/4, 1.5f );
			
		// tween colors
		for( int i=0; i<dailyEventButton.Count; ++i )
		{
			// Days after curDay keep the TweenColor's existing target color.
			if( i == curDay )
			{
				// current day
				dailyEventButton[i].to = Color.yellow;
			}
			else if( i < curDay )
			{
				// past
				dailyEventButton[i].to = Color.gray;
			}
			
			dailyEventButton[i].enabled = true;
			
			// Each box starts 0.25 seconds after the previous one, so the 30 boxes take about 7.5
			// seconds.
			yield return new WaitForSeconds(0.25f);
		}
	}//end TweenColors

}//end Menu_LoginBonus
