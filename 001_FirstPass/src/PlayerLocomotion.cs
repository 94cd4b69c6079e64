/*
 * Runs the player character frame by frame. Start builds a table holding one locomotion state
 * object per state enum value. RequestState queues a switch by priority, and Update swaps the
 * queued state in before running the active one, which sets the move direction that the
 * CharacterController then applies. Trigger callbacks sort colliders by tag, store the obstacle
 * collider the player is in and request the matching state; the states read those colliders back
 * through the getters. Update also eases a camera rig after the character, drains or refills
 * endurance, and records position keys and animation events into the ReplayManager passed to
 * ReplayRecord. The finish trigger or an expired timer sets showResults, which a later unpaused
 * Update turns into a ChallengeOutro state change, after which it disables this component.
 */
using UnityEngine;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using System.Collections.Generic;
using Ixnonex.Shared;

/// <summary>
/// Expects a TouchInput on the same object, an Animation and a CharacterController among this
/// object or its children, a scene object named ChallengeCamera with Control/Camera children, and
/// avatarMesh and avatarRig assigned, because Start dereferences each of these without checks.
/// </summary>
public class PlayerLocomotion : MonoBehaviour
{
    /// <summary>
    /// Assigned only by ReplayRecord. Update, the finish handling and the animation methods call it
    /// whenever a player timer exists, so it must be set before those run.
    /// </summary>
    private ReplayManager replayManager;
    /// <summary>
    /// Set when the course ends. An unpaused Update then stops the player timer, clears this flag,
    /// switches to ChallengeOutro and disables the component. While it is true, the finish handling
    /// in OnTriggerEnter and OnTriggerStay is skipped.
    /// </summary>
    public bool showResults = false;
    /// <summary>
    /// Start clears this and nothing in this class sets it, so the timer-up check in Update fires
    /// only after another caller sets it to true.
    /// </summary>
    public bool timerStarted = false;

    /// <summary>
    /// Root of the camera rig, found by name. Update eases its y and z toward the character and
    /// holds its x at 0. Its "Control" child is rotated for the swing, and that child's "Camera"
    /// child is moved for the dolly.
    /// </summary>
    private Transform cameraTransform;
    private Transform cameraControlRot = null;
    private Transform cameraControlDolly = null;

    /// <summary>
    /// A nonzero cameraSpeedFactor replaces the velocity-based speed factor in Update. The rotation
    /// factor is eased toward -1, 0 or 1 and the dolly factor toward 0 or 1, and those eased values
    /// drive the rig's yaw and dolly distance.
    /// </summary>
    private float cameraSpeedFactor;
    private float cameraRotationFactor;
    private float cameraDollyFactor;

    /// <summary>
    /// At full rotation factor, cameraRotationAngle degrees are added to the base yaw of 270. At
    /// full dolly factor, cameraDollyRange is subtracted from cameraOffsetDolly. For example, 3 -
    /// 10 gives a local z of -7.
    /// </summary>
    public float cameraRotationAngle = 25f;
    public float cameraDollyRange = 10f;
    public float cameraOffsetY = 5f;
    public float cameraOffsetX = 15f;
    public float cameraOffsetDolly = 3f;
    public float cameraTiltAngle = 10f;
    /// <summary>
    /// These are per-second gains on the camera-to-character gap. With a lag of 5 and a frame of
    /// about 0.0167 s, roughly 8% of the y gap closes each frame.
    /// </summary>
    public float cameraLagY = 5f;
    public float cameraLagZ = 10f;

    private CharacterController characterController = null;
    private Vector3 characterMoveDir;
    /// <summary>
    /// Overwritten on every controller hit, so it holds the normal of the latest contact of any
    /// kind, not only the ground.
    /// </summary>
    private Vector3 groundNormal;

    public GameObject ragdollObject = null;
    /// <summary>
    /// Set when a TriggerRagdoll trigger is entered or a TriggerRagdoll collider is hit, next to
    /// the Ragdoll request. They are exposed through DeathCollider and DeathController.
    /// </summary>
    private Collider deathCollider = null;
    private ControllerColliderHit deathController = null;

    public Transform avatarMesh = null;
    public Transform avatarRig = null;

    // animations
    private Animation characterAnimation;
    /// <summary>
    /// A copy of the position at Start, taken before any movement.
    /// </summary>
    private Vector3 initialPosition;

    // state and collision
    private LocomotionBase locomotionCurrent;
    /// <summary>
    /// The state accepted by RequestState but not yet entered. Update swaps it in at the next
    /// unpaused frame.
    /// </summary>
    private LocomotionBase locomotionNext;
    /// <summary>
    /// Priority of the pending request. A later request with a lower value is refused until Update
    /// applies the pending state and resets this to 0.
    /// </summary>
    private uint locomotionRequestPrio;

    /// <summary>
    /// When true, Update runs Exit and Enter again even if the pending state is the same object as
    /// the current one.
    /// </summary>
    private bool forceEnter = false;

    /// <summary>
    /// Filled once in Start. GetLocomotionState, RequestState, StatsSet and the wall-jump exit
    /// index it directly, so a state that Start does not add throws KeyNotFoundException.
    /// </summary>
    private Dictionary<LocomotionBase.LocomotionStates, LocomotionBase> locomotionStates = new Dictionary<LocomotionBase.LocomotionStates, LocomotionBase>();

    /// <summary>
    /// Set only through StoreControllerHit and shown as a gizmo.
    /// </summary>
    private ControllerColliderHit characterHitStored = null;
    /// <summary>
    /// The obstacle collider most recently claimed by a state request. Bar swing and wall climb
    /// compare against it so that the same collider is not requested twice. Leaving any trigger
    /// except TriggerSurf and TriggerTutorial clears it.
    /// </summary>
    private Collider colliderStored = null;
    /// <summary>
    /// The last collider reported by OnControllerColliderHit. Repeated hits on the same collider do
    /// not notify the current state again until ClearColliderCheck or a hit on another collider.
    /// </summary>
    private Collider colliderCheck = null;

    /// <summary>
    /// Set on trigger enter or stay and read by the locomotion states through the getters. The
    /// vault, ledge and surf colliders are cleared on exit only when the exiting collider is the
    /// one stored, or when none is stored.
    /// </summary>
    private Collider colliderVault = null;
    private Collider colliderLedge = null;
    private Collider colliderSurf = null;
    private Collider colliderWallJump = null;

    private TouchInput touchInput;

    private bool inRopeSlideObstacle = false;
    private bool inTutorialTrigger = false;
    private bool inFinishTrigger = false;
    private Collider ropeSwingTrigger = null;
    private bool vaultTriggered = false;
    private bool crouchAreaEntered = false;
    private Collider crouchCollider = null;

    private bool legUpAreaEntered = false;
    private bool inSurfTrigger = false;
    private bool inWallClimbTrigger = false;
    /// <summary>
    /// The latest GameplayWallClimb trigger touched on enter or stay. It becomes null on exit from
    /// any wall-climb trigger.
    /// </summary>
    public Collider wallClimbTrigger { get; private set; }

    /// <summary>
    /// Set in Start only when Globals.GetCurrentThemeRefs() is non-null. While it is null, the
    /// timer-up check and the fastest-ghost updates are skipped.
    /// </summary>
    public NinjaWarriorClassLib.NWRefLevelData currLvl { get; private set; }

    public float cameraOffsetZ = 0.0f;

    // endurance
    private bool resting = true;
    /// <summary>
    /// Clamped to [0, maxEndurance] every unpaused frame. It rises at enduGainRate per second while
    /// resting and falls at enduDrainRate otherwise. With a drain of 2 it goes from 100 to 0 in 50
    /// s.
    /// </summary>
    private float endurance = 100f;
    public float maxEndurance = 100f;
    /// <summary>
    /// Becomes statScale when endurance first reaches 0, so movement stats drop to this fraction.
    /// For example, 0.8 takes a run speed of 32 to 25.6.
    /// </summary>
    public float enduranceLossScale = 0.8f;
    /// <summary>
    /// Start overwrites this with 1 + boost + stat, so the initial 100 is replaced before any state
    /// can read it through DexterityFactor.
    /// </summary>
    private float dexterity = 100f;
    public float enduGainRate = 10f;
    public float enduDrainRate = 2f;

