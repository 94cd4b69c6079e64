/*
 * Runs the first boot steps as a state machine that advances once per OnUpdate call. OnEnter shows
 * the loading screen, starts the ChartBoost and Partytrack SDKs, records an install event and sets
 * BootError as the exception state. OnUpdate then sends the login, checks the server version,
 * refreshes the cached version file, waits for login to create the persistent helpers, and waits
 * for the server time before switching to BootMain. Requests are sent once and their reply flags
 * are polled on later frames, so a step can span many frames.
 */
using UnityEngine;
using System.IO;
using System.Text;
using Ixnonex.Shared;
using Ixnonex.NinjaWarrior;
using System;

public class BootStateLoading : BaseState
{
    /// <summary>
    /// Steps run in the listed order, but AsynchEntry and BadVersion have no case, so a client with
    /// a mismatched version stays in BadVersion with only the dialog objects active.
    /// </summary>
    private enum State
    {
        AsynchEntry,
        Initialize,
        CheckVersion,
		CheckBundles,
        BadVersion,
        WaitForLogin,
        GetTime,
        Done,
    }

    private State state;

    /// <summary>
    /// Request objects are kept across frames so later steps can poll their reply flags; the login
    /// result itself is read through the static NWLogin.OK.
    /// </summary>
    private NWLogin login = null;
    private NWGetServerTime getTime = null;
    private NWGetServerVersion versionRequester = null;
	
    public BootStateLoading(int state) : base(state)
    {
        
    }
	
    public override void OnEnter()
    {			
        Menu_LoadingScreen.Instance.ShowHideLoadingScreen(true);

        /*ChartBoost region */
        string chartBoostAppID = "YOUR_CHARTBOOST_APP_ID";
        string chartBoostAppSignature = "YOUR_CHARTBOOST_APP_SIGNATURE";

        ChartBoostAndroid.init(chartBoostAppID, chartBoostAppSignature);
        ChartBoostAndroid.trackEvent("install", 0, new System.Collections.Generic.Dictionary<string, object>());

        int appId = 0;
        string appKey = "YOUR_PARTYTRACK_APP_KEY";
        Partytrack.openDebugInfo();
        Partytrack.start(appId, appKey);
        
        myStateManager.SetExceptionState(GameStates.BootError);

        // Starting at Initialize skips AsynchEntry, which is the enum's default value.
        state = State.Initialize;
    }

    /// <summary>
    /// Builds a persistent object holding AvatarStreamingLoader and AvatarHelper; BootStateMain's
    /// LoadPlayerAvatar step calls AvatarStreamingLoader.Instance, so this has to run before that
    /// step.
    /// </summary>
    private void CreateAvatarLoaderObject()
    {
        GameObject avatarLoaderGameObject = new GameObject("Avatar Streaming Loader");
        avatarLoaderGameObject.AddComponent<AvatarStreamingLoader>();
		avatarLoaderGameObject.AddComponent<AvatarHelper>();
        GameObject.DontDestroyOnLoad(avatarLoaderGameObject);
    }

