/*
 * A menu cell that shows one entry: an avatar part with rarity stars and an asynchronously loaded
 * 3D model, a set of parts that cycles through its models, a boost with a medal and a bottle
 * model, a gender or skin-color icon, or an empty slot. Each fill method toggles the cached
 * widgets and stores the data that the getters return. Update polls the pending avatar load each
 * frame, then either places a single piece or starts PositionSetPieceCo to shrink the old model
 * and grow the new one. CycleSetRefItemsCo, Update and PositionSetPieceCo hand control to each
 * other through the flags switchSetItemStats, waitForSetRescaling, cycling and stopCycling. Fill
 * coroutines wait while a cycle runs, so Purge or DeactivateCo must stop the cycle first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class ItemMenuBox : MonoBehaviour
{
    /// <summary>
    /// Number of star widgets looked up in Awake. FillStars shows stars 0 through rarity, so a
    /// rarity above 5 indexes past the array and throws.
    /// </summary>
    const int STAR_COUNT = 6;
    /// <summary>
    /// Lerp factor per second. It is multiplied by Time.deltaTime, so at 60 fps each frame closes
    /// about 10/60 ≈ 0.167 of the remaining scale gap.
    /// </summary>
    const float SET_TIME_RESIZE = 10.0f;
    /// <summary>
    /// Seconds a set piece stays at full size before PositionSetPieceCo starts shrinking it.
    /// </summary>
    const float SET_TIME_SWAP = 1.0f;
    private readonly Color FRAME_RED = Color.red;
    private readonly Color FRAME_GOLD = new Color(1, 0.65f, 0, 1);

    /// <summary>
    /// Local scales for the 2D sprite icons. The bottle values below are applied to each boost
    /// model.
    /// </summary>
    private readonly Vector3 SKIN_COLOR_SIZE = new Vector3(74, 74, 1);
    private readonly Vector3 MALE_ICON_SIZE = new Vector3(82, 84, 1);
    private readonly Vector3 FEMALE_ICON_SIZE = new Vector3(69, 91, 1);
    private readonly Vector3 BOTTLE_SIZE = new Vector3(20, 20, 20);
    private readonly Vector3 BOTTLE_POSITION = new Vector3(0, 0, -15);

    /// <summary>
    /// Per-slot scale and position for avatar models. In each pair the z position is the negative
    /// of the scale, for example -55 for the torso at 55. PositionSetPieceCo keeps the same rule by
    /// offsetting z by the current z scale.
    /// </summary>
    private readonly Vector3 AVATAR_TORSO_SCALE = new Vector3(55, 55, 55);
    private readonly Vector3 AVATAR_TORSO_POSITION = new Vector3(0, -75, -55);

    private readonly Vector3 AVATAR_LEGS_SCALE = new Vector3(60, 60, 60);
    private readonly Vector3 AVATAR_LEGS_POSITION = new Vector3(0, -35, -60);

    private readonly Vector3 AVATAR_SHOES_SCALE = new Vector3(125, 125, 125);
    private readonly Vector3 AVATAR_SHOES_POSITION = new Vector3(0, -5, -125);

    private readonly Vector3 AVATAR_HAIR_SCALE = new Vector3(175, 175, 175);
    private readonly Vector3 AVATAR_HAIR_POSITION = new Vector3(0, -40, -175);

    private readonly Vector3 AVATAR_HEAD_SCALE = new Vector3(200, 200, 200);
    private readonly Vector3 AVATAR_HEAD_POSITION = new Vector3(0, -30, -200);

    private readonly Vector3 AVATAR_ACCESSORY_SCALE = new Vector3(50, 50, 50);
    private readonly Vector3 AVATAR_ACCESSORY_POSITION = new Vector3(0, 10, -50);

    private readonly Vector3 AVATAR_HAT_SCALE = new Vector3(125, 125, 125);
    private readonly Vector3 AVATAR_HAT_POSITION = new Vector3(0, -25, -125);


    #region frame UI Sprites
    private const string SPRITE_SKIN = "NW_img_white_circle";
    private const string SPRITE_MALE = "NW_img_male";
    private const string SPRITE_FEMALE = "NW_img_female";
    #endregion

    /// <summary>
    /// Medal sprites chosen by boost rarity in FillItemBox(NWRefBoostData).
    /// </summary>
    public const string SPRITE_BRONZE = "NW_img_medal_bronze";
    public const string SPRITE_SILVER = "NW_img_medal_silver";
    public const string SPRITE_GOLD = "NW_img_medal_gold";

    /// <summary>
    /// Filled in Awake from the children spr_star_0 through spr_star_5.
    /// </summary>
    private GameObject[] rarityStars = new GameObject[STAR_COUNT];

    private UILabel itemName;
    private UILabel itemLevel;
    private GameObject levelParent;
    private GameObject boostMedalParent;
    private UISprite boostMedal;
    private GameObject starParent;
    private UILabel boostCount;
    private GameObject notificationIcon;
    private UILabel notificationNumLbl;
    private GameObject equippedItemBox;
    private GameObject normalItemBox;
    private UISlicedSprite selectedFrame;
    private UISprite textureSprite;
    private GameObject loadingIcon;

    /// <summary>
    /// The 3D model currently shown as a child of this box. During a set swap, modelSwitchTo holds
    /// the incoming piece until it replaces this one.
    /// </summary>
    private GameObject modelObject;
    private GameObject modelSwitchTo;
    /// <summary>
    /// The pending asset load that Update polls. It is set back to null once its result is handled,
    /// and CycleSetRefItemsCo waits for that before moving to the next part.
    /// </summary>
    private AvatarPieceRequest avatarRequest;

    private EventButton eventButton;
    private bool isItemEquipped;
    private GameObject timerIcon;

    private bool selectedGender;
    /// <summary>
    /// The getters read these with "as", so asking for the wrong kind returns null. invItem is
    /// written only by the inventory overloads of FillItemBox, so after a reference-only fill it
    /// still holds whatever was stored last.
    /// </summary>
    private NWRefItemBase refItem;
    private NWInvItemBase invItem;
    private NWRefAvatarColor refColor;
    private List<NWRefAvatarPartData> refSet;
    /// <summary>
    /// Set-cycle handshake flags. displayingSet routes a finished load to PositionSetPieceCo.
    /// waitForSetRescaling pauses polling in Update while a swap animates. switchSetItemStats tells
    /// the cycle that a piece appeared or failed. cycling is true while the cycle coroutine runs.
    /// stopCycling asks that coroutine to end.
    /// </summary>
    private bool displayingSet;
    private bool waitForSetRescaling;
    private bool switchSetItemStats;
    private bool cycling;
    private bool stopCycling;

    private int routinesrunning;

    /// <summary>
    /// Caches every child widget by its path under this object. The other methods assume each
    /// lookup succeeded, so renaming a child in the hierarchy breaks them.
    /// </summary>
    public void Awake()
    {
        itemName = transform.FindChild("btn_item/lbl_item_name").GetComponent<UILabel>();
        levelParent = transform.FindChild("btn_item/lvl_parent").gameObject;
        itemLevel = levelParent.transform.FindChild("lbl_Lv_num").GetComponent<UILabel>();

        boostMedalParent = transform.FindChild("btn_item/medals_for_boosts").gameObject;
        boostMedal = boostMedalParent.transform.FindChild("spr_img_medal").GetComponent<UISprite>();

        starParent = transform.FindChild("btn_item/rarity_stars_for_avatarparts").gameObject;
        for (int i = 0; i < STAR_COUNT; i++)
        {
            rarityStars[i] = starParent.transform.FindChild("spr_star_" + i).gameObject;
        }

        boostCount = transform.FindChild("btn_item/lbl_boost_count").GetComponent<UILabel>();
        notificationIcon = transform.FindChild("btn_item/notification_num").gameObject;
        notificationNumLbl = notificationIcon.transform.FindChild("lb_number").GetComponent<UILabel>();
        equippedItemBox = transform.FindChild("btn_item/box_equipped").gameObject;
        normalItemBox = transform.FindChild("btn_item/box_normal").gameObject;
        selectedFrame = transform.FindChild("btn_item/selected_frame").GetComponent<UISlicedSprite>();
        textureSprite = transform.FindChild("btn_item/spr_textureSprite").GetComponent<UISprite>();
        loadingIcon = transform.FindChild("btn_item/NW_UI_LOADING_ICON").gameObject;
        modelObject = null;

        eventButton = gameObject.GetComponent<EventButton>();
        refSet = new List<NWRefAvatarPartData>();
        timerIcon = transform.FindChild("btn_item/timer_icon").gameObject;
    }

    /// <summary>
    /// Resets the box for reuse. The pending request gets its stop field set and is dropped, so
    /// Update no longer polls it. A running cycle is only asked to stop: it clears cycling and
    /// stopCycling itself when it exits, so until then any new fill coroutine keeps waiting.
    /// </summary>
    public void Purge()
    {
        RemoveModel();
        if (avatarRequest != null)
        {
            avatarRequest.stop = true;
            avatarRequest = null;
        }
        UIUtils.SetUIWidgetRecursively(loadingIcon, false);
        UIUtils.SetUIWidgetRecursively(selectedFrame.gameObject, false);
        itemName.text = "\n";
        eventButton.menuToCall = MenuManager.Instance.GetCurrentMenu();
        displayingSet = false;
        waitForSetRescaling = false;
        switchSetItemStats = false;
        if (cycling)
        {
            stopCycling = true;
        }
    }

    public void FillItemBox(NWAvatarPartsData avatarPart)
    {
        NWRefAvatarPartData avatar = InventoryManager.Inventory.avatarPartsRef[avatarPart.refID];

        invItem = avatarPart;

        // When no cycle is running, the coroutine runs straight through in this call. Once
        // FillItemBoxCo is done, the lines after it override its default level "1" and its
        // equipped and locked state.
        StartCoroutine(FillInvAvatarPartCo(avatar, avatarPart));
    }

    /// <summary>
    /// Steps FillItemBoxCo's enumerator by hand and passes on each value it yields, so the
    /// inventory-specific lines below run only after FillItemBoxCo has fully finished.
    /// </summary>
    private IEnumerator FillInvAvatarPartCo(NWRefAvatarPartData avatar, NWAvatarPartsData avatarPart)
    {
        IEnumerator fill = FillItemBoxCo(avatar);
        while (fill.MoveNext())
        {
            yield return fill.Current;
        }

        itemLevel.text = avatarPart.levelOrCount.ToString();
        SetEquippedBox(InventoryManager.AvatarParts.IsAvatarPartEquipped(avatarPart));
        // The item counts as locked while its lock date is at or after the current server time.
        // SetLockedItem then shows the timer icon and disables the collider.
        SetLockedItem(avatarPart.lockTillDate >= Globals.ServerTime.Now());
    }

    public IEnumerator FillItemBoxCo(NWRefAvatarPartData avatarPart)
    {
        // Waits for any set cycle on this box to end, so the cycle cannot overwrite the name,
        // stars or model set below.
        while (cycling)
        {
            yield return Globals.waitForEndOfFrame;
        }

        refItem = avatarPart;
        
        UIUtils.SetUIWidgetRecursively(boostMedalParent, false);
        UIUtils.SetUIWidgetRecursively(notificationIcon, false);
        UIUtils.SetUIWidgetRecursively(boostCount.gameObject, false);
        UIUtils.SetUIWidgetRecursively(textureSprite.gameObject, false);
        UIUtils.SetUIWidgetRecursively(starParent, true);
        UIUtils.SetUIWidgetRecursively(levelParent, true);

        itemName.text = Localization.instance.Localize(avatarPart.name);
        itemLevel.text = "1";
        FillStars(avatarPart.rarity);

        // Only hair and head are checked against the player's equipped items here, with the slot's
        // enum value as the index. Other slots show as unequipped unless a caller such as
        // FillInvAvatarPartCo sets the state afterwards.
        if (avatarPart.slot == NWEquipmentSlot.SlotHair || avatarPart.slot == NWEquipmentSlot.SlotHead)
        {
            SetEquippedBox(Globals.Player.Data.equippedAvatarItems[(int)avatarPart.slot] == avatarPart._id);
        }
        else
        {
            SetEquippedBox(false);
        }


        // The asset name is chosen by the player's gender, and only the part after its first '-'
        // is requested. For example, "x-hat01" requests "hat01". With no '-', IndexOf gives -1,
        // the start becomes 0, and the whole name is used.
        if (Globals.Player.Data.isFemale)
        {
            avatarRequest = AvatarSystemManager.Instance.RequestSlotPiece(avatarPart.assetNameFemale.Substring(avatarPart.assetNameFemale.IndexOf('-') + 1));
        }
        else
        {
            avatarRequest = AvatarSystemManager.Instance.RequestSlotPiece(avatarPart.assetName.Substring(avatarPart.assetName.IndexOf('-') + 1));

        }
        // The loading icon stays visible until PositionAvatarPiece hides it when the model
        // arrives.
        UIUtils.SetUIWidgetRecursively(loadingIcon, true);
        SetLockedItem(false);
    }

    /// <summary>
    /// Needs at least one part, because avatarParts[0] is read directly. It starts the cycle and
    /// returns at once without waiting for any model.
    /// </summary>
    public IEnumerator FillItemBoxSetCo(List<NWRefAvatarPartData> avatarParts)
    {
        while (cycling)
        {
            yield return Globals.waitForEndOfFrame;
        }

        displayingSet = true;
        refSet = avatarParts;
        refItem = avatarParts[0];
        
        UIUtils.SetUIWidgetRecursively(boostMedalParent, false);
        UIUtils.SetUIWidgetRecursively(notificationIcon, false);
        UIUtils.SetUIWidgetRecursively(boostCount.gameObject, false);
        UIUtils.SetUIWidgetRecursively(textureSprite.gameObject, false);
        UIUtils.SetUIWidgetRecursively(starParent, true);
        UIUtils.SetUIWidgetRecursively(levelParent, true);
        UIUtils.SetUIWidgetRecursively(loadingIcon, true);

        SetEquippedBox(false);
        StartCoroutine(CycleSetRefItemsCo());
    }

    private IEnumerator CycleSetRefItemsCo()
    {
        cycling = true;
        itemLevel.text = "1";
        // The set name and the level "1" are written once and stay for the whole cycle. The stars
        // are refreshed for each piece.
        var avatarPart = refSet[0];
        itemName.text = Localization.instance.Localize(avatarPart.setName);
        FillStars(avatarPart.rarity);

        // refSet[0] is already being shown, so the next piece is index 1, or 0 for a set of one
        // part. The index wraps around, so with 3 parts the order is 0, 1, 2, 0, 1 and so on.
        int i = 1 % refSet.Count;
        // Each pass requests the current part's model and waits for switchSetItemStats. That flag
        // is raised by PositionSetPieceCo when the new model starts to grow, or by Update on a
        // failed load or a stop request. The pass then refreshes the stars, waits until
        // avatarRequest is cleared after the grow finishes, waits one more frame, and advances to
        // the next part.
        while (!stopCycling)
        {
            if (Globals.Player.Data.isFemale)
            {
                avatarRequest = AvatarSystemManager.Instance.RequestSlotPiece(avatarPart.assetNameFemale.Substring(avatarPart.assetNameFemale.IndexOf('-') + 1));
            }
            else
            {
                avatarRequest = AvatarSystemManager.Instance.RequestSlotPiece(avatarPart.assetName.Substring(avatarPart.assetName.IndexOf('-') + 1));
            }

            while (!switchSetItemStats)
            {
                if (stopCycling)
                {
                    break;
                }

                yield return Globals.waitForEndOfFrame;
            }
            // Stars change only after the signal, so they switch together with the visible model
            // rather than when the load is requested.
            FillStars(avatarPart.rarity);
            switchSetItemStats = false;

            while (avatarRequest != null)
            {
                if (stopCycling)
                {
                    break;
                }

                yield return Globals.waitForEndOfFrame;
            }

            yield return Globals.waitForEndOfFrame;
            avatarPart = refSet[i];
            i++;
            if (i >= refSet.Count)
            {
                i = 0;
            }
        }

        // After a stop, this waits for any running PositionSetPieceCo to exit before clearing the
        // flags, so that coroutine is never left animating after the cycle ends.
        while (waitForSetRescaling)
        {
            yield return Globals.waitForEndOfFrame;
        }
        foreach (var star in rarityStars)
        {
            UIUtils.SetUIWidgetRecursively(star, false);
        }
        // Clearing both flags releases fill coroutines waiting on cycling and lets a later Purge
        // or DeactivateCo start a new stop request.
        cycling = false;
        stopCycling = false;

        routinesrunning--;
    }

    public void FillItemBox(NWBoostData boost)
    {
        invItem = boost;
        NWRefBoostData refBoost = InventoryManager.Inventory.boostsRef[boost.refID];
        // The count is set after the reference fill, because that fill hides the count label.
        FillItemBox(refBoost);
        SetItemCount(boost.levelOrCount);
    }

    public void FillItemBox(NWRefBoostData boost)
    {
        refItem = boost;
        UIUtils.SetUIWidgetRecursively(starParent, false);
        UIUtils.SetUIWidgetRecursively(levelParent, false);
        UIUtils.SetUIWidgetRecursively(notificationIcon, false);
        UIUtils.SetUIWidgetRecursively(boostCount.gameObject, false);
        UIUtils.SetUIWidgetRecursively(textureSprite.gameObject, false);
        itemName.text = Localization.instance.Localize(boost.name);
        UIUtils.SetUIWidgetRecursively(boostMedalParent, true);
        // Rarity maps to a medal: 0 or 1 gives bronze, 2 or 3 gives silver, and 4 or more gives
        // gold. For example, rarity 3 shows the silver medal.
        if (boost.rarity < 2)
        {
            boostMedal.spriteName = SPRITE_BRONZE;
        }
        else if (boost.rarity < 4)
        {
            boostMedal.spriteName = SPRITE_SILVER;
        }
        else
        {
            boostMedal.spriteName = SPRITE_GOLD;
        }
        SetEquippedBox(false);
        // The bottle is made a child of this box, so RemoveModel finds its renderer and destroys
        // it with the other models.
        modelObject = InventoryManager.BoostItems.InstantiateBoostObj(boost._id);
        modelObject.transform.parent = transform;
        modelObject.transform.localScale = BOTTLE_SIZE;
        modelObject.transform.localPosition = BOTTLE_POSITION;
        modelObject.AddComponent<Spin>();
        UIUtils.AssignLayerRecursively(modelObject.transform, LayerMask.NameToLayer("UI3D"));
        SetLockedItem(false);
    }

    public void SetItemCount(int count)
    {
        UIUtils.SetUIWidgetRecursively(boostCount.gameObject, true);
        // "N0" formats with the current culture's group separators and no decimals, so 12345
        // becomes "x12,345" under a culture that groups with commas.
        boostCount.text = "x" + count.ToString("N0");
    }

    public void SetSelectionCount(int selection)
    {
        UIUtils.SetUIWidgetRecursively(notificationIcon, true);
        notificationNumLbl.text = selection.ToString();
    }

    /// <summary>
    /// Uses the same texture sprite as FillSkinBox. The color is reset to white because a skin fill
    /// may have tinted it.
    /// </summary>
    public void FillGenderBox(bool isFemale)
    {
        selectedGender = isFemale;
        UIUtils.SetUIWidgetRecursively(starParent, false);
        UIUtils.SetUIWidgetRecursively(boostMedalParent, false);
        UIUtils.SetUIWidgetRecursively(levelParent, false);
        UIUtils.SetUIWidgetRecursively(notificationIcon, false);
        UIUtils.SetUIWidgetRecursively(textureSprite.gameObject, true);
        if (isFemale)
        {
            textureSprite.spriteName = SPRITE_FEMALE;
            textureSprite.transform.localScale = FEMALE_ICON_SIZE;
            itemName.text = Localization.instance.Localize("ID_FEMALE");
        }
        else
        {
            textureSprite.spriteName = SPRITE_MALE;
            textureSprite.transform.localScale = MALE_ICON_SIZE;
            itemName.text = Localization.instance.Localize("ID_MALE");
        }
        textureSprite.color = Color.white;
        // The equipped frame shows when this box's gender matches the player's current gender.
        SetEquippedBox(isFemale == Globals.Player.Data.isFemale);
        SetLockedItem(false);
    }

    public void FillSkinBox(NWRefAvatarColor skinColor)
    {
        refColor = skinColor;
        UIUtils.SetUIWidgetRecursively(starParent, false);
        UIUtils.SetUIWidgetRecursively(boostMedalParent, false);
        UIUtils.SetUIWidgetRecursively(levelParent, false);
        UIUtils.SetUIWidgetRecursively(notificationIcon, false);
        UIUtils.SetUIWidgetRecursively(textureSprite.gameObject, true);
        textureSprite.spriteName = SPRITE_SKIN;
        textureSprite.color = InventoryManager.AvatarParts.GetAvatarColor(skinColor._id); 
        textureSprite.transform.localScale = SKIN_COLOR_SIZE;
        itemName.text = Localization.instance.Localize(skinColor.colorName);
        // The swatch shows as equipped when its id matches the player's current skin color id.
        SetEquippedBox(Globals.Player.Data.skinColor == skinColor._id);
        SetLockedItem(false);
    }

    private void AddModel(string assetName)
    {
        RemoveModel();
    }

    /// <summary>
    /// Destroys every renderer object under this box. A renderer directly under the box is
    /// destroyed itself, while a deeper one has its parent destroyed, so a model whose mesh sits
    /// one level down goes as a whole. Both references are then nulled, which makes the loops in
    /// PositionSetPieceCo stop.
    /// </summary>
    public void RemoveModel()
    {
        var renderers = transform.GetComponentsInChildren<Renderer>();
        foreach (Renderer child in renderers)
        {
            if (child.transform.parent == transform)
            {
                Destroy(child.gameObject);
            }
            else
            {
                Destroy(child.transform.parent.gameObject);
            }
        }
        modelObject = null;
        modelSwitchTo = null;
    }

    /// <summary>
    /// Shows stars 0 through starCount and hides the rest, so rarity r shows r+1 stars. For
    /// example, 2 shows three stars and hides stars 3 to 5, and -1 hides them all.
    /// </summary>
    private void FillStars(int starCount)
    {
        for (int i = 0; i <= starCount; i++)
        {
            UIUtils.SetUIWidgetRecursively(rarityStars[i], true);
        }

        for (int i = starCount + 1; i < STAR_COUNT; i++)
        {
            UIUtils.SetUIWidgetRecursively(rarityStars[i], false);
        }
    }

    /// <summary>
    /// The normal and equipped frames are kept mutually exclusive.
    /// </summary>
    public void SetEquippedBox(bool isEquipped)
    {
        isItemEquipped = isEquipped;
        UIUtils.SetUIWidgetRecursively(normalItemBox, !isEquipped);
        UIUtils.SetUIWidgetRecursively(equippedItemBox, isEquipped);
    }

    /// <summary>
    /// Purges, hides the whole hierarchy, then re-enables only the normal frame and a blank name
    /// label. The order matters because the hide would otherwise undo those two.
    /// </summary>
    public void SetEmptyBox()
    {
        Purge();
        UIUtils.SetUIWidgetRecursively(gameObject, false);
        SetEquippedBox(false);
        UIUtils.SetUIWidgetRecursively(itemName.gameObject, true);
        itemName.text = string.Empty;
    }

    private void SetLockedItem(bool lockItem)
    {
        UIUtils.SetUIWidgetRecursively(timerIcon, lockItem);
        // Disabling the collider takes the box out of raycasts, so a locked item cannot be picked.
        if (gameObject.collider != null)
        {
            gameObject.collider.enabled = !lockItem;
        }
    }

    void Update()
    {
        // Polling pauses while a set swap animates. Otherwise the same successful request would
        // start a second PositionSetPieceCo on the next frame, since the request stays set until
        // that coroutine finishes.
        if (avatarRequest != null && !waitForSetRescaling)
        {
            switch (avatarRequest.result)
            {
                case AvatarPieceRequest.Result.ePENDING:
                    return;
                case AvatarPieceRequest.Result.eSUCCESS:
                    if (displayingSet)
                    {
                        if (!stopCycling)
                        {
                            StartCoroutine(PositionSetPieceCo(avatarRequest));
                        }
                        else
                        {
                            avatarRequest = null;
                            switchSetItemStats = true;
                            break;
                        }
                    }
                    else
                    {
                        PositionAvatarPiece(avatarRequest);
                    }
                    break;
                // On any failure the request is dropped and the cycle is signalled, so a set moves
                // on to its next part without a model.
                case AvatarPieceRequest.Result.eFILE_UNAVAILABLE:
                case AvatarPieceRequest.Result.eFAILURE:
                case AvatarPieceRequest.Result.eCANCELLED:
                    avatarRequest = null;
                    switchSetItemStats = true;
                    break;
            }
        }
    }

    private void PositionAvatarPiece(AvatarPieceRequest requestPart)
    {
        // The loaded piece is parented under this box and given its slot's scale and position. A
        // slot not listed keeps the instantiated transform.
        modelObject = requestPart.data.InstantiateNonSkinnedMesh();
        modelObject.transform.parent = transform;
        switch (requestPart.data.slot)
        {
            case NWEquipmentSlot.SlotAccessory:
                modelObject.transform.localScale = AVATAR_ACCESSORY_SCALE;
                modelObject.transform.localPosition = AVATAR_ACCESSORY_POSITION;
                break;
            case NWEquipmentSlot.SlotHair:
                modelObject.transform.localScale = AVATAR_HAIR_SCALE;
                modelObject.transform.localPosition = AVATAR_HAIR_POSITION;
                break;
            case NWEquipmentSlot.SlotHat:
                modelObject.transform.localScale = AVATAR_HAT_SCALE;
                modelObject.transform.localPosition = AVATAR_HAT_POSITION;
                break;
            case NWEquipmentSlot.SlotHead:
                modelObject.transform.localScale = AVATAR_HEAD_SCALE;
                modelObject.transform.localPosition = AVATAR_HEAD_POSITION;
                break;
            case NWEquipmentSlot.SlotLegs:
                modelObject.transform.localScale = AVATAR_LEGS_SCALE;
                modelObject.transform.localPosition = AVATAR_LEGS_POSITION;
                break;
            case NWEquipmentSlot.SlotShoes:
                modelObject.transform.localScale = AVATAR_SHOES_SCALE;
                modelObject.transform.localPosition = AVATAR_SHOES_POSITION;
                break;
            case NWEquipmentSlot.SlotTorso:
                modelObject.transform.localScale = AVATAR_TORSO_SCALE;
                modelObject.transform.localPosition = AVATAR_TORSO_POSITION;
                break;
        }
        modelObject.AddComponent<Spin>();
        UIUtils.AssignLayerRecursively(modelObject.transform, LayerMask.NameToLayer("UI3D"));
        // Clearing the request stops Update from handling the same result again on the next frame.
        avatarRequest = null;
        UIUtils.SetUIWidgetRecursively(loadingIcon, false);
    }

    private IEnumerator PositionSetPieceCo(AvatarPieceRequest requestPart)
    {
        // Set at once, before the first yield, so Update stops polling in the same frame this
        // coroutine starts.
        waitForSetRescaling = true;
        Transform button = transform.FindChild("btn_item");
        if (modelObject != null)
        {
            // The outgoing piece is held for SET_TIME_SWAP seconds and then shrunk. Each frame the
            // model is re-placed so its bounds center sits on btn_item, moved along z by minus its
            // current z scale.
            yield return new WaitForSeconds(SET_TIME_SWAP);
            if (stopCycling || modelObject == null)
            {
                waitForSetRescaling = false;
                yield break;
            }
            // The shrink stops when the scale is within 1 of unit scale, or has dropped below it.
            // Lerping toward zero would otherwise never quite end.
            while (modelObject != null && Vector3.Distance(modelObject.transform.localScale, Vector3.one) > 1
                && modelObject.transform.localScale.sqrMagnitude > Vector3.one.sqrMagnitude)
            {
                if (stopCycling)
                {
                    waitForSetRescaling = false;
                    yield break;
                }
                modelObject.transform.localScale = Vector3.Lerp(modelObject.transform.localScale, Vector3.zero, SET_TIME_RESIZE * Time.deltaTime);
                modelObject.transform.position = button.position - (modelObject.renderer.bounds.center - modelObject.transform.position) - new Vector3(0, 0, modelObject.transform.localScale.z);
                yield return Globals.waitForEndOfFrame;
            }

            if (stopCycling || modelObject == null)
            {
                waitForSetRescaling = false;
                yield break;
            }
            Destroy(modelObject);
        }
        // The loading icon is only visible until the first piece of the set appears.
        if (loadingIcon.activeSelf)
        {
            UIUtils.SetUIWidgetRecursively(loadingIcon, false);
        }
        // Signals the cycle as the new piece appears, so its stars update now.
        switchSetItemStats = true;
        modelSwitchTo = requestPart.data.InstantiateNonSkinnedMesh();
        modelSwitchTo.transform.parent = transform;
        // The new piece starts at unit scale and grows toward its slot scale. For a slot not
        // listed, scaleTo stays (1,1,1) and the grow loop does not run.
        modelSwitchTo.transform.localScale = Vector3.one;

        Vector3 scaleTo = new Vector3(1, 1, 1);
        switch (requestPart.data.slot)
        {
            case NWEquipmentSlot.SlotAccessory:
                scaleTo = AVATAR_ACCESSORY_SCALE;
                break;
            case NWEquipmentSlot.SlotHair:
                scaleTo = AVATAR_HAIR_SCALE;
                break;
            case NWEquipmentSlot.SlotHat:
                scaleTo = AVATAR_HAT_SCALE;
                break;
            case NWEquipmentSlot.SlotHead:
                scaleTo = AVATAR_HEAD_SCALE;
                break;
            case NWEquipmentSlot.SlotLegs:
                scaleTo = AVATAR_LEGS_SCALE;
                break;
            case NWEquipmentSlot.SlotShoes:
                scaleTo = AVATAR_SHOES_SCALE;
                break;
            case NWEquipmentSlot.SlotTorso:
                scaleTo = AVATAR_TORSO_SCALE;
                break;
        }
        modelSwitchTo.transform.position = button.position - (modelSwitchTo.renderer.bounds.center - modelSwitchTo.transform.position) - new Vector3(0, 0, modelSwitchTo.transform.localScale.z);

        modelSwitchTo.AddComponent<Spin>();
        UIUtils.AssignLayerRecursively(modelSwitchTo.transform, LayerMask.NameToLayer("UI3D"));

        // The grow ends once within distance 1 of the target. For a torso growing from 1 to 55 at
        // 60 fps, each axis gap of 54 shrinks by about a sixth per frame and falls under 0.58
        // after roughly 25 frames.
        while (modelSwitchTo != null && Vector3.Distance(modelSwitchTo.transform.localScale, scaleTo) > 1)
        {
            modelSwitchTo.transform.localScale = Vector3.Lerp(modelSwitchTo.transform.localScale, scaleTo, SET_TIME_RESIZE * Time.deltaTime);
            modelSwitchTo.transform.position = button.position - (modelSwitchTo.renderer.bounds.center - modelSwitchTo.transform.position) - new Vector3(0, 0, modelSwitchTo.transform.localScale.z);
            yield return Globals.waitForEndOfFrame;
        }

        if (stopCycling || modelSwitchTo == null)
        {
            waitForSetRescaling = false;
            yield break;
        }

        // The lerp stops short of the target, so the scale is snapped to the exact value and the
        // model re-centered at that size.
        modelSwitchTo.transform.localScale = scaleTo;
        modelSwitchTo.transform.position = button.position - (modelSwitchTo.renderer.bounds.center - modelSwitchTo.transform.position) - new Vector3(0, 0, modelSwitchTo.transform.localScale.z);

        // The new piece becomes the model that the next swap shrinks. Clearing avatarRequest
        // releases the cycle's wait, and clearing the flag resumes polling in Update.
        modelObject = modelSwitchTo;
        avatarRequest = null;
        waitForSetRescaling = false;
    }

    public void ShowSelectionFrame(bool showFrame)
    {
        // The same frame serves both selection kinds and differs only in color: red here, gold for
        // material selection.
        selectedFrame.enabled = showFrame;
        selectedFrame.color = FRAME_RED;
    }

    public void ShowMaterialSelectionFrame(bool showFrame)
    {
        selectedFrame.enabled = showFrame;
        selectedFrame.color = FRAME_GOLD;
    }

    public NWAvatarPartsData GetSelectedAvatarPart()
    {
        return invItem as NWAvatarPartsData;
    }

    public NWRefAvatarPartData GetSelectedAvatarRef()
    {
        return refItem as NWRefAvatarPartData;
    }

    /// <summary>
    /// Holds the list from the last set fill, or the empty list made in Awake if none happened.
    /// </summary>
    public List<NWRefAvatarPartData> GetSelectedAvatarRefSet()
    {
        return refSet;
    }

    public NWBoostData GetSelectedBoost()
    {
        return invItem as NWBoostData;
    }

    public NWRefBoostData GetSelectedBoostRef()
    {
        return refItem as NWRefBoostData;
    }

    public NWRefAvatarColor GetSelectedColor()
    {
        return refColor;
    }

    /// <summary>
    /// Meaningful only after FillGenderBox, the only method that sets it.
    /// </summary>
    public bool IsFemale()
    {
        return selectedGender;
    }
    public bool IsItemEquipped()
    {
        return isItemEquipped;
    }

    /// <summary>
    /// Stops a running cycle and waits for it to finish before deactivating. Unity stops a
    /// deactivated object's coroutines, so deactivating early would leave cycling true, and later
    /// fill coroutines on this box would wait forever.
    /// </summary>
    public IEnumerator DeactivateCo()
    {
        if (cycling && !stopCycling)
        {
            stopCycling = true;
        }
        while (cycling)
        {
            yield return Globals.waitForEndOfFrame;
        }
        gameObject.SetActive(false);
    }
}
