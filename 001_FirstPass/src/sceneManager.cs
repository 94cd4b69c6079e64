/*
 * A singleton store of asset-bundle state shared with SceneManagerController. It holds loaded
 * theme and level bundles by name, pending download names, and the queue of levels to open.
 * LoadLevel records what a level needs and enqueues it; the controller downloads bundles and opens
 * levels once both are loaded. The getters return the live collections, so callers change the
 * state directly. Level names are expected as "theme_number".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneManager
{
	private Dictionary<string,AssetBundle> themeBundles = new Dictionary<string,AssetBundle>();
	private Dictionary<string,AssetBundle> levelBundles = new Dictionary<string,AssetBundle>();

	private Dictionary<string,WWW> themeRequests = new Dictionary<string,WWW>();
	private Dictionary<string,WWW> levelRequests = new Dictionary<string,WWW>();

	private List<string> pendingThemeRequests = new List<string>();
	private List<string> pendingLevelRequests = new List<string>();
	
	private Queue<string> levelQueue = new Queue<string>();

	/// <summary>
	/// Created once during type initialization; the private constructor blocks other instances.
	/// </summary>
	static private readonly SceneManager instance = new SceneManager();

	private SceneManager()
    {
    }
	
	public Dictionary<string,AssetBundle> GetThemeBundles() { return themeBundles; }
	public Dictionary<string,AssetBundle> GetLevelBundles() { return levelBundles; }
	public Dictionary<string,WWW> GetLevelRequests() { return levelRequests; }
	public Dictionary<string,WWW> GetThemeRequests() { return themeRequests; }
	public List<string> GetPendingThemeRequests() { return pendingThemeRequests; }
	public List<string> GetPendingLevelRequests() { return pendingLevelRequests; }
	public Queue<string> GetLevelQueue() { return levelQueue; }

	public static string AssetbundleBaseURL
	{
		get {
			if (Application.platform == RuntimePlatform.WindowsWebPlayer ||
			    Application.platform == RuntimePlatform.OSXWebPlayer)
			    return Application.persistentDataPath + "/PC/";
			else if (Application.platform == RuntimePlatform.Android) {
			    return "file://" + Application.persistentDataPath + "/Android/";
			} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return "file://" + Application.persistentDataPath.Remove(Application.persistentDataPath.Length-10) + "/Library/Caches/iOS/";
			}
			else
				return "file://" + Application.persistentDataPath + "/PC/";
		}
	}
	
	public bool ListHasEntry(List<string> list, string entry)
	{
		foreach(string e in list)
		{
			if(e == entry)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// A name without '_' throws IndexOutOfRangeException at nameArray[1].
	/// </summary>
	public void LoadLevel(string levelName)
	{
		string[] nameArray = levelName.Split ('_');
		string themeName = nameArray[0];
		int levelNumber = 0;
		Int32.TryParse(nameArray[1], out levelNumber);
		
		if (ListHasEntry(pendingThemeRequests, themeName) == false)
		{			
			if (themeBundles.ContainsKey(themeName) == false)
			{
				IxnonexDebug.Log("Loading theme pack: " + themeName);
				pendingThemeRequests.Add(themeName);
			}
		}
		
		if (ListHasEntry(pendingLevelRequests, levelName) == false)
		{
			if (levelBundles.ContainsKey(levelName) == false)
				pendingLevelRequests.Add(levelName);
		}
		
		// Enqueued on every call, even when the level is already loaded or queued, so each call
		// opens the level again.
		levelQueue.Enqueue(levelName);
	}
	
	public void UnloadLevel(string levelName)
	{
		string[] nameArray = levelName.Split ('_');
		
		if (themeBundles.ContainsKey(nameArray[0]))
		{
			AssetBundle themeBundle = themeBundles[nameArray[0]];
			// Unload(true) also destroys objects loaded from the theme bundle, even if other
			// loaded levels share the theme.
			themeBundle.Unload(true);
			themeBundles.Remove(nameArray[0]);
			
			IxnonexDebug.Log("Unloaded bundle for theme: \"" + nameArray[0] + "\"");
		}

		if (levelBundles.ContainsKey(levelName))
		{
			AssetBundle levelBundle = levelBundles[levelName];
			levelBundle.Unload(true);
			levelBundles.Remove(levelName);
		}
	}

	public static SceneManager Instance
	{
		get { return instance; }
	}
}
