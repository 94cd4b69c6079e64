/*
 * Records the live player's run into a new replay while loading and showing a replay "ghost" for
 * the chosen account and level. ForcedSetup must run first. It starts recording through the
 * player's PlayerLocomotion, picks the ghost's account and level ids, and sets the state to
 * NotStarted. Update then advances a small state machine once per frame. A cached replay goes
 * straight to FoundData; otherwise a read is requested from the replay bucket, and GhostDataRead
 * sets NoData or FoundData when the bytes arrive. Replays are cached in a static dictionary, so
 * they outlive scenes and GhostManager instances.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MongoDB.Bson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class GhostManager : MonoBehaviour 
{
	/* Set in setup */
	public GameObject playerObject;
	public GameObject ghostObject;
	
	/* Used for local storage */
	private static ReplayManager recordingReplay = null;
	/// <summary>
	/// Keys are accountId.ToString() followed directly by levelId.ToString(), with no separator.
	/// Two 24-character ObjectId hex strings give a 48-character key. SetAsFastest,
	/// AlreadyCachedGhost, GetGhost and GenerateKey all build keys this way.
	/// </summary>
	private static Dictionary<string,ReplayManager> cachedReplays = new Dictionary<string, ReplayManager>();
	
	/* State of the GhostManager */
	public enum LoadingGhostData
    {
		Invalid,
	    NotStarted,
		InWWW,
		NoData,
		FoundData,
		Done,
	}
	/// <summary>
	/// Starts as Invalid, the first enum member. Update has no case for Invalid, so nothing loads
	/// until ForcedSetup sets NotStarted.
	/// </summary>
	private LoadingGhostData loadingGhostData;
	
	/* Cached references, these can be reused */
	private static GhostManager globalGhostManager = null;
	[SerializeField]
    private PlayerSpawner playerSpawner;   

	/* Keys for recognizing recordings */
	private ObjectId ghostAccountId = ObjectId.Empty;
	private ObjectId currLevelId = ObjectId.Empty;

    /// <summary>
    /// The first GhostManager to wake becomes Instance. Any later one destroys its own GameObject
    /// at once.
    /// </summary>
    void Awake()
    {
        if (globalGhostManager == null)
            globalGhostManager = this;
        else
        {
            if (globalGhostManager != this)
                DestroyImmediate(this.gameObject);
        }
	}

	public void Setup()
    {
	}

    public void ForcedSetup(PlayerSpawner playerSpawner)
    {
        this.playerSpawner = playerSpawner;
        loadingGhostData = LoadingGhostData.NotStarted;

        if (playerObject == null || ghostObject == null)
        {
            IxnonexDebug.LogError("GhostManager, requires objects for player and ghost to be set.");
        }

        playerObject.SetActive(true);
        PlayerLocomotion pLocomotionScript = playerObject.GetComponent<PlayerLocomotion>();
        // Each call replaces the static recording with an empty one. The previous run survives
        // only if SetAsFastest already cached its reference.
        recordingReplay = new ReplayManager();
        pLocomotionScript.ReplayRecord(recordingReplay);

        if (ghostObject != null && this.playerSpawner != null)
        {
			// The ghost belongs to the player's own account in SinglePlayer and SpecialCompetition, and to the
			// opponent in every other mode.
			if(Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.SinglePlayer ||
			   Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.SpecialCompetition)
				ghostAccountId = Ixnonex.NinjaWarrior.Globals.Player.Data._id;
			else if(Ixnonex.NinjaWarrior.Globals.mode == NinjaWarriorClassLib.Mode.Multiplayer)
				ghostAccountId = Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.accountID;
			else
				ghostAccountId = Ixnonex.NinjaWarrior.Globals.multiplayerOpponent.oppStageData.accountID;

			
			// Without current theme refs the level was entered directly. The level id then stays
			// Empty, so cache and storage keys use the empty id, and bootStart records which path
			// was taken.
			if(Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs() == null)
			{
				//Loading directly into level
				IxnonexDebug.Log("Loading directly into a level so forced to use default levelId");
				currLevelId = ObjectId.Empty;
				Ixnonex.NinjaWarrior.Globals.bootStart = false;
			}
			else
			{
		        currLevelId = Ixnonex.NinjaWarrior.Globals.GetCurrentLevel().levelID;
				Ixnonex.NinjaWarrior.Globals.bootStart = true;
			}
			
        }
    }

	public void SetAsActiveGhostData()
	{
        // GetGhost indexes the cache directly, so this relies on FoundData being reached only
        // after the key was cached. When tutorialProgress equals 4, ghostReplay keeps the null
        // that the NotStarted step set.
        if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress != 4)
        {
            Globals.ghostReplay = GetGhost(ghostAccountId, currLevelId);
        }
		ghostObject.SetActive(true);

		//Now enable the renderers.

		Renderer [] renders = ghostObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer render in renders)
		{
			render.enabled=true;
		}
		// Runs after Globals.ghostReplay is assigned and the ghost is active.
		playerSpawner.UpdateGhostScripts();

		// Reset ghost alpha
		PlayerAvatarManager.Instance.GhostAvatar.SetAlpha(0.45f);
	}

	/// <summary>
	/// Acts only when the ghost's Animation has more than one clip. It then re-enables
	/// GhostLocomotion and moves the parent 100 units along -x, undoing HideGhost's offset. The
	/// offset is not tracked, so every call shifts the parent again.
	/// </summary>
	public void ShowGhost() {
		GhostLocomotion locoScript = ghostObject.transform.parent.GetComponent<GhostLocomotion>();
		/* Force the animation to playback when enabled */
        if (locoScript.transform.GetComponentInChildren<Animation>().GetClipCount() > 1)
        {
            locoScript.enabled = true;
            ghostObject.transform.parent.position -= new Vector3(100f, 0f, 0f);
        }
	}

	/// <summary>
	/// Hides the ghost by stopping its locomotion and moving the parent 100 units along +x, rather
	/// than deactivating the object.
	/// </summary>
	public void HideGhost() {
		GhostLocomotion locoScript = ghostObject.transform.parent.GetComponent<GhostLocomotion>();
		locoScript.enabled = false;
		ghostObject.transform.parent.position += new Vector3(100f, 0f, 0f);
	}

	public void DisableGhost()
    {
        ghostObject.SetActive(false);
	}

	public void EnableGhost()
    {
        ghostObject.SetActive(true);
	}

	private void Update() 
    {
        switch (loadingGhostData)
        {
            // Clears the active ghost first. A cache hit goes straight to FoundData; otherwise a
            // storage read starts and InWWW waits until GhostDataRead changes the state.
            case LoadingGhostData.NotStarted:
                Globals.ghostReplay = null;
                if (AlreadyCachedGhost(ghostAccountId, currLevelId))
                    loadingGhostData = LoadingGhostData.FoundData;
                else
                {
					LoadGhostData(ghostAccountId, currLevelId);
                    loadingGhostData = GhostManager.LoadingGhostData.InWWW;
                }
                break;
			case LoadingGhostData.InWWW:
				/* Do nothing */
				break;
            case LoadingGhostData.NoData:
            {
                //No ghost data found for this level. We disable the ghost in the tutorial
                if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress != 4)
                {
                    HideGhost();
                    loadingGhostData = LoadingGhostData.Done;
                }
                break;
            }

            case LoadingGhostData.FoundData:
                SetAsActiveGhostData();
				loadingGhostData = LoadingGhostData.Done;
                break;
            case LoadingGhostData.Done:
                /* Do nothing */
                break;
        };
	}

	/***** Local cache handling *****/
	
	/* For the recording process */
	public void SetAsFastest(ObjectId accountId, ObjectId challengeId)
	{
		// Stores a reference to the current recording, not a copy, and overwrites any earlier
		// replay under that key. ForcedSetup allocates a fresh recording later, so the cached one
		// is not altered by later runs.
		string key = accountId.ToString() + challengeId.ToString();
		if(cachedReplays.ContainsKey(key))
			cachedReplays[key] = recordingReplay;
		else
			cachedReplays.Add(key, recordingReplay);
	}

	public bool AlreadyCachedGhost(ObjectId accountId, ObjectId challengeId)
	{
		string key = accountId.ToString() + challengeId.ToString();
		if(cachedReplays.ContainsKey(key))
			return true;
		return false;
	}
	
	/// <summary>
	/// Throws KeyNotFoundException if the key is absent; check AlreadyCachedGhost first.
	/// </summary>
	public ReplayManager GetGhost(ObjectId accountId, ObjectId challengeId)
	{
		string key = accountId.ToString() + challengeId.ToString();
		return cachedReplays[key];
	}

	/***** Server interactions *****/
	string GenerateKey(ObjectId accountId, ObjectId challengeId)
	{
		return accountId.ToString() + challengeId.ToString();
	}
	
	void LoadGhostData(ObjectId accountId, ObjectId challengeId)
	{
		string key = GenerateKey(accountId, challengeId);
		// The object name is the cache key. GhostDataRead is the callback, and the context is
		// null.
		GetS3URL.CreateRead(Globals.BUCKET_REPLAYS, key, GhostDataRead, null);
	}
	
	public void GhostDataRead(byte[] bytes, object iContext)
	{
		// Null or empty bytes mean there is no ghost.
		if (bytes == null || bytes.Length == 0)
		{
			loadingGhostData = LoadingGhostData.NoData;
		}
		else
		{
			ReplayManager gRep = new ReplayManager();
			gRep.FromBytes(bytes);
			// The key uses the current ghostAccountId and currLevelId, not the ids that were
			// passed to LoadGhostData. Those fields must not change while a read is in flight. Add
			// throws if the key is already cached.
			string key = GenerateKey(ghostAccountId,currLevelId);
			cachedReplays.Add(key,gRep);

			loadingGhostData = GhostManager.LoadingGhostData.FoundData;
		}
	}
	
	IEnumerator LoadGhostDataCo(string url)
    {
        WWW ghostData = new WWW(url);
        yield return ghostData;
		
		if (ghostData.error != null && ghostData.error.Length > 0)
		{
			loadingGhostData = LoadingGhostData.NoData;
		}
        else
        {
			ReplayManager loadedReplay = new ReplayManager();
			loadedReplay.FromBytes(ghostData.bytes);
			string key = GenerateKey(ghostAccountId,currLevelId);
			cachedReplays.Add(key,loadedReplay);

			loadingGhostData = GhostManager.LoadingGhostData.FoundData;
        }
    }
    
	/// <summary>
	/// Numeric streams y, z and roty are resampled; anim is written as animation events. Returns
	/// ToBytes's compressed bytes, or null if serialization fails.
	/// </summary>
	public byte[] CompressLatest()
	{
		string[] keyStreams = {"y", "z", "roty"};
		string[] contextStreams = {"anim"};
		byte[] result = recordingReplay.ToBytes(keyStreams, contextStreams);
		return result;
	}
	
	public static GhostManager Instance
    {
        get { return globalGhostManager; }
    }
}
