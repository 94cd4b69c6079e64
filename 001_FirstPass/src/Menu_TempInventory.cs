/*
 * Reward-box menu that lists unclaimed, unexpired avatar parts and boosts, and lets the player
 * claim them. Enter starts DrawTempInboxCo. That coroutine fetches new gifts, builds one box per
 * item through MakeTempBox, and starts ProcessAvatarRequests, which streams in part models queued
 * by MakeTempBox. A collect button runs ClaimItemCo, which sends the claim, waits for the reply
 * and calls Enter again to rebuild the list. Exit and ResetPanels destroy the boxes and restore
 * the scroll panel to the position and clip it had at Initialize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Ixnonex;
using MongoDB.Bson;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;

public class Menu_TempInventory : Menu_Base {

	/// <summary>
	/// Set while DrawTempInboxCo runs, so a repeated Enter does not start a second build over the
	/// first.
	/// </summary>
	private bool drawTempLock = false;
    private GameObject noItemsPanel;
    private UIPanel tempItemsPanel;
	private UIDraggablePanel tempItemsPanelDrg;
	/// <summary>
	/// Captured once in Initialize, so ResetPanels can undo any dragging and scrolling.
	/// </summary>
	private Vector3 origPos;
	private Vector4 origClip;
	private UITable tempItemsTable;
	/// <summary>
	/// Pairs of a box's model locator and the part reference to load there. MakeTempBox fills it
	/// and ProcessAvatarRequests drains it.
	/// </summary>
	Queue<KeyValuePair<GameObject, NWRefItemBase>> avatarPiecesToLoad = new Queue<KeyValuePair<GameObject, NWRefItemBase>>();

	public override void Initialize ()
	{
        tempItemsPanel = transform.FindChild("temp_items_parent/pnl_temp_items").GetComponent<UIPanel>();
		tempItemsPanelDrg = tempItemsPanel.GetComponent<UIDraggablePanel>();
		tempItemsTable = tempItemsPanel.GetComponentInChildren<UITable>();
		origPos = tempItemsPanel.transform.localPosition;
		origClip = tempItemsPanel.clipRange;
        noItemsPanel = transform.FindChild("pnl_no_items").gameObject;
		// The menu stays hidden after setup until MenuManager calls Enter.
		UIUtils.SetUIWidgetRecursively(this.gameObject, false);
	}

	public override void Enter (string opParams)
	{
        UIUtils.SetUIWidgetRecursively(this.gameObject, true);
        UIUtils.SetUIWidgetRecursively(noItemsPanel, false);

		if (!drawTempLock)
		{
			drawTempLock = true;
			StartCoroutine(DrawTempInboxCo());
		}

		TopBar.instance.ShowBanner(true);
		TopBar.instance.SetBannerText(Localization.instance.Localize("ID_REWARD_BOX_HEADER"));

		Bark.Event("PLAYER", "REWARDBOX", "ENTER", DateTime.UtcNow.ToString());
	}

	public override void Update ()
	{
        
	}

	public override void Exit ()
	{
		// The table children are destroyed here and, since ResetPanels destroys them too, they are
		// gone before the menu is hidden.
		ResetPanels();
		UIUtils.DestroyChildren(tempItemsTable.transform);

		Bark.Event("PLAYER", "REWARDBOX", "EXIT", DateTime.UtcNow.ToString());

		UIUtils.SetUIWidgetRecursively(this.gameObject, false);
	}

	public override void ReceiveEvent (MenuEventParam param)
	{
		if (param.eventType == MenuEvents.ButtonClicked)
		{
			if (param.sender.name == "btn_collect")
			{
				// Stopping every coroutine also ends ProcessAvatarRequests and any build in
				// progress. The Enter call at the end of a successful claim starts them again.
				StopAllCoroutines();
				AvatarStreamingLoader.ReleaseMeshes();
				// The button's parent name is used as the item type and compared against "part"
				// and "boost", the same strings MakeTempBox passes when it loads the box prefab.
				// eventMessage carries the inventory id set through SetEventMessage.
				StartCoroutine(ClaimItemCo(param.sender.parent.name, param.eventMessage));
			}
		}
	}

	private void ResetPanels()
	{
		tempItemsPanelDrg.StopDragging();
		UIUtils.DestroyChildren(tempItemsTable.transform);
		tempItemsPanel.clipRange = origClip;
		tempItemsPanel.transform.localPosition = origPos;
	}


	private IEnumerator DrawTempInboxCo()
	{
		// Clears any earlier boxes and scroll offset before the list is rebuilt.
		ResetPanels();
		
		int rewardCount = 0;
		var getGiftsObj = InventoryManager.Inventory.GetNewGifts();
		// The gift request is polled each frame until its reply arrives, and the new-gift count is
		// then reset to 0.
		while (!getGiftsObj.replyReceived)
		{
			yield return Globals.waitForEndOfFrame;
		}
		InventoryManager.Inventory.SetNewGiftsCount(0);

		foreach (var part in InventoryManager.AvatarParts.playerAvatarParts)
		{
			if (part.claimed == false)
			{
				// Only items that are not claimed and whose claimBy time is still in the future
				// count and get a box; expired items are skipped.
				if (part.claimBy > DateTime.UtcNow)
				{
					rewardCount++;
					MakeTempBox(part);
				}
			}
		}
		
		foreach (var boost in InventoryManager.BoostItems.playerBoostItems)
		{
			if (boost.claimed == false)
			{
				if (boost.claimBy > DateTime.UtcNow)
				{
					rewardCount++;
					MakeTempBox(boost);
				}
			}
		}
		
		// The tutorial popup appears only on the first visit. The visited flag is set before the
		// popup, so it is not shown again.
		if (!Globals.Player.Data.rewardBoxVisited)
		{
			Globals.Player.Data.rewardBoxVisited = true;
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, Localization.instance.Localize("ID_NOTICE"), Localization.instance.Localize("ID_REWARD_MINI_TUTORIAL"));
		}
		// The loader starts after every part has been queued. It keeps polling for as long as the
		// menu's object is active.
		StartCoroutine(this.ProcessAvatarRequests());
		// One frame passes before Reposition, so the newly created boxes are laid out together.
		yield return Globals.waitForEndOfFrame;

		// With no qualifying items, the table is left empty and the no-items panel is shown
		// instead.
		if (rewardCount > 0)
		{
            tempItemsTable.Reposition();
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(noItemsPanel, true);
		}
		
		drawTempLock = false;
	}

	private void MakeTempBox(NWAvatarPartsData part)
	{
		// levelOrCount is 1-based: level 1 reads index 0 of each stat array.
		MakeTempBox(
		InventoryManager.Inventory.avatarPartsRef[part.refID].name,
			(float)(InventoryManager.Inventory.avatarPartsRef[part.refID].jump[(part.levelOrCount - 1)]),
			(float)(InventoryManager.Inventory.avatarPartsRef[part.refID].endurance[(part.levelOrCount - 1)]),
			(float)(InventoryManager.Inventory.avatarPartsRef[part.refID].strength[(part.levelOrCount - 1)]),
			(float)(InventoryManager.Inventory.avatarPartsRef[part.refID].dexterity[(part.levelOrCount - 1)]),
			(float)(InventoryManager.Inventory.avatarPartsRef[part.refID].speed[(part.levelOrCount - 1)]),
            part.claimBy,
            part.refID.ToString(),
            part._id.ToString(),
            true);
	}

    private void MakeTempBox(NWBoostData boost)
	{
		// Boost stats are stored in a different order: index 3 is passed as jump, 0 as endurance,
		// 1 as strength, 2 as dexterity and 4 as speed.
		MakeTempBox(
			InventoryManager.Inventory.boostsRef[boost.refID].name,
			(float)(InventoryManager.Inventory.boostsRef[boost.refID].statBoostValue[3]),
			(float)(InventoryManager.Inventory.boostsRef[boost.refID].statBoostValue[0]),
			(float)(InventoryManager.Inventory.boostsRef[boost.refID].statBoostValue[1]),
			(float)(InventoryManager.Inventory.boostsRef[boost.refID].statBoostValue[2]),
			(float)(InventoryManager.Inventory.boostsRef[boost.refID].statBoostValue[4]),
			boost.claimBy,
            boost.refID.ToString(),
			boost._id.ToString(),
            false);
	}

    private void MakeTempBox(string itemName, float jmp, float end, float str, float dex, float spd, DateTime endTime, string refID, string id, bool isPart)
    {
        // The type string is handed to LoadUIPrefab, and ClaimItemCo later reads it back as the
        // item type.
        string type = string.Empty;
        if (isPart)
        {
            type = "part";
        }
        else
        {
            type = "boost";
        }

        GameObject tempBox = UIUtils.LoadUIPrefab("UI/NW_UI_TEMP_BOX", tempItemsTable.transform, Vector3.zero, Vector3.one, type);

		tempBox.transform.FindChild("lbl_avatar_part_name").GetComponent<UILabel>().text = Localization.instance.Localize(itemName);

		// Stats are stored as fractions and shown as whole percentages; for example, 0.25 becomes
		// "25", because N0 rounds to no decimals.
		tempBox.transform.FindChild("stats/lbl_jump_stat").GetComponent<UILabel>().text = "" + (jmp* 100).ToString("N0");
		tempBox.transform.FindChild("stats/lbl_speed_stat").GetComponent<UILabel>().text = "" +(spd* 100).ToString("N0");
        tempBox.transform.FindChild("stats/lbl_strength_stat").GetComponent<UILabel>().text = "" +(str* 100).ToString("N0");
        tempBox.transform.FindChild("stats/lbl_endurance_stat").GetComponent<UILabel>().text = "" +(end* 100).ToString("N0");
		tempBox.transform.FindChild("stats/lbl_dexterity_stat").GetComponent<UILabel>().text = "" +(dex* 100).ToString("N0");

		// Time Calculation
		long ticks = endTime.Ticks - DateTime.UtcNow.Ticks;
		// Only the Hours, Minutes and Seconds parts of the span go into the label; for example, 5h
		// 3m 9s left shows "05:03:09".
		TimeSpan span = new TimeSpan(ticks);
		string timeLeft = string.Format("{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);

		// The bar fill that follows divides the remaining ticks by the ticks in one day, so 12
		// hours left gives a fill of 0.5.
		tempBox.transform.FindChild("lbl_time").GetComponent<UILabel>().text = timeLeft;

		// Time Bar Fill
		tempBox.transform.FindChild("bar_timer/spr_bar_inside").GetComponent<UIFilledSprite>().fillAmount = ((float)ticks / (endTime.Ticks - (endTime.AddDays(-1)).Ticks));

        EventButton eButton = tempBox.GetComponentInChildren<EventButton>();
        // The button's message is the inventory item id, which ReceiveEvent passes to ClaimItemCo.
        eButton.SetEventMessage(id);
			
            
        if (isPart)
        {
            // Part models load asynchronously, so only the locator and reference are queued here.
            // Boosts, in the else branch, are instantiated right away.
            avatarPiecesToLoad.Enqueue(new KeyValuePair<GameObject, NWRefItemBase>
                (tempBox.transform.FindChild("window_avatar_part/3d_model_locator").gameObject,
                InventoryManager.Inventory.avatarPartsRef[ObjectId.Parse(refID)])
                );

            tempBox.transform.FindChild("NW_UI_STATS_BARS").GetComponent<PlayerBarGraph>().DrawAvatarPartStats(InventoryManager.AvatarParts.GetInvPart(new ObjectId(id)));

        }
        else
        {
            GameObject boostObj = InventoryManager.BoostItems.InstantiateBoostObj(ObjectId.Parse(refID));
            boostObj.transform.parent = tempBox.transform.FindChild("window_avatar_part/3d_model_locator");
            boostObj.transform.localPosition = Vector3.zero;
            // The boost model is parented to the locator, reset to its origin, shrunk to 0.3, made
            // to spin and put on the UI3D layer. The placeholder sprite is hidden.
            boostObj.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            boostObj.AddComponent<Spin>();
			UIUtils.SetUIWidgetRecursively(tempBox.transform.FindChild("window_avatar_part/spr_crafting_item").gameObject, false);
            UIUtils.AssignLayerRecursively(boostObj.transform, LayerMask.NameToLayer("UI3D"));

        }
    }

    private IEnumerator ClaimItemCo(string itemType, string id)
	{
		// Claiming a part is refused when the number of claimed parts has reached the player's
		// slot count. Boosts are not limited here.
		if (itemType == "part" && InventoryManager.AvatarParts.GetClaimedItemCount() >= Globals.Player.Data.inventorySlots)
		{
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Notice", "Inventory avatar slots are all full!"); // HOT_FIX: CLOUD-3395 //
			while (!PopupManager.DecisionMade())
			{
				yield return Globals.waitForEndOfFrame;
			}
			// The popup's decision is read only to consume it; the player has no other choice to
			// make.
			PopupManager.GetDecision();
		}
		else
		{
			NWClaimGiftItem sendObj = null;

			if (itemType == "part")
			{
				sendObj = InventoryManager.Inventory.ClaimAvatarPart(new ObjectId(id));
			}
			else if (itemType == "boost")
			{
				sendObj = InventoryManager.Inventory.ClaimBoost(new ObjectId(id));
			}

			// An item type other than "part" or "boost" leaves sendObj null, and the claim ends
			// silently.
			if (sendObj != null)
			{
				while(!sendObj.replyReceived)
				{
					yield return Globals.waitForEndOfFrame;
				}

				PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "CLAIMED", "ITEM SENT TO YOUR INVENTORY"); // HOT_FIX: CLOUD-3395 //
				while (!PopupManager.DecisionMade())
				{
					yield return Globals.waitForEndOfFrame;
				}
				PopupManager.GetDecision();
				// Calling Enter again rebuilds the list from fresh gift data, so the claimed item
				// no longer appears.
				Enter(string.Empty);
			}
		}
	}

	public IEnumerator ProcessAvatarRequests()
	{
		List<KeyValuePair<GameObject, AvatarPieceRequest>> requestList = new List<KeyValuePair<GameObject, AvatarPieceRequest>>();
		// This outer loop keeps polling the queue while the menu object is active, so parts queued
		// by a later rebuild are picked up too.
		while (gameObject.activeSelf)
		{
			while (this.avatarPiecesToLoad.Count > 0)
			{
				var kvp = this.avatarPiecesToLoad.Dequeue();
				AvatarPieceRequest request;
				if (Globals.Player.Data.isFemale)
				{
					// The asset name is trimmed to the text after its first '-'. If there is no
					// '-', IndexOf returns -1 and the whole name is used.
					request = AvatarSystemManager.Instance.RequestSlotPiece(((NWRefAvatarPartData)kvp.Value).assetNameFemale.Substring(((NWRefAvatarPartData)kvp.Value).assetNameFemale.IndexOf('-') + 1));
				}
				else
				{
					request = AvatarSystemManager.Instance.RequestSlotPiece(kvp.Value.assetName.Substring(kvp.Value.assetName.IndexOf('-') + 1));
				}

				requestList.Add(new KeyValuePair<GameObject, AvatarPieceRequest>(kvp.Key, request));
			}
			bool requestsPending = requestList.Count > 0;
			while (requestsPending)
			{
				requestsPending = false;
				// Iterating backwards lets finished requests be removed from the list without
				// skipping entries.
				for (int x = requestList.Count - 1; x >= 0; x--)
				{
					var kvp = requestList[x];
					if (kvp.Value.result == AvatarPieceRequest.Result.ePENDING)
					{
						requestsPending = true;
						continue;
					}
					// A request that neither succeeded nor is pending is skipped. It stays in the
					// list but no longer keeps the wait loop running.
					if (kvp.Value.result != AvatarPieceRequest.Result.eSUCCESS)
					{
						continue;
					}
					GameObject itemObj = kvp.Value.data.InstantiateNonSkinnedMesh();
					if (itemObj == null)
					{
                        // If a mesh cannot be instantiated, the whole loader stops, leaving any
                        // remaining requests unhandled.
                        yield break;
					}
					itemObj.transform.parent = kvp.Key.transform;
					// Every model is pulled back 100 units on z, then scaled and shifted by slot;
					// for example, a head uses scale 65 and ends at (0, 7, -100).
					Vector3 offset = new Vector3(0, 0, -100);
					switch (kvp.Value.data.slot)
					{
					case NWEquipmentSlot.SlotTorso:
						itemObj.transform.localScale = new Vector3(45, 45, 45);
						offset += new Vector3(0, -65, 0);
						break;
					case NWEquipmentSlot.SlotAccessory:
						itemObj.transform.localScale = new Vector3(45, 45, 45);
						offset += new Vector3(0, -30, 0);
						break;
					case NWEquipmentSlot.SlotHead:
						itemObj.transform.localScale = new Vector3(65, 65, 65);
						offset += new Vector3(0, 7, 0);
						break;
					case NWEquipmentSlot.SlotShoes:
						itemObj.transform.localScale = new Vector3(100, 100, 100);
						offset += new Vector3(0, -7, 0);
						break;
					case NWEquipmentSlot.SlotLegs:
						itemObj.transform.localScale = new Vector3(100, 100, 100);
						offset += new Vector3(0, -7, 0);
						break;
					case NWEquipmentSlot.SlotHat:
						itemObj.transform.localScale = new Vector3(100, 100, 100);
						offset += new Vector3(0, -15, 0);
						break;
					default:
						itemObj.transform.localScale = new Vector3(100, 100, 100);
						offset += new Vector3(0, -5, 0);
						break;
					}
					
					itemObj.transform.localPosition = Vector3.zero + offset;
					// The placeholder sprite beside the locator is hidden once a real model is
					// shown.
					UIUtils.SetUIWidgetRecursively(kvp.Key.transform.parent.FindChild("spr_crafting_item").gameObject, false);
                    itemObj.layer = LayerMask.NameToLayer("UI3D");
					itemObj.AddComponent<Spin>();
					requestList.Remove(kvp);
				}
				yield return Globals.waitForEndOfFrame;
			}
			yield return Globals.waitForEndOfFrame;
		}
        yield return null;
    }
}
