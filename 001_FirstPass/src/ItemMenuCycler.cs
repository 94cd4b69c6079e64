/*
 * Shows a scrollable grid of boxes for shop or inventory avatar parts, shop or inventory boosts,
 * skin colors or genders, using a fixed pool of BOX_MAX boxes rather than one box per item. Start
 * builds the pool. Each Cycle* entry point calls ResetCycler, records its mode and filter, builds
 * a filtered list and fills the first boxes. UpdateCycler is then polled while the panel is
 * dragged: when a watched box crosses a marker, a whole row moves from one end of the grid to the
 * other and is refilled with the next or previous items. cycleIndex, boxesCycled and selectedIndex
 * are data indices shared by the scroll, selection and event methods, and SetEnhanceList must be
 * called before inventory avatar parts are shown.
 */
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using MongoDB.Bson;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ItemMenuCycler : MonoBehaviour
{
	/// <summary>
	/// Selects which list the boxes read from; Customization covers both skin colors and genders,
	/// and Total is never assigned by this class.
	/// </summary>
	public enum CyclerMode
	{
		ShopAvatar,
		InventoryAvatar,
		ShopBoosts,
		InventoryBoosts,
		Customization,
		Total
	}

	/// <summary>
	/// Size of the box pool; lists longer than this are shown by recycling rows while scrolling.
	/// </summary>
	private const int BOX_MAX = 16;
	/// <summary>
	/// Array positions of the boxes whose world y UpdateCycler compares with the markers; after
	/// each rotation they refer to whichever boxes now sit at those positions.
	/// </summary>
	private const int TOP_INDEX = 4;
	private const int BOTTOM_INDEX = 8;


	/// <summary>
	/// Mode of the current fill; ResetCycler reads it before the next Cycle* call overwrites it.
	/// </summary>
	private CyclerMode cycleFilter;
	private BoostType boostFilter;
	private NWEquipmentSlot avatarFilter;
	/// <summary>
	/// Data index, not box position, of the selected item, or -1 for none; scroll fills compare it
	/// with the index being placed to restore the frame.
	/// </summary>
	private int selectedIndex = -1;

	/// <summary>
	/// Kept in on-screen order: the rotations rewrite the array so that index 0 always starts the
	/// top row.
	/// </summary>
	public ItemMenuBox[] itemBoxes = new ItemMenuBox[BOX_MAX];
	public UITable cycleTable;
	public UIPanel cyclePanel;
	public UIDraggablePanel cycleDragPanel;
	/// <summary>
	/// Captured in Start and restored by ResetCycler, because dragging moves the panel and shifts
	/// its clip range.
	/// </summary>
	private Vector3 origPanelPosition;
	private Vector4 origPanelClipping;
	
	public Transform topCyclePosition;
	public Transform bottomCyclePosition;
	public UILabel noItemsLabel;

	private ItemMenuBox itemBoxTop;
	private ItemMenuBox itemBoxBottom;
	/// <summary>
	/// Height of one box, used as the vertical step when a row is moved past the other end of the
	/// grid.
	/// </summary>
	private float BOX_SPACING;
	/// <summary>
	/// One past the data index of the last item placed in a box; with 4 columns and 18 items it is
	/// 16 after the first fill and 18 after one downward cycle.
	/// </summary>
	private int cycleIndex;
	/// <summary>
	/// Count of items placed in the row most recently filled by a downward cycle; an upward cycle
	/// subtracts it from cycleIndex and then resets it to a full row.
	/// </summary>
	private int boxesCycled;
	/// <summary>
	/// True while items remain beyond cycleIndex.
	/// </summary>
	private bool canCycleDown;
	
	private List<NWRefItemBase> shopItemsList = new List<NWRefItemBase>();
	private List<NWInvItemBase> inventoryItemList = new List<NWInvItemBase>();
	private List<List<NWRefAvatarPartData>> shopSetList = new List<List<NWRefAvatarPartData>>();

	/// <summary>
	/// Holds the caller's list itself, not a copy, and is null until SetEnhanceList runs.
	/// </summary>
	private LinkedList<NWAvatarPartsData> enhanceMaterialList;

	/// <summary>
	/// Builds the pool once and names each box with a two-digit suffix, which ResetCycler later
	/// uses to find the boxes in creation order; the boxes and the whole cycler stay hidden until a
	/// Cycle* call.
	/// </summary>
	public void Start()
	{
		origPanelPosition = cyclePanel.transform.localPosition;
		origPanelClipping = cyclePanel.clipRange;
		for (int i = 0; i < BOX_MAX; i++)
		{
			GameObject itemBoxInstance = UIUtils.LoadUIPrefab("UI/NW_UI_ITEM_BOX", cycleTable.transform, Vector3.zero, Vector3.one, "NW_UI_ITEM_BOX_" + i.ToString("D2"));
			itemBoxes[i] = itemBoxInstance.GetComponent<ItemMenuBox>();			
			UIUtils.SetUIWidgetRecursively(itemBoxInstance, false);
		}
		cycleTable.Reposition();
				
		itemBoxTop = itemBoxes[TOP_INDEX];
		itemBoxBottom = itemBoxes[BOTTOM_INDEX];
		BOX_SPACING = UIUtils.GetWidgetAbsoluteDimensions(itemBoxes[0].gameObject).y;		

		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

	/// <summary>
	/// Returns the cycler to a first-page state and is called first by every Cycle* method. Because
	/// it runs before the new mode is written, cycleFilter still holds the previous mode, so meshes
	/// are released only when leaving an avatar mode.
	/// </summary>
	public void ResetCycler()
	{
		cycleDragPanel.StopDragging();
		cyclePanel.clipRange = origPanelClipping;
		cyclePanel.transform.localPosition = origPanelPosition;

		for (int i = 0; i < BOX_MAX; i++)
		{
			// The rotations reorder itemBoxes and move the boxes, so the pool is looked up again
			// by name in creation order, and the table is repositioned to restore the original
			// layout.
			itemBoxes[i] = cycleTable.transform.FindChild("NW_UI_ITEM_BOX_" + i.ToString("D2")).GetComponent<ItemMenuBox>();
			itemBoxes[i].gameObject.SetActive(true);	// In case we disabled during item selection
			itemBoxes[i].Purge();
		}
		cycleTable.Reposition();

		itemBoxTop = itemBoxes[TOP_INDEX];
		itemBoxBottom = itemBoxes[BOTTOM_INDEX];

		shopSetList.Clear();
		shopItemsList.Clear();
		inventoryItemList.Clear();

		// canCycleDown and boxesCycled are not reset here. Each Cycle* method sets canCycleDown,
		// and a downward cycle always writes boxesCycled before an upward one reads it, since only
		// downward cycles raise cycleIndex above BOX_MAX.
		cycleIndex = 0;
		selectedIndex = -1;
		
		if (cycleFilter == CyclerMode.InventoryAvatar || cycleFilter == CyclerMode.ShopAvatar)
			AvatarStreamingLoader.ReleaseMeshes();

		UIUtils.SetUIWidgetRecursively(noItemsLabel.gameObject, false);		
	}



	public void CycleStoreAvatarParts(NWEquipmentSlot avatarSlot)
	{
		ResetCycler();

		cycleFilter = CyclerMode.ShopAvatar;
		avatarFilter = avatarSlot;

		foreach (NWRefAvatarPartData avatarPartRef in InventoryManager.Inventory.avatarPartsRef.Values)
		{
			// With a normal slot this takes in-shop parts with no set bonus whose slot matches,
			// where SlotNone matches any slot; the torso and legs filters also take every part of
			// that slot whatever its shop or set flags. SlotSet takes every part that has a set
			// bonus.
			if ((avatarSlot != NWEquipmentSlot.SlotSet && avatarPartRef.setBonus == 0 && avatarPartRef.inShop && this.AvatarFilterApplies(avatarPartRef.slot)) ||
				(avatarSlot == NWEquipmentSlot.SlotTorso && avatarPartRef.slot == NWEquipmentSlot.SlotTorso) ||
				(avatarSlot == NWEquipmentSlot.SlotLegs && avatarPartRef.slot == NWEquipmentSlot.SlotLegs) || 
				(avatarSlot == NWEquipmentSlot.SlotSet && avatarPartRef.setBonus > 0))
			{
				shopItemsList.Add(avatarPartRef);
			}
		}

		int boxCount;
		if (avatarSlot != NWEquipmentSlot.SlotSet) {
			// cycleIndex starts as the number of boxes filled; with 30 items it is 16, so the next
			// downward cycle begins at item 16.
			boxCount = cycleIndex = Mathf.Min(BOX_MAX, shopItemsList.Count);
			for (int i = 0; i < boxCount; i++)
			{
				itemBoxes[i].gameObject.SetActive(true);
				// Avatar boxes fill through coroutines, so their content can appear after this
				// method returns.
				StartCoroutine(itemBoxes[i].FillItemBoxCo(shopItemsList[i] as NWRefAvatarPartData));
			}
		} else {
			// This is for Sets
			Dictionary<string, List<NWRefAvatarPartData>> setDictionary = new Dictionary<string, List<NWRefAvatarPartData>>();
			foreach (NWRefAvatarPartData avatarPartRef in shopItemsList)
			{
				// Parts whose asset name contains "plus" in any letter case are left out; each
				// remaining part joins the list for its setName, so one box shows one whole set.
				if(!avatarPartRef.assetName.ToLower().Contains("plus")){
					if (setDictionary.ContainsKey(avatarPartRef.setName) == false) {
						setDictionary.Add(avatarPartRef.setName, new List<NWRefAvatarPartData>());
					}
					setDictionary[avatarPartRef.setName].Add(avatarPartRef);
				}
			}

			// The order of the sets follows the dictionary's key enumeration.
			foreach (string setName in setDictionary.Keys) {
				shopSetList.Add (setDictionary[setName]);
			}
			boxCount = cycleIndex = Mathf.Min(BOX_MAX, shopSetList.Count);
			for (int i = 0; i < boxCount; i++) {
				itemBoxes [i].gameObject.SetActive (true);
				StartCoroutine(itemBoxes [i].FillItemBoxSetCo(shopSetList [i]));                
			}
		}

		// No more items than boxes means everything fits at once, so scrolling down is turned off
		// and the unused boxes are hidden.
		if ((avatarSlot == NWEquipmentSlot.SlotSet ? shopSetList.Count : shopItemsList.Count) <= BOX_MAX)
		{
			canCycleDown = false;
			for(int i = boxCount; i < BOX_MAX; i++)
				StartCoroutine(itemBoxes[i].DeactivateCo());
			ShowNoItemsLabel(boxCount == 0 ? true : false);
		}
		else
		{
			canCycleDown = true;
		}
	}


	/// <summary>
	/// Takes claimed parts that have a reference entry and whose slot passes the filter; parts with
	/// no reference entry are skipped, which also keeps the indexer lookup from failing.
	/// </summary>
	public void CycleInventoryAvatarParts(NWEquipmentSlot avatarSlot)
	{
		ResetCycler();

		cycleFilter = CyclerMode.InventoryAvatar;
		avatarFilter = avatarSlot;
		foreach (NWAvatarPartsData playerAvatarPart in InventoryManager.AvatarParts.playerAvatarParts)
		{
			if (playerAvatarPart.claimed && InventoryManager.Inventory.avatarPartsRef.ContainsKey(playerAvatarPart.refID) &&
				AvatarFilterApplies(InventoryManager.Inventory.avatarPartsRef[playerAvatarPart.refID].slot))
			{
				inventoryItemList.Add(playerAvatarPart);
			}
		}


		int boxCount = cycleIndex = Mathf.Min(BOX_MAX, inventoryItemList.Count);
		for (int i = 0; i < boxCount; i++)
		{
			itemBoxes[i].gameObject.SetActive(true);
			// enhanceMaterialList must already be set through SetEnhanceList, or the Contains
			// check below throws.
			itemBoxes[i].FillItemBox(inventoryItemList[i] as NWAvatarPartsData);
			// Added this for Enhance
			if (enhanceMaterialList.Contains(inventoryItemList[i] as NWAvatarPartsData))
				itemBoxes[i].ShowMaterialSelectionFrame(true);
		}
		// A list of at most BOX_MAX items, including an empty one, fits without scrolling;
		// leftover boxes are hidden, and the empty-list label shows only when nothing was filled.
		if (inventoryItemList.Count <= BOX_MAX)
		{
			canCycleDown = false;
			for(int i = boxCount; i < BOX_MAX; i++)
				StartCoroutine(itemBoxes[i].DeactivateCo());

			ShowNoItemsLabel(boxCount == 0 ? true : false);
		}
		else
		{
			canCycleDown = true;
		}
	}

	/// <summary>
	/// Takes every boost reference that BoostFilterApplies accepts and fills the boxes
	/// synchronously.
	/// </summary>
	public void CycleStoreBoosts(BoostType boostType)
	{
		ResetCycler();

		cycleFilter = CyclerMode.ShopBoosts;
		boostFilter = boostType;

		foreach (NWRefBoostData boostRef in InventoryManager.Inventory.boostsRef.Values)
		{
			if (this.BoostFilterApplies(boostRef) == true)
			{
				shopItemsList.Add(boostRef);
			}
		}

		int boxCount = cycleIndex = Mathf.Min(shopItemsList.Count, BOX_MAX);
		for (int i = 0; i < boxCount; i++)
		{
			itemBoxes[i].gameObject.SetActive(true);
			itemBoxes[i].FillItemBox(shopItemsList[i] as NWRefBoostData);
		}

		if (shopItemsList.Count <= BOX_MAX)
		{
			canCycleDown = false;
			for(int i = boxCount; i < BOX_MAX; i++)
				StartCoroutine(itemBoxes[i].DeactivateCo());

			ShowNoItemsLabel(boxCount == 0 ? true : false);
		}
		else
		{
			canCycleDown = true;
		}
	}

	/// <summary>
	/// Takes claimed boosts that have a reference entry accepted by BoostFilterApplies; boosts with
	/// no reference entry are skipped.
	/// </summary>
	public void CycleInventoryBoosts(BoostType boostType)
	{
		ResetCycler();

		cycleFilter = CyclerMode.InventoryBoosts;
		boostFilter = boostType;
		foreach (NWBoostData playerBoostData in InventoryManager.BoostItems.playerBoostItems)
		{
			if (playerBoostData.claimed && InventoryManager.Inventory.boostsRef.ContainsKey(playerBoostData.refID) &&
				BoostFilterApplies(InventoryManager.Inventory.boostsRef[playerBoostData.refID]))
			{
				inventoryItemList.Add(playerBoostData);
			}
		}

		int boxCount = cycleIndex = Mathf.Min(inventoryItemList.Count, BOX_MAX);
		for (int i = 0; i < boxCount; i++)
		{
			itemBoxes[i].gameObject.SetActive(true);
			itemBoxes[i].FillItemBox(inventoryItemList[i] as NWBoostData);
		}
		if (inventoryItemList.Count <= BOX_MAX)
		{
			canCycleDown = false;
			for(int i = boxCount; i < BOX_MAX; i++)
				StartCoroutine(itemBoxes[i].DeactivateCo());

			ShowNoItemsLabel(boxCount == 0 ? true : false);
		}
		else
		{
			canCycleDown = true;
		}
	}

	/// <summary>
	/// Fills one box per color, in the order SkinColors returns; the empty-list label stays hidden
	/// even when there are no colors.
	/// </summary>
	public void CycleSkinColors()
	{
		ResetCycler();

		cycleFilter = CyclerMode.Customization;

		int boxCount = InventoryManager.AvatarParts.avatarColorRef.Count;
		if (boxCount > BOX_MAX)
		{
			canCycleDown = true;
			boxCount = BOX_MAX;
		}
		else
		{
			canCycleDown = false;
		}

		cycleIndex = boxCount;

		NWRefAvatarColor[] avatarColors = SkinColors();
		for (int i = 0; i < boxCount; i++)
		{
			itemBoxes[i].gameObject.SetActive(true);
			itemBoxes[i].FillSkinBox(avatarColors[i]);
		}
		for (int i = boxCount; i < BOX_MAX; i++)
			StartCoroutine(itemBoxes[i].DeactivateCo());

		ShowNoItemsLabel(false);
	}

	/// <summary>
	/// Fills exactly two boxes, passing false and then true to FillGenderBox, and hides the rest;
	/// cycleIndex 2 marks both as shown, and scrolling stays off.
	/// </summary>
	public void CycleGenders()
	{
		ResetCycler();

		cycleFilter = CyclerMode.Customization;

		itemBoxes[0].Purge();
		itemBoxes[1].Purge();
		itemBoxes[0].FillGenderBox(false);
		itemBoxes[1].FillGenderBox(true);

		canCycleDown = false;
		cycleIndex = 2;

		for (int i = 2; i < BOX_MAX; i++)
		{
			itemBoxes[i].Purge();
			StartCoroutine(itemBoxes[i].DeactivateCo());
		}

		ShowNoItemsLabel(false);
	}

	void ShowNoItemsLabel(bool noItems)
	{
		noItemsLabel.enabled = noItems;
	}

	/// <summary>
	/// Meant to be polled while the panel moves. A downward cycle takes priority when the top
	/// watched box reaches the top marker and more items remain. Otherwise, once earlier items have
	/// scrolled out (cycleIndex above BOX_MAX), the bottom box reaching the bottom marker triggers
	/// an upward cycle.
	/// </summary>
	public void UpdateCycler()
	{
		if (canCycleDown == true && itemBoxTop.transform.position.y >= topCyclePosition.position.y)
		{
			IxnonexDebug.Log ("Cycle boxes from top to the bottom");
			CycleBoxesDownWards();
		}
		else if (cycleIndex > BOX_MAX)
		{

			if (itemBoxBottom.transform.position.y <= bottomCyclePosition.position.y)
			{
				IxnonexDebug.Log ("Cycle boxes from bottom to the top");
				CycleBoxesUpwards();
			}
		}
	}

	/// <summary>
	/// Repeats until the top watched box is back below the marker, so a fast drag can move several
	/// rows in one call.
	/// </summary>
	private void CycleBoxesDownWards()
	{
		while (itemBoxTop.transform.position.y >= topCyclePosition.position.y)
		{
			Queue<ItemMenuBox> cycledBoxes = new Queue<ItemMenuBox>(BOX_MAX);
			// Builds the new order: every row after the first keeps its order, and the first row
			// goes to the end.
			for (int i = cycleTable.columns; i < BOX_MAX; i++)
				cycledBoxes.Enqueue(itemBoxes[i]);

			for (int i = 0; i < cycleTable.columns; i++)
			{
				// Reads the last box before the array is rewritten, so all moved boxes land on one
				// row, BOX_SPACING below the current bottom row, and each keeps its own x.
				float newYValue = itemBoxes[itemBoxes.Length-1].transform.localPosition.y - BOX_SPACING;
				itemBoxes[i].transform.localPosition = new Vector3(itemBoxes[i].transform.localPosition.x, newYValue, itemBoxes[i].transform.localPosition.z);
				itemBoxes[i].Purge();
				cycledBoxes.Enqueue(itemBoxes[i]);
			}

			for (int i = 0; i < BOX_MAX; i++)
				itemBoxes[i] = cycledBoxes.Dequeue();

			itemBoxTop = itemBoxes[TOP_INDEX];
			itemBoxBottom = itemBoxes[BOTTOM_INDEX];

			int boxesToFill = 0;
			if (cycleFilter == CyclerMode.ShopAvatar || cycleFilter == CyclerMode.ShopBoosts)
			{
				int cycledCount;
				if(cycleFilter == CyclerMode.ShopAvatar && avatarFilter == NWEquipmentSlot.SlotSet)
					cycledCount = shopSetList.Count;
				else
					cycledCount = shopItemsList.Count;
				
				// Fills a full row unless fewer items remain; with 4 columns, 18 items and
				// cycleIndex 16, this gives min(2, 4) = 2.
				boxesCycled = boxesToFill = Mathf.Min((cycledCount - cycleIndex), cycleTable.columns);
			}
			else if (cycleFilter == CyclerMode.InventoryAvatar || cycleFilter == CyclerMode.InventoryBoosts)
			{
				boxesCycled = boxesToFill = Mathf.Min((inventoryItemList.Count - cycleIndex), cycleTable.columns);
			}
			else if (cycleFilter == CyclerMode.Customization)
			{
				boxesCycled = boxesToFill = Mathf.Min((InventoryManager.AvatarParts.avatarColorRef.Count - cycleIndex), cycleTable.columns);
			}

			// The fresh row takes the last `columns` positions, and only its first boxesToFill
			// boxes receive data.
			int endBoxIndex = BOX_MAX - cycleTable.columns + boxesToFill;
			for (int i = (BOX_MAX - cycleTable.columns); i < endBoxIndex; i++)
			{
				itemBoxes[i].gameObject.SetActive(true);
				// cycleIndex is compared before the increment below, so it is the data index of
				// the item this box is about to show.
				if (cycleIndex == selectedIndex)
					itemBoxes[i].ShowSelectionFrame(true);

				NWAvatarPartsData invPart;
				if (cycleFilter == CyclerMode.ShopAvatar) {
					if (avatarFilter == NWEquipmentSlot.SlotSet) {
						StartCoroutine (itemBoxes [i].FillItemBoxSetCo (shopSetList [cycleIndex++]));
					} else {
						StartCoroutine (itemBoxes [i].FillItemBoxCo (shopItemsList [cycleIndex++] as NWRefAvatarPartData));
					}
				} else if (cycleFilter == CyclerMode.ShopBoosts) {
					itemBoxes[i].FillItemBox(shopItemsList[cycleIndex++] as NWRefBoostData);
				} else if (cycleFilter == CyclerMode.InventoryAvatar) {
					invPart = inventoryItemList[cycleIndex++] as NWAvatarPartsData;
					itemBoxes[i].FillItemBox(invPart);
					if (enhanceMaterialList.Contains(invPart)) {
						itemBoxes[i].ShowMaterialSelectionFrame(true);
					}
				} else if (cycleFilter == CyclerMode.Customization) {
					itemBoxes[i].FillSkinBox(SkinColors()[cycleIndex++]);
				} else if (cycleFilter == CyclerMode.InventoryBoosts) {
					itemBoxes[i].FillItemBox(inventoryItemList[cycleIndex++] as NWBoostData);

				}
			}

			// If after cycling the last of the items are displayed, lock the cycling since there are no more items to cycle
			if ((cycleFilter == CyclerMode.ShopAvatar && avatarFilter== NWEquipmentSlot.SlotSet && cycleIndex >= shopSetList.Count) ||
				((cycleFilter == CyclerMode.ShopAvatar && avatarFilter != NWEquipmentSlot.SlotSet )|| cycleFilter == CyclerMode.ShopBoosts) && cycleIndex >= shopItemsList.Count ||
				(cycleFilter == CyclerMode.InventoryAvatar || cycleFilter == CyclerMode.InventoryBoosts) && cycleIndex >= inventoryItemList.Count ||
				cycleFilter == CyclerMode.Customization && cycleIndex >= InventoryManager.AvatarParts.avatarColorRef.Count)
			{
				canCycleDown = false;
				// Hides the unfilled boxes of the final row, from endBoxIndex on.
				for(int i = endBoxIndex; i < BOX_MAX; i++)
					StartCoroutine(itemBoxes[i].DeactivateCo());
				
				// Stops the loop here even if the top box is still above the marker.
				break;
			}
		}
	}

	/// <summary>
	/// Mirrors the downward cycle: the last row moves one BOX_SPACING above box 0, goes to the
	/// front of the array, and is filled with the items just before the current window.
	/// </summary>
	private void CycleBoxesUpwards()
	{
		while (cycleIndex > BOX_MAX && itemBoxBottom.transform.position.y <= bottomCyclePosition.position.y)
		{
			Queue<ItemMenuBox> cycledBoxes = new Queue<ItemMenuBox>(BOX_MAX);			

			for (int i = BOX_MAX - cycleTable.columns; i < BOX_MAX; i++)
			{
				float newYValue = itemBoxes[0].transform.localPosition.y + BOX_SPACING;
				itemBoxes[i].transform.localPosition = new Vector3(itemBoxes[i].transform.localPosition.x, newYValue, itemBoxes[i].transform.localPosition.z);
				itemBoxes[i].Purge();
				cycledBoxes.Enqueue(itemBoxes[i]);
			}
			
			for (int i = 0; i < BOX_MAX - cycleTable.columns; i++)
				cycledBoxes.Enqueue(itemBoxes[i]);			
			
			for (int i = 0; i < BOX_MAX; i++)
				itemBoxes[i] = cycledBoxes.Dequeue();

			itemBoxTop = itemBoxes[TOP_INDEX];
			itemBoxBottom = itemBoxes[BOTTOM_INDEX];
			
			// Undoes the last downward step. With 4 columns and 18 items, cycleIndex 18 and
			// boxesCycled 2 give 16 and dataTracker 0, so items 0 to 3 refill the top row while
			// items 4 to 15 stay in the rows below.
			cycleIndex -= boxesCycled;
			
			int dataTracker = cycleIndex - BOX_MAX;
			for (int i = 0; i < cycleTable.columns; i++)
			{
				itemBoxes[i].gameObject.SetActive(true);
				if (selectedIndex == dataTracker)
					itemBoxes[i].ShowSelectionFrame(true);

				NWAvatarPartsData invPart;
				if (cycleFilter == CyclerMode.ShopAvatar) {
					if (avatarFilter == NWEquipmentSlot.SlotSet) {
						StartCoroutine (itemBoxes [i].FillItemBoxSetCo (shopSetList [dataTracker++]));
					} else {
						StartCoroutine (itemBoxes [i].FillItemBoxCo (shopItemsList [dataTracker++] as NWRefAvatarPartData));
					}
				} else if (cycleFilter == CyclerMode.ShopBoosts) {
					itemBoxes [i].FillItemBox (shopItemsList [dataTracker++] as NWRefBoostData);
				} else if (cycleFilter == CyclerMode.InventoryAvatar) {
					invPart = inventoryItemList [dataTracker++] as NWAvatarPartsData;
					itemBoxes [i].FillItemBox (invPart);
					if (enhanceMaterialList.Contains (invPart)) {
						itemBoxes [i].ShowMaterialSelectionFrame (true);
					}
				} else if (cycleFilter == CyclerMode.Customization) {
					itemBoxes [i].FillSkinBox (SkinColors() [dataTracker++]);
				} else if (cycleFilter == CyclerMode.InventoryBoosts) {
					itemBoxes [i].FillItemBox (inventoryItemList [dataTracker++] as NWBoostData);
				}
			}
			canCycleDown = true;
			// Later upward cycles each step back a full row.
			boxesCycled = cycleTable.columns;
		}				
	}

	/// <summary>
	/// Clears the frames only; selectedIndex is kept, so a row refilled by scrolling can show its
	/// frame again.
	/// </summary>
	public void HideAllSelectionSquares()
	{
		for (int i = 0; i < BOX_MAX; i++)
			itemBoxes[i].ShowSelectionFrame(false);
	}
	
	private bool AvatarFilterApplies(NWEquipmentSlot pieceSlot)
	{
		// SlotNone acts as "any slot".
		return (avatarFilter == NWEquipmentSlot.SlotNone || avatarFilter == pieceSlot) ? true : false;
	}

	/// <summary>
	/// Copies the color dictionary's values into a new array on every call, in enumeration order;
	/// the scroll fills call it once per box.
	/// </summary>
	private NWRefAvatarColor[] SkinColors()
	{
		NWRefAvatarColor[] avatarColors = new NWRefAvatarColor[InventoryManager.AvatarParts.avatarColorRef.Count];
		InventoryManager.AvatarParts.avatarColorRef.Values.CopyTo(avatarColors, 0);
		return avatarColors;
	}

	private bool BoostFilterApplies(NWRefBoostData boostRef)
	{
		// A boost matches a single-stat filter when that stat's boost value is positive.
		// BoostType.Total matches everything, and any other value matches nothing.
		switch (boostFilter)
		{
			case BoostType.Endurance:
				return boostRef.statBoostValue[(int) StatType.HEALTH] > 0 ? true : false;
			case BoostType.Strength :
				return boostRef.statBoostValue[(int) StatType.ATTACK] > 0 ? true : false;
			case BoostType.Dexterity :
				return boostRef.statBoostValue[(int) StatType.DEFENSE] > 0 ? true : false;
			case BoostType.Speed :
				return boostRef.statBoostValue[(int) StatType.SPEED] > 0 ? true : false;
			case BoostType.Jump :
				return boostRef.statBoostValue[(int) StatType.POTENTIAL] > 0 ? true : false;
			case BoostType.Total :
				return true;
			default:
				return false;
		}
	}

	public void OnItemBoxSelected(ItemMenuBox selectedBox)
	{
		// boxRow is the data index shown in box 0, in whole rows. With 4 columns and cycleIndex
		// 18, (17 / 4 - 3) * 4 = 4, so box i shows item i + 4; before any downward cycle the
		// result is clamped to 0.
		int boxRow = Mathf.Max (0, ((cycleIndex - 1) / cycleTable.columns - (cycleTable.columns - 1)) * cycleTable.columns);
		int iStart = cycleIndex - BOX_MAX;
		// The old frame is cleared only when the old selection is on screen, that is, between the
		// first shown index and cycleIndex.
		if(selectedIndex != -1 && selectedIndex >= Mathf.Max(iStart, boxRow) && selectedIndex < cycleIndex)
			itemBoxes[selectedIndex-boxRow].ShowSelectionFrame(false);
		
		// If selectedBox is not in the pool, selectedIndex keeps its previous value.
		for (int i = 0; i < BOX_MAX; i++)
		{
			if (itemBoxes[i] == selectedBox)
			{
				selectedIndex = i + boxRow;
				itemBoxes[i].ShowSelectionFrame(true);
				return;
			}
		}
	}

	public void SetSelectedIndex(int index)
	{
		// Takes a data index, not a box position, since scroll fills compare it with data indices.
		selectedIndex = index;
	}

	/// <summary>
	/// The index becomes -1 if the part is not in the inventory list. Boxes are matched by
	/// reference, and only the first match is refilled and framed.
	/// </summary>
	public void OnAvatarPartEvolved(NWAvatarPartsData evolvedPart)
	{
		// Set the new selectedIndex to the index of current evolvedPart
		selectedIndex = inventoryItemList.IndexOf(evolvedPart as NWInvItemBase);

		for (int i = 0; i < BOX_MAX; i++)
		{
			NWAvatarPartsData selectedPart = itemBoxes[i].GetSelectedAvatarPart();
			if (selectedPart != null && selectedPart == evolvedPart)
			{
				// Recycle the selectionBox to fill with eovlved part
				itemBoxes[i].Purge();
				itemBoxes[i].FillItemBox(evolvedPart);
				itemBoxes[i].ShowSelectionFrame(true);
				return;
			}
		}
	}

	/// <summary>
	/// The index becomes -1 if the part is not in the inventory list; only the first box holding
	/// this part by reference gets the frame.
	/// </summary>
	public void OnEnhancePartSelected(NWAvatarPartsData enhancePart)
	{
		// Set the new selectedIndex to the index of current enhancePart
		selectedIndex = inventoryItemList.IndexOf(enhancePart as NWInvItemBase);

		for (int i = 0; i < BOX_MAX; i++)
		{
			NWAvatarPartsData selectedPart = itemBoxes[i].GetSelectedAvatarPart();
			if (selectedPart != null && selectedPart == enhancePart)
			{
				itemBoxes[i].ShowSelectionFrame(true);
				return;
			}
		}
	}

	/// <summary>
	/// The previous part is matched by id and the new one by reference; a box matching both is only
	/// marked unequipped, since the id test comes first. Boxes with no avatar part are left alone.
	/// </summary>
	public void OnAvatarPartEquipped(ObjectId lastEquippedPart, NWAvatarPartsData currentEquip)
	{
		for (int i = 0; i < BOX_MAX; i++)
		{
			NWAvatarPartsData selectedPart = itemBoxes[i].GetSelectedAvatarPart();
			if (selectedPart != null)
			{
				if (selectedPart._id == lastEquippedPart) {
					itemBoxes [i].SetEquippedBox(false);
				} else if (selectedPart == currentEquip) {
					itemBoxes[i].SetEquippedBox(true);
				} else {
					continue;
				}
			}
		}
	}

	/// <summary>
	/// Clears the equipped mark on every box holding currentEquip, matched by reference.
	/// </summary>
	public void OnAvatarPartUnequipped(NWAvatarPartsData currentEquip)
	{
		for (int i = 0; i < BOX_MAX; i++)
		{
			NWAvatarPartsData selectedPart = itemBoxes[i].GetSelectedAvatarPart();
			if (selectedPart != null && selectedPart == currentEquip) {
				itemBoxes [i].SetEquippedBox(false); 
			} else {
				continue;
			}
		}
	}

	/// <summary>
	/// Updates only the first box holding this boost object.
	/// </summary>
	public void UpdateBoostCount(NWBoostData selectedBoost, int updatedCount)
	{
		for (int i = 0; i < BOX_MAX; i++)
		{
			if ( itemBoxes[i].GetSelectedBoost() == selectedBoost )
			{
				itemBoxes[i].SetItemCount(updatedCount);
				return;
			}
		}
	}

	/// <summary>
	/// Writes the equipped mark on every box, true only where the box's reference part equals
	/// vanityEquipped, so any previously marked box is cleared.
	/// </summary>
	public void OnVanityPartEquipped(NWRefAvatarPartData vanityEquipped)
	{
		for (int i = 0; i < BOX_MAX; i++)
		{
			itemBoxes[i].SetEquippedBox(itemBoxes[i].GetSelectedAvatarRef() == vanityEquipped);
		}
	}

	// Added for Enhance
	public void SetEnhanceList(LinkedList<NWAvatarPartsData> enhanceList)
	{
		// Stores the caller's list itself, so later changes to it affect which inventory parts get
		// the material frame when boxes are filled.
		enhanceMaterialList = enhanceList;
	}
}
