/*
 * Streams avatar asset bundles for a rig and turns them into reusable piece data. Process starts a
 * one-time directory pass. That pass loads the character base bundle and registers each part in
 * the inventory reference table with AvatarSystemManager. It also loads at once the bundles
 * matching what the local player has equipped, then stores the sets, notifies the managers and
 * sets the static directoryLoaded flag. Only after that flag is set does Update start the endless
 * coroutine that serves AvatarPieceRequest objects queued through RequestLoad, writing data and a
 * result back onto each request. AvatarPieceLoader and AvatarBaseLoader each wrap the download,
 * asynchronous asset loads and unload of one bundle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using MongoDB.Bson;
using System;
using Action = System.Action;
using Object = UnityEngine.Object;

public class AvatarStreamingLoader : MonoBehaviour
{
	/// <summary>
	/// Loaders stay here after their bundles are unloaded because each has already cached its
	/// AvatarPieceData, which StoreAvatarPieces reads and ReleaseMeshes drops.
	/// </summary>
	List<AvatarPieceLoader> pieceLoaders = new List<AvatarPieceLoader>();
	/// <summary>
	/// Keyed by bundle name without the .assetbundle extension, so a character base is downloaded
	/// at most once per instance.
	/// </summary>
	Dictionary<string, AvatarBaseLoader> baseLoaders = new Dictionary<string, AvatarBaseLoader>();
	
	static bool avatarsAlreadyLoaded = false;
	
	static WWW avatarDirectory = null;
	/// <summary>
	/// Requests queued before the directory pass finishes wait here; nothing dequeues them until
	/// LoadAvatarParts starts.
	/// </summary>
	Queue<AvatarPieceRequest> pendingRequests = new Queue<AvatarPieceRequest>();

	/// <summary>
	/// Static, set once and never cleared, so Update starts the queue coroutine a single time.
	/// </summary>
	static bool processing = false;
	/// <summary>
	/// Set only at the end of LoadAvatarDirectory; it gates all queue processing.
	/// </summary>
	static bool directoryLoaded = false;

	public int PendingRequestCount { get { return pendingRequests.Count; } }
	
	private static AvatarStreamingLoader selfRef = null;
	
	/// <summary>
	/// The setter discards assignments; selfRef is only set in Start.
	/// </summary>
	public static AvatarStreamingLoader Instance
	{
		get { return selfRef; }
		set {  }
	}

	void Start()
	{
		// The first instance to run Start becomes the singleton; a later one destroys its whole
		// GameObject.
		if(selfRef == null)
		{
			selfRef = this;
		}
		else
		{
			Destroy(this.gameObject);
		}
	}
	
	void Update()
	{
		// Tested every frame until the directory pass is done; after that it is always false
		// because processing stays true.
		if(!processing && directoryLoaded)
		{
			processing = true;
			StartCoroutine(LoadAvatarParts());
		}
	}

	/// <summary>
	/// Must be called for loading to begin; without it directoryLoaded never becomes true and
	/// queued requests are never served.
	/// </summary>
	public void Process()
	{
		StartCoroutine(LoadAvatarDirectory());
	}

	/// <summary>
	/// Drains the queue one request at a time, then idles a frame and checks again, forever. Each
	/// request gets its own AvatarPieceLoader: the bundle is downloaded, its contents loaded, the
	/// piece data copied onto the request and the bundle unloaded before the next request starts,
	/// so at most one queued bundle is open at once.
	/// </summary>
	IEnumerator LoadAvatarParts()
	{
        while (true)
        {
            AvatarPieceRequest request;
            while (pendingRequests.Count > 0)
            {
                request = pendingRequests.Dequeue();

                // A request cancelled before it is dequeued is dropped and its result is left as
                // it was.
                if (request.stop == true)
                {
                    continue;
                }

                // The slot comes from the second '_' token, so a name needs at least two tokens.
                // "acc" and unknown parts fall back to SlotAccessory.
                string[] tokens = request.name.Split('_');
                string partSlot = tokens[1];
                NWEquipmentSlot slot = NWEquipmentSlot.SlotAccessory;
                switch (partSlot)
                {
                    case "acc":
                        break;
                    case "hair":
                        slot = NWEquipmentSlot.SlotHair;
                        break;
                    case "head":
                        slot = NWEquipmentSlot.SlotHead;
                        break;
                    case "hat":
                        slot = NWEquipmentSlot.SlotHat;
                        break;
                    case "torso":
                        slot = NWEquipmentSlot.SlotTorso;
                        break;
                    case "legs":
                        slot = NWEquipmentSlot.SlotLegs;
                        break;
                    case "shoes":
                        slot = NWEquipmentSlot.SlotShoes;
                        break;
                }

                // The listing supplies the bundle name, rig and material list; the request name is
                // only used to look it up.
                AvatarDirectoryListing listing = AvatarSystemManager.Instance.GetDirectoryListing(slot, request.name);
                if (listing == null)
                {
                    request.result = AvatarPieceRequest.Result.eFAILURE;
                    IxnonexDebug.LogWarning("Avatar Request resulted in FAILURE for part: '" + request.name + "'");
                    continue;
                }

                AvatarPieceLoader helper = new AvatarPieceLoader(listing.bundleName, listing.rig, listing.materials);

                // Added before the download, so this loader stays tracked even if its bundle turns
                // out to be unavailable.
                pieceLoaders.Add(helper);
                helper.Request();
                // Overwrites the construction-time stamp so the logged duration covers only
                // download plus asset loading.
                request.requestBegan = DateTime.UtcNow;
                yield return helper.GetWWW();
                // A download error or a missing asset bundle marks the request eFILE_UNAVAILABLE
                // and its contents are never loaded.
                if (!string.IsNullOrEmpty(helper.GetWWW().error) || helper.GetWWW().assetBundle == null)
                {
                    request.result = AvatarPieceRequest.Result.eFILE_UNAVAILABLE;
                    IxnonexDebug.LogWarning("Avatar Request bundle unavailable for part: '" + request.name + "'");
                    continue;
                }
                helper.LoadContents();
                // Polls once per frame; setting stop on the request ends the wait early.
                while (!helper.IsContentsLoaded())
                {
                    if (request.stop == true)
                    {
                        break;
                    }

                    yield return Globals.waitForEndOfFrame;
                }

                // Cancellation after the download still unloads the bundle before reporting
                // eCANCELLED, and the request gets no data.
                if (request.stop == true)
                {
                    helper.UnloadContents();
                    request.result = AvatarPieceRequest.Result.eCANCELLED;
                    IxnonexDebug.Log("Avatar part bundle load cancelled!");
                    continue;
                }
                // GetAvatarPieceData must run before UnloadContents, which nulls the asset
                // requests it reads; the cached data keeps the loaded assets, and Unload(false)
                // leaves them alive.
                request.data = helper.GetAvatarPieceData();
                request.result = AvatarPieceRequest.Result.eSUCCESS;

                TimeSpan time = DateTime.UtcNow - request.requestBegan;
                IxnonexDebug.Log("Bundle: \"" + request.data.name + "\" loaded in " + time.TotalSeconds + " seconds.");

                // Frees the bundle itself before the next request; the piece data already on the
                // request stays usable.
                helper.UnloadContents();
            }

            yield return Globals.waitForEndOfFrame;
        }
	}

	/// <summary>
	/// Runs once: the character base first, then each entry of avatarPartsRef in turn, each listing
	/// awaited before the next, and only then are the sets stored and directoryLoaded set.
	/// </summary>
	IEnumerator LoadAvatarDirectory()
    {
        // Awaiting this makes the base set exist in baseLoaders before StoreAvatarPieces reads it.
        Coroutine characterBaseCo = StartCoroutine(LoadCharacterBase("nw_rig_001-characterbase.assetbundle"));
        yield return characterBaseCo;

        IxnonexDebug.Log("Avatar Parts Ref has: " + InventoryManager.Inventory.avatarPartsRef.Count + " parts");

        foreach (var kvp in InventoryManager.Inventory.avatarPartsRef)
        {
            // Material names come from the lower-cased asset names, while the bundle name later
            // uses assetName with its original casing.
            string materialName = kvp.Value.assetName.ToLower();
            string materialNameFemale = kvp.Value.assetNameFemale.ToLower();
            // When the male and female names match ignoring case, only one listing is registered
            // for the part.
            bool isGenderNeutral = (kvp.Value.assetName.ToLower() == kvp.Value.assetNameFemale.ToLower());

            // Wipe out generic_ in materialName and add the proper gender suffix
            if (kvp.Value.assetName.IndexOf("head", StringComparison.OrdinalIgnoreCase) >= 0 || 
                kvp.Value.assetName.IndexOf("hair", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Example: "generic_hair_001_m" becomes "hair_001_m", splits into hair, 001, m,
                // and since the last token has one letter it is rebuilt from tokens 0 and 1 as
                // "hair_Male_001"; "generic_hair_001_f" likewise gives "hair_Female_001".
                materialName = materialName.Replace("generic_", string.Empty);
                materialNameFemale = materialNameFemale.Replace("generic_", string.Empty);

                string[] genericTokens = materialName.Split('_');
                if (genericTokens[genericTokens.Length - 1].Length == 1)
                {
                    materialName = genericTokens[0] + "_" + "Male" + "_" + genericTokens[1];
                }

                genericTokens = materialNameFemale.Split('_');
                if (genericTokens[genericTokens.Length - 1].Length == 1)
                {
                    materialNameFemale = genericTokens[0] + "_" + "Female" + "_" + genericTokens[1];
                }
            }
            else
            {
                // We also need to nuke the 'acc' prefix and the 'torso' prefix for shop primary and secondary.
                materialName = materialName.Replace("acc_", string.Empty);
                materialName = materialName.Replace("torso_", string.Empty);
                materialName = materialName.Replace("hat_", string.Empty);
                materialName = materialName.Replace("legs_", string.Empty);
                materialName = materialName.Replace("shoes_", string.Empty);

                // Replace removes these strings anywhere in the name, not only at the start; head
                // and hair names keep their part word.
                materialNameFemale = materialNameFemale.Replace("acc_", string.Empty);
                materialNameFemale = materialNameFemale.Replace("torso_", string.Empty);
                materialNameFemale = materialNameFemale.Replace("hat_", string.Empty);
                materialNameFemale = materialNameFemale.Replace("legs_", string.Empty);
                materialNameFemale = materialNameFemale.Replace("shoes_", string.Empty);
            }

            // Both names must split into the same number of tokens, because the loop below indexes
            // the female tokens by the male count.
            string[] materialNameTokens = materialName.Split('_');
            string[] materialNameFemaleTokens = materialNameFemale.Split('_');
            
            // Uppercase the first letter of each token
            materialName = materialNameFemale = string.Empty;
            for (int y = 0; y < materialNameTokens.Length; ++y)
            {
                // Only the first character of each token is upper-cased and the rest kept, so
                // "hair_Male_001" becomes "Hair_Male_001" and a digit-led token is unchanged; each
                // token needs at least one character.
                materialNameTokens[y] = (string.Empty + materialNameTokens[y]).ToUpper()[0] + materialNameTokens[y].Substring(1);
                materialName += materialNameTokens[y];
                if (y + 1 != materialNameTokens.Length)
                {
                    materialName += "_";
                }

                materialNameFemaleTokens[y] = (string.Empty + materialNameFemaleTokens[y]).ToUpper()[0] + materialNameFemaleTokens[y].Substring(1);
                materialNameFemale += materialNameFemaleTokens[y];
                if (y + 1 != materialNameFemaleTokens.Length)
                {
                    materialNameFemale += "_";
                }
            }

            // The text before '-' becomes the rig in AddAvatarListing: "nw_rig_001" for normal
            // parts and "none" for any asset whose name contains "generic".
            string bundlePrefix = "nw_rig_001" + "-";
            if (kvp.Value.assetName.IndexOf("generic", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                bundlePrefix = "none" + "-";
            }

            // HACK: We're just going to load all of the material variants and just point to the proper ones for primary / secondary items.
            string materialNameBackup = materialName;
            string materialNameFemaleBackup = materialNameFemale;

            // We should make a copy and convert them all to have _M(F) on them, we can't know for sure which one they're using in the current situation
            string materialNameTail = materialNameBackup.Substring(materialNameBackup.LastIndexOf('_'), materialNameBackup.Length - materialNameBackup.LastIndexOf('_'));
            string materialNameHead = materialNameBackup.Substring(0, materialNameBackup.LastIndexOf('_'));

            string materialNameFemaleTail = materialNameFemaleBackup.Substring(materialNameFemaleBackup.LastIndexOf('_'), materialNameFemaleBackup.Length - materialNameFemaleBackup.LastIndexOf('_'));
            string materialNameFemaleHead = materialNameFemaleBackup.Substring(0, materialNameFemaleBackup.LastIndexOf('_'));

            // Plus names get the gender marker before the tail, so "Main_001_Plus" yields
            // "Main_001_M_Plus" and "Main_001_F_Plus". Nothing changes when the head already holds
            // "_M" or the female head "_F", as with "Hair_Male".
            if (materialNameTail.Contains("Plus") == true && materialNameHead.Contains("_M") == false && materialNameFemaleHead.Contains("_F") == false)
            {
                materialNameBackup = materialNameHead + "_M" + materialNameTail;
                materialNameFemaleBackup = materialNameFemaleHead + "_F" + materialNameFemaleTail;
            }
            else if (materialNameHead.Contains("_M") == false && materialNameFemaleHead.Contains("_F") == false)
            {
                // Other names get the marker appended: "main_shoes_001" becomes "Main_001" with
                // head "Main" and tail "_001", so the variants are "Main_001_M" and "Main_001_F".
                materialNameBackup = materialNameHead + materialNameTail + "_M";
                materialNameFemaleBackup = materialNameFemaleHead + materialNameFemaleTail + "_F";
            }

            string[] materialList = null;
            string[] materialListFemale = null;

            // Both lists hold the same four names in the same order; AvatarPieceLoader drops
            // case-insensitive duplicates, so the hair example ends with two names and the shoes
            // example with three.
            materialList = new string[] { materialName, materialNameBackup, materialNameFemale, materialNameFemaleBackup };
            materialListFemale = new string[] { materialName, materialNameBackup, materialNameFemale, materialNameFemaleBackup };

            // Example bundle name: "nw_rig_001-main_shoes_001". Each listing coroutine is awaited,
            // so parts are registered, and any equipped bundle loaded, one at a time.
            Coroutine addAvatarListing = StartCoroutine(AddAvatarListing(bundlePrefix + kvp.Value.assetName, materialList));
            yield return addAvatarListing;
            
            // A gender-specific part gets a second listing for its female bundle with the same
            // material list.
            if (isGenderNeutral == false)
            {
                addAvatarListing = StartCoroutine(AddAvatarListing(bundlePrefix + kvp.Value.assetNameFemale, materialListFemale));
                yield return addAvatarListing;
            }
        }

        // StoreAvatarPieces sees only loaders from this pass, since the queue coroutine cannot
        // start until directoryLoaded is set below.
        StoreAvatarPieces();
        AvatarSystemManager.Instance.LoadedAvatarDirectory();
        StartCoroutine(PlayerAvatarManager.Instance.SetupPlayer());

        directoryLoaded = true;

        yield return null;
    }

    /// <summary>
    /// Only names containing "characterbase" are loaded; anything else just logs an error. Example:
    /// "nw_rig_001-characterbase.assetbundle" is stored under "nw_rig_001-characterbase", which is
    /// also the rig later passed to AddSet. A name already present is skipped, and a loader is
    /// added only after both its assets finish.
    /// </summary>
    IEnumerator LoadCharacterBase(string bundleName)
    {
        if (bundleName.IndexOf("characterbase") >= 0)
        {
            string setName = bundleName.Replace(".assetbundle", string.Empty);
            if (baseLoaders.ContainsKey(setName) == false)
            {
                AvatarBaseLoader loader = new AvatarBaseLoader(setName, bundleName);
                loader.Request();
                yield return loader.GetWWW();
                loader.Load();
                while (loader.IsDoneLoading() == false)
                {
                    yield return null;
                }

                baseLoaders.Add(setName, loader);
            }
        }
        else
        {
            Debug.LogError("Character base loader");
        }
    }

    /// <summary>
    /// Registers one bundle with the manager, then, if the local player has the part equipped,
    /// loads it right away so its data is cached before StoreAvatarPieces runs. The rig is the text
    /// before the first '-', e.g. "none" for "none-generic_hair_001_m"; a name without a dash is
    /// skipped entirely.
    /// </summary>
    IEnumerator AddAvatarListing(string bundleName, string[] materials)
    {
        string[] bundleTokens = bundleName.Split('-');
        if (bundleTokens.Length >= 2)
        {
            string rig = bundleTokens[0];

            AvatarSystemManager.Instance.RegisterAvatarPart(bundleName, rig, materials);

            // Blocks until the player and its data exist; because LoadAvatarDirectory awaits each
            // listing, this holds up the whole directory pass.
            while (Globals.Player == null || Globals.Player.Data == null)
            {
                yield return Globals.waitForEndOfFrame;
            }

            // Seven slots indexed like equippedAvatarItems: 0 and 1 default to empty, 2 to 6 hold
            // the default hair, head, torso, legs and shoes for the player's gender.
            string[] defaultConfig = new string[7];
            if (Globals.Player.Data.isFemale == true)
            {
                string[] defaultConfigFemale = new string[] { string.Empty, string.Empty, "generic_hair_001_f", "generic_head_001_f", "main_torso_001_f", "main_legs_001_f", "main_shoes_001" };
                System.Array.Copy(defaultConfigFemale, defaultConfig, 7);
            }
            else
            {
                string[] defaultConfigMale = new string[] { string.Empty, string.Empty, "generic_hair_001_m", "generic_head_001_m", "main_torso_001_m", "main_legs_001_m", "main_shoes_001" };
                System.Array.Copy(defaultConfigMale, defaultConfig, 7);
            }

            // Only the first seven equipped entries count, and an empty ObjectId keeps the
            // default.
            int numItems = Globals.Player.Data.equippedAvatarItems.Count;
            for (int x = 0; x < numItems && x < defaultConfig.Length; ++x)
            {
                ObjectId instID = Globals.Player.Data.equippedAvatarItems[x];
                if (instID != ObjectId.Empty)
                {
                    // Ids in slots 2 and 3 are looked up in avatarPartsRef directly; an id not
                    // found there leaves the default.
                    if (x == 2 ||
                        x == 3)
                    {
                        // Primary and secondary item could be a variable part, so just do a string
                        // "placeholder" and look for it later.
                        if (Globals.Player.Data.isFemale == true)
                        {
                            if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(instID) == true)
                            {
                                defaultConfig[x] = InventoryManager.Inventory.avatarPartsRef[instID].assetNameFemale;
                            }
                            else
                            {
                                // An id missing from avatarPartsRef leaves the slot at its default.
                            }
                        }
                        else if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(instID) == true)
                        {
                            defaultConfig[x] = InventoryManager.Inventory.avatarPartsRef[instID].assetName;
                        }
                    }
                    else
                    {
                        // Try and find the active player profile, need to switch this out for items picked out from the armorsmith.
                        NWAvatarPartsData partInst = InventoryManager.AvatarParts.GetInvPart(instID);
                        // Other slots hold inventory instance ids that are resolved to a reference
                        // id first; an unknown instance or reference leaves the default.
                        if (partInst != null)
                        {
                            if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(partInst.refID))
                            {
                                // Female players get assetNameFemale, others assetName.
                                if (Globals.Player.Data.isFemale == true)
                                {
                                    if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(partInst.refID) == true)
                                    {
                                        defaultConfig[x] = InventoryManager.Inventory.avatarPartsRef[partInst.refID].assetNameFemale;
                                    }
                                    else
                                    {
                                        defaultConfig[x] = InventoryManager.Inventory.avatarPartsRef[partInst.refID].assetName;
                                    }
                                }
                                else
                                {
                                    defaultConfig[x] = InventoryManager.Inventory.avatarPartsRef[partInst.refID].assetName;
                                }
                            }
                        }
                    }
                }
            }

            // Only the first name that matches this bundle is loaded; the break keeps a bundle
            // from loading twice.
            foreach (string equippedItem in defaultConfig)
            {
                if (string.IsNullOrEmpty(equippedItem) == false)
                {
                    // It's possible that they have the same name for the different "variants" (such as hair_001 and hair_001_plus).
                    // Load it if the equipped item name is contained in the bundle name AND they're both either plus or not plus.
                    bool isEquippedPlus = equippedItem.Contains("plus");
                    bool isElementPlus = bundleName.Contains("plus");
                    // Example: equipped "generic_hair_001_m" matches "none-generic_hair_001_m"
                    // ignoring case, but not "none-generic_hair_001_m_plus", since only one of the
                    // two contains "plus"; that plus check is case-sensitive.
                    if (bundleName.IndexOf(equippedItem, StringComparison.OrdinalIgnoreCase) >= 0 && isEquippedPlus == isElementPlus)
                    {
                        IxnonexDebug.Log("----- Loading " + bundleName);
                        AvatarPieceLoader helper = new AvatarPieceLoader(bundleName, rig, materials);
                        pieceLoaders.Add(helper);
                        helper.Request();
                        yield return helper.GetWWW();
                        helper.LoadContents();
                        while (!helper.IsContentsLoaded())
                        {
                            yield return Globals.waitForEndOfFrame;
                        }

                        // Called before UnloadContents so the data is cached while the asset
                        // requests still exist; StoreAvatarPieces later reads the cached copy.
                        helper.GetAvatarPieceData();

                        helper.UnloadContents();

                        // This is to ensure that the PlayerAvatarController can reference the proper
                        // component that is loaded
                        AvatarSystemManager.Instance.RegisterAvatarLoader(helper.partName, helper);

                        break;
                    }
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Builds one set per loaded character base; every piece loader's data goes into every set,
    /// whatever rig the piece was listed under. Each loader returns cached data, so no bundle needs
    /// to be open here.
    /// </summary>
    void StoreAvatarPieces()
    {
        foreach (AvatarBaseLoader loader in baseLoaders.Values)
        {
            List<AvatarPieceData> list = new List<AvatarPieceData>();
            foreach (AvatarPieceLoader piece in pieceLoaders)
            {
                list.Add(piece.GetAvatarPieceData());
            }
            AvatarSystemManager.Instance.AddSet(loader.rig, loader.avatarBase, loader.avatarRagdoll, list.ToArray());
        }
    }

    /// <summary>
    /// The caller keeps the request object, reads result and data from it, and can set stop to
    /// cancel.
    /// </summary>
    public void RequestLoad(AvatarPieceRequest request)
    {
        pendingRequests.Enqueue(request);
    }

    /// <summary>
    /// Needs the singleton set in Start. Clearing the list drops this component's references to
    /// cached piece data so UnloadUnusedAssets can free assets nothing else holds; the forced
    /// collection then reclaims managed memory.
    /// </summary>
    public static void ReleaseMeshes()
    {
        selfRef.pieceLoaders.Clear();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}

/// <summary>
/// Shared between caller and queue coroutine: the coroutine reads name and stop and writes result,
/// data and requestBegan.
/// </summary>
public class AvatarPieceRequest
{
    public enum Result
    {
        /// <summary>
        /// ePENDING until the coroutine handles the request; data is set only together with
        /// eSUCCESS.
        /// </summary>
        ePENDING = 0,
        eSUCCESS,
        eFILE_UNAVAILABLE,
        eFAILURE,
        eCANCELLED
    }

    public AvatarPieceData data;
    public string name = string.Empty;
    public Result result = Result.ePENDING;
    public bool stop = false;
    /// <summary>
    /// Stamped at construction and again when the bundle download begins.
    /// </summary>
    public DateTime requestBegan = DateTime.UtcNow;

    public AvatarPieceRequest(string name)
    {
        this.name = name;
    }
}

/// <summary>
/// Loaded assets of one avatar piece plus fields parsed from its name: set, part, variant, gender
/// and plus marker.
/// </summary>
public class AvatarPieceData
{
	public string name;
	public string rig;
	public bool skinned;
	public Object avatarPiece;
    public string[] boneNames;

    public Material[] materials;
    public Object avatarCenterer;

    public string setName;
    public string part;
    public string variant;
    public string gender;
    public string plus;

    public NWEquipmentSlot slot;
    public bool defaultSkinColor;
    public bool toTint;

    /// <summary>
    /// Returns a new clone owned by the caller, or null when no piece was loaded. Unskinned pieces
    /// come back as cloned; skinned ones get a MeshFilter and MeshRenderer using the skinned
    /// renderer's shared mesh and materials, so the clone draws the undeformed mesh.
    /// </summary>
    public GameObject InstantiateNonSkinnedMesh()
    {
        if (avatarPiece == null)
        {
            return null;
        }

        GameObject avatarPieceInstance = (GameObject)Object.Instantiate(avatarPiece);

        if (skinned == false)
        {
            return avatarPieceInstance;
        }

        // skinned is true only when the root has a SkinnedMeshRenderer, so this lookup finds it.
        SkinnedMeshRenderer skinnedRenderer = avatarPieceInstance.GetComponent<SkinnedMeshRenderer>();
        MeshRenderer meshRenderer = avatarPieceInstance.AddComponent<MeshRenderer>();
        MeshFilter meshFilter = avatarPieceInstance.AddComponent<MeshFilter>();

        meshFilter.mesh = skinnedRenderer.sharedMesh;
        meshRenderer.sharedMaterials = skinnedRenderer.sharedMaterials;

        // The centerer's world position becomes the clone's local position.
        if (avatarCenterer != null)
        {
            meshFilter.gameObject.transform.localPosition = ((GameObject)avatarCenterer).transform.position;
        }
        
        // Object.Destroy takes effect at the end of the frame; the MeshFilter already holds the
        // mesh, so afterwards only the new renderer draws it.
        UnityEngine.Object.Destroy(skinnedRenderer);

        return avatarPieceInstance;
    }
}

/// <summary>
/// Downloads a character base bundle and loads its "characterbase" and "ragdoll" prefabs
/// asynchronously. Call order is Request, wait on GetWWW, Load, then poll IsDoneLoading until true;
/// that polling fills the two asset fields.
/// </summary>
public class AvatarBaseLoader
{
	public string bundleName;
	public string rig;

	private WWW www;
	private AssetBundleRequest avatarBaseRequest;
	private AssetBundleRequest avatarRagdollRequest;

	public Object avatarBase;
	public Object avatarRagdoll;
	
	private bool startedLoading = false;

	/// <summary>
	/// Leaves rig null.
	/// </summary>
	public AvatarBaseLoader(string bundleName)
	{
		this.bundleName = bundleName;
	}

	public AvatarBaseLoader(string setName, string bundleName)
	{
		this.bundleName = bundleName;
		rig = setName;
	}

	public bool IsLoading
	{
		// startedLoading is never cleared, so this stays true from Load onwards, even after both
		// requests finish.
		get { return ((avatarBaseRequest != null && !avatarBaseRequest.isDone) || startedLoading); }
		private set {  }
	}

	public void Request()
	{
		// The bundle name must already include its extension, unlike AvatarPieceLoader, which
		// appends it.
		www = new WWW(AvatarSystemManager.AssetbundleBaseURL + bundleName);
	}

	public WWW GetWWW()
	{
		return www;
	}

	/// <summary>
	/// Requires a finished download with a non-null asset bundle.
	/// </summary>
	public void Load()
	{
		avatarBaseRequest = www.assetBundle.LoadAsync("characterbase", typeof(GameObject));
		avatarRagdollRequest = www.assetBundle.LoadAsync("ragdoll", typeof(GameObject));

		startedLoading = true;
	}

	/// <summary>
	/// False before Load; each call copies the asset of a finished request and returns true only
	/// once both requests are done.
	/// </summary>
	public bool IsDoneLoading()
	{
		if (startedLoading == false)
		{
			return false;
		}

		if (avatarBaseRequest != null)
        {
            if (avatarBaseRequest.isDone)
            {
                avatarBase = avatarBaseRequest.asset;
            }
            else
            {
                return false;
            }
        }

		if (avatarRagdollRequest != null)
		{
			if (avatarRagdollRequest.isDone)
			{
				avatarRagdoll = avatarRagdollRequest.asset;
			}
			else
			{
				return false;
			}
		}

		return true;
	}
}

/// <summary>
/// Handles one part bundle: Request starts the download, LoadContents starts the renderer,
/// material, bone-name and centering asset loads, IsContentsLoaded is polled until true,
/// GetAvatarPieceData builds and caches the data, and UnloadContents closes the bundle. A static
/// map keyed by URL lets a loader reuse the open requests of another loader of the same bundle.
/// </summary>
public class AvatarPieceLoader
{
	public string bundleName;
	private string rig;
	private WWW www;
	
	public string partName;
	
	private AssetBundleRequest gameObjectRequest;
    private AssetBundleRequest[] materialRequests;
    private AssetBundleRequest boneNameRequest;
    private AssetBundleRequest centererRequest;

    private string[] materialNames;

    private AvatarPieceData avatarPieceData;

    /// <summary>
    /// Shared by all loaders and created by the first constructor; an entry lives from LoadContents
    /// until UnloadContents for that URL.
    /// </summary>
    public static Dictionary<string, AvatarPieceLoader> requestsInLoading;

    private bool isLoading = false;
    public bool IsLoading
    {
        get { return isLoading; }
        private set { }
    }

    /// <summary>
    /// Keeps the first spelling of each material name and drops later ones equal ignoring case.
    /// Example: Main_001, Main_001_M, Main_001, Main_001_F keeps three.
    /// </summary>
    public AvatarPieceLoader(string bundleName, string rig, string[] materialNames)
    {
        this.bundleName = bundleName;

        List<string> argh = new List<string>();

        for (int x = 0; x < materialNames.Length; ++x)
        {
            bool add = true;
            string key = materialNames[x];
            for (int y = 0; y < argh.Count; ++y )
            {
                string key2 = argh[y];
                if (key.ToLower().Equals(key2.ToLower()) == true)
                {
                    add = false;
                    break;
                }
            }

            if (add == true)
            {
                argh.Add(key);
            }
        }

        this.materialNames = argh.ToArray();
        this.rig = rig;
        // partName is the text after the first '-' without ".assetbundle":
        // "none-generic_hair_001_m" gives "generic_hair_001_m", the key the manager later
        // registers this loader under.
        partName = bundleName.Substring(bundleName.IndexOf('-') + 1).Replace(".assetbundle", string.Empty);
        // materialNames here is the parameter, so the array has a slot per name before duplicates
        // were dropped; with the example above it has four slots and three get used, the rest
        // staying null and skipped later.
        materialRequests = new AssetBundleRequest[materialNames.Length];

        if (AvatarPieceLoader.requestsInLoading == null)
        {
            AvatarPieceLoader.requestsInLoading = new Dictionary<string, AvatarPieceLoader>();
        }
    }

    public void Request()
    {
        // Appends the extension, so bundleName must not include it.
        www = new WWW(AvatarSystemManager.AssetbundleBaseURL + bundleName + ".assetbundle");
    }

    public bool IsBundleLoaded()
    {
        return www.isDone;
    }

    public WWW GetWWW()
    {
        return www;
    }

    public void LoadContents()
    {
        // If another loader registered this URL and has not unloaded it, its download and asset
        // requests are adopted instead of issuing new ones.
        if (AvatarPieceLoader.requestsInLoading.ContainsKey(www.url))
        {
            this.www = AvatarPieceLoader.requestsInLoading[www.url].www;
            this.gameObjectRequest = AvatarPieceLoader.requestsInLoading[www.url].gameObjectRequest;
            this.materialRequests = AvatarPieceLoader.requestsInLoading[www.url].materialRequests;
            boneNameRequest = AvatarPieceLoader.requestsInLoading[www.url].boneNameRequest;
            centererRequest = AvatarPieceLoader.requestsInLoading[www.url].centererRequest;
        }
        else
        {
            if (gameObjectRequest == null)
            {
                gameObjectRequest = www.assetBundle.LoadAsync("rendererobject", typeof(GameObject));
            }

            // On a fresh loader every slot is null, so slot i gets materialNames[i].
            int materialRequestCount = 0;
            foreach (string materialName in materialNames)
            {
                if (materialRequests[materialRequestCount] == null)
                {
                    materialRequests[materialRequestCount] = www.assetBundle.LoadAsync(materialNames[materialRequestCount], typeof(Material));
                    ++materialRequestCount;
                }
            }

            if (boneNameRequest == null)
            {
                boneNameRequest = www.assetBundle.LoadAsync("bonenames", typeof(StringHolder));
            }

            if (centererRequest == null)
            {
                centererRequest = www.assetBundle.LoadAsync("centeringObject", typeof(GameObject));
            }

            // Registers this loader so later loaders of the same URL reuse its requests until
            // UnloadContents.
            AvatarPieceLoader.requestsInLoading.Add(www.url, this);
        }

        isLoading = true;
    }

    /// <summary>
    /// Clears the asset requests, so GetBoneNames and the first GetAvatarPieceData call must come
    /// before this. Unload(false) frees the bundle but keeps assets already loaded from it.
    /// </summary>
    public void UnloadContents()
    {
        boneNameRequest = null;
        centererRequest = null;
		this.materialRequests = null;
		this.gameObjectRequest = null;
        www.assetBundle.Unload(false);

        AvatarPieceLoader.requestsInLoading.Remove(www.url);

        www.Dispose();
        www = null;
    }

    /// <summary>
    /// False until LoadContents runs, then true once every non-null request is done; null material
    /// slots left by duplicate names are logged but do not block.
    /// </summary>
    public bool IsContentsLoaded()
    {
        if (isLoading == false)
        {
            return false;
        }

        if (gameObjectRequest != null && gameObjectRequest.isDone == false)
        {
            return false;
        }

        foreach (AssetBundleRequest request in materialRequests)
        {
            if (request != null)
            {
                if (request.isDone == false)
                {
                    IxnonexDebug.Log("Waiting on: " + bundleName + " in " + materialNames[0]);
                    return false;
                }
            }
            else
            {
                IxnonexDebug.Log("Waiting on NULL material");
            }
        }

        if (boneNameRequest != null && boneNameRequest.isDone == false)
        {
            return false;
        }

        if (gameObjectRequest != null && gameObjectRequest.isDone == false)
        {
            return false;
        }
        
        if (centererRequest != null && centererRequest.isDone == false)
        {
            return false;
        }
        
        return true;
    }
	
	/// <summary>
	/// Valid only between a finished load and UnloadContents, while boneNameRequest is set.
	/// </summary>
	public string[] GetBoneNames()
	{
        StringHolder holder = (StringHolder)boneNameRequest.asset;
        return holder.content;
	}

    /// <summary>
    /// Builds the data once and returns the cached object afterwards, so the first call must follow
    /// a finished load and precede UnloadContents. Example: "nw_rig_001-main_torso_001_m" gives
    /// name "main_torso_001_m", set "main", part "torso", variant "001", gender "m" and an empty
    /// plus marker.
    /// </summary>
    public AvatarPieceData GetAvatarPieceData()
    {
        if (avatarPieceData == null)
        {
            avatarPieceData = new AvatarPieceData();
            avatarPieceData.name = bundleName.Split('-')[1].Replace(".assetbundle", string.Empty);
            avatarPieceData.rig = rig;

            // Hacking this in so that we can equip armor off the server and we don't have to have some new
            // special dictionary that isn't in the database. Anyway, this data gets split out to get the part name and the
            // variant. However, we also want the ability to compare against the "set" in the
            // item data passed back from the server. We need to add the set here so we can
            // still use the quest prefab comparisons
            string[] tokens = avatarPieceData.name.Split('_');
            try
            {
                avatarPieceData.setName = tokens[0];
                avatarPieceData.part = tokens[1];
                avatarPieceData.variant = tokens[2];
            }
            catch (System.Exception)
            {
                avatarPieceData.part = tokens[0];
                avatarPieceData.setName = tokens[1];
                avatarPieceData.variant = tokens[2];
            }

            // Gender defaults to "m" when the name has no fourth token; a fifth token fills plus.
            avatarPieceData.gender = "m";

            if (tokens.Length > 3)
            {
                avatarPieceData.gender = tokens[3];
            }

            avatarPieceData.plus = string.Empty;
            if (tokens.Length > 4)
            {
                avatarPieceData.plus = tokens[4];
            }

            // Same part-to-slot mapping as LoadAvatarParts; unknown parts fall back to
            // SlotAccessory.
            NWEquipmentSlot slot = NWEquipmentSlot.SlotAccessory;
            switch (avatarPieceData.part)
            {
                case "acc":
                    break;
                case "hair":
                    slot = NWEquipmentSlot.SlotHair;
                    break;
                case "head":
                    slot = NWEquipmentSlot.SlotHead;
                    break;
                case "hat":
                    slot = NWEquipmentSlot.SlotHat;
                    break;
                case "torso":
                    slot = NWEquipmentSlot.SlotTorso;
                    break;
                case "legs":
                    slot = NWEquipmentSlot.SlotLegs;
                    break;
                case "shoes":
                    slot = NWEquipmentSlot.SlotShoes;
                    break;
                default:
                    break;
            }

            avatarPieceData.slot = slot;

            StringHolder holder = (StringHolder)boneNameRequest.asset;
            if (holder != null)
            {
                avatarPieceData.boneNames = holder.content;
            }

            avatarPieceData.avatarPiece = gameObjectRequest.asset;
            // Depends on a SkinnedMeshRenderer on the root, which InstantiateNonSkinnedMesh relies
            // on.
            avatarPieceData.skinned = ((GameObject)avatarPieceData.avatarPiece).GetComponent<SkinnedMeshRenderer>() != null;
            // Renames the loaded prefab itself to the piece name.
            avatarPieceData.avatarPiece.name = avatarPieceData.name;
            // A centering object is kept only for skinned pieces.
            if (avatarPieceData.skinned == true && centererRequest.asset != null)
            {
                avatarPieceData.avatarCenterer = centererRequest.asset;
            }

            List<Material> greenPaint = new List<Material>();
            // Keeps the materials that loaded, in request order; empty slots are skipped.
            foreach (AssetBundleRequest request in materialRequests)
            {
                if (request != null && request.asset != null)
                {
                    greenPaint.Add((Material)request.asset);
                }
            }
            avatarPieceData.materials = greenPaint.ToArray();
        }

        if (avatarPieceData.materials == null)
        {
            Debug.LogWarning("Did not find any materials for gameobject: " + avatarPieceData.name);
        }
        return avatarPieceData;
    }
}
