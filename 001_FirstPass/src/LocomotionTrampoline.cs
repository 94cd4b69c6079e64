/*
 * The trampoline bounce state. Enter reads the hit stored by PlayerLocomotion, takes target points
 * and flight times from its GameDataTrampoline, and picks the high or low target. The high target
 * is chosen when the previous swipe was Up within the last second. It then solves the launch
 * velocity to reach that target. Update plays the bounce on the first frame, then animates the
 * trampoline's scale and applies scaled gravity, requesting Fall at the apex. Collided passes the
 * player on to rope, trampoline and balance-log states, and Exit reports achievements.
 */
using UnityEngine;
using NinjaWarriorClassLib.Achievements;
using Ixnonex.NinjaWarrior;

public class LocomotionTrampoline : LocomotionBase {
	private AnimationClip	clipJump;

	private Vector3			lastFrameVelocity	= Vector3.zero;

	/// <summary>
	/// True from Enter until the first Update, which does the one-time bounce effects.
	/// </summary>
	private bool			isHit				= true;

	private Vector3			jumpDir;
	private ControllerColliderHit objectHit = new ControllerColliderHit();

	//Enviroment Target Parameters
	private Vector3			lowTarget			= Vector3.zero;		
	private Vector3			highTarget			= Vector3.zero;
	private Vector3			lowTargetLeft		= Vector3.zero;
	private Vector3			highTargetLeft		= Vector3.zero;
	private Vector3			jumpTarget			= Vector3.zero;
	/// <summary>
	/// Flight time from the trampoline data. It divides both the horizontal speed and gravity.
	/// </summary>
	private float			inAirTime			= 1.0f;


	private Vector3			initialVelocity;	
	private Quaternion		jumpRotation;
	/// <summary>
	/// Seconds after entry during which a swipe up is consumed.
	/// </summary>
	private float			boostTimeLimit;
	private float			boostTime;
	private bool			giveBoost;
	private GameObject		trampObj;
	private Vector3			trampUpScale		= Vector3.zero;
	private Vector3			trampDefaultScale	= Vector3.zero;
	private bool			scaleDownIsDone;
	private GameDataTrampoline	trampolineData;

	public LocomotionTrampoline(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput) {
		clipJump				= (AnimationClip)Resources.Load("Animations/Old/NW_jump_001", typeof(AnimationClip));

		playerLocomotion.AddAnimationClip(clipJump);
	}
	
