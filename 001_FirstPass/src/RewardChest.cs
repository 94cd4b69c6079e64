/*
 * Animates a treasure chest revealing a reward. In the main path the chest slides and grows to a
 * locator, its lid swings open, and the reward model rises toward the back rays while god rays and
 * back rays scale up. The alternate path pushes the chest back along Z and fades its materials
 * around the spinning reward. For avatar parts, RequestAvatarItemCo fills the shared
 * avatarPieceData field; the reveal coroutines wait for it, use its slot to pick a scale, and then
 * clear it. Setting skipLerping snaps the running animations to their targets, and doneLerping is
 * raised when the main-path reveal finishes.
 */
using UnityEngine;
using System.Collections;

using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class RewardChest : MonoBehaviour
{
    GameObject chestBox;
    GameObject chestLid;
    GameObject chestGodRays;
    GameObject chestBackRays;
    /// <summary>
    /// RequestAvatarItemCo writes this field and the reveal coroutines wait on it, read the slot
    /// and then set it back to null. It stays null for boost and loot rewards, and that is what
    /// sends them to the non-avatar scale branches.
    /// </summary>
    AvatarPieceData avatarPieceData;

    /// <summary>
    /// Each animation loop except FadeMatCo reads this after every yielded frame. When it is true
    /// the loop jumps to its target, so the next distance check ends the loop.
    /// </summary>
    public bool skipLerping = false;
    /// <summary>
    /// Only LerpItemOutOfBoxCo sets this. No code in this class sets it back to false.
    /// </summary>
    public bool doneLerping = false;

    /// <summary>
    /// Finds the four chest parts by child name. Both ray effects start on layer 0 and move to the
    /// UI3D layer only when ScaleGodRaysCo or ScaleBackRaysCo starts.
    /// </summary>
    void Awake()
    {
        chestBox = transform.FindChild("Props_TreasureChest_Box").gameObject;
        chestLid = transform.FindChild("Props_TreasureChest_Lid").gameObject;
        chestGodRays = transform.FindChild("Props_TreasureChest_GodRay").gameObject;
        chestBackRays = transform.FindChild("Props_TreasureChest_BackRay_001").gameObject;

        UIUtils.AssignLayerRecursively(chestGodRays.transform, 0);
        UIUtils.AssignLayerRecursively(chestBackRays.transform, 0);
    }

    public IEnumerator ShowRewardCo(NWRefItemBase refItem, Transform rewardBoxLocator, Transform rewardItemLocator, UILabel lblTapToWin, UILocalize localizeReward, UILabel lblReceived)
    {
        // An avatar part starts loading now, so the model can arrive while the chest moves and
        // opens. Boosts need no request because InventoryManager builds their object later.
        switch(refItem.itemType)
        {
            case ItemType.Boost:
                break;
            case ItemType.AvatarPart:
                StartCoroutine(RequestAvatarItemCo(refItem));
                break;
        }

        // This is skipped when the chest already sits exactly on the locator. Each frame closes
        // 5*deltaTime of the remaining gap, about 8% at 60 fps, so the motion eases out. Once
        // within 1 unit, the loop ends and position and the 100x scale are set exactly.
        if(transform.position != rewardBoxLocator.position)
        {
            while(Vector3.Distance(transform.position, rewardBoxLocator.position) > 1.0f)
            {
                transform.position = Vector3.Lerp(transform.position, rewardBoxLocator.position, 5.0f * Time.deltaTime);
                transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(100.0f, 100.0f, 100.0f), 5.0f * Time.deltaTime);
                yield return Globals.waitForEndOfFrame;

                if(skipLerping)
                    transform.position = rewardBoxLocator.position;
            }
            
            transform.position = rewardBoxLocator.position;
            transform.localScale = new Vector3(100.0f, 100.0f, 100.0f);
        }

        // The lid turns about -X at 225 degrees per second until its reported Euler angles are
        // within 5 of (315,180,180).
        while(Vector3.Distance(chestLid.transform.localEulerAngles, new Vector3(315.0f, 180.0f, 180.0f)) > 5.0f)
        {
            chestLid.transform.Rotate(-Vector3.right, 225.0f * Time.deltaTime);
            yield return Globals.waitForEndOfFrame;

            if(skipLerping)
                chestLid.transform.localEulerAngles = new Vector3(315.0f, 180.0f, 180.0f);
        }

        // (225,0,0) and (315,180,180) describe the same rotation, so this removes the few degrees
        // the loop can leave over.
        chestLid.transform.localEulerAngles = new Vector3(225.0f, 0.0f, 0.0f);

        switch(refItem.itemType)
        {
            case ItemType.AvatarPart:
                while(avatarPieceData == null) yield return Globals.waitForEndOfFrame;
                // avatarPieceData is non-null here, because a failed request still stores an empty
                // AvatarPieceData and the wait above ends. A null model stops the reveal with the
                // lid open and doneLerping left unset.
                GameObject itemObj = avatarPieceData.InstantiateNonSkinnedMesh();
                if(itemObj == null)
                    yield break;

                StartCoroutine(LerpItemOutOfBoxCo(itemObj, rewardItemLocator, lblTapToWin, localizeReward, lblReceived, ((NWPurchasableItemBase)refItem).name));
                break;
            case ItemType.Boost:
                // The boost model is built from the item's _id. The item's name becomes the
                // localization key for the reward label.
                GameObject boost = InventoryManager.BoostItems.InstantiateBoostObj(((ReplyBase)refItem)._id);
                StartCoroutine(LerpItemOutOfBoxCo(boost, rewardItemLocator, lblTapToWin, localizeReward, lblReceived, ((NWPurchasableItemBase)refItem).name));
                break;
        }
    }

    public IEnumerator ShowRewardCo(NWLootContainerReward lootReward, Transform rewardBoxLocator, Transform rewardItemLocator, UILabel lblTapToWin = null, UILocalize localizeReward = null, UILabel lblReceived = null)
    {
        GameObject itemObj = null;

        // Item loot hands off to the item overload as a separate coroutine and ends at once, so a
        // caller waiting on this coroutine resumes before that reveal finishes. Coin and gem
        // prefabs load from Resources at unit scale.
        switch(lootReward.lootContainer.type)
        {
            case LootType.Item:
                StartCoroutine(ShowRewardCo(lootReward.lootContainer.item, rewardBoxLocator, rewardItemLocator, lblTapToWin, localizeReward, lblReceived));
                yield break;
            case LootType.Coin:
                Object coinObj = Resources.Load("Art/Props/Props_Coin_Prefab");
                itemObj = (GameObject)Instantiate(coinObj);
                itemObj.transform.localScale = Vector3.one;
                break;
            case LootType.Gem:
                Object gemObj = Resources.Load("Art/Props/NW_Gem_Prefab");
                itemObj = (GameObject)Instantiate(gemObj);
                itemObj.transform.localScale = Vector3.one;
                break;
        }

        // Runs the same slide and lid sequence as the item overload, with the same rates and
        // tolerances.
        if(transform.position != rewardBoxLocator.position)
        {
            while(Vector3.Distance(transform.position, rewardBoxLocator.position) > 1.0f)
            {
                transform.position = Vector3.Lerp(transform.position, rewardBoxLocator.position, 5.0f * Time.deltaTime);
                transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(100.0f, 100.0f, 100.0f), 5.0f * Time.deltaTime); 
                yield return Globals.waitForEndOfFrame;

                if(skipLerping)
                    transform.position = rewardBoxLocator.position;
            }

            transform.position = rewardBoxLocator.position;
            transform.localScale = new Vector3(100.0f, 100.0f, 100.0f);
        }

        while(Vector3.Distance(chestLid.transform.localEulerAngles, new Vector3(315.0f, 180.0f, 180.0f)) > 5.0f)
        {
            chestLid.transform.Rotate(-Vector3.right, 225.0f * Time.deltaTime);
            yield return Globals.waitForEndOfFrame;

            if(skipLerping)
                chestLid.transform.localEulerAngles = new Vector3(315.0f, 180.0f, 180.0f);
        }

        chestLid.transform.localEulerAngles = new Vector3(225.0f, 0.0f, 0.0f);
        // The loot type name, such as Coin, serves as the localization key. Its lowercase form is
        // also matched against "coin" and "gem" later to choose the item's scale.
        StartCoroutine(LerpItemOutOfBoxCo(itemObj, rewardItemLocator, lblTapToWin, localizeReward, lblReceived, lootReward.lootContainer.type.ToString()));
    }

    /// <summary>
    /// Starts the god rays at once. It lays out the labels only when lblTapToWin is given, and then
    /// localizeReward and lblReceived are used as well. The model is then parented to the chest,
    /// scaled, lifted so its base sits at the pivot, and eased toward the back rays.
    /// </summary>
    IEnumerator LerpItemOutOfBoxCo(GameObject itemObj, Transform rewardItemLocator, UILabel lblTapToWin, UILocalize localizeReward, UILabel lblReceived, string itemName)
    {
        StartCoroutine(ScaleGodRaysCo());

        if(lblTapToWin != null)
        {
            localizeReward.key = itemName;
            localizeReward.Localize();
            // The localized text is uppercased on the label itself, so the key's case does not
            // matter.
            localizeReward.GetComponent<UILabel>().text = localizeReward.GetComponent<UILabel>().text.ToUpper();

            float lengthLblReward = UIUtils.CalculateRelativeSize(localizeReward.transform).x * localizeReward.transform.localScale.x;
            float lengthLblReceived = UIUtils.CalculateRelativeSize(lblReceived.transform).x * localizeReward.transform.localScale.x;

            // Both label widths are scaled by localizeReward's scale. Example: widths 40 and 60
            // give a midpoint of (40+60+4)/2 = 52. With the reward label at x 30, the left end is
            // -10, so the labels' parent moves to x -(-10+52) = -42.
            float midpoint = (lengthLblReward + lengthLblReceived + 4.0f) / 2.0f;
            float leftEndPoint = localizeReward.transform.localPosition.x - lengthLblReward;

            lblReceived.transform.parent.localPosition = new Vector3(-(leftEndPoint + midpoint), lblReceived.transform.parent.localPosition.y, lblReceived.transform.parent.localPosition.z);

            // The tap prompt is hidden and both result labels are shown only after the layout is
            // in place.
            UIUtils.SetUIWidgetRecursively(lblTapToWin.gameObject, false);
            UIUtils.SetUIWidgetRecursively(localizeReward.gameObject, true);
            UIUtils.SetUIWidgetRecursively(lblReceived.gameObject, true);
        }

        Vector3 itemPos = itemObj.transform.position;

        itemObj.transform.parent = transform;
        itemObj.transform.localPosition = Vector3.zero;
        UIUtils.AssignLayerRecursively(itemObj.transform, LayerMask.NameToLayer("UI3D"));

        itemObj.AddComponent<Spin>();

        Vector3 toPos = new Vector3(chestBackRays.transform.position.x, chestBackRays.transform.position.y, rewardItemLocator.position.z);

        // Avatar parts are scaled by slot: head, hat and hair at 1, and torso, legs, shoes and any
        // other slot at 2.
        if(avatarPieceData != null)
        {
            Vector3 offset = Vector3.zero;
            switch(avatarPieceData.slot)
            {
                case NWEquipmentSlot.SlotHead:
                    itemObj.transform.localScale = Vector3.one;
                    offset += new Vector3(0, -10, 0);
                    break;
                case NWEquipmentSlot.SlotHat:
                    itemObj.transform.localScale = Vector3.one;
                    break;
                case NWEquipmentSlot.SlotHair:
                    itemObj.transform.localScale = Vector3.one;
                    break;
                case NWEquipmentSlot.SlotTorso:
                    itemObj.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
                    offset += new Vector3(0, -10, 0);
                    break;
                case NWEquipmentSlot.SlotLegs:
                    itemObj.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
                    offset += new Vector3(0, -10, 0);
                    break;
                case NWEquipmentSlot.SlotShoes:
                    itemObj.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
                    offset += new Vector3(0, -10, 0);
                    break;
                default:
                    itemObj.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
                    break;
            }

            if(avatarPieceData.skinned)
            {
                float x = itemPos.x;
                Vector3 localScale = itemObj.transform.localScale;
                itemPos.x = x * localScale.x;
                float y = itemPos.y;
                Vector3 localScale2 = itemObj.transform.localScale;
                itemPos.y = y * localScale2.y;
                float z = itemPos.z;
                Vector3 localScale3 = itemObj.transform.localScale;
                itemPos.z = z * localScale3.z;
            }
            else
            {
                itemPos = Vector3.zero;
            }
        }
        else
        {
            // Rewards without avatar data are scaled by itemName. Names containing "coin" or "gem"
            // in any case get 0.5, label-less rewards get 0.25, and the rest get 0.4.
            if(itemName.ToLower().Contains("coin") || itemName.ToLower().Contains("gem"))
                itemObj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            else if(lblTapToWin == null)
                itemObj.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
            else
                itemObj.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
        }

        yield return Globals.waitForEndOfFrame;

        // offset2 is the gap from the pivot to the centre of the first Renderer found on the model
        // or its children. Shifting by -offset2 and then up by the half height puts the bounds'
        // bottom at the old pivot. Example: centre 3 above the pivot and half height 5 give a net
        // move of +2, so the base rests on the pivot.
        Vector3 offset2 = itemObj.GetComponentInChildren<Renderer>().bounds.center - itemObj.transform.position;
        itemObj.transform.position = itemObj.transform.position - offset2;
        itemObj.transform.position = itemObj.transform.position + new Vector3(0.0f, itemObj.GetComponentInChildren<Renderer>().bounds.extents.y, 0.0f);

        // The target pivot is the back rays' x and y at the locator's depth, minus offset2, so the
        // bounds centre, not the pivot, ends up on the rays.
        toPos = new Vector3(chestBackRays.transform.position.x, chestBackRays.transform.position.y, rewardItemLocator.position.z) - offset2;

        bool backRaysStarted = false;
        while(Vector3.Distance(itemObj.transform.position, toPos) > 1.0f)
        {
            // The target is recomputed every frame, so the item follows the back rays if they move
            // during the flight.
            toPos = new Vector3(chestBackRays.transform.position.x, chestBackRays.transform.position.y, rewardItemLocator.position.z) - offset2;
            // A rate of 2*deltaTime closes about 3% of the gap per frame at 60 fps, which is
            // slower than the chest's own slide.
            itemObj.transform.position = Vector3.Lerp(itemObj.transform.position, toPos, 2.0f * Time.deltaTime);
            yield return Globals.waitForEndOfFrame;

            if(skipLerping)
                itemObj.transform.position = toPos;

            // The back rays start growing once the item is within 20 units. The flag makes sure
            // ScaleBackRaysCo starts only once per flight.
            if(!backRaysStarted && Vector3.Distance(itemObj.transform.position, toPos) < 20.0f)
            {
                StartCoroutine(ScaleBackRaysCo());
                backRaysStarted = true;
            }
        }

        itemObj.transform.position = toPos;

        // Cleared so a later reveal on this chest waits for a new request and does not reuse this
        // part.
        avatarPieceData = null;

        doneLerping = true;
    }

    /// <summary>
    /// Takes the god rays' current scale as full size and restarts from 1/100 of it, so they must
    /// be at full size when this starts. Example: a full scale of 2 starts at 0.02 and eases at
    /// 3*deltaTime until within 0.0001.
    /// </summary>
    IEnumerator ScaleGodRaysCo()
    {
        Vector3 endScaleGodRays = chestGodRays.transform.localScale;
        Vector3 startScaleGodRays = new Vector3(endScaleGodRays.x / 100.0f, endScaleGodRays.y / 100.0f, endScaleGodRays.z / 100.0f);

        chestGodRays.transform.localScale = startScaleGodRays;
        UIUtils.AssignLayerRecursively(chestGodRays.transform, LayerMask.NameToLayer("UI3D"));

        while(Vector3.Distance(chestGodRays.transform.localScale, endScaleGodRays) > 0.0001f)
        {
            chestGodRays.transform.localScale = Vector3.Lerp(chestGodRays.transform.localScale, endScaleGodRays, 3.0f * Time.deltaTime);
            yield return Globals.waitForEndOfFrame;

            if(skipLerping)
                chestGodRays.transform.localScale = endScaleGodRays;
        }

        chestGodRays.transform.localScale = endScaleGodRays;
    }

    /// <summary>
    /// Works like ScaleGodRaysCo at the slower rate of 2*deltaTime. LerpItemOutOfBoxCo starts it
    /// when the item comes within 20 units.
    /// </summary>
    IEnumerator ScaleBackRaysCo()
    {
        Vector3 endScaleBackRays = chestBackRays.transform.localScale;
        Vector3 startScaleBackRays = new Vector3(endScaleBackRays.x / 100.0f, endScaleBackRays.y / 100.0f, endScaleBackRays.z / 100.0f);

        chestBackRays.transform.localScale = startScaleBackRays;
        UIUtils.AssignLayerRecursively(chestBackRays.transform, LayerMask.NameToLayer("UI3D"));

        while(Vector3.Distance(chestBackRays.transform.localScale, endScaleBackRays) > 0.0001f)
        {
            chestBackRays.transform.localScale = Vector3.Lerp(chestBackRays.transform.localScale, endScaleBackRays, 2.0f * Time.deltaTime);
            yield return Globals.waitForEndOfFrame;

            if(skipLerping)
                chestBackRays.transform.localScale = endScaleBackRays;
        }

        chestBackRays.transform.localScale = endScaleBackRays;
    }

    public IEnumerator ShowAlternateRewardCo(NWRefItemBase refItem)
    {
        switch(refItem.itemType)
        {
            case ItemType.Boost:
                break;
            case ItemType.AvatarPart:
                StartCoroutine(RequestAvatarItemCo(refItem));
                break;
        }

        // Instead of moving to a locator, the chest moves 150 units along +Z from where it stands
        // and snaps once within 1 unit. No lid animation runs on this path.
        Vector3 to = transform.position + new Vector3(0.0f, 0.0f, 150.0f);
        while(Vector3.Distance(transform.position, to) > 1.0f)
        {
            transform.position = Vector3.Lerp(transform.position, to, 5.0f * Time.deltaTime);
            yield return Globals.waitForEndOfFrame;
            
            if(skipLerping)
                transform.position = to; 
        }
        transform.position = to;

        switch(refItem.itemType)
        {
            case ItemType.AvatarPart:
                while(avatarPieceData == null) yield return Globals.waitForEndOfFrame;
                // A failed request stores an empty AvatarPieceData, so this wait ends either way.
                // A null model ends the reveal before any fade starts.
                GameObject itemObj = avatarPieceData.InstantiateNonSkinnedMesh();
                if(itemObj == null)
                    yield break;

                StartCoroutine(FadeBoxShowItem(itemObj));
                break;

            case ItemType.Boost:
                GameObject boost = InventoryManager.BoostItems.InstantiateBoostObj(((ReplyBase)refItem)._id);
                StartCoroutine(FadeBoxShowItem(boost));
                break;
        }
    }

    public IEnumerator ShowAlternateRewardCo(NWLootContainerReward lootReward)
    {
        GameObject itemObj = null;

        // Item loot hands off to the item overload. Coin and gem prefabs load at unit scale, and
        // FadeBoxShowItem later sets them to 0.3.
        switch(lootReward.lootContainer.type)
        {
            case LootType.Item:
                StartCoroutine(ShowAlternateRewardCo(lootReward.lootContainer.item));
                yield break;
            case LootType.Coin:
                Object coinObj = Resources.Load("Art/Props/Props_Coin_Prefab");
                itemObj = (GameObject)Instantiate(coinObj);
                itemObj.transform.localScale = Vector3.one;
                break;
            case LootType.Gem:
                Object gemObj = Resources.Load("Art/Props/NW_Gem_Prefab");
                itemObj = (GameObject)Instantiate(gemObj);
                itemObj.transform.localScale = Vector3.one;
                break;
        }

        Vector3 to = transform.position + new Vector3(0.0f, 0.0f, 150.0f);
        while(Vector3.Distance(transform.position, to) > 1.0f)
        {
            transform.position = Vector3.Lerp(transform.position, to, 5.0f * Time.deltaTime);
            yield return Globals.waitForEndOfFrame;

            if(skipLerping)
                transform.position = to; 
        }
        transform.position = to;

        StartCoroutine(FadeBoxShowItem(itemObj));
    }

    /// <summary>
    /// Parents the reward at the chest's pivot and scales it by slot: 0.75 for head and hat, 1.25
    /// for hair, 1 for torso and legs, 1.5 for shoes, 2 for other slots, and 0.3 without avatar
    /// data. After one frame it places the model and starts fading the box and lid. Unlike
    /// LerpItemOutOfBoxCo, it never sets doneLerping.
    /// </summary>
    IEnumerator FadeBoxShowItem(GameObject itemObj)
    {
        itemObj.transform.parent = transform;
        itemObj.transform.localPosition = Vector3.zero;
        UIUtils.AssignLayerRecursively(itemObj.transform, LayerMask.NameToLayer("UI3D"));

        itemObj.AddComponent<Spin>();

        if(avatarPieceData != null)
        {
            switch(avatarPieceData.slot)
            {
                case NWEquipmentSlot.SlotHead:
                    itemObj.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                    break;
                case NWEquipmentSlot.SlotHat:
                    itemObj.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                    break;
                case NWEquipmentSlot.SlotHair:
                    itemObj.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
                    break;
                case NWEquipmentSlot.SlotTorso:
                    itemObj.transform.localScale = Vector3.one;
                    break;
                case NWEquipmentSlot.SlotLegs:
                    itemObj.transform.localScale = Vector3.one;
                    break;
                case NWEquipmentSlot.SlotShoes:
                    itemObj.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    break;
                default:
                    itemObj.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
                    break;
            }
        }
        else
        {
            itemObj.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        }

        yield return Globals.waitForEndOfFrame;

        itemObj.transform.position = itemObj.GetComponentInChildren<Renderer>().bounds.center - itemObj.transform.position;
        // Reading renderer.material gives each renderer its own material instance, so the fade
        // does not change other objects that share the asset.
        StartCoroutine(FadeMatCo(chestBox.renderer.material));
        StartCoroutine(FadeMatCo(chestLid.renderer.material));

        avatarPieceData = null;
    }

    /// <summary>
    /// Each frame multiplies the _Color alpha by (1 - 5*deltaTime). At 60 fps an alpha of 1 is
    /// about 0.92 after one frame and below 0.01 after about 53 frames. skipLerping does not
    /// shorten this fade.
    /// </summary>
    IEnumerator FadeMatCo(Material mat)
    {
        Color col = mat.GetColor("_Color");
        while(col.a > 0)
        {
            col.a = Mathf.Lerp(col.a, 0.0f, 5.0f * Time.deltaTime);
            mat.SetColor("_Color", col);
            yield return Globals.waitForEndOfFrame;
        }
    }

    /// <summary>
    /// Requests the piece named by the text after the first '-' in the asset name, so "a-b" gives
    /// "b", and a name with no '-' is used whole because IndexOf returns -1. Female players use
    /// assetNameFemale from the avatar-parts table found by _id. It polls each frame while the
    /// request is pending. Success stores the data, and any other result stores an empty
    /// AvatarPieceData so the waiting reveals can continue.
    /// </summary>
    IEnumerator RequestAvatarItemCo(NWRefItemBase refItem)
    {
        AvatarPieceRequest request;
        if(Globals.Player.Data.isFemale)
        {
            NWRefAvatarPartData avatarPartData = InventoryManager.Inventory.avatarPartsRef[((ReplyBase)refItem)._id];
            request = AvatarSystemManager.Instance.RequestSlotPiece(avatarPartData.assetNameFemale.Substring(avatarPartData.assetNameFemale.IndexOf('-') + 1));
        }
        else
        {
            request = AvatarSystemManager.Instance.RequestSlotPiece(((NWPurchasableItemBase)refItem).assetName.Substring(((NWPurchasableItemBase)refItem).assetName.IndexOf('-') + 1));
        }

        bool requestPending = true;
        while(requestPending)
        {
            requestPending = false;

            switch(request.result)
            {
                case AvatarPieceRequest.Result.ePENDING:
                    requestPending = true;
                    break;
                case AvatarPieceRequest.Result.eSUCCESS:
                    avatarPieceData = request.data;
                    break;
                default:
                    avatarPieceData = new AvatarPieceData();
                    break;
            }

            yield return Globals.waitForEndOfFrame;
        }
    }
}
