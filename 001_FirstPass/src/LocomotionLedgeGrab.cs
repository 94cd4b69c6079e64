/*
 * Handles grabbing, hanging on and climbing over a ledge. Enter reads the ledge from the player's
 * ledge collider. It marks the grab as bad when the top of the character controller is already at
 * or above the ledge and loads per-ledge settings. It then computes a hang point below the ledge
 * and the offset up to the top. Finally it starts a roll-over, an entry clip or the climb itself.
 * Update runs an inner state machine that moves the transform directly over timed intervals while
 * clips play, then requests Run or Fall. SkipInAnim and DoRollOver only matter if set before
 * Enter, and Exit clears both.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class LocomotionLedgeGrab : LocomotionBase
{
	AnimationClip clipLedgeIn;
	AnimationClip clipLedgeIdle;
	AnimationClip clipLedgeClimb;
	AnimationClip clipLedgeRollOver;

	AnimationClip clipUseIn;

	AnimationClip clipLedgeKneeIn;
	AnimationClip clipLedgeKneeClimb;

	GameObject ledgeObject;

	/// <summary>
	/// In and out moves each keep a total offset, a remaining time and a speed of 1/time. Over that
	/// time, offset * speed * deltaTime adds up to about the whole offset.
	/// </summary>
	Vector3 targetPosition;
	Vector3 inTranslation;
	float inTranslationTime;
	float inTranslationSpeed;

	Vector3 outTranslation;
	float outTranslationTime;
	float outTranslationSpeed;

	bool autoPullUp = false;
	bool skipInAnim = false;
	bool allowLedgeRelease = false;
	bool badLedgeGrab = false;

	/// <summary>
	/// Release is a holding state once Run or Fall has been requested, so the finishing code does
	/// not run again.
	/// </summary>
	enum States
	{
		In,
		Idle,
		Climb,
		BadLedgeGrab,
		LedgeRollOver,
		Release,
	}
	States state;

	/// <summary>
	/// Each event is built once per instance, on the first Enter.
	/// </summary>
	AnimationEvent badLedgeEvent;
	AnimationEvent climbUpEvent;
	AnimationEvent climbInEvent;

	bool allowRollOver = false;
	bool doRollOver = false;

	/// <summary>
	/// These offsets are relative to the ledge's position. Enter overwrites the sign of
	/// ledgeOffsetZ each time from the ledge's facing.
	/// </summary>
	float ledgeClimbMult = 1.0f;
	float ledgeOffsetY = -3.2f;
	float ledgeOffsetZ = 0.62f;

	public LocomotionLedgeGrab( PlayerLocomotion playerLocomotion, TouchInput touchInput ) : base( playerLocomotion, touchInput )
	{
		clipLedgeIn = (AnimationClip) Resources.Load( "Animations/Old/NW_ledge_in_001", typeof( AnimationClip ) );
		clipLedgeIdle = (AnimationClip) Resources.Load( "Animations/Old/NW_ledge_idle_001", typeof( AnimationClip ) );
		clipLedgeClimb = (AnimationClip) Resources.Load( "Animations/Old/NW_ledge_out_001", typeof( AnimationClip ) );

		clipLedgeKneeIn = (AnimationClip) Resources.Load( "Animations/Old/NW_ledge_fail_in_001", typeof( AnimationClip ) );
		clipLedgeKneeClimb = (AnimationClip) Resources.Load( "Animations/Old/NW_ledge_fail_out_001", typeof( AnimationClip ) );

		clipLedgeRollOver = (AnimationClip) Resources.Load( "Animations/Old/NW_ledge_roll_001", typeof( AnimationClip ) );

		playerLocomotion.AddAnimationClip( clipLedgeIn );
		playerLocomotion.AddAnimationClip( clipLedgeIdle );
		playerLocomotion.AddAnimationClip( clipLedgeClimb );
		playerLocomotion.AddAnimationClip( clipLedgeKneeIn );
		playerLocomotion.AddAnimationClip( clipLedgeKneeClimb );
		playerLocomotion.AddAnimationClip( clipLedgeRollOver );

	}

	/// <summary>
	/// Only Fall and Run are reachable from a ledge. Any other request returns null.
	/// </summary>
	public override LocomotionBase DoMove(LocomotionStates newMove)
	{
		switch( newMove )
		{
		case LocomotionStates.Fall:
			return playerLocomotion.GetLocomotionState( LocomotionStates.Fall );

		case  LocomotionStates.Run:
			return playerLocomotion.GetLocomotionState( LocomotionStates.Run );
		}

		return null;
	}

	public override bool Enter()
	{
		// The null check adds each event to its clip only once. Without it, every Enter would add
		// another copy. With DontRequireReceiver, a missing handler raises no error, and time 0
		// fires the event at clip start.
		if( badLedgeEvent == null )
		{
			badLedgeEvent = new AnimationEvent();
			badLedgeEvent.functionName = "BadLedgeEvent";
			badLedgeEvent.messageOptions = SendMessageOptions.DontRequireReceiver;
			badLedgeEvent.time = 0f;
			playerLocomotion.AnimationComponent[ clipLedgeKneeIn.name ].clip.AddEvent( badLedgeEvent );
		}

		if( climbInEvent == null )
		{
			climbInEvent = new AnimationEvent();
			climbInEvent.functionName = "ClimbInEvent";
			climbInEvent.messageOptions = SendMessageOptions.DontRequireReceiver;
			climbInEvent.time = 0f;
			playerLocomotion.AnimationComponent[ clipLedgeIn.name ].clip.AddEvent( climbInEvent );
		}
	
		if( climbUpEvent == null )
		{
			climbUpEvent = new AnimationEvent();
			climbUpEvent.functionName = "ClimbUpEvent";
			climbUpEvent.messageOptions = SendMessageOptions.DontRequireReceiver;
			climbUpEvent.time = 0f;
			playerLocomotion.AnimationComponent[ clipLedgeClimb.name ].clip.AddEvent( climbUpEvent );
		}

		// Clears any pending swipe so it is not read as a climb or release command in Update.
		touchInput.Clear();

		badLedgeGrab = false;
		ledgeObject = playerLocomotion.GetColliderLedge().gameObject;
			
		// This approximates the top of the controller. Example: position y 10 and center.y 0.9
		// give 11.8. A ledge at y 11.5 makes it a bad grab, which uses the knee clips.
		float playerHeight = playerLocomotion.transform.position.y + playerLocomotion.GetCharacterController().center.y * 2.0f;
		if( playerHeight >= ledgeObject.transform.position.y )
		{
			badLedgeGrab = true;
		}


		if( ledgeObject != null )
		{
			GameDataLedgeGrab ledgeData =  ledgeObject.GetComponent< GameDataLedgeGrab >();
			if( ledgeData != null )
			{
				autoPullUp = ledgeData.autoPullUp;
				ledgeClimbMult = ledgeData.ledgeClimbMult;
				allowLedgeRelease = ledgeData.allowLetGo;
			}
		}

		// Abs keeps the 0.62 size stable across repeated entries. If the ledge faces +z, the
		// result is -0.62, so the hang point is on the side opposite the ledge's forward. The top
		// point uses +0.62.
		ledgeOffsetZ = -Mathf.Abs( ledgeOffsetZ ) * ledgeObject.transform.forward.z;
		playerLocomotion.AnimationComponent[clipLedgeClimb.name].speed = ledgeClimbMult;

		targetPosition = Vector3.zero;
		if( !badLedgeGrab )
		{
			// A good grab hangs 3.2 below the ledge. A bad grab targets the ledge position itself
			// and times the out move to the knee climb clip.
			targetPosition = ledgeObject.transform.position + new Vector3( 0, ledgeOffsetY, ledgeOffsetZ );
			outTranslationTime = clipLedgeClimb.length;
		}
		else
		{
			targetPosition = ledgeObject.transform.position;
			outTranslationTime = clipLedgeKneeClimb.length;
		}

		inTranslation = targetPosition - playerLocomotion.transform.position;

		// The entry snap lasts 0.1 s, so the speed is 10 and each frame moves inTranslation * 10 *
		// deltaTime.
		inTranslationTime = 0.1f;
		inTranslationSpeed = 1.0f / inTranslationTime;


		// This is the offset from the hang point to the top point. For a ledge facing +z: (0,
		// 0.05, 0.62) - (0, -3.2, -0.62) = (0, 3.25, 1.24).
		outTranslation = ledgeObject.transform.position + new Vector3( 0, 0.05f, -ledgeOffsetZ ) - targetPosition;
		outTranslationSpeed = (1.0f / outTranslationTime) * ledgeClimbMult;

		clipUseIn = clipLedgeIn;

		// Roll-over replaces the climb offset with a fixed hop of 1.5 up and 4 along the player's
		// facing, timed to the roll clip.
		if( DoRollOver )
		{
			state = States.LedgeRollOver;

			outTranslation = new Vector3( 0, 1.5f, 4.0f * playerLocomotion.transform.forward.z );

			outTranslationTime = clipLedgeRollOver.length;
			outTranslationSpeed = (1.0f / outTranslationTime) * ledgeClimbMult;


			playerLocomotion.PlayAnimationClip( clipLedgeRollOver );
		}
		else if( !skipInAnim )
		{
			state = States.In;

			if( badLedgeGrab )
			{
				clipUseIn = clipLedgeKneeIn;
			}
			playerLocomotion.PlayAnimationClip( clipUseIn );
		}
		else
		{
			// Skipping the entry goes straight to Climb without the snap to targetPosition. The
			// end of Climb still places the player on the top point.
			playerLocomotion.EnableCollision( false );
			state = States.Climb;
			playerLocomotion.PlayAnimationClip(clipLedgeClimb);
		}
	
		// Motion stops, because Update moves the transform directly while on the ledge.
		playerLocomotion.SetMoveDir( Vector3.zero );

		return false;
	}

	public override void Update()
	{
		switch( state )
		{
		case States.In:

			// First the snap runs for its time. Then the state waits for the entry clip to end and
			// sets the exact target to remove drift left by the per-frame steps.
			if( inTranslationTime >= 0.0f  )
			{
				playerLocomotion.transform.Translate( inTranslation * inTranslationSpeed * Time.deltaTime );
				inTranslationTime -= Time.deltaTime;
			}
			else if( !playerLocomotion.IsAnimationPlaying( clipUseIn ) )
			{
				playerLocomotion.transform.position = targetPosition;

				if( badLedgeGrab )
				{
					state = States.BadLedgeGrab;

					playerLocomotion.PlayAnimationClip( clipLedgeKneeClimb );
				}
				else if( !autoPullUp )
				{
					state = States.Idle;
					playerLocomotion.PlayAnimationClip( clipLedgeIdle );
				}
				else
				{
					// Collision stays off until Exit re-enables it.
					playerLocomotion.EnableCollision( false );
					state = States.Climb;
					playerLocomotion.PlayAnimationClip(clipLedgeClimb);
				}
			}

			break;

		case States.Climb:
		
			// The translation runs on its own timer. The state changes only when the climb clip
			// stops.
			if( outTranslationTime >= 0.0f  )
			{
				playerLocomotion.transform.Translate( outTranslation * outTranslationSpeed * Time.deltaTime );
				outTranslationTime -= Time.deltaTime;
			}

			// The player is put on the top point with downward movement. Switching to Release
			// keeps these lines from running again while the Run request is pending.
			if( !playerLocomotion.IsAnimationPlaying( clipLedgeClimb ) )
			{
                playerLocomotion.transform.position = ledgeObject.transform.position + new Vector3(0, 0.05f, -ledgeOffsetZ);
                playerLocomotion.SetMoveDir( new Vector3( 0, -Globals.gravity, 0 ) );
                playerLocomotion.RequestState(LocomotionStates.Run, true);

                state = States.Release;
			}
			break;

		// This mirrors Climb, using the knee climb clip for bad grabs.
		case States.BadLedgeGrab:

			if( outTranslationTime >= 0.0f  )
			{
				playerLocomotion.transform.Translate( outTranslation * outTranslationSpeed * Time.deltaTime );
				outTranslationTime -= Time.deltaTime;
			}

			if( !playerLocomotion.IsAnimationPlaying( clipLedgeKneeClimb ) )
			{
				playerLocomotion.transform.position = ledgeObject.transform.position + new Vector3(0, 0.05f, -ledgeOffsetZ);
				playerLocomotion.SetMoveDir( new Vector3( 0, -Globals.gravity, 0 ) );

                playerLocomotion.RequestState(LocomotionStates.Run, true);

				state = States.Release;
			}

			break;

		// Nothing happens here, because Idle input is handled after the switch.
		case States.Idle:
			break;

		case States.LedgeRollOver:
			if( outTranslationTime >= 0.0f  )
			{
				// Unlike the other moves, the roll-over offset is applied in world space.
				playerLocomotion.transform.Translate( outTranslation * outTranslationSpeed * Time.deltaTime, Space.World );
				outTranslationTime -= Time.deltaTime;
			}
			else
			{
				// State stays LedgeRollOver, so this move and the Fall request repeat each frame
				// until the state machine leaves.
				Vector3 moveDir = new Vector3( 0, -Globals.gravity * 0.5f, playerLocomotion.transform.forward.z * 10.0f );
				playerLocomotion.SetMoveDir( moveDir );
                playerLocomotion.RequestState(LocomotionStates.Fall, false);
			
			}
			break;

		}

		if( state == States.Idle )
		{
			// A swipe toward the ledge's facing climbs: Right if forward.z > 0, Left if < 0. Up or
			// Tap climbs either way.
			if( (touchInput.swipeCurrent == TouchInput.Swipes.Right && ledgeObject.transform.forward.z > 0.0f) ||
				(touchInput.swipeCurrent == TouchInput.Swipes.Left && ledgeObject.transform.forward.z < 0.0f) ||
				(touchInput.swipeCurrent == TouchInput.Swipes.Up || touchInput.swipeCurrent == TouchInput.Swipes.Tap) )
			{

				playerLocomotion.PlayAnimationClip( clipLedgeClimb );
				state = States.Climb;
			}
			else if( touchInput.swipeCurrent == TouchInput.Swipes.Down )
			{
				// Down lets go only if the ledge data allows it. Otherwise the swipe is cleared
				// and ignored.
				if( allowLedgeRelease )
				{
					playerLocomotion.RequestState(LocomotionStates.Fall, false);
					state = States.Release;
				}
				else
				{
					touchInput.Clear();
				}
			}
		}
	}

	/// <summary>
	/// Must be called before Enter. Exit sets it back to false.
	/// </summary>
	public void SkipInAnim( bool skip )
	{
		skipInAnim = skip;
	}

	/// <summary>
	/// Clears the per-entry flags and turns collision back on after the climb paths disabled it.
	/// </summary>
	public override bool Exit()
	{
		playerLocomotion.ResetLedgeCollider();

		DoRollOver = false;
		skipInAnim = false;
		playerLocomotion.EnableCollision( true );
        touchInput.Clear();

		playerLocomotion.DeactiveStrength();

		return false;
	}

	/// <summary>
	/// Draws the hang point in bright green, the top point in darker green, and a cyan line for the
	/// entry offset. It needs ledgeObject, which Enter sets.
	/// </summary>
	public override void OnDrawGizmos()
	{
		Vector3 targetPosition = ledgeObject.transform.position + new Vector3( 0, ledgeOffsetY, ledgeOffsetZ );
		Gizmos.color = new Color( 0f, 1f, 0f );
		Gizmos.DrawSphere( targetPosition, 0.2f );

		targetPosition = ledgeObject.transform.position + new Vector3( 0, 0.05f, -ledgeOffsetZ );
		Gizmos.color = new Color( 0f, 0.5f, 0f );
		Gizmos.DrawSphere( targetPosition, 0.2f );

		Gizmos.color = new Color( 0f, 1f, 1f );
		Gizmos.DrawLine( playerLocomotion.transform.position, playerLocomotion.transform.position + inTranslation );
	}

	/// <summary>
	/// Read in Enter to choose the roll-over path. Exit resets it.
	/// </summary>
	public bool DoRollOver
	{
		get{ return doRollOver; }
		set{ doRollOver = value; }
	}
}
