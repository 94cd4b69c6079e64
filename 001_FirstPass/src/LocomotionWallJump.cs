/*
 * Runs a wall plant and jump as one locomotion state. Enter stops the player on the touched wall,
 * and Update steps the In, Idle, Out and Jump sub-states. The wall's GameDataWallJump supplies the
 * hold time before sliding and the jump speed. A swipe away from the wall or up plays a scripted
 * lift, then a jump slowed by gravity that hands off to Fall. DoMove decides which states may take
 * over.
 */
using UnityEngine;

public class LocomotionWallJump : LocomotionBase 
{
	/// <summary>
	/// Each clip array has two slots indexed by WallDirections, and the constructor fills both
	/// sides.
	/// </summary>
	private	AnimationClip[]	clipWallJump = new AnimationClip[2];
	private	AnimationClip[]	clipWallOut	= new AnimationClip[2];
	private	AnimationClip[]	clipWallIn = new AnimationClip[2];
	private	AnimationClip[]	clipWallLoop = new AnimationClip[2];
	private	AnimationClip[]	clipWallSlide = new AnimationClip[2];
			
	/// <summary>
	/// Update has no case for Release, so after it is set the sub-state does nothing until another
	/// state takes over.
	/// </summary>
	enum States	{ In, Idle, Out, Jump, Release};
	enum WallDirections { Left, Right };
		
	private bool			triggerExit			= false;
	private	bool			isSliding		= false;
	private GameObject		objectHit 		= null;	
	
	private float			jumpSpeedMax   	= 8.0f;
	private float			jumpSpeedCurrent= 8.0f;
	
	/// <summary>
	/// Seconds left before the hold turns into a slide; Enter overwrites this default with the
	/// wall's value.
	/// </summary>
	private	float			wallIdelTimer	= 0.5f;	
	
	private	Vector3			outTranslation 				= Vector3.zero;
	private	float			outTranslationTime;
	private	float			outTranslationSpeed;
	private	Vector3			fallDirection				= new Vector3(0, -5f, 0);
	
	States					state;
	WallDirections			wallDirection;
	
