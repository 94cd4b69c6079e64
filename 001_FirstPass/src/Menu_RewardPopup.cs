/*
 * Shows queued rewards one at a time, each described by a "token|ItemType" string, as a spinning
 * 3D preview under rewardLocator with a localized caption. Enter(List) takes the first string and
 * keeps the rest in rewards. Enter(string) shows the popup and starts DisplayRewardCo. Each OK
 * click stops any pending avatar request and running coroutine before displaying the next string.
 * When the queue is empty, an OK click picks the next main-menu screen, flags the first-chance
 * tutorial step and exits. Exit cancels the pending request, destroys the preview and hides the
 * popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using MongoDB.Bson;

public class Menu_RewardPopup : Menu_Base {
	UILabel		rewardLabel;
	GameObject 	rewardLoadingIcon;
	GameObject 	rewardLocator;
	/// <summary>
	/// When set and the last reward is dismissed in the main-menu scene, OK opens the chance
	/// reminder instead of the home menu; it is cleared once used.
	/// </summary>
	public		bool toChanceScreen = false;
	
	List<string> rewards;
	
	/// <summary>
	/// Set by Enter(List) and cleared by Exit. Enter(string) alone does not set it.
	/// </summary>
	public bool rewardsToDisplay = false;
	
	public override void Initialize ()
	{
		rewardLabel		 = transform.FindChild("lbl_reward_label").GetComponent<UILabel>();	
		rewardLoadingIcon= transform.FindChild("spr_reward_image").gameObject;
		rewardLocator	 = transform.FindChild("reward_locator").gameObject;
		rewards			 = new List<string>();
		
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void Enter (string opParams)
	{
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -5);
		UIUtils.SetUIWidgetRecursively(gameObject, true);
	
		// Cached here for DisplayRewardCo. Later rewards started from ReceiveEvent rely on this
		// earlier Enter having run.
		localize = rewardLabel.GetComponent<UILocalize>();
		StartCoroutine(DisplayRewardCo(opParams));
	}
	
	public void Enter (List<string> opParams)
	{
		rewardsToDisplay = true;
		// The list must hold at least one entry, because rewards[0] is read without a check. The
		// caller's list is kept, so it shrinks as rewards are shown.
		rewards = opParams;
		
		string reward = rewards[0];
		// Remove deletes the first equal string, which is this same first element, so duplicates
		// are shown once each.
		rewards.Remove(reward);
		this.Enter(reward);
	}
	
	public override void Update ()
	{
	}
	
	public override void Exit ()
	{
		// Marks an in-flight avatar request as stopped so it does not go on after the popup
		// closes.
		if (this.request != null)
			request.stop = true;
		
		UIUtils.DestroyChildren(rewardLocator);
		UIUtils.SetUIWidgetRecursively(gameObject, false);
		rewardsToDisplay = false;
	}
	
	public override void ReceiveEvent (MenuEventParam param)
	{
		if(param.eventType == MenuEvents.ButtonClicked)
		{
			if(param.sender.name == "btn_ok"){
				if(rewards.Count == 0){
					// Outside the main-menu scene no menu is opened; only the tutorial flag is set
					// and the popup exits.
					if (Application.loadedLevelName == "ninjawarrior_mainmenu")
					{
						if (toChanceScreen == true)
						{
							toChanceScreen = false;
							MenuManager.Instance.ShowMenu(MenusToDisplay.ChanceReminder, "chance");
						}
						else
						{
							MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu, "");
						}
					}
					
					if (TutorialManager.Instance.FirstChanceInst() != null)
					{
						TutorialManager.Instance.FirstChanceInst().rewardSelected = true;
					}
					
					Exit ();
				} else {
					string reward = rewards[0];
					rewards.Remove(reward);
					// The old request and coroutine are stopped before the new one starts, so a
					// slow earlier preview cannot attach itself under the locator after the new
					// one.
					if (this.request != null)
						request.stop = true;
					StopAllCoroutines();
					StartCoroutine(DisplayRewardCo(reward));
				}
			}
		}
	}
	
	private AvatarPieceRequest request;
	private UILocalize localize;
	/// <summary>
	/// Expects "&lt;id&gt;|&lt;ItemType name&gt;", or for ItemType.Reward "&lt;amount&gt;
	/// &lt;unit&gt;|Reward". For example, "100 coins|Reward" shows "100 Coins" with the coin
	/// prefab, and any other unit word shows Gems. Enum.Parse throws on a name that matches no
	/// ItemType.
	/// </summary>
	IEnumerator DisplayRewardCo(string opParams) {
		// Clears the previous preview; the loading icon stays visible until a branch below places
		// a model and hides it.
		UIUtils.DestroyChildren(rewardLocator);
		UIUtils.SetUIWidgetRecursively(rewardLoadingIcon, true);
		
		string[] tokens = opParams.Split('|');
		
		switch ((ItemType)System.Enum.Parse(typeof(ItemType), tokens[1])){
			case ItemType.AvatarPart:{
				NWRefAvatarPartData ap = InventoryManager.Inventory.avatarPartsRef[ObjectId.Parse(tokens[0])];
				
				localize.key = ap.name;
				localize.Localize();
				
				// The asset requested depends on the player's gender flag, one asset name per
				// gender.
				if(Globals.Player.Data.isFemale)	{
					request = AvatarSystemManager.Instance.RequestSlotPiece(ap.assetNameFemale);
				}
				else{
					request = AvatarSystemManager.Instance.RequestSlotPiece(ap.assetName);
				}
				
				// Polls once per frame until the request leaves the pending state.
				while(request.result == AvatarPieceRequest.Result.ePENDING){
					yield return Globals.waitForEndOfFrame;
				}
				
				if(request.result == AvatarPieceRequest.Result.eSUCCESS){
					GameObject newObject = request.data.InstantiateNonSkinnedMesh();
					
					// The world pivot is read before reparenting, then used below to offset the
					// model inside the locator.
					Vector3 originalPivot = newObject.transform.position;
					newObject.transform.parent = rewardLocator.transform;
					Vector3 originalPos = new Vector3(0, 0, -50);
					// Each slot gets its own scale and vertical nudge from the base position (0,
					// 0, -50). For example, legs use scale 70 and end at (0, 10, -50) before the
					// pivot offset.
					switch (ap.slot) {
					case  NWEquipmentSlot.SlotShoes:
						newObject.transform.localScale = new Vector3(65, 65, 65);
						break;
					case  NWEquipmentSlot.SlotLegs:
						newObject.transform.localScale = new Vector3(70, 70, 70);
						originalPos = originalPos + new Vector3(0,10,0);  
						break;
					case  NWEquipmentSlot.SlotHair:
						newObject.transform.localScale = new Vector3(70, 70, 70);
						break;
					case  NWEquipmentSlot.SlotAccessory:
						newObject.transform.localScale = new Vector3(200, 200, 200);
						originalPos = originalPos + new Vector3(0,-25,0); 
						break;
					case  NWEquipmentSlot.SlotTorso: 
						newObject.transform.localScale = new Vector3(200, 200, 200);
						originalPos = originalPos + new Vector3(0,-35,0);
						break;
					case  NWEquipmentSlot.SlotBeard:
						newObject.transform.localScale = new Vector3 (200, 200, 200);	
						originalPos = originalPos + new Vector3(0,-50,0);
						break;
					default:
						newObject.transform.localScale = new Vector3(200, 200, 200);
						break;
					}
					
					// For skinned data the pivot is scaled by localScale per axis and subtracted.
					// For example, pivot (0, 0.5, 0) on a torso at scale 200 becomes (0, 100, 0),
					// giving localPosition (0, -135, -50). Non-skinned models ignore the pivot.
					if(request.data.skinned){
						originalPivot.x *= newObject.transform.localScale.x;
						originalPivot.y *= newObject.transform.localScale.y;
						originalPivot.z *= newObject.transform.localScale.z;
					}
					else{
						originalPivot = Vector3.zero;	
					}
					
					newObject.transform.localPosition = -originalPivot + originalPos;
					newObject.AddComponent<Spin>();
					UIUtils.SetUIWidgetRecursively(rewardLoadingIcon, false);
					newObject.layer = LayerMask.NameToLayer("UI3D");
				}
				else{
					// On failure no model is added and the loading icon remains visible.
					break;	
				}
				break;
			}
			case ItemType.Boost:{
				NWRefBoostData boost = InventoryManager.Inventory.boostsRef[ObjectId.Parse(tokens[0])];
				
				localize.key = boost.name;
				localize.Localize();
				
				// Boosts use a fixed position and scale with no per-item adjustment.
				GameObject newObject = InventoryManager.BoostItems.InstantiateBoostObj(boost._id);
				newObject.transform.parent = rewardLocator.transform;
				newObject.transform.localPosition = new Vector3(0,0,-50);
				newObject.transform.localScale = new Vector3(20,20,20);
				newObject.AddComponent<Spin>();
				UIUtils.SetUIWidgetRecursively(rewardLoadingIcon, false);	
				UIUtils.AssignLayerRecursively(newObject.transform, LayerMask.NameToLayer("UI3D"));
				yield break; 
			}
			case ItemType.Crafting:{
				yield break; 
			}
			case ItemType.Reward:{
				// tokens[0] must contain a space, since index 1 of the split is read. Only the
				// exact word "coins" selects the coin prefab.
				if (tokens[0].Split(' ')[1] == "coins") {
					localize.GetComponent<UILabel>().text = localize.GetComponent<UILabel>().text = tokens[0].Split(' ')[0].ToString() + " Coins";
				
					GameObject newObject = (GameObject)Instantiate(Resources.Load("Art/Props/Props_Coin_Prefab"));
					newObject.transform.parent = rewardLocator.transform;
					newObject.transform.localPosition = new Vector3(0,0,-50);
					newObject.transform.localScale = new Vector3(50,50,50);
					// After one frame the model is shifted by the gap between its first child
					// renderer's bounds centre and its pivot, so the visible mesh is centred where
					// the pivot was placed.
					yield return Globals.waitForEndOfFrame;
					newObject.transform.position -= (newObject.GetComponentInChildren<Renderer>().bounds.center - newObject.transform.position);
					UIUtils.SetUIWidgetRecursively(rewardLoadingIcon, false);
					UIUtils.AssignLayerRecursively(newObject.transform, LayerMask.NameToLayer("UI3D"));
				}
				else {
					localize.GetComponent<UILabel>().text = localize.GetComponent<UILabel>().text = tokens[0].Split(' ')[0].ToString() + " Gems";
					
					GameObject newObject = (GameObject)Instantiate(Resources.Load("Art/Props/NW_Gem_Prefab"));
					newObject.transform.parent = rewardLocator.transform;
					newObject.transform.localPosition = new Vector3(0,0,-50);
					newObject.transform.localScale = new Vector3(40,40,40);
					yield return Globals.waitForEndOfFrame;
					newObject.transform.position -= (newObject.GetComponentInChildren<Renderer>().bounds.center - newObject.transform.position);
					UIUtils.SetUIWidgetRecursively(rewardLoadingIcon, false);
					UIUtils.AssignLayerRecursively(newObject.transform, LayerMask.NameToLayer("UI3D"));
				}
				break;
			}
		}
	}
}
