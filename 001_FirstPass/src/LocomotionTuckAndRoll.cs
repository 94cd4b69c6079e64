/*
 * Runs the tuck-and-roll move of the player's locomotion state machine. Enter shrinks the
 * CharacterController to a 0.5-high capsule, plays the roll clip and sets a downward move
 * direction that keeps the current z speed. Update watches the clip's progress, ground contact and
 * crouch areas to restore the capsule and request Fall or Run. Collided hands off to Surf,
 * BalanceLog or Idle depending on what is hit. Exit restores the capsule size and reports the move
 * to the achievement manager.
 */
using UnityEngine;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class LocomotionTuckAndRoll : LocomotionBase
{
	/// <summary>
	/// TuckAndRoll while the clip plays; StandUp once any exit has been requested, which blocks the
	/// clip-end Run request in Update.
	/// </summary>
	private enum States
	{
		TuckAndRoll,
		StandUp
	}
	
	private AnimationClip clipTuckAndRoll;
	
	/// <summary>
	/// Capsule size saved in Enter and written back in Update at 85% of the clip and again in Exit.
	/// </summary>
	private float initHeight;
	private Vector3 initCenter = Vector3.zero;
	
	private CharacterController controller;
	/// <summary>
	/// Player y at Enter; while airborne, Update treats a drop of more than 0.1 below it as
	/// falling.
	/// </summary>
	private float initY;
	
	private CapsuleCollider collider;
	
	private States state;
	
	public LocomotionTuckAndRoll(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
	{
		this.clipTuckAndRoll = (AnimationClip)Resources.Load("Animations/Old/NW_tuck_n_roll_001", typeof(AnimationClip));
		playerLocomotion.AddAnimationClip(this.clipTuckAndRoll);
	}
	
	/// <summary>
	/// Allows moving on to Idle, Fall, Run, Surf or BalanceLog; returns null for any other
	/// requested state.
	/// </summary>
	public override LocomotionBase DoMove(LocomotionStates newMove)
	{
		if (newMove == LocomotionStates.Idle)
			return base.playerLocomotion.GetLocomotionState(LocomotionStates.Idle);
		
		if (newMove == LocomotionStates.Fall)
			return base.playerLocomotion.GetLocomotionState(LocomotionStates.Fall);
		if (newMove == LocomotionStates.Run)
			return base.playerLocomotion.GetLocomotionState(LocomotionStates.Run);
		if (newMove == LocomotionStates.Surf)
			return base.playerLocomotion.GetLocomotionState(LocomotionStates.Surf);
		if (newMove == LocomotionStates.BalanceLog)
			return base.playerLocomotion.GetLocomotionState(LocomotionStates.BalanceLog);
		
		return null;
	}
	
	public void CreateNewCollider()
	{
		collider = new CapsuleCollider();
	}
	
	AnimationEvent tuckAndRollEvent;
	
	public override bool Enter()
	{
		// The event is built and added to the clip only on the first Enter, so repeated rolls do
		// not stack events; time 0 fires it at the clip's start, and RequireReceiver makes Unity
		// report an error if nothing handles TuckAndRollEvent.
		if (tuckAndRollEvent == null)
		{
			tuckAndRollEvent = new AnimationEvent();
			tuckAndRollEvent.functionName = "TuckAndRollEvent";
			tuckAndRollEvent.messageOptions = SendMessageOptions.RequireReceiver;
			tuckAndRollEvent.time = 0;
			base.playerLocomotion.AnimationComponent[this.clipTuckAndRoll.name].clip.AddEvent(tuckAndRollEvent);
		}
		
		state = States.TuckAndRoll;
		
		if (this.controller == null)
		{
			this.controller = playerLocomotion.gameObject.GetComponent<CharacterController>();
		}
		
		initY = playerLocomotion.transform.position.y;
		
		// Shrinks the capsule for the roll: with height 0.5 and center y 0.25, its bottom sits at
		// local y 0 (0.25 minus half of 0.5).
		initHeight = controller.height;
		initCenter = controller.center;
		controller.height = 0.5f;
		controller.center = new Vector3(controller.center.x, 0.25f, controller.center.z);
		
		base.playerLocomotion.PlayAnimationClip(this.clipTuckAndRoll);
		base.playerLocomotion.SetMoveDir(new Vector3(0.0f, -1f, playerLocomotion.GetVelocity().z));
		base.touchInput.Clear();
		
		Ray ray = new Ray(playerLocomotion.transform.position, Vector3.down);
		RaycastHit hit = new RaycastHit();
		// Probes 1 unit forward from 0.2 above the player's position; if anything is that close,
		// motion is zeroed so the roll starts in place.
		if (Physics.Raycast(playerLocomotion.transform.position + new Vector3(0,0.2f,0), Vector3.forward, out hit, 1.0f))
		{
			playerLocomotion.SetMoveDir(new Vector3(0, 0, 0));
		}
		return false;
	}
	
	public override void Update()
	{
		// Example: start y 2.0 and current y 1.85 gives 2.0 > 1.95, so Fall is requested.
		if (!base.playerLocomotion.OnGround() && playerLocomotion.InCrouchArea() == false)
		{
			if (initY > playerLocomotion.transform.position.y + 0.1f)
			{
				state = States.StandUp;
				
				base.playerLocomotion.SetMoveDir(new Vector3(0.0f, -Globals.gravity * 0.3f, base.playerLocomotion.GetVelocity().z));
				base.playerLocomotion.RequestState(LocomotionStates.Fall, false);
			}
		}
		
		// Regrows the capsule near the end of the clip, but not inside a crouch area, where the
		// low capsule is kept.
		if (playerLocomotion.InCrouchArea() == false && playerLocomotion.AnimationComponent[this.clipTuckAndRoll.name].normalizedTime >= 0.85f)
		{
			controller.height = initHeight;
			controller.center = initCenter;
		}
		
		// Run is requested once, when the clip has finished and the player is either out of a
		// crouch area or already back at full height within 0.01.
		if (state == States.TuckAndRoll
			&& playerLocomotion.AnimationComponent[this.clipTuckAndRoll.name].normalizedTime >= 1.0f
			&& (playerLocomotion.InCrouchArea() == false || controller.height >= initHeight - 0.01f))
		{
			state = States.StandUp;
			
			base.playerLocomotion.SetMoveDir(new Vector3(0.0f, -Globals.gravity * 0.3f, base.playerLocomotion.GetVelocity().z));
			base.playerLocomotion.RequestState(LocomotionStates.Run, false);
		}
	}
	
	public override bool Exit()
	{
		// Run is told to keep its speed so the roll's momentum carries on.
		LocomotionRun run = (LocomotionRun)playerLocomotion.GetLocomotionState(LocomotionStates.Run);
		
		run.KeepSpeed(true);
		
		controller.height = initHeight;
		controller.center = initCenter;
		
		// Counts one tuck-and-roll toward achievements on every exit, whatever state follows.
		AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.TuckNRoll, 1);
		return false;
	}
	
	public override void Collided(ControllerColliderHit hit)
	{
		// With a collider already stored on playerLocomotion, Surf is requested with argument 5
		// and this collider is then stored; otherwise Run is requested with argument 10.
		if (hit.gameObject.tag == "GameplaySurf")
		{
			state = States.StandUp;
			
			if (playerLocomotion.GetCollider() != null)
			{
				playerLocomotion.RequestState(LocomotionStates.Surf, false, 5);
				playerLocomotion.StoreCollider(hit.collider);
			}
			else
				playerLocomotion.RequestState(LocomotionStates.Run, false, 10);
		}
		else if (hit.collider.gameObject.tag == "GameplayBalanceLog")
		{
			// A balance log is only taken while its completion is under 0.5; reaching it at or
			// below the log's y marks the balance state as entered from the side.
			if (hit.gameObject.GetComponent<GameDataBalanceLog>().GetLogCompletion() < 0.5f)
			{
				if (playerLocomotion.transform.position.y <= hit.collider.gameObject.transform.position.y)
				{
					LocomotionBalanceLog balanceLog = (LocomotionBalanceLog)playerLocomotion.GetLocomotionState(LocomotionStates.BalanceLog);
					
					balanceLog.SetFromSide(true);
				}
				
				IxnonexDebug.Log("Hit GameplayBalanceLog! " + hit.collider.gameObject.name);
				playerLocomotion.RequestState(LocomotionStates.BalanceLog, false);
				playerLocomotion.StoreControllerHit(hit);
			}
		}
		else if (Mathf.Abs(hit.normal.z) >= 0.707f)
		{
			// Reached when the contact normal's z part is at least 0.707, a surface within about
			// 45 degrees of facing along z; outside a crouch area this counts as a wall hit and
			// sends the player to Idle.
			if (!playerLocomotion.InCrouchArea())
			{
				state = States.StandUp;
				
				LocomotionIdle locomotionIdle = (LocomotionIdle)playerLocomotion.GetLocomotionState(LocomotionStates.Idle);
				locomotionIdle.SetWallHit(true);
				playerLocomotion.RequestState(LocomotionStates.Idle, false);
			}
		}
	}
}
