/*
 * Runs the player's slide along a sloped rope. Enter reads slide speed and leg-lift time from the
 * hit rope, works out the slide length, and sets a target point hanging below the rope. Update
 * first pulls the player to that point, then moves them along the rope's forward axis each frame
 * and counts the distance covered. Swiping up lifts the legs for up to legUpTimeMax seconds,
 * turning off the child collider of an obstacle in a leg-up area; hitting a GameplayObstacle with
 * legs down, reaching the end or swiping down requests Fall. Exit restores every collider it
 * turned off.
 */
using UnityEngine;

public class LocomotionRopeSlide : LocomotionBase
{
	private enum States
	{
		In,
		Slide,
		Release,
	}

	// Animation clips
	private AnimationClip clipRopeIn;
	private AnimationClip clipRopeSlide;
	private AnimationClip clipLegsUp;
	/// <summary>
	/// 15 is used only until a rope with GameDataRopeSlide sets it; after that, a rope without that
	/// data keeps the previous rope's values.
	/// </summary>
	private float ropeSlideSpeed = 15.0f;
	private float ropeSlideLength;
	private float ropeSlideCurrent;
	private float legUpCurrent = 0;
	/// <summary>
	/// Seconds the legs may stay lifted after a swipe up, counted in legUpCurrent.
	/// </summary>
	private float legUpTimeMax; 
	private GameObject ropeObject;
	private float ropeOffset;
	private Vector3 offset = Vector3.zero;
	private Vector3 targetPosition = Vector3.zero;
	private Vector3 inTranslation;
	private float inTranslationTime;
	private float inTranslationSpeed;
	private bool legsUp = false;
	/// <summary>
	/// Obstacle child collider turned off while the legs are up; Exit turns it back on if the slide
	/// ends early.
	/// </summary>
	private Collider obstacleCollider;
	private States state;

	public LocomotionRopeSlide(PlayerLocomotion playerLocomotion, TouchInput touchInput): base(playerLocomotion, touchInput)
	{
		clipRopeIn = (AnimationClip)Resources.Load("Animations/Old/NW_ropeslide_in_001", typeof(AnimationClip));
		clipRopeSlide = (AnimationClip)Resources.Load("Animations/Old/NW_ropeslide_loop_001", typeof(AnimationClip));
		clipLegsUp = (AnimationClip)Resources.Load("Animations/Old/NW_ropeslide_leg_lift_idle_001", typeof(AnimationClip));
		playerLocomotion.AddAnimationClip(clipRopeIn);
		playerLocomotion.AddAnimationClip(clipRopeSlide);
		playerLocomotion.AddAnimationClip(clipLegsUp);
	}

	public override LocomotionBase DoMove(LocomotionStates newMove)
	{
		if (newMove == LocomotionStates.Fall)
			return playerLocomotion.GetLocomotionState(LocomotionStates.Fall);
		return null;
	}

	public override bool Enter()
	{
		state = States.In;
		legUpCurrent = 0f;
		legsUp = false;

		ropeOffset = 0.0f;

		ropeObject = playerLocomotion.GetControllerHit().gameObject;
		GameDataRopeSlide slideData = ropeObject.GetComponent<GameDataRopeSlide>();
		if (slideData != null)
		{
			ropeSlideSpeed = slideData.slideSpeed;
			legUpTimeMax = slideData.legUpTime;
		}
		Vector3 hitPoint = playerLocomotion.GetControllerHit().point;

		Vector3 dir = ropeObject.transform.position - hitPoint;
		CapsuleCollider capsule = ropeObject.GetComponent<CapsuleCollider>();
		// Total length is the capsule height plus both radii, e.g. height 10 and radius 0.5 give
		// 11.
		ropeSlideLength = capsule.height + (2.0f * capsule.radius);
		// Progress starts at the contact point's distance from the rope's pivot, so a grab further
		// along leaves less to slide.
		ropeSlideCurrent = dir.magnitude;

		// z is the horizontal distance from the rope's pivot to the player and y is the rise over
		// that distance at the rope's pitch: pitch 10° over 5 units gives y ≈ 0.88. The whole
		// offset is flipped for ropes pointing toward -z.
		offset = new Vector3(0, Mathf.Tan(Mathf.Deg2Rad * ropeObject.transform.eulerAngles.x) * (ropeObject.transform.position.z - playerLocomotion.transform.position.z), Mathf.Abs(ropeObject.transform.position.z - playerLocomotion.transform.position.z));
		if (ropeObject.transform.forward.z < 0)
			offset *= -1;
	
		hitPoint = ropeObject.transform.position + offset;

		// Fix position for starting point
		if (playerLocomotion.transform.position.y < ropeObject.transform.position.y)
			hitPoint.y -= 0.2f;
		else
			hitPoint.y -= 0.2f;
		// The player hangs two controller heights below the rope, e.g. 4 units for a height of 2.
		targetPosition = hitPoint + new Vector3(0, -(playerLocomotion.GetCharacterController().height*2), 0);
		inTranslation = targetPosition - playerLocomotion.transform.position;

		// A player whose head-height reach is above the contact point gets 0.4 s; otherwise 0.1 s.
		if (playerLocomotion.transform.position.y + (playerLocomotion.GetCharacterController().height * 2) > (playerLocomotion.GetControllerHit().point.y))
		{
			inTranslationTime = 0.4f;
		}
		else
		{
			inTranslationTime = 0.1f;
		}
		inTranslationSpeed = 1.0f / inTranslationTime;

		// Play animations until in rope slide
		playerLocomotion.PlayAnimationClip(clipRopeIn);
		playerLocomotion.PlayAnimationClipQueued(clipRopeSlide, QueueMode.CompleteOthers);

		// The rope's capsule stays off for the whole slide; Exit turns it back on.
		ropeObject.GetComponent<CapsuleCollider>().enabled = false;
		playerLocomotion.EnableCollision(false);

		playerLocomotion.SetMoveDir(Vector3.zero);
		touchInput.Clear();
		return false;
	}
	
