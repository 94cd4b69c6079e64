/*
 * Runs the second boot phase as a state machine stepped once per OnUpdate call. It fetches ref
 * hashes, then globals, then sends a batch of data requests together and waits for all of them. It
 * then downloads level asset bundles, starts the persistent scene manager and waits for it, and
 * loads the player avatar and boost models. Finally it switches to main menu or challenge loading.
 * Each step either starts work and moves on, or polls a done flag and waits, so request and helper
 * objects are held in fields between frames. Most transitions go through the State property, which
 * logs slow states.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;
using Ixnonex.Shared;
using MongoDB.Bson;

public class BootStateMain : BaseState
{
    private enum BootState
    {
        ServerCallsInit,
        ServerCallsInitWait,
        ServerCallsGlobalsWait,
        ServerCallsWait,
		LoadPlayerAvatar,
		WaitForAvatar,
		DownloadLevelAssetBundles,		
		StreamLevelAssetBundles,
		LoadBoostModels,
		WaitForBoostModels,
        Done,
    }

    /// <summary>
    /// Starts at ServerCallsInit only because that is the enum's default value; OnEnter does not
    /// set it.
    /// </summary>
    BootState state;

    NWGetRefHashes getRefHashes = null;
    NWGetItemRefData getItemRefs = null;
    NWGetColorRefs getColorRefs = null;
    NWGetPlayerInventory getPlayerInv = null;
    NWGetThemeRefs getThemeRefs = null;
    NWGetSpecialCompRef getSpecialCompRef = null;
    NWGetPlayerAchievements getSavedAchievements = null;
    NWGetPlayerLevelRefs getPlayerLevelRefs = null;
    /// <summary>
    /// Stays null when the player has no dojo, and ServerCallsWait treats null as done.
    /// </summary>
    NWDojoMemberList getDojoData = null;
    NWGetSoloRank getRank = null;
    NWGetPlayerLeaderBoardEntries getPlayerLeaderboard = null;
    NWGetPurchasableItemRefs getPurchasableItemRefs = null;
    NWGetLootFound getLootFound = null;
    NWGetCollectedItems getCollectedItems = null;
    NWGetGlobals getGlobals = null;
    NWGetAchievementRefs getAchRefs = null;
    NWGetSpecialCompData getSpecialCompData = null;
    NWGetBanners getBanners = null;
	
	GameObject loadBoostModelsGO = null;
	
	SceneManagerController sceneManagerController = null;
	AssetBundleRetriever assetBundleRetriever = null;
	    
    public BootStateMain(int State) : base(State)
    {
        stateID = State;
    }

    /// <summary>
    /// Time of the last transition. It is first set when the object is constructed, so the first
    /// logged duration includes any time before OnEnter.
    /// </summary>
    System.DateTime lastUpdate = System.DateTime.UtcNow;
    BootState State
    {
        get
        {
            return state;
        }

        set
        {
            // Logs the state being left, not the new one, when it lasted more than half a second;
            // leaving ServerCallsWait after 2.3 s logs that name with 2.3.
            System.TimeSpan timeSpentInState = System.DateTime.UtcNow - lastUpdate;
            lastUpdate = System.DateTime.UtcNow;

            if (timeSpentInState.TotalSeconds > .5)
            {
                IxnonexDebug.LogUI("Exited State: \"" +
                    state + "\" after " + timeSpentInState.TotalSeconds + " total seconds.");
            }

            state = value;
        }
    }
    
    public override void OnEnter()
    {
        IxnonexDebug.Log("I am entering boot main");                
    }

    public override void OnUpdate(float dt)
    {
        switch (State)
        {
            case BootState.ServerCallsInit:
                IxnonexDebug.TimeStamp("BootState.ServerCallsInit");
                getRefHashes = new NWGetRefHashes();
                getRefHashes.Send();    
                State = BootState.ServerCallsInitWait;
            break;
                        
            case BootState.ServerCallsInitWait:
                // Globals are requested only after the ref hashes have replied.
                if (getRefHashes.Replied)
                {
                    IxnonexDebug.TimeStamp("BootState.ServerCallsInitWait");
                    getGlobals = new NWGetGlobals();
                    getGlobals.Send();
                    State = BootState.ServerCallsGlobalsWait;
                }
            break;

            case BootState.ServerCallsGlobalsWait:
                // The whole batch below waits for globalsLoaded. Its requests are then sent in one
                // frame without waiting on one another.
                if (getGlobals.globalsLoaded)
                {
                    IxnonexDebug.TimeStamp("BootState.ServerCallsGlobalsWait");

                    if (Menu_LoadingScreen.Instance != null)
                    {
                        Menu_LoadingScreen.Instance.RandomizeTip();
                    }
                    getItemRefs = new NWGetItemRefData();
                    getItemRefs.Send();

                    getColorRefs = new NWGetColorRefs();
                    getColorRefs.Send();

                    getPlayerInv = new NWGetPlayerInventory();
                    getPlayerInv.Send();

                    getCollectedItems = new NWGetCollectedItems();
                    getCollectedItems.Send(Globals.Player.Data._id);

                    getThemeRefs = new NWGetThemeRefs();
                    getThemeRefs.Send();

                    getSpecialCompRef = new NWGetSpecialCompRef();
                    getSpecialCompRef.Send();

                    getAchRefs = new NWGetAchievementRefs();
                    getAchRefs.Send(AchievementManager.Instance.GetLastTimeUpdated());

                    getSavedAchievements = new NWGetPlayerAchievements();
                    getSavedAchievements.Send();

                    getPlayerLevelRefs = new NWGetPlayerLevelRefs();
                    getPlayerLevelRefs.Send();

                    getRank = new NWGetSoloRank();
                    getRank.Send();

                    // Dojo members are fetched only when dojoID is not ObjectId.Empty; otherwise
                    // getDojoData stays null.
                    if (Globals.Player.Data.dojoID != ObjectId.Empty)
                    {
                        getDojoData = DojoManager.Instance.MemberList(Globals.Player.Data.dojoID);
                    }

                    // This request comes from LeaderboardManager instead of being built here, but
                    // it is polled the same way below.
                    getPlayerLeaderboard = LeaderboardManager.Leaderboard.PullPlayerLeaderboardEntries();

                    getPurchasableItemRefs = new NWGetPurchasableItemRefs();
                    getPurchasableItemRefs.Send();

                    getLootFound = new NWGetLootFound();
                    getLootFound.Send();

                    getSpecialCompData = new NWGetSpecialCompData();
                    getSpecialCompData.Send();

                    getBanners = new NWGetBanners();
                    getBanners.Send();

                    State = BootState.ServerCallsWait;
                }
            break;

            case BootState.ServerCallsWait:
                //Wait for callback from server.
                if (getRank.replyReceived &&
                    getPlayerLevelRefs.playerLevelRefsLoaded &&
                    getSavedAchievements.replyReceived &&
                    getAchRefs.replyReceived &&
                    getSpecialCompRef.isDone &&
                    getThemeRefs.themeRefsLoaded &&
                    getCollectedItems.replyReceived &&
                    getPlayerInv.itemsLoaded &&
                    getItemRefs.itemRefsLoaded &&
                    getColorRefs.replyReceived
                   )
                {
                    // A null getDojoData counts as done, so a player without a dojo is not held
                    // up; with a dojo, its replyReceived must also be true.
                    if ((getDojoData != null && getDojoData.replyReceived) || getDojoData == null)
                    {
                        if (getPlayerLeaderboard.replyReceived &&
                            getPurchasableItemRefs.itemRefsLoaded &&
                            getLootFound.lootFoundLoaded &&
                            getSpecialCompData.isDone &&
                            getBanners.replyReceived)
                        {
                            IxnonexDebug.TimeStamp("BootState.ServerCallsWait");
                            GameObject pushManager = new GameObject("PushManager");
                            pushManager.AddComponent<PushManagerController>();
                            GameObject.DontDestroyOnLoad(pushManager);                                

                            // State changes before the retriever is created, but both happen in
                            // this call, so DownloadLevelAssetBundles finds assetBundleRetriever
                            // set.
                            State = BootState.DownloadLevelAssetBundles; 		
                            GameObject assetBundleGO = new GameObject("Asset Bundle Retriever");		
                            assetBundleRetriever = assetBundleGO.AddComponent<AssetBundleRetriever>();                            
                        }
                    }
                }
            break;

            case BootState.DownloadLevelAssetBundles:
                if (assetBundleRetriever.IsDone())
                {
                    IxnonexDebug.TimeStamp("BootState.DownloadLevelAssetBundles");
                    // The retriever is destroyed once IsDone reports true. The scene manager
                    // created next is kept across scene loads for later states.
                    GameObject.Destroy(assetBundleRetriever.gameObject);
                    State = BootState.StreamLevelAssetBundles;
                    
                    //Create and initialize scene manager
                    GameObject sceneManagerGO = new GameObject("SceneManager");
                    sceneManagerController = sceneManagerGO.AddComponent<SceneManagerController>();
                    GameObject.DontDestroyOnLoad(sceneManagerGO);
                }
            break;

            case BootState.StreamLevelAssetBundles:
            if (sceneManagerController.IsDone())
            {
                IxnonexDebug.TimeStamp("BootState.StreamLevelAssetBundles");
                State = BootState.LoadPlayerAvatar;
            }
            break;

            case BootState.LoadPlayerAvatar:
                IxnonexDebug.TimeStamp("BootState.LoadPlayerAvatar");
                AvatarStreamingLoader.Instance.Process();
                // Process is called once and the step moves on straight away. The field is written
                // directly, so the State setter's timing log and lastUpdate skip this transition,
                // and the time later logged for WaitForAvatar includes this step.
                state = BootState.WaitForAvatar;
            break;

            case BootState.WaitForAvatar:
            // The avatar counts as loaded once both PlayerAvatar and its Root exist.
            if (PlayerAvatarManager.Instance.PlayerAvatar    != null &&
                PlayerAvatarManager.Instance.PlayerAvatar.Root != null)
            {
                IxnonexDebug.TimeStamp("BootState.WaitForAvatar");
                State = BootState.LoadBoostModels;
            }
            break;

            case BootState.LoadBoostModels:
                loadBoostModelsGO = new GameObject("Load Boost Models");
                loadBoostModelsGO.AddComponent<LoadBoostModels>().LoadModels();
                State = BootState.WaitForBoostModels;
            break;

            case BootState.WaitForBoostModels:    
                // The component is fetched again with GetComponent each frame, and the object is
                // destroyed only after isDone turns true.
                if (loadBoostModelsGO.GetComponent<LoadBoostModels>().isDone)
                {        
                    IxnonexDebug.TimeStamp("BootState.WaitForBoostModels");
                    GameObject.Destroy(loadBoostModelsGO);               
                    IxnonexDebug.LogUI("Boost models loaded!");
                    State = BootState.Done;
                }
            break;

            case BootState.Done:   
            IxnonexDebug.TimeStamp("BoostState.Done");

            // bootStart picks main menu loading or challenge loading; only the challenge path
            // clears canReceiveMobileMessage.
            if (Globals.bootStart)
            {
                Set(GameStates.MainMenuLoading);
            }
            else
            {               
                Set(GameStates.ChallengeLoading);
                Globals.canReceiveMobileMessage = false;
            }
            break;
        }
    }

    public override void OnExit()
    {
        IxnonexDebug.Log("I am exiting from the boot state main");                
    }
}