    public override void OnUpdate(float dt)
    {
        switch (state)
        {
          case State.Initialize:

                DNS.Add("127.0.0.1", "127.0.0.1");

                login = new NWLogin();

                string loginDevice = null;

                // By default the login key is the device ID passed through Crypto.Hash.Encrypt; a
                // non-null overrideLoginDevice replaces it unchanged.
                if (AnyUserLogin.overrideLoginDevice == null)
                {
                    loginDevice = Crypto.Hash.Encrypt(SystemInfo.deviceUniqueIdentifier);
                }
                else
                {
                    loginDevice = AnyUserLogin.overrideLoginDevice;
                }
                
                // Login is sent without waiting; its completion is checked in WaitForLogin, after
                // the version and cache steps.
                login.Send(loginDevice);
                
                InventoryManager.Inventory = new InventoryManager();

                state = State.CheckVersion;
                break;
		
          case State.CheckVersion:
                    // The first visit sends the version request, and later frames poll Replied
                    // until the server answers.
                    if (versionRequester == null)
                    {
                        versionRequester = new NWGetServerVersion();
                        versionRequester.Send();
                    }
                    else
                    {
                        if (versionRequester.Replied == true)
                        {
                            // The client is rejected only when both versions are known and differ;
                            // if either one is null the check passes, so a null ServerVersion goes
                            // straight to CheckBundles.
                            if (
                                Globals.ClientVersion != null &&
                                versionRequester.ServerVersion != null &&
                                versionRequester.ServerVersion != Globals.ClientVersion
                           )
                            {
                                //All non-message handling game objects needs to be deactivated.
                                GameObject[] gameObjects = (GameObject[])GameObject.FindObjectsOfType(
                                    typeof(GameObject));
                                // Every active GameObject without an EtceteraAndroidManager,
                                // EtceteraAndroidEventListener or SystemDialogManager is disabled,
                                // which stops its scripts while the dialog and its event handling
                                // keep running.
                                foreach (GameObject gameObject in gameObjects)
                                {
                                    EtceteraAndroidManager eam = gameObject.GetComponent<EtceteraAndroidManager>();
                                    EtceteraAndroidEventListener eael =
                                        gameObject.GetComponent<EtceteraAndroidEventListener>();
                                    SystemDialogManager sdm = gameObject.GetComponent<SystemDialogManager>();
                                
                                    if ((eam == null) &&
                                        (eael == null) &&
                                        (sdm == null))
                                    {
                                        gameObject.SetActive(false);
                                    }
                                }

                                VersionDialog.Create("Error",
                                                     "Your client is out of date. " +
                                                     "Download the latest version to continue playing.");

                                state = State.BadVersion;
                            }
                            else
                            {
                                state = State.CheckBundles;
                            }
                        }
                    }
                break;
			
		case State.CheckBundles:
			// Try to load version.
			string file = "version.bytes";
			
			// A null result is treated as having no cached version file and takes the else branch.
			byte[] data = LocalStorage.LoadBinary(file);
			bool wasCached = data == null ? false : true;
			
			if (wasCached == true)
			{
				MemoryStream memory = new MemoryStream(data);
				StreamReader reader = new StreamReader(memory, System.Text.Encoding.UTF8);

				string version = reader.ReadLine();
				// An empty file, where ReadLine returns null, or a stored version that differs
				// from ClientVersion sets IgnoreCache and rewrites the file. For example, stored
				// 1.0 with client 1.1 ignores the cache once; the next boot finds 1.1 and leaves
				// IgnoreCache untouched.
				if (version == null || string.Compare(version, Globals.ClientVersion) != 0)
				{
					Globals.IgnoreCache = true;
					
					// Cache new version file.
					MemoryStream memServerVersion = new MemoryStream();
					StreamWriter writeServerVersion = new StreamWriter(memServerVersion, System.Text.Encoding.UTF8);
					writeServerVersion.WriteLine(Globals.ClientVersion);
					// Closing the writer flushes its buffer into the MemoryStream, and ToArray
					// still returns the contents of a closed stream, so the save has to follow
					// these closes.
					writeServerVersion.Close();
					memServerVersion.Close();
					LocalStorage.SaveBinary(file, memServerVersion.ToArray());
				}
				
				reader.Close();
			    memory.Close();
			}
			else
			{
				// Cache version.
				MemoryStream mem = new MemoryStream();
				// A first run has nothing to compare against, so the current version is cached
				// without setting IgnoreCache.
				StreamWriter write = new StreamWriter(mem, System.Text.Encoding.UTF8);
				write.WriteLine(Globals.ClientVersion);
				write.Close();
				mem.Close();			
				LocalStorage.SaveBinary(file, mem.ToArray());
			}
			state = State.WaitForLogin;
		break;
		
          case State.WaitForLogin:
                // Polls the static flag until the login sent in Initialize has succeeded; until
                // then this step does nothing.
                if (NWLogin.OK == true)
                {
					CreateAvatarLoaderObject();
					Ixnonex.Analytics.SessionBegin();
					
					// A tutorial manager is created only while tutorialProgress is at most
					// tutorialCount; with a count of 5, progress 5 still gets one and progress 6
					// does not.
					if (Globals.Player.Data.tutorialProgress <= Globals.tutorialCount)
					{
						GameObject tutorialManager = new GameObject("Tutorial Manager");		
						tutorialManager.AddComponent<TutorialManagerGO>();
						GameObject.DontDestroyOnLoad(tutorialManager);
					}

					// Localization is kept across scene loads and limited to the single English
					// dictionary loaded from Resources.
					UnityEngine.Object.DontDestroyOnLoad(Localization.instance.gameObject);
					Localization.instance.startingLanguage = "ENGLISHDICTIONARY";
                    Localization.instance.languages = new TextAsset[1];
                    Localization.instance.languages[0] = Resources.Load("Language/ENGLISHDICTIONARY") as TextAsset;
					
					Input.multiTouchEnabled = false;
					//Create IAB Controller
					GameObject iabController = new GameObject("IAB Manager");
	    			AndroidIAPManager iabManager = iabController.AddComponent<AndroidIAPManager>();
					
                    BarkDeviceStats();

                    // getTime is created only here, and GetTime reads it without a null check, so
                    // this has to stay on the path into GetTime.
                    getTime = new NWGetServerTime();
                    getTime.Send();

                    state = State.GetTime;
                }
		break;
					
          case State.GetTime:
                if (getTime.replyReceived)
                {
                    state = State.Done;
                }
		break;
		
		case State.Done:
			Set(GameStates.BootMain);
		break;
        }
	} 

    public override void OnExit()
    {
		
	}

    /// <summary>
    /// Sends three Bark events tagged DEVICE with the SYSTEM, GRAPHICS and GFX subtags, each
    /// carrying its SystemInfo values as strings in a fixed order. They are sent only when
    /// tutorialProgress is 0.
    /// </summary>
    private void BarkDeviceStats()
    {
        if (Globals.Player.Data.tutorialProgress == 0)
        {
            Bark.Event(new string[] { "DEVICE", "SYSTEM", SystemInfo.operatingSystem,
															 SystemInfo.processorType,
															 SystemInfo.processorCount.ToString(),
															 SystemInfo.systemMemorySize.ToString(),
															 SystemInfo.deviceType.ToString(),
															 SystemInfo.deviceModel});

            Bark.Event(new string[] { "DEVICE", "GRAPHICS", SystemInfo.graphicsMemorySize.ToString(),
															  SystemInfo.graphicsDeviceName,
															  SystemInfo.graphicsDeviceVendor,
															  SystemInfo.graphicsDeviceVersion,
															  SystemInfo.graphicsShaderLevel.ToString(),
															  SystemInfo.graphicsPixelFillrate.ToString()});

            Bark.Event(new string[] { "DEVICE", "GFX", SystemInfo.supportsRenderTextures.ToString(),
													   SystemInfo.supportsImageEffects.ToString(),
													   SystemInfo.supportsComputeShaders.ToString(),
													   SystemInfo.supportsInstancing.ToString(),
													   SystemInfo.supportedRenderTargetCount.ToString(),
													   SystemInfo.supportsVertexPrograms.ToString()});
        }
    }
}
