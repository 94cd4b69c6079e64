/*
 * Keeps one shared registry of avatar assets and builds Avatar objects from it. RegisterAvatarPart
 * turns bundle names into directory listings grouped by equipment slot, and AddSet stores complete
 * sets whose pieces are looked up by slot and name. Piece requests are answered from registered
 * loaders when present and otherwise passed to AvatarStreamingLoader. Both avatar factories take
 * the first added set and assign one piece per slot, chosen at random or from the player's
 * equipped items and inventory references. They then instantiate the base, rebuild it and reset
 * the rig and ragdoll scales.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NinjaWarriorClassLib;
using MongoDB.Bson;
using StatsManager = Ixnonex.NinjaWarrior.Globals;
using Object = UnityEngine.Object;

public class AvatarSystemManager
{
    /// <summary>
    /// Created during static initialisation, so every caller of Instance shares the same
    /// registries.
    /// </summary>
    private static readonly AvatarSystemManager instance = new AvatarSystemManager();
    /// <summary>
    /// Holds sets in the order AddSet received them; lookups search all of them in that order,
    /// while both factories build from index 0 only.
    /// </summary>
    private List<AvatarSet> avatarSets;

    /// <summary>
    /// Becomes true after the first AddSet call; both factories return null while it is false.
    /// </summary>
    public bool HasAvatarSet {
        get { return hasAvatarSet; }
        private set { }
    }

    /// <summary>
    /// Two-level index from slot to the asset name parsed in RegisterAvatarPart to its listing. A
    /// slot gets an inner dictionary only when a part is first registered under it.
    /// </summary>
    public Dictionary<NWEquipmentSlot, Dictionary<string, AvatarDirectoryListing>> registeredAvatarPieces = new Dictionary<NWEquipmentSlot, Dictionary<string, AvatarDirectoryListing>>();

    private Dictionary<string, AvatarBaseLoader> loadedBasePieces = new Dictionary<string, AvatarBaseLoader>();
    /// <summary>
    /// Keyed by part name; RequestSlotPiece answers from here without streaming.
    /// </summary>
    private Dictionary<string, AvatarPieceLoader> loadedAvatarPieces = new Dictionary<string, AvatarPieceLoader>();

    /// <summary>
    /// Set only by LoadedAvatarDirectory; nothing in this class reads it.
    /// </summary>
    public bool avatarDirectoryLoaded = false;
    private bool hasAvatarSet;

    // Constructor
    private AvatarSystemManager() {
        avatarSets = new List<AvatarSet>();
    }

    /// <summary>
    /// Compares against the name of each set's base object, not the name passed to AddSet.
    /// </summary>
    private bool IsSetLoaded(string setName) {
        foreach (AvatarSet avatarSet in avatarSets) {
            if (avatarSet.avatarBase.name == setName)
                return true;
        }

        return false;
    }

    private bool IsPartLoaded(string partName) {
        return loadedAvatarPieces.ContainsKey(partName);
    }

    private bool IsBaseLoaded(string partName) {
        return loadedBasePieces.ContainsKey(partName);
    }

    /// <summary>
    /// Returns null when the slot has no inner dictionary or the name is not registered under it,
    /// so callers must check before use.
    /// </summary>
    public AvatarDirectoryListing GetDirectoryListing(NWEquipmentSlot slot, string name) {
        if (!registeredAvatarPieces.ContainsKey(slot)) return null;

        Dictionary<string, AvatarDirectoryListing> list = registeredAvatarPieces[slot];
        if (!list.ContainsKey(name)) return null;

        return list[name];
    }

    public void LoadedAvatarDirectory() {
        avatarDirectoryLoaded = true;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException for a part name that is already present, so each
    /// loader can be registered only once.
    /// </summary>
    public void RegisterAvatarLoader(string partName, AvatarPieceLoader loader) {
        loadedAvatarPieces.Add(partName, loader);
    }

    /// <summary>
    /// bundleName must contain a '-', or the [1] index throws. For
    /// "x-main_torso_001_f.assetbundle", the text after the first '-' loses its extension to give
    /// "main_torso_001_f", and the second '_' token "torso" picks SlotTorso.
    /// </summary>
    public void RegisterAvatarPart(string bundleName, string rig, string[] materialNames) {
        string assetName = bundleName.Split('-')[1].Replace(".assetbundle", string.Empty);
        string[] normalized = assetName.Split('_');
        string avatarSlot;
        
        // An asset name without '_' gives a one-element array, so normalized[1] throws and the
        // whole name is used as the slot token.
        try {
            avatarSlot = normalized[1];
        } catch(System.Exception) {
            avatarSlot = normalized[0];
        }

        bool skinned = true;
        NWEquipmentSlot slot = NWEquipmentSlot.SlotNone;
        // Unknown tokens and "acc" stay under NWEquipmentSlot.SlotNone. Head, hair, hat and
        // accessories are not skinned.
        switch(avatarSlot) {
            case "acc":
                skinned = false;
                break;

            case "head":
                slot = NWEquipmentSlot.SlotHead;
                skinned = false;
                break;

            case "hair":
                slot = NWEquipmentSlot.SlotHair;
                skinned = false;
                break;

            case "hat":
                slot = NWEquipmentSlot.SlotHat;
                skinned = false;
                break;

            case "legs":
                slot = NWEquipmentSlot.SlotLegs;
                break;

            case "shoes":
                slot = NWEquipmentSlot.SlotShoes;
                break;

            case "torso":
                slot = NWEquipmentSlot.SlotTorso;
                break;
        }

        // The listing's name and partName both get the parsed asset name.
        AvatarDirectoryListing list = ScriptableObject.CreateInstance<AvatarDirectoryListing>();
        list.name = list.partName = assetName;
        list.rig = rig;
        list.bundleName = bundleName;
        list.materials = materialNames;
        list.skinned = skinned;

        Dictionary<string, AvatarDirectoryListing> avatarList = null;
        if (!registeredAvatarPieces.ContainsKey(slot)) {
            avatarList = new Dictionary<string, AvatarDirectoryListing>();
            registeredAvatarPieces.Add(slot, avatarList);
        } else {
            avatarList = registeredAvatarPieces[slot];
        }

        // Indexer assignment replaces an earlier listing with the same asset name in that slot
        // instead of throwing.
        avatarList[assetName] = list;
    }

    /// <summary>
    /// Sets are only appended; a set added after the first is reached only by the lookup methods,
    /// since both factories use index 0.
    /// </summary>
    public void AddSet(string setName, Object baseObject, Object ragdollObject, AvatarPieceData[] pieces) {
        AvatarSet set = new AvatarSet(setName, baseObject, ragdollObject, pieces);
        avatarSets.Add(set);

        if (set != null) {
            hasAvatarSet = true;
        }
    }

    /// <summary>
    /// Depth-first, pre-order substring search. The root is checked first, then each child subtree
    /// in order, and the first transform whose name contains name wins; returns null when nothing
    /// matches.
    /// </summary>
    public Transform FindChildByCloseName(Transform root, string name) {
        if (root.name.IndexOf(name) >= 0) {
            return root;
        }

        int children = root.GetChildCount();
        Transform signal = null;

        // Recursively descend until we find the proper child.
        for (int i=0; i<children; i++) {
            signal = FindChildByCloseName(root.GetChild(i), name);
            if (signal != null) return signal;
        }

        return null;
    }

    /// <summary>
    /// On a cache hit the request comes back already marked eSUCCESS with its data. Otherwise it is
    /// handed to AvatarStreamingLoader and returned unresolved, so the caller must check result
    /// afterwards.
    /// </summary>
    public AvatarPieceRequest RequestSlotPiece(string name) {
        AvatarPieceRequest request = new AvatarPieceRequest(name);

        if (loadedAvatarPieces.ContainsKey(name)) {
            request.result = AvatarPieceRequest.Result.eSUCCESS;
            request.data = loadedAvatarPieces[name].GetAvatarPieceData();
        } else {
            AvatarStreamingLoader.Instance.RequestLoad(request);
        }

        return request;
    }

    [Obsolete]
    public AvatarPieceData GetSlotPiece(string name) {
        AvatarPieceData piece = null;

        // Tries slot values 0 through SlotShoes as integers and returns the first match, or null
        // if no slot holds the name.
        int max = (int)NWEquipmentSlot.SlotShoes;

        for (int i=0; i<=max; i++) {
            NWEquipmentSlot slot = (NWEquipmentSlot)i;
            piece = GetSlotPiece(slot, name);
            
            if (piece != null) {
                return piece;
            }
        }

        return piece;
    }

    public AvatarPieceData GetSlotPiece(NWEquipmentSlot slot, string name) {
        // Searches sets in insertion order and returns the first piece whose name equals name
        // under a case-insensitive ordinal comparison.
        foreach (AvatarSet set in avatarSets) {
            List<AvatarPieceData> list = set.GetPiecesBySlot(slot);

            if (list == null) continue;

            foreach (AvatarPieceData piece in list) {
                if (String.Compare(name, piece.name, System.StringComparison.OrdinalIgnoreCase) == 0) {
                    return piece;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Collects names from every set, so a name present in two sets appears twice.
    /// </summary>
    public List<string> GetSlotPieceNames(NWEquipmentSlot slot) {
        List<string> nameList = new List<string>();
        foreach (AvatarSet set in avatarSets) {
            List<AvatarPieceData> list = set.GetPiecesBySlot(slot);
            if (list == null) continue;

            foreach (AvatarPieceData piece in list) {
                nameList.Add (piece.name);
            }
        }
        return nameList;
    }

    public List<string> GetSlotPieceNames(string gender, NWEquipmentSlot slot) {
        List<string> nameList = new List<string>();
        foreach (AvatarSet set in avatarSets) {
            List<AvatarPieceData> list = set.GetPiecesBySlot(slot);
            if (list == null) continue;

            foreach (AvatarPieceData piece in list) {
                // Keeps a piece when its gender string is a case-insensitive prefix of gender. For
                // "female", pieces marked "female" or "f" match but "male" does not, since
                // "female".IndexOf("male") is 2, not 0.
                if (gender.IndexOf(piece.gender, System.StringComparison.OrdinalIgnoreCase) == 0) {
                    nameList.Add (piece.name);
                }
            }
        }
        return nameList;
    }

    /// <summary>
    /// Default skin colour for the single-argument overload; each channel is divided by 256.
    /// </summary>
    Color avatarSkinColor = new Color( 233.0f / 256.0f, 183.0f / 256.0f, 136.0f / 256.0f, 1 );
    public Avatar CreateRandomAvatar(bool instanceMaterials) {
        return CreateRandomAvatar(instanceMaterials, false, avatarSkinColor);
    }

    public Avatar CreateRandomAvatar(Color skinColor) {
        return CreateRandomAvatar(false, false, skinColor);
    }

    public Avatar CreateRandomAvatar(bool instanceMaterials, bool ragdoll, Color skinColor) {
        if (!HasAvatarSet) return null;

        Avatar avatar = null;
        if (avatar == null) avatar = new Avatar();
        AvatarSet currentSet = avatarSets[0];

        avatar.SetAvatarBase((GameObject)currentSet.avatarBase);
        if (ragdoll)
            avatar.SetRagdollBase((GameObject)currentSet.avatarRagdoll);

        int totalItems = 4;
        // One index in 0..3 is drawn for the whole avatar and reused for every slot.
        int index = UnityEngine.Random.Range(0, 10000) % totalItems;

        // Iterate each AvatarSlot
        int count = (int)NWEquipmentSlot.SlotShoes + 1;
        for (int i=0; i<count; i++) {
            NWEquipmentSlot avatarSlot = (NWEquipmentSlot)i;
            List<AvatarPieceData> slotList = currentSet.GetPiecesBySlot(avatarSlot);

            if (slotList == null || slotList.Count <= 0) continue;

            // When a slot has fewer pieces, the index is clamped to its last piece and stays
            // clamped for later slots. For example, index 3 against a two-piece hair list becomes
            // 1 for every remaining slot. A hat whose list is too short is left unset.
            if (index >= slotList.Count) {
                index = slotList.Count - 1;

                if (avatarSlot == NWEquipmentSlot.SlotHat)
                    continue;
            }

            avatar.SetSlotPiece(avatarSlot, slotList[index], false);
        }

        // The base is instantiated before searching Root for ":Rig". The result is dereferenced,
        // so a base without a ":Rig" descendant throws NullReferenceException.
        avatar.InstantiateBase();

        GameObject avatarGameObject = avatar.FindChildByCloseName(avatar.Root.transform, ":Rig").gameObject;
        avatar.Rebuild(instanceMaterials);
        avatarGameObject.transform.localScale = Vector3.one;

        // The ragdoll root is scaled to 2 while its rig child is reset to 1.
        if (avatar.Ragdoll != null) {
            avatar.Ragdoll.transform.localScale = Vector3.one * 2.0f;
            GameObject ragdollRig = avatar.FindChildByCloseName(avatar.Ragdoll.transform, ":Rig").gameObject;
            ragdollRig.transform.localScale = Vector3.one;
        }

        return avatar;
    }

    public Avatar CreatePlayerAvatar(bool instanceMaterials, bool ragdoll)
    {
        if (!HasAvatarSet)
        {
            IxnonexDebug.LogError("No avatar sets were available!");
            return null;
        }

        Avatar avatar = null;
        if (avatar == null)
            avatar = new Avatar();
        AvatarSet currentSet = avatarSets[0];

        avatar.SetAvatarBase((GameObject)currentSet.avatarBase);
        if (ragdoll)
            avatar.SetRagdollBase((GameObject)currentSet.avatarRagdoll);

        // Names are indexed by slot integer value. The gender defaults leave the first two entries
        // empty and stay in place for any slot without a usable equipped item.
        string[] avatarNames = new string[7];
        if(StatsManager.Player.Data.isFemale)
        {
            string[] defaultAvatarNames = { string.Empty, string.Empty, "generic_hair_001_f", "generic_head_001_f", "main_torso_001_f", "main_legs_001_f", "main_shoes_001" };
            Array.Copy(defaultAvatarNames, avatarNames, 7);
        }
        else
        {
            string[] defaultAvatarNames = { string.Empty, string.Empty, "generic_hair_001_m", "generic_head_001_m", "main_torso_001_m", "main_legs_001_m", "main_shoes_001" };
            Array.Copy(defaultAvatarNames, avatarNames, 7);
        }

        // Equipped items past this count, or equal to ObjectId.Empty, keep the default name.
        int largestSize = StatsManager.Player.Data.equippedAvatarItems.Count;

        for (int i = 0; i < avatarNames.Length; i++)
        {
            NWEquipmentSlot avatarSlot = (NWEquipmentSlot)i;
            if (i < largestSize && StatsManager.Player.Data.equippedAvatarItems[i] != ObjectId.Empty)
            {
                // Hair and head ids are looked up directly in avatarPartsRef; other slots first
                // resolve an inventory part through GetInvPart and use its refID.
                if (i == (int)NWEquipmentSlot.SlotHair || i == (int)NWEquipmentSlot.SlotHead)
                {
                    if(StatsManager.Player.Data.isFemale)
                    {
                        if(InventoryManager.Inventory.avatarPartsRef.ContainsKey(StatsManager.Player.Data.equippedAvatarItems[i]))
                        {
                            avatarNames[i] = InventoryManager.Inventory.avatarPartsRef[StatsManager.Player.Data.equippedAvatarItems[i]].assetNameFemale;
                        }
                        else
                        {
                            // An unknown reference id keeps the gender default.
                        }
                    }
                    else if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(StatsManager.Player.Data.equippedAvatarItems[i]))
                    {
                        avatarNames[i] = InventoryManager.Inventory.avatarPartsRef[StatsManager.Player.Data.equippedAvatarItems[i]].assetName;
                    }
                }
                else
                {
                    NWAvatarPartsData partData = InventoryManager.AvatarParts.GetInvPart(StatsManager.Player.Data.equippedAvatarItems[i]);

                    // A missing inventory part or an unknown refID keeps the default name.
                    if (partData != null && InventoryManager.Inventory.avatarPartsRef.ContainsKey(partData.refID))
                    {
                        if (StatsManager.Player.Data.isFemale)
                        {
                            avatarNames[i] = InventoryManager.Inventory.avatarPartsRef[partData.refID].assetNameFemale;
                        }
                        else
                        {
                            avatarNames[i] = InventoryManager.Inventory.avatarPartsRef[partData.refID].assetName;
                        }
                    }
                }
            }

            // A slot is assigned only when the first set has pieces for it, so names for other
            // slots are ignored.
            List<AvatarPieceData> slotList = currentSet.GetPiecesBySlot(avatarSlot);

            if (slotList != null && slotList.Count > 0)
            {
                avatar.SetSlotPiece(avatarSlot, avatarNames[i], false);
            }
        }
        avatar.SetGender(StatsManager.Player.Data.isFemale);
        // The same resolved skin colour is passed again to Rebuild below.
        avatar.SetSkinColorOnly(InventoryManager.AvatarParts.GetAvatarColor(StatsManager.Player.Data.skinColor));

        avatar.InstantiateBase();

        GameObject avatarGameObject = avatar.FindChildByCloseName(avatar.Root.transform, ":Rig").gameObject;
        avatar.Rebuild(instanceMaterials, InventoryManager.AvatarParts.GetAvatarColor(StatsManager.Player.Data.skinColor));
        avatarGameObject.transform.localScale = Vector3.one;

        if (avatar.Ragdoll != null)
        {
            avatar.Ragdoll.transform.localScale = Vector3.one * 2.0f;
            GameObject ragdollRig = avatar.FindChildByCloseName(avatar.Ragdoll.transform, ":Rig").gameObject;
            Transform root = avatar.FindChildByCloseName(avatar.Ragdoll.transform, ":Root");

            // GetComponentsInChildren skips inactive objects by default, so the ragdoll is
            // switched on to collect its skinned meshes and switched off afterwards. This leaves
            // it inactive whatever its earlier state.
            avatar.Ragdoll.SetActive(true);
            SkinnedMeshRenderer[] meshes = avatar.Ragdoll.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer mesh in meshes)
            {
                // Each ragdoll mesh is bound to the ":Root" transform found above; if none was
                // found, rootBone becomes null.
                mesh.rootBone = root;
            }
            avatar.Ragdoll.SetActive(false);
            ragdollRig.transform.localScale = Vector3.one;
        }

        return avatar;
    }

    public static string AssetbundleBaseURL {
        get {
            if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer) {
                return Application.persistentDataPath + "/PC/Avatar/";
            } else if (Application.platform == RuntimePlatform.Android) {
                return "file://" + Application.persistentDataPath + "/Android/Avatar/";
            } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                return "file://" + Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10) + "/Library/Caches/iOS/Avatar/";
            } else {
                return "file://" + Application.persistentDataPath + "/PC/Avatar/";
            }

        }
    }

    //Singleton Access
    public static AvatarSystemManager Instance {
        get {
            return instance;
        }
    }
}
