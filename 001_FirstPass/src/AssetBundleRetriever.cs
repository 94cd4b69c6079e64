/*
 * Brings the local asset bundle cache in line with the server's hash list at startup. Start loads
 * the manager's cache and runs InitializeHashes, which waits for the hash reply. When the cache is
 * empty or ignored, DownloadZip first fetches and extracts a per-platform archive.
 * RequestBundlesList then queues every bundle whose cached CRC differs from the server's and runs
 * DownloadBundle coroutines, up to four at a time. These coroutines share filesLoading,
 * filesDownloaded and processingBundles, and IsDone turns true once isDone is set and no bundle is
 * in flight.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using NinjaWarriorClassLib.Reply;
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class AssetBundleRetriever : MonoBehaviour
{
	private bool isDone = false;
	/// <summary>
	/// Count of DownloadBundle coroutines started but not yet written; it drops only after a
	/// successful download, so a coroutine that is retrying keeps its slot.
	/// </summary>
	private int filesLoading = 0;
	private int filesDownloaded = 0;
	private NWGetAssetBundleHashes request = null;
	/// <summary>
	/// Static, and set as soon as the hash reply arrives, whether or not it succeeded.
	/// </summary>
	public static bool cacheDataLoaded = false;
	private List<NWAssetBundleHashData> dataToDownload = new List<NWAssetBundleHashData>(); // data that need to load 
	/// <summary>
	/// Resource name to CRC for bundles in flight. A name is added when DownloadBundle starts and
	/// removed after its write attempt; a duplicate name keeps the first CRC.
	/// </summary>
	private Dictionary<string, string> processingBundles = new Dictionary<string, string>();
	
	void Start ()
	{
		// The cache is initialized before the hash request, so the CacheData.Count check in
		// InitializeHashes sees the loaded cache.
		AssetBundleManager.Instance.InitializeCache();
		StartCoroutine(InitializeHashes());
	}
	
	void Update ()
	{
		
	}
	
	
	IEnumerator InitializeHashes()
	{
		this.request = new NWGetAssetBundleHashes();
		this.request.Send();
		
		while (!this.request.Replied) 
		{
			yield return Globals.waitForEndOfFrame;
		}
		
		cacheDataLoaded = true;
		
		if (this.request.Response.errorCode == ErrorCode.SUCCESS)
		{
			// GetAssetBundleHashes succeeded
			if (Globals.IgnoreCache || AssetBundleManager.Instance.CacheData.Count == 0)
			{
				// The cache is empty or ignored here, so the whole platform archive is fetched;
				// web players and unrecognised platforms share PC.zip.
				string urlPrefix = Globals.S3DownloadURL;
				if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
				{
					StartCoroutine(DownloadZip(urlPrefix + "/PC.zip"));
				}
				else if (Application.platform == RuntimePlatform.Android)
				{
					StartCoroutine(DownloadZip(urlPrefix + "/Android.zip"));
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					StartCoroutine(DownloadZip(urlPrefix + "/iOS.zip"));
				}
				else
				{
					StartCoroutine(DownloadZip(urlPrefix + "/PC.zip"));
				}
			}
			else
			{
				// A cache exists, so the archive is skipped and only changed bundles are compared
				// and fetched.
				StartCoroutine(RequestBundlesList());
			}	
		}
		else
		{
			// Without the server's hashes nothing is downloaded, and the bundles on disk are used.
			isDone = true;
		}
	}
	
	
	
	IEnumerator DownloadZip(string s3Url) 
	{
		Debug.Log("Downloading asset bundle zip: " + s3Url);
		FileStream fs = null;
	
		WWW www = new WWW (s3Url);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Bark.Error("EXTRACTZIP", "LOADFAILED", www.error);
			// A failed archive download falls back to the per-bundle comparison.
			StartCoroutine(RequestBundlesList());
			yield break;
		}
		IxnonexDebug.LogUI ("Downloaded zip from: " + s3Url);

		// save the file and then unzip
		string zipPath = AssetbundleBaseDir + "AB.zip";
		// The whole response is written to AB.zip under the base directory and then reread as a
		// zip stream for extraction.
		fs = new FileStream(zipPath, FileMode.Create);
		fs.Write (www.bytes, 0, www.bytes.Length);
		fs.Close ();
		
		// unzip now
		ZipInputStream inStream = new ZipInputStream(File.OpenRead(zipPath));
		long unzipSize = 0;
		inStream.Password = "ZIP_PASSWORD_PLACEHOLDER"; //Decryption

		ZipEntry zipEntry = null;
		// extract files first
		string folder, writePath;
		while ((zipEntry = inStream.GetNextEntry()) != null)
		{
			int lastSlash = zipEntry.Name.LastIndexOf('/');
			// For an entry "Avatar/x/y.bytes" the folder is base + "Avatar/x"; a name with no
			// slash resolves to the base directory itself.
			folder = AssetbundleBaseDir + (lastSlash >= 0 ? zipEntry.Name.Substring(0, lastSlash) : string.Empty);
			writePath = AssetbundleBaseDir + zipEntry.Name;
			
			// Entries whose full path resolves outside the base directory are logged and not
			// extracted.
			if (!IsInsideBaseDir(writePath))
			{
				Bark.Error("EXTRACTZIP", "PATH", writePath);
				continue;
			}
			
			// Directory entries write nothing; their folders are created when a file inside them
			// is extracted.
			if (!zipEntry.IsDirectory)
			{
				if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);
				
				try {
					using (FileStream file = new FileStream(writePath, FileMode.Create))
					{
						int buffSize = 0;
						byte[] extractBuffer = new byte[4000];
						// Copies in 4000-byte chunks until Read returns 0; the last zero-length
						// write changes nothing.
						do {
							buffSize = inStream.Read(extractBuffer, 0, extractBuffer.Length);
							unzipSize += buffSize;
							file.Write(extractBuffer, 0, buffSize);
						} while (buffSize > 0);
					}
				}
				catch (System.Exception e) {
					Bark.Error("EXTRACTZIP", "WRITE", writePath, e.Message);
					// Rethrowing ends this coroutine before RequestBundlesList starts, so this
					// path never sets isDone.
					throw;
				}
			}
		}
		
		inStream.Close();
		
		ZipFile zipFile = new ZipFile(zipPath);
		zipFile.Password = "ZIP_PASSWORD_PLACEHOLDER"; //Decryption
		zipFile.Close();
		// The archive file is removed once its entries are on disk, and the per-bundle comparison
		// follows.
		File.Delete(zipPath);
		
		// request for hashes now
		StartCoroutine(RequestBundlesList());
	}
	
	
	IEnumerator DownloadBundle(NWAssetBundleHashData data)
	{
		bool retryDownload = false;
		string crc = data.crc;
		string urlPrefix = Globals.S3DownloadURL;
		
		if(!processingBundles.ContainsKey(data.resourceName))processingBundles.Add(data.resourceName, crc);
		
		string fileExt = ".bytes";
		// Category text is matched without regard to case and "Level" is checked first, so a
		// "LevelTheme" category gets .levelbundle; anything that is not a level, theme or avatar
		// gets .bytes.
		if(data.category.IndexOf("Level", StringComparison.OrdinalIgnoreCase) >= 0)fileExt = ".levelbundle";
		else if(data.category.IndexOf("Theme", StringComparison.OrdinalIgnoreCase) >= 0 || data.category.IndexOf("Avatar", StringComparison.OrdinalIgnoreCase) >= 0 )fileExt = ".assetbundle";
		
		// E.g. prefix + "/Android/Avatar/hero.assetbundle".
		string s3Url = urlPrefix + "/" + data.platform + "/" + data.category + "/" + data.resourceName + fileExt;
		do
		{
			WWW www = new WWW(s3Url);
			yield return www;
		  
			if (!string.IsNullOrEmpty(www.error)) 
			{
				// encountered error while downloading
				Bark.Error("AVATARBUNDLE", "LOADFAILED", www.error);
				RetryDialog.Create("Connection error", "Unable to connect with the server. Check your internet connection and try again.");
				// Polls the dialog each second until the user retries; the loop then requests the
				// same URL again.
				while(!RetryDialog.RetryNow()) 
				{
					yield return new WaitForSeconds(1);
				}
			
				yield return new WaitForSeconds(1);
				www.Dispose();
				www = null;
				retryDownload = true;
			} 
			else 
			{
				retryDownload = false;
				IxnonexDebug.LogUI("Downloaded bundle from: " + s3Url);
				
				// E.g. "Android/Avatar/hero"; the folder to create is everything before the last
				// slash, "Android/Avatar".
				string localPath = (data.platform + "/" + data.category + "/" + data.resourceName).Replace('\\','/');
				string directoryPath = string.Empty;
				if(Application.platform == RuntimePlatform.IPhonePlayer)
				{
					directoryPath = Application.persistentDataPath.Remove(Application.persistentDataPath.Length-10).Replace('\\','/') + "/Library/Caches/" + localPath.Substring(0, localPath.LastIndexOf('/'));
				}
				else
				{
					directoryPath = Application.persistentDataPath.Replace('\\','/') + "/" + localPath.Substring(0, localPath.LastIndexOf('/'));
				}
				if(!Directory.Exists(directoryPath))
				{
					Directory.CreateDirectory(directoryPath);
				}
				string path = AssetbundleBaseDir + localPath + fileExt;
				try {
					// OpenOrCreate followed by SetLength truncates any longer file left from an
					// earlier download.
					FileStream stream = new FileStream(path, FileMode.OpenOrCreate);
					stream.Write(www.bytes,0,www.bytes.Length);
					stream.SetLength(www.bytes.Length);
					stream.Close();
				}
				catch (System.Exception e) {
					// A write failure is only logged; the counters still advance and the bundle
					// counts as finished.
					Bark.Error("ASSETBUNDLER", "EXCEPTION", path, e.Message);
				}
				
				filesLoading--;
				filesDownloaded++;
				
				if(filesDownloaded == dataToDownload.Count)
				{
					Menu_LoadingScreen.Instance.SetLoadingLabelText("Loading...");
					Menu_LoadingScreen.Instance.EnableProgressBar(false);
				}
				else if(dataToDownload.Count > 0)
				{
					// E.g. 3 of 8 done gives 0.375, shown as about 38% with the bar filled to
					// 0.375.
					Menu_LoadingScreen.Instance.SetLoadingLabelText("Updating... " + ((float)filesDownloaded / (float)dataToDownload.Count).ToString("P0"));
					Menu_LoadingScreen.Instance.EnableProgressBar(true);
					Menu_LoadingScreen.Instance.FillProgressBar((float)filesDownloaded / (float)dataToDownload.Count);
				}
				
				// Removing the name lets the wait at the end of RequestBundlesList finish.
				processingBundles.Remove(data.resourceName);
			}
			
		} while(retryDownload);
	}
	
	private static bool IsInsideBaseDir(string path)
	{
		// Both paths go through GetFullPath, and a trailing separator is added so that a sibling
		// folder whose name starts with the base folder's name does not pass the prefix test.
		string baseFull = Path.GetFullPath(AssetbundleBaseDir);
		if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
			baseFull += Path.DirectorySeparatorChar;
		return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.Ordinal);
	}
	
	/// <summary>
	/// Every branch ends in "/"; iOS drops the last ten characters of persistentDataPath and uses
	/// Library/Caches, the same root DownloadBundle builds.
	/// </summary>
	public static string AssetbundleBaseDir
	{
		get 
		{
			if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
			{
				return Application.persistentDataPath + "/";
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				return Application.persistentDataPath + "/";
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return Application.persistentDataPath.Remove(Application.persistentDataPath.Length-10)+"/Library/Caches/";
			}
			else
			{
				return Application.persistentDataPath + "/";
			}
		}
	}
	
	
		
	IEnumerator RequestBundlesList()
	{	
		// Reads the reply stored by InitializeHashes, so it must run only after that reply has
		// arrived.
		List<NWAssetBundleHashData> dataList = request.Response.hashValues;
		foreach (NWAssetBundleHashData data in dataList) 
		{
			string localCRC = string.Empty; // this means bundle doesn't exist locally
			if (AssetBundleManager.Instance.CacheData.ContainsKey(data.resourceName))
			localCRC = AssetBundleManager.Instance.CacheData[data.resourceName];
			
			string serverCRC = null;
			// Finds the first entry with the same name in the same list, so duplicate names all
			// compare against the first entry's CRC.
			foreach (NWAssetBundleHashData serverHashListing in dataList)
			{
				if (serverHashListing.resourceName == data.resourceName)
				{
					serverCRC = serverHashListing.crc;
					break;
				}
			}
			
			// A bundle missing locally has an empty local CRC and is always queued; the comparison
			// ignores case.
			if (serverCRC != null && localCRC.ToLower() != serverCRC.ToLower()) 
			{
				dataToDownload.Add(data);
			} 
			else if (serverCRC == null)
			{
				Debug.LogError("Server CRC is NULL!!!");
			}
		}

		foreach (NWAssetBundleHashData data in dataToDownload)
		{
			// Waits while more than three downloads are in flight, keeping at most four running.
			while(filesLoading > 3)
			{
				yield return new WaitForSeconds(0.5f);
			}
			
			filesLoading++;
			StartCoroutine(DownloadBundle(data));
		}
		
		// Waits for the last downloads to finish before finishing.
		while (processingBundles.Count > 0)
		{
			yield return Globals.waitForEndOfFrame;
		}
		
		// The full server list is saved only when something was downloaded.
		if (dataToDownload.Count > 0)
		{
			// Save a local hash of the latest asset bundles for use on next game launch. This way there is only a single round trip for download game requests
			LocalStorage.Save<AssetBundleHashContainer>("Hashes.data", new AssetBundleHashContainer(dataList.ToArray()));
		}
			
		isDone = true;
		
		yield return null;
	}
	
	
	/// <summary>
	/// Both checks are needed: isDone can be set while processingBundles is still non-empty.
	/// </summary>
	public bool IsDone()
	{
		return isDone && processingBundles.Count == 0;
	}
}
