/*
 * The slide state for PlayerLocomotion. Enter shrinks the CharacterController to a half-unit
 * capsule, records the forward speed and plays the in-clip. Update then runs an internal phase
 * machine: In goes to Slide, and Slide goes to SlideOut, StandUp or SurfOut; each exit phase waits
 * for the out-clip to finish, moves to Release and requests the next locomotion state. Collided
 * can cut the slide short on surf ramps, balance logs and steep walls. Collider size is put back
 * through DefaultCollider on each way out. Enter must run before Update or Collided, because it
 * fetches the controller they use.
 */
using UnityEngine;
using NinjaWarriorClassLib.Achievements;
using Ixnonex.NinjaWarrior;

public class LocomotionSlide : LocomotionBase {
	/// <summary>
	/// Release has no case in Update, so once a next state has been requested the phase machine
	/// does nothing more.
	/// </summary>
	private enum States {
		In,
		Slide,
		SlideOut,
		StandUp,
		SurfOut,
		Release
	}

	private AnimationClip	clipSlideIn;
	private AnimationClip	clipSlideLoop;
	private AnimationClip	clipSlideOut;

	/// <summary>
	/// Controller size saved by Enter and restored by DefaultCollider.
	/// </summary>
	private float			initHeight;
	private Vector3			initCenter		= Vector3.zero;
	private CharacterController	controller;
	/// <summary>
	/// Speed lost per second once the player has slid more than 2 units along z.
	/// </summary>
	private float			slideFriction	= 15.0f;
	
	/// <summary>
	/// deltaZ sums absolute z travel during Slide; deltaY sums the net vertical change since Enter;
	/// the previous values hold last frame's position.
	/// </summary>
	private float			deltaZ;
	private float			deltaY;
	private float			previousZ;
	private float			previousY;
	
	/// <summary>
	/// Current slide speed. It starts as |velocity.z| at entry, and the direction comes from
	/// transform.forward each frame.
	/// </summary>
	private float			initVelocity;
	private Quaternion		slideRotation;
	private States			state;

	public LocomotionSlide(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput) {
		// Load Animations
		clipSlideIn		= (AnimationClip)Resources.Load("Animations/Old/NW_Slide_in_001", typeof(AnimationClip));
		clipSlideLoop	= (AnimationClip)Resources.Load("Animations/Old/NW_slide_loop_001", typeof(AnimationClip));
		clipSlideOut	= (AnimationClip)Resources.Load("Animations/Old/NW_Slide_out_001", typeof(AnimationClip));

		playerLocomotion.AddAnimationClip(clipSlideIn);
		playerLocomotion.AddAnimationClip(clipSlideLoop);
		playerLocomotion.AddAnimationClip(clipSlideOut);
	}
	
