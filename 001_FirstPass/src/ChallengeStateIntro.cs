/*
 * Runs the pre-race sequence for a challenge level as a four-step state machine that OnUpdate
 * drives. OnEnter builds a temporary animated camera rig on the player, colours both cameras with
 * the level background and freezes player movement. WaitForMenu then waits for the in-game UI to
 * exist before it starts the camera and player intro clips and the music. PlayIntroAnim tears the
 * rig down when the clip ends or the player taps. WaitForSwipe waits for a right swipe, and
 * LoadingUI starts the timers and ghost and hands control to ChallengeMain.
 */
using UnityEngine;
using Ixnonex.Shared;
using Ixnonex.NinjaWarrior;

public class ChallengeStateIntro : BaseState
{
	/// <summary>
	/// Steps run in the declared order, and each one advances only from OnUpdate; state has a
	/// public getter so other code can see which step is active.
	/// </summary>
	public enum State
	{
		WaitForMenu,
		PlayIntroAnim,
		WaitForSwipe,
		LoadingUI,
	}
	public State state { get; private set; }

    private GameObject artLane1;
    private GameObject artLane2;
    private GameObject artLane3;
    private GameObject artLane4;
    private GameObject artLane5;

    PlayerLocomotion playerLocomotion;
    TouchInput touchInput;

    AnimationClip animIntro;

    Camera playerCamera;
    GameObject cameraGO;

    Camera curPlayerCam;

    GameObject cameraParent;
    AnimationClip cameraIntro;

    GameObject pauseButton;
    GameObject audioPrefab;
    GameObject audioController;

    Vector3 origRot = Vector3.zero;
	
	/// <summary>
	/// The camera clip is loaded once per state object, but the player intro clip is reloaded on
	/// every OnEnter.
	/// </summary>
	public ChallengeStateIntro(int state) : base(state)
	{
		stateID = state;
        cameraIntro = (AnimationClip)Resources.Load("Animations/Old/NW_warmup_camera_001", typeof(AnimationClip));
	}
	
	public override void OnEnter()
	{
        artLane1 = GameObject.Find("Art/Lane_1");
        artLane2 = GameObject.Find("Art/Lane_2");
        artLane3 = GameObject.Find("Art/Lane_3");
        artLane4 = GameObject.Find("Art/Lane_4");
        artLane5 = GameObject.Find("Art/Lane_5");

        playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<PlayerLocomotion>();
        animIntro = (AnimationClip)Resources.Load("Animations/Old/NW_warmup_animation_001", typeof(AnimationClip));

        // Once tutorial progress passes the tutorial count, the tutorial UI camera is switched off
        // for this run.
        if (Globals.Player.Data.tutorialProgress > Globals.tutorialCount)
        {
            GameObject.Find("UITutorialCamera").SetActive(false);
        }

        curPlayerCam = GameObject.Find("Camera").GetComponent<Camera>();

        // Camera_Object is an empty pivot that carries the camera intro Animation; the IntroCamera
        // instance sits at its origin, so animating the pivot moves the camera.
        cameraParent = new GameObject("Camera_Object");
        cameraGO = (GameObject)Object.Instantiate((GameObject)Resources.Load("IntroCamera"));

        playerCamera = cameraGO.GetComponent<Camera>();
        myStateManager.SetExceptionState(GameStates.ChallengeError);        

        cameraParent.gameObject.AddComponent<Animation>();
        touchInput = playerLocomotion.gameObject.GetComponent<TouchInput>();
        cameraParent.animation.AddClip(cameraIntro, cameraIntro.name);
        Object.Destroy(cameraParent.GetComponent<Renderer>());

        cameraParent.transform.position = playerLocomotion.transform.position;

        cameraGO.transform.parent = cameraParent.transform;
        cameraGO.transform.localPosition = Vector3.zero;

        // The locomotion transform is zeroed so that the camera pivot, parented to it below,
        // animates in an unrotated frame. The avatar root, its child, gets the saved world
        // rotation back, so the character's facing does not change. PlayIntroAnim undoes this.
        origRot = playerLocomotion.transform.eulerAngles;
        playerLocomotion.transform.eulerAngles = Vector3.zero;
        PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.eulerAngles = origRot;

        cameraParent.transform.parent = playerLocomotion.transform;
        cameraParent.transform.localPosition = Vector3.zero;

        // Setup background        
        NinjaWarriorClassLib.NWRefLevelData LevelData = Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels[Globals.currentLevel];

        // Level colours are stored as 0 to 255 and scaled to 0 to 1, with alpha 0; for example
        // bgRed 255, bgGreen 128 and bgBlue 0 give roughly (1.0, 0.5, 0.0, 0).
        Color newCol = new Color(LevelData.bgRed / 255.0f, LevelData.bgGreen / 255.0f, LevelData.bgBlue / 255.0f, 0.0f);
        curPlayerCam.backgroundColor = newCol;
        playerCamera.backgroundColor = newCol;

        // Only the intro camera renders during the intro; PlayIntroAnim swaps the gameplay camera
        // back in.
        curPlayerCam.enabled = false;
        playerCamera.enabled = true;

		IxnonexDebug.Log("Now entering Challenge State Intro");

        state = State.WaitForMenu; 
		
		if (playerLocomotion != null)
        {
			// Locomotion stays disabled until the intro animation ends, so input cannot move the
			// player while the camera animates.
			playerLocomotion.enabled = false;
            Transform myTransform = GameObject.Find("ChallengeCamera").transform;

            Transform controlTransform = myTransform.Find("Control");
            Transform containerTransform = controlTransform.Find("Camera");

            myTransform = playerLocomotion.transform;

            Occlusion2DRuntime script = containerTransform.GetComponent<Occlusion2DRuntime>();
            // Asks the occlusion component on ChallengeCamera/Control/Camera to run its
            // initialisation.
            script.doInit = true;
        }

        // The ghost stays hidden through the intro; LoadingUI enables it again.
        GhostManager.Instance.DisableGhost();
	}
	
