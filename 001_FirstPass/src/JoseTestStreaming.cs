/*
 * Downloads one asset bundle from the avatar system's base URL five seconds after the component
 * wakes, and instantiates the bundle's "rendererobject" GameObject. After two more five-second
 * waits it first releases the bundle and then destroys the instance. Each release is followed by
 * unloading unused assets and forcing garbage collection.
 */
using System;
using System.Collections;
using UnityEngine;

public class JoseTestStreaming : MonoBehaviour
{
	public JoseTestStreaming()
	{
	}

	private WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

	private string bundleName = "nw_rig_001-everydaywear_hat_001";

	private void Awake()
    {
		StartCoroutine(this.StreamAvatarAssetBundle());
    }

	private IEnumerator StreamAvatarAssetBundle()
	{
		IxnonexDebug.LogWarning("Starting to load in five seconds!");
		yield return new WaitForSeconds(5f);

		WWW wwwStreamRequest = new WWW(AvatarSystemManager.AssetbundleBaseURL + bundleName + ".assetbundle");
		yield return wwwStreamRequest;

		AssetBundleRequest gameObjectRequest = wwwStreamRequest.assetBundle.LoadAsync("rendererobject", typeof(GameObject));

		while (!gameObjectRequest.isDone)
		{
			yield return waitForEndOfFrame;
		}

		GameObject guineaPig = (GameObject)Instantiate(gameObjectRequest.asset);
		IxnonexDebug.LogWarning("Finished loading");
		yield return new WaitForSeconds(5.0f);

		gameObjectRequest = null;
		// Unload(false) releases the bundle itself but keeps assets already loaded from it, so
		// guineaPig stays intact until DestroyImmediate.
		wwwStreamRequest.assetBundle.Unload(false);
		wwwStreamRequest.Dispose();
		wwwStreamRequest = null;

		Resources.UnloadUnusedAssets();
		GC.Collect();

		IxnonexDebug.LogWarning("Finished unloading");
		yield return new WaitForSeconds(5.0f);

		DestroyImmediate(guineaPig);
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
