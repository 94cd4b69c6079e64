/*
 * Acts as the locomotion state for the short landing hop after a jump. Enter takes a run or jog
 * speed from the Run state, sets a move direction along z if the player faces the way they were
 * travelling, and cross-fades the landing clip. Otherwise it asks for Idle. Update lets a tap
 * switch to Idle or an up swipe start a jump. Once the landing clip stops, it requests Run.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class LocomotionLandRun : LocomotionBase
{
	AnimationClip clipLand;

	float landRunSpeed = 6.0f;
	Vector3 initialVelocity = Vector3.zero;


	public LocomotionLandRun( PlayerLocomotion playerLocomotion, TouchInput touchInput ) : base( playerLocomotion, touchInput )
	{

		// The clip is loaded once per instance and added to the player's animation set before any
		// Enter cross-fades it.
		clipLand = (AnimationClip) Resources.Load( "Animations/Old/NW_land_hop_001", typeof( AnimationClip ) );
		playerLocomotion.AddAnimationClip( clipLand );

		
	}

	/// <summary>
	/// Only Run, Jump, Idle and WallClimb map to a state. Any other request returns null.
	/// </summary>
	public override LocomotionBase DoMove( LocomotionStates newMove )
	{
		switch( newMove )
		{
		case LocomotionStates.Run:
			return playerLocomotion.GetLocomotionState( LocomotionStates.Run );
		case LocomotionStates.Jump:
			return playerLocomotion.GetLocomotionState( LocomotionStates.Jump );
		case LocomotionStates.Idle:
			return playerLocomotion.GetLocomotionState( LocomotionStates.Idle );
		case LocomotionStates.WallClimb:
			return playerLocomotion.GetLocomotionState( LocomotionBase.LocomotionStates.WallClimb );

		}

		return null;
	}

	public override bool Enter()
	{
		

		LocomotionRun newRun = ( LocomotionRun )playerLocomotion.GetLocomotionState( LocomotionBase.LocomotionStates.Run );
		initialVelocity = playerLocomotion.GetVelocity();
		float speedRun = newRun.GetSpeedRun();

		// Slower landings get the run speed and faster ones the jog speed. With speedRun 6: z = 5
		// gives 5 - 6 = -1 < 0.1, so run speed. z = 7 gives 1, so jog speed.
		if( Mathf.Abs(initialVelocity.z) - speedRun < 0.1f)
		{
			landRunSpeed = newRun.GetSpeedRun();
		}
		else
		{
			landRunSpeed = newRun.GetSpeedJog();
		}

		Vector3 runVel = Vector3.zero;
		// A z of 0.05 or less, including zero, takes the backward branch.
		if( initialVelocity.z > 0.05f )
		{
			//force player to run forwards in they are facing forwards
			if( playerLocomotion.transform.forward.z > 0.0f )
			{
				// The y component pushes the character down by the gravity amount while it moves
				// along z.
				runVel = new Vector3( 0, -Globals.gravity, landRunSpeed );

			}
			else
			{
				// runVel stays zero here, so the player is stopped, but the landing clip below
				// still plays.
				playerLocomotion.RequestState( LocomotionStates.Idle );
			}
			
		}
		else
		{
			//force player to run backwards ig they are facing back
			if( playerLocomotion.transform.forward.z < 0.0f )
			{
				runVel = new Vector3( 0, -Globals.gravity, -landRunSpeed );
			}
			else
			{
				playerLocomotion.RequestState( LocomotionStates.Idle );
			}
		}

		playerLocomotion.SetMoveDir( runVel );
		playerLocomotion.CrossFadeAnimationClip( clipLand, 0.2f );

		return false;
	}

	public override void Update()
	{
		switch( touchInput.swipeCurrent )
		{
		case TouchInput.Swipes.Tap:
			playerLocomotion.RequestState( LocomotionStates.Idle );
			break;

		case TouchInput.Swipes.Left:
			break;

		case TouchInput.Swipes.Up:
			IxnonexDebug.Log( "Jump!!!" );
			playerLocomotion.RequestState( LocomotionStates.Jump );
			break;
		}

		// This is checked after the swipe handling, so a finished clip also requests Run in the
		// same frame as a tap or up swipe.
		if( !playerLocomotion.IsAnimationPlaying( clipLand ) )
		{
			playerLocomotion.RequestState( LocomotionStates.Run );
		}
	}

	public override bool Exit()
	{
		return false;
	}
}
