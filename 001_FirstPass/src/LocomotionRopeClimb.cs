/*
 * Runs the player's rope-hanging state as a small per-frame state machine. Enter reads tuning from
 * components on the rope trigger object, works out climb speed and the starting hold height, and
 * moves or snaps the player onto the rope. It also turns off collision on both the rope and the
 * player, and Exit turns it back on. Update advances the sub-states; while idle or sliding it
 * turns swipes into a climb step, ledge grab, fall, half-turn or rope-swing request.
 * ropeHoldPosition tracks how far below the rope's anchor the player hangs.
 */
using UnityEngine;

public class LocomotionRopeClimb : LocomotionBase
{
	/// <summary>
	/// Internal sub-states stepped by Update, separate from the LocomotionStates the owner switches
	/// between.
	/// </summary>
	private enum States
	{
		In,
		Idle,
		Climb,
		SlideDown,
		Rotate,
		Release,
	}

	// Animation clips
	private AnimationClip clipRopeIn;
	private AnimationClip clipRopeIdle;
	private AnimationClip clipRopeClimb;
	/// <summary>
	/// Distance one climb clip is meant to cover; Update resets it to 1 every frame after a climb
	/// near the top shortens it.
	/// </summary>
	private float climbDistance = 1.0f;
	private float climbSpeed;
	private Vector3 hitPoint = Vector3.zero;
	private float ropeClimbMult = 1.0f;
	private GameObject ropeObject;
	/// <summary>
	/// Grows as the player moves down the rope: climbing subtracts the distance moved and sliding
	/// adds it.
	/// </summary>
	private float ropeHoldPosition;
	private Vector3 inTranslation;
	private float inTranslationTime;
	private float inTranslationSpeed;
	private bool autoLedgeGrab;
	/// <summary>
	/// Taken from the rope collider's height and used, plus 3.5, as the hold depth the player
	/// slides back down to when idle.
	/// </summary>
	private float ropeBottom;
	private float ropeTop;
	private Collider ropeCollider;

	/// <summary>
	/// toRopeSwing makes Exit keep the player's parent; fromRopeSwing skips the ease-in move
	/// because the player is snapped instead.
	/// </summary>
	bool toRopeSwing;
	bool fromRopeSwing;
	bool canRopeSwing;

	private States state;
	private float slideTimer = 0;
	private float rotateTimer = 0;

	public LocomotionRopeClimb(PlayerLocomotion playerLocomotion, TouchInput touchInput): base(playerLocomotion, touchInput)
	{
		clipRopeIn = (AnimationClip)Resources.Load("Animations/Old/NW_ropegrab_in_001", typeof(AnimationClip));
		clipRopeIdle = (AnimationClip)Resources.Load("Animations/Old/NW_ropegrab_idle_001", typeof(AnimationClip));
		clipRopeClimb = (AnimationClip)Resources.Load("Animations/Old/NW_ropegrab_climb_001", typeof(AnimationClip));
		playerLocomotion.AddAnimationClip(clipRopeIn);
		playerLocomotion.AddAnimationClip(clipRopeIdle);
		playerLocomotion.AddAnimationClip(clipRopeClimb);
	}

	/// <summary>
	/// Only Fall, LedgeGrab and RopeSwing are accepted from here; returning null refuses the move.
	/// </summary>
	public override LocomotionBase DoMove(LocomotionStates newMove)
	{
		if (newMove == LocomotionStates.Fall)
			return playerLocomotion.GetLocomotionState(LocomotionStates.Fall);
		if (newMove == LocomotionStates.LedgeGrab)
			return playerLocomotion.GetLocomotionState(LocomotionStates.LedgeGrab);
		if(newMove == LocomotionStates.RopeSwing)
			return playerLocomotion.GetLocomotionState(LocomotionStates.RopeSwing);
		return null;
	}