	public override void OnUpdate(float dt)
	{
		switch( state ){
			case State.WaitForMenu :
				// Polls every frame until the in-game UI menu exists. The block below runs once,
				// because state moves on to PlayIntroAnim in the same pass.
				if( MenuManager.Instance.GetMenu(MenusToDisplay.InGameUI) != null )
                {
                    cameraParent.animation.Play(cameraIntro.name);
                    if (animIntro != null) {
                        playerLocomotion.PlayAnimationClip(animIntro);
                    }
                    // Moves the audio listener from the challenge camera to the gameplay camera's
                    // object.
                    Object.Destroy(GameObject.Find("ChallengeCamera").GetComponent<AudioListener>());
                    curPlayerCam.gameObject.AddComponent<AudioListener>();

                    if(!Globals.Player.Data.isFemale) 
                        audioPrefab = (GameObject)Resources.Load("Sounds/AudioControllerGameplayMale");
                    else 
                        audioPrefab = (GameObject)Resources.Load("Sounds/AudioControllerGameplayFemale");

                    if (audioPrefab != null) 
                        audioController = (GameObject)Object.Instantiate(audioPrefab);

                    // Music depends on theme and level. In themes 0 to 2, Midoriyama levels play
                    // "Midoriyama", and theme 0 also plays it on level 0. Otherwise theme 0 plays
                    // "Forest", theme 1 "Desert" and theme 2 "Edo". Any other theme index starts
                    // no music here.
                    if (Globals.currentThemeIndex == 0)
                    {
                        if (Globals.GetCurrentLevel().midoriyama || Globals.currentLevel == 0)
                        {
                            AudioController.PlayMusic("Midoriyama");
                        }
                        else
                        {
                            AudioController.PlayMusic("Forest");
                        }
                    }
                    else if (Globals.currentThemeIndex == 1)
                    {
                        if (Globals.GetCurrentLevel().midoriyama)
                        {
                            AudioController.PlayMusic("Midoriyama");
                        }
                        else
                        {
                            AudioController.PlayMusic("Desert");
                        }
                    }
                    else if (Globals.currentThemeIndex == 2)
                    {
                        if (Globals.GetCurrentLevel().midoriyama)
                        {
                            AudioController.PlayMusic("Midoriyama");
                        }
                        else
                        {
                            AudioController.PlayMusic("Edo");
                        }
                    }


                    MenuManager.Instance.ShowMenu(MenusToDisplay.InGameUI, string.Empty);
                    state = State.PlayIntroAnim;

                    Menu_LoadingScreen.Instance.ShowHideLoadingScreen(false);

                    // The pause button stays hidden until LoadingUI starts the timers.
                    pauseButton = MenuManager.Instance.GetMenuObj(MenusToDisplay.InGameUI).transform.FindChild("NW_UI_INGAME_TOP/btn_pause").gameObject;
                    UIUtils.SetUIWidgetRecursively(pauseButton, false);
				}
                break;
            case State.PlayIntroAnim:
                if (animIntro != null)
                {

                    // Ends the intro when the clip finishes or when the player taps to skip it.
                    if ((!playerLocomotion.IsAnimationPlaying(animIntro)) || touchInput.swipeCurrent == TouchInput.Swipes.Tap)
                    {
                        // Reverses the rotation swap from OnEnter. The locomotion transform gets
                        // its saved rotation back and the avatar root returns to zero local
                        // rotation, which keeps the same world facing.
                        playerLocomotion.transform.eulerAngles = origRot;
                        PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.localEulerAngles = Vector3.zero;

                        if(Globals.Player.Data != null)
                        {
                            // Arms one of three tutorials, each only at its matching progress and
                            // level: progress 1 on any level, progress 5 on level 3, and progress
                            // 9 on level 5 of theme 1.
                            if(Globals.Player.Data.tutorialProgress == 1)
                            {
                                TutorialManager.Instance.canEnterTutorial_1 = true;
                                TutorialManager.Instance.tutorialArrow.SetActive(true);
                            }
                            else if(Globals.Player.Data.tutorialProgress == 5 && Globals.currentLevel == 3)
                            {
                                TutorialManager.Instance.canEnterTutorial_5 = true;
                                TutorialManager.Instance.tutorialArrow.SetActive(true);
                            }
                            else if(Globals.Player.Data.tutorialProgress == 9 && Globals.currentLevel == 5 && Globals.currentThemeIndex == 1)
                            {
                                TutorialManager.Instance.canEnterTutorial_9 = true;
                                TutorialManager.Instance.tutorialArrow.SetActive(true);
                            }
                        }

                        state = State.WaitForSwipe;

                        curPlayerCam.enabled = true;
                        playerCamera.enabled = false;
                        // Destroying the pivot also removes the intro camera parented under it.
                        Object.Destroy(cameraParent);

                        playerLocomotion.enabled = true;
                        // Clears touch input so that the tap which skipped the intro is not read
                        // in WaitForSwipe.
                        touchInput.Clear();
                    }
                }       
                break;
			case State.WaitForSwipe:
			// A right swipe is what starts the run.
			if (touchInput.swipeCurrent == TouchInput.Swipes.Right)
				{
					state = State.LoadingUI;
				}
				break;
			case State.LoadingUI:
			// Waits until the player timer exists before it starts anything.
			if (Globals.PlayerTimer != null)
                {
                    if (playerLocomotion.currLvl != null && playerLocomotion.currLvl.midoriyama)
                    {
                        // Midoriyama levels count down from the level's first target time divided
                        // by 10000000 and truncated; for example a target of 900000000 gives 90.
                        Globals.PlayerTimer.Init(Timer.TimerType.CountDown, (int)(playerLocomotion.currLvl.targetTimes[0] / 10000000L));
                        Globals.CourseTimer.Resume();
                    }
                    else
                    {
                        // Other levels count up from zero, and the course timer resumes only in
                        // SinglePlayer and SpecialCompetition.
                        if (Globals.mode == NinjaWarriorClassLib.Mode.SinglePlayer || Globals.mode == NinjaWarriorClassLib.Mode.SpecialCompetition)
                        {
                            Globals.CourseTimer.Resume();
                            Globals.PlayerTimer.Init(Timer.TimerType.CountUp, 0);
                        }
                        else
                        {
                            Globals.PlayerTimer.Init(Timer.TimerType.CountUp, 0);
                        }

                        // The opponent timer runs in every mode but SinglePlayer, when there is one.
                        if (Globals.mode != NinjaWarriorClassLib.Mode.SinglePlayer && Globals.OpponentTimer != null)
                        {
                            Globals.OpponentTimer.Resume();
                        }
                    }

					playerLocomotion.timerStarted = true;
                    // The ghost appears only when a replay is loaded and the player is not on
                    // tutorial step 1.
                    if (Globals.Player.Data.tutorialProgress != 1 && Globals.ghostReplay != null)
                    {
                        
                        GhostManager.Instance.EnableGhost();
                        GhostManager.Instance.ShowGhost();
                    }

                    UIUtils.SetUIWidgetRecursively(pauseButton, true);

					// With the pause button restored, control passes to the main race state.
					myStateManager.Set(GameStates.ChallengeMain);
				}
				break;
		}
	}
	
	public override void OnExit()
	{
	}
}
