using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps a reference to the player and to his ghost on the tracks from the fp.
/// </summary>
public class PlayerAvatarManager
{	
	private Avatar playerAvatar;
	private Avatar ghostAvatar; 
    private Avatar opponentAvatar;

	private Transform bonePelvis;
	
	private string[] playerConfiguration;
	
	private bool hasSetupPlayer = false;

	// Indices into equippedAvatarItems that hold part reference ids (NWEquipmentSlot.SlotHair, SlotHead).
	public enum AvatarParts
	{
		RightWeapon = 2,
		LeftWeapon = 3
	}

	
	private PlayerAvatarManager() { }
	
    private static readonly PlayerAvatarManager instance = new PlayerAvatarManager();

    public static PlayerAvatarManager Instance
    {
        get
        {
            return instance;
        }
    }
	// Initialization
	void Start () 
	{
	}
	
	/// <summary>
	/// Gets or sets the player avatar.
	/// </summary>
	/// <value>
	/// The player avatar.
	/// </value>
	public Avatar PlayerAvatar
	{
	    get { return playerAvatar; }
	    set { playerAvatar = value; }
	}
	
	/// <summary>
	/// Gets or sets the ghost avatar.
	/// </summary>
	/// <value>
	/// The ghost avatar.
	/// </value>
	public Avatar GhostAvatar
	{
	    get { return ghostAvatar; }
	    set { ghostAvatar = value; }
	}

    public Avatar OpponentAvatar
    {
        get { return opponentAvatar; }
        set { opponentAvatar = value; }
    }
	
	public Transform BonePelvis
	{
		get { return bonePelvis; }
	}
	
	/// <summary>
	/// Sets the configuration.
	/// </summary>
	/// <param name='config'>
	/// Config.
	/// </param>
	public void SetConfiguration(string[] config)
	{
        playerConfiguration = config;
	    // Before SetupPlayer has run, the settings are only stored; SetupPlayer applies them to
	    // each new avatar.
	    if (hasSetupPlayer)
        {
	        playerAvatar.SetConfiguration(playerConfiguration);
			ghostAvatar.SetConfiguration(playerConfiguration);
	    }

	}

    /// <summary>
    /// Unlike the string overload, this one stores nothing, so equipment sent before setup is
    /// dropped.
    /// </summary>
    public void SetConfiguration(List<MongoDB.Bson.ObjectId> equippedItems)
    {
        if (hasSetupPlayer)
        {
            playerAvatar.SetConfigFromEquip(equippedItems);
            ghostAvatar.SetConfigFromEquip(equippedItems);
        }
    }
	
	/// <summary>
	/// Sets up the player.
	/// </summary>
	public IEnumerator SetupPlayer()
	{
	    // Each avatar is created only once; later calls keep the existing ones and their settings.
	    if (playerAvatar == null)
        {
			playerAvatar = AvatarSystemManager.Instance.CreatePlayerAvatar(true, true);
			playerAvatar.Root.AddComponent<AnimationEventListener>();
			playerAvatar.Ragdoll.name = "Player Ragdoll";
			// BonePelvis is set only here, so it stays null until the player avatar is created.
			bonePelvis = playerAvatar.FindChildByName(playerAvatar.Root.transform, "NW_Rig_001:Pelvis");

			// The avatar and its ragdoll both survive scene loads; the ragdoll starts inactive.
			GameObject.DontDestroyOnLoad(playerAvatar);
			GameObject.DontDestroyOnLoad(playerAvatar.Ragdoll);
			playerAvatar.Ragdoll.SetActive(false);
			playerAvatar.SetConfiguration(playerConfiguration);

			SkinnedMeshRenderer smr = playerAvatar.Root.GetComponent<SkinnedMeshRenderer>();
			Object.Destroy(smr);
		}

        if (ghostAvatar == null)
        {
			ghostAvatar = AvatarSystemManager.Instance.CreatePlayerAvatar(false, true);
			// Creation may return null; setup then goes on without a ghost.
			if (ghostAvatar != null) {
				ghostAvatar.Root.name = ghostAvatar.Root.name + " (Ghost)";
				ghostAvatar.Ragdoll.name = "Ghost Ragdoll";
				ghostAvatar.SetAlpha(0.45f);

				GameObject.DontDestroyOnLoad(ghostAvatar);
				GameObject.DontDestroyOnLoad(ghostAvatar.Ragdoll);
				ghostAvatar.Ragdoll.SetActive(false);
				ghostAvatar.SetConfiguration(playerConfiguration);
			}
		}
        if (Ixnonex.NinjaWarrior.Globals.Player == null)
        {
            Ixnonex.NinjaWarrior.Globals.Player = new NWPlayer();
        }
        // Set only after creation has run, so SetConfiguration forwards settings only from then
        // on.
        hasSetupPlayer = true;
        yield return null;
	}
}