	public override bool Enter()
	{
		toRopeSwing = false;
		fromRopeSwing = false;
		state = States.In;
		climbDistance = 1.0f;
		ropeObject = playerLocomotion.RopeSwingTrigger().gameObject;
		ropeCollider = ropeObject.GetComponent<Collider>();
		if (ropeObject!=null)
		{
			GameDataRopeClimb ropeClimb = ropeObject.GetComponent<GameDataRopeClimb>();
			ropeClimbMult = ropeClimb.climbSpeedMult;
			autoLedgeGrab = ropeClimb.autoLedgeGrab;
			canRopeSwing = ropeObject.GetComponent<GameDataRopeSwing>()!=null;
		}
		// Strength scales climb speed; Exit calls DeactiveStrength when the player leaves the
		// rope.
		ropeClimbMult *= playerLocomotion.strengthFactor;
		// The clip's playback speed is scaled by the same factor, so one clip still covers
		// climbDistance: a 1.25 s clip at multiplier 2 gives 1 / 1.25 * 2 = 1.6 units/s and plays
		// in 0.625 s, moving 1 unit.
		climbSpeed = climbDistance / clipRopeClimb.length * ropeClimbMult;
		playerLocomotion.AnimationComponent[clipRopeClimb.name].speed = ropeClimbMult;
		ropeBottom = ropeCollider.bounds.size.y;
		

		// Play animations until in swing
		if (!canRopeSwing)
		{
			ropeHoldPosition = hitPoint.y;
			hitPoint = playerLocomotion.GetControllerHit().point;
			Vector3 tempPoint=new Vector3(0,0,0);
			// Test for direction
			if (playerLocomotion.transform.forward.z >= 0)
			{
				tempPoint = hitPoint + new Vector3(0, -2.6f, -0.6f);
				tempPoint.z = ropeObject.transform.position.z-0.6f;

				inTranslation = tempPoint-playerLocomotion.transform.position;
			}
			else if (playerLocomotion.transform.forward.z <= 0)
			{
				tempPoint = hitPoint + new Vector3(0, -2.6f, 0.6f);
				tempPoint.z = ropeObject.transform.position.z+0.6f;

				inTranslation = playerLocomotion.transform.position-tempPoint;
			}
			
			// The idle clip is queued so it starts once the grab clip ends; Update's In case waits
			// for that.
			playerLocomotion.PlayAnimationClip(clipRopeIn);
			playerLocomotion.PlayAnimationClipQueued(clipRopeIdle, QueueMode.CompleteOthers);
		}
		else 
		{
			// Entering from a swing: snap x to 0 and z to 0.6 behind the rope along facing, then
			// measure the hold depth from the anchor.
			fromRopeSwing = true;
			playerLocomotion.transform.position = new Vector3(0,playerLocomotion.transform.position.y,ropeObject.transform.position.z+playerLocomotion.transform.forward.z*-0.6f);
			ropeHoldPosition = ropeObject.transform.position.y - playerLocomotion.transform.position.y;
		}
		ropeTop = 0.0f;


		// A speed of 1 / 0.1 = 10 per second over 0.1 s applies inTranslation once in total.
		inTranslationTime = 0.1f;
		inTranslationSpeed = 1.0f / inTranslationTime;

		// Exit re-enables both colliders.
		ropeCollider.enabled = false;
		playerLocomotion.EnableCollision(false);
		playerLocomotion.SetMoveDir(Vector3.zero);
		return false;
	}

