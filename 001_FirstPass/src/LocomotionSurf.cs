/*
 * The surf state for moving down a ramp collider. Enter starts a velocity of 10 along the ramp's
 * forward axis, with the speed cap set at run speed plus 8. Each Update grows that velocity until
 * it reaches the cap, adds a downward push and passes it to PlayerLocomotion. It ends in Jump on a
 * swipe up, in Fall when airborne with no surf collider, or in Run when Collided touches a
 * near-level surface.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class LocomotionSurf : LocomotionBase {
	/// <summary>
	/// SurfIn is never entered, because Enter goes straight to Surf.
	/// </summary>
	private enum States {
		SurfIn,
		Surf,
		SurfOut,
		Release
	}

	private AnimationClip	clipSlideIn;
	private AnimationClip	clipSlideLoop;
	
	private Collider		surfObject;
	private Vector3			slideVector				= Vector3.zero;
	/// <summary>
	/// Replaced on each Enter by speedRun + 8.
	/// </summary>
	private float			surfMoveSpeed			= 24.0f;
	
	private States			state;

	public LocomotionSurf(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput) {
		clipSlideIn					= (AnimationClip)Resources.Load("Animations/Old/NW_Slide_in_001", typeof(AnimationClip));
		clipSlideLoop				= (AnimationClip)Resources.Load("Animations/Old/NW_surf_001", typeof(AnimationClip));

		playerLocomotion.AddAnimationClip(clipSlideIn);
		playerLocomotion.AddAnimationClip(clipSlideLoop);
	}
	
	public override LocomotionBase DoMove (LocomotionBase.LocomotionStates newMove) {
		if (newMove == LocomotionBase.LocomotionStates.Idle) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Idle);
		} else if (newMove == LocomotionBase.LocomotionStates.Fall) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Fall);
		} else if (newMove == LocomotionBase.LocomotionStates.Run) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Run);
		} else if (newMove == LocomotionBase.LocomotionStates.Jump) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Jump);
		} else if (newMove == LocomotionBase.LocomotionStates.Ragdoll) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Ragdoll);
		}
		
		return null;
	}
	
	public override bool Enter() {
		surfMoveSpeed = playerLocomotion.speedRun + 8.0f;
		surfObject = playerLocomotion.GetSurfCollider();
		
		if (surfObject != null) {
			// With no surf collider, slideVector keeps whatever value it had before.
			slideVector = surfObject.transform.forward * 10.0f;
		}

		state	= States.Surf;

		playerLocomotion.CrossFadeAnimationClip(clipSlideLoop, 0.25f);
		playerLocomotion.SetMoveDir(slideVector);
		playerLocomotion.shadowProjector.orthoGraphicSize = 2.0f;
		
		AudioController.Play("Slide");

		return false;
	}
	
	public override void Update() {
		// Checked before the switch, so setting Release here stops the Surf branch from running
		// this frame.
		if (!playerLocomotion.OnGround() && playerLocomotion.GetSurfCollider() == null) {
			state = States.Release;
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Fall);
		}

		switch (state) {
		case States.SurfIn:
			state = States.Surf;
			break;

		case States.Surf:
			// The squared magnitude is compared with the squared cap. Growth compounds at 1.75
			// times per second: at 60 fps, a magnitude of 10 becomes about 10.29.
			if (slideVector.sqrMagnitude < surfMoveSpeed * surfMoveSpeed) {
				slideVector += slideVector * 1.75f * Time.deltaTime;
			} else {
				slideVector = surfObject.transform.forward * surfMoveSpeed;
			}

			// slideVector persists between frames, so this -4 builds up frame by frame until the
			// cap branch resets the vector.
			slideVector.y += -4.0f;

			playerLocomotion.SetMoveDir(slideVector);

			if(playerLocomotion.IsAnimationPlaying(clipSlideLoop) == false) {
				playerLocomotion.PlayAnimationClip(clipSlideLoop);
			}

			if (touchInput.swipeCurrent == TouchInput.Swipes.Up) {
				state = States.Release;
				playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Jump);
			}
			break;

		// Reached only through Collided, which has already requested Run; this branch adds a
		// full-gravity move.
		case States.SurfOut:
			state = States.Release;
			playerLocomotion.SetMoveDir(new Vector3(0.0f, -Globals.gravity, 0.0f));
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Run);
			break;
		}
	}
	
	public override bool Exit() {
		AudioController.Stop("Slide");
		playerLocomotion.shadowProjector.orthoGraphicSize = 1.2f;

		// Update achievement.
		AchievementManager.Instance.OnAchievementAction(
				NinjaWarriorClassLib.Achievements.AchievementType.Surf, 1);
		return false;
	}
	
	public override void Collided(ControllerColliderHit hit) {
		// A normal with y above 0.9 is a surface within about 26 degrees of level, which ends the
		// ramp.
		if (hit.normal.y > 0.9f) {
			state = States.SurfOut;
			touchInput.Clear();
			playerLocomotion.ResetSurfCollider();

			IxnonexDebug.Log("Ramp END! " + hit.collider.gameObject.name);
			LocomotionRun run = (LocomotionRun)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Run);
			// Keeps the built-up speed when Run starts.
			run.KeepSpeed(true);

			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Run);
		}
	}
}
