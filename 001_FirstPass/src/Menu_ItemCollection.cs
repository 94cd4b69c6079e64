/*
 * Shows a paged grid of collected avatar pieces, either from the local player's own collection or
 * from one requested for another account by ID. Enter picks the source, then DrawCollectedItems
 * fills up to boxesToDisplay boxes for the current page and queues each piece for loading.
 * ProcessAvatarRequests then places each mesh into its box as its request finishes. Swipes in
 * Update become PageUp/PageDown events in ReceiveEvent, which move currentIndex, clear the spawned
 * meshes and run SlideInCo; SlideInCo redraws the page and slides the grid back to the origin.
 * isLerping blocks further paging until the slide ends, and all drawing reads
 * InventoryManager.cachedCollectedItems.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MongoDB.Bson;

using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class Menu_ItemCollection : Menu_Base
{
    /// <summary>
    /// Initialize fills one box per item up to this count, but collectionBoxes has a fixed length
    /// of 8, so a value above 8 indexes past the array.
    /// </summary>
    public int boxesToDisplay = 8;
    GameObject   collectionParent;
    ItemCollectionBox[] collectionBoxes = new ItemCollectionBox[8];
    /// <summary>
    /// Zero-based page number; countPages is recomputed by each DrawCollectedItems call.
    /// </summary>
    int currentIndex = 0;
    int countPages   = 0;

    GameObject   leftArrow;
    GameObject   rightArrow;
    UILabel       collectionPageCount;
    UILabel noItemsLabel;
    GameObject loadingIcon;

    /// <summary>
    /// True while SlideInCo runs; Update and ReceiveEvent ignore paging until it clears.
    /// </summary>
    bool         isLerping = false;

    /// <summary>
    /// Filled by DrawCollectedItems and drained by ProcessAvatarRequests; each entry pairs the
    /// target box with that item's reference data.
    /// </summary>
    Queue<KeyValuePair<GameObject, NWRefItemBase> > avatarPiecesToLoad = new Queue<KeyValuePair<GameObject, NWRefItemBase> >();

    /// <summary>
    /// A left swipe is sent as PageUp, which moves to the next page, and a right swipe as PageDown,
    /// which moves back.
    /// </summary>
    MenuEventParam swipeLeft;
    MenuEventParam swipeRight;

    /// <summary>
    /// Boxes are found by child name, so index 0 maps to "table_box/box_1", index 1 to "box_2" and
    /// so on; the menu ends hidden until Enter.
    /// </summary>
    public override void Initialize()
    {
        collectionParent  = transform.FindChild("table_box").gameObject;
        for (int index=0; index<boxesToDisplay; ++index)
        {
            ItemCollectionBox itemCollectionBox = new ItemCollectionBox();
            itemCollectionBox.collectionBox      = transform.FindChild("table_box/box_" + (index+1)).gameObject;
            itemCollectionBox.collectionBoxLabel = itemCollectionBox.collectionBox.transform.FindChild("lbl_avatar_parts_name").GetComponent<UILabel>();
            collectionBoxes[index]  = itemCollectionBox;
        }
        leftArrow            = transform.FindChild("arrow_left").gameObject;
        rightArrow           = transform.FindChild("arrow_right").gameObject;

        collectionPageCount  = transform.FindChild("footer_page/lbl_page_number").GetComponent<UILabel>();
        loadingIcon          = transform.FindChild("NW_UI_LOADING_ICON").gameObject;
        noItemsLabel         = transform.FindChild("lbl_no_items").GetComponent<UILabel>();
        swipeLeft = new MenuEventParam(transform, MenuEvents.PageUp);
        swipeRight = new MenuEventParam(transform, MenuEvents.PageDown);

        UIUtils.SetUIWidgetRecursively(gameObject, false);
    }

    public override void Enter(string opParams)
    {
        // The grid, arrows and labels are shown here, and the loading icon and empty-collection
        // label are hidden until a branch below needs them.
        isShowing = true;
        UIUtils.SetUIWidgetRecursively(gameObject, true);
        UIUtils.SetUIWidgetRecursively(loadingIcon, false);  
        UIUtils.SetUIWidgetRecursively(noItemsLabel.gameObject, false);
     
        // Each entry starts again on the first page.
        currentIndex = 0;
        countPages   = 0;
        if (!string.IsNullOrEmpty(opParams))
        {
            // A non-empty opParams is read as another account's ObjectId; a string that is not a
            // valid ObjectId makes Parse throw before anything is drawn.
            StartCoroutine(GetFriendCollectionCo(ObjectId.Parse(opParams)));
        }
        else
        {
            // The player's own items are put into the shared cache that DrawCollectedItems and
            // DrawArrows read from.
            InventoryManager.Inventory.SetCachedCollection(InventoryManager.personalCollectedItems);
            if (InventoryManager.cachedCollectedItems.collectedItems.Count > 0)
            {
                DrawCollectedItems();
            }
            else
            {
                UIUtils.SetUIWidgetRecursively(noItemsLabel.gameObject, true);
            }
        }

        TopBar.instance.ShowBanner(true);
        TopBar.instance.SetBannerText(Localization.instance.Localize("ID_COLLECTION_HEADER"));

        // The touch input belongs to the leaderboard menu and is shared; it is enabled here and
        // disabled again in Exit.
        Menu_Leaderboards.touchInput.enabled = true;

        Bark.Event("PLAYER", "COLLECTION", "ENTER", System.DateTime.UtcNow.ToString());
    }

    public override void Update()
    {
        // A swipe counts only after moving at least 40 units, and Clear consumes it so one gesture
        // turns exactly one page.
        if (isShowing && !isLerping && Menu_Leaderboards.touchInput.Distance() >= 40f)
        {
            if (Menu_Leaderboards.touchInput.swipeCurrent == TouchInput.Swipes.Left)
            {
                Menu_Leaderboards.touchInput.Clear();
                ReceiveEvent(swipeLeft);
            }
            else if (Menu_Leaderboards.touchInput.swipeCurrent == TouchInput.Swipes.Right)
            {
                Menu_Leaderboards.touchInput.Clear();
                ReceiveEvent(swipeRight);
            }
        }
    }

    /// <summary>
    /// Puts the grid back at the origin so an interrupted slide does not leave it offset next time,
    /// removes the spawned meshes from the boxes and releases the streamed meshes.
    /// </summary>
    public override void Exit()
    {
        Menu_Leaderboards.touchInput.enabled = false;
        collectionParent.transform.localPosition = Vector3.zero;
        foreach(ItemCollectionBox collectionBox in collectionBoxes)
        {
            // GetComponentInChildren returns only the first renderer it finds, so one spawned
            // object per box is destroyed.
            Renderer collectionRenderer = collectionBox.collectionBox.GetComponentInChildren<Renderer>();
            if (collectionRenderer != null)
            {
                Destroy(collectionRenderer.gameObject);
            }
        }
        AvatarStreamingLoader.ReleaseMeshes();
        isShowing = false;
        Bark.Event("PLAYER", "COLLECTION", "EXIT", System.DateTime.UtcNow.ToString());
        UIUtils.SetUIWidgetRecursively(gameObject, false);
    }

    /// <summary>
    /// Paging is refused during a slide and at either end. With 20 items and 8 per page, countPages
    /// is 3, so PageUp works from pages 0 and 1 and PageDown works from pages 1 and 2.
    /// </summary>
    public override void ReceiveEvent(MenuEventParam param)
    {
        if (param.eventType == MenuEvents.PageUp)
        {
            if (!isLerping && currentIndex < countPages-1)
            {
                foreach(ItemCollectionBox collectionBox in collectionBoxes)
                {
                    Renderer collectionRenderer = collectionBox.collectionBox.GetComponentInChildren<Renderer>();
                    if (collectionRenderer != null)
                    {
                        Destroy(collectionRenderer.gameObject);
                    }
                }
                currentIndex++;
                // The grid jumps two screen widths to the right so that SlideInCo brings it back
                // in from that side.
                collectionParent.transform.localPosition = new Vector3(Screen.width*2, collectionParent.transform.localPosition.y, collectionParent.transform.localPosition.z);
                // ClearCollectedItems stops every coroutine, including the running loader, so it
                // must run before SlideInCo is started or it would stop the new slide too.
                ClearCollectedItems();
                StartCoroutine("SlideInCo");
            }
        }
        else if (param.eventType == MenuEvents.PageDown)
        {
            if (!isLerping && currentIndex>0)
            {
                foreach(ItemCollectionBox collectionBox in collectionBoxes)
                {
                    Renderer collectionRenderer = collectionBox.collectionBox.GetComponentInChildren<Renderer>();
                    if (collectionRenderer != null)
                    {
                        Destroy(collectionRenderer.gameObject);
                    }
                }
                currentIndex--;
                // The grid jumps two screen widths to the left so that the previous page slides in
                // from the other side.
                collectionParent.transform.localPosition = new Vector3(Screen.width*-2, collectionParent.transform.localPosition.y, collectionParent.transform.localPosition.z);
                ClearCollectedItems();
                StartCoroutine("SlideInCo");
            }
        }
    }


    /// <summary>
    /// Hides the grid behind the loading icon and checks once per frame until the reply flag is
    /// set. It then draws whatever collection the cache holds at that point.
    /// </summary>
    IEnumerator GetFriendCollectionCo(ObjectId accountID)
    {
        UIUtils.SetUIWidgetRecursively(collectionParent, false);
        UIUtils.SetUIWidgetRecursively(loadingIcon, true);

        NWGetCollectedItems getCollectionObj = InventoryManager.Inventory.GetPlayerCollection(accountID);
        while (!getCollectionObj.replyReceived)
        {
            yield return Globals.waitForEndOfFrame;
        }
        UIUtils.SetUIWidgetRecursively(loadingIcon, false);
        
        if (InventoryManager.cachedCollectedItems.collectedItems.Count > 0)
        {
            UIUtils.SetUIWidgetRecursively(collectionParent, true);
            DrawCollectedItems();
        }
        else
        {
            UIUtils.SetUIWidgetRecursively(noItemsLabel.gameObject, true);
        }
    }

    void DrawCollectedItems()
    {
        // Example with 20 items on page 2: startindex is 16 and onPage is Clamp(4, 0, 8) = 4, so
        // boxes 0 to 3 are filled and 4 to 7 are hidden. A start past the end gives a negative
        // count, which clamps to 0.
        int startindex = currentIndex * boxesToDisplay;
        int onPage     = Mathf.Clamp(InventoryManager.cachedCollectedItems.collectedItems.Count - startindex, 0, boxesToDisplay);      // how many items to render on current page.

        foreach(ItemCollectionBox collectionBox in collectionBoxes)
        {
            Renderer collectionRenderer = collectionBox.collectionBox.GetComponentInChildren<Renderer>();
            if (collectionRenderer != null)
            {
                Destroy(collectionRenderer.gameObject);
            }
        }

        for(int i = 0; i < onPage; ++i)
        {
            // Items missing from avatarPartsRef are skipped; their box is neither shown nor hidden
            // here and gets no mesh.
            if(InventoryManager.Inventory.avatarPartsRef.ContainsKey(InventoryManager.cachedCollectedItems.collectedItems[i + startindex]))
            {
                UIUtils.SetUIWidgetRecursively(collectionBoxes[i].collectionBox, true);
                collectionBoxes[i].collectionBoxLabel.text = Localization.instance.Localize(((NWPurchasableItemBase)InventoryManager.Inventory.avatarPartsRef[InventoryManager.cachedCollectedItems.collectedItems[i + startindex]]).name);
                avatarPiecesToLoad.Enqueue(new KeyValuePair<GameObject, NWRefItemBase>(collectionBoxes[i].collectionBox, (NWRefItemBase)InventoryManager.Inventory.avatarPartsRef[InventoryManager.cachedCollectedItems.collectedItems[i + startindex]]));
            }
        }
        // Starts a loader for the pieces just queued; it keeps running for as long as the menu
        // object stays active.
        StartCoroutine(ProcessAvatarRequests(gameObject));

        for(int i = onPage; i< boxesToDisplay; ++i)
        {
            UIUtils.SetUIWidgetRecursively(collectionBoxes[i].collectionBox, false);
        }

        // Integer ceiling of count / boxesToDisplay: 20 items gives 20/8+1 = 3, while 16 items
        // gives 16/8+1 = 3 and is reduced to 2. An empty collection yields 0, which DrawArrows
        // shows as "1/1".
        countPages = (InventoryManager.cachedCollectedItems.collectedItems.Count / boxesToDisplay)+1;
        if(InventoryManager.cachedCollectedItems.collectedItems.Count % boxesToDisplay == 0)
            countPages--;
        DrawArrows();
    }

    /// <summary>
    /// Runs while the menu object is active. It moves queued pieces into requestList, then checks
    /// that list every frame, placing each successful mesh and removing its entry. The asset name
    /// used is the part after the first '-'; with no '-', IndexOf returns -1 and the whole name is
    /// used. Female players request assetNameFemale and the others request assetName.
    /// </summary>
    public IEnumerator ProcessAvatarRequests(GameObject menuGameObject)
    {
        List<KeyValuePair<GameObject, AvatarPieceRequest>> requestList = new List<KeyValuePair<GameObject, AvatarPieceRequest>>();

        while (menuGameObject.activeSelf)
        {
            while (avatarPiecesToLoad.Count > 0)
            {
                KeyValuePair<GameObject, NWRefItemBase> kvp = avatarPiecesToLoad.Dequeue();
                AvatarPieceRequest request;
                if (Globals.Player.Data.isFemale)
                {
                    //request feminine asset
                    request = AvatarSystemManager.Instance.RequestSlotPiece(((NWRefAvatarPartData)kvp.Value).assetNameFemale.Substring(((NWRefAvatarPartData)kvp.Value).assetNameFemale.IndexOf('-') + 1));
                }
                else
                {
                    //request masculine asset
                    request = AvatarSystemManager.Instance.RequestSlotPiece(((NWPurchasableItemBase)kvp.Value).assetName.Substring(((NWPurchasableItemBase)kvp.Value).assetName.IndexOf('-') + 1));
                }
                requestList.Add(new KeyValuePair<GameObject, AvatarPieceRequest>(kvp.Key, request));
            }

            // Requests that end neither pending nor successful stay in the list but do not keep
            // this loop running.
            bool requestsPending = requestList.Count > 0;

            while (requestsPending)
            {
                requestsPending = false;
                
                // iterate backwards since we remove the iterated items inline
                for (int i = requestList.Count - 1; i >= 0; --i)
                {
                    KeyValuePair<GameObject, AvatarPieceRequest> kvp = requestList[i];

                    if (kvp.Value.result == AvatarPieceRequest.Result.ePENDING)
                    {
                        requestsPending = true;
                    }
                    else if (kvp.Value.result == AvatarPieceRequest.Result.eSUCCESS)
                    {
                        GameObject itemObj = kvp.Value.data.InstantiateNonSkinnedMesh();
                        // A null instance ends the whole coroutine, so the remaining requests in
                        // the list are never placed.
                        if (itemObj == null)
                        {
                            yield break;
                        }
                        itemObj.transform.parent   = kvp.Key.transform;
                        // Each mesh starts at its box's background sprite and is then scaled and
                        // shifted per slot from a base offset of z -150. Shoes, for example, get
                        // scale 75 and end at (0, -100, -150) from that point.
                        itemObj.transform.position = itemObj.transform.parent.FindChild("spr_bg_box").position;
                        Vector3 offset = new Vector3(0, 0, -150);
                        switch(kvp.Value.data.slot)
                        {
                            case NWEquipmentSlot.SlotShoes:
                                itemObj.transform.localScale = new Vector3(75,75,75);
                                offset += new Vector3(0, -100, 0);
                                break;
                            case NWEquipmentSlot.SlotLegs:
                                itemObj.transform.localScale = new Vector3(70,70,70);
                                offset += new Vector3(0, -45, 0);
                                break;
                            case NWEquipmentSlot.SlotAccessory:
                                itemObj.transform.localScale = new Vector3(100,100,100);
                                offset += new Vector3(0, 10, 0);
                                break;
                            case NWEquipmentSlot.SlotJacket:
                                itemObj.transform.localScale = new Vector3(150,150,150);
                                offset += new Vector3(0, -20, 0);
                                break;
                            case NWEquipmentSlot.SlotTorso:
                                itemObj.transform.localScale = new Vector3(150,150,150);
                                offset += new Vector3(0, -20, 0);
                                break;
                            case NWEquipmentSlot.SlotHead:
                                itemObj.transform.localScale = new Vector3(150,150,150);
                                offset += new Vector3(0, -40, 0);
                                break;
                            default :
                                itemObj.transform.localScale = new Vector3(150,150,150);
                                offset += new Vector3(0, -10, 0);
                                break;
                        }
                        itemObj.transform.localPosition += offset;
                        // Put on the "UI3D" layer and given a Spin component so the piece turns
                        // inside its box.
                        itemObj.layer = LayerMask.NameToLayer("UI3D");
                        itemObj.AddComponent<Spin>();
                        requestList.Remove(kvp);
                    }
                }
                
                yield return Globals.waitForEndOfFrame;
            }

            // When nothing is pending, the coroutine waits a frame and checks again, so pieces
            // queued by a later draw are still picked up.
            yield return Globals.waitForEndOfFrame;
        }

        yield return null;
    }

    /// <summary>
    /// Stops all coroutines on this menu, including the loader and any slide, then destroys every
    /// renderer under the menu object, not only the spawned meshes, before releasing the streamed
    /// meshes.
    /// </summary>
    void ClearCollectedItems()
    {
        StopAllCoroutines();
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach(Renderer renderer in renderers)
        {
            if (renderer != null)
            {
                Destroy(renderer.gameObject);
            }
        }
        AvatarStreamingLoader.ReleaseMeshes();
    }

    void DrawArrows()
    {
        int startindex   = currentIndex * boxesToDisplay;
        // Items left from this page onward. With 20 items this is 12 on page 1, so the right arrow
        // shows, and 4 on page 2, so it hides.
        int onPage       = (InventoryManager.cachedCollectedItems.collectedItems.Count - startindex);

        UIUtils.SetUIWidgetRecursively(leftArrow, currentIndex>0);

        UIUtils.SetUIWidgetRecursively(rightArrow, onPage>boxesToDisplay);

        if (countPages != 0)
            collectionPageCount.text = (currentIndex+1) + "/" + countPages;
        else
            collectionPageCount.text = "1/1";
    }

    /// <summary>
    /// Sets isLerping before redrawing so paging stays blocked for the whole slide. Each frame
    /// moves 8*deltaTime of the remaining distance toward the origin, and the grid snaps to zero
    /// once it is within 2 units.
    /// </summary>
    IEnumerator SlideInCo()
    {
        isLerping = true;

        DrawCollectedItems();
  
        while ( Mathf.Abs(Vector3.Distance(collectionParent.transform.localPosition, Vector3.zero)) > 2)
        {
            collectionParent.transform.localPosition = Vector3.Lerp(collectionParent.transform.localPosition, Vector3.zero, 8f*Time.deltaTime);
            yield return Globals.waitForEndOfFrame;
        }
        collectionParent.transform.localPosition = Vector3.zero;
        isLerping = false;
    }
}
