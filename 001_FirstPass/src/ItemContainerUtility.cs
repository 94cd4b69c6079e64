/*
 * Fills a scrolling UI item table with inventory slots taken from a fixed pool of reusable slot
 * objects, and streams 3D previews into them. OnEnter stores the table and pool parent, captures
 * the UI camera's frustum and builds the pool over several frames. The setup coroutines wait on
 * setupItems and then take slots from the pool's front. A list is either shown whole, or shown as
 * a window of 18 slots that CycleItems shifts three at a time when a marker slot comes into view.
 * Avatar-part slots queue asset requests that ProcessAvatarRequests turns into meshes through
 * SetupUIItem, while PoolAllSlots and OnExit return or destroy everything.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using System;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;

/// <summary>
/// Every setup path runs through StartCoroutine on this component, so the component must be active
/// for any slot to be filled.
/// </summary>
public class ItemContainerUtility : MonoBehaviour
{
    /// <summary>
    /// Pairs of slot object and reference item waiting for a 3D preview. SetupInventorySlot adds a
    /// pair only under the AvatarParts filter and only when the asset name is non-empty.
    /// ProcessAvatarRequests dequeues them, and neither PoolAllSlots nor OnExit empties this queue.
    /// </summary>
    private Queue<KeyValuePair<GameObject, NWRefItemBase>> avatarPiecesToLoad = new Queue<KeyValuePair<GameObject, NWRefItemBase>>();

    /// <summary>
    /// False from OnEnter until CreateItemSlotsCo has built the whole pool. Each Setup coroutine
    /// waits one frame at a time until it turns true.
    /// </summary>
    public bool setupItems { get; private set; }

    /// <summary>
    /// Parallel lists. AddInventoryListInvItem appends to both in one call, so index i names the
    /// same item in each. CycleItems relies on this when it reads names and bounds from the
    /// reference list while filling slots from the player list.
    /// </summary>
    public List<NWRefItemBase> inventoryListRef;
    public List<NWInvItemBase> inventoryListInv;

    /// <summary>
    /// Slots currently placed in the table, kept left to right by itemIndex in cycling mode. It is
    /// a linked list so CycleItems can drop and add slots at both ends.
    /// </summary>
    public LinkedList<InventorySlot> itemSlotsLoaded;
    /// <summary>
    /// Avatar piece data whose meshes are on screen. SetupUIItem adds to it, and CycleItems removes
    /// one matching entry whenever it recycles a slot.
    /// </summary>
    public List<AvatarPieceData> avatarPieceDataLoaded;
    /// <summary>
    /// Free slots. Every setup path takes index 0 and then removes it, and recycled slots are
    /// appended at the end.
    /// </summary>
    public List<InventorySlot> itemSlotsPool;
    
    /// <summary>
    /// Size of the visible window in cycling mode. The pool is built with this plus the threshold,
    /// 21 slots, so three spare slots remain while the window is full.
    /// </summary>
    public const int itemSlotsLoadedMax = 18;
    /// <summary>
    /// Number of slots moved per shift. It is also the distance, in nodes, of the loadLeft and
    /// loadRight markers from each end of the window.
    /// </summary>
    private const int itemSlotsCycleThreshold = 3;

    private Transform itemSlotsPoolParent;

    /// <summary>
    /// Marker slots. When the collider of either one enters the camera frustum, CycleItems shifts
    /// the window in that direction, and null means no further shift that way.
    /// </summary>
    private GameObject loadRight;
    private GameObject loadLeft;

    /// <summary>
    /// Calculated once in OnEnter and reused by every visibility test in CycleItems.
    /// </summary>
    private Plane[] uiCameraPlanes;

    /// <summary>
    /// Static, so every instance shares the table passed to the latest OnEnter call.
    /// </summary>
    private static UITable itemTable;

    /// <summary>
    /// Because the collections exist from Awake onward, AddInventoryListInvItem works even before
    /// OnEnter.
    /// </summary>
    void Awake()
    {
        itemSlotsLoaded = new LinkedList<InventorySlot>();
        avatarPieceDataLoaded = new List<AvatarPieceData>();
        itemSlotsPool = new List<InventorySlot>();

        inventoryListRef = new List<NWRefItemBase>();
        inventoryListInv = new List<NWInvItemBase>();
    }

    /// <summary>
    /// Must run before any Setup coroutine, because it supplies the pool parent and table they use.
    /// It also resets setupItems before it starts building the pool.
    /// </summary>
    public void OnEnter(Transform itemSlotPoolParent, UITable uiTable)
    {
        this.itemSlotsPoolParent = itemSlotPoolParent;
        itemTable = uiTable;

        uiCameraPlanes = GeometryUtility.CalculateFrustumPlanes(MainMenu.uiCamera);

        setupItems = false;
        StartCoroutine(CreateItemSlotsCo());
    }

    /// <summary>
    /// Creates one slot per frame, 21 in all. Each slot is parented to the pool and zeroed, then
    /// hidden once the frame has ended. Indexing by i assumes the pool list started empty, which is
    /// how OnExit leaves it.
    /// </summary>
    private IEnumerator CreateItemSlotsCo()
    {
        int count = itemSlotsLoadedMax + itemSlotsCycleThreshold;
        for (int i = 0; i < count; i++)
        {
            itemSlotsPool.Add(new InventorySlot());
            itemSlotsPool[i].slotGO.transform.parent = itemSlotsPoolParent;
            itemSlotsPool[i].slotGO.transform.localPosition = Vector3.zero;
            yield return Globals.waitForEndOfFrame;
            UIUtils.SetUIWidgetRecursively(itemSlotsPool[i].slotGO, false);
        }

        setupItems = true;
    }

    /// <summary>
    /// Clears both markers and destroys every mesh object under the table and the pool parent, then
    /// every child of both, then empties the slot lists. CycleItems finds no marker on its next
    /// frame and exits because itemSlotsLoaded is empty. The two item lists are not cleared here.
    /// </summary>
    public void OnExit()
    {
        loadRight = null;
        loadLeft = null;

        // This destroys the GameObject that owns each renderer, which removes the boost objects
        // and avatar previews parented under slots.
        MeshRenderer[] renderers = itemTable.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer r in renderers)
        {
            Destroy(r.gameObject);
        }

        renderers = itemSlotsPoolParent.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer r in renderers)
        {
            Destroy(r.gameObject);
        }

        UIUtils.DestroyChildren(itemTable.gameObject);
        UIUtils.DestroyChildren(itemSlotsPoolParent.gameObject);

        itemSlotsLoaded.Clear();
        avatarPieceDataLoaded.Clear();
        itemSlotsPool.Clear();
    }

    /// <summary>
    /// Looks up the reference item as each player item is added, so both lists stay the same length
    /// and aligned by index.
    /// </summary>
    public void AddInventoryListInvItem(NWInvItemBase invItem)
    {
        inventoryListInv.Add(invItem);
        inventoryListRef.Add(InventoryManager.Inventory.GetRefItemBase(invItem));
    }

    /// <summary>
    /// Returns every loaded slot to the end of the pool, destroys its first mesh child and hides
    /// it. It then empties the loaded list, the avatar data and both item lists, so a new list can
    /// be filled. Nulling the markers stops any shift, and CycleItems exits once it sees the empty
    /// loaded list.
    /// </summary>
    public void PoolAllSlots()
    {
        loadRight = null;
        loadLeft = null;

        foreach (var slot in itemSlotsLoaded)
        {
            itemSlotsPool.Add(slot);
            slot.slotGO.transform.parent = itemSlotsPoolParent;
            var renderer = slot.slotGO.GetComponentInChildren<MeshRenderer>();
            if (renderer != null)
                Destroy(renderer.gameObject);
            slot.slotGO.transform.localPosition = Vector3.zero;
            UIUtils.SetUIWidgetRecursively(slot.slotGO, false);
        }

        itemSlotsLoaded.Clear();
        avatarPieceDataLoaded.Clear();
        inventoryListRef.Clear();
        inventoryListInv.Clear();
    }

    #region Cycle From Inventory Ref

    /// <summary>
    /// Fills a slot from a reference item: index, name, click message, drag panel, then the widgets
    /// for its type. The level and count labels are fixed at "1". Item types other than AvatarPart
    /// and Boost change none of the type-specific widgets.
    /// </summary>
    public void SetupInventorySlot(
        InventorySlot inventorySlot,
        int index,
        NWRefItemBase refItem,
        Menu_Base menuToCall, 
        InventoryMenuCategory mainInvFilter)
    {
        inventorySlot.itemIndex = index;
        // The slot name is the item id with the prefix "inv_", and the same id string becomes the
        // button's event message.
        inventorySlot.slotGO.name = "inv_" + refItem._id.ToString();
        inventorySlot.slotGO.GetComponent<EventButton>().menuToCall = menuToCall;
        inventorySlot.slotGO.GetComponent<EventButton>().SetEventMessage(refItem._id.ToString());
        inventorySlot.lblName.text = refItem.name;
        inventorySlot.slotGO.transform.parent = itemTable.transform;
        inventorySlot.slotGO.GetComponent<UIDragPanelContents>().draggablePanel = itemTable.transform.GetComponent<UIDraggablePanel>();
        UIUtils.SetUIWidgetRecursively(inventorySlot.slotGO, true);
        // The recursive show also turned on the selection box, so it has to be hidden again after
        // that call.
        UIUtils.SetUIWidgetRecursively(inventorySlot.selectedBox.gameObject, false);

        switch (refItem.itemType)
        {
            case ItemType.AvatarPart:
                UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostNum.gameObject, false);
                UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostX.gameObject, false);
                UIUtils.SetUIWidgetRecursively(inventorySlot.lblLV.gameObject, true);
                inventorySlot.lblLvlNum.text = "1";
                UIUtils.SetUIWidgetRecursively(inventorySlot.lblLvlNum.gameObject, true);
                UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalBronze.gameObject, false);
                UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalSilver.gameObject, false);
                UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalGold.gameObject, false);
                UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalRibbon.gameObject, false);
                // Stars 0 to rarity are shown, so rarity 2 lights three stars. A rarity at or
                // above the star count lights all of them.
                for (int i = 0; i < inventorySlot.sprStars.Count; ++i)
                {
                    if (i <= refItem.rarity)
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprStars[i].gameObject, true);
                    else
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprStars[i].gameObject, false);
                }
                break;
            case ItemType.Boost:
                inventorySlot.lblCountBoostNum.text = "1";
                UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostNum.gameObject, true);
                UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostX.gameObject, true);
                UIUtils.SetUIWidgetRecursively(inventorySlot.lblLV.gameObject, false);
                UIUtils.SetUIWidgetRecursively(inventorySlot.lblLvlNum.gameObject, false);
                // The name label is localized with the item name as its key, which replaces the
                // raw text set above. Without a UILocalize component, the raw name stays.
                UILocalize loc = inventorySlot.lblName.GetComponent<UILocalize>();
                if (loc != null)
                {
                    loc.key = refItem.name;
                    loc.Localize();
                }

                // Medals go by rarity pairs: 0–1 bronze, 2–3 silver, 4–5 gold. Any other rarity
                // leaves the three medal sprites as they were, while the ribbon is still shown.
                if (refItem.rarity == 0 || refItem.rarity == 1)
                {
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalBronze.gameObject, true);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalSilver.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalGold.gameObject, false);
                }
                else if (refItem.rarity == 2 || refItem.rarity == 3)
                {
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalBronze.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalSilver.gameObject, true);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalGold.gameObject, false);
                }
                else if (refItem.rarity == 4 || refItem.rarity == 5)
                {
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalBronze.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalSilver.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalGold.gameObject, true);
                }
                UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalRibbon.gameObject, true);

                for (int i = 0; i < inventorySlot.sprStars.Count; ++i)
                {
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprStars[i].gameObject, false);
                }
                break;
        }

        switch (mainInvFilter)
        {
            // Avatar previews load later through the queue, while boost previews are instantiated
            // right away.
            case InventoryMenuCategory.AvatarParts:
                if (!string.IsNullOrEmpty(refItem.assetName))
                    avatarPiecesToLoad.Enqueue(new KeyValuePair<GameObject, NWRefItemBase>(inventorySlot.slotGO, refItem));

                break;
            case InventoryMenuCategory.Boost:
                // The renderer array is collected before the new boost object is added, so only
                // old meshes are destroyed.
                MeshRenderer[] mesh = inventorySlot.slotGO.GetComponentsInChildren<MeshRenderer>();
                foreach (var renderer in mesh)
                {
                    Destroy(renderer.gameObject);
                }
                GameObject item = InventoryManager.BoostItems.InstantiateBoostObj(refItem._id);
                item.transform.parent = inventorySlot.slotGO.transform;
                item.transform.localPosition = Vector3.zero;
                // Catalog boosts are scaled by 15, while the player-inventory overload uses 20.
                item.transform.localScale = new Vector3(15, 15, 15);
                item.AddComponent<Spin>();
                // Hides the flat image so only the spinning 3D boost shows. CycleItems turns the
                // image back on when it recycles the slot.
                UIUtils.SetUIWidgetRecursively(inventorySlot.slotGO.transform.FindChild("btn_boost_box/spr_img_boost_1").gameObject, false);
                // Puts the whole boost hierarchy on the UI3D layer. SetupUIItem puts only the root
                // of an avatar mesh on that layer.
                UIUtils.AssignLayerRecursively(item.transform, LayerMask.NameToLayer("UI3D"));
                break;
        }

        // The gender and skin icon is zeroed in alpha and hidden. It is shown only by
        // SetUpGenderSkinItems, and a reused slot may still carry it.
        inventorySlot.genderSkinIcon.alpha = 0;
        UIUtils.SetUIWidgetRecursively(inventorySlot.genderSkinIcon.gameObject, false);
    }

    #endregion

    #region Cycle From Player Inventory

    /// <summary>
    /// Resolves the reference item first. If none is found, it logs an error and leaves the slot
    /// untouched, but callers still add that slot to the loaded list. It differs from the reference
    /// overload by showing levelOrCount, handling Crafting items and scaling boosts by 20.
    /// </summary>
    public void SetupInventorySlot(
        InventorySlot inventorySlot,
        int index,
        NWInvItemBase invItem,
        Menu_Base menuToCall,
        InventoryMenuCategory mainInvFilter)
    {
        NWRefItemBase refItem = InventoryManager.Inventory.GetRefItemBase(invItem);
        if (refItem != null)
        {
            inventorySlot.itemIndex = index;
            inventorySlot.slotGO.name = "inv_" + invItem._id.ToString();
            inventorySlot.slotGO.GetComponent<EventButton>().menuToCall = menuToCall;
            inventorySlot.slotGO.GetComponent<EventButton>().SetEventMessage(invItem._id.ToString());
            inventorySlot.lblName.text = refItem.name;
            inventorySlot.slotGO.transform.parent = itemTable.transform;
            inventorySlot.slotGO.GetComponent<UIDragPanelContents>().draggablePanel = itemTable.transform.GetComponent<UIDraggablePanel>();
            UIUtils.SetUIWidgetRecursively(inventorySlot.slotGO, true);
            UIUtils.SetUIWidgetRecursively(inventorySlot.selectedBox.gameObject, false);

            switch (invItem.itemType)
            {
                case ItemType.AvatarPart:
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostNum.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostX.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblLV.gameObject, true);
                    // The same levelOrCount field feeds the level label here and the count label
                    // for boosts and crafting items.
                    inventorySlot.lblLvlNum.text = invItem.levelOrCount.ToString();
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblLvlNum.gameObject, true);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalBronze.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalSilver.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalGold.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalRibbon.gameObject, false);
                    for (int i = 0; i < inventorySlot.sprStars.Count; ++i)
                    {
                        if (i <= refItem.rarity)
                            UIUtils.SetUIWidgetRecursively(inventorySlot.sprStars[i].gameObject, true);
                        else
                            UIUtils.SetUIWidgetRecursively(inventorySlot.sprStars[i].gameObject, false);
                    }
                    break;
                case ItemType.Boost:
                    inventorySlot.lblCountBoostNum.text = invItem.levelOrCount.ToString();
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostNum.gameObject, true);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostX.gameObject, true);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblLV.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblLvlNum.gameObject, false);
                    UILocalize loc = inventorySlot.lblName.GetComponent<UILocalize>();
                    if (loc != null)
                    {
                        loc.key = refItem.name;
                        loc.Localize();
                    }

                    if (refItem.rarity == 0 || refItem.rarity == 1)
                    {
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalBronze.gameObject, true);
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalSilver.gameObject, false);
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalGold.gameObject, false);
                    }
                    else if (refItem.rarity == 2 || refItem.rarity == 3)
                    {
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalBronze.gameObject, false);
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalSilver.gameObject, true);
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalGold.gameObject, false);
                    }
                    else if (refItem.rarity == 4 || refItem.rarity == 5)
                    {
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalBronze.gameObject, false);
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalSilver.gameObject, false);
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalGold.gameObject, true);
                    }
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalRibbon.gameObject, true);
                    
                    for (int i = 0; i < inventorySlot.sprStars.Count; ++i)
                    {
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprStars[i].gameObject, false);
                    }
                    break;
                // Crafting items show only the count, with every medal, the ribbon and every star
                // hidden.
                case ItemType.Crafting:
                    inventorySlot.lblCountBoostNum.text = invItem.levelOrCount.ToString();
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostNum.gameObject, true);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblCountBoostX.gameObject, true);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblLV.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.lblLvlNum.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalBronze.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalSilver.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalGold.gameObject, false);
                    UIUtils.SetUIWidgetRecursively(inventorySlot.sprMedalRibbon.gameObject, false);
                    for (int i = 0; i < inventorySlot.sprStars.Count; ++i)
                    {
                        UIUtils.SetUIWidgetRecursively(inventorySlot.sprStars[i].gameObject, false);
                    }
                    break;
            }

            switch (mainInvFilter)
            {
                case InventoryMenuCategory.AvatarParts:
                    if (!string.IsNullOrEmpty(refItem.assetName))
                        avatarPiecesToLoad.Enqueue(new KeyValuePair<GameObject, NWRefItemBase>(inventorySlot.slotGO, refItem));

                    break;
                case InventoryMenuCategory.Boost:
                    MeshRenderer[] mesh = inventorySlot.slotGO.GetComponentsInChildren<MeshRenderer>();
                    foreach (var renderer in mesh)
                    {
                        Destroy(renderer.gameObject);
                    }
                    GameObject item = InventoryManager.BoostItems.InstantiateBoostObj(refItem._id);
                    item.transform.parent = inventorySlot.slotGO.transform;
                    item.transform.localPosition = Vector3.zero;
                    item.transform.localScale = new Vector3(20, 20, 20);
                    item.AddComponent<Spin>();
                    UIUtils.SetUIWidgetRecursively(inventorySlot.slotGO.transform.FindChild("btn_boost_box/spr_img_boost_1").gameObject, false);
                    UIUtils.AssignLayerRecursively(item.transform, LayerMask.NameToLayer("UI3D"));
                    break;
            }

            inventorySlot.genderSkinIcon.alpha = 0;
            UIUtils.SetUIWidgetRecursively(inventorySlot.genderSkinIcon.gameObject, false);
        }
        else
        {
            IxnonexDebug.LogError("SetupInventorySlot - item ref not found!");
        }
    }

    #endregion

    /// <summary>
    /// Waits for the pool build, then runs SetupCyclingItems inside this coroutine, so callers get
    /// one coroutine to start.
    /// </summary>
    public IEnumerator SetupCyclingItemsWhenReady(Menu_Base menuToCall, InventoryMenuCategory mainInvFilter, bool isInventory)
    {
        while (!setupItems)
        {
            yield return Globals.waitForEndOfFrame;
        }
        yield return StartCoroutine(SetupCyclingItems(menuToCall, mainInvFilter, isInventory));
    }

    /// <summary>
    /// Places the first 18 entries of the chosen list in a row, each slot one slot-width right of
    /// the previous one. Entries 0 to 17 are read directly, so this path needs at least 18 items.
    /// After one frame it starts avatar streaming and CycleItems as separate coroutines.
    /// </summary>
    public IEnumerator SetupCyclingItems(
        Menu_Base menuToCall, 
        InventoryMenuCategory mainInvFilter,
        bool isInventory)
    {
        for (int i = 0; i < itemSlotsLoadedMax; i++)
        {
            // Index 0 is always a fresh slot, because the previous iteration removed the slot it
            // took.
            InventorySlot slot = itemSlotsPool[0];

            if (isInventory)
                SetupInventorySlot(slot, i, inventoryListInv[i], menuToCall, mainInvFilter);
            else
                SetupInventorySlot(slot, i, inventoryListRef[i], menuToCall, mainInvFilter);

            // The first slot sits at the origin and the table repositions once. Later slots are
            // placed by hand from the tail's position, so with a width of 100 the fourth slot
            // lands at x 300.
            if (i == 0)
            {
                slot.slotGO.transform.localPosition = Vector3.zero;
                itemTable.Reposition();
            }
            else
                slot.slotGO.transform.localPosition = itemSlotsLoaded.Last.Value.slotGO.transform.localPosition + new Vector3(UIUtils.CalculateRelativeSize(slot.slotGO).x, 0, 0);

            itemSlotsLoaded.AddLast(slot);
            itemSlotsPool.Remove(slot);

            // Item 14 is three nodes in from the right end (17 − 3), which is the same spot where
            // CycleItems puts loadRight after each shift.
            if (i == 14)
                loadRight = slot.slotGO;
        }

        yield return Globals.waitForEndOfFrame;

        StartCoroutine(ProcessAvatarRequests(menuToCall.gameObject));
        StartCoroutine(CycleItems(menuToCall, mainInvFilter, isInventory));
    }

    /// <summary>
    /// Checks once per frame while any slot is loaded. When loadRight comes into view, it moves up
    /// to three slots from the left end to the right and fills them with the next items. loadLeft
    /// does the mirror shift. For example, window 0–17 with item 14 in view becomes window 3–20,
    /// with loadLeft at item 6 and loadRight at item 17.
    /// </summary>
    private IEnumerator CycleItems(Menu_Base menuToCall, InventoryMenuCategory mainInvFilter, bool isInventory)
    {
        while (itemSlotsLoaded.Count > 0)
        {
            yield return Globals.waitForEndOfFrame;

            // The right check runs first, so at most one direction shifts per frame.
            if (loadRight != null && GeometryUtility.TestPlanesAABB(uiCameraPlanes, loadRight.collider.bounds))
            {
                bool endOfList = false;
                for (int i = 0; i < itemSlotsCycleThreshold; ++i)
                {
                    // Stops at the last entry of inventoryListRef, which is the bound in both
                    // modes. Reaching it sets loadRight to null for the rest of the shift.
                    if (itemSlotsLoaded.Last.Value.itemIndex < inventoryListRef.Count - 1)
                    {
                        // The leftmost slot goes back to the pool parent and the pool. Its first
                        // mesh is destroyed, its avatar data removed, its flat image restored and
                        // its widgets hidden, and only then is it unlinked.
                        itemSlotsLoaded.First.Value.slotGO.transform.parent = itemSlotsPoolParent;
                        itemSlotsPool.Add(itemSlotsLoaded.First.Value);
                        itemSlotsLoaded.First.Value.slotGO.transform.localPosition = Vector3.zero;

                        var mesh = itemSlotsLoaded.First.Value.slotGO.GetComponentInChildren<MeshRenderer>();
                        if (mesh != null)
                            Destroy(mesh.gameObject);

                        // Removes the first loaded piece whose name equals the outgoing item's
                        // male or female asset name. Breaking right after Remove keeps the foreach
                        // from going on over a changed list.
                        foreach (AvatarPieceData data in avatarPieceDataLoaded)
                        {
                            if (data.name == inventoryListRef[itemSlotsLoaded.First.Value.itemIndex].assetName ||
                                data.name == ((NWRefAvatarPartData)inventoryListRef[itemSlotsLoaded.First.Value.itemIndex]).assetNameFemale)
                            {
                                avatarPieceDataLoaded.Remove(data);
                                break;
                            }
                        }

                        UIUtils.SetUIWidgetRecursively(itemSlotsLoaded.First.Value.slotGO.transform.FindChild("btn_boost_box/spr_img_boost_1").gameObject, true);
                        UIUtils.SetUIWidgetRecursively(itemSlotsLoaded.First.Value.slotGO, false);
                        itemSlotsLoaded.RemoveFirst();

                        // The pool's front slot is the oldest free one, not the slot just
                        // released, so any mesh left on it is cleared too.
                        InventorySlot slot = itemSlotsPool[0];

                        mesh = slot.slotGO.GetComponentInChildren<MeshRenderer>();
                        if (mesh != null)
                            Destroy(mesh.gameObject);

                        slot.slotGO.GetComponent<UIDragPanelContents>().draggablePanel = itemTable.transform.GetComponent<UIDraggablePanel>();
                        // The new item's index is one past the current tail; a tail of 17 gives
                        // 18.
                        if (isInventory)
                            SetupInventorySlot(slot, itemSlotsLoaded.Last.Value.itemIndex + 1, inventoryListInv[itemSlotsLoaded.Last.Value.itemIndex + 1], menuToCall, mainInvFilter);
                        else
                            SetupInventorySlot(slot, itemSlotsLoaded.Last.Value.itemIndex + 1, inventoryListRef[itemSlotsLoaded.Last.Value.itemIndex + 1], menuToCall, mainInvFilter);
                        slot.slotGO.transform.localPosition = itemSlotsLoaded.Last.Value.slotGO.transform.localPosition + new Vector3(UIUtils.CalculateRelativeSize(slot.slotGO).x, 0, 0);
                        itemSlotsLoaded.AddLast(slot);
                        itemSlotsPool.Remove(slot);

                        Debug.Log("Scrolling right added: " + ((NWPurchasableItemBase)inventoryListRef[slot.itemIndex]).assetName);
                    }
                    else
                    {
                        loadRight = null;
                        endOfList = true;
                        break;
                    }
                }

                // Walks three nodes from the head, so the marker is the window's fourth slot. This
                // runs even at the end of the list and needs at least four loaded slots.
                var node = itemSlotsLoaded.First;
                for (int i = 0; i < itemSlotsCycleThreshold; ++i)
                {
                    node = node.Next;
                }
                loadLeft = node.Value.slotGO;

                // At the end of the list loadRight stays null, so only left shifts can happen
                // until one of them resets it.
                if (!endOfList)
                {
                    node = itemSlotsLoaded.Last;
                    for (int i = 0; i < itemSlotsCycleThreshold; ++i)
                    {
                        node = node.Previous;
                    }
                    loadRight = node.Value.slotGO;
                }
            }
            else if (loadLeft != null && GeometryUtility.TestPlanesAABB(uiCameraPlanes, loadLeft.collider.bounds))
            {
                bool beginningOfList = false;
                for (int i = 0; i < itemSlotsCycleThreshold; ++i)
                {
                    if (itemSlotsLoaded.First.Value.itemIndex > 0)
                    {
                        itemSlotsLoaded.Last.Value.slotGO.transform.parent = itemSlotsPoolParent;
                        itemSlotsPool.Add(itemSlotsLoaded.Last.Value);
                        itemSlotsLoaded.Last.Value.slotGO.transform.localPosition = Vector3.zero;

                        var mesh = itemSlotsLoaded.Last.Value.slotGO.GetComponentInChildren<MeshRenderer>();
                        if (mesh != null)
                            Destroy(mesh.gameObject);

                        foreach (AvatarPieceData data in avatarPieceDataLoaded)
                        {
                            if (data.name == inventoryListRef[itemSlotsLoaded.Last.Value.itemIndex].assetName ||
                                data.name == ((NWRefAvatarPartData)inventoryListRef[itemSlotsLoaded.Last.Value.itemIndex]).assetNameFemale)
                            {
                                avatarPieceDataLoaded.Remove(data);
                                break;
                            }
                        }

                        UIUtils.SetUIWidgetRecursively(itemSlotsLoaded.Last.Value.slotGO.transform.FindChild("btn_boost_box/spr_img_boost_1").gameObject, true);
                        UIUtils.SetUIWidgetRecursively(itemSlotsLoaded.Last.Value.slotGO, false);
                        itemSlotsLoaded.RemoveLast();

                        InventorySlot slot = itemSlotsPool[0];

                        mesh = slot.slotGO.GetComponentInChildren<MeshRenderer>();
                        if (mesh != null)
                            Destroy(mesh.gameObject);

                        slot.slotGO.GetComponent<UIDragPanelContents>().draggablePanel = itemTable.transform.GetComponent<UIDraggablePanel>();
                        if (isInventory)
                            SetupInventorySlot(slot, itemSlotsLoaded.First.Value.itemIndex - 1, inventoryListInv[itemSlotsLoaded.First.Value.itemIndex - 1], menuToCall, mainInvFilter);
                        else
                            SetupInventorySlot(slot, itemSlotsLoaded.First.Value.itemIndex - 1, inventoryListRef[itemSlotsLoaded.First.Value.itemIndex - 1], menuToCall, mainInvFilter);
                        // Places the new slot one slot-width left of the current head, then links
                        // it in as the new head.
                        slot.slotGO.transform.localPosition = itemSlotsLoaded.First.Value.slotGO.transform.localPosition - new Vector3(UIUtils.CalculateRelativeSize(slot.slotGO).x, 0, 0);
                        itemSlotsLoaded.AddFirst(slot);
                        itemSlotsPool.Remove(slot);

                        Debug.Log("Scrolling left added: " + ((NWPurchasableItemBase)inventoryListRef[slot.itemIndex]).assetName);
                    }
                    else
                    {
                        loadLeft = null;
                        beginningOfList = true;
                        break;
                    }
                }

                // After a left shift loadRight sits three nodes in from the tail. loadLeft stays
                // null when the start of the list was reached.
                var node = itemSlotsLoaded.Last;
                for (int i = 0; i < itemSlotsCycleThreshold; ++i)
                {
                    node = node.Previous;
                }
                loadRight = node.Value.slotGO;

                if (!beginningOfList)
                {
                    node = itemSlotsLoaded.First;
                    for (int i = 0; i < itemSlotsCycleThreshold; ++i)
                    {
                        node = node.Next;
                    }
                    loadLeft = node.Value.slotGO;
                }
            }
        }
    }

    /// <summary>
    /// Waits for the pool, then places every entry of inventoryListInv, so the list must fit in the
    /// 21 pooled slots. With setBoostRef, the slot's BoostRef component gets the item before setup.
    /// The table's Reposition sets positions one frame after avatar streaming starts.
    /// </summary>
    public IEnumerator SetupNonCyclingItems(Menu_Base menu, InventoryMenuCategory mainInvFilter, bool setBoostRef)
    {
        while (!setupItems)
        {
            yield return Globals.waitForEndOfFrame;
        }

        int i = 0;
        foreach (var invItem in inventoryListInv)
        {
            if (setBoostRef)
                itemSlotsPool[0].slotGO.GetComponent<BoostRef>().itemRef = (NWBoostData)(object)invItem;

            SetupInventorySlot(itemSlotsPool[0], i++, invItem, menu, mainInvFilter);
            itemSlotsLoaded.AddLast(itemSlotsPool[0]);
            itemSlotsPool.Remove(itemSlotsPool[0]);
        }

        StartCoroutine(ProcessAvatarRequests(menu.gameObject));
        yield return Globals.waitForEndOfFrame;
        itemTable.Reposition();
    }

    /// <summary>
    /// Builds a selection row of skin colours, or of the two genders, instead of items. Each slot
    /// gets empty labels, hidden medals and stars, and a visible icon. Nothing is queued for avatar
    /// loading, and the table repositions one frame after the slots are placed.
    /// </summary>
    public IEnumerator SetUpGenderSkinItems(Menu_Base menu, bool showSkin)
    {
        while (!setupItems)
        {
            yield return Globals.waitForEndOfFrame;
        }

        if (showSkin)
        {
            int i = 0;
            foreach (NWRefAvatarColor color in InventoryManager.AvatarParts.avatarColorRef.Values)
            {
                // Colours whose id is the empty ObjectId get no slot.
                if (color._id == MongoDB.Bson.ObjectId.Empty)
                    continue;

                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].slotGO, true);
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].selectedBox, false);
                itemSlotsPool[0].itemIndex = i;
                itemSlotsPool[0].lblCountBoostNum.text = string.Empty;
                itemSlotsPool[0].lblCountBoostX.text = string.Empty;
                itemSlotsPool[0].lblLV.text = string.Empty;
                itemSlotsPool[0].lblLvlNum.text = string.Empty;
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprMedalBronze.gameObject, false);
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprMedalGold.gameObject, false);
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprMedalRibbon.gameObject, false);
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprMedalSilver.gameObject, false);
                for (int slots = 0; slots < itemSlotsPool[i].sprStars.Count; ++slots)
                {
                    UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprStars[slots].gameObject, false);
                }
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].genderSkinIcon.gameObject, true);
                // The icon is tinted with the colour looked up by id and drawn with the white
                // circle sprite.
                itemSlotsPool[0].genderSkinIcon.color = InventoryManager.AvatarParts.GetAvatarColor(color._id);
                itemSlotsPool[0].lblName.text = color.colorName;
                itemSlotsPool[0].slotGO.name = "inv_" + color._id.ToString();
                itemSlotsPool[0].genderSkinIcon.spriteName = "NW_img_white_circle";

                itemSlotsPool[0].slotGO.transform.parent = itemTable.transform;
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].loadingIcon.gameObject, false);

                itemSlotsPool[0].slotGO.GetComponent<EventButton>().menuToCall = menu;
                // The button's event message is the colour id string, matching the slot name
                // suffix.
                itemSlotsPool[0].slotGO.GetComponent<EventButton>().SetEventMessage(color._id.ToString());
                itemSlotsPool[0].slotGO.GetComponent<UIDragPanelContents>().draggablePanel = itemTable.transform.GetComponent<UIDraggablePanel>();
                itemSlotsLoaded.AddLast(itemSlotsPool[0]);
                itemSlotsPool.Remove(itemSlotsPool[0]);
            }
        }
        else
        {
            // Two fixed entries: index 0 is female and index 1 is male. Each has its own label
            // text, sprite, slot name and event message ("female" or "male").
            for (int i = 0; i < 2; ++i) // genders
            {
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].slotGO, true);
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].selectedBox, false);
                itemSlotsPool[0].itemIndex = i;
                itemSlotsPool[0].lblCountBoostNum.text = string.Empty;
                itemSlotsPool[0].lblCountBoostX.text = string.Empty;
                itemSlotsPool[0].lblLV.text = string.Empty;
                itemSlotsPool[0].lblLvlNum.text = string.Empty;
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprMedalBronze.gameObject, false);
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprMedalGold.gameObject, false);
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprMedalRibbon.gameObject, false);
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprMedalSilver.gameObject, false);
                for (int slots = 0; slots < itemSlotsPool[i].sprStars.Count; ++slots)
                {
                    UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].sprStars[slots].gameObject, false);
                }
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].genderSkinIcon.gameObject, true);
                itemSlotsPool[0].genderSkinIcon.color = Color.white;

                itemSlotsPool[0].slotGO.GetComponent<EventButton>().menuToCall = menu;
                itemSlotsPool[0].slotGO.GetComponent<UIDragPanelContents>().draggablePanel = itemTable.transform.GetComponent<UIDraggablePanel>();
                if (i == 0) // female
                {
                    itemSlotsPool[0].lblName.text = "ID_FEMALE";
                    itemSlotsPool[0].genderSkinIcon.spriteName = "NW_img_female";
                    itemSlotsPool[0].slotGO.name = "inv_female";
                    itemSlotsPool[0].slotGO.GetComponent<EventButton>().SetEventMessage("female");
                }
                else // male
                {
                    itemSlotsPool[0].lblName.text = "ID_MALE";
                    itemSlotsPool[0].genderSkinIcon.spriteName = "NW_img_male";
                    itemSlotsPool[0].slotGO.name = "inv_male";
                    itemSlotsPool[0].slotGO.GetComponent<EventButton>().SetEventMessage("male");
                }

                itemSlotsPool[0].slotGO.transform.parent = itemTable.transform;
                UIUtils.SetUIWidgetRecursively(itemSlotsPool[0].loadingIcon.gameObject, false);
                itemSlotsLoaded.AddLast(itemSlotsPool[0]);
                itemSlotsPool.Remove(itemSlotsPool[0]);
            }
        }

        yield return Globals.waitForEndOfFrame;
        itemTable.Reposition();
    }

    /// <summary>
    /// Waits for the pool, then places every entry of inventoryListRef with the reference overload
    /// of SetupInventorySlot. The same 21-slot limit applies.
    /// </summary>
    public IEnumerator SetupNonCyclingItems(Menu_Base menu, InventoryMenuCategory mainInvFilter)
    {
        while (!setupItems)
        {
            yield return Globals.waitForEndOfFrame;
        }

        int i = 0;
        foreach (var invItem in inventoryListRef)
        {
            SetupInventorySlot(itemSlotsPool[0], i++, invItem, menu, mainInvFilter);
            itemSlotsLoaded.AddLast(itemSlotsPool[0]);
            itemSlotsPool.Remove(itemSlotsPool[0]);
        }

        StartCoroutine(ProcessAvatarRequests(menu.gameObject));
        yield return Globals.waitForEndOfFrame;
        itemTable.Reposition();
    }

    /// <summary>
    /// Runs while the menu object is active. Each pass drains the queue one request per frame, then
    /// polls the requests back to front until none is pending. Successful requests build their mesh
    /// and leave the list, while requests with any other result stay but no longer keep the poll
    /// loop going.
    /// </summary>
    public IEnumerator ProcessAvatarRequests(GameObject menuGameObject)
    {
        // The list is local, so each running copy tracks only its own requests, though every copy
        // dequeues from the same shared queue.
        List<KeyValuePair<GameObject, AvatarPieceRequest>> requestList = new List<KeyValuePair<GameObject, AvatarPieceRequest>>();

        while (menuGameObject.activeSelf)
        {
            while (avatarPiecesToLoad.Count > 0)
            {
                KeyValuePair<GameObject, NWRefItemBase> kvp = avatarPiecesToLoad.Dequeue();

                AvatarPieceRequest request;
                if (Globals.Player.Data.isFemale)
                {
                    // The requested name is the text after the first '-', so "a-b" gives "b". With
                    // no '-', IndexOf returns −1 and the whole name is used. Female players get
                    // assetNameFemale.
                    request = AvatarSystemManager.Instance.RequestSlotPiece(((NWRefAvatarPartData)kvp.Value).assetNameFemale.Substring(((NWRefAvatarPartData)kvp.Value).assetNameFemale.IndexOf('-') + 1));
                }
                else
                {
                    request = AvatarSystemManager.Instance.RequestSlotPiece(((NWPurchasableItemBase)kvp.Value).assetName.Substring(((NWPurchasableItemBase)kvp.Value).assetName.IndexOf('-') + 1));
                }
                requestList.Add(new KeyValuePair<GameObject, AvatarPieceRequest>(kvp.Key, request));
                yield return Globals.waitForEndOfFrame;
            }

            bool requestsPending = requestList.Count > 0;
            while (requestsPending)
            {
                requestsPending = false;
                // Walking backwards lets entries be removed without skipping the next one.
                for (int x = requestList.Count - 1; x >= 0; --x)
                {
                    KeyValuePair<GameObject, AvatarPieceRequest> kvp = requestList[x];
                    if (kvp.Value.result == AvatarPieceRequest.Result.ePENDING)
                    {
                        requestsPending = true;
                        continue;
                    }
                    else if (kvp.Value.result == AvatarPieceRequest.Result.eSUCCESS)
                    {
                        SetupUIItem(kvp.Key, kvp.Value.data);
                        requestList.Remove(kvp);
                    }
                    yield return Globals.waitForEndOfFrame;
                }
                yield return Globals.waitForEndOfFrame;
            }
            yield return Globals.waitForEndOfFrame;
        }

        IxnonexDebug.Log("Finished streaming requests");
        yield return null;
    }

    /// <summary>
    /// Turns loaded avatar data into a spinning preview under the slot's btn_boost_box child. It
    /// returns early for a destroyed slot or a failed instantiate, and records the data in
    /// avatarPieceDataLoaded only past those checks. Meshes already in the box are destroyed before
    /// the new one is parented.
    /// </summary>
    public void SetupUIItem(GameObject inventorySlot, AvatarPieceData avatarPieceData)
    {
        // Unity's overloaded null check is also true for a destroyed GameObject, so a slot removed
        // since the request was made is skipped.
        if (inventorySlot == null)
            return;

        GameObject item = avatarPieceData.InstantiateNonSkinnedMesh();
        if (item == null)
            return;

        avatarPieceDataLoaded.Add(avatarPieceData);

        Transform p = inventorySlot.transform.FindChild("btn_boost_box");

        MeshRenderer[] renderer = p.gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var r in renderer)
        {
            Destroy(r.gameObject);
        }

        // Read before reparenting, so it is the world position the mesh was instantiated at.
        Vector3 previousPosition = item.transform.position;

        item.transform.parent = p;

        // Every piece is pushed −50 on z, and the slot type adds a scale and a vertical nudge.
        // Slot types not listed get scale 150 and no nudge.
        Vector3 extraPosition = new Vector3(0, 0, -50);
        switch (avatarPieceData.slot)
        {
            case NWEquipmentSlot.SlotShoulderPad:
                item.transform.localScale = new Vector3(65, 65, 65);
                break;

            case NWEquipmentSlot.SlotAccessory:
                item.transform.localScale = new Vector3(70, 70, 70);
                extraPosition += new Vector3(0, 20, 0);
                break;

            case NWEquipmentSlot.SlotLegs:
                item.transform.localScale = new Vector3(150, 150, 150);
                extraPosition += new Vector3(0, -25, 0);
                break;

            case NWEquipmentSlot.SlotTorso:
                item.transform.localScale = new Vector3(150, 150, 150);
                extraPosition += new Vector3(0, -35, 0);
                break;

            case NWEquipmentSlot.SlotChest:
                item.transform.localScale = new Vector3(150, 150, 150);
                extraPosition += new Vector3(0, -35, 0);
                break;

            case NWEquipmentSlot.SlotHat:
                item.transform.localScale = new Vector3(80, 80, 80);
                extraPosition += new Vector3(0, 10, 0);
                break;

            default:
                item.transform.localScale = new Vector3(150, 150, 150);
                break;
        }

        // Skinned pieces are offset back by their original position times their scale. For
        // example, position (0, 0.5, 0) with scale 150 becomes (0, 75, 0), so a legs piece ends at
        // (0, −100, −50). Non-skinned pieces get only the extra offset.
        if (avatarPieceData.skinned)
        {
            previousPosition.x *= item.transform.localScale.x;
            previousPosition.y *= item.transform.localScale.y;
            previousPosition.z *= item.transform.localScale.z;
        }
        else
        {
            previousPosition = Vector3.zero;
        }
        item.transform.localPosition = -previousPosition + extraPosition;
        item.AddComponent<Spin>();
        // Hides the flat image behind the mesh. CycleItems restores it when the slot is recycled.
        UIUtils.SetUIWidgetRecursively(inventorySlot.transform.FindChild("btn_boost_box/spr_img_boost_1").gameObject, false);
        item.layer = LayerMask.NameToLayer("UI3D");
    }

    /// <summary>
    /// The filter passed through the setup calls. Only AvatarParts and Boost change what
    /// SetupInventorySlot does.
    /// </summary>
    public enum InventoryMenuCategory
    {
        AvatarParts,
        Boost,
        Crafting,
        Skin,
        Gender
    }
}
