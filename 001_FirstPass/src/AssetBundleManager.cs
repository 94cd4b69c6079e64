/*
 * Singleton table of cached bundle names mapped to their CRC strings. InitializeCache fills it
 * from the stored Hashes.data list, then keeps only names that match a nonempty file under
 * AssetbundleBaseDir. The property setters discard any value, so callers read and change the
 * returned collections in place.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

public class AssetBundleManager
{
	private List<NWAssetBundleHashData> hashData = new List<NWAssetBundleHashData>();
	private Dictionary<string, string> assetBundleLocations = new Dictionary<string, string>();
	private Dictionary<string, string> bundleCacheData = new Dictionary<string, string>(); 		// Asset Bundles that are cached

	private AssetBundleManager() {}
	private static readonly AssetBundleManager instance = new AssetBundleManager();

	public Dictionary<string, string> CacheData
	{
		get { return bundleCacheData; }
		set { }
	}

	public List<NWAssetBundleHashData> HashData
	{
		get { return hashData; }
		set { }
	}

	public Dictionary<string, string> AssetBundleLocations
	{
		get { return assetBundleLocations; }
		set { }
	}

	static public string AssetbundleBaseDir
	{
		get
		{
			// On iPhone the last 10 characters of the persistent data path are cut off and
			// Library/Caches is appended; other platforms use the persistent data path with a
			// trailing slash.
			if(Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
				return Application.persistentDataPath + "/";
			else if(Application.platform == RuntimePlatform.Android) 
				return Application.persistentDataPath + "/";
			else if(Application.platform == RuntimePlatform.IPhonePlayer)
				return Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10) + "/Library/Caches/";
			else
				return Application.persistentDataPath + "/";
		}
	}
	
	public void InitializeCache()
	{
		try
		{
			AssetBundleHashContainer hashes = LocalStorage.Load<AssetBundleHashContainer>("Hashes.data");
			foreach (NWAssetBundleHashData bundle in hashes.contents)
			{
				// A repeated resourceName makes Add throw, and the catch below then returns with
				// only the entries added so far.
				bundleCacheData.Add(bundle.resourceName, bundle.crc);
			}
		}
		catch (LitJson.JsonException)
		{
			// On any load failure the table keeps what was added so far and the file check below
			// is skipped.
			return;
		}
		catch (System.Exception)
		{
			return;
		}

		// Checking whether bundle files were corrupted
		string[] filePaths = Directory.GetFiles(AssetbundleBaseDir, "*.*", SearchOption.AllDirectories);
		Dictionary<string, string>.KeyCollection keyCollection = bundleCacheData.Keys;
		Dictionary<string, string>.KeyCollection.Enumerator kce = keyCollection.GetEnumerator();
		// Keys are copied to a list first because removing from the dictionary while enumerating
		// its keys would invalidate the enumerator.
		List<string> keysToRemove = new List<string>();
		for(var j = 0; j < bundleCacheData.Keys.Count; j++)
		{
			kce.MoveNext();
			string tempKey = kce.Current;
			keysToRemove.Add(tempKey);
		}
		for(var i = 0; i < keysToRemove.Count; i++)
		{
			string tempKey = keysToRemove[i];
			bool isSafe = false;
			for(var k = 0; k < filePaths.Length; k++)
			{
				string fileName = filePaths[k];
				// Substring match on the full path: the first path containing the key decides, and
				// only a nonempty file keeps the entry.
				if(fileName.Contains(tempKey))
				{
					FileStream fs = new FileStream(fileName, FileMode.Open);
					if(fs.Length > 0)
					{
						isSafe = true;
					}
					fs.Close();
					break;
				}
			}
			if(!isSafe)
			{
				bundleCacheData.Remove(tempKey);
			}
		}
		return;
	}

	public bool IsBundleCached(string bundleName) 
	{
		return true;
	}
		
	public bool CacheEmpty()
	{
        return true;
	}

	public static AssetBundleManager Instance
	{
		get	{ return instance;	}
	}
}
