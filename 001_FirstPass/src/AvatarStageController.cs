/*
 * Stages the player's avatar and an upside-down copy of it on a platform, keeps both playing the
 * same animations, and chooses which camera layers and mirror viewports show them. Awake loads the
 * shared idle and vanity clips once, finds the collider and mirror viewport, and hides the stage.
 * SetModel must run before the show, mirror and play methods, because they use modelMesh and the
 * animators it fills in. SetModel ends by calling ChangeGender, which rebuilds both Animation
 * components. Update then keeps the pair cycling between idle and vanity clips whenever the main
 * model goes still.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class AvatarStageController : MonoBehaviour {

	// Declare the components
	public Light stageLight;
	public GameObject stagePlatform;
	public BoxCollider stageCollider;
	public Camera stageCamera;

	public GameObject modelMesh = null;
	public GameObject modelMeshReflection = null;
	private Animation modelAnimator;
	private Animation modelAnimatorReflection;
	/// <summary>
	/// The clips are static, so every instance shares them; Awake loads them only while
	/// idleStanceFemale is still null.
	/// </summary>
	private static AnimationClip idleStanceMale;
	private static AnimationClip idleStanceFemale;
	private static AnimationClip vanityStance;
	System.Random randNum = new System.Random();
	
	/// <summary>
	/// These viewports and corner transforms are static and shared by every instance;
	/// ShowStageMirror and ShowOpponentStageMirror need them assigned before they run.
	/// </summary>
	public static UIViewport mirrorCam;
	public static UIViewport oppMirrorCam;
	public static Transform tlMirrorPos;
	public static Transform brMirrorPos;
	public static Transform tlOppMirrorPos;
	public static Transform brOppMirrorPos;

	// Use this for initialization
	void Awake () {

		// Load the animations
		if(idleStanceFemale == null)
		{
			idleStanceMale = Resources.Load("Animations/Old/NW_Avatar_Male_Idle_001", typeof(AnimationClip)) as AnimationClip;
			idleStanceFemale = Resources.Load("Animations/Old/NW_Avatar_Female_Idle_001", typeof(AnimationClip)) as AnimationClip;
			// The vanity clip is chosen from the player's gender at load time; ChangeGender
			// reloads it whenever the gender is switched.
			if(!Globals.Player.Data.isFemale)
			{
				vanityStance = Resources.Load("Animations/Old/NW_Avatar_Male_vanity_001", typeof(AnimationClip)) as AnimationClip;
			}
			else
			{
				vanityStance = Resources.Load("Animations/Old/NW_Avatar_Female_vanity_001", typeof(AnimationClip)) as AnimationClip;
			}
		}

		// Setup the references
		this.stageCollider = this.transform.FindChild("StageCollider").GetComponent<BoxCollider>();
		// Found by scene path, so a missing "AvatarStage/MirrorCamera" object throws here.
		AvatarStageController.mirrorCam = GameObject.Find("AvatarStage/MirrorCamera").GetComponent<UIViewport>();

		// Hide the stage
		ShowStage(false);
	}

	/// <summary>
	/// Destroying and re-adding the Animation components drops every clip they held, including ones
	/// PlayAvatarAnimation added. Only the idle clip for the gender and the vanity clip remain.
	/// Needs modelMesh and modelMeshReflection to be set.
	/// </summary>
	public void ChangeGender(bool isFemale)
	{
		// Destroy the old animation components
		Object.DestroyImmediate(modelAnimator);
		Object.DestroyImmediate(modelAnimatorReflection);
		
		// Create a new animation component
		modelAnimator = modelMesh.AddComponent<Animation>();
		modelAnimatorReflection = modelMeshReflection.AddComponent<Animation>();
		
		// Set it up with the correct animations and play idle animation
		if(isFemale)
		{
			// vanityStance is static, so this reload also changes the clip every other instance
			// plays.
			vanityStance = Resources.Load("Animations/Old/NW_Avatar_Female_vanity_001", typeof(AnimationClip)) as AnimationClip;
			modelAnimator.AddClip(idleStanceFemale, idleStanceFemale.name);
			modelAnimator.Play(idleStanceFemale.name);
			modelAnimatorReflection.AddClip(idleStanceFemale, idleStanceFemale.name);
			modelAnimatorReflection.Play(idleStanceFemale.name);
		}
		else
		{
			vanityStance = Resources.Load("Animations/Old/NW_Avatar_Male_vanity_001", typeof(AnimationClip)) as AnimationClip;
			modelAnimator.AddClip(idleStanceMale, idleStanceMale.name);
			modelAnimator.Play(idleStanceMale.name);
			modelAnimatorReflection.AddClip(idleStanceMale, idleStanceMale.name);
			modelAnimatorReflection.Play(idleStanceMale.name);
		}
		// The vanity clip is added but not played, so Update can pick it later by name.
		modelAnimator.AddClip(vanityStance, vanityStance.name);
		modelAnimatorReflection.AddClip(vanityStance, vanityStance.name);
	}

	public void SetModel()
	{
		// Setup the model
		this.modelMesh = (GameObject)PlayerAvatarManager.Instance.PlayerAvatar;
		// The avatar is parented to the platform, but its world position is zeroed, not its local
		// position.
		modelMesh.transform.parent = base.transform.FindChild("NW_Avatar_Platform");
		modelMesh.transform.position = Vector3.zero;
		modelMesh.transform.rotation = Quaternion.identity;
		modelMesh.transform.localScale = new Vector3(2f, 2f, 2f);
		modelMesh.gameObject.SetActive(true);
		modelMesh.transform.FindChild("NW_Rig_001:Rig").gameObject.SetActive(true);

		this.modelMeshReflection = (GameObject)PlayerAvatarManager.Instance.GhostAvatar;
		modelMeshReflection.SetActive(true);
		modelMeshReflection.transform.parent = base.transform.FindChild("NW_Avatar_Platform");
		modelMeshReflection.transform.position = Vector3.zero;
		modelMeshReflection.transform.rotation = Quaternion.identity;
		modelMeshReflection.transform.localScale = new Vector3(2f, 2f, 2f);
		PlayerAvatarManager.Instance.GhostAvatar.SetGender(Globals.Player.Data.isFemale);
		PlayerAvatarManager.Instance.GhostAvatar.SetConfigFromEquip(Globals.Player.Data.equippedAvatarItems);
		// Gender and equipment are copied from player data first. The final scale of (2, -2, 2)
		// then flips the ghost vertically so it reads as a reflection.
		modelMeshReflection.transform.localScale = new Vector3(2f, -2f, 2f);
		
		// These fetch the existing components only briefly: ChangeGender on the next line destroys
		// them and adds fresh ones.
		this.modelAnimator = this.modelMesh.GetComponent<Animation>();
		this.modelAnimatorReflection = this.modelMeshReflection.GetComponent<Animation>();
		
		ChangeGender(Globals.Player.Data.isFemale);

		// Assign the player camera culling layers
		UIUtils.AssignLayerRecursively(this.modelMesh.transform, 10);
	}
	
	// Update is called once per frame
	public void Update () {
		// Go through the animation frames
		if(this.modelAnimator != null && !modelAnimator.isPlaying)
		{
			// Next(0, 101) yields 0 to 100, and 91 of those 101 values are at most 90. So idle
			// plays about 90.1% of the time and vanity about 8.9%: a roll of 90 picks idle, 91
			// picks vanity.
			if(randNum.Next (0, 101) <= 90)
			{
				// Gender is read from the avatar itself, not from the player data that SetModel
				// used.
				if(PlayerAvatarManager.Instance.PlayerAvatar.GetGender())
				{
					modelAnimator.Play(idleStanceFemale.name);
					modelAnimatorReflection.Play(idleStanceFemale.name);
				}
				else
				{
					modelAnimator.Play(idleStanceMale.name);
					modelAnimatorReflection.Play(idleStanceMale.name);
				}
			}
			else
			{
				modelAnimator.Play(vanityStance.name);
				modelAnimatorReflection.Play(vanityStance.name);
			}
		}
	}

	public void SetLightColor(Color lightColor)
	{
		stageLight.color = lightColor;
	}
	
	public void SetLightIntensity(float intensity)
	{
		stageLight.intensity = intensity;
	}
	
	/// <summary>
	/// Nothing happens unless all four references are set. If Awake calls this before SetModel has
	/// filled modelMesh, the guard skips everything.
	/// </summary>
	public void ShowStage(bool show)
	{
		if(this.modelMesh != null && this.modelMeshReflection != null &&
		   this.stagePlatform != null && stageCollider != null)
		{
			if(show)
			{
				// When shown, the model goes on layer 10, the reflection on 15 and the collider on
				// 9. When hidden, both models go to layer 20 and the collider is off. Model
				// rotations are reset either way, but the platform only when showing.
				UIUtils.AssignLayerRecursively(this.modelMesh.transform, 10);
				UIUtils.AssignLayerRecursively(this.modelMeshReflection.transform, 15);
				stageCollider.enabled = true;
				this.stageCollider.gameObject.layer = 9;
				this.stagePlatform.transform.localRotation = Quaternion.identity;
			}
			else
			{
				UIUtils.AssignLayerRecursively(this.modelMesh.transform, 20);
				UIUtils.AssignLayerRecursively(this.modelMeshReflection.transform, 20);
				stageCollider.enabled = false;
			}
			
			this.modelMesh.transform.localRotation = Quaternion.identity;
			this.modelMeshReflection.transform.localRotation = Quaternion.identity;
		}
	}
	
	/// <summary>
	/// There is no null guard, so the models, collider, platform, both mirror viewports and the
	/// static corner transforms must all be set. Hiding turns off only the mirror camera and leaves
	/// layers as they are.
	/// </summary>
	public void ShowStageMirror(bool show)
	{
		if(show)
		{
			UIUtils.AssignLayerRecursively(this.modelMesh.transform, 14);
			// The reflection is sent to layer 20, so only the upright model shows in the mirror
			// view.
			UIUtils.AssignLayerRecursively(this.modelMeshReflection.transform, 20);
			this.stageCollider.enabled = true;
			this.stageCollider.gameObject.layer = 19;
			this.stagePlatform.transform.localRotation = Quaternion.identity;
			AvatarStageController.mirrorCam.topLeft = AvatarStageController.tlMirrorPos;
			AvatarStageController.mirrorCam.bottomRight = AvatarStageController.brMirrorPos;
			AvatarStageController.mirrorCam.fullSize = 2.75f;
			AvatarStageController.mirrorCam.enabled = true;
			AvatarStageController.mirrorCam.camera.enabled = true;
			AvatarStageController.mirrorCam.GetComponent<UICamera>().enabled = true;
			
			// The opponent mirror is turned off, so only one mirror view is active at a time.
			AvatarStageController.oppMirrorCam.enabled = false;
			AvatarStageController.oppMirrorCam.camera.enabled = false;
			AvatarStageController.oppMirrorCam.GetComponent<UICamera>().enabled = false;
		}
		else
		{
			AvatarStageController.mirrorCam.enabled = false;
			AvatarStageController.mirrorCam.camera.enabled = false;
			AvatarStageController.mirrorCam.GetComponent<UICamera>().enabled = false;
		}
		
		this.modelMesh.transform.localRotation = Quaternion.identity;
		this.modelMeshReflection.transform.localRotation = Quaternion.identity;
	}
	
	/// <summary>
	/// Overrides the corners applied by ShowStageMirror; calling ShowStageMirror(true) again
	/// restores the static positions and the 2.75 size.
	/// </summary>
	public void SetStageMirrorPos(Transform tl, Transform br)
	{
		AvatarStageController.mirrorCam.topLeft = tl;
		AvatarStageController.mirrorCam.bottomRight = br;
	}
	
	public void SetStageMirrorSize(float camSize)
	{
		AvatarStageController.mirrorCam.fullSize = camSize;
	}
	
	public void ShowOpponentStageMirror(bool show)
	{
		// A random opponent is created when none exists or its Root has been destroyed. It is
		// placed on the platform at scale 2 like the player's model.
		if(PlayerAvatarManager.Instance.OpponentAvatar == null ||
		   PlayerAvatarManager.Instance.OpponentAvatar.Root == null)
		{
			PlayerAvatarManager.Instance.OpponentAvatar = AvatarSystemManager.Instance.CreateRandomAvatar(false);
			PlayerAvatarManager.Instance.OpponentAvatar.Root.transform.parent = base.transform.FindChild("NW_Avatar_Platform");
			PlayerAvatarManager.Instance.OpponentAvatar.Root.transform.localRotation = Quaternion.identity;
			PlayerAvatarManager.Instance.OpponentAvatar.Root.transform.position = Vector3.zero;
			PlayerAvatarManager.Instance.OpponentAvatar.Root.transform.localScale = new Vector3(2f, 2f, 2f);
		}
		
		Animation oppAnimator = PlayerAvatarManager.Instance.OpponentAvatar.Root.GetComponent<Animation>();

		foreach (AnimationState state in oppAnimator)
		{
			oppAnimator.RemoveClip(state.name);
		}
		
		// The opponent keeps a single idle clip. Loop wrap mode makes it repeat without help from
		// Update, which only restarts the player's model.
		if(PlayerAvatarManager.Instance.OpponentAvatar.GetGender())
		{
			oppAnimator.AddClip(idleStanceFemale, idleStanceFemale.name);
			oppAnimator.Play(idleStanceFemale.name);
			oppAnimator.wrapMode = WrapMode.Loop;
		}
		else
		{
			oppAnimator.AddClip(idleStanceMale, idleStanceMale.name);
			oppAnimator.Play(idleStanceMale.name);
			oppAnimator.wrapMode = WrapMode.Loop;
		}
		
		if(show)
		{
			this.stageCollider.enabled = true;
			this.stageCollider.gameObject.layer = 19;
			// The opponent is shown on layer 16 and hidden on layer 20.
			UIUtils.AssignLayerRecursively(PlayerAvatarManager.Instance.OpponentAvatar.Root.transform, 16);
			this.stagePlatform.transform.localRotation = Quaternion.identity;
			AvatarStageController.oppMirrorCam.enabled = true;
			AvatarStageController.oppMirrorCam.camera.enabled = true;
			AvatarStageController.oppMirrorCam.GetComponent<UICamera>().enabled = true;
		}
		else
		{
			UIUtils.AssignLayerRecursively(PlayerAvatarManager.Instance.OpponentAvatar.Root.transform, 20);
			AvatarStageController.oppMirrorCam.enabled = false;
			AvatarStageController.oppMirrorCam.camera.enabled = false;
			AvatarStageController.oppMirrorCam.GetComponent<UICamera>().enabled = false;
		}
		
		PlayerAvatarManager.Instance.OpponentAvatar.Root.transform.localRotation = Quaternion.identity;
	}
	
	public void SetOppStageMirrorPos(Transform tl, Transform br)
	{
		// Unlike SetStageMirrorPos, this does nothing while oppMirrorCam is unset.
		if(oppMirrorCam != null)
		{
			AvatarStageController.oppMirrorCam.topLeft = tl;
			AvatarStageController.oppMirrorCam.bottomRight = br;
		}
	}
	
	/// <summary>
	/// animName serves as both the Resources path and the clip name. The clip is loaded only when
	/// the main animator lacks it, and it is added to the reflection too, so both stay in step.
	/// After ChangeGender the clip must be loaded again.
	/// </summary>
	public void PlayAvatarAnimation(string animName)
	{
		if(modelAnimator.GetClip(animName) == null)
		{
			modelAnimator.AddClip(Resources.Load(animName, typeof(AnimationClip)) as AnimationClip, animName);
			modelAnimatorReflection.AddClip(Resources.Load(animName, typeof(AnimationClip)) as AnimationClip, animName);
		}
		modelAnimator.Play(animName);
		modelAnimatorReflection.Play (animName);
	}
	
	public void PlayAvatartAnimationQueued(string animName)
	{
		if(modelAnimator.GetClip(animName) == null)
		{
			modelAnimator.AddClip(Resources.Load(animName, typeof(AnimationClip)) as AnimationClip, animName);
			modelAnimatorReflection.AddClip(Resources.Load(animName, typeof(AnimationClip)) as AnimationClip, animName);
		}
		// PlayQueued starts the clip after the current one ends. Once the animator stops, Update
		// resumes the idle and vanity cycle.
		modelAnimator.PlayQueued(animName);	
		modelAnimatorReflection.PlayQueued (animName);
	}
}
