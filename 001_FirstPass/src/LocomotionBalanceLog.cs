/*
 * Moves the player across a balance obstacle, either a log that travels with the player (when the
 * obstacle's GameDataBalanceLog has a gameplayObject) or a fixed beam, as a small per-frame state
 * machine. Enter takes the obstacle from the controller hit, scales its shared speed data by the
 * player's dexterity, picks the log or beam clip set, and sets the start state, direction and
 * spline position. Update then moves through In, Balance, Idle, Turn, Fall and Out, driving the
 * player along the obstacle's spline and requesting Run, Idle or Ragdoll when finished. Exit puts
 * the authored speed values back on the shared component, so each Enter must be paired with an
 * Exit.
 */
using NinjaWarriorClassLib.Achievements;

using UnityEngine;

public class LocomotionBalanceLog : LocomotionBase
{
	/// <summary>
	/// Done is a terminal state with no case in Update, so once reached nothing more happens here
	/// until the requested state change takes over.
	/// </summary>
	private enum States
	{	
		In,
		Balance,
		Out,
		Idle,
		Fall,
		Turn,
		Done
	}
	
	// Log
	private AnimationClip clipIn;
	private AnimationClip clipLoop;
	private AnimationClip clipOffForward;
	private AnimationClip clipOffBackward;
	private AnimationClip clipOut;
	private AnimationClip clipIdle;
	private AnimationClip clipFallFwd;
	private AnimationClip clipFallBwd;
	
	// Beam
	private AnimationClip clipBeamIn;
	private AnimationClip clipBeamLoop;
	private AnimationClip clipBeamForward;
	private AnimationClip clipBeamBackward;
	private AnimationClip clipBeamOut;
	private AnimationClip clipBeamIdle;
	private AnimationClip clipBeamTurn;
	
	// Clips in use
	private AnimationClip clipUseIn;
	/// <summary>
	/// Assigned in Enter from either the log or the beam set, so Update's Balance, Idle and Out
	/// code serves both obstacle types.
	/// </summary>
	private AnimationClip clipUseLoop;
	private AnimationClip clipUseForward;
	private AnimationClip clipUseBackward;
	private AnimationClip clipUseOut;
	private AnimationClip clipUseIdle;
	
	private GameObject balanceObject;
	private GameObject logObject;
	
	/// <summary>
	/// Capsule radius of the obstacle, used as the standing height on a log and as the push-out
	/// distance; it keeps its previous value if the obstacle has no CapsuleCollider.
	/// </summary>
	private float balanceRadii;
	private bool isLog;
	/// <summary>
	/// Travel direction along the spline: +1 normally, -1 when the player faced negative z on
	/// entry. The signed speed is multiplied by it so that positive means moving forward, and the
	/// Turn state flips it.
	/// </summary>
	private int fromRightMod;
	/// <summary>
	/// Set when the player entered with more than 0.5 units per second of z velocity, so a beam
	/// entry can start already moving.
	/// </summary>
	private bool keepSpeed;

	private bool slowDownToMin;
	/// <summary>
	/// Below this absolute speed Balance drops to Idle: the obstacle's minimum speed when
	/// slowDownToMin is set, otherwise 0.01.
	/// </summary>
	private float idleSpeed;
		
	private GameDataBalanceLog balanceGameData;
	/// <summary>
	/// Copies taken before Enter scales the shared component, so Exit can restore them and repeated
	/// visits do not compound the dexterity scaling.
	/// </summary>
	private float authoredSpeedMax;
	private float authoredSpeedMin;
	private float authoredSpeed;
	private float authoredPlayerSpeedMod;
	
	/// <summary>
	/// Speed at which the balance clips play at normal rate; clip speed is |speed| / 3.25, so a
	/// speed of 6.5 plays them twice as fast.
	/// </summary>
	private float animSpeedMax = 3.25f;
	/// <summary>
	/// Signed speed along the spline in spline length units per second; its sign follows
	/// fromRightMod while moving forward.
	/// </summary>
	private float balanceSpeedCurrent = 5.0f;
	
