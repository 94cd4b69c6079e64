/*
 * Places a player and a semi-transparent ghost at this spawner once a shared static flag is
 * raised. Start waits for the flag and the avatar system and records this transform. SetupPlayer
 * then creates or reuses both objects, parents the avatar meshes under them, enables their scripts
 * and hands them to GhostManager. Static fields keep the player, ghost and avatar across spawners
 * and scene loads.
 */
using UnityEngine;
using System.Collections;

public class PlayerSpawner : MonoBehaviour {

	/// <summary>
	/// Static so the spawned player, ghost and avatar outlive a single spawner; SetupPlayer only
	/// instantiates them while they are null.
	/// </summary>
	static GameObject player = null;
	static GameObject ghost = null;

	static Avatar avatar = null;
	static GameObject ghostPlayer = null;
	static GameObject ghostCharacter = null;

	private Vector3 originalPosition = Vector3.zero;
	private Vector3 originalRotation = Vector3.zero;
	private GameObject ghostManagerObj = null;

	[SerializeField]
	private GameObject	playerPrefab;
	[SerializeField]
	private GameObject	ghostPrefab;
	[SerializeField]
	private GhostManager ghostManager;

	/// <summary>
	/// Set true from outside to release the waiting Start; Start sets it back to false so the next
	/// spawner waits again.
	/// </summary>
	public static bool start = false;

	private IEnumerator Start () {
		while (!start) {
			yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		}

		// Only the first run waits for the avatar system; DontDestroyOnLoad keeps the cached
		// avatar alive for later scenes.
		if (avatar == null) {
			while (!AvatarSystemManager.Instance.HasAvatarSet) {
				yield return 0;
			}
			avatar = PlayerAvatarManager.Instance.PlayerAvatar;
			DontDestroyOnLoad((GameObject)avatar);
		}

		// The mesh root is rebuilt when absent, because SetupPlayer parents it under the player
		// and waits until it exists.
		if (avatar.Root == null) {
			avatar.InstantiateBase ();
			avatar.Rebuild ();
		}
		avatar.Ragdoll.SetActive(false);
		PlayerAvatarManager.Instance.GhostAvatar.Ragdoll.SetActive(false);

		originalPosition = transform.position;
		originalRotation = transform.eulerAngles;
		StartCoroutine(SetupPlayer());
		if (ghostManagerObj != null) {
			ghostManager = ghostManagerObj.GetComponent<GhostManager> ();
		}
		start = false;
	}

	private IEnumerator SetupPlayer (){
		while (avatar == null) { yield return null; }
		while (avatar.Root == null) { yield return null; }

		// A reused player only has its camera and scripts reconnected; its position is kept rather
		// than moved to this spawner.
		if (player == null) {
			player = (GameObject)Instantiate (playerPrefab);
			player.transform.position = originalPosition;
			player.transform.eulerAngles = originalRotation;
			player.layer = 19;
		} else {
			player.GetComponent<PlayerLocomotion>().ReconnectCameraAndScripts();
		}
		avatar.Root.transform.position = new Vector3(0,1,0);
		// Zeroing local position, scale and rotation after parenting makes the mesh sit exactly on
		// the player's origin.
		avatar.Root.transform.parent = player.transform;
		avatar.Root.transform.localPosition = new Vector3(0,0,0);
		avatar.Root.transform.localScale = new Vector3(1,1,1);
		avatar.Root.transform.localEulerAngles = Vector3.zero;
		UpdatePlayerScripts ();

		if (ghostPlayer == null) {
			ghostPlayer = (GameObject)Instantiate (ghostPrefab);
		} else {
			ghostPlayer.GetComponent<PlayerLocomotion>().Reset();
		}

		if (ghostCharacter == null) {
			ghostCharacter = (GameObject)PlayerAvatarManager.Instance.GhostAvatar;
		}

		ghostPlayer.transform.position = originalPosition;
		ghostCharacter.transform.parent = ghostPlayer.transform;
		ghostCharacter.transform.localPosition = new Vector3(0,0,0);
		ghostCharacter.transform.localScale = new Vector3(1,1,1);

		Renderer[] renderers = ghostCharacter.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers) {
			rend.enabled = true;
		}
		UnPauseScripts(player);
		UpdateGhostScripts ();
		ghostManager.playerObject = player;
		ghostManager.ghostObject = ghostCharacter;
		ghostManager.enabled = true;
		ghostManager.ForcedSetup (this);
	}

	private void UpdatePlayerScripts(){
		PlayerLocomotion player = PlayerSpawner.player.GetComponentsInChildren<PlayerLocomotion>()[0];
		player.avatarMesh = avatar.Root.transform;
		// The first direct child whose name contains ":Rig", ignoring case, becomes the rig; if
		// none matches, avatarRig keeps its previous value.
		int childCount = avatar.Root.transform.GetChildCount();
		for (int i = 0; i < childCount; i ++){
			GameObject child = avatar.Root.transform.GetChild(i).gameObject;
			if (child.name.IndexOf(":Rig",System.StringComparison.OrdinalIgnoreCase) >= 0){
				player.avatarRig = child.transform;
				break;
			}
		}
		player.enabled = true;
	}

	/// <summary>
	/// Each required component is dereferenced without a check, so the object must carry
	/// PlayerLocomotion, CharacterController and Rigidbody; TouchInput is optional.
	/// </summary>
	public void UnPauseScripts(GameObject obj){
		PlayerLocomotion player = obj.GetComponent<PlayerLocomotion>();
		player.enabled = true;

		CharacterController player_char = obj.GetComponent<CharacterController> ();
		player_char.enabled = true;

		Rigidbody player_rb = obj.GetComponent<Rigidbody>();
		player_rb.useGravity = false;

		TouchInput touch = obj.GetComponent<TouchInput>();
		if (touch != null) { touch.enabled = true; }

	}

	public void UpdateGhostScripts(){
		GhostLocomotion playerGhost = ghostPlayer.GetComponentsInChildren<GhostLocomotion>()[0];
		playerGhost.avatarMesh = ghostCharacter.transform;
		int childCount = ghostCharacter.transform.GetChildCount();
		for (int i = 0; i < childCount; i ++){
			GameObject child = ghostCharacter.transform.GetChild(i).gameObject;
			if (child.name.IndexOf(":Rig",System.StringComparison.OrdinalIgnoreCase) >= 0){
				playerGhost.avatarRig = child.transform;
				break;
			}
		}
		// The ghost avatar is drawn at alpha 0.45 so it shows as a translucent copy of the player.
		PlayerAvatarManager.Instance.GhostAvatar.SetAlpha (0.45f);
	}
}
