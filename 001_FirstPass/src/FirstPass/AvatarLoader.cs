using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NinjaWarriorClassLib;

namespace FirstPass
{
	/// <summary>
	/// This class loads all the assetBundles by setName and add them to respective AvatarBaseLoader.
	/// After the assetboundles have been loaded they get passed to the avatarPieceLoader.
	/// Every AvatarBaseLoader has a rig, which represents the lowest level.
	/// Every AvatarPieceLoader has a setName, which represents the middle level. Different setNames have the same rigs.
	/// Every AvatarPieceData has a piece, which is the highest level. Different pieces, like head, hair, etc. represent each an assetBundle, 
	/// but share the same rig and setName in the name in the www, eg: characterhair_AquaBuenoM1F1 is the bundleName for www and the avatarPiece is called AquaBuenoM1F1_hair_002_f inside this is free.
	/// </summary>

	public class AvatarLoader : MonoBehaviour
	{
		/// <summary>
		/// Static, so only the first AvatarLoader loads. Later ones destroy their own GameObject.
		/// The flag is set even on the first run.
		/// </summary>
		private static bool avatarsAlreadyLoaded = false;

		private List<AvatarPieceLoader> pieceLoaders = new List<AvatarPieceLoader>();
		private Dictionary<string, AvatarBaseLoader> baseLoaders = new Dictionary<string, AvatarBaseLoader>();

		void Start()
		{
			if (!avatarsAlreadyLoaded)
			{
				StartCoroutine(LoadAvatarDirectory());
			}
			else
			{
				Destroy(gameObject);
			}
			avatarsAlreadyLoaded = true;
		}

		/// <summary>
		/// Kept across instances, so an existing download is reused instead of restarted.
		/// </summary>
		private static WWW avatarDirectory = null;
		private System.Collections.IEnumerator LoadAvatarDirectory()
		{
			if (avatarDirectory == null)
			{
				avatarDirectory = new WWW(AvatarSystemManager.AssetbundleBaseURL + "AvatarDirectory.assetbundle");
			}
			yield return avatarDirectory;
			// The directory bundle's main asset must be an AvatarDirectoryListingHolder, or this
			// cast throws.
			AvatarDirectoryListingHolder ceh = (AvatarDirectoryListingHolder)avatarDirectory.assetBundle.mainAsset;

			foreach (AvatarDirectoryListing element in ceh.content)
			{
				// Piece bundles are named "rig-piece.assetbundle". Names without '-' get no piece
				// loader.
				string[] bundleTokens = element.bundleName.Split('-');

				// Base bundles are keyed by their name minus ".assetbundle". A repeated name keeps
				// the first loader.
				if (element.bundleName.IndexOf("characterbase") >= 0)
				{
					string setName = element.bundleName.Replace(".assetbundle", string.Empty);
					if (!baseLoaders.ContainsKey(setName))
					{
						baseLoaders.Add(setName, new AvatarBaseLoader(setName, element.bundleName));
					}
				}

				if (bundleTokens.Length < 2)
				{
					continue;
				}
				string rig = bundleTokens[0];

				AvatarPieceLoader helper = new AvatarPieceLoader(element.bundleName, rig, element.materials);
				pieceLoaders.Add(helper);
			}

			bool loading = true;
			while (loading)
			{
				loading = false;
				foreach (AvatarBaseLoader loader in baseLoaders.Values)
				{
					// Each pass waits for every base download. IsLoading stays true after Load, so
					// assets are requested only once per loader.
					yield return loader.GetWWW();
					if (!loader.IsLoading)
					{
						loader.Load();
					}

					if (!loader.IsDoneLoading())
					{
						loading = true;
					}
				}
			}

			HashSet<AvatarPieceLoader> unloaded = new HashSet<AvatarPieceLoader>();
			loading = true;
			while (loading)
			{
				loading = false;
				foreach (AvatarPieceLoader helper in pieceLoaders)
				{
					if (unloaded.Contains(helper))
					{
						continue;
					}
					// Once a bundle's contents are ready, its piece data is built and cached in
					// the loader before the bundle is unloaded.
					yield return helper.GetWWW();

					if (!helper.IsLoading)
					{
						helper.LoadContents();
					}

					if (!helper.IsContentsLoaded())
					{
						loading = true;
					}
					else
					{               
						helper.GetAvatarPieceData();
						helper.UnloadContents();                
						unloaded.Add(helper);
					}
				}

				yield return new WaitForEndOfFrame();
			}

			StoreAvatarPieces();

			// Player setup starts only after every base and piece bundle has been processed.
			StartCoroutine(PlayerAvatarManager.Instance.SetupPlayer());

			yield return null;
		}

		private void StoreAvatarPieces()
		{
		}

	}
}