	private UniSplineComponent balanceSpline;
	private BaseSpline.SplineIterator balanceSplineIter;
	/// <summary>
	/// Distance travelled along the spline, from 0 to the spline length.
	/// </summary>
	private float balanceSplinePos;
	/// <summary>
	/// Spline position from the previous frame; Balance subtracts it from the new position to get
	/// this frame's movement.
	/// </summary>
	private Vector3 balanceSplinePrevPos = Vector3.zero;
	
	private Vector3 inTranslation;
	private float inTranslationTime;
	private float inTranslationSpeed;
	
	private Vector3 outTranslation = new Vector3();
	private float outTranslationTime;
	private float outTranslationSpeed;
		
	/// <summary>
	/// Speed in the travel direction, mapped so that the obstacle's min speed is 0 and its max
	/// speed is 1; leaving that range makes the player fall.
	/// </summary>
	private float balanceFactor;
	
	private States state;
	
	/// <summary>
	/// Set through SetFromSide before Enter and cleared in Exit; it picks an end of the beam as the
	/// entry point instead of the hit point.
	/// </summary>
	private bool fromSide;
	
	/// <summary>
	/// Becomes true only after the entry clip has finished, and is reset on both Enter and Exit.
	/// </summary>
	public bool canEnterTutorial
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Loads every log and beam clip once and registers each with the player's animation, so Enter
	/// only has to choose which set to use.
	/// </summary>
	public LocomotionBalanceLog(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
	{
		//Log		
		clipIn = Resources.Load( "Animations/Old/NW_balance_tank_in_001", typeof(AnimationClip) ) as AnimationClip;
		clipLoop = Resources.Load( "Animations/Old/NW_balance_tank_loop_001", typeof(AnimationClip) ) as AnimationClip;
		clipOffForward = Resources.Load( "Animations/Old/NW_balance_tank_offbalance_fwd_001", typeof(AnimationClip) ) as AnimationClip;
		clipOffBackward = Resources.Load( "Animations/Old/NW_balance_tank_offbalance_bwd_001", typeof(AnimationClip) ) as AnimationClip;
		clipOut = Resources.Load( "Animations/Old/NW_balance_tank_out_001", typeof(AnimationClip) ) as AnimationClip;
		clipIdle = Resources.Load( "Animations/Old/NW_balance_tank_idle_001", typeof(AnimationClip) ) as AnimationClip;
		clipFallBwd = Resources.Load( "Animations/Old/NW_balance_tank_offbalance_bwd_fall_001", typeof(AnimationClip) ) as AnimationClip;
		clipFallFwd = Resources.Load( "Animations/Old/NW_balance_tank_offbalance_fwd_fall_001", typeof(AnimationClip) ) as AnimationClip;
		
		//Beam
		clipBeamIn = Resources.Load( "Animations/Old/NW_beam_balance_anim_in_001", typeof(AnimationClip) ) as AnimationClip;
		clipBeamLoop = Resources.Load( "Animations/Old/NW_beam_balance_anim_001", typeof(AnimationClip) ) as AnimationClip;
		clipBeamForward = Resources.Load( "Animations/Old/NW_beam_balance_anim_lean_r_001", typeof(AnimationClip) ) as AnimationClip;
		clipBeamBackward = Resources.Load( "Animations/Old/NW_beam_balance_anim_lean_l_001", typeof(AnimationClip) ) as AnimationClip;
		clipBeamOut = Resources.Load( "Animations/Old/NW_beam_balance_anim_out_001", typeof(AnimationClip) ) as AnimationClip;
		clipBeamIdle = Resources.Load( "Animations/Old/NW_beam_balance_anim_idle_001", typeof(AnimationClip) ) as AnimationClip;
		clipBeamTurn = Resources.Load( "Animations/Old/NW_beam_reverse_001", typeof(AnimationClip) ) as AnimationClip;
		
		playerLocomotion.AddAnimationClip(clipIn);
		playerLocomotion.AddAnimationClip(clipLoop);
		playerLocomotion.AddAnimationClip(clipOffForward);
		playerLocomotion.AddAnimationClip(clipOffBackward);
		playerLocomotion.AddAnimationClip(clipOut);
		playerLocomotion.AddAnimationClip(clipIdle);
		playerLocomotion.AddAnimationClip(clipFallBwd);
		playerLocomotion.AddAnimationClip(clipFallFwd);
		
		playerLocomotion.AddAnimationClip(clipBeamIn);
		playerLocomotion.AddAnimationClip(clipBeamLoop);
		playerLocomotion.AddAnimationClip(clipBeamForward);
		playerLocomotion.AddAnimationClip(clipBeamBackward);
		playerLocomotion.AddAnimationClip(clipBeamOut);
		playerLocomotion.AddAnimationClip(clipBeamIdle);
		playerLocomotion.AddAnimationClip(clipBeamTurn);
	}
		
	/// <summary>
	/// Only Ragdoll, Idle and Run requests are answered with the matching locomotion state; any
	/// other request yields null.
	/// </summary>
	public override LocomotionBase DoMove(LocomotionBase.LocomotionStates newMove)
	{
		//Failsafe in case the player got knocked down
		if(newMove == LocomotionBase.LocomotionStates.Ragdoll)
		{
			return (playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Ragdoll));
		}
		else if(newMove == LocomotionBase.LocomotionStates.Idle)
		{
			return (playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Idle));
		}
		else if(newMove == LocomotionBase.LocomotionStates.Run)
		{
			return (playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Run));
		}
		
		return (null);
	}
	
	/// <summary>
	/// Expects the controller hit to be the obstacle, carrying GameDataBalanceLog and
	/// UniSplineComponent; every per-visit field is reset here because the same instance is reused.
	/// </summary>
	public override bool Enter()
	{
		canEnterTutorial = false;
		
		slowDownToMin = false;
		keepSpeed = false;
		isLog = false;
		balanceSplinePos =  0.0f;
	
		fromRightMod = 1;
		
		touchInput.Clear();
			
		if(Mathf.Abs(playerLocomotion.GetVelocity().z) > 0.5f)
		{
			keepSpeed = true;
		}
		else
		{
			keepSpeed = false;
		}
	
		balanceObject = playerLocomotion.GetControllerHit().gameObject;
		playerLocomotion.SetDeathCollider(balanceObject.collider);
		
		balanceGameData = balanceObject.GetComponent<GameDataBalanceLog>();
		
		// Scales the speeds stored on the obstacle's shared GameDataBalanceLog component in place;
		// the authored values are kept here and put back on Exit.
		authoredSpeedMax = balanceGameData.balanceSpeedMax;
		authoredSpeedMin = balanceGameData.balanceSpeedMin;
		authoredSpeed = balanceGameData.balanceSpeed;
		authoredPlayerSpeedMod = balanceGameData.playerSpeedMod;
		// Example: with a dexterity factor of 1.2, a balanceSpeedMax of 5 becomes 6 until Exit
		// restores it.
		balanceGameData.balanceSpeedMax *= playerLocomotion.DexterityFactor();
		balanceGameData.balanceSpeedMin *= playerLocomotion.DexterityFactor();
		balanceGameData.balanceSpeed *= playerLocomotion.DexterityFactor();
		balanceGameData.playerSpeedMod *= playerLocomotion.DexterityFactor();
		
		balanceSpeedCurrent = balanceGameData.balanceSpeed;
		slowDownToMin = balanceGameData.slowDownToMin;
	
		// A gameplayObject on the data marks a log; without one the obstacle is treated as a beam.
		if(balanceGameData.gameplayObject != null)
		{
			isLog = true;
			logObject = balanceGameData.gameplayObject;
			
			clipUseIn = clipIn;
			clipUseOut = clipOut;
			clipUseIdle = clipIdle;
			clipUseBackward = clipOffBackward;
			clipUseForward = clipOffForward;
			clipUseLoop = clipLoop;
		}
		else
		{
			clipUseIn = clipBeamIn;
			clipUseOut = clipBeamOut;
			clipUseIdle = clipBeamIdle;
			clipUseBackward = clipBeamBackward;
			clipUseForward = clipBeamForward;
			clipUseLoop = clipBeamLoop;
		}

		if(slowDownToMin)
		{
			idleSpeed = balanceGameData.balanceSpeedMin;
		}
		else
		{
			idleSpeed = 0.01f;
		}
		
		balanceSpline = balanceObject.GetComponent<UniSplineComponent>();
		balanceSplineIter = balanceSpline.Spline.GetIterator();
		balanceSplinePrevPos = Vector3.zero;
		
		//Check type
		CapsuleCollider capsCollider = null;
		
		if(balanceObject.GetComponent<CapsuleCollider>() != null)
		{
			capsCollider = (CapsuleCollider)balanceObject.GetComponent<CapsuleCollider>();
			balanceRadii =  capsCollider.radius;
		}
	
		balanceFactor = 0.0f;
		
		// Facing negative z means the player came from the right, so travel runs from the spline's
		// end back toward 0.
		if(playerLocomotion.transform.forward.z < 0) //Right
		{
			fromRightMod = -1;
		}
	
		Vector3 inPos = Vector3.zero;
			
		if(isLog)
		{
			// A log is entered on top of its centre at radius height, always through the In state.
			inPos = balanceObject.transform.position + new Vector3(0.0f, balanceRadii, 0.0f);
			inTranslation = inPos - playerLocomotion.transform.position;
			state = States.In;
			
			// Starting from the far end, the spline position begins at the length, and the
			// previous position is seeded at (0,0,length) so the first delta is not measured from
			// the origin.
			if(fromRightMod < 0)
			{
				balanceSplinePos = balanceSpline.Spline.Length;
				balanceSplinePrevPos = new Vector3(0.0f, 0.0f, balanceSpline.Spline.Length);
			}
			
			// Makes the log speed signed for the travel direction; the camera speed factor takes
			// the same sign.
			balanceSpeedCurrent *= fromRightMod;
			playerLocomotion.SetCameraSpeedFactor(16.0f * fromRightMod);
		}
		else
		{
			Vector3 clickPoint = playerLocomotion.GetControllerHit().point;
			
			if(fromSide)
			{
				// From the side, the player goes to the nearer z end of the beam: its origin, or
				// origin plus its collider's z size.
				if(playerLocomotion.transform.position.z <= balanceObject.transform.position.z)
				{
					inPos = balanceObject.transform.position;
				}
				else
				{
					inPos = balanceObject.transform.position + new Vector3(0.0f, 0.0f, balanceObject.GetComponent<Collider>().bounds.size.z);
				}
			}
			else
			{
				inPos = clickPoint;
			}
			
			inTranslation = inPos - playerLocomotion.transform.position;
			// Start position is the z distance from the beam's origin to the hit point; a beam at
			// z 10 hit at z 13 starts at 3.
			balanceSplinePos = Mathf.Abs(balanceObject.transform.position.z - clickPoint.z);
			balanceSplinePrevPos = new Vector3(balanceSplinePrevPos.x, balanceSplinePrevPos.y, balanceSplinePos);
			
			// From the side the player always plays In; otherwise a moving player starts in
			// Balance at animSpeedMax (clip at normal rate) and a standing one in Idle.
			if(keepSpeed)
			{
				if(fromSide)
				{
					state = States.In;
				}
				else
				{
					state = States.Balance;
				}
				
				balanceSpeedCurrent = animSpeedMax * fromRightMod;
			}
			else
			{
				if(fromSide)
				{
					state = States.In;
				}
				else
				{
					state = States.Idle;
				}
			}
		}
		
		// In moves the whole inTranslation over about one second, since the per-second rate is 1 /
		// time.
		inTranslationTime = 1.0f;
		inTranslationSpeed = 1.0f / inTranslationTime;
		
		// The loop clip is queued to start once the entry clip completes.
		playerLocomotion.CrossFadeAnimationClip(clipUseIn, 0.25f);
		playerLocomotion.PlayAnimationClipQueued(clipUseLoop, QueueMode.CompleteOthers);
		
		playerLocomotion.SetMoveDir(Vector3.zero);
		
		return (false);
	}
	
	public override void Update()
	{	
		switch(state)
		{
		case States.In:
			// Movement toward the entry point stops once the timer runs out, but the state only
			// changes when the entry clip ends; a zero balanceSpeed then leads to Idle instead of
			// Balance.
			if(inTranslationTime >= 0.0f)
			{
				playerLocomotion.transform.Translate(inTranslation * inTranslationSpeed * Time.deltaTime, Space.World);
				inTranslationTime -= Time.deltaTime;
			}
				
			if(!playerLocomotion.IsAnimationPlaying(clipUseIn))
			{
				canEnterTutorial = true;
				
				if(balanceGameData.balanceSpeed != 0.0f)
				{
					state = States.Balance;
				}
				else
				{
					state = States.Idle;
				}
			}
			break;
		case States.Balance:
			// A negative position is clamped to 0 rather than advanced further.
			if(balanceSplinePos >= 0.0f)
			{
				balanceSplinePos += balanceSpeedCurrent * Time.deltaTime; // BALANCE SPEED
			}
			else
			{
				balanceSplinePos = 0.0f;
			}
				
			// The offset is found from the fraction of the spline covered; 5 out of 20 gives 0.25.
			balanceSplineIter.SetOffset(Ease.EaseByType(Ease.Easing.Linear, 0.0f, balanceSpline.Spline.Length, balanceSplinePos / balanceSpline.Spline.Length));
			
			Vector3 pos = Vector3.zero;
			Vector3 delta = Vector3.zero;
			
			pos = balanceSplineIter.GetPosition();
		
			delta = pos - balanceSplinePrevPos;
			
			balanceSplinePrevPos = pos;
		
			if(isLog)
			{
				// On a log the whole obstacle moves by this frame's delta, and the log mesh spins
				// each frame by -fromRightMod * (speed / 4 * renderer z length) / 2π degrees;
				// speed 4 on a 6.28 long log gives about 1 degree.
				float logSize = logObject.GetComponent<Renderer>().bounds.size.z;
				
				balanceObject.transform.position += delta;
				
				logObject.transform.Rotate(new Vector3(0.0f, -fromRightMod * ((balanceSpeedCurrent/4.0f * logSize) / (Mathf.PI * 2.0f)),0.0f));
			}
			
			// Converts this frame's delta into a per-second move direction for the player.
			playerLocomotion.SetMoveDir(delta * (1 / Time.deltaTime));
			
			// Speed drains by logSlowdownMod per second in the travel direction while position is
			// above 0.
			if(balanceSplinePos > 0)
			{
				balanceSpeedCurrent -= (balanceGameData.logSlowdownMod * Time.deltaTime) * fromRightMod; // SLOWDOWN
			}
			else
			{
				balanceSpeedCurrent = 0.0f;
			}
			
			// Swipe strength is the horizontal distance as a fraction of screen width divided by
			// touch duration; half the width in 0.25 s gives 2. The change is not multiplied by
			// fromRightMod, so a right swipe always adds positive speed.
			if(touchInput.swipeCurrent == TouchInput.Swipes.Left && touchInput.IsEnded())
			{
				Vector2 swipeVector = touchInput.Swipe() / Screen.currentResolution.width; // Normalize swipe
				
				balanceSpeedCurrent -= (balanceGameData.playerSpeedMod
				* Time.deltaTime) * (Mathf.Abs(swipeVector.x) / touchInput.touchDuration);
				
				touchInput.Clear();
			}
			
			if(touchInput.swipeCurrent == TouchInput.Swipes.Right && touchInput.IsEnded())
			{
				Vector2 swipeVector = touchInput.Swipe() / Screen.currentResolution.width; // Normalize swipe
				
				balanceSpeedCurrent += (balanceGameData.playerSpeedMod
				* Time.deltaTime) * (Mathf.Abs(swipeVector.x) / touchInput.touchDuration);
				
				touchInput.Clear();
			}
			
			// Example: min 2, max 6 and a forward speed of 4 give 0.5, which plays the loop clip;
			// below 0.3 plays the backward lean and above 0.7 the forward lean.
			balanceFactor = (balanceSpeedCurrent * fromRightMod - balanceGameData.balanceSpeedMin) / (balanceGameData.balanceSpeedMax - balanceGameData.balanceSpeedMin);
			
			if(balanceFactor < 0.3f) // BACKWARD
			{
				playerLocomotion.CrossFadeAnimationClip(clipUseBackward, 0.5f);
				playerLocomotion.AnimationComponent[clipUseBackward.name].speed = Mathf.Abs(balanceSpeedCurrent) / animSpeedMax;
			}
			else if(balanceFactor > 0.7f) // FORWARD
			{
				playerLocomotion.CrossFadeAnimationClip(clipUseForward, 0.5f);
				playerLocomotion.AnimationComponent[clipUseForward.name].speed = Mathf.Abs(balanceSpeedCurrent) / animSpeedMax;
			}
			else
			{
				playerLocomotion.CrossFadeAnimationClip(clipUseLoop, 0.5f);
				playerLocomotion.AnimationComponent[clipUseLoop.name].speed = Mathf.Abs(balanceSpeedCurrent) / animSpeedMax;
			}
			
			// Only a log plays a fall clip, and a beam goes straight to ragdoll in Fall. Later
			// checks in this same frame can still overwrite the Fall state.
			if(balanceFactor >= 1.0f) // FALL FORWARD
			{
				if(isLog)
				{
					playerLocomotion.PlayAnimationClip(clipFallFwd);
				}
				state = States.Fall;
			}
			else if(balanceFactor <= 0.0f) // FALL BACK
			{
				if( isLog )
				{
					playerLocomotion.PlayAnimationClip(clipFallBwd);
				}
				state = States.Fall;
			}
			
			if(!isLog)
			{
				
				// On a beam, speed opposing the travel direction stops the player, turns them 180
				// degrees and plays the turn clip; Turn flips the direction afterwards.
				if( (fromRightMod > 0 && balanceSpeedCurrent < 0) || (fromRightMod < 0 && balanceSpeedCurrent > 0) )
				{
					balanceSpeedCurrent = 0.0f;
					playerLocomotion.SetMoveDir(Vector3.zero);
					
					playerLocomotion.transform.Rotate(new Vector3(0.0f, 180, 0.0f));
		
					playerLocomotion.PlayAnimationClip(clipBeamTurn);
					
					state = States.Turn;
				}
			}
		
			
			// Reaching the far end, which depends on direction, ends the crossing; a log also
			// records how much of its spline was covered.
			if( (balanceSplinePos >= balanceSpline.Spline.Length && fromRightMod > 0) || (balanceSplinePos <= 0.0f && fromRightMod < 0) )
			{
				if(isLog)
				{
					balanceGameData.SetLogCompletion(balanceSplinePos / balanceSpline.Spline.Length);
				}

				playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Run, false);
				
				state = States.Done;
			}
			
			// Turn is excluded so a slow speed cannot cut the turn clip short.
			if( Mathf.Abs(balanceSpeedCurrent) <= idleSpeed && state != States.Turn)
			{
				state = States.Idle;
				playerLocomotion.CrossFadeAnimationClip(clipUseIdle, 0.25f);
				balanceSpeedCurrent = 0.0f;
			}
			break;
		case States.Idle:
			// Speed changes only through swipes here, and any nonzero result goes back to Balance.
			playerLocomotion.SetMoveDir(Vector3.zero);
			
			if(touchInput.swipeCurrent == TouchInput.Swipes.Left && touchInput.IsEnded())
			{
				Vector2 swipeVector = touchInput.Swipe() / Screen.currentResolution.width; // Normalize swipe
				
				balanceSpeedCurrent -= (balanceGameData.playerSpeedMod
				* Time.deltaTime) * (Mathf.Abs(swipeVector.x) / touchInput.touchDuration);
				
				touchInput.Clear();
			}
			
			if(touchInput.swipeCurrent == TouchInput.Swipes.Right && touchInput.IsEnded())
			{
				Vector2 swipeVector = touchInput.Swipe() / Screen.currentResolution.width; // Normalize swipe
				
				balanceSpeedCurrent += (balanceGameData.playerSpeedMod
				* Time.deltaTime) * (Mathf.Abs(swipeVector.x) / touchInput.touchDuration);
				
				touchInput.Clear();
			}
			
			if(Mathf.Abs(balanceSpeedCurrent) > 0)
			{
				state = States.Balance;
			}
			break;
		case States.Out:
			// Once the out clip ends, the player is placed just past the obstacle in z, further
			// out and at radius height on a log, before Idle is requested.
			if(outTranslationTime >= 0.0f)
			{
				playerLocomotion.transform.Translate(outTranslation * outTranslationSpeed * Time.deltaTime, Space.World);
				outTranslationTime -= Time.deltaTime;
			}
				
			if(!playerLocomotion.IsAnimationPlaying(clipUseOut))
			{
				outTranslationTime -= Time.deltaTime;
				
				if(isLog)
				{
					// Push player out
					playerLocomotion.transform.position = balanceObject.transform.position + new Vector3(0.0f, balanceRadii, balanceRadii + 0.2f);;
				}
				else
				{
					playerLocomotion.transform.position = balanceObject.transform.position + new Vector3(0.0f, 0.0f, 0.2f);
				}
				playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Idle, false);
				
				state = States.Done;
			}
			break;
		case States.Turn:
			// The pending swipe is cleared so that input made during the turn is not applied in
			// the new direction.
			if(!playerLocomotion.IsAnimationPlaying(clipBeamTurn))
			{
				fromRightMod *= -1;
				touchInput.swipeCurrent = TouchInput.Swipes.None;
				state = States.Idle;
			}
			break;
		case States.Fall:
			// A log waits for both fall clips to finish before ragdolling; a beam ragdolls at
			// once.
			if(isLog)
			{
				if(!playerLocomotion.IsAnimationPlaying(clipFallFwd) && !playerLocomotion.IsAnimationPlaying(clipFallBwd))
				{
					playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Ragdoll, false);
				}
			}
			else
			{
				playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Ragdoll, false);
			}
			break;
		}
	}
	
	/// <summary>
	/// The null check covers an Exit with no Enter that found obstacle data. Each call reports one
	/// Balanace achievement action, whether the player finished or fell.
	/// </summary>
	public override bool Exit()
	{
		canEnterTutorial = false;
		fromSide = false;
		
		playerLocomotion.SetCameraSpeedFactor(0.0f);
		
		if(balanceGameData != null)
		{
			balanceGameData.balanceSpeedMax = authoredSpeedMax;
			balanceGameData.balanceSpeedMin = authoredSpeedMin;
			balanceGameData.balanceSpeed = authoredSpeed;
			balanceGameData.playerSpeedMod = authoredPlayerSpeedMod;
		}
			
		touchInput.Clear();
		
		AchievementManager.Instance.OnAchievementAction(AchievementType.Balanace, 1);
		
		return (false);
	}
	
	// Gizmos
	public override void OnDrawGizmos()
	{
		// Draws the log entry point in green and a point radius + 0.6 further along z in blue; it
		// needs balanceObject to have been set by Enter.
		Vector3 inPos = balanceObject.transform.position + new Vector3(0.0f, balanceRadii, 0.0f);
		Gizmos.color = new Color(0.0f,1.0f,0.0f);
		Gizmos.DrawSphere(inPos, 0.2f);
		
		inPos = balanceObject.transform.position + new Vector3(0.0f, balanceRadii, balanceRadii + 0.6f);
		Gizmos.color = new Color(0.0f,0.0f,1.0f);
		Gizmos.DrawSphere(inPos, 0.2f);
	}
	
	/// <summary>
	/// Must be called before Enter to take effect, because Exit resets it.
	/// </summary>
	public void SetFromSide(bool side)
	{
		fromSide = side;
	}
}
