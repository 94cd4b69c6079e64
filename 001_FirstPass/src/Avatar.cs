/*
 * Builds a customizable character from a base skeleton prefab, an optional ragdoll prefab and up
 * to seven equipment-slot pieces, and tints piece textures to a skin colour. The expected order is
 * SetAvatarBase and optionally SetRagdollBase, then InstantiateBase to clone them, then slot
 * changes. SetSlotPiece and SetConfiguration store AvatarPieceData and drop the slot's old
 * GameObject. Rebuild then instantiates every slot whose object is missing, binding skinned meshes
 * to bones by name and parenting rigid meshes under attachment transforms. Loading pieces by asset
 * name is handed to the AvatarHelper found in the scene. Tinting blits each source texture through
 * a tinter material into a RenderTexture cached by texture name in renderTextures, which the
 * avatar and the ragdoll share.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using NinjaWarriorClassLib;
using static Ixnonex.NinjaWarrior.Globals;

public class Avatar
{
	/// <summary>
	/// Snapshot of one transform's local position, rotation and scale; SetToPose matches it back to
	/// live transforms by name, not by reference.
	/// </summary>
	private class AvatarTransform
	{
		public string name;
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Vector3 localScale;
	}
	
	/// <summary>
	/// One cache entry per tinted texture: the source texture, the RenderTexture holding its tinted
	/// copy, and the tinter material whose _SkinColor (and _MaskTex for faces) was fixed when the
	/// entry was made, so a lost RenderTexture can be re-blitted the same way.
	/// </summary>
	private class TintData
	{
		public RenderTexture renderTex;
		public Texture origTex;
		public Material shader;
		public List<Renderer> usedByRenderer = new List<Renderer>();
	}
	
	/// <summary>
	/// Static, so these are looked up once per type and shared by every Avatar; the two masks feed
	/// _MaskTex of the face tinter, chosen by isAvatarFemale.
	/// </summary>
	static Texture tintFaceMaskFemale = (Texture) Resources.Load("VFX/Head_mask_female", typeof(Texture));
	static Texture tintFaceMaskMale = (Texture) Resources.Load("VFX/Head_mask_male", typeof(Texture));
	static Shader shaderTinterBody = Shader.Find("Custom/TinterBody");
	static Shader shaderTinterFace = Shader.Find("Custom/TinterFace");
	static Shader shaderToonLightedFixColor = Shader.Find("Toon/Lighted_FixColor");
	static Shader shaderToonLightedAlpha = Shader.Find("Toon/Lighted_Alpha");
	
	/// <summary>
	/// Templates only; InstantiateBase clones them, and nothing here changes these prefabs
	/// themselves.
	/// </summary>
	GameObject currentBase, ragdollBase;
	
	/// <summary>
	/// Clones made by InstantiateBase. transforms and ragdollTransforms hold every Transform under
	/// each clone, the root included, and serve as the pool from which bones are picked by name.
	/// </summary>
	GameObject instantiatedBase, instantiatedRagdoll;
    /// <summary>
    /// Filled only in Rebuild when a ragdoll clone exists, so it stays null until then.
    /// </summary>
    MeshRenderer[] ragdollMeshRenderers = null;
    Transform[] transforms, ragdollTransforms;
	
	AvatarHelper avatarHelper;
	/// <summary>
	/// Chooses assetNameFemale or assetName in the equip lookups and which face mask new face tint
	/// entries get.
	/// </summary>
	bool isAvatarFemale = true;
	Color avatarSkinColor = new Color(0.91015625f, 0.71484375f, 0.53125f); // Brazil
	
	/// <summary>
	/// Parallel arrays indexed by (int)NWEquipmentSlot, sized 7 in the constructor. Data with a
	/// null object in the same slot marks a piece that Rebuild still has to instantiate.
	/// </summary>
	AvatarPieceData[] avatarPieceData;
	GameObject[] avatarPieceObjects;
	GameObject[] ragdollPieceObjects;
	
	/// <summary>
	/// Pre-filled with seven nulls in the constructor so they can be written by slot index.
	/// </summary>
	List<SkinnedMeshRenderer> avatarRenderers;
	List<SkinnedMeshRenderer> ragdollRenderers;
	
	/// <summary>
	/// Saved from the fresh clone in InstantiateBase; Rebuild snaps to it while an animation is
	/// playing.
	/// </summary>
	List<AvatarTransform> tPoseTransforms;
	List<AvatarTransform> currentTransforms;
	
	// Tint caches
	Dictionary<string, TintData> renderTextures;
	
	//--------------------------------------------------
	// Construction
	//--------------------------------------------------
	
	public Avatar()
	{
		// Every slot accessor indexes with (int)slot, so a slot value outside 0 to 6 throws
		// IndexOutOfRangeException.
		avatarPieceData = new AvatarPieceData[7];
		avatarPieceObjects = new GameObject[7];
		ragdollPieceObjects = new GameObject[7];
		avatarRenderers = new List<SkinnedMeshRenderer>();
		ragdollRenderers = new List<SkinnedMeshRenderer>();
		for(int i=0; i<7; i++) {
			avatarRenderers.Add(null);
			ragdollRenderers.Add(null);
		}
		tPoseTransforms = new List<AvatarTransform>();
		currentTransforms = new List<AvatarTransform>();
		renderTextures = new Dictionary<string, TintData>();
		
		// GameObject.Find returns null when no active object has this name, and the GetComponent
		// call then throws, so the loader object must exist before an Avatar is constructed.
		avatarHelper = GameObject.Find("Avatar Streaming Loader").GetComponent<AvatarHelper>();
	}
	
	//--------------------------------------------------
	// Properties
	//--------------------------------------------------
	
	public GameObject Root {
		// Null until InstantiateBase has run.
		get { return instantiatedBase; }
		private set { }
	}
	
	public GameObject Ragdoll {
		get { return instantiatedRagdoll; }
		private set { }
	}
	
	//--------------------------------------------------
	// Public API
	//--------------------------------------------------
	
	public void AttachToObject(GameObject obj)
	{
		// Does nothing before InstantiateBase or for a null target; assigning transform.parent
		// keeps the avatar's world position.
		if(instantiatedBase != null && obj != null) {
			instantiatedBase.transform.parent = obj.transform;
		}
	}
	
	/// <summary>
	/// Gets the slot piece by name
	/// </summary>
	/// <returns>
	/// The slot piece.
	/// </returns>
	/// <param name='slot'>
	/// Slot.
	/// </param>
	public string GetSlotPiece(NWEquipmentSlot slot)
	{
		// Null for an empty slot; otherwise the piece name, which InstantiateSkinnedMeshRenderer
		// and InstantiateMeshRenderer also give to the built object.
		if(avatarPieceData[(int)slot] == null) {
			return null;
		}
		return avatarPieceData[(int)slot].name;
	}
	
	/// <summary>
	/// Gets the AvatarPieceData for a given slot
	/// </summary>
	/// <returns>
	/// The avatar pieces.
	/// </returns>
	public AvatarPieceData GetSlotPieceData(NWEquipmentSlot slot)
	{
		if(avatarPieceData[(int)slot] == null)
		{
			return null;
		}
		return avatarPieceData[(int)slot];
	}
	
	/// <summary>
	/// Get all current pieces.
	/// </summary>
	/// <returns>
	/// The avatar pieces.
	/// </returns>
	public string[] GetSlotPieces()
	{
		// One entry per slot in slot order, with an empty string for empty slots; for example with
		// only a hat set, six entries are empty and the hat's name sits at the hat index.
		string[] configs = new string[avatarPieceObjects.Length];
		int index = 0;
		foreach(AvatarPieceData piece in avatarPieceData) {
			if(piece != null) { 
                configs[index++] = piece.name;
            } else {
            	configs[index++] = String.Empty;
            }
		}
		return configs;
	}
	
	/// <summary>
	/// Clears the avatar.
	/// </summary>
	public void Clear()
	{
		// Empties every slot and destroys the built objects without rebuilding; the renderer lists
		// keep their old entries until RebuildSkinnedMeshes overwrites them.
		for(int i=0; i<7; i++) {
			avatarPieceData[i] = null;
			GameObject.Destroy(avatarPieceObjects[i]);
			GameObject.Destroy(ragdollPieceObjects[i]);
			avatarPieceObjects[i] = null;
			ragdollPieceObjects[i] = null;
		}
	}
	
	/// <summary>
	/// Utility to set piece from equip. Does lookup from Database instead of forcing the caller to.
	/// </summary>
	/// <param name='slot'>
	/// Slot to pull asset from
	/// </param>
	public void SetSlotPieceFromEquip(NWEquipmentSlot slot)
	{
		// Stays empty when no reference entry is found, which makes SetSlotPiece(slot, name) fall
		// back to the default piece for the current gender.
		string newAvatarAsset = "";
		// Special case: eyes and mouth items
		if (slot == NWEquipmentSlot.SlotEyes || slot == NWEquipmentSlot.SlotMouth)
		{
			// An empty id or an id missing from avatarPartsRef leaves newAvatarAsset empty.
			if (Player.Data.equippedAvatarItems[(int)slot] != MongoDB.Bson.ObjectId.Empty && InventoryManager.Inventory.avatarPartsRef.ContainsKey(Player.Data.equippedAvatarItems[(int)slot]))
			{
				// get the refAvatarPart data for our object and store its asset string
                if (isAvatarFemale)
					newAvatarAsset = InventoryManager.Inventory.avatarPartsRef[Player.Data.equippedAvatarItems[(int)slot]].assetNameFemale;
                else
                    newAvatarAsset = InventoryManager.Inventory.avatarPartsRef[Player.Data.equippedAvatarItems[(int)slot]].assetName;
			}
		}
		// For any other slot, we need to find the instanced avatar part for our item and store the refAvatarPart's asset
		else
		{
			// find the instanced avatar part data for our equipped item
			NWAvatarPartsData avatarPartData = InventoryManager.AvatarParts.GetInvPart(Player.Data.equippedAvatarItems[(int)slot]);
			if (avatarPartData != null && InventoryManager.Inventory.avatarPartsRef.ContainsKey(avatarPartData.refID))
			{
				// get the refAvatarPart data for our instanced avatar part and store its asset string
                if (isAvatarFemale)
					newAvatarAsset = InventoryManager.Inventory.avatarPartsRef[avatarPartData.refID].assetNameFemale;
                else
                    newAvatarAsset = InventoryManager.Inventory.avatarPartsRef[avatarPartData.refID].assetName;
			}
		}
		
		// now set our new gear
		SetSlotPiece(slot, newAvatarAsset);
	}
	
	public void SetSlotPiece(NWEquipmentSlot slot, string name)
	{
		// Null and empty names are treated alike; both overload paths always request a rebuild.
		if(String.IsNullOrEmpty(name)) {
			// Clearing item, set default from setup database
			// (The default item should be a face anyway)
			SetSlotPiece(slot, AvatarHelper.GetDefaultSlotPiece(slot, GetGender()), true);
		} else {
			SetSlotPiece(slot, name, true);
		}
	}
	
	/// <summary>
	/// Sets the slot piece by name.
	/// </summary>
	/// <param name='slot'>
	/// Slot where to insert piece.
	/// </param>
	/// <param name='name'>
	/// Name of the piece.
	/// </param>
	/// <param name='rebuild'>
	/// If true, the avatar mesh will be rebuilt after changing the piece.
	/// </param>
	public void SetSlotPiece(NWEquipmentSlot slot, string name, bool rebuild)
	{
        // Resolving the name to AvatarPieceData is left to AvatarHelper, which receives this
        // avatar and the rebuild flag.
        avatarHelper.SetSlotPiece(this, slot, name, rebuild);
	}
	
	/// <summary>
	/// Sets the slot piece directly with the finished AvatarPieceData.
	/// </summary>
	/// <param name='slot'>
	/// Slot.
	/// </param>
	/// <param name='avatarPiece'>
	/// Avatar piece.
	/// </param>
	public void SetSlotPiece(NWEquipmentSlot slot, AvatarPieceData avatarPiece)
	{
		SetSlotPiece(slot, avatarPiece, true);
	}
	
	/// <summary>
	/// Sets the slot piece directly with the finished AvatarPieceData.
	/// </summary>
	/// <param name='slot'>
	/// Slot.
	/// </param>
	/// <param name='avatarPiece'>
	/// The new AvatarPieceData.
	/// </param>
	/// <param name='rebuild'>
	/// If true the avatar mesh will be rebuilt after changing the piece.
	/// </param>
	public void SetSlotPiece(NWEquipmentSlot slot, AvatarPieceData avatarPiece, bool rebuild)
	{
		// Storing the data and nulling the slot's objects is what makes Rebuild build the new
		// piece, because RebuildSkinnedMeshes instantiates only slots whose object is null.
		avatarPieceData[(int)slot] = avatarPiece;
		
		// Flush object
		if(avatarPieceObjects[(int)slot] != null) {
			// Detaching first takes the old object out of the avatar hierarchy at once, since
			// Destroy removes it only at the end of the frame; a same-frame search under the root
			// would otherwise still find it.
			avatarPieceObjects[(int)slot].transform.parent = null;
			GameObject.Destroy(avatarPieceObjects[(int)slot]);
			avatarPieceObjects[(int)slot] = null;
		}
		if(ragdollPieceObjects[(int)slot] != null) {
			ragdollPieceObjects[(int)slot].transform.parent = null;
			GameObject.Destroy(ragdollPieceObjects[(int)slot]);
			ragdollPieceObjects[(int)slot] = null;
		}
        
		// Passing false lets a caller change several slots and call Rebuild once at the end.
		if(rebuild) {
			Rebuild();
		}
	}
	
	public void SetAvatarBase(GameObject baseObject)
	{
		// Only stored; it takes effect at the next InstantiateBase.
		currentBase = baseObject;
	}
	
	public void SetRagdollBase(GameObject ragdoll)
	{
		ragdollBase = ragdoll;
	}

	//--------------------------------------------------
	// Private
	//--------------------------------------------------

	private void SetToPose(GameObject obj, List<AvatarTransform> trans)
	{
		// Walks the transforms field and copies position, scale and rotation from the first
		// snapshot with the same name; transforms without a matching snapshot keep their current
		// values.
		Transform[] objTransforms = obj.GetComponentsInChildren<Transform>();
		foreach(Transform newT in transforms) {
			foreach(AvatarTransform oldT in trans) {
				if(newT.name == oldT.name) {
					newT.localPosition = oldT.localPosition;
					newT.localScale = oldT.localScale;
					newT.localRotation = oldT.localRotation;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Reads the transforms field, so InstantiateBase assigns that field before calling this;
	/// snapshots keep the array's order.
	/// </summary>
	private List<AvatarTransform> SaveTransforms(GameObject obj)
	{
		List<AvatarTransform> trans = new List<AvatarTransform>();
		Transform[] objTransforms = obj.GetComponentsInChildren<Transform>();
		
		foreach(Transform t in transforms)
		{
			AvatarTransform a = new AvatarTransform();
			a.name = t.name;
			a.localPosition = t.localPosition;
			a.localRotation = t.localRotation;
			a.localScale = t.localScale;
			trans.Add(a);
		}
		
		return trans;
	}
	
	/// <summary>
	/// Defaults: materials are instanced and the stored skin colour is used.
	/// </summary>
	public void Rebuild()
	{
        Rebuild(true, avatarSkinColor);
	}
	
	public void Rebuild(bool instanceMaterials)
	{
		Rebuild(instanceMaterials, avatarSkinColor);
	}
	
	public void Rebuild(bool instanceMaterials, Color skinColor)
	{
		// Nothing can be built before InstantiateBase, so Rebuild is a no-op until then.
		if(instantiatedBase == null) 
        {
            return; // Can't rebuild anything yet
        }
		
		// Save render layer
		int layer = Root.layer;
		
		// Ensure all items are active before we go
		foreach(GameObject obj in avatarPieceObjects) 
        {
            // Every built piece is shown again first, so a hair or head hidden by an earlier hat
            // reappears unless the hat check below hides it again.
            if(obj != null) 
            {
                Renderer rend = obj.GetComponent<Renderer>();
                if(rend != null) 
                {
                    rend.enabled = true;
                }
            }
		}
		foreach(AvatarPieceData piece in avatarPieceData)
        {
			if (piece != null)
			{
                // The piece's source asset is re-enabled as well, because the hat check below may
                // disable the asset's renderer when the slot has no object yet, and an object
                // instantiated from it copies that disabled state.
                Renderer rend = ((GameObject)piece.avatarPiece).GetComponent<Renderer>();
                if (rend != null)
                {
                    rend.enabled = true;
                }
			}
		}
		
		// Check if piece hides hair or head
		if(avatarPieceData[(int)NWEquipmentSlot.SlotHat] != null) {
			// Only the hat slot's reference entry is consulted; hideHair and hideHead disable the
			// built hair or head object, or the source asset if that slot is not built yet, so its
			// copy starts hidden.
			NWRefAvatarPartData headItem = InventoryManager.Inventory.GetAvatarPartFromAssetName(avatarPieceData[(int)NWEquipmentSlot.SlotHat].name);		
            if(headItem != null) {
                if(headItem.hideHair) {
                   if(avatarPieceObjects[(int)NWEquipmentSlot.SlotHair] != null) {
                        avatarPieceObjects[(int)NWEquipmentSlot.SlotHair].GetComponent<Renderer>().enabled = false;
                   } else if(avatarPieceData[(int)NWEquipmentSlot.SlotHair] != null) {
                        ((GameObject)avatarPieceData[(int)NWEquipmentSlot.SlotHair].avatarPiece).GetComponent<Renderer>().enabled = false;
                   }
               }
               if(headItem.hideHead) {
                   if(avatarPieceObjects[(int)NWEquipmentSlot.SlotHead] != null) {
                        avatarPieceObjects[(int)NWEquipmentSlot.SlotHead].GetComponent<Renderer>().enabled = false;
                   } else if(avatarPieceData[(int)NWEquipmentSlot.SlotHead] != null) {
                        ((GameObject)avatarPieceData[(int)NWEquipmentSlot.SlotHead].avatarPiece).GetComponent<Renderer>().enabled = false;
                   }
               }
            }
		}

		// Kill the animation state, otherwise we won't be able to create the mesh correctly
		Animation anim = instantiatedBase.GetComponent<Animation>();
		Dictionary<string, float> weights = new Dictionary<string, float>();
        Vector3 prevLocalScale = Vector3.one;
		bool wasPlaying = false;
		// Bones are reset to the saved T-pose only while an Animation is playing; otherwise new
		// skinned pieces are bound to the current pose.
		if(anim && anim.isPlaying) {
            prevLocalScale = instantiatedBase.transform.localScale;
			SetToPose(instantiatedBase, tPoseTransforms);
			wasPlaying = true;
		}
		// When playing, scale is read before SetToPose and rotation after it; transforms includes
		// the root itself, so SetToPose has already set the root's rotation to its saved value.
		Quaternion rot = instantiatedBase.transform.localRotation;
		
		if(!wasPlaying) {
            prevLocalScale = instantiatedBase.transform.localScale;
		}
		
		Transform avatarParent = instantiatedBase.transform.parent;
		
		// Save scale value and remove parent
		instantiatedBase.transform.parent = null;
		// With no parent, unit scale and identity rotation, the pieces instantiated below and
		// given identity local transforms are placed in an unscaled, unrotated frame.
		instantiatedBase.transform.localScale = Vector3.one;
		instantiatedBase.transform.localRotation = Quaternion.identity;
		avatarRenderers = RebuildSkinnedMeshes(avatarRenderers, avatarPieceObjects, transforms, instantiatedBase.transform, instanceMaterials);
        foreach (SkinnedMeshRenderer rend in avatarRenderers)
        {
            if (rend != null)
            {
                // Applied to every non-null slot renderer, old and new, so their bounds keep
                // updating while they are off screen.
                rend.updateWhenOffscreen = true;
            }
        }

		// Restore saved data
		instantiatedBase.transform.parent = avatarParent;
		// Parent, scale and rotation go back to what they were before the rebuild.
		instantiatedBase.transform.localScale = prevLocalScale;
		instantiatedBase.transform.localRotation = rot;
		
		// Same procedure for ragdoll
		if(instantiatedRagdoll != null) {
			// Fix rendering when not visible
			instantiatedRagdoll.SetActive(true);
            // The ragdoll is activated for the rebuild and deactivated afterwards, so it ends
            // inactive whatever its previous state; only its scale is reset, not its rotation or
            // parent.
            prevLocalScale = instantiatedRagdoll.transform.localScale;
			instantiatedRagdoll.transform.localScale = Vector3.one;
			ragdollRenderers = RebuildSkinnedMeshes(ragdollRenderers, ragdollPieceObjects, ragdollTransforms, instantiatedRagdoll.transform, instanceMaterials); 
			ragdollMeshRenderers = instantiatedRagdoll.GetComponentsInChildren<MeshRenderer>();
            
            instantiatedRagdoll.transform.localScale = prevLocalScale;
			instantiatedRagdoll.SetActive(false);
		}
		
		// Only stores the colour; textures already in the cache keep the colour they were blitted
		// with.
		SetSkinColorOnly(skinColor);
		
		avatarHelper.ForeUpdateTextures(this);
		
		// Puts the layer read from Root at the start back on the whole hierarchy, replacing layer
		// 10 that RebuildSkinnedMeshes gives new pieces.
		UIUtils.AssignLayerRecursively(Root.transform, layer);

        // Runs only when the menu's avatar stage exists and the inventory menu has flagged its
        // mirror for re-enabling.
        if (MainMenu.avatarStage != null && Menu_InventoryBase.reenableStageMirror)
        {
            Menu_InventoryBase.EnableStageMirror(true);
        }
	}
	
	/// <summary>
	/// Same as the five-argument overload with materials instanced.
	/// </summary>
	private List<SkinnedMeshRenderer> RebuildSkinnedMeshes(List<SkinnedMeshRenderer> rendererList, GameObject[] pieceObjects, Transform[] bones, Transform parent)
	{
		return RebuildSkinnedMeshes(rendererList, pieceObjects, bones, parent, true);
	}
	
	private List<SkinnedMeshRenderer> RebuildSkinnedMeshes(List<SkinnedMeshRenderer> rendererList, GameObject[] pieceObjects, Transform[] smrBones, Transform root, bool instanceMaterials)
	{
		// Attachment points on the avatar root
		Transform accRoot = FindChildByName(root, "Backpack");
		// FindChildByName matches by prefix, so the first transform in depth-first order whose
		// name starts with Backpack or Head is used; when none matches the root is null and pieces
		// sent there end up unparented.
		Transform headRoot = FindChildByName(root, "Head");		
		List<Transform> smBones = new List<Transform>();
		
		// First pass: refreshes rendererList from skinned pieces whose object already exists, so
		// kept objects stay in the list. The index comes from data.slot, not from the position in
		// avatarPieceData.
		foreach(AvatarPieceData data in avatarPieceData)
		{
			if(data == null) {
				continue; // Empty slot
			}
			if(!data.skinned) {
				continue; // Accessoires etc. are never skinned
			}
			int slot = (int)data.slot;
			if(pieceObjects[slot] == null) {
				continue;
			}
			rendererList[slot] = pieceObjects[slot].GetComponent<SkinnedMeshRenderer>();
		}
		
		foreach(AvatarPieceData data in avatarPieceData)
		{
			if(data == null) {
				continue; // Empty slot
			}
			int slot = (int)data.slot;
			// Only slots with no built object are instantiated; kept objects are left as they are.
			if(pieceObjects[slot] != null) {
				continue;
			}
			
			// each avatar piece needs a parent
			Transform myParent = root;		// parent := root
			Renderer renderer = null;
			if(data.skinned) {
				SkinnedMeshRenderer rend = InstantiateSkinnedMeshRenderer(data, instanceMaterials);
				renderer = rend;
				
				// Find correct bones
				smBones.Clear();
				// Bones are collected in data.boneNames order, taking the first transform in
				// smrBones with that name; a name with no match adds no entry to the array given
				// to rend.bones.
				foreach(string boneName in data.boneNames) {
					foreach(Transform t in smrBones) {
						if(t.name == boneName) {
							smBones.Add(t);
							break;
						}
					}
				}
				rend.bones = smBones.ToArray();
				rendererList[slot] = rend;
								
				// Set avatar piece's parent
				((Component) renderer).transform.parent = myParent;
			} else {
				MeshRenderer rend = InstantiateMeshRenderer(data, instanceMaterials);
				renderer = rend;
				
				// parent decided by the piece's part name
				if (data.part.IndexOf("acc", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					// Tested in this order on the part name, ignoring case: "acc" goes to the
					// Backpack transform, "head", "hair" or "hat" to the Head transform, anything
					// else stays on root. For example, part "HatAcc" contains "acc" and lands on
					// Backpack.
					myParent = accRoot;
				}
				else if (data.part.IndexOf("head", StringComparison.OrdinalIgnoreCase) >= 0)
				{	// reassign parent to head
					myParent = headRoot;
				}
				else if (data.part.IndexOf("hair", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					myParent = headRoot;
				}
				else if (data.part.IndexOf("hat", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					myParent = headRoot;
				}
				
				// Set avatar piece's parent
				((Component) renderer).transform.parent = myParent; 
				((Component) renderer).transform.localPosition = Vector3.zero;
                ((Component) renderer).transform.localRotation = Quaternion.identity;
				((Component) renderer).transform.localScale = Vector3.one;
			}
			
			((Component) renderer).gameObject.layer = 10;

			// Recording the object marks the slot as built for the next Rebuild and lets
			// SetSlotPiece and Clear destroy it later.
			pieceObjects[slot] = ((Component) renderer).gameObject;
		}
		return rendererList;
	}
	
	/// <summary>
	/// currentBase must be set by SetAvatarBase first. Each call makes new clones and replaces the
	/// stored references.
	/// </summary>
	public void InstantiateBase()
	{
		instantiatedBase = (GameObject) GameObject.Instantiate(currentBase);
		instantiatedBase.name = "Avatar";
		// transforms is assigned before SaveTransforms, which reads it, so the saved T-pose comes
		// from the freshly cloned hierarchy.
		transforms = instantiatedBase.GetComponentsInChildren<Transform>();
		tPoseTransforms = SaveTransforms(instantiatedBase);
		// The ragdoll is optional; without it Rebuild skips the ragdoll steps and
		// ragdollTransforms stays unset.
		if(ragdollBase != null) {
			instantiatedRagdoll = (GameObject) GameObject.Instantiate(ragdollBase);
			instantiatedRagdoll.name = "Ragdoll";
			ragdollTransforms = instantiatedRagdoll.GetComponentsInChildren<Transform>();

		}
        
	}
	
	// Scale relative to "compression"
	public void  RecursiveScaleChildrensPositions(GameObject root, float scaleFactor)
	{
		// Multiplies the local position of the given object and of every descendant, depth-first;
		// with factor 0.5 a child at (0, 2, 0) moves to (0, 1, 0). Rotations and scales are
		// untouched.
		root.transform.localPosition *= scaleFactor;
		
		int childCount = root.transform.GetChildCount();
		for(int i = 0; i < childCount; i++)
		{
			RecursiveScaleChildrensPositions(root.transform.GetChild(i).gameObject, scaleFactor);
		}
	}

	public Transform FindChildByName(Transform root, string name)
	{
		// Depth-first prefix match that includes root itself: searching "Head" accepts "Head" or
		// "Head_end" but not "L_Head". An empty name matches root at once.
		if(root.name.IndexOf(name) == 0) {
			return root;
		}
		int childCount = root.GetChildCount();
		Transform tran = null;
		for(int i=0; i < childCount; i++)
		{
			tran = FindChildByName(root.GetChild(i), name);
			if(tran != null) {
				return tran;
			}
		}
		
		return null;
	}

	public Transform FindChildByCloseName(Transform root, string name)
	{
		// Like FindChildByName but accepts the name anywhere, so "L_Head" matches "Head" here.
		if(root.name.IndexOf(name) >= 0) {
			return root;
		}
		int childCount = root.GetChildCount();
		Transform tran = null;
		for(int i=0; i < childCount; i++)
		{
			tran = FindChildByCloseName(root.GetChild(i), name);
			if(tran != null) {
				return tran;
			}
		}
		
		return null;
	}

	public SkinnedMeshRenderer InstantiateSkinnedMeshRenderer(AvatarPieceData data)
	{
		// Same as the two-argument overload with materials instanced.
		return InstantiateSkinnedMeshRenderer(data, true);
	}
	
	public SkinnedMeshRenderer InstantiateSkinnedMeshRenderer(AvatarPieceData data, bool instanceMaterials)
	{
		GameObject obj = (GameObject) GameObject.Instantiate(data.avatarPiece);
		obj.name = data.name;
		
		// mat only supplies the toon shader to the materials below.
		Material mat = new Material(shaderToonLightedFixColor);
		if(instanceMaterials) {
			// With instanceMaterials true the renderer gets data.materials as shared materials,
			// and the shader is switched on those Material objects themselves, so every piece
			// built from the same data shares them.
			obj.renderer.materials = data.materials;
			obj.renderer.sharedMaterials = data.materials;
			foreach(Material m in data.materials) {
				m.shader = mat.shader;
			}
		} else {
			// With instanceMaterials false each source material gets a fresh toon copy with its
			// properties copied over, and data.materials is left unchanged.
			int i = 0;
			Material[] mats = new Material[data.materials.Length];
			foreach(Material m in data.materials) {
				Material instMat = new Material(mat.shader);
				instMat.CopyPropertiesFromMaterial(m);
				mats[i++] = instMat;
			}
			obj.renderer.materials = mats;
		}
		SkinnedMeshRenderer rend = (SkinnedMeshRenderer) obj.renderer;
		// Each vertex is skinned by at most two bones.
		rend.quality = SkinQuality.Bones2;

        // The piece is tinted when it is created, using the skin colour stored at that moment.
        SetSkinColorOnRender(data, rend);
		
		return rend;
	}
	
	public MeshRenderer InstantiateMeshRenderer(AvatarPieceData data)
	{
		return InstantiateMeshRenderer(data, true);
	}
	
	public MeshRenderer InstantiateMeshRenderer(AvatarPieceData data,  bool instanceMaterials)
	{
		GameObject obj = (GameObject) GameObject.Instantiate(data.avatarPiece);
		obj.name = data.name;
		
		Material mat = new Material(shaderToonLightedFixColor);;
		if(instanceMaterials) {
			obj.renderer.materials = data.materials;
			obj.renderer.sharedMaterials = data.materials;
			foreach(Material m in data.materials) {
				m.shader = mat.shader;
			}
		} else {
			int i = 0;
			Material[] mats = new Material[data.materials.Length];
			foreach(Material m in data.materials) {
				Material instMat = new Material(mat.shader);
				instMat.CopyPropertiesFromMaterial(m);
				// Unlike the skinned version, the copy keeps the source material's name, which
				// SetSkinColorMeshRenderers and SetSkinColorRagdoll test for "Head".
				instMat.name = m.name;
				mats[i++] = instMat;
			}
			obj.renderer.materials = mats;
		}
		
        SetSkinColorOnRender(data, obj.renderer);

		// The cast assumes the prefab's renderer is a MeshRenderer; any other type throws
		// InvalidCastException.
		return (MeshRenderer) obj.renderer;
	}
	
	public void SetConfigFromEquip(List<MongoDB.Bson.ObjectId> equippedItems)
	{
		// Unresolved slots stay null and are passed on that way, and more than seven entries in
		// equippedItems throw IndexOutOfRangeException.
		string[] configurationAssetNames = new string[7];

		// get all the avatar part assets for our equipped gear
		for(int i = 0; i < equippedItems.Count; i++)
		{
			// we need to perform a special lookup to get eyes and mouth items
			if (equippedItems[i] != MongoDB.Bson.ObjectId.Empty && (i == (int)NWEquipmentSlot.SlotEyes || i == (int)NWEquipmentSlot.SlotMouth))
			{
				// An id not in the reference table leaves the slot empty, as in SetSlotPieceFromEquip.
				if (!InventoryManager.Inventory.avatarPartsRef.ContainsKey(equippedItems[i]))
					continue;
                if (isAvatarFemale)
					configurationAssetNames[i] = InventoryManager.Inventory.avatarPartsRef[equippedItems[i]].assetNameFemale;
                else
                    configurationAssetNames[i] = InventoryManager.Inventory.avatarPartsRef[equippedItems[i]].assetName;
			}
			// for any other item, we need to lookup the avatar part data of the inventory item to find the actual asset name
			else
			{
				// An empty id on eyes or mouth fails the check above and comes here, through
				// GetInvPart.
				NWAvatarPartsData avatarPartData= InventoryManager.AvatarParts.GetInvPart(equippedItems[i]);
				if (avatarPartData != null && InventoryManager.Inventory.avatarPartsRef.ContainsKey(avatarPartData.refID))
                    if (isAvatarFemale)
					    configurationAssetNames[i] = InventoryManager.Inventory.avatarPartsRef[avatarPartData.refID].assetNameFemale;
                    else
					    configurationAssetNames[i] = InventoryManager.Inventory.avatarPartsRef[avatarPartData.refID].assetName;
			}
		}
		// SetConfiguration clears every slot before the new names are applied.
		SetConfiguration(configurationAssetNames);
	}
	
	public void SetConfiguration(string[] configurationList)
	{
		// A null or empty list leaves the current pieces in place; any other list destroys all
		// built pieces before the helper loads the new set.
		if(configurationList == null || configurationList.Length == 0) {
			return;
		} 
		
		Clear();

		avatarHelper.SetConfiguration(this, configurationList);
	}
	
	public void SetAlpha(float alpha)
	{
		IxnonexDebug.Log(">>>>>>>>> SET ALPHA " + instantiatedBase.name);
		// The material only supplies the alpha toon shader.
		Material cachedUberMaterial = new Material(shaderToonLightedAlpha);
		
		Renderer[] renderers = instantiatedBase.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in renderers) {
			// Every material on every renderer under the base, pieces included, is switched to the
			// alpha shader; _Color keeps its RGB and takes the new alpha, so (1, 1, 1, 1) with
			// alpha 0.5 becomes (1, 1, 1, 0.5).
			foreach (Material m in r.materials) {
				m.shader = cachedUberMaterial.shader;
				Color matColor = m.GetColor("_Color");
				matColor.a = alpha;
				m.SetColor("_Color", matColor);
			}
		}
		
		// The ragdoll branch covers both the skinned renderers from Rebuild and the mesh renderers
		// found there.
		if(ragdollBase != null) {
			foreach(Renderer r in ragdollRenderers) {
				if(r != null) {
					foreach(Material m in r.materials) {
						m.shader = cachedUberMaterial.shader;
						Color matColor = m.GetColor("_Color");
						matColor.a = alpha;
						m.SetColor("_Color", matColor);
					}
				}
			}
			
			foreach(Renderer r in ragdollMeshRenderers) {
				if(r != null) {
					foreach(Material m in r.materials) {
						m.shader = cachedUberMaterial.shader;
						Color matColor = m.GetColor("_Color");
						matColor.a = alpha;
						m.SetColor("_Color", matColor);
					}
				}
			}
		}
	}

	public void SetSkinColorOnly(Color skinColor)
	{
		// New tint entries use this colour; textures already cached keep their colour until their
		// entries are removed by ResetSkinColor or ResetSkinColorOnPart.
		avatarSkinColor = skinColor;
	}
	
	public void SetSkinColorSkinRenderers()
	{
		// Tints the main texture of every material on each slot's skinned renderer, creating cache
		// entries with the body tinter.
		foreach(SkinnedMeshRenderer r in avatarRenderers) 
        {
			if(r == null) 
            {
				continue;
			}
			foreach(Material m in r.materials) 
            {
				if(m != null && m.mainTexture != null)
                {
					// The key is the texture's name. The RenderTexture gets the same name and
					// replaces mainTexture, so a later pass over the same material finds the entry
					// instead of tinting the tinted copy. Textures sharing a name share one entry.
					if(!renderTextures.ContainsKey(m.mainTexture.name)) 
                    {
						IxnonexDebug.Log(">>> CREATE " + m.mainTexture.name);
						TintData td = new TintData();
						Material tintMaterial = new Material(shaderTinterBody);
						tintMaterial.SetColor("_SkinColor", avatarSkinColor);
						tintMaterial.name = m.mainTexture.name;
						td.shader = tintMaterial;
						td.origTex = m.mainTexture;
						// Same size as the source and no depth buffer; a 512 x 256 source gives a
						// 512 x 256 RenderTexture.
						td.renderTex = new RenderTexture(m.mainTexture.width, m.mainTexture.height, 0);
						td.renderTex.name = m.mainTexture.name;
						td.renderTex.Create();
						Graphics.SetRenderTarget(td.renderTex);
						// Blit draws the source through the tint material, which receives it as
						// _MainTex.
						Graphics.Blit(m.mainTexture, td.renderTex, tintMaterial);
						m.mainTexture = td.renderTex;
						renderTextures.Add(m.mainTexture.name, td);
					} 
                    else 
                    {
						TintData td = renderTextures[m.mainTexture.name];
						IxnonexDebug.Log(">>> REUSE " + td.origTex.name);
						// The copy is re-blitted only when the RenderTexture is not created;
						// otherwise its current contents are reused.
						if(!td.renderTex.IsCreated()) {
							Graphics.SetRenderTarget(td.renderTex);
							Graphics.Blit(td.origTex, td.renderTex, td.shader);
						}
						m.mainTexture = td.renderTex;
					}
				}
			}
		}
	}
	
	public void SetSkinColorMeshRenderers()
	{
		// Face mask?
		MeshRenderer[] renderers = instantiatedBase.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer r in renderers) 
        {
			// Only mesh renderers whose first material name contains "Head", case-sensitive, are
			// tinted here, with the face tinter.
			if(r.material.name.Contains("Head") == false) 
            {
                continue;

            }
            else
            {
                foreach (Material m in r.materials)
                {
                    if (m != null)
                    {
                        if (!renderTextures.ContainsKey(m.mainTexture.name))
                        {
                            IxnonexDebug.Log(">>> CREATE " + m.mainTexture.name);
                            TintData td = new TintData();
                            Material tintMaterial = new Material(shaderTinterFace);
                            tintMaterial.SetColor("_SkinColor", avatarSkinColor);
                            tintMaterial.name = m.mainTexture.name;
                            // The mask is fixed when the entry is created; a later SetGender does
                            // not change existing entries.
                            if (!isAvatarFemale)
                                tintMaterial.SetTexture("_MaskTex", tintFaceMaskMale);
                            else
                                tintMaterial.SetTexture("_MaskTex", tintFaceMaskFemale);
                            td.shader = tintMaterial;
                            td.origTex = m.mainTexture;
                            td.renderTex = new RenderTexture(m.mainTexture.width, m.mainTexture.height, 0);
                            td.renderTex.name = m.mainTexture.name;
                            td.renderTex.Create();
                            Graphics.SetRenderTarget(td.renderTex);
                            Graphics.Blit(m.mainTexture, td.renderTex, tintMaterial);
                            m.mainTexture = td.renderTex;
                            renderTextures.Add(m.mainTexture.name, td);
                        }
                        else
                        {
                            TintData td = renderTextures[m.mainTexture.name];
                            IxnonexDebug.Log(">>> REUSE " + td.origTex.name);
                            if (!td.renderTex.IsCreated())
                            {
                                Graphics.SetRenderTarget(td.renderTex);
                                Graphics.Blit(td.origTex, td.renderTex, td.shader);
                            }
                            m.mainTexture = td.renderTex;
                        }
                    }
                }
			}
		}
	}
	
	public void SetSkinColorRagdoll()
	{
		// The ragdoll never creates entries, only reuses those the avatar made for the same
		// texture names, so it has to be tinted after the avatar; a missing entry logs an error
		// and leaves that texture as it is.
		if(instantiatedRagdoll != null) {
			// Body colors	
			foreach(SkinnedMeshRenderer r in ragdollRenderers) {
				if(r == null) {
					continue;
				}
				foreach(Material m in r.materials) {
					if(m != null && m.mainTexture != null) {
						if(!renderTextures.ContainsKey(m.mainTexture.name)) {
							IxnonexDebug.LogError("Ragdoll uses a different Material than avatar " + m.mainTexture.name);
						} else {
							TintData td = renderTextures[m.mainTexture.name];
							if(!td.renderTex.IsCreated()) {
								Graphics.SetRenderTarget(td.renderTex);
								Graphics.Blit(td.origTex, td.renderTex, td.shader);
							}
							m.mainTexture = td.renderTex;
						}
					}
				}
			}
			// Face mask?
			foreach(MeshRenderer r in ragdollMeshRenderers) {
				if(r == null) {
					continue;
				}
				// Same "Head" filter on the first material as for the avatar's mesh renderers.
				if(r.material.name.Contains("Head") == false) {
					continue;
				}
				foreach(Material m in r.materials) {
					if(m != null && m.mainTexture != null) {
						if(!renderTextures.ContainsKey(m.mainTexture.name)) {
							IxnonexDebug.LogError("Ragdoll uses a different Material than avatar " + m.mainTexture.name);
						} else {
							TintData td = renderTextures[m.mainTexture.name];
							if(!td.renderTex.IsCreated()) {
								Graphics.SetRenderTarget(td.renderTex);
								Graphics.Blit(td.origTex, td.renderTex, td.shader);
							}
							m.mainTexture = td.renderTex;
						}
					}
				}
			}
		}
	}
	
	public void RestoreSkinColor()
	{
		// Re-blits every entry from its source through its own tint material, so the colour fixed
		// at creation is used, not the current avatarSkinColor.
		foreach(TintData td in renderTextures.Values) {
			IxnonexDebug.Log(">>> RESTORE COLOR " + td.renderTex.name);
			Graphics.SetRenderTarget(td.renderTex);
			Graphics.Blit(td.origTex, td.renderTex, td.shader);
		}
	}
	
	public void ResetSkinColor()
	{
		List<RenderTexture> releaseList = new List<RenderTexture>();
		
		// Restore all of the instantiated avatar's renderers
		// (There is no reason to reset updated pieces,
		// since we match both meshes and textures to the avatar colour)
		Renderer[] renderers = instantiatedBase.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in renderers) {
			foreach(Material m in r.materials) {
				if(m == null) {
					continue;
				}
				foreach(TintData td in renderTextures.Values) {
					// A RenderTexture used by several materials is added once per material, so
					// releaseList can hold duplicates.
					if(td.renderTex == m.mainTexture) {
						IxnonexDebug.Log(">>> RESET " + td.renderTex.name + " | " + m.mainTexture.name);
						m.mainTexture = td.origTex;
						releaseList.Add(td.renderTex);
					}
				}
			}
		}
		
		// After this the cache is empty, so the next tint call creates fresh entries with the
		// colour and gender stored at that time.
		avatarHelper.FlushRenderTextures(releaseList);
		renderTextures.Clear();
	}
	
	public void SetSkinColorOnRender(AvatarPieceData part, Renderer rend)
	{
        // Nothing happens when the piece keeps the default skin colour or a screenshot is being
        // exported. Otherwise a MeshRenderer always takes this body pass, a skinned piece with
        // toTint false takes it too, and a skinned piece with toTint true skips it and is
        // face-tinted below.
        if (part.defaultSkinColor == false && TakeScreenshot.exportingScreenshot == false && !(part.toTint && rend.GetType() == typeof(UnityEngine.SkinnedMeshRenderer)))
        {
            //------------------ tint other body parts &&  head

            foreach (Material mtl in rend.materials)
            {
                if (mtl != null && mtl.mainTexture != null)
                {
                    if (!renderTextures.ContainsKey(mtl.mainTexture.name))
                    {
                        TintData td = new TintData();

                        String shaderString = "Custom/TinterBody";

                        Material tintMaterial = new Material(Shader.Find(shaderString));
                        tintMaterial.SetColor("_SkinColor", avatarSkinColor);
                        tintMaterial.name = mtl.mainTexture.name;
                        td.shader = tintMaterial;

                        td.origTex = mtl.mainTexture;
                        td.renderTex = new RenderTexture(mtl.mainTexture.width, mtl.mainTexture.height, 0);
                        td.renderTex.name = mtl.mainTexture.name;
                        td.renderTex.Create();
                        Graphics.SetRenderTarget(td.renderTex);
                        Graphics.Blit(mtl.mainTexture, td.renderTex, tintMaterial);
                        mtl.mainTexture = td.renderTex;
                        renderTextures.Add(mtl.mainTexture.name, td);
                    }
                    else
                    {
                        TintData td = renderTextures[mtl.mainTexture.name];
                        if (!td.renderTex.IsCreated())
                        {
                            Graphics.SetRenderTarget(td.renderTex);
                            Graphics.Blit(td.origTex, td.renderTex, td.shader);
                        }

                        mtl.mainTexture = td.renderTex;
                    }
                }
            }
        }
        if (part.defaultSkinColor == false && TakeScreenshot.exportingScreenshot == false)
        {	//------ for body only ----------------------------
            // This second pass is for skinned parts flagged toTint, which the body pass above
            // leaves to it, so their textures get the face shader and its mask.
            if (rend.GetType() == typeof(UnityEngine.SkinnedMeshRenderer))
            {
                // head color
                foreach (Material mtl in rend.materials)
                {
                    if (mtl != null && mtl.mainTexture != null)
                    {
                        if (part.toTint)
                        {
                            // When the texture is already cached, for example body-tinted by
                            // another piece, that entry and its shader are reused, so whichever
                            // pass first tints a texture name decides its shader.
                            if (!renderTextures.ContainsKey(mtl.mainTexture.name))
                            {
                                TintData td = new TintData();

                                String shaderString = "Custom/TinterFace";

                                Material tintMaterial = new Material(Shader.Find(shaderString));
                                tintMaterial.SetColor("_SkinColor", avatarSkinColor);
                                tintMaterial.name = mtl.mainTexture.name;
                                if (!isAvatarFemale)
                                    tintMaterial.SetTexture("_MaskTex", tintFaceMaskMale);
                                else
                                    tintMaterial.SetTexture("_MaskTex", tintFaceMaskFemale);
                                td.shader = tintMaterial;

                                td.origTex = mtl.mainTexture;
                                td.renderTex = new RenderTexture(mtl.mainTexture.width, mtl.mainTexture.height, 0);
                                td.renderTex.name = mtl.mainTexture.name;
                                td.renderTex.Create();
                                Graphics.SetRenderTarget(td.renderTex);
                                Graphics.Blit(mtl.mainTexture, td.renderTex, tintMaterial);
                                mtl.mainTexture = td.renderTex;

                                renderTextures.Add(mtl.mainTexture.name, td);
                            }
                            else
                            {
                                TintData td = renderTextures[mtl.mainTexture.name];
                                if (!td.renderTex.IsCreated())
                                {
                                    Graphics.SetRenderTarget(td.renderTex);
                                    Graphics.Blit(td.origTex, td.renderTex, td.shader);
                                }
                                mtl.mainTexture = td.renderTex;
                            }
                        }
                    }
                }
            }
        }
	}
	
	public void ResetSkinColorOnPart(AvatarPieceData part)
	{
        // Does nothing during a screenshot export, which also skips tinting in
        // SetSkinColorOnRender.
        if (TakeScreenshot.exportingScreenshot == false)
        {
            List<RenderTexture> releaseList = new List<RenderTexture>();

            // Restore all of the instantiated avatar's renderers
            // (There is no reason to reset updated pieces,
            // since we match both meshes and textures to the avatar colour)
            if (part != null && avatarPieceObjects[(int)part.slot] != null)
            {
                // Only renderers under this slot's built object are restored.
                Renderer[] rendLocal = avatarPieceObjects[(int)part.slot].GetComponentsInChildren<Renderer>();
                foreach (Renderer r in rendLocal)
                {
                    foreach (Material m in r.materials)
                    {
                        if (m == null)
                        {
                            continue;
                        }
                        foreach (TintData td in renderTextures.Values)
                        {
                            if (td.renderTex == m.mainTexture)
                            {
                                IxnonexDebug.Log(">>> RESET " + td.renderTex.name + " | " + m.mainTexture.name);
                                m.mainTexture = td.origTex;
                                releaseList.Add(td.renderTex);
                            }
                        }
                    }
                }
            }
            else
            {
                IxnonexDebug.Log("Invalid input for ResetSkinColorOnPart");
            }

            // The whole cache is cleared, including other parts' entries, and this also happens
            // after the invalid-input log, with an empty release list.
            avatarHelper.FlushRenderTextures(releaseList);
            renderTextures.Clear();
        }
	}
	
	public Color GetSkinColor()
	{
		return avatarSkinColor; // Brazil
	}
	
	public void SetGender(bool femaleAvatar)
	{
		// Only stored; it affects later equip lookups and newly created face tint entries, and
		// nothing is rebuilt.
		isAvatarFemale
			 = femaleAvatar;
	}

    public bool GetGender()
    {
        return isAvatarFemale;
    }

	/// <summary>
	/// Lets an Avatar be used where a GameObject is expected; a null avatar gives null, and an
	/// avatar before InstantiateBase gives its null Root.
	/// </summary>
	public static implicit operator GameObject(Avatar avatar)
	{
		if(avatar == null) {
			return null;
		}
		return avatar.Root;
	}
}
