/*
 * Loads one piece bundle and turns it into an AvatarPieceData. The download starts in the
 * constructor, and LoadContents requests the renderer object, each named material and the bone
 * names asynchronously. IsContentsLoaded is polled until all of them finish. GetAvatarPieceData
 * then builds and caches the data from the bundle name and the loaded assets, and UnloadContents
 * drops the bundle.
 */
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex;
using Ixnonex.NinjaWarrior;

namespace FirstPass
{
	class AvatarPieceLoader
	{
		public string bundleName;
		private string rig;

		private WWW www;
		private AssetBundleRequest gameObjectRequest = null;
		private AssetBundleRequest[] materialRequests = null;
		private AssetBundleRequest boneNameRequest = null;

		private string[] materialNames;

		private AvatarPieceData avatarPieceData = null;

		private bool isLoading = false;

		public AvatarPieceLoader(string bundleName, string rig, string[] materialNames)
		{
			this.bundleName = bundleName;
			this.materialNames = materialNames;
			this.rig = rig;
			// Holds one request per material name, filled by LoadContents; a null materialNames
			// array throws here.
			materialRequests = new AssetBundleRequest[materialNames.Length];
			www = new WWW(AvatarSystemManager.AssetbundleBaseURL + bundleName);
		}

		public bool IsLoading
		{
			get { return isLoading; }
			private set { }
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
			// These null checks stop repeated calls from issuing the same load twice.
			if (gameObjectRequest == null)
			{
				gameObjectRequest = www.assetBundle.LoadAsync("rendererobject", typeof(GameObject));
			}

			int x = 0;
			foreach (string name in materialNames)
			{
				if (materialRequests[x] == null)
				{
					materialRequests[x] = www.assetBundle.LoadAsync(materialNames[x], typeof(Material));
					++x;
				}
			}

			if (boneNameRequest == null)
			{                
				boneNameRequest = www.assetBundle.LoadAsync("bonenames", typeof(StringHolder));
			}

			isLoading = true;
		}

		public void UnloadContents()
		{
			// Unload(false) frees the bundle but keeps assets already loaded, such as those
			// referenced by the cached AvatarPieceData.
			www.assetBundle.Unload(false);
		}

		public bool IsContentsLoaded()
		{
			if (gameObjectRequest != null && !gameObjectRequest.isDone)
			{
				return false;
			}

			foreach (AssetBundleRequest request in materialRequests)
			{
				if (request != null && !request.isDone)
				{
					return false;
				}
			}

			if (boneNameRequest != null && !boneNameRequest.isDone)
			{
				return false;
			}

			// Also returns false before LoadContents, when the checks above pass only because the
			// requests are still null.
			if (gameObjectRequest == null || boneNameRequest == null)
			{
				return false;
			}
			return true;
		}

		public string[] GetBoneNames()
		{
			StringHolder boneNames = (StringHolder)boneNameRequest.asset;
			return boneNames.content;
		}

		public AvatarPieceData GetAvatarPieceData()
		{
			if (avatarPieceData == null)
			{
				avatarPieceData = new AvatarPieceData();
				// For example, "rig-set_hair_002_f.assetbundle" gives the name "set_hair_002_f",
				// which splits into set "set", part "hair", variant "002" and gender "f".
				avatarPieceData.name = bundleName.Split('-')[1].Replace(".assetbundle", string.Empty);
				avatarPieceData.rig = rig;

				string[] managgedName = avatarPieceData.name.Split('_');
				try
				{
					avatarPieceData.setName = managgedName[0];
					avatarPieceData.part = managgedName[1];
					avatarPieceData.variant = managgedName[2];
				}
				catch (System.Exception)
				{
					avatarPieceData.part = managgedName[0];
					avatarPieceData.setName = managgedName[1];
					avatarPieceData.variant = managgedName[2];
				}

				// Names with only three tokens get gender "m"; a fifth token goes to plus.
				avatarPieceData.gender = "m";
				if (managgedName.Length > 3)
				{
					avatarPieceData.gender = managgedName[3];
				}

				avatarPieceData.plus = string.Empty;
				if (managgedName.Length > 4)
				{
					avatarPieceData.plus = managgedName[4];
				}

				// Parts not listed below keep ACCESSORY, and "shoes" maps to FOOT_ACCESSORY.
				NWEquipmentSlot slot = NWEquipmentSlot.ACCESSORY;
				switch (avatarPieceData.part)
				{
					case "acc"  : slot = NWEquipmentSlot.ACCESSORY        ; break;
					case "head" : slot = NWEquipmentSlot.HEAD             ; break;
					case "hair" : slot = NWEquipmentSlot.HAIR             ; break;
					case "hat"  : slot = NWEquipmentSlot.HAT              ; break;
					case "legs" : slot = NWEquipmentSlot.LEGS             ; break;
					case "shoes": slot = NWEquipmentSlot.FOOT_ACCESSORY   ; break;
					case "torso": slot = NWEquipmentSlot.TORSO            ; break;

					default:
						break;
				}

				avatarPieceData.slot = slot;
				
				if (boneNameRequest.asset != null)
				{
					StringHolder boneNames = (StringHolder)boneNameRequest.asset;
					avatarPieceData.boneNames = boneNames.content;
				}
				// A piece counts as skinned only when its bundle provides a bone names asset.
				avatarPieceData.skinned = boneNameRequest.asset != null;

				avatarPieceData.avatarPiece = gameObjectRequest.asset;
				// Renames the loaded asset to the piece name.
				avatarPieceData.avatarPiece.name = avatarPieceData.name;

				avatarPieceData.materials = new Material[materialRequests.Length];
				int i = 0;
				foreach (AssetBundleRequest materialRequest in materialRequests)
				{
					if (materialRequests[i] != null)
					{
						avatarPieceData.materials[i] = (Material)materialRequests[i].asset;
						++i;
					}
				}
			}

			return avatarPieceData;
		}

	}
}
