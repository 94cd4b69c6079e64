/*
 * Runs a pick-a-chest reward screen. Enter chooses the purchase type from its parameter string,
 * puts a treasure chest prop under each chest button and sends the reward request to the server at
 * once. The first chest tap reads that button's index and starts RewardItem. RewardItem waits for
 * the reply, opens the chosen chest with the server's reward and empties the other buttons. After
 * that, taps on the center box first skip the chest animation and then, once it has finished,
 * close the screen through Exit.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class Menu_Chance : Menu_Base {
	
	/// <summary>
	/// Enter leaves this unchanged for an unknown parameter or when "free" or "daily" has no
	/// player, and the request is still sent with it; SetGachaType can also overwrite it.
	/// </summary>
	private PurchaseType type = PurchaseType.GachaFree;

	private GameObject centerBox;
	private GameObject comeBackBox;

	private UILabel lblTapToWin;
	private UILabel lblReceived;

	private UILocalize localizeReward;

	private Transform rewardBoxLocator;
	private Transform rewardItemLocator;

	/// <summary>
	/// Cached before any change so Enter can undo the z shift that RewardItem applies to this
	/// collider.
	/// </summary>
	private Vector3 origCenterBoxColliderPos;

	/// <summary>
	/// Index from the last underscore-separated part of the tapped chest button's name; -1 until a
	/// chest is tapped.
	/// </summary>
	private int selected = -1;
	
	/// <summary>
	/// Lets only the first chest tap count until Enter clears it again.
	/// </summary>
	private bool chestChosen = false;

	/// <summary>
	/// Stays null until RewardItem finds the chosen chest; center-box taps are ignored while it is
	/// null.
	/// </summary>
	private RewardChest rewardChest;
	private NWGetGachaReward getGachaReward;
	
	void Awake(){
		
	}
	
	public override void Initialize () {
		centerBox = transform.FindChild("center_box").gameObject;
		comeBackBox = transform.FindChild("come_back_tmr_or_pay").gameObject;
		
		lblTapToWin = centerBox.transform.FindChild("lbl_tap_any_box_to_win").GetComponent<UILabel>();
		lblReceived = centerBox.transform.FindChild("result/lbl_received").GetComponent<UILabel>();
		
		localizeReward = centerBox.transform.FindChild("result/lbl_reward").GetComponent<UILocalize>();
		
		rewardBoxLocator = centerBox.transform.FindChild("reward_box_locator");
		rewardItemLocator = centerBox.transform.FindChild("reward_item_locator");
		
		origCenterBoxColliderPos = centerBox.GetComponent<BoxCollider>().center;
		
		// The menu starts hidden until Enter shows it.
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void Enter (string opParams) {
		
		// This label is handed to ShowRewardCo in RewardItem, so its text is set again on every
		// entry.
		centerBox.transform.FindChild("lbl_tap_any_box_to_win").GetComponent<UILabel>().text = "TAP ANY BOX TO WIN!";
		chestChosen = false;
		rewardChest = null;
		
		BoxCollider bc = centerBox.GetComponent<BoxCollider>();
		// Restores the z that RewardItem moves to -250 on a successful reward.
		bc.center = origCenterBoxColliderPos;
		
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		
		//Get the correct content to show
		if(opParams == "free"){
			
			// Without a player the come-back box is shown instead and type is not updated.
			if(Globals.Player != null){
				UIUtils.SetUIWidgetRecursively(centerBox, true);
				UIUtils.SetUIWidgetRecursively(comeBackBox, false);
				
				type = PurchaseType.GachaFree;
			}else{
				UIUtils.SetUIWidgetRecursively(centerBox, false);
				UIUtils.SetUIWidgetRecursively(comeBackBox, true);
			}
			
		}else if(opParams == "daily"){
			
			if(Globals.Player != null){
				UIUtils.SetUIWidgetRecursively(centerBox, true);
				UIUtils.SetUIWidgetRecursively(comeBackBox, false);
				
				type = PurchaseType.GachaDaily;
			}else{
				UIUtils.SetUIWidgetRecursively(centerBox, false);
				UIUtils.SetUIWidgetRecursively(comeBackBox, true);
			}
			
			
		}else if(opParams == "premium"){
			
			UIUtils.SetUIWidgetRecursively(centerBox, true);
			UIUtils.SetUIWidgetRecursively(comeBackBox, false);
			
			//Premium first chance is different than the regular premium.
			if(TutorialManager.Instance.FirstChanceInst() != null && 
			   !TutorialManager.Instance.FirstChanceInst().rewardSelected){
				
				
				// The tutorial type is used while a first-chance instance exists whose reward is
				// not yet taken; closing this screen sets rewardSelected, so the next premium
				// entry uses GachaPremium.
				type = PurchaseType.GachaTutorial;
			}else{
				type = PurchaseType.GachaPremium;
			}
			
			
		}else{
			// Unknown parameters show the come-back box but still fall through to the chest setup
			// and the server request below.
			UIUtils.SetUIWidgetRecursively(centerBox, false);
			UIUtils.SetUIWidgetRecursively(comeBackBox, true);
		}
		
		//Instaniate chests to all sides
		foreach(EventButton btn in centerBox.GetComponentsInChildren<EventButton>()){
			// The center box carries an EventButton of its own, so it is skipped by name.
			if(btn.name == "center_box")
				continue;
			
			GameObject chest = (GameObject)Instantiate(Resources.Load("Art/Props/Props_TreasureChest_Reward"));
			chest.transform.parent = btn.transform;
			// Puts the chest half the button collider's width below its center, plus 5; for
			// example, an x extent of 60 gives y = -55.
			chest.transform.localPosition = new Vector3(0, -btn.collider.bounds.extents.x + 5f, -50);
		}
		
		// The reward labels stay hidden until the chest reveal turns them on.
		UIUtils.SetUIWidgetRecursively(localizeReward.gameObject, false);
		UIUtils.SetUIWidgetRecursively(lblReceived.gameObject, false);
		
		//Turn on top bar
		TopBar.instance.ShowBanner(true);
		TopBar.instance.SetBannerText(Localization.instance.Localize("ID_CHANCE_HEADER"));
		
		//Send request to server
		getGachaReward = new NWGetGachaReward();
		// The request goes out before any chest is picked, so the choice does not affect the
		// reward and RewardItem only waits for the reply.
		getGachaReward.Send(type);
	}
	
	public override void Update ()
	{}

	// Exit is called once when the menu is asked to exit
	public override void Exit ()
	{
		// Destroys the parent object of every Renderer under the menu, which removes the chest
		// props spawned in Enter.
		var renderers = transform.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers) {
			if (renderer != null)
				GameObject.Destroy(renderer.transform.parent.gameObject);
		}
		
		AudioController.Stop("Chance");
		
		rewardChest = null;
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void ReceiveEvent(MenuEventParam param)
	{
		if(param.eventType == MenuEvents.ButtonClicked)
		{
			// Chest buttons are found by "btn_chance" in the lower-cased name, and chestChosen
			// drops every tap after the first.
			if(param.sender.name.ToLower().Contains("btn_chance") && !chestChosen){
				chestChosen = true;
				
				//Get the chest index.
				string[] btnName = param.sender.name.Split(new char[]{'_'});
				// "btn_chance_2" gives selected = 2; int.Parse throws if the last part is not a
				// number.
				selected = int.Parse(btnName[btnName.Length-1]);
				
				//Start coroutine to reveal chest and get reward.
				StartCoroutine(RewardItem());
			}else if(param.sender.name == "center_box" && rewardChest != null){
				// The first tap only skips the animation; later taps close the screen once
				// doneLerping is true, and taps in between do nothing.
				if(rewardChest.skipLerping == false){
					rewardChest.skipLerping = true;
				}else if(rewardChest.doneLerping){
					// The home menu is shown only in the main-menu scene; elsewhere the screen
					// just exits.
					if(Application.loadedLevelName == "ninjawarrior_mainmenu")
						MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu, string.Empty);
					
					if(TutorialManager.Instance.FirstChanceInst() != null){
						TutorialManager.Instance.FirstChanceInst().rewardSelected = true;
					}
					
					Exit();
				}
			}
			
			
		}
	}
	
	IEnumerator RewardItem(){
		// Raises the loading screen's pending-request count, which is lowered again once the
		// request is done.
		NetworkLoadingScreen.AddPendingNetworkRequest();
		
		while(!getGachaReward.isDone)
			yield return Globals.waitForEndOfFrame;
		
		NetworkLoadingScreen.RemovePendingNetworkRequest();
		
		if(getGachaReward.success){
			
			//Show animations & reward
			foreach(EventButton button in centerBox.GetComponentsInChildren<EventButton>()){
				if(button.name == "center_box")
					continue;
				
				string[] btnName = button.name.Split(new char[]{'_'});
				int i = int.Parse(btnName[btnName.Length-1]);
				
				// Matches buttons with the same name parse as ReceiveEvent.
				if(i == selected){
					rewardChest = button.GetComponentInChildren<RewardChest>();
					AudioController.Play("Chance");
					StartCoroutine(button.GetComponentInChildren<RewardChest>().ShowRewardCo(getGachaReward.reply.reward, rewardBoxLocator, rewardItemLocator, lblTapToWin, localizeReward, lblReceived));
				}else{
					//Destroy the other chests except for the center box.
					UIUtils.DestroyChildren(button.gameObject);
				}
			}
			
			BoxCollider bc = centerBox.GetComponent<BoxCollider>();
			// Moves the center collider's z to -250; Enter puts back the cached center.
			bc.center = new Vector3(bc.center.x, bc.center.y, -250);
			
		}else{
			// On failure the home menu is shown, and chestChosen stays true until the next Enter.
			MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu, string.Empty);
		}
	}
	
	/// <summary>
	/// Draws a whole number from 0 to 99 and walks percentage buckets: with {70,25,5} a draw of 80
	/// passes 70, leaves 10 (less than 25), and returns 1; a draw past the sum returns 0.
	/// </summary>
	private int GetRandomRarity(float[] chances){
		System.Random rand = new System.Random();
		float chance = rand.Next(100);
		
		int index = 0;
		
		for(int i = 0; i < chances.Length; i++){
			if(chance < chances[i]){
				index = i;
				break;
			}
			
			chance -= chances[i];
		}
		
		return index;
	}
	
	/// <summary>
	/// Enter overwrites this value for "free" and "daily" when a player exists, and always for
	/// "premium".
	/// </summary>
	public void SetGachaType(PurchaseType gt){
		type = gt;
	}
}