    /// <summary>
    /// While false, OnTriggerStay keeps re-requesting WallClimb for a wall-climb trigger in front
    /// of the player. SetWallClimbExit switches it.
    /// </summary>
    private bool wallClimbExit = true;

    /// <summary>
    /// Latches on the first depletion, so the scaling in Update happens once per run even if
    /// endurance refills and empties again.
    /// </summary>
    private bool endurancelost = false;
    private bool strengthActive = false;
    /// <summary>
    /// Subtracted from enduDrainRate while strength is active. Start multiplies it by the strength
    /// boost and stat.
    /// </summary>
    public float strengthFactor = 1.0f;

    // movement stats
    public float speedRun = 32f;
    /// <summary>
    /// Start multiplies speedJog, speedRun and jumpHeight by boosts and stats, then passes them to
    /// the Run and Jump constructors. Later changes reach those states only through StatsSet.
    /// </summary>
    public float speedJog = 12f;
    public float jumpHeight = 2f;
    public float statScale = 1f;
    /// <summary>
    /// When false, leaving a vault trigger keeps vaultTriggered and colliderVault set.
    /// </summary>
    public bool canClearVault = true;

    public bool animsDoneLoading = false;

    //For dynamic character controller scale
    private bool needToChange = false;
    /// <summary>
    /// SetColliderSize stores the height and center, and FixedUpdate copies them to the
    /// CharacterController once and clears the flag.
    /// </summary>
    private Vector3 changeCenter = Vector3.zero;
    private float changeHeight;

    // shadow projector stuff
    private Transform bonePelvis;

    /// <summary>
    /// Instantiated in Start. Every unpaused Update moves it to the pelvis bone position.
    /// </summary>
    private GameObject shadowProjectorObject;
    public Projector shadowProjector;

    #region Delegates/Events

    public delegate void AnimationClipPlayed(AnimationClip clip);

    public delegate void AnimationClipQueued(AnimationClip clip, QueueMode mode);

    public delegate void AnimationClipCrossFade(AnimationClip clip, float time);

    public delegate void AnimationClipCrossQueue(AnimationClip clip, float time, QueueMode mode);
    
    public event AnimationClipPlayed animationClipPlayed;
    public event AnimationClipQueued animationClipQueued;
    public event AnimationClipCrossFade animationClipCrossFade;
    public event AnimationClipCrossQueue animationClipCrossQueue;
    
    #endregion