	public override void Update()
	{
		if (climbDistance != 1.0f)
			climbDistance = 1.0f;
		switch (state)
		{
		case States.In:
			if (inTranslationTime >= 0 && !fromRopeSwing)
			{
				playerLocomotion.transform.Translate(inTranslation * inTranslationSpeed * Time.deltaTime);
				inTranslationTime -= Time.deltaTime;
			}
			if (!playerLocomotion.IsAnimationPlaying(clipRopeIn))
				state = States.Idle;
			break;
		case States.Idle:
			slideTimer -= Time.deltaTime;
			// After a climb step the player hangs for 0.5 s before sliding back; e.g. with
			// ropeBottom 5 they slide down until hanging 8.5 below the anchor.
			if (slideTimer < 0.0f && ropeHoldPosition < (ropeBottom+3.5f))
				state = States.SlideDown;
			break;
		case States.Climb:
			Vector3 translation = new Vector3(0.0f, climbSpeed, 0.0f);
			playerLocomotion.transform.Translate(translation * Time.deltaTime);
			ropeHoldPosition -= translation.y * Time.deltaTime;
			if (!playerLocomotion.IsAnimationPlaying(clipRopeClimb))
			{
				slideTimer = 0.5f;
				state = States.Idle;
			}
			break;
		case States.SlideDown:
			Vector3 translation1 = new Vector3(0.0f, -climbSpeed, 0.0f);
			playerLocomotion.transform.Translate(translation1 * Time.deltaTime);
			ropeHoldPosition += -translation1.y * Time.deltaTime;
			if ( ropeHoldPosition > (ropeBottom+3.5f))
			{
				state = States.Idle;
				playerLocomotion.SetMoveDir(Vector3.zero);
			}
			break;
		case States.Rotate:
			// 360 degrees per second for the 0.5 s timer is a half turn around the rope.
			playerLocomotion.transform.RotateAround(ropeObject.transform.position, Vector3.up, 360 * Time.deltaTime);
			rotateTimer -= Time.deltaTime;
			if (rotateTimer <= 0)
			{
				//clip z values to -1 or 1
				if (playerLocomotion.transform.forward.z < 0)
				{
					playerLocomotion.transform.rotation = Quaternion.Euler(0, 180, 0);
				}
				else 
				{
					playerLocomotion.transform.rotation = Quaternion.Euler(0, 0, 0);
				}
				state = States.Idle;
			}
			break;
		}
		// Input is read only while idle or sliding down, so climbs and turns finish before the
		// next swipe.
		if (state == States.Idle || state == States.SlideDown)
		{
			if (!playerLocomotion.IsAnimationPlaying(clipRopeIdle))
				playerLocomotion.PlayAnimationClip(clipRopeIdle);
			if (touchInput.swipeCurrent == TouchInput.Swipes.Up || touchInput.swipeCurrent == TouchInput.Swipes.Tap)
			{
				// With ropeTop at 0, climbing stops once the player hangs less than 4.4 below the
				// anchor.
				if (ropeHoldPosition > (ropeTop + 4.4f))
				{
					
					playerLocomotion.PlayAnimationClip(clipRopeClimb);
					playerLocomotion.PlayAnimationClipQueued(clipRopeIdle, QueueMode.CompleteOthers);
					if (ropeHoldPosition < climbDistance)
						climbDistance = ropeHoldPosition;
					
					state = States.Climb;
				}
				// No more climbing left
				else if (autoLedgeGrab)
				{
					// Hands the rope collider to the ledge-grab state when the top is reached.
					playerLocomotion.StoreCollider(ropeObject.collider);
					playerLocomotion.RequestState(LocomotionStates.LedgeGrab, false);
				}

				touchInput.Clear();
			}
			if (touchInput.swipeCurrent == TouchInput.Swipes.Down)
			{
				// A push of 0.4 along the facing z carries the player off the rope as they fall.
				Vector3 test = new Vector3(0,0,playerLocomotion.transform.forward.z*0.4f);
				playerLocomotion.SetMoveDir(test);
				playerLocomotion.RequestState(LocomotionStates.Fall, false);
			}
			else if (touchInput.swipeCurrent == TouchInput.Swipes.Left || touchInput.swipeCurrent == TouchInput.Swipes.Right)
			{
				// Swiping toward the player's back turns them around; any other side swipe
				// switches to a swing if the rope has swing data.
				if(playerLocomotion.transform.forward.z < 0 && touchInput.swipeCurrent == TouchInput.Swipes.Right)
				{
					rotateTimer = 0.5f;
					state = States.Rotate;
				}
				else if(playerLocomotion.transform.forward.z > 0 && touchInput.swipeCurrent == TouchInput.Swipes.Left)
				{
					rotateTimer = 0.5f;
					state = States.Rotate;
				}

				if (canRopeSwing && state != States.Rotate)
				{
					toRopeSwing = true;
					playerLocomotion.RequestState(LocomotionStates.RopeSwing, false);
				}
				touchInput.Clear();
			}
		}
		
	}

	public override bool Exit()
	{
		// When moving to a swing the player stays parented to the rope.
		if (!toRopeSwing)
			playerLocomotion.transform.parent = null;
		ropeCollider.enabled = true;
		playerLocomotion.EnableCollision(true);
		playerLocomotion.DeactiveStrength();
		

		return false;
	}

	public float GetPlayerRopePos()
	{
		return ropeHoldPosition;
	}

	public override void OnDrawGizmos()
	{
		Vector3 hitPoint = playerLocomotion.GetControllerHit().point;
		Vector3 up = hitPoint + new Vector3(0, -3.0f, -0.6f);
		Gizmos.color = new Color(0, 1, 0);
		Gizmos.DrawSphere(up, 0.2f);
		// Yellow sphere marks the hold point, ropeHoldPosition down the rope's axis from its
		// pivot; green marks roughly where Enter aims the player.
		up = ropeObject.transform.position + ropeObject.transform.up * -ropeHoldPosition;
		Gizmos.color = new Color(1, 1, 0);
		Gizmos.DrawSphere(up, 0.2f);
	}
}