	/// <summary>
	/// Only Idle, Fall, Run, Surf, Vault and BalanceLog are mapped to a state; any other request
	/// returns null.
	/// </summary>
	public override LocomotionBase DoMove (LocomotionBase.LocomotionStates newMove) {
		if (newMove == LocomotionBase.LocomotionStates.Idle) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Idle);
		} else if (newMove == LocomotionBase.LocomotionStates.Fall) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Fall);
		} else if (newMove == LocomotionBase.LocomotionStates.Run) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Run);
		} else if (newMove == LocomotionBase.LocomotionStates.Surf) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Surf);
		} else if (newMove == LocomotionBase.LocomotionStates.Vault) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Vault);
		} else if (newMove == LocomotionBase.LocomotionStates.BalanceLog) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.BalanceLog);
		}

		return null;
	}
	
	public override bool Enter() {
		state			= States.In;
		initVelocity	= Mathf.Abs(playerLocomotion.GetVelocity().z);
		
		// Keeps the entry z velocity and pushes down with half gravity so the player stays on the
		// ground.
		playerLocomotion.SetMoveDir(new Vector3(0.0f, -Globals.gravity * 0.5f, playerLocomotion.GetVelocity().z));

		if(controller == null) {
			controller		= playerLocomotion.GetComponent<CharacterController>();
		}
		initHeight				= controller.height;
		initCenter				= controller.center;
		// A height of 0.5 with a center of 0.25 puts the capsule's local span at 0 to 0.5.
		controller.height		= 0.5f;
		controller.center		= new Vector3(controller.center.x, 0.25f, controller.center.z);

		// Clears swipes so input from before the slide is not read by the Slide phase.
		touchInput.Clear();
		
		deltaY					= 0;
		deltaZ					= 0;
		previousY				= playerLocomotion.transform.position.y;
		previousZ				= playerLocomotion.transform.position.z;

		playerLocomotion.PlayAnimationClip(clipSlideIn);
		playerLocomotion.shadowProjector.orthoGraphicSize = 3.0f;

		return false;
	}
	
	public override void Update() {
		// Any frame with a surf collider forces SurfOut, from any phase; the guard keeps the clip
		// from restarting every frame.
		if (playerLocomotion.GetSurfCollider() && state != States.SurfOut) {
			state 			= States.SurfOut;
			playerLocomotion.PlayAnimationClip(clipSlideOut);
		}

		deltaY 				+= playerLocomotion.transform.position.y - previousY;

		// deltaY is never reset during the slide, so small drops add up: -0.02 then -0.04 gives
		// -0.06 and Fall is requested, again on each later frame while it stays below -0.05.
		if (deltaY <= -0.05f) {
			IxnonexDebug.Log("Slide timer over");
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Fall);
		}

		previousY				= playerLocomotion.transform.position.y;

		switch(state) {
		case States.In:
			if(playerLocomotion.AnimationComponent[clipSlideIn.name].normalizedTime >= 1.0f) {
				state			= States.Slide;
				AudioController.Play("Slide");
				// On Complete Trigger
				playerLocomotion.PlayAnimationClip(clipSlideLoop);
			}
			break;
		case States.Slide:
			if(playerLocomotion.IsAnimationPlaying(clipSlideLoop) == false) {
				playerLocomotion.PlayAnimationClip(clipSlideLoop);
			}

			// && binds tighter than ||. The slide ends on a swipe against the facing direction
			// (Left when facing -z, Right when facing +z), or on Up or Tap.
			if ( touchInput.swipeCurrent == TouchInput.Swipes.Left && playerLocomotion.transform.forward.z < 0 ||
	             touchInput.swipeCurrent == TouchInput.Swipes.Right && playerLocomotion.transform.forward.z > 0 ||
			     touchInput.swipeCurrent == TouchInput.Swipes.Up || touchInput.swipeCurrent == TouchInput.Swipes.Tap) {
				// Inside a crouch area the slide continues whatever the swipe.
				if (!playerLocomotion.InCrouchArea()) {
					state = States.SlideOut;
					playerLocomotion.PlayAnimationClip(clipSlideOut);
					DefaultCollider();
				}
			}

			// The first 2 units of z travel keep full speed, then friction applies: at 12 units/s
			// and 60 fps the speed drops by 0.25 per frame and reaches zero after about 0.8 s.
			// Inside a crouch area the speed is held at 6 or more.
			if (initVelocity > 0) {
				deltaZ += Mathf.Abs(playerLocomotion.transform.position.z - previousZ);
				previousZ			= playerLocomotion.transform.position.z;

				if (deltaZ > 2.0f) {
					initVelocity 	-= slideFriction * Time.deltaTime;
				}
				
				if (playerLocomotion.InCrouchArea()) {
					initVelocity = Mathf.Max(6.0f, initVelocity);
				}
				
				playerLocomotion.SetMoveDir(playerLocomotion.transform.forward * initVelocity + new Vector3(0.0f, -Globals.gravity * 0.5f, 0.0f));
			} else {
				// Also taken on the first Slide frame if the player entered with zero z speed.
				state = States.SlideOut;
				playerLocomotion.PlayAnimationClip(clipSlideOut);
				DefaultCollider();
				playerLocomotion.SetMoveDir(new Vector3(0.0f, -Globals.gravity * 0.5f, 0.0f));
			}
			break;
		case States.SlideOut:
			// SlideOut ends in Run; StandUp below ends in Idle.
			if(playerLocomotion.AnimationComponent[clipSlideOut.name].normalizedTime >= 1.0f) {
				AudioController.Stop("Slide");
				state			= States.Release;
				// On Complete Trigger
				playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Run);
			}
			break;
		case States.StandUp:
			if(playerLocomotion.AnimationComponent[clipSlideOut.name].normalizedTime >= 1.0f) {
				AudioController.Stop("Slide");
				state			= States.Release;
				// On Complete Trigger
				playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Idle);
			}
			break;
		case States.SurfOut:
			if(playerLocomotion.AnimationComponent[clipSlideOut.name].normalizedTime >= 1.0f) {
				AudioController.Stop("Slide");
				state = States.Release;
				
				Collider surfObject = playerLocomotion.GetSurfCollider();
				
				if (surfObject != null) {
					// If the ramp faces the same z direction as the player, it continues into
					// Surf; otherwise it goes to Run with the extra arguments false and 10.
					if (Mathf.Sign(surfObject.transform.forward.z) == Mathf.Sign(playerLocomotion.transform.forward.z)) {
						playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Surf);
					} else {
						playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Run, false, 10);
					}
				} else {
					playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Run, false, 10);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Puts back the height and center saved by Enter. Repeated calls leave the same result, so it
	/// can run both in a phase change and in Exit.
	/// </summary>
	void DefaultCollider() {
		controller.height		= initHeight;
		controller.center		= initCenter;
	}

	public override bool Exit() {
		AudioController.Stop("Slide");
		playerLocomotion.shadowProjector.orthoGraphicSize = 1.2f;
		
		if (playerLocomotion.InCrouchArea()) {
			LocomotionIdle idle = (LocomotionIdle)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Idle);
			idle.SetWallHit(true);
		}
		
		LocomotionRun run = (LocomotionRun)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Run);
		
		// Speed is kept for Run when |velocity.z| is at least a 2.5th of its run speed; with a run
		// speed of 10 that threshold is 4.
		if (Mathf.Abs(playerLocomotion.GetVelocity().z) >= run.GetSpeedRun()/2.5f) {
			run.KeepSpeed(true);
		}

		DefaultCollider();
		touchInput.Clear();

		AchievementManager.Instance.OnAchievementAction(AchievementType.Slide, 1);

		return false;
	}

	public override void Collided(ControllerColliderHit hit) {
		// The out-clip plays only when the ramp normal's z sign differs from the facing direction.
		if (hit.gameObject.tag == "GameplaySurf") {
			state = States.SurfOut;
			if(Mathf.Sign(hit.normal.z) != Mathf.Sign(playerLocomotion.transform.forward.z)) {
				playerLocomotion.PlayAnimationClip(clipSlideOut);
			}
		} else if (hit.collider.gameObject.tag == "GameplayBalanceLog") {
			// Entry onto the log is allowed only while its completion is below 0.5, and it is
			// marked as from the side when the player is not above the log's origin.
			if (hit.gameObject.GetComponent<GameDataBalanceLog>().GetLogCompletion() < 0.5f) {
				if (playerLocomotion.transform.position.y <= hit.collider.gameObject.transform.position.y) {
					LocomotionBalanceLog balanceLog = (LocomotionBalanceLog)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.BalanceLog);
					balanceLog.SetFromSide (true);
				}
				
				IxnonexDebug.Log("Hit GameplayBalanceLog! " + hit.collider.gameObject.name);
				playerLocomotion.RequestState(LocomotionBase.LocomotionStates.BalanceLog);
				playerLocomotion.StoreControllerHit(hit);
			}
		} else if (state != States.StandUp && hit.gameObject.tag != "GameplaySurf") {
			// A normal with |z| above 0.707 is tilted more than 45 degrees from vertical, so the
			// hit counts as a wall and the player stands up.
			if (Mathf.Abs (hit.normal.z) > 0.707f) {
				state = States.StandUp;
				playerLocomotion.PlayAnimationClip(clipSlideOut);
				DefaultCollider();
				playerLocomotion.SetMoveDir(new Vector3(0.0f, -Globals.gravity * 0.5f, 0.0f));
			}
		}

		// Runs after the branches above, so a surf or log hit whose normal passes the same
		// threshold also flags a wall hit and requests Idle.
		if (Mathf.Abs(hit.normal.z) >= 0.707f && !playerLocomotion.InCrouchArea()) {
			LocomotionIdle idle = (LocomotionIdle)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Idle);
			idle.SetWallHit(true);
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Idle);
		}

		playerLocomotion.StoreControllerHit(hit);
	}
}
