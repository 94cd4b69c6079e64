/*
 * Turns the first touch into one swipe direction or tap per gesture. On desktop editors, and on
 * desktop players with no touches, the left mouse button stands in for the touch. Update tracks
 * the start and current positions, classifies the drag by angle once it is long enough, gates
 * directions by tutorial state, and publishes the result in swipeCurrent. Callers read it and call
 * Clear to consume the gesture.
 */
using UnityEngine;

/// <summary>
/// touch and keyboard input management. Peforms swipe/tap detection and store it
/// to be used by other classes
/// </summary>
public class TouchInput : MonoBehaviour {

	public enum Swipes{
		None = 0,
		Up = 1,
		Left = 2,
		Down = 3,
		Right = 4,
		Tap = 5
	}

	private Vector2 touchPosBegan = Vector2.zero;
	private Vector2 touchPosEnded = Vector2.zero;
	private bool isStarted = false;
	private bool isEnded = false;

	public  float touchDuration = 0.0f;

	private float touchDurationHold = 0.0f;
	private float touchAngle = 0.0f;
	private float distance = 0.0f;
	private float limitAngle = 0.64279f; //angle limit in radians (about 37 degrees)

	/// <summary>
	/// Holds the latest classification while the finger is down; copied to swipeCurrent on release,
	/// or mid-gesture whenever it is not None.
	/// </summary>
	private Swipes swipeComputed = Swipes.None;

	public  Swipes swipeCurrent = Swipes.None;
	public  Swipes swipePrevious = Swipes.None;

	public  long swipeTime;
	public  long swipeStartTime;

	private UISlicedSprite pointerArrow = null;

	private Vector3 endDragPosition;
	private Vector3 startDragPosition;

	void Start(){
	}