	public	LocomotionWallJump(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base (playerLocomotion, touchInput)
	{
		// must grab all animation clips here
		clipWallOut[(int)WallDirections.Left] 		= (AnimationClip)Resources.Load("Animations/Old/NW_wall_jump_out_left_001", typeof(AnimationClip));
		clipWallJump[(int)WallDirections.Left] 		= (AnimationClip)Resources.Load("Animations/Old/NW_wall_jump_jump_right_001", typeof(AnimationClip));
		clipWallIn[(int)WallDirections.Left]		= (AnimationClip)Resources.Load("Animations/Old/NW_wall_jump_in_left_001", typeof(AnimationClip));
		clipWallLoop[(int)WallDirections.Left]		= (AnimationClip)Resources.Load("Animations/Old/NW_wall_jump_loop_left_001", typeof(AnimationClip));
		
		clipWallOut[(int)WallDirections.Right] 		= (AnimationClip)Resources.Load("Animations/Old/NW_wall_jump_out_right_001", typeof(AnimationClip));
		clipWallJump[(int)WallDirections.Right] 	= (AnimationClip)Resources.Load("Animations/Old/NW_wall_jump_jump_left_001", typeof(AnimationClip));
		clipWallIn[(int)WallDirections.Right]		= (AnimationClip)Resources.Load("Animations/Old/NW_wall_jump_in_right_001", typeof(AnimationClip));
		clipWallLoop[(int)WallDirections.Right]		= (AnimationClip)Resources.Load("Animations/Old/NW_wall_jump_loop_right_001", typeof(AnimationClip));
		
		clipWallSlide[(int)WallDirections.Left]		= (AnimationClip)Resources.Load("Animations/Old/NW_wall_slide_loop_left_001", typeof(AnimationClip));
		clipWallSlide[(int)WallDirections.Right]	= (AnimationClip)Resources.Load("Animations/Old/NW_wall_slide_loop_right_001", typeof(AnimationClip));
	
	
		// Registers all ten clips; Update later reads their playback through AnimationComponent by
		// clip name.
		playerLocomotion.AddAnimationClip(clipWallIn[(int)WallDirections.Left]);
		playerLocomotion.AddAnimationClip(clipWallLoop[(int)WallDirections.Left]);
		
		playerLocomotion.AddAnimationClip(clipWallIn[(int)WallDirections.Right]);
		playerLocomotion.AddAnimationClip(clipWallLoop[(int)WallDirections.Right]);
	
		playerLocomotion.AddAnimationClip(clipWallOut[(int)WallDirections.Left]);
		playerLocomotion.AddAnimationClip(clipWallJump[(int)WallDirections.Left]);
	
		playerLocomotion.AddAnimationClip(clipWallOut[(int)WallDirections.Right]);
		playerLocomotion.AddAnimationClip(clipWallJump[(int)WallDirections.Right]);
		
		playerLocomotion.AddAnimationClip(clipWallSlide[(int)WallDirections.Left]);
		playerLocomotion.AddAnimationClip(clipWallSlide[(int)WallDirections.Right]);
	}
	
	public override LocomotionBase DoMove (LocomotionBase.LocomotionStates newMove)
	{
		// Fall is refused during the Jump sub-state so the rise is not cut short; UpdateJump moves
		// to Release before it asks for Fall itself.
		if( newMove == LocomotionBase.LocomotionStates.Fall && state != States.Jump)
		{
			return(playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Fall));
		}
		else if( newMove == LocomotionBase.LocomotionStates.WallJump )
		{
			return(playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.WallJump));
		}
		else if( newMove == LocomotionBase.LocomotionStates.Land )
		{
			return(playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Land));
		}
		else if( newMove == LocomotionBase.LocomotionStates.LedgeGrab )
		{
			return(playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.LedgeGrab));
		}
		else if( newMove == LocomotionBase.LocomotionStates.Ragdoll )
		{
			return(playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Ragdoll));
		}
		else if( newMove == LocomotionBase.LocomotionStates.RopeSwing )
		{
			return(playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeSwing));
		}
		else if( newMove == LocomotionBase.LocomotionStates.RopeSlide )
		{
			return(playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeSlide));
		}
		
		
		// Null for any other request, including Fall while in Jump.
		return(null);
	}
	
	public override bool Enter () 
	{	
		isSliding	= false;
		// The wall is the collider playerLocomotion reports. Its GameDataWallJump is read here and
		// again in DoJump.
		objectHit	= playerLocomotion.GetCollider().gameObject;
		if( objectHit != null )
		{
			GameDataWallJump	wallJumpData	= objectHit.GetComponent<GameDataWallJump>();
			wallIdelTimer	= wallJumpData.wallPlantTime;
		}
		
		playerLocomotion.SetMoveDir(Vector3.zero);
		
		// The sign of the wall's forward z picks the side: positive gives Right, zero or negative
		// gives Left. That side indexes every clip.
		if( objectHit.transform.forward.z > 0) 
			wallDirection = WallDirections.Right;
		else
			wallDirection = WallDirections.Left;
			
		touchInput.Clear();
		state = States.In;
		playerLocomotion.CrossFadeAnimationClip(clipWallIn[(int)wallDirection], 0.1f);	
		playerLocomotion.ActivateStrenght();
		
		triggerExit = false;

		return (false);
	}

	public override void Update () 
	{
		switch( state )
		{
			case( States.In):
				// normalizedTime reaches 1 once the In clip has played through, and the player
				// then moves to the looping hold.
				if( playerLocomotion.AnimationComponent[clipWallIn[(int)wallDirection].name].normalizedTime >= 1.0f )
				{
					playerLocomotion.CrossFadeAnimationClip(clipWallLoop[(int)wallDirection], 0.25f);	
					state = States.Idle;
				}
				break;

			case( States.Idle):
				// A jump fires on a swipe whose x sign matches the wall side (negative on Left,
				// positive on Right), or on any up swipe.
				if( 
				   ( (wallDirection == WallDirections.Left && touchInput.Swipe().x < 0) || (wallDirection == WallDirections.Right && touchInput.Swipe().x > 0) || touchInput.swipeCurrent == TouchInput.Swipes.Up) 
				  )
				{
					playerLocomotion.SetMoveDir(Vector3.zero);
					DoJump();
					state = States.Out;
				}
				else if( wallIdelTimer <= 0.0f )
				{
					// isSliding limits the slide crossfade to the first expired frame, while the
					// downward move is applied again every frame.
					if(isSliding == false)
					{
						isSliding = true;
						playerLocomotion.CrossFadeAnimationClip(clipWallSlide[(int)wallDirection], 0.25f);	
					}
					
					playerLocomotion.SetMoveDir(fallDirection);
				}
				else if( wallIdelTimer > 0.0f )
				{
					wallIdelTimer -= Time.deltaTime;
				}
				
				// This check runs after the jump branch, so if it holds on the same frame, Release
				// replaces Out and Fall is requested.
				if( triggerExit == true || playerLocomotion.OnGround() == true)
				{
					isSliding = false;
					state = States.Release;
					playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Fall, false);	
				}
				break;

			case( States.Out):
				// Since speed is 1/length, the lift adds up to about outTranslation over the clip.
				// A 0.5 s clip moves at 2x per second, giving (0, 0.5, ±1) in total. Translate
				// works on the player's local axes, which DoJump's rotation sets.
				if( outTranslationTime >= 0 )
				{
					playerLocomotion.transform.Translate(outTranslation * outTranslationSpeed * Time.deltaTime);	
					outTranslationTime -= Time.deltaTime;
				}
			
				if( playerLocomotion.AnimationComponent[clipWallOut[(int)wallDirection].name].normalizedTime >= 1.0f )
				{
					playerLocomotion.CrossFadeAnimationClip(clipWallJump[(int)wallDirection], 0.25f);
					state = States.Jump;
					// Called at once so the jump direction is set on the frame of the switch, not
					// one frame later.
					UpdateJump();
				}
				break;
				
			case( States.Jump):
				UpdateJump();
				break;
				
		}
	}

	private void DoJump()
	{
		Vector3	forward 							= objectHit.transform.forward;
		// Turns the player by the wall's z sign: 180 degrees of yaw for negative z, 0 otherwise.
		if(forward.z < 0)
			playerLocomotion.transform.rotation 	= Quaternion.Euler(0, 180.0f, 0);
		else
			playerLocomotion.transform.rotation 	= Quaternion.Euler(0, 0, 0);

		playerLocomotion.PlayAnimationClip(clipWallOut[(int)wallDirection]);
		outTranslation			= new Vector3(0, 0.5f, 1.0f * forward.z ); // mirror z for direction
		outTranslationTime		= clipWallOut[(int)wallDirection].length;
		outTranslationSpeed		= 1.0f / outTranslationTime;
		
		if( objectHit != null )
		{
			GameDataWallJump	wallJumpData	= objectHit.GetComponent<GameDataWallJump>();
			jumpSpeedMax					= wallJumpData.wallJumpSpeed;
		}		

		// Vertical speed starts at three quarters of the wall's jump speed, so 8 gives 6;
		// horizontal speed keeps the full value.
		jumpSpeedCurrent = jumpSpeedMax * 0.75f;
	}
	
	private void UpdateJump()
	{	
		Vector3	forward 							= objectHit.transform.forward;

		// Vertical speed falls by gravity every second, so from 6 it reaches 0 after 6 / gravity
		// seconds. The z part stays at jumpSpeedMax times the wall's forward z.
		jumpSpeedCurrent 	-= Ixnonex.NinjaWarrior.Globals.gravity * Time.deltaTime;
		Vector3 dir	= new Vector3(0, jumpSpeedCurrent, (jumpSpeedMax * forward.z) );
		// Once the rise ends, Release lets DoMove accept Fall; the move direction is still applied
		// on this frame.
		if( dir.y <= 0.0f )
		{
			state = States.Release;
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Fall, false);	
		}
		
		playerLocomotion.SetMoveDir( dir  );
	}
	
	/// <summary>
	/// Sets the flag that Idle checks before dropping into Fall; Enter clears it.
	/// </summary>
	public void TriggerExit()
	{
		triggerExit = true;
	}
	
	public override void Collided (ControllerColliderHit hit)
	{
		// Rope tags hand contact over to the rope states and store the hit on playerLocomotion
		// along with the request.
		if( hit.collider.gameObject.tag == "GameplayRopeSwing" )
		{
			IxnonexDebug.Log("Hit ROPE SWING! " + hit.collider.gameObject.name);
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.RopeSwing, false);
			playerLocomotion.StoreControllerHit(hit);
		}
		else if( hit.collider.gameObject.tag == "GameplayRopeSlide" )
		{
			IxnonexDebug.Log("Hit ROPE SLIDE! " + hit.collider.gameObject.name);
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.RopeSlide, false);	
			playerLocomotion.StoreControllerHit(hit);
		}
	}
	
	public override bool Exit ()
	{
		touchInput.Clear();
		// Reverses the strength call made in Enter. One WallJump achievement action is reported on
		// every exit, whether or not a jump happened.
		playerLocomotion.DeactiveStrength();
		AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.WallJump, 1);
		return (false);
	}
}