    /// <summary>
    /// The order of steps matters. The Animation component must be found before clips are added.
    /// Stats must be scaled before the Run and Jump states are built, because they take speedJog,
    /// speedRun and jumpHeight as constructor values. The Idle request works only because no state
    /// is current yet.
    /// </summary>
    void Start()
    {
        initialPosition = new Vector3(this.transform.position.x, this.transform.position.y, this.transform.position.z);

        // Each lookup is by name. GameObject.Find returns null for a missing object, and the
        // following .transform then throws.
        cameraTransform = GameObject.Find("ChallengeCamera").transform;
        cameraControlRot = cameraTransform.Find("Control").transform;
        cameraControlDolly = cameraControlRot.Find("Camera").transform;

        // don't draw ninja warrior stuff
        cameraControlDolly.camera.cullingMask &= ~(1 << 17);
        // Bits 17 and 18 are both cleared from the camera's culling mask, so objects on layers 17
        // and 18 are not rendered by this camera. The other layers keep their state.
        cameraControlDolly.camera.cullingMask &= ~(1 << 18);

        // Activates the mesh and rig objects; Hide throws if either inspector reference is
        // unassigned.
        Hide(false);

        // Takes the first Animation and the first CharacterController found on this object or its
        // children. An empty result throws IndexOutOfRangeException.
        characterAnimation = transform.GetComponentsInChildren<Animation>()[0];
        characterController = transform.GetComponentsInChildren<CharacterController>()[0];

        // Snaps the rig to the character so the lagged easing in Update does not start from a
        // distant position.
        cameraTransform.position = characterController.transform.position;

        // adding boost in
        List<float> statList = PlayerBarGraph.GetPlayerStats();
        // Each multiplier is 1 + active boost + the stat at the index noted. For example, a speed
        // boost of 0.1 and a stat of 0.2 turn speedJog 12 into 15.6. Dexterity is assigned rather
        // than multiplied.
        maxEndurance *= 1 + Globals.Player.activeBoosts[NinjaWarriorClassLib.BoostType.Endurance] + statList[0]; // 0 base stat
        speedJog *= 1 + Globals.Player.activeBoosts[NinjaWarriorClassLib.BoostType.Speed] + statList[4];          // 4 base stat
        speedRun *= 1 + Globals.Player.activeBoosts[NinjaWarriorClassLib.BoostType.Speed] + statList[4];			 // 4 base stat
        jumpHeight *= 1 + Globals.Player.activeBoosts[NinjaWarriorClassLib.BoostType.Jump] + statList[3];     // 3 base stat
        strengthFactor *= 1 + Globals.Player.activeBoosts[NinjaWarriorClassLib.BoostType.Strength] + statList[1];   // 1 base stat
        dexterity = 1 + Globals.Player.activeBoosts[NinjaWarriorClassLib.BoostType.Dexterity] + statList[2];        // 2 base stat

        // Endurance starts full at the boosted maximum.
        endurance = maxEndurance;

        touchInput = GetComponent<TouchInput>();
        // Overrides any inspector value with the ragdoll from the avatar manager before the
        // Ragdoll state is built with it.
        ragdollObject = PlayerAvatarManager.Instance.PlayerAvatar.Ragdoll;

        // Each state gets this controller and the touch input. Run, Jump and Ragdoll also take
        // values captured at this moment, so later stat changes need StatsSet.
        locomotionStates.Add(LocomotionBase.LocomotionStates.Idle, new LocomotionIdle(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.Run, new LocomotionRun(this, touchInput, speedJog, speedRun));
        locomotionStates.Add(LocomotionBase.LocomotionStates.Jump, new LocomotionJump(this, touchInput, jumpHeight));
        locomotionStates.Add(LocomotionBase.LocomotionStates.WallJump, new LocomotionWallJump(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.Fall, new LocomotionFall(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.Land, new LocomotionLand(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.LandRun, new LocomotionLandRun(this, touchInput));

        locomotionStates.Add(LocomotionBase.LocomotionStates.RopeClimb, new LocomotionRopeClimb(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.RopeSwing, new LocomotionRopeSwing(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.RopeSlide, new LocomotionRopeSlide(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.LedgeGrab, new LocomotionLedgeGrab(this, touchInput));

        locomotionStates.Add(LocomotionBase.LocomotionStates.BalanceLog, new LocomotionBalanceLog(this, touchInput));

        locomotionStates.Add(LocomotionBase.LocomotionStates.Ragdoll, new LocomotionRagdoll(this, touchInput, ragdollObject));
        locomotionStates.Add(LocomotionBase.LocomotionStates.Trampoline, new LocomotionTrampoline(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.WallClimb, new LocomotionWallClimb(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.Vault, new LocomotionVault(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.Slide, new LocomotionSlide(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.Surf, new LocomotionSurf(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.BarSwing, new LocomotionBarSwing(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.TuckAndRoll, new LocomotionTuckAndRoll(this, touchInput));
        locomotionStates.Add(LocomotionBase.LocomotionStates.HardLand, new LocomotionLandHard(this, touchInput));

        // animation play
        AddAnimationClip((AnimationClip)Resources.Load(@"Animations/Old/NW_celebration_001", typeof(AnimationClip)));
        AddAnimationClip((AnimationClip)Resources.Load(@"Animations/Old/NW_celebration_002", typeof(AnimationClip)));
        AddAnimationClip((AnimationClip)Resources.Load(@"Animations/Old/NW_celebration_003", typeof(AnimationClip)));

        AddAnimationClip((AnimationClip)Resources.Load(@"Animations/Old/NW_defeat_001", typeof(AnimationClip)));
        AddAnimationClip((AnimationClip)Resources.Load(@"Animations/Old/NW_defeat_002", typeof(AnimationClip)));
        AddAnimationClip((AnimationClip)Resources.Load(@"Animations/Old/NW_defeat_003", typeof(AnimationClip)));

        AddAnimationClip((AnimationClip)Resources.Load(@"Animations/Old/NW_warmup_animation_001", typeof(AnimationClip)));


        // No state is current yet, so RequestState takes Idle straight from the table without
        // asking DoMove. Update enters it on the first unpaused frame.
        RequestState(LocomotionBase.LocomotionStates.Idle, false);

        // binding shadow projector to new bone
        bonePelvis = PlayerAvatarManager.Instance.BonePelvis;
        // The blob shadow prefab is loaded from Resources and placed at the pelvis. Update keeps
        // it there.
        shadowProjectorObject = (GameObject)(Instantiate(Resources.Load(@"VFX/BlobShadowProjector")));
        shadowProjector = shadowProjectorObject.GetComponent<Projector>();
        shadowProjectorObject.transform.position = bonePelvis.transform.position;

        timerStarted = false;

        // currLvl stays null when there are no theme references.
        if (Globals.GetCurrentThemeRefs() != null)
        {
            currLvl = Globals.GetCurrentLevel();
        }

        animsDoneLoading = true;
    }

    /// <summary>
    /// Stores and starts the recorder. Call this before the first unpaused Update or animation call
    /// that has a player timer, because those use replayManager without a null check.
    /// </summary>
    public void ReplayRecord(ReplayManager rm)
    {
        replayManager = rm;
        replayManager.Start();
    }

    /// <summary>
    /// Applies a staged capsule change during the physics step, once per request.
    /// </summary>
    void FixedUpdate()
    {
        if (needToChange)
        {
            characterController.height = changeHeight;
            characterController.center = changeCenter;
            needToChange = false;
        }
    }

    /// <summary>
    /// Each unpaused frame runs the steps in order: resume animation, check the timer, scale stats
    /// on depletion, swap states, update the state, move, follow with the shadow and camera, change
    /// endurance, handle results, then record. The swap comes before the state update so a new
    /// state's Enter runs before its first Update in the same frame. Move follows the state update
    /// so the direction set this frame is applied this frame.
    /// </summary>
    void Update()
    {
        // isPaused is static, so pausing through Pause or TutorialPause affects every instance.
        if (!isPaused)
        {
            /// animation enable
            if (!this.characterAnimation.enabled)
            {
                // Resuming re-enables the Animation component that the paused branch disabled.
                // During a tutorial pause it also re-shows the tutorial text with the pointer
                // widget hidden.
                if (TutorialManager.Instance.tutorialPause)
                {
                    TutorialManager.Instance.ShowTutorialText(false, false, false);
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
                }
                this.characterAnimation.enabled = true;
            }

            // checks for results
            if (currLvl != null && currLvl.midoriyama && timerStarted && Globals.PlayerTimer.TimerUp())
            {
                // The timer has run out: stop moving, detach from any parent, reset rotation and
                // flag results. showResults is handled later in this same frame.
                SetMoveDir(Vector3.zero);
                transform.parent = null;
                transform.eulerAngles = Vector3.zero;

                showResults = true;
                Globals.CourseTimer.Stop();

            }

            // set to scale
            if (!endurancelost && endurance <= 0)
            {
                // On the first frame endurance is at or below 0, the stats are scaled by
                // enduranceLossScale and pushed into the Run and Jump states.
                statScale = enduranceLossScale;
                endurancelost = true;

                StatsScale();
                StatsSet();
            }

            if (locomotionNext != null)
            {
                // Exit always runs on the old state before Enter on the new one. Resetting the
                // priority to 0 lets any later request replace the state just entered.
                if ((locomotionNext != locomotionCurrent) || forceEnter)
                {
                    if (locomotionCurrent != null)
                    {
                        locomotionCurrent.Exit();
                    }

                    locomotionCurrent = locomotionNext;
                    locomotionNext = null;

                    locomotionCurrent.Enter();

                    locomotionRequestPrio = 0;
                }
            }

            if (locomotionCurrent != null)
            {
                locomotionCurrent.Update();
            }

            // characterMoveDir is a velocity per second. For example, (0, 0, 12) with a delta time
            // of 0.02 moves the controller 0.24 units along z.
            characterController.Move(characterMoveDir * Time.deltaTime);
            // update shadow projector position
            shadowProjectorObject.transform.position = bonePelvis.transform.position;

            // adjusting camera y and z
            Vector3 dyCam = (cameraTransform.position - characterController.transform.position) * cameraLagY * Time.deltaTime;
            // Both deltas are the camera-to-character gap scaled by gain and delta time. Only the
            // y of dyCam and the z of dzCam are used below.
            Vector3 dzCam = (cameraTransform.position - characterController.transform.position) * cameraLagZ * Time.deltaTime;

            // set custom z pos
            if (cameraOffsetZ != 0)
            {
                // With a custom z offset, the target becomes the character's z minus
                // cameraOffsetZ, and the z gain is cut to a quarter for a slower follow.
                dzCam = (cameraTransform.position - (characterController.transform.position - new Vector3(0f, 0f, cameraOffsetZ))) * cameraLagZ * 0.25f * Time.deltaTime;
            }

            // The deltas are subtracted because the gap is measured from camera to character. x is
            // held at 0 rather than eased.
            cameraTransform.position = new Vector3(0f, cameraTransform.position.y - dyCam.y, cameraTransform.position.z - dzCam.z);

            // Only the sign of speedFactor matters below. For example, a z velocity of -8 gives
            // -0.5, which swings the camera toward -1.
            float speedFactorTemp = characterController.velocity.z;
            float speedFactor = speedFactorTemp / 16f;

            // A nonzero override from SetCameraSpeedFactor replaces the velocity-derived factor.
            if (this.cameraSpeedFactor != 0.0f)
            {
                speedFactor = this.cameraSpeedFactor;
            }

            // The rotation factor eases toward +1 or -1 at 1.5 per second, and back toward 0 at 1
            // per second when there is no z motion. From 0, moving forward at a delta time of 0.02
            // gives 0.03 after one frame.
            if (speedFactor > 0.0f)
            {
                if (this.cameraRotationFactor < 1.0f)
                {
                    this.cameraRotationFactor += ((1.0f - this.cameraRotationFactor) * 1.5f * Time.deltaTime);
                }
                else
                {
                    this.cameraRotationFactor = 1.0f;
                }
            }
            else if (speedFactor < -0.0f)
            {
                if (this.cameraRotationFactor > -1.0f)
                {
                    this.cameraRotationFactor += ((-1.0f - this.cameraRotationFactor) * 1.5f * Time.deltaTime);
                }
                else
                {
                    this.cameraRotationFactor = -1.0f;
                }
            }
            else
            {
                if (this.cameraRotationFactor < 0.0f)
                {
                    this.cameraRotationFactor += ((0.0f - this.cameraRotationFactor) * 1.0f * Time.deltaTime);
                }
                else if (this.cameraRotationFactor > 0.0f)
                {
                    this.cameraRotationFactor -= ((this.cameraRotationFactor) * 1.0f * Time.deltaTime);
                }
                else
                {
                    this.cameraRotationFactor = 0.0f;
                }
            }

            // The rotation is rebuilt from identity each frame: pitch is cameraTiltAngle and yaw
            // is 270 plus factor times angle. An angle of 25 gives 295 at factor 1 and 245 at
            // factor -1.
            cameraControlRot.rotation = Quaternion.identity;
            cameraControlRot.Rotate(new Vector3(this.cameraTiltAngle, 270f + ((cameraRotationFactor) * this.cameraRotationAngle), 0f));
            // Holds the pivot at a fixed side offset from the rig root.
            cameraControlRot.transform.localPosition = new Vector3(cameraOffsetX, 0f, 0f);

            // The dolly pulls out toward 1 whenever the character moves along z in either
            // direction, and eases back to 0 at the same rate of 1.5 per second when it stops.
            if (Mathf.Abs(speedFactor) > 0.0f)
            {
                if (this.cameraDollyFactor < 1.0f)
                {
                    this.cameraDollyFactor += ((1.0f - this.cameraDollyFactor) * 1.5f * Time.deltaTime);
                }
                else
                {
                    this.cameraDollyFactor = 1.0f;
                }
            }
            else if (this.cameraDollyFactor > 0.0f)
            {
                this.cameraDollyFactor += ((0.0f - this.cameraDollyFactor) * 1.5f * Time.deltaTime);
            }
            else
            {
                this.cameraDollyFactor = 0.0f;
            }

            // The camera's local z is cameraOffsetDolly minus factor times range, so moving pulls
            // it further back while y stays at cameraOffsetY.
            this.cameraControlDolly.transform.localPosition = new Vector3(0f, this.cameraOffsetY, this.cameraOffsetDolly - (this.cameraDollyFactor * this.cameraDollyRange));

            // managing resting and endurance
            if (resting)
            {
                // resting is set only through SetRest. This class never changes it on its own.
                endurance += enduGainRate * Time.deltaTime;
            }
            else
            {
                endurance -= enduDrainRate * Time.deltaTime;
            }

            // The clamp keeps endurance within [0, maxEndurance]. Reaching 0 triggers the one-time
            // stat scaling on the next unpaused frame.
            endurance = Mathf.Clamp(endurance, 0, maxEndurance);

            // updating bar
            Globals.Player.UpdateEndurance(endurance, maxEndurance);

            // Consuming the flag stops the player timer, requests the outro state and disables
            // this component, so Update no longer runs.
            if (showResults)
            {
                Globals.PlayerTimer.Stop();
                showResults = false;
                Ixnonex.Shared.StateManager.Instance.Set(Ixnonex.Shared.GameStates.ChallengeOutro);

                this.enabled = false;
            }

            // Records y, z and yaw keyed by the raw player timer value. x is not recorded.
            if (Ixnonex.Shared.StateManager.Instance.GetCurrentState() != Ixnonex.Shared.GameStates.ChallengeOutro
                && Globals.PlayerTimer != null)
            {
                float currentTime = Globals.PlayerTimer.GetCurrentTimeRaw();
                replayManager.AddKey("y", currentTime, transform.position.y);
                replayManager.AddKey("z", currentTime, transform.position.z);
                replayManager.AddKey("roty", currentTime, transform.eulerAngles.y);
            }
            else
            {
                IxnonexDebug.Log("ghost is not recording");
            }
        }
        else
        {
            // animation
            if (this.characterAnimation.enabled)
            {
                // Pausing disables the Animation component to freeze the pose, and hides the
                // tutorial text unless a tutorial pause is active.
                if (!TutorialManager.Instance.tutorialPause)
                    TutorialManager.Instance.HideTutorialText();
                this.characterAnimation.enabled = false;
            }
        }
    }

    /// <summary>
    /// Registers the clip under its own name, which is the key that the play, fade and
    /// IsAnimationPlaying methods use.
    /// </summary>
    public void AddAnimationClip(AnimationClip clip)
    {
        this.characterAnimation.AddClip(clip, clip.name);
    }

    public void RemAnimationClip(AnimationClip clip)
    {
        this.characterAnimation.RemoveClip(clip);
    }

    /// <summary>
    /// Plays the clip, then records a Play context under "anim" at the current raw time. Without a
    /// player timer the clip still plays but nothing is recorded.
    /// </summary>
    public void PlayAnimationClip(AnimationClip clip)
    {
        this.characterAnimation.Play(clip.name);
        ReplayAnimation anim = new ReplayAnimation(ReplayAnimation.PlayType.Play, clip.name);
        if (Globals.PlayerTimer != null)
        {
            replayManager.AddContext("anim", Globals.PlayerTimer.GetCurrentTimeRaw(), anim);
        }
        else
        {
            IxnonexDebug.LogError("ANIM SAVE FAILED");
        }
    }

    /// <summary>
    /// The Animation component queues with the mode passed in. For clips whose name contains
    /// "ropeslide_loop", the recorded mode is switched to PlayNow, so a replay starts the loop
    /// immediately instead of queuing it.
    /// </summary>
    public void PlayAnimationClipQueued(AnimationClip clip, QueueMode mode)
    {
        this.characterAnimation.PlayQueued(clip.name, mode);
        if (clip.name.Contains("ropeslide_loop"))
        {
            mode = QueueMode.PlayNow;
        }

        ReplayAnimation anim = new ReplayAnimation(ReplayAnimation.PlayType.PlayQueued, clip.name, mode);
        if (Globals.PlayerTimer != null)
        {
            replayManager.AddContext("anim", Globals.PlayerTimer.GetCurrentTimeRaw(), anim);
        }
        else
        {
            IxnonexDebug.LogError("ANIM SAVE FAILED");
        }
    }

    /// <summary>
    /// time is the fade length in seconds passed to Animation.CrossFade. The recorded context
    /// carries the same clip name and fade time.
    /// </summary>
    public void CrossFadeAnimationClip(AnimationClip clip, float time)
    {
        this.characterAnimation.CrossFade(clip.name, time);
        ReplayAnimation anim = new ReplayAnimation(ReplayAnimation.PlayType.CrossFade, clip.name, time);
        if (Globals.PlayerTimer != null)
        {
            replayManager.AddContext("anim", Globals.PlayerTimer.GetCurrentTimeRaw(), anim);
        }
        else
        {
            IxnonexDebug.LogError("ANIM SAVE FAILED");
        }
    }

    public void CrossFadeAnimationClipQueued(AnimationClip clip, float time, QueueMode mode)
    {
        this.characterAnimation.CrossFadeQueued(clip.name, time, mode);
        ReplayAnimation anim = new ReplayAnimation(ReplayAnimation.PlayType.CrossFadeQueued, clip.name, time, mode);
        if (Globals.PlayerTimer != null)
        {
            replayManager.AddContext("anim", Globals.PlayerTimer.GetCurrentTimeRaw(), anim);
        }
        else
        {
            IxnonexDebug.LogError("ANIM SAVE FAILED");
        }
    }

    /// <summary>
    /// Records a ragdoll marker in the replay at the current time. No clip is played.
    /// </summary>
    public void StartedRagdoll()
    {
        ReplayAnimation anim = new ReplayAnimation(ReplayAnimation.PlayType.Ragdoll, "ragdoll");
        if (Globals.PlayerTimer != null)
        {
            replayManager.AddContext("anim", Globals.PlayerTimer.GetCurrentTimeRaw(), anim);
        }
        else
        {
            IxnonexDebug.LogError("ANIM SAVE FAILED");
        }
    }

    public bool IsAnimationPlaying(AnimationClip clip)
    {
        return this.characterAnimation.IsPlaying(clip.name);
    }

    /// <summary>
    /// Throws KeyNotFoundException for a state that Start did not add.
    /// </summary>
    public LocomotionBase GetLocomotionState(LocomotionBase.LocomotionStates state)
    {
        return locomotionStates[state];
    }

    /// <summary>
    /// A default priority of 0 is accepted only while no pending request holds a higher priority.
    /// </summary>
    public bool RequestState(LocomotionBase.LocomotionStates state, bool forceEnter = false)
    {
        return RequestState(state, forceEnter, 0);
    }

    /// <summary>
    /// A request is considered when its priority is at least the pending one, and on a tie the
    /// newest wins. With a state already current, that state's DoMove chooses the next state, which
    /// may differ from the one asked for. If DoMove returns null while an earlier request is still
    /// pending, that request stays, but this call still reports acceptance and takes over its
    /// priority and forceEnter. Example: a pending Ragdoll at 30 makes a LedgeGrab at 10 return
    /// false until Update applies the Ragdoll.
    /// </summary>
    public bool RequestState(LocomotionBase.LocomotionStates state, bool forceEnter, uint requestPrio)
    {
        IxnonexDebug.Log("RequestState [" + state.ToString() + "]");

        bool requestAccepted = false;

        // Priority gate: finish uses 100, ragdoll 30, ledge grab and bar swing 10, wall climb 8,
        // surf 5 and the default 0.
        if (locomotionRequestPrio <= requestPrio)
        {
            if (locomotionCurrent == null)
            {
                locomotionNext = locomotionStates[state];
            }
            else
            {
                // request next state
                LocomotionBase locomotionTemp = locomotionCurrent.DoMove(state);
                // A null result from DoMove means the current state refused; any earlier pending
                // state is kept.
                if (locomotionTemp != null)
                {
                    locomotionNext = locomotionTemp;
                }
            }

            if (locomotionNext != null)
            {
                this.locomotionRequestPrio = requestPrio;
                this.forceEnter = forceEnter;

                requestAccepted = true;
            }
            else
            {
                IxnonexDebug.Log("NEXT LOCOMOTION IS NULL");
            }
        }
        else
        {
            IxnonexDebug.Log("Request prio too low [" + requestPrio + "|" + locomotionRequestPrio + "] next state is remaining [" + locomotionNext + "]");
        }

        return requestAccepted;
    }

    /// <summary>
    /// The direction is a velocity per second. It stays in effect for every unpaused frame until it
    /// is replaced.
    /// </summary>
    public void SetMoveDir(Vector3 movDir)
    {
        this.characterMoveDir = movDir;
    }

    public Vector3 GetVelocity()
    {
        return characterController.velocity;
    }

    public Vector3 GetGroundNormal()
    {
        return groundNormal;
    }

    public bool OnGround()
    {
        return characterController.isGrounded;
    }

    public void EnableCollision(bool enable)
    {
        // Uses the Rigidbody on the controller's object, so one must be attached. Both the
        // Rigidbody and the controller stop or resume collision detection together.
        characterController.rigidbody.detectCollisions = enable;
        characterController.detectCollisions = enable;
    }

    /// <summary>
    /// Tags are checked one after another. The finish tag returns early, so nothing else is
    /// processed for that collider.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {

        IxnonexDebug.Log("Enter >>>" + other.name);

        if (other.tag == "TriggerFinish")
        {

            // The player is stopped, snapped onto the trigger, input is cleared and Idle is
            // requested at priority 100, which outranks every other request made in this class.
            inFinishTrigger = true;

            // First we stop the player from moving and place it in the fixed position
            SetMoveDir(Vector3.zero);
            // Because the character's position is the base of its feet rather than the imaginary centerline, we're adding a small amount to its Y position
            transform.position = other.transform.position + new Vector3(0f, 0.1f, 0f);

            // Forcefully stop the player by clearing input
            touchInput.Clear();

            RequestState(LocomotionBase.LocomotionStates.Idle, false, 100);

            /// challenge 
            /// stop timers and get data
            if (showResults == false)
            {
                // save last frame
                float currentTime = Globals.PlayerTimer.GetCurrentTimeRaw();
                // Saves the final position and yaw keys at the finish time before the timer stops.
                replayManager.AddKey("y", currentTime, transform.position.y);
                replayManager.AddKey("z", currentTime, transform.position.z);
                replayManager.AddKey("roty", currentTime, transform.eulerAngles.y);

                // stop player timer
                Globals.PlayerTimer.Stop();

                // turn off ghost
                GhostManager.Instance.HideGhost();

                // Clears the static pause flag so Update runs and can act on showResults.
                isPaused = false;

                // when player completes course for first time
                if (Globals.OpponentTimer != null)
                {
                    Globals.OpponentTimer.Stop();
                }

                // Stop the course's timer
                if (Globals.CourseTimer != null)
                {
                    Globals.CourseTimer.Stop();
                }

                // check against previous times for stage
                if (Globals.PlayerTimer.GetTimeInFloat() < Globals.stageBestTime)
                {
                    // if current time is better than stage, change time to that one
                    Globals.stageBestTime = Globals.PlayerTimer.GetTimeInFloat();

                    // midori
                    if (currLvl != null)
                        GhostManager.Instance.SetAsFastest(Globals.Player.Data._id, currLvl.levelID);
                }

                // A time lower than stageBestTime replaces it. For example, 41.2 against 45.0
                // becomes the new best, and with a level set this player is marked fastest for
                // that level. Setting showResults blocks repeats from OnTriggerStay.
                showResults = true;
            }

            return;
        }
        else if (other.tag == "TriggerTutorial")
        {
            inTutorialTrigger = true;
        }


        // Priority 30 lets the Ragdoll request override pending ledge, bar, wall-climb and surf
        // requests.
        if (other.tag == "TriggerRagdoll")
        {
            deathCollider = other;

            RequestState(LocomotionBase.LocomotionStates.Ragdoll, false, 30);
        }

        // Only a rope trigger different from the one already held is requested, with forced entry.
        // The held trigger is cleared on exit or by ClearRopeSwingTrigger.
        if (other.tag == "GameplayRopeSwing" && other != ropeSwingTrigger)
        {
            ropeSwingTrigger = other;

            if (RequestState(LocomotionBase.LocomotionStates.RopeSwing, true))
            {

            }
        }

        // The coin's ID comes from its position. It is recorded before the coin object is
        // destroyed.
        if (other.tag == "TriggerCoin")
        {
            AudioController.Play("coin");

            LootManager.Instance.coinPosIDsFound.Add(LootManager.Instance.GenerateLootID(other.transform.position));
            Destroy(other.gameObject);
        }

        // The trigger sits on a child with a Loot component. The ID uses the parent's position,
        // and the parent is what gets destroyed.
        if (other.tag == "TriggerLoot")
        {
            AudioController.Play("chestCollect");

            LootManager.Instance.itemNamesFound.Add(other.GetComponent<Loot>().lootTableName);
            LootManager.Instance.itemPosIDsFound.Add(LootManager.Instance.GenerateLootID(other.transform.parent.transform.position));
            Destroy(other.transform.parent.gameObject);
        }

        if (other.tag == "GameplayWalljump")
        {
            colliderWallJump = other;
            // A dot product below -0.9 means the wall faces back at the player. For example, wall
            // forward (0, 0, -1) against player forward (0, 0, 1) gives -1. The collider is stored
            // only if the forced WallJump request is accepted.
            if (Vector3.Dot(other.transform.forward, transform.forward) < -0.9f && RequestState(LocomotionBase.LocomotionStates.WallJump, true))
            {
                StoreCollider(other);
            }
        }

        // The trigger is recorded on every entry. A climb is requested only for a collider other
        // than the stored one.
        if (other.tag == "GameplayWallClimb")
        {
            inWallClimbTrigger = true;
            wallClimbTrigger = other;
            if (colliderStored != other)
            {
                Vector3 diff = other.transform.position - transform.position;

                // The wall must lie ahead along its own forward (dot above 0.01), and the player
                // must face the same way as the wall (dot above 0.9).
                if (Vector3.Dot(other.transform.forward, diff) > 0.01f && Vector3.Dot(other.transform.forward, transform.forward) > 0.9f)
                {
                    // The wall's position may be at most its bounds height plus 1 above the
                    // player. The request is forced at priority 8.
                    if (diff.y <= (other.collider.bounds.size.y + 1.0f) && RequestState(LocomotionBase.LocomotionStates.WallClimb, true, 8))
                    {
                        StoreCollider(other);
                    }
                }
            }
        }

        if (other.tag == "GameplayLedgeGrab")
        {
            Vector3 diff = other.transform.position - transform.position;

            // The geometry checks are the same as for the wall climb. colliderLedge is recorded
            // even if the priority-10 request is refused, so the ledge state can still find it
            // later.
            if (Vector3.Dot(other.transform.forward, diff) > 0.01f && Vector3.Dot(other.transform.forward, transform.forward) > 0.9f)
            {
                colliderLedge = other;
                if (RequestState(LocomotionBase.LocomotionStates.LedgeGrab, false, 10))
                {

                }
            }
        }

        if (other.tag == "TriggerSurf")
        {
            inSurfTrigger = true;
            // Mathf.Sign returns 1 for 0, so a forward z of exactly 0 counts as positive in the
            // comparison below. A request refused at priority 5 still leaves the surf collider
            // recorded.
            colliderSurf = other;

            // only surf when facing the same way as the surf direction
            if (Mathf.Sign(other.transform.forward.z) == Mathf.Sign(gameObject.transform.forward.z) && RequestState(LocomotionBase.LocomotionStates.Surf, false, 5))
            {

            }
        }

        if (other.tag == "GameplayBarSwing")
        {

            if (colliderStored != other || colliderStored == null)
            {

                Vector3 diff = other.transform.position - transform.position;
                // The bar must be ahead of the player's facing and less than 5 units higher. The
                // request is forced at priority 10.
                if (Vector3.Dot(diff, transform.forward) > 0.0f && diff.y < 5f && RequestState(LocomotionBase.LocomotionStates.BarSwing, true, 10))
                {
                    StoreCollider(other);
                }
            }
        }

        // No state is requested here. The leg-up flag and stored collider are read through
        // InLegUpArea and GetCollider.
        if (other.tag == "GameplayObstacle")
        {
            StoreCollider(other);
            legUpAreaEntered = true;
        }

        if (other.tag == "GameplayVault")
        {
            // The vault's forward z and the player's must match within 0.01 either way. Facing the
            // same way gives 0, which passes; facing opposite ways gives 2, which fails. No state
            // is requested, and the states poll InVaultArea.
            if ((other.transform.forward.z - transform.forward.z) < 0.01f)
            {
                if ((other.transform.forward.z - transform.forward.z) > -0.01f)
                {
                    vaultTriggered = true;
                    colliderVault = other;
                }
            }
        }

        if (other.tag == "GameplayCrouch")
        {
            crouchAreaEntered = true;

        }

        // Turns off jumping on the tutorial's starting level, if there is one.
        if (other.tag == "DisableJump")
        {
            if (TutorialManager.Instance.StartingLevel() != null)
                TutorialManager.Instance.StartingLevel().allowJump = false;
        }
    }


    /// <summary>
    /// Runs every physics step for each overlapping trigger, which retries requests that were
    /// refused when the trigger was entered.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (other.tag == "TriggerFinish")
        {
            // While the timer runs, a player who is past the finish's z and facing -z is turned
            // back to yaw 0.
            if (Globals.PlayerTimer.IsTimerOn) //still in course
            {
                if (transform.position.z > other.transform.position.z)
                {
                    if (transform.forward.z < 0)
                    {
                        transform.eulerAngles = new Vector3(0, 0, 0);
                    }
                }
            }
            //course ends
            else
            {

                // After the timer stops, this repeats the finish bookkeeping but does not stop the
                // course timer or hide the ghost.
                if (showResults == false)
                {
                    // save last frame
                    float currentTime = Globals.PlayerTimer.GetCurrentTimeRaw();
                    replayManager.AddKey("y", currentTime, transform.position.y);
                    replayManager.AddKey("z", currentTime, transform.position.z);
                    replayManager.AddKey("roty", currentTime, transform.eulerAngles.y);

                    Globals.PlayerTimer.Stop();
                    isPaused = false;

                    // when player completes course for first time
                    if (Globals.OpponentTimer != null)
                    {
                        Globals.OpponentTimer.Stop();
                    }

                    // check against previous times for stage
                    if (Globals.PlayerTimer.GetTimeInFloat() < Globals.stageBestTime)
                    {
                        // if current time is better than stage, change time to that one
                        Globals.stageBestTime = Globals.PlayerTimer.GetTimeInFloat();

                        // midori
                        if (currLvl != null)
                            GhostManager.Instance.SetAsFastest(Globals.Player.Data._id, currLvl.levelID);
                    }
                    showResults = true;

                }
            }
        }
        // Repeats the bar-swing check each step, so a bar that came into range after entering the
        // trigger can still be grabbed.
        if (other.tag == "GameplayBarSwing")
        {

            if (colliderStored != other || colliderStored == null)
            {

                Vector3 diff = other.transform.position - transform.position;
                if (Vector3.Dot(diff, transform.forward) > 0.0f && diff.y < 5f && RequestState(LocomotionBase.LocomotionStates.BarSwing, true, 10))
                {
                    StoreCollider(other);
                }
            }
        }

        // vault
        if (other.tag == "GameplayVault")
        {
            // Retries only until a vault has been recorded.
            if (!vaultTriggered)
            {
                if ((other.transform.forward.z - transform.forward.z) < 0.01f)
                {
                    if ((other.transform.forward.z - transform.forward.z) > -0.01f)
                    {
                        vaultTriggered = true;
                        colliderVault = other;
                    }
                }
            }
        }

        // wall climb
        if (other.tag == "GameplayWallClimb")
        {
            inWallClimbTrigger = true;
            wallClimbTrigger = other;
            // Unlike on entry, this runs only while wallClimbExit is false. It allows 1.5 above
            // the bounds instead of 1.0 and does not force entry.
            if (!wallClimbExit)
            {
                Vector3 diff = other.transform.position - transform.position;

                if (Vector3.Dot(other.transform.forward, diff) > 0.01f && Vector3.Dot(other.transform.forward, transform.forward) > 0.9f)
                {
                    if (diff.y <= (other.collider.bounds.size.y + 1.5f) && RequestState(LocomotionBase.LocomotionStates.WallClimb, false, 8))
                    {
                        StoreCollider(other);
                    }
                }
            }
        }

        // crouch
        if (crouchAreaEntered)
        {
            // The crouch flag survives only while no other trigger outside the crouch, ledge and
            // tutorial tags is reporting a stay.
            if (other.tag != "GameplayCrouch" && other.tag != "GameplayLedgeGrab" && other.tag != "TriggerTutorial")
            {
                crouchAreaEntered = false;
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        IxnonexDebug.Log("Exit >>>" + other.name);

        // walljump
        if (other.tag == "GameplayWalljump")
        {
            // Tells the WallJump state that its trigger has been left before dropping the stored
            // wall-jump collider.
            LocomotionWallJump wallJump = (LocomotionWallJump)(locomotionStates[LocomotionBase.LocomotionStates.WallJump]);
            wallJump.TriggerExit();
            colliderWallJump = null;
        }

        if (other.tag == "TriggerTutorial")
        {
            inTutorialTrigger = false;
        }

        if (other.tag == "GameplayRopeSwing")
        {
            ropeSwingTrigger = null;
        }

        if (other.tag == "GameplayObstacle")
        {
            colliderStored = null;
            legUpAreaEntered = false;

        }
        if (other.tag == "GameplayVault")
        {

            // Clears only when the exiting collider is the recorded vault or none is recorded, and
            // only while canClearVault is true.
            if (colliderVault == other || colliderVault == null)
            {
                if (canClearVault == true)
                {

                    vaultTriggered = false;
                    colliderVault = null;
                }
            }

        }
        if (other.tag == "GameplayLedgeGrab")
        {

            if (colliderLedge == other || colliderLedge == null)
            {

                colliderLedge = null;
            }

        }
        if (other.tag == "GameplayCrouch")
        {
            crouchAreaEntered = false;
        }
        if (other.tag == "TriggerSurf")
        {
            if (colliderSurf == other || colliderSurf == null)
            {
                inSurfTrigger = false;
                colliderSurf = null;
            }
        }
        if (other.tag == "GameplayWallClimb")
        {
            inWallClimbTrigger = false;
            wallClimbTrigger = null;
        }

        if (other.tag == "GameplayBarSwing")
        {
            if (colliderStored == other || colliderStored == null)
            {
                colliderStored = null;
            }
        }

        // Leaving any trigger except surf and tutorial forgets the stored obstacle, so that
        // obstacle can be claimed again.
        if (other.tag != "TriggerSurf" && other.tag != "TriggerTutorial")
        { 
            colliderStored = null;
        }
    }

    /// <summary>
    /// CharacterController.Move reports each contact here. The current state is notified only on a
    /// change of collider, which keeps a collider it rests on from notifying it every frame.
    /// </summary>
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Updated on every hit, even when the collider is the same one as before.
        groundNormal = hit.normal;

        // locomotion hit callback + resets
        if (hit.collider != colliderCheck)
        {
            locomotionCurrent.Collided(hit);

            // set new collider check
            colliderCheck = hit.collider;
            groundNormal = hit.normal;

            // death check
            if (hit.collider.gameObject.tag == "TriggerRagdoll")
            {
                // Solid TriggerRagdoll colliders request Ragdoll at the same priority as the
                // ragdoll triggers.
                deathController = hit;
                RequestState(LocomotionBase.LocomotionStates.Ragdoll, false, 30);
            }
        }
    }

    public CharacterController GetCharacterController()
    {
        return this.characterController;
    }

    /// <summary>
    /// Returns true when the rope point is no higher than two controller heights above the local
    /// position. With height 2 and y 0, ropes at y 4 or below return true. Local position is
    /// relative to any parent.
    /// </summary>
    public bool isAboveRope(Vector3 ropePos)
    {
        if (ropePos.y <= this.transform.localPosition.y + (this.characterController.height * 2.0f))
        {
            return true;
        }
        return false;
    }
    public void SetDeathCollider(Collider death) { deathCollider = death; }
    public Collider DeathCollider() { return deathCollider; }
    public ControllerColliderHit DeathController() { return deathController; }

    public Animation AnimationComponent { get { return characterAnimation; } }

    /// <summary>
    /// Lets the next hit on the same collider notify the current state again.
    /// </summary>
    public void ClearColliderCheck()
    {
        colliderCheck = null;
    }

    public void ClearCollider()
    {
        colliderStored = null;
    }

    public void StoreCollider(Collider collider)
    {
        colliderStored = collider;
    }

    public Collider GetCollider()
    {
        return colliderStored;
    }

    public Collider GetColliderVault()
    {
        return colliderVault;
    }

    /// <summary>
    /// Clears both the recorded vault and the vault flag, whatever canClearVault is.
    /// </summary>
    public void ClearVaultCollider()
    {
        colliderVault = null;
        vaultTriggered = false;
    }

    public Collider GetColliderLedge()
    {
        return colliderLedge;
    }

    public void ResetLedgeCollider()
    {
        colliderLedge = null;
    }

    public Collider GetSurfCollider()
    {
        return colliderSurf;
    }

    /// <summary>
    /// Clears the surf flag together with the collider, as exiting the recorded surf trigger does.
    /// </summary>
    public void ResetSurfCollider()
    {
        inSurfTrigger = false;
        colliderSurf = null;
    }

    public void SetSurfCollider(Collider surfColliderAdd)
    {
        colliderSurf = surfColliderAdd;
    }

    /// <summary>
    /// Only this setter fills the stored hit. The gizmos draw its point.
    /// </summary>
    public void StoreControllerHit(ControllerColliderHit hit)
    {
        characterHitStored = hit;
    }

    public ControllerColliderHit GetControllerHit()
    {
        return characterHitStored;
    }

    /// <summary>
    /// Toggles for the editor gizmos below: run reach, jump arcs and the jump-height line.
    /// </summary>
    public bool debugToggleJump { get; set; }
    public bool debugToggleJumpHeight { get; set; }
    public bool debugToggleRun { get; set; }

    /// <summary>
    /// Draws markers for the stored hit, the stored collider, the player and the camera rig, plus
    /// the optional toggles, the move direction and the current state's own gizmos.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (characterHitStored != null)
        {
            Gizmos.color = new Color(1, 0, 0);
            Gizmos.DrawSphere(characterHitStored.point, 0.2f);
        }
        if (colliderStored != null)
        {
            Gizmos.color = new Color(0.5f, 0, 0);
            Gizmos.DrawSphere(colliderStored.transform.position, 0.2f);
        }

        Gizmos.color = new Color(1, 0, 1);
        Gizmos.DrawSphere(this.transform.position, 0.2f);

        Gizmos.color = new Color(0, 1, 1);
        Gizmos.DrawSphere(cameraTransform.position, 0.2f);

        if (debugToggleRun)
        {
            Gizmos.color = new Color(0, 1, 1, 0.5f);
            // The jog cube spans from the player to 0.5 times speedJog ahead, which is half a
            // second of jogging. The run cube spans one second of running: its center is 0.5 times
            // speedRun ahead and its length is speedRun.
            Vector3 posA = transform.position + (transform.forward * speedJog * 0.25f);
            Gizmos.DrawCube(posA, new Vector3(0.25f, 0.5f, speedJog * 0.5f));
            Gizmos.color = new Color(1, 0, 1, 0.5f);
            Vector3 posB = transform.position + (transform.forward * speedRun * 0.5f);
            Gizmos.DrawCube(posB, new Vector3(0.5f, 0.25f, speedRun));
        }

        if (debugToggleJump)
        {
            // The launch speed is the square root of 2 times gravity times height. For example, a
            // jumpHeight of 2 with a gravity of 20 gives about 8.94.
            float ySpeed = Mathf.Sqrt((jumpHeight * 2) * Globals.gravity);
            Gizmos.color = new Color(1, 0, 1, 0.5f);
            DrawGizmoArc(speedRun, ySpeed);
            Gizmos.color = new Color(0, 1, 1, 0.5f);
            DrawGizmoArc(speedJog, ySpeed);
        }

        if (debugToggleJumpHeight)
        {
            Gizmos.color = new Color(1, 0, 0);
            // A 40-unit line along z at jump height marks the apex level.
            Vector3 posA = transform.position + new Vector3(0f, jumpHeight, -20f);
            Vector3 posB = transform.position + new Vector3(0f, jumpHeight, 20f);
            Gizmos.DrawLine(posA, posB);
        }

        Gizmos.color = new Color(0.5f, 1.0f, 0.5f);
        Vector3 ptA = transform.position;
        Vector3 ptB = transform.position + characterMoveDir;
        Gizmos.DrawLine(ptA, ptB);

        // Current locomotion state
        if (locomotionCurrent != null)
        {
            locomotionCurrent.OnDrawGizmos();
        }
    }

    // Draw position of jump based on input character velocity
    void DrawGizmoArc(float xSpeed, float ySpeed)
    {
        // Horizontal speed follows the sign of the facing z. Fifty steps of 0.05 s simulate 2.5 s,
        // and each step lowers vertical speed by gravity before moving.
        Vector3 vel = new Vector3(0f, ySpeed, xSpeed * Mathf.Sign(transform.forward.z));

        Vector3 posB;
        Vector3 posA = transform.position;
        for (int i = 0; i < 50; ++i)
        {
            vel.y -= Globals.gravity * 0.05f;
            posB = posA + (vel * 0.05f);
            Gizmos.DrawLine(posA, posB);
            posA = posB;
        }
    }

    /// <summary>
    /// In multiplayer, quitting sends a forfeit message.
    /// </summary>
    void OnApplicationQuit()
    {
        if (Globals.mode == NinjaWarriorClassLib.Mode.Multiplayer)
        {
            NWForfeit forfeit = new NWForfeit();
            forfeit.Send();
        }
    }

    /// <summary>
    /// Static, so every instance shares it.
    /// </summary>
    static bool isPaused = false;
    public static void Pause(bool paused)
    {
        // During a tutorial pause, pausing sets the flag and hides the text, but unpausing only
        // re-shows the text and leaves the flag set. TutorialPause, or the finish handling, is
        // then needed to clear it.
        if (TutorialManager.Instance.tutorialPause)
        {
            if (paused)
            {
                isPaused = paused;
                TutorialManager.Instance.HideTutorialText();
            }
            else
            {
                TutorialManager.Instance.ShowTutorialText(false, false, false);
                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
            }
        }
        else
        {
            isPaused = paused;
        }
    }
    /// <summary>
    /// Sets the shared flag directly, without touching the tutorial text.
    /// </summary>
    public static void TutorialPause(bool paused)
    {
        isPaused = paused;
    }

    public bool isPause()
    {
        return isPaused;
    }

    #region setters, reset, and stats

    #region Setters
    public void SetCameraSpeedFactor(float speed) { this.cameraSpeedFactor = speed; }
    public void SetEndurance(float endu) { this.endurance = endu; }
    public void SetMaxEndurance(float endu) { this.maxEndurance = endu; }
    public void SetDrainRate(float dRate) { this.enduDrainRate = dRate; }
    public void SetGainRate(float gRate) { this.enduGainRate = gRate; }
    public void SetRest(bool isResting) { this.resting = isResting; }
    public void SetStrengthFactor(float factor) { this.strengthFactor = factor; }
    public void SetInRopeSlideObstacle(bool inObstacle) { this.inRopeSlideObstacle = inObstacle; }
    public void ClearRopeSwingTrigger() { ropeSwingTrigger = null; }
    /// <summary>
    /// Also drops the stored collider, so the same wall can be claimed again.
    /// </summary>
    public void SetInWallClimbTrigger(bool isInWallClimb)
    {
        inWallClimbTrigger = isInWallClimb;
        colliderStored = null;
    }
    public void SetWallClimbExit(bool exit) { wallClimbExit = exit; }
    #endregion
    #region Getters
    public float GetEndurance() { return endurance; }
    public float GetMaxEndurance() { return maxEndurance; }
    public float GetDrainRate() { return enduDrainRate; }
    public float GetGainRate() { return enduGainRate; }
    public bool InVaultArea() { return this.vaultTriggered; }
    public bool InCrouchArea() { return this.crouchAreaEntered; }
    public bool InLegUpArea() { return this.legUpAreaEntered; }
    public bool InRopeSlideObstacle() { return this.inRopeSlideObstacle; }
    public bool InTutorialTrigger() { return this.inTutorialTrigger; }
    public bool InFinishTrigger() { return this.inFinishTrigger; }
    public Collider RopeSwingTrigger() { return ropeSwingTrigger; }
    public float DexterityFactor() { return dexterity; }
    public Collider GetCrouchCollider() { return crouchCollider; }
    public bool InSurfTrigger() { return this.inSurfTrigger; }
    public bool InWallClimbTrigger() { return this.inWallClimbTrigger; }
    public Collider GetWallJumpCollider() { return colliderWallJump; }
    #endregion

    /// <summary>
    /// Sets the movement stats to fixed values and pushes them to the states. statScale and the
    /// depletion latch are not changed.
    /// </summary>
    public void StatsReset()
    {
        speedRun = 16f;
        speedJog = 12f;
        jumpHeight = 2f;
        strengthFactor = 1f;

        StatsSet();
    }

    public void EnableShadowProjector(bool enable)
    {
        shadowProjectorObject.SetActive(enable);
    }

    /// <summary>
    /// Only the Run and Jump instances take stats this way. strengthFactor reaches the endurance
    /// drain through ActivateStrenght instead.
    /// </summary>
    public void StatsSet()
    {
        LocomotionRun locRun = (LocomotionRun)(locomotionStates[LocomotionBase.LocomotionStates.Run]);
        locRun.SetSpeedRun(speedRun);
        locRun.SetSpeedJog(speedJog);

        LocomotionJump locJump = (LocomotionJump)(locomotionStates[LocomotionBase.LocomotionStates.Jump]);
        locJump.SetJumpHeight(jumpHeight);
    }

    /// <summary>
    /// Multiplies in place, so repeated calls compound. A scale of 0.8 applied twice leaves 0.64 of
    /// the original values. Call StatsSet afterwards for the states to see the change.
    /// </summary>
    public void StatsScale()
    {
        speedRun *= statScale;
        speedJog *= statScale;
        jumpHeight *= statScale;
        strengthFactor *= statScale;
    }

    /// <summary>
    /// Guarded so repeated calls subtract only once. For example, a drain of 2 with a
    /// strengthFactor of 1.2 becomes 0.8 while strength is active.
    /// </summary>
    public void ActivateStrenght()
    {
        if (!this.strengthActive)
        {
            this.strengthActive = true;
            enduDrainRate -= strengthFactor;
        }
    }

    /// <summary>
    /// Adds back the current strengthFactor, which matches what was subtracted only if
    /// strengthFactor has not changed in between.
    /// </summary>
    public void DeactiveStrength()
    {
        if (this.strengthActive)
        {
            this.strengthActive = false;
            enduDrainRate += strengthFactor;
        }
    }

    /// <summary>
    /// The mesh and rig objects are both switched together.
    /// </summary>
    public void Hide(bool hide)
    {
        this.avatarMesh.gameObject.SetActive(!hide);
        this.avatarRig.gameObject.SetActive(!hide);
    }

    /// <summary>
    /// Detaches the avatars, then moves to the ChallengeLoading state.
    /// </summary>
    public void Reset()
    {
        StateManager.Instance.DetachAvatars();

        bool reload = true;
        string reloadScene = string.Empty;
        if (reload)
        {
            StateManager.Instance.Set(GameStates.ChallengeLoading);
        }
        else
        {
        }
    }

    /// <summary>
    /// Set the Height of the CapsuleCollider
    /// Logically, set the CapsuleCollider with exactly same length of the ninjawarrior's upper and lower body
    /// </summary>
    /// <param name="height"> length of the capsuleCollider </param>
    /// <param name="center"> where the collider locats at </param>
    public void SetColliderSize(float height, Vector3 center)
    {
        // The change takes effect at the next FixedUpdate, not immediately. Calls made before then
        // keep only the last height and center.
        changeHeight = height;
        changeCenter = center;
        needToChange = true;
    }

    /// <summary>
    /// Call it after the transferring of PlayerLocomotion.
    /// </summary>
    public void ReconnectCameraAndScripts()
    {
        // Finds the camera rig, the Animation and the CharacterController again, the same way
        // Start does. The locomotion states, stats and shadow projector are left as they are.
        cameraTransform = GameObject.Find("ChallengeCamera").transform;
        cameraControlRot = cameraTransform.Find("Control").transform;
        cameraControlDolly = cameraControlRot.Find("Camera").transform;

        characterAnimation = transform.GetComponentsInChildren<Animation>()[0];
        characterController = transform.GetComponentsInChildren<CharacterController>()[0];
    }

    /// <summary>
    /// The Idle request uses priority 0, so it is refused while a higher-priority request is
    /// pending. Position, rotation and visibility are reset straight away whatever the outcome.
    /// </summary>
    public void Respawn(Vector3 spawnPoint)
    {
        touchInput.Clear();
        RequestState(LocomotionBase.LocomotionStates.Idle, false);

        transform.position = spawnPoint;
        transform.rotation = Quaternion.identity;

        avatarMesh.gameObject.SetActive(true);
        avatarRig.gameObject.SetActive(true);

    }

    //Dynamic set of CharacterController
    public void changeController(bool change)
    { needToChange = change; }
    #endregion
}
