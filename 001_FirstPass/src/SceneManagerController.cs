/*
 * Runs an endless coroutine that downloads the theme and level asset bundles requested through
 * SceneManager, then starts loading queued levels. Each pass copies SceneManager's pending names
 * into local queues and clears the shared lists. It downloads every queued theme first, then
 * downloads levels in order while their theme bundle is present. Failed downloads go back on the
 * shared pending lists for a later pass. LoadQueuedLevels then starts async loads for levels whose
 * level and theme bundles are both loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Ixnonex;
using Ixnonex.NinjaWarrior;

class SceneManagerController: MonoBehaviour
{
	private bool pendingLoad = false;
	private bool loadingComplete = false;

    private Queue<string> queuedThemeRequests = new Queue<string>();
    private Queue<string> queuedLevelRequests = new Queue<string>();

	void Start() 
    {
		loadingComplete = true;
		
		StartCoroutine(LoadAssetBundlesCo());
	}
    
    /// <summary>
    /// The theme is the text before the first underscore, so "forest_3" gives "forest". A name
    /// without '_' is returned whole.
    /// </summary>
    public string GetLevelTheme(string levelName)
    {
        string[] nameArray = levelName.Split ('_');
        return nameArray[0];
    }

	private IEnumerator LoadAssetBundlesCo()
    {
		while(true)
        {
            //Grab all of the pending theme assetbundle requests and store them locally. This makes it so we iterate over the queue only once
            List<string> pendingThemeRequests = SceneManager.Instance.GetPendingThemeRequests();
            foreach (string pending in pendingThemeRequests)
            {
                //Check for any theme bundles that have been pated and save them for load levels (to avoid race condition)
                queuedThemeRequests.Enqueue(pending);
            }
            // A name added to the shared list while a download below is yielding waits for the
            // next pass.
            pendingThemeRequests.Clear();

            //Do the same for level bundles
            List<string> pendingLevelRequests = SceneManager.Instance.GetPendingLevelRequests();
            foreach (string pending in pendingLevelRequests)
            {
                queuedLevelRequests.Enqueue(pending);
            }
            pendingLevelRequests.Clear();

			if(pendingLoad)
				loadingComplete = false;

            //Process theme requests first
            while (queuedThemeRequests.Count > 0)
            {
                string theme = queuedThemeRequests.Dequeue();
                string themePath = SceneManager.AssetbundleBaseURL + "Themes/" + theme + "_theme.assetbundle";
                WWW request = new WWW(themePath);
                yield return request;
                AssetBundle bundle = request.assetBundle;
                IxnonexDebug.Log("Finished loading bundle: " + request.url);

				if (bundle == null)
				{
					// Hand the theme back to the shared pending list so the next pass retries it.
					IxnonexDebug.Log("Theme bundle not loaded: " + request.url + " " + request.error);
					SceneManager.Instance.GetPendingThemeRequests().Add(theme);
					continue;
				}

				// Add throws if the theme is already stored. LoadLevel only requests themes that
				// are neither pending nor loaded.
				SceneManager.Instance.GetThemeBundles().Add(theme, bundle);
            }

            while (queuedLevelRequests.Count > 0)
            {
                // Peek comes before Dequeue so a level whose theme is missing stays at the head.
                // Levels behind it wait for a later pass, which keeps the load order.
                string levelName = queuedLevelRequests.Peek();
                string themeName = GetLevelTheme(levelName);

                if (SceneManager.Instance.GetThemeBundles().ContainsKey(themeName) == false)
                {
                    //Atempting to load level before theme bundle
                    break;
                }

                queuedLevelRequests.Dequeue();

                string levelPath = SceneManager.AssetbundleBaseURL + "Levels/" + levelName + ".levelbundle";
                WWW request = new WWW(levelPath);
                yield return request;
                AssetBundle bundle = request.assetBundle;
                IxnonexDebug.Log("Finished loading bundle: " + request.url);

				if (bundle == null)
				{
					// Hand the level back to the shared pending list so the next pass retries it.
					IxnonexDebug.Log("Level bundle not loaded: " + request.url + " " + request.error);
					SceneManager.Instance.GetPendingLevelRequests().Add(levelName);
					continue;
				}

                SceneManager.Instance.GetLevelBundles().Add(levelName, bundle);
            }

            LoadQueuedLevels();

			// At most one pass per frame.
			yield return Globals.waitForEndOfFrame;
		}
	}

	public void LoadQueuedLevels()
    {
        Queue<string> queuedLevels = SceneManager.Instance.GetLevelQueue();
        Dictionary<string, AssetBundle> loadedLevels = SceneManager.Instance.GetLevelBundles();
        Dictionary<string, AssetBundle> loadedThemes = SceneManager.Instance.GetThemeBundles();
        List<string> pendingLevelRequest = SceneManager.Instance.GetPendingLevelRequests();

		while (queuedLevels.Count > 0)
		{
			string levelName = queuedLevels.Peek();

			// Stops at the first level that is not ready, so queued levels always open in request
			// order.
			if (loadedLevels.ContainsKey(levelName) == false ||
				loadedThemes.ContainsKey(GetLevelTheme(levelName)) == false)
			{
                IxnonexDebug.Log("Attempted to load a level that does not have an assetbundle loaded or pending!");
				break;
			}

			levelName = queuedLevels.Dequeue();
            Application.LoadLevelAsync(levelName);
			IxnonexDebug.Log("Want to load \"" + levelName + "\"");
		    // Set as soon as the async load starts, before the scene has finished loading.
		    Globals.currentlyLoadedLevelName = levelName;
		}
	}
	
	/*                   Server stuff                   */
	
	private IEnumerator ProcessBundles(Dictionary<string,WWW> bundleDictionary)
    {
		// Waits for each request in turn. Loading is marked done only after the last one.
		foreach (WWW www in bundleDictionary.Values)
        {
			yield return www;
			AssetBundle bundle = www.assetBundle;
			IxnonexDebug.Log("Finished loading bundle: " + www.url);
		}
		
		pendingLoad = false;
		loadingComplete = true;
		yield return null;
	}
	
	void Update ()
    {
	}
		
	/// <summary>
	/// Starts true in Start and is cleared by the coroutine only while pendingLoad is set.
	/// </summary>
	public bool IsDone()
    {
		return loadingComplete;
	}
	
	public bool IsPending()
    {
		return pendingLoad;
	}
}