	// Update is called once per frame
	void Update () {
		Touch touch = new Touch ();

		int screenCount = Input.touchCount;
		Vector2 position = Vector2.zero;
		TouchPhase phase = TouchPhase.Stationary;
		bool isDebugInput = false;

		//Platform specific
		//Currently checks for mouse (debug input)
		if (Application.platform == RuntimePlatform.WindowsEditor ||
			(Application.platform == RuntimePlatform.WindowsPlayer && screenCount == 0) ||
			Application.platform == RuntimePlatform.OSXEditor ||
			(Application.platform == RuntimePlatform.OSXPlayer && screenCount == 0)
		) {

			// The three mouse checks run in order, so on the frame the button goes down Began
			// overrides Moved, and on release Ended overrides both.
			if (Input.GetMouseButton (0)) {
				phase = TouchPhase.Moved;
				position = Input.mousePosition;
				screenCount = 1;
				isDebugInput = true;
			}
			if (Input.GetMouseButtonDown (0)) {
				phase = TouchPhase.Began;
				position = Input.mousePosition;
				screenCount = 1;
				isDebugInput = true;
			}

			if (Input.GetMouseButtonUp (0)) {
				phase = TouchPhase.Ended;
				position = Input.mousePosition;
				screenCount = 1;
				isDebugInput = true;
			}
		} 

		//If there is no input, do nothing
		if (screenCount == 0) {
			return;
		}

		if (!isDebugInput) {
			touch = Input.GetTouch (0);
			position = touch.position;
			phase = touch.phase;
		}

		bool isCalcSwipe = false;

		switch (phase) {
		case TouchPhase.Began:
			touchPosBegan = position;
			touchPosEnded = position;

			isStarted = true;
			isEnded = false;
			touchDuration = 0.0f;
			touchDurationHold = 0.0f;

			swipeCurrent = Swipes.None;
			swipeComputed = Swipes.None;

			break;
		case TouchPhase.Moved:
			touchPosEnded = position;
			isCalcSwipe = true;
			break;
		case TouchPhase.Stationary:
			isCalcSwipe = true;
			break;
		case TouchPhase.Ended:
			touchPosEnded = position;
			isCalcSwipe = true;
			isEnded = true;
			break;
		case TouchPhase.Canceled:
			touchPosBegan = Vector2.zero;
			touchPosEnded = Vector2.zero;
			break;
		}
		// Accumulates on every frame with input, including the Began frame on which it was just
		// reset.
		touchDuration += Time.deltaTime;

		if (isCalcSwipe && isStarted) {
			Vector2 vector = touchPosEnded - touchPosBegan;
			float magnitude = vector.sqrMagnitude;

			// sqrMagnitude over 1000 means a drag longer than about 31.6 pixels is needed before a
			// direction is computed.
			if (magnitude > 1000f) {
				vector.Normalize ();
				touchAngle = Mathf.Atan2 (vector.y, vector.x);

				//drag
				startDragPosition = new Vector3 (touchPosBegan.x, touchPosBegan.y, 0);
				endDragPosition = new Vector3 (touchPosEnded.x, touchPosEnded.y, 0);
				distance = Vector3.Distance (startDragPosition, endDragPosition);

				// Atan2 gives -pi to pi with 0 pointing right, so a drag of (0, 50) gives pi/2 and
				// falls in the Up band, while (-50, 10) gives about pi - 0.2, within limitAngle of
				// pi, and matches Left.
				if (touchAngle > limitAngle && touchAngle < (Mathf.PI - limitAngle)) {
					//Arrow always up if it's not the tutorial, make sure jump is tested.
					if (TutorialManager.Instance.StartingLevel () != null) {
						// In a tutorial level Up needs tutorialProgress 1 and allowJump; outside a
						// tutorial it needs tutorialProgress other than 1, and Down and Right
						// follow the same pattern with their own flags.
						if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 1 && TutorialManager.Instance.StartingLevel ().allowJump) {
							swipeComputed = Swipes.Up;
						}
					} else {
						if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress != 1) {
							swipeComputed = Swipes.Up;
						}
					}
				} else if (touchAngle < -limitAngle && touchAngle > -(Mathf.PI - limitAngle)) {
					if (TutorialManager.Instance.StartingLevel () != null) {
						//It's in tutorial mode and either roll or slide is activated.
						if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 1) {
							if (TutorialManager.Instance.StartingLevel ().allowSlide || TutorialManager.Instance.StartingLevel ().allowRoll) {
								swipeComputed = Swipes.Down;
							}
						}
					} else {
						if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress != 1) {
							swipeComputed = Swipes.Down;
						}
					}
				} else if (touchAngle <= limitAngle && touchAngle >= -limitAngle) {
					
					//SWIPE RIGHT
					if (TutorialManager.Instance.StartingLevel () != null) {
						//It's in tutorial mode and either run or vault is activated.
						if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress == 1) {
							if (TutorialManager.Instance.StartingLevel ().allowRun || TutorialManager.Instance.StartingLevel ().allowVault) {
								swipeComputed = Swipes.Right;
							}
						}
					} else {
						//Normal gameplay
						if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress != 1) {
							swipeComputed = Swipes.Right;
						}
					}
				} else if ((Mathf.PI - touchAngle) <= limitAngle && (Mathf.PI - touchAngle) >= -limitAngle) {
					// Left is accepted only outside tutorial levels and, unlike the other
					// directions, without a tutorialProgress check.
					if (TutorialManager.Instance.StartingLevel () == null) {
						swipeComputed = Swipes.Left;
					}
				} else if ((Mathf.PI + touchAngle) <= limitAngle && (Mathf.PI + touchAngle) >= -limitAngle) {
					if (TutorialManager.Instance.StartingLevel () == null) {
						swipeComputed = Swipes.Left;
					}
				} else {
					swipeComputed = Swipes.None;
				}
			}

			// Under 10000, i.e. within 100 pixels of the start, a release becomes Tap even if a
			// direction was computed between 31.6 and 100 pixels, and only such short presses add
			// to the hold time.
			if (magnitude < 10000f) {
				if (isEnded) {
					swipeComputed = Swipes.Tap;
				}
				touchDurationHold += Time.deltaTime;
			}

			// On release the result is published and isStarted cleared, so later frames skip
			// classification until the next Began.
			if (isEnded) {
				swipeCurrent = swipeComputed;
				isStarted = false;
			} else {
				if (swipeComputed != Swipes.None) {
					swipeTime = System.DateTime.Now.Ticks;
					swipeCurrent = swipeComputed;
				}
			}
		}
	}

	public void Clear(){
		touchPosBegan = Vector2.zero;
		touchPosEnded = Vector2.zero;
		isStarted = false;
		isEnded = false;
		touchDuration = 0.0f;
		touchDurationHold = 0.0f;

		touchAngle = 0.0f;

		// Clearing keeps the consumed gesture in swipePrevious before resetting everything else.
		swipePrevious = swipeCurrent;
		swipeCurrent = Swipes.None;
		swipeComputed = Swipes.None;
	}

	public bool IsHoldJump(){
		// True once the press has stayed within 100 pixels of its start for at least 0.2 seconds
		// of frames.
		bool isHoldJump = DurationHold() >= 0.2f;
		return isHoldJump;
	}

	public bool IsEnded(){
		return isEnded;
	}

	public Vector2 TouchStart() {
		return touchPosBegan;
	}

	public Vector2 Swipe() {
		return touchPosEnded-touchPosBegan;
	}

	public float Angle(){
		return touchAngle;
	}

	public float DurationHold(){
		return touchDurationHold;
	}

	/// <summary>
	/// Pixel length of the last drag that passed the 31.6-pixel threshold; not reset by Clear.
	/// </summary>
	public float Distance(){
		return distance;
	}
}