	public override void Update()
	{
		switch (state)
		{
			case States.In:
				// Each frame moves 8 times the remaining y and z gap per second, so the player
				// eases in until within 0.05 of the target.
				if (Mathf.Abs(playerLocomotion.transform.position.y - targetPosition.y) > 0.05f)
				{
					Vector3 translation = new Vector3(0.0f, (targetPosition.y - playerLocomotion.transform.position.y), (targetPosition.z - playerLocomotion.transform.position.z));
					playerLocomotion.transform.Translate(translation * 8 * Time.deltaTime);
				}
				else
				{
					if (Mathf.Abs(playerLocomotion.transform.position.y - targetPosition.y) > 0.15f)
					{
						playerLocomotion.transform.position = targetPosition;
					}
					// Collision is turned back on once seated so obstacles can be detected through
					// GetCollider.
					playerLocomotion.EnableCollision(true);
					AudioController.Play("Slide");
					state = States.Slide;
					
				}
				break;
		case States.Slide:
				// Progress is counted from the same speed passed to SetMoveDir, not measured from
				// the player's position.
				Vector3 slidePos = ropeObject.transform.forward * ropeSlideSpeed;
				
				playerLocomotion.SetMoveDir(slidePos);
				ropeSlideCurrent += ropeSlideSpeed * Time.deltaTime;
				if (touchInput.swipeCurrent == TouchInput.Swipes.Up)
				{
					playerLocomotion.CrossFadeAnimationClip(clipLegsUp, 0.25f);
					legsUp = true;
					touchInput.Clear();
				}

				// Hitting an obstacle with the legs down ends the slide in a fall.
				if (playerLocomotion.GetCollider() != null && playerLocomotion.GetCollider().tag == "GameplayObstacle" && !legsUp)
				{

					AudioController.Stop("Slide");
					playerLocomotion.SetInRopeSlideObstacle(true);
					playerLocomotion.SetMoveDir(Vector3.zero);
					playerLocomotion.RequestState(LocomotionStates.Fall, false, 10);
				
				}
				if (playerLocomotion.InLegUpArea() && obstacleCollider == null)
				{
					// Assumes the leg-up area object's first child carries the obstacle collider;
					// it is stored once per area.
					obstacleCollider = playerLocomotion.GetCollider().transform.GetChild(0).GetComponent<Collider>();
				}
				if (legsUp && legUpCurrent <= legUpTimeMax)
				{
					if (obstacleCollider != null && obstacleCollider.enabled == true)
					{
						obstacleCollider.enabled = false;
					}
					legUpCurrent += Time.deltaTime;
				}
				else if (legUpCurrent > legUpTimeMax && !playerLocomotion.InLegUpArea())
				{
					playerLocomotion.CrossFadeAnimationClip(clipRopeSlide, 0.25f);
					legsUp = false;
					if (obstacleCollider != null)
					{
						obstacleCollider.enabled = true;
						obstacleCollider = null;
					}
					legUpCurrent = 0f;
				}

				// Sliding 
				if (ropeSlideCurrent >= ropeSlideLength || touchInput.swipeCurrent == TouchInput.Swipes.Down)
				{
					AudioController.Stop("Slide");
					playerLocomotion.RequestState(LocomotionStates.Fall, false);
				
					state = States.Release;
				}
				break;

		}
	}

	public override bool Exit()
	{
		touchInput.Clear();
		ropeObject.GetComponent<CapsuleCollider>().enabled = true;
		if (obstacleCollider != null)
		{
			obstacleCollider.enabled = true;
			obstacleCollider = null;
		}
		playerLocomotion.EnableCollision(true);
		return false;
	}

	public override void OnDrawGizmos()
	{
		Vector3 hitPoint = playerLocomotion.GetControllerHit().point;
		// White marks the stored target, green the point two heights below the current contact,
		// and yellow the contact itself.
		Vector3 up = hitPoint + new Vector3(0, -(playerLocomotion.GetCharacterController().height * 2), 0);
		Gizmos.color = new Color(1,1,1);
		Gizmos.DrawSphere(targetPosition, 0.2f);
		Gizmos.color = new Color(0, 1, 0);
		Gizmos.DrawSphere(up, 0.2f);
		Gizmos.color = new Color(1, 1, 0);
		Gizmos.DrawSphere(hitPoint, 0.2f);
	}
}