	public override LocomotionBase DoMove (LocomotionBase.LocomotionStates newMove) {
		if (newMove == LocomotionBase.LocomotionStates.Fall) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Fall);
		} else if (newMove == LocomotionBase.LocomotionStates.WallJump) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.WallJump);
		} else if (newMove == LocomotionBase.LocomotionStates.RopeClimb) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeClimb);
		} else if (newMove == LocomotionBase.LocomotionStates.LedgeGrab) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.LedgeGrab);
		} else if (newMove == LocomotionBase.LocomotionStates.RopeSwing) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeSwing);
		} else if (newMove == LocomotionBase.LocomotionStates.RopeSlide) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.RopeSlide);
		} else if (newMove == LocomotionBase.LocomotionStates.Ragdoll) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Ragdoll);
		} else if (newMove == LocomotionBase.LocomotionStates.Trampoline) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Trampoline);
		} else if (newMove == LocomotionBase.LocomotionStates.WallClimb) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.WallClimb);
		} else if (newMove == LocomotionBase.LocomotionStates.BarSwing) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.BarSwing);
		} else if (newMove == LocomotionBase.LocomotionStates.Surf) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Surf);
		} else if (newMove == LocomotionBase.LocomotionStates.BalanceLog) {
			return playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.BalanceLog);
		}

		return null;
	}
	
	public override bool Enter() {
		Vector3 moveDir = Vector3.zero;
		playerLocomotion.SetMoveDir(moveDir);
		trampolineData = null;
		scaleDownIsDone = false;
		playerLocomotion.SetWallClimbExit(false);
		// A swipe counts as a boost only if it was the previous swipe, was Up, and its swipeTime
		// is under 10,000,000 DateTime ticks old. At 100 ns per tick that is one second.
		giveBoost = false;
		
		//Get Boost Time and remaining time in swipeBuffer
		bool preSwipeUp = System.DateTime.Now.Ticks -  touchInput.swipeTime < 10000000 ? true : false;
		
		//If the previous input was a swipe up  (a potential boost), then give boost
		if (touchInput.swipePrevious == TouchInput.Swipes.Up && preSwipeUp) {
			giveBoost = true;	
		}
		
		isHit = true;
		boostTime = 0.0f;
		
		// lastFrameVelocity keeps its value between Enters. It replaces the current velocity only
		// when that velocity's y is larger, and x carries through to jumpDir.
		if (playerLocomotion.GetVelocity().y > lastFrameVelocity.y) {
			jumpDir = lastFrameVelocity;
		}
		else {
			lastFrameVelocity = playerLocomotion.GetVelocity();
			jumpDir = lastFrameVelocity;
		}

		//Get the trampoline
		objectHit = playerLocomotion.GetControllerHit();
		
		//If the objectHit was not set, then there is a problem
		if (objectHit != null) {
			trampolineData = objectHit.gameObject.GetComponent<GameDataTrampoline>() as GameDataTrampoline;
			if (trampolineData != null) {
				//Get data from Trampoline Object
				boostTimeLimit	= trampolineData.boostTime;			
				lowTarget		= trampolineData.lowTarget;
				highTarget		= trampolineData.highTarget;
				highTargetLeft	= trampolineData.highTargetLeft;			
				lowTargetLeft	= trampolineData.lowTargetLeft;

				trampObj		= trampolineData.trampolineObject as GameObject;
				if (trampObj != null) {
					// The up-scale keeps the default x and z and stretches y by 1.25.
					trampUpScale = new Vector3 (trampObj.transform.localScale.x, trampObj.transform.localScale.y * 1.25f, trampObj.transform.localScale.z); 
					trampDefaultScale = trampObj.transform.localScale;
				}
				
				//If give boost, then go towards the high target otherwise go towards low
				if (giveBoost) {
					// Targets are chosen by facing: +z uses the right-going targets, otherwise the
					// Left variants.
					inAirTime = trampolineData.inAirHigh;
					//Are we going from Left to Right?
					if (playerLocomotion.transform.forward.z > 0.0f)
						jumpTarget = highTarget;
					else
						jumpTarget = highTargetLeft;
				} else {
					inAirTime = trampolineData.inAirLow;
					//Are we going from Left to Right?
					if (playerLocomotion.transform.forward.z > 0.0f)
						jumpTarget = lowTarget;
					else
						jumpTarget = lowTargetLeft;
				}
			} else {
				IxnonexDebug.LogError("TRAMPOLINE DATA IS NULL : " + objectHit.gameObject.name);
			}
		} else {
			IxnonexDebug.LogError("OBJECT HIT DATA IS NULL : " + objectHit.gameObject.name);
		}

		//Vertical based on target
		jumpDir.y = Mathf.Sqrt(Mathf.Abs(jumpTarget.y - objectHit.transform.position.y) * (2.0f * Globals.gravity / inAirTime));
		//Check to see if need to flip sign because target is lower than the trampoline (initial velocity is opposite of gravity)
		if (jumpTarget.y < objectHit.transform.position.y) {
			jumpDir.y *= -1.0f;
		}
		
		//Horizontal based on target
		jumpDir.z = (jumpTarget.z - objectHit.transform.position.z) / inAirTime;
		
		return false;
	}
	
	/// <summary>
	/// A swipe up inside the boost window is cleared so that it is spent on this bounce.
	/// </summary>
	public override void Update() {
		//Let Boost time go by
		boostTime += Time.deltaTime;
		
		//Determine if we can boost
		if (boostTime < boostTimeLimit && touchInput.swipeCurrent == TouchInput.Swipes.Up)
			touchInput.Clear();
		
		//First time should trigger
		if (isHit) {
			//Set trigger to false so this does not trigger again
			isHit = false;

			//Scale up the trampoline
			if (trampObj != null) {
				// The first frame widens x and z by 1.5.
				trampObj.transform.localScale = new Vector3 (trampObj.transform.localScale.x * 1.5f, trampObj.transform.localScale.y, trampObj.transform.localScale.z * 1.5f);
			}

			// On Complete Trigger 
			playerLocomotion.PlayAnimationClip(clipJump);

			//Play sound
			if (giveBoost)
				AudioController.Play("HighTrampoline");
			else
				AudioController.Play("LowTrampoline");

			//Set Rotation
			jumpRotation.SetFromToRotation(Vector3.up, jumpDir);
		} else {
			//Animate scaling
			if (!scaleDownIsDone && trampObj != null) {
				// Eases toward trampUpScale by dt*10 each frame, about a sixth of the gap at 60
				// fps, so x and z shrink back from the 1.5 widening while y stretches to 1.25.
				trampObj.transform.localScale = Vector3.Lerp(trampObj.transform.localScale, trampUpScale, Time.deltaTime * 10.0f);									
				if (Vector3.Distance(trampObj.transform.localScale,trampUpScale) < 0.001f)
					scaleDownIsDone = true;
			}

			//Once done scaling up, scale down to default scale provided by designers
			if (trampObj != null && Vector3.Distance(trampObj.transform.localScale, trampUpScale) < 0.001f)
				trampolineData.ResetTrampoline(trampDefaultScale);

			//Apply Jump Velocity
			jumpDir += new Vector3(0.0f, -(Globals.gravity/inAirTime)* Time.deltaTime, 0.0f);
			// Gravity is divided by inAirTime, matching the launch solve. Fall is requested once
			// the vertical speed is no longer positive, which is the apex.
			if (jumpDir.y <= 0.0f) {
				playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Fall);		
			}
			playerLocomotion.SetMoveDir(jumpDir);
		} // if (isHit)
	} // Update()
	
	public override bool Exit() {
		// A boosted bounce reports twice: once with the boosted flag and once more below as a
		// regular jump.
		if(giveBoost) {
			// Boosted jump achievement
			System.Collections.Generic.Dictionary<string, string> metaData 
				= new System.Collections.Generic.Dictionary<string, string>(1);
			metaData.Add("boosted", "true");
			AchievementManager.Instance.OnAchievementAction(
				AchievementType.Trampoline, metaData, 1);
		}

		// Any trampoline jump.
		System.Collections.Generic.Dictionary<string, string> generalData 
			= new System.Collections.Generic.Dictionary<string, string>(1);
		generalData.Add("regular", "true");
		AchievementManager.Instance.OnAchievementAction(
			AchievementType.Trampoline, generalData, 1);

		return false;
	}
	
	public override void Collided(ControllerColliderHit hit) {
		if (hit.collider.gameObject.tag == "GameplayRopeClimb") {
			IxnonexDebug.Log("Hit ROPECLIMB! " + hit.collider.gameObject.name);
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.RopeClimb);
			playerLocomotion.StoreControllerHit(hit);
		} else if (hit.collider.gameObject.tag == "GameplayRopeSlide") {
			IxnonexDebug.Log("Hit ROPESLIDE! " + hit.collider.gameObject.name);
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.RopeSlide);
			playerLocomotion.StoreControllerHit(hit);
		} else if (hit.collider.gameObject.tag == "GameplayRopeSwing") {
			IxnonexDebug.Log("Hit ROPESWING! " + hit.collider.gameObject.name);
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.RopeSwing);
			playerLocomotion.StoreControllerHit(hit);
		} else if (hit.collider.gameObject.tag == "GameplayTrampoline") {
			IxnonexDebug.Log("Hit TRAMPOLINE! " + hit.collider.gameObject.name);
			// A trampoline hit mid-flight requests Trampoline again, with a true argument, which
			// DoMove allows.
			playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Trampoline, true);
			playerLocomotion.StoreControllerHit(hit);
		} else if (hit.collider.gameObject.tag == "GameplayBalanceLog") {
			// Uses the same log rule as the slide: completion must be below 0.5, and the player is
			// marked as from the side when not above the log.
			if (hit.gameObject.GetComponent<GameDataBalanceLog>().GetLogCompletion() < 0.5f) {
				if (playerLocomotion.transform.position.y <= hit.collider.gameObject.transform.position.y) {
					LocomotionBalanceLog balanceLog = (LocomotionBalanceLog)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.BalanceLog);
					balanceLog.SetFromSide (true);
				}

				IxnonexDebug.Log("Hit GameplayBalanceLog! " + hit.collider.gameObject.name);
				playerLocomotion.RequestState(LocomotionBase.LocomotionStates.BalanceLog);
				playerLocomotion.StoreControllerHit(hit);
			}
		}
	}
	
	/// <summary>
	/// Draws the high target in green and the low target in yellow; the Left targets are not drawn.
	/// </summary>
	public override void OnDrawGizmos() {
		Vector3 gizmoTarget = highTarget;
		Gizmos.color = new Color(0.0f, 1.0f, 0.0f);
		Gizmos.DrawSphere(gizmoTarget, 0.2f);
		
		gizmoTarget = lowTarget;
		Gizmos.color = new Color(1.0f, 1.0f, 0.0f);
		Gizmos.DrawSphere(gizmoTarget, 0.2f);
	}
}
