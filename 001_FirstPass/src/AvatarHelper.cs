/*
 * Starts coroutines that change avatar pieces and configurations, fetching each piece by name
 * through AvatarSystemManager.Instance.RequestSlotPiece and polling once per frame until the
 * request is no longer pending. Coroutines are started by method name, so the stop methods can
 * stop them by name; the queues only record how many were started. A static abort flag lets
 * PreventQueueing cut short piece requests that are still polling. The opponent and gender
 * coroutines wait until AvatarStreamingLoader has no pending requests before changing layers or
 * menus. Other helpers release render textures after a frame and spread skin colour updates over
 * time.
 */
using System.Collections.Generic;
using UnityEngine;

using NinjaWarriorClassLib;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class AvatarHelper : MonoBehaviour
{
	/// <summary>
	/// Only the count of these handles matters, because StopSetConfigCo stops coroutines by name,
	/// not by handle.
	/// </summary>
	private Queue<Coroutine> setConfigCoroutines = new Queue<Coroutine>();
	private Queue<Coroutine> setSlotPieceCoroutines = new Queue<Coroutine>();

	public AvatarHelper() { }

	/// <summary>
	/// Indexed by slot value and walked in step with configuration lists. Entries 0 and 1 are
	/// empty, so those positions have no default piece; index 2 gives the default hair for that
	/// gender.
	/// </summary>
	public static readonly string[] DEFAULT_CONFIG_FEMALE = new string[] { string.Empty, string.Empty, "generic_hair_001_f", "generic_head_001_f", "main_torso_001_f", "main_legs_001_f", "main_shoes_001" };
	public static readonly string[] DEFAULT_CONFIG_MALE = new string[] { string.Empty, string.Empty, "generic_hair_001_m", "generic_head_001_m", "main_torso_001_m", "main_legs_001_m", "main_shoes_001" };

	public class SetConfigParams
	{
		public Avatar avatar;
		public string[] configurationList;

		public SetConfigParams(Avatar avatarToChange, string[] config)
		{
			avatar = avatarToChange;
			configurationList = config;
		}
	}

	public class RequestAvatarPieceParams
	{
		public Avatar avatar;
		public NWEquipmentSlot slot;
		public string name;
		public bool rebuild;

		public RequestAvatarPieceParams(Avatar avatarToChange, NWEquipmentSlot slotToChange, string nameOfPart, bool rebuildAvatar)
		{
			avatar = avatarToChange;
			slot = slotToChange;
			name = nameOfPart;
			rebuild = rebuildAvatar;
		}
	}

	/// <summary>
	/// Static, so a single PreventQueueing call reaches the pending piece requests of every
	/// AvatarHelper.
	/// </summary>
	private static bool AbortCoRoutine = false;

	public void SetSlotPiece(Avatar avatar, NWEquipmentSlot slot, string name, bool rebuild)
	{
		// Clearing the flag here lets the new request run, and also lets any request that is still
		// polling carry on.
		AbortCoRoutine = false;

		// Starting the coroutine by its string name is what lets StopCoroutine with the same
		// string stop it. That overload passes a single parameter object.
		setSlotPieceCoroutines.Enqueue(StartCoroutine("RequestAvatarPieceCo", new RequestAvatarPieceParams(avatar, slot, name, rebuild)));
	}

	public void StopSetSlotPieceCo()
	{
		while (setSlotPieceCoroutines.Count > 0)
		{
			setSlotPieceCoroutines.Dequeue();
			// StopCoroutine with a name stops every running RequestAvatarPieceCo on this
			// behaviour. The first pass does the stopping; later passes only empty the queue.
			StopCoroutine("RequestAvatarPieceCo");
		}
	}

	/// <summary>
	/// Polls once per frame until the request leaves ePENDING. On abort it marks the request stopped
	/// and leaves the avatar untouched. Any result other than eSUCCESS also leaves the slot
	/// unchanged.
	/// </summary>
	private System.Collections.IEnumerator RequestAvatarPieceCo(RequestAvatarPieceParams requestPieceParams)
	{
		AvatarPieceRequest request = AvatarSystemManager.Instance.RequestSlotPiece(requestPieceParams.name);
		while (request.result == AvatarPieceRequest.Result.ePENDING)
		{
			if (AbortCoRoutine)
			{
				request.stop = true;
				yield break;
			}

			yield return Globals.waitForEndOfFrame;
		}
						
		if (request.result == AvatarPieceRequest.Result.eSUCCESS)
		{			
			requestPieceParams.avatar.SetSlotPiece(requestPieceParams.slot, request.data, requestPieceParams.rebuild);
		}
	}

	public void PreventQueueing()
	{
		AbortCoRoutine = true;
	}

	public void SetConfiguration(Avatar avatar, string[] configurationList)
	{
		setConfigCoroutines.Enqueue(StartCoroutine("SetConfigurationCo", new SetConfigParams(avatar, configurationList)));
	}


	public void StopSetConfigCo()
	{
		while (setConfigCoroutines.Count > 0)
		{
			setConfigCoroutines.Dequeue();
			StopCoroutine("SetConfigurationCo");
		}
	}

	private System.Collections.IEnumerator SetConfigurationCo(SetConfigParams configParams)
	{
		// A copy of the defaults for the avatar's gender. Index x walks it in step with
		// configurationList, so a position in the list picks that slot's default.
		string[] defaultConfig = new string[7];
		if (configParams.avatar.GetGender())
		{
			System.Array.Copy(DEFAULT_CONFIG_FEMALE, defaultConfig, 7);
		}
		else
		{
			System.Array.Copy(DEFAULT_CONFIG_MALE, defaultConfig, 7);
		}

		Dictionary<string, int> duplicateChecker = new Dictionary<string, int>();
		
		int x = 0;
		foreach (string config in configParams.configurationList)
		{
			string currConfig = config;
			// An empty entry falls back to the default at the same position. If that default is
			// also empty, the position is skipped, but x still advances.
			if (string.IsNullOrEmpty(config))
			{
				currConfig = defaultConfig[x];
			}

			if (string.IsNullOrEmpty(currConfig))
			{
				x++;
				continue;
			}

			IxnonexDebug.Log(">>>>>>>>>> " + currConfig);
			// The slot type is the second underscore token. For example, "main_torso_001_f" gives
			// "torso", which maps to SlotTorso.
			string[] tokens = currConfig.Split('_');
			string piece = tokens[1];
			
			if (!duplicateChecker.ContainsKey(piece))
			{
				duplicateChecker.Add(piece, 1);
			}
			
			// An unknown type logs an error and keeps this SlotHat fallback, so the piece is still
			// requested and placed in the hat slot.
			NWEquipmentSlot destSlot = NWEquipmentSlot.SlotHat;
			switch (piece)
			{
				case "acc"	: destSlot = NWEquipmentSlot.SlotAccessory		; break;
				case "hat"	: destSlot = NWEquipmentSlot.SlotHat			; break;
				case "hair"	: destSlot = NWEquipmentSlot.SlotHair			; break;
				case "head"	: destSlot = NWEquipmentSlot.SlotHead			; break;
				case "torso": destSlot = NWEquipmentSlot.SlotTorso			; break;
				case "legs"	: destSlot = NWEquipmentSlot.SlotLegs			; break;
				case "shoes": destSlot = NWEquipmentSlot.SlotShoes	; break;

				default:
					IxnonexDebug.LogError("Hit the default case of avatar parts switch statement. This might mean there is a typo on a part name or there is a slot position we are not yet supporting: " + piece);
					break;
			}

			AvatarPieceRequest request = AvatarSystemManager.Instance.RequestSlotPiece(currConfig);
			// Pieces are fetched one at a time, and each request is awaited before the next entry
			// starts. A failed request leaves that slot unchanged.
			while (request.result == AvatarPieceRequest.Result.ePENDING)
			{
				yield return Globals.waitForEndOfFrame;
			}

			if (request.result == AvatarPieceRequest.Result.eSUCCESS)
			{
				// Uses the overload without a rebuild flag. The single Rebuild after the loop
				// applies every piece with the avatar's current skin colour.
				configParams.avatar.SetSlotPiece(destSlot, request.data);
			}
			x++;
		}

		configParams.avatar.Rebuild(true, configParams.avatar.GetSkinColor());
	}

	public void SetRandomOpponentAvatar(string[] equippedOppParts, GameObject loadingIcon, Color skinColor)
	{
		StartCoroutine(SetRandomOpponentAvatarCo(equippedOppParts, loadingIcon, skinColor));
	}

	private System.Collections.IEnumerator SetRandomOpponentAvatarCo(string[] equippedOppParts, GameObject loadingIcon, Color skinColor)
	{
		// Skin colour is applied before the parts. The wait below is for zero pending streaming
		// requests overall, not only the ones started here.
		PlayerAvatarManager.Instance.OpponentAvatar.ResetSkinColor();
		PlayerAvatarManager.Instance.OpponentAvatar.SetSkinColorOnly(skinColor);
		PlayerAvatarManager.Instance.OpponentAvatar.SetConfiguration(equippedOppParts);

		while (AvatarStreamingLoader.Instance.PendingRequestCount > 0)
		{
			yield return Globals.waitForEndOfFrame;
		}

		UIUtils.SetUIWidgetRecursively(loadingIcon, false);
		// The opponent is shown only in these two menus, with the stage mirror enabled and the
		// avatar moved to layer 16. In any other menu, every renderer object under its root is
		// destroyed instead.
		if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.RandomOpponent 
			|| MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.PlayerProfile)
		{
			MainMenu.avatarStage.ShowOpponentStageMirror(true);
			
			UIUtils.AssignLayerRecursively(PlayerAvatarManager.Instance.OpponentAvatar.Root.transform, 16);
		}
		else
		{
			Renderer[] renderers = PlayerAvatarManager.Instance.OpponentAvatar.Root.GetComponentsInChildren<Renderer>();
			foreach (Renderer rend in renderers)
			{
				Destroy(rend.gameObject);
			}			
		}

		((Menu_RandomOpponent)MenuManager.Instance.GetMenu(MenusToDisplay.RandomOpponent)).SetLoadingPartsDone(true);
	}

	public void SetPlayerGender(bool isFemale)
	{
		// If the gender already matches, nothing starts, so repeated calls with the same value do
		// nothing.
		if (isFemale != PlayerAvatarManager.Instance.PlayerAvatar.GetGender())
		{
			StartCoroutine("SetPlayerGenderCo", isFemale);
		}
	}

	public void StopPlayerGender()
	{
		StopCoroutine("SetPlayerGenderCo");
	}

	private System.Collections.IEnumerator SetPlayerGenderCo(bool isFemale)
	{
		// The player and ghost avatars are switched together, and both are re-equipped from the
		// same equipped item list.
		PlayerAvatarManager.Instance.PlayerAvatar.SetGender(isFemale);
		PlayerAvatarManager.Instance.GhostAvatar.SetGender(isFemale);

		MainMenu.avatarStage.ChangeGender(isFemale);
		PlayerAvatarManager.Instance.PlayerAvatar.SetConfigFromEquip(Globals.Player.Data.equippedAvatarItems);
		PlayerAvatarManager.Instance.GhostAvatar.SetConfigFromEquip(Globals.Player.Data.equippedAvatarItems);

		while (AvatarStreamingLoader.Instance.PendingRequestCount > 0)
		{
			yield return Globals.waitForEndOfFrame;
		}

		// Once streaming finishes, the whole player hierarchy moves to layer 14 if the Inventory
		// menu is open, or to layer 10 otherwise.
		if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.Inventory)
		{
			UIUtils.AssignLayerRecursively(PlayerAvatarManager.Instance.PlayerAvatar.Root.transform, 14);
		}
		else
		{
			UIUtils.AssignLayerRecursively(PlayerAvatarManager.Instance.PlayerAvatar.Root.transform, 10);
		}
	}

	public void FlushRenderTextures(List<RenderTexture> renderTextures)
	{
		// An empty list starts no coroutine.
		if (renderTextures.Count > 0)
		{
			StartCoroutine(FlushRenderTexturesCo(renderTextures));
		}
	}

	private System.Collections.IEnumerator FlushRenderTexturesCo(List<RenderTexture> renderTextures)
	{
		yield return Globals.waitForEndOfFrame;

		// Textures other than RenderTexture.active are released and destroyed. The active one is
		// kept, and meeting it only adds a one-frame wait.
		foreach (RenderTexture renderTexture in renderTextures)
		{
			// destroy RTs that aren't in use
			if (RenderTexture.active != renderTexture)
			{
				IxnonexDebug.Log(">>> RELESE RT " + renderTexture.name);
				renderTexture.Release();
				Destroy(renderTexture);
			}
			else
			{
				yield return Globals.waitForEndOfFrame;
			}
		}
		// Clears the caller's list, because the list object is shared. Setting the parameter to
		// null affects only this local variable.
		renderTextures.Clear();
		renderTextures = null;
		yield return null;
	}

	public void ForeUpdateTextures(Avatar avatar)
	{
		StartCoroutine(ForeUpdateTexturesCo(avatar));
	}

	private System.Collections.IEnumerator ForeUpdateTexturesCo(Avatar avatar)
	{
		// Three skin colour passes run 0.1 seconds apart: mesh renderers, then skinned renderers,
		// then the ragdoll, about 0.3 seconds in all.
		yield return new WaitForSeconds(0.1f);
		avatar.SetSkinColorMeshRenderers();

		yield return new WaitForSeconds(0.1f);
		avatar.SetSkinColorSkinRenderers();

		yield return new WaitForSeconds(0.1f);
		avatar.SetSkinColorRagdoll();
		
		yield return null;
	}


	public static string GetDefaultSlotPiece(NWEquipmentSlot slot, bool isFemale)
	{
		if (isFemale)
		{
			// The slot's integer value indexes the defaults. For example, slot value 3 gives
			// "generic_head_001_f" for a female avatar.
			return DEFAULT_CONFIG_FEMALE[Mathf.Min((int)slot, DEFAULT_CONFIG_FEMALE.Length)];
		}

		return DEFAULT_CONFIG_MALE[Mathf.Min((int)slot, DEFAULT_CONFIG_MALE.Length)];
	}
}
