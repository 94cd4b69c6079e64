/*
 * Shows a shared loading overlay while any network request is pending. Callers bracket each
 * request with AddPendingNetworkRequest and RemovePendingNetworkRequest, which change a static
 * counter. They set a flag only when the overlay should change. Update applies that flag on the
 * next frame, showing or hiding the overlay and choosing its UI layer.
 */
using UnityEngine;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using Ixnonex.Shared;

public class NetworkLoadingScreen : MonoBehaviour 
{
	static private GameObject loadingScreen = null;
	private static int pendingNetworkRequests = 0;
	/// <summary>
	/// Marks a pending show or hide for Update, so the overlay is changed only when the counter
	/// crosses zero, not on every call.
	/// </summary>
	private static bool update = false;

	public static bool isPending()
	{
		return NetworkLoadingScreen.pendingNetworkRequests > 0;
	}

	public static void AddPendingNetworkRequest()
	{
		NetworkLoadingScreen.pendingNetworkRequests++;
		// Only the step from 0 to 1 requests a show; further requests just raise the count.
		if (NetworkLoadingScreen.pendingNetworkRequests == 1)
		{
			update = true;
		}
	}

	public static void RemovePendingNetworkRequest()
	{
		if (NetworkLoadingScreen.pendingNetworkRequests <= 0)
		{
			// Too many removes are logged, but the counter is still decremented and can go below
			// zero.
			IxnonexDebug.LogError("NetworkLoadingScreen: too many removes!");
		}
		NetworkLoadingScreen.pendingNetworkRequests--;
		if (NetworkLoadingScreen.pendingNetworkRequests <= 0)
		{
			update = true;
		}
	}

	void Awake () 
	{
		loadingScreen = this.transform.FindChild("screen").gameObject;
		UIUtils.SetUIWidgetRecursively(loadingScreen, false);
		// The overlay survives scene loads, so the static state stays tied to a live object.
		DontDestroyOnLoad(this);
	}
	
	void Update () 
	{		
		if (update)
		{
			if (NetworkLoadingScreen.pendingNetworkRequests > 0)
			{
				// The overlay uses the "UI" layer while the current state's name contains
				// "challenge", and the "TopUI" layer otherwise.
				if (StateManager.Instance.GetCurrentState().ToString().ToLower().Contains("challenge"))
				{
					UIUtils.AssignLayerRecursively(loadingScreen.transform, LayerMask.NameToLayer("UI"));
				}
				else
				{
					UIUtils.AssignLayerRecursively(loadingScreen.transform, LayerMask.NameToLayer("TopUI"));
				}	
				
				UIUtils.SetUIWidgetRecursively(loadingScreen, true);
			}
			else
			{
				UIUtils.SetUIWidgetRecursively(loadingScreen, false);
			}
			update = false;
		}
	}

}
