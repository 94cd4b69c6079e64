/*
 * Shows level-up rewards one at a time from a queue of level entries. Enter(NWPlayerLevelDataList)
 * stores the list, makes the popup visible and either fills the labels from the first entry or
 * closes at once if the list is empty. FillLabels consumes the entry it shows, so each OK click in
 * ReceiveEvent either shows the next entry or, once the queue is empty, calls Exit.
 * levelUpPopupActive is true between Enter and Exit.
 */
using UnityEngine;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class Menu_LevelUpPopup : Menu_Base {
	UILabel 			rewardLabel;
	UILabel				congratsDescLabel;
	UILabel				slotsLabel;
	UISprite			rewardIcon;
	NWPlayerLevelDataList levelDataList;
	public bool			levelUpPopupActive = false;
	
	public override void Initialize ()
	{
		rewardLabel		 = transform.FindChild("center_box/lbl_reward_label").GetComponent<UILabel>();
		congratsDescLabel= transform.FindChild("center_box/lbl_congratulation_desc").GetComponent<UILabel>();
		slotsLabel		 = transform.FindChild("center_box/lbl_+5_slots").GetComponent<UILabel>();
		rewardIcon		 = transform.FindChild("center_box/spr_reward_avatar_part").GetComponent<UISprite>();
		levelDataList	 = new NWPlayerLevelDataList();
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void Enter (string opParams)
	{
	}
	
	public void Enter (NWPlayerLevelDataList lvlDataList)
	{
		levelUpPopupActive = true;
		// Only z changes; x and y keep their current values.
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -5);
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		// The stored list shares its data with the caller, so entries removed in FillLabels are
		// gone from the caller's list as well.
		levelDataList = lvlDataList;
		if(levelDataList.data.Count > 0){
			FillLabels();
		}
		else{
			// An empty queue closes the popup straight away, so nothing is ever shown for it.
			Exit ();	
		}
	}
	
	private void FillLabels()
	{
		// Always the front of the queue; FillLabels removes it at the end, so the next call sees
		// the following level.
		NWPlayerLevelData data = levelDataList.data[0];
		
		congratsDescLabel.text = "You are LEVEL " + data.level + "!";
		
		// The slots label is hidden for every entry, whatever the reward.
		UIUtils.SetUIWidgetRecursively(slotsLabel.gameObject, false);
		
		// Only one reward line is shown, in this precedence: item, then coins, gems and ninja
		// points at rewards[0], [1] and [2]. For example, no item and rewards {0, 20, 5} gives
		// "YOU GOT 20 GEMS".
		if(data.rewardItem._id != ObjectId.Empty){
			string rewardString = string.Empty;
			
			// Any other item type leaves rewardString empty, so the label reads "YOU GOT A ".
			switch(data.rewardItem.itemType){
			case ItemType.AvatarPart:
				rewardString = InventoryManager.Inventory.avatarPartsRef[data.rewardItem._id].name;
				break;
			case ItemType.Boost:
				rewardString = InventoryManager.Inventory.boostsRef[data.rewardItem._id].name;
				break;
			case ItemType.Crafting:
				rewardString = InventoryManager.Inventory.craftingItemsRef[data.rewardItem._id].name;
				break;
			}
			
			rewardLabel.text = "YOU GOT A " + rewardString;
		}
		else if(data.rewards[0] > 0){
			rewardLabel.text = "YOU GOT " + data.rewards[0].ToString() + " COINS";
		}
		else if(data.rewards[1] > 0){
			rewardLabel.text = "YOU GOT " + data.rewards[1].ToString() + " GEMS";
		}
		else if(data.rewards[2] > 0){
			rewardLabel.text = "YOU GOT " + data.rewards[2].ToString() + " NINJA POINTS";
		}
		else{
			rewardLabel.text = "";	
		}
		
		// Removing the shown entry is what lets ReceiveEvent detect, by a zero count, that the
		// last level has been shown.
		levelDataList.data.Remove(data);
	}
	
	public override void Update ()
	{
	}
	
	public override void Exit ()
	{
		UIUtils.SetUIWidgetRecursively(gameObject, false);
		levelUpPopupActive = false;
	}
	
	public override void ReceiveEvent (MenuEventParam param)
	{
		if(param.eventType == MenuEvents.ButtonClicked)
		{
			if(param.sender.name == "btn_ok"){
				if(levelDataList.data.Count == 0)
					Exit ();
				else{
					FillLabels();
				}
			}
		}
	}
}
