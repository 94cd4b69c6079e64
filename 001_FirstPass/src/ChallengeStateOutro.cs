/*
 * Plays the end-of-level sequence after a run. OnEnter decides win or loss, picks a random
 * celebration or defeat clip, swaps to an outro camera attached to the player and colours it with
 * the level background. On Midoriyama levels it first drops the player onto the ground below.
 * OnUpdate waits until the clip has played through, then shows the matching results menu once.
 * OnExit clears the in-game UI instance unless the next state is the title screen.
 */
using UnityEngine;
using Ixnonex.Shared;
using Ixnonex.NinjaWarrior;
using System;
using NinjaWarriorClassLib;

public class ChallengeStateOutro : BaseState
{
	PlayerLocomotion playerLocomotion;
    TouchInput touchInput;

    AnimationClip animOutro;

    GameObject endLevelGO;
    Camera endCamera;
    Camera outroCamera;

    Transform stagePosition;

    GameObject inGameUI;
    GameObject pauseButton;
	GameObject enduranceBar;

	NWLeaderboardDisplayData entryData;

    System.Random rand;

    Camera curPlayerCam;

    GameObject cameraParent;
    GameObject cameraGO;

    bool won;
    /// <summary>
    /// Guards OnUpdate so that the results menu is shown only once per entry.
    /// </summary>
    bool onceOnly;

	public ChallengeStateOutro(int state) : base(state)
	{
		stateID = state;
	}
	
	public override void OnEnter()
	{
        rand = new System.Random();

        onceOnly = false;

        playerLocomotion = PlayerAvatarManager.Instance.PlayerAvatar.Root.transform.parent.GetComponent<PlayerLocomotion>();

        inGameUI = MenuManager.Instance.GetMenu(MenusToDisplay.InGameUI).GetComponent<Menu_InGame>().GetParentUI();
        enduranceBar = inGameUI.transform.FindChild("NW_UI_INGAME_ENDURANCE_BAR").gameObject;
        pauseButton = inGameUI.transform.FindChild("NW_UI_INGAME_TOP/btn_pause").gameObject;

        curPlayerCam = GameObject.Find("Camera").GetComponent<Camera>();

        cameraParent = new GameObject("Camera_Object");
        cameraGO = (GameObject)UnityEngine.Object.Instantiate((GameObject)Resources.Load("OutroCamera"));

        outroCamera = cameraGO.transform.FindChild("OutroCamera").GetComponent<Camera>();
        myStateManager.SetExceptionState(GameStates.ChallengeError);

        cameraGO.transform.position = playerLocomotion.transform.position;
        // The outro camera rig is parented to the player at zero local offset, so its camera
        // animation plays around the player.
        cameraGO.transform.parent = playerLocomotion.transform;
        cameraGO.transform.localPosition = Vector3.zero;

        entryData = null;

        // Holds the personal best for this level, keyed by the level ID as a string, and stays
        // null when there is none.
        if (playerLocomotion.currLvl != null && LeaderboardManager.Leaderboard.personalLeaderBoard.ContainsKey(playerLocomotion.currLvl.levelID.ToString()))
        {
            entryData = LeaderboardManager.Leaderboard.personalLeaderBoard[playerLocomotion.currLvl.levelID.ToString()];
        }

        touchInput = playerLocomotion.gameObject.GetComponent<TouchInput>();
        touchInput.Clear();

        Menu_StageResultMenu results = MenuManager.Instance.GetMenu(MenusToDisplay.StageResults).GetComponent<Menu_StageResultMenu>();
        results.gameObject.transform.GetComponent<UIPanel>().enabled = true;
        pauseButton.SetActive(false);

        if (Globals.mode == Mode.SinglePlayer || Globals.mode == Mode.SpecialCompetition)
        {
            // No previous record or current attempt is faster than before.
            if (entryData == null || (long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000f) < entryData.leaderboardData.courseTime)
            {
                won = true;
                // rand.Next(1, 4) yields 1 to 3, so the clip is one of NW_celebration_001 to
                // NW_celebration_003; the defeat branches pick the same way.
                animOutro = playerLocomotion.transform.FindChild("Avatar").animation["NW_celebration_00" + rand.Next(1, 4)].clip;
            }
            else
            {
                won = false;
                animOutro = playerLocomotion.transform.FindChild("Avatar").animation["NW_defeat_00" + rand.Next(1, 4)].clip;
            }
        }
        else
        {
            // In other modes the opponent's course time is divided by 10000 before the comparison.
            // For example, 123450000 gives 12345, and a player at 12.3456 (12345) ties and loses,
            // since the test is greater-or-equal.
            if ((long)(Globals.PlayerTimer.GetCurrentTimeRaw() * 1000f) >= Globals.multiplayerOpponent.oppStageData.courseTime / 10000)
            {
                won = false;
                animOutro = playerLocomotion.transform.FindChild("Avatar").animation["NW_defeat_00" + rand.Next(1, 4)].clip;
            }
            else
            {
                won = true;
                animOutro = playerLocomotion.transform.FindChild("Avatar").animation["NW_celebration_00" + rand.Next(1, 4)].clip;

                if (Globals.mode == Mode.Multiplayer)
                {
                    // Only wins in Mode.Multiplayer count towards the multiplayer victories
                    // achievement.
                    AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.MultiPlayerVictories, 1);
                }
            }
        }


        // The sound, the player clip and the camera animation play only when the clip lookup
        // returned a clip.
        if (animOutro != null) {
            if (won)
                AudioController.Play("Celebrate");
            else
                AudioController.Play("Lose");

            playerLocomotion.PlayAnimationClip(animOutro);
            cameraGO.GetComponent<Animation>().animation.Play("NW_lvl_end_camera_anim_001");
        }

        // New background
        NWRefLevelData LevelData = Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].levels[Globals.currentLevel];

        Color newCol = new Color(LevelData.bgRed / 255.0f, LevelData.bgGreen / 255.0f, LevelData.bgBlue / 255.0f, 0.0f);
        outroCamera.backgroundColor = newCol;

        myStateManager.SetExceptionState(GameStates.ChallengeError);
        IxnonexDebug.Log("Now entering Challenge State Outro");

        // Hide Endurance before Results Menu pops up
        UIUtils.SetUIWidgetRecursively( enduranceBar, false );

        // Planting character on the ground
        if (Globals.GetCurrentLevel().midoriyama)
        {
            Ray ray = new Ray(playerLocomotion.transform.position, Vector3.down);
            RaycastHit hit;
            hit = new RaycastHit();

            // Casts up to 200 units downward. On a hit the player moves to x 0 at the height of
            // the hit object's transform, not the hit point, and the gameplay camera is brought to
            // the same height.
            if (Physics.Raycast(playerLocomotion.transform.position, Vector3.down, out hit, 200.0f))
            {
                playerLocomotion.transform.position = new Vector3(0.0f, hit.collider.gameObject.transform.position.y, playerLocomotion.transform.position.z);

                curPlayerCam.transform.position = new Vector3(curPlayerCam.transform.position.x, playerLocomotion.transform.position.y, curPlayerCam.transform.position.z);
            }
        }        

        // Only the outro camera renders from here on.
        curPlayerCam.enabled = false;
        outroCamera.enabled = true;
	}
	
	public override void OnUpdate(float dt)
	{

        // normalizedTime reaches 1 once the outro clip has played through, and onceOnly stops the
        // body from running again after that.
        if (playerLocomotion.currLvl != null && animOutro != null && playerLocomotion.AnimationComponent[animOutro.name].normalizedTime >= 1.0 && !onceOnly)
        {
            
            onceOnly = true;
            // Midoriyama runs in single or special modes get their own results menu; other runs
            // get StageResults with "sp" or "mp".
            if (Globals.mode == Mode.SinglePlayer || Globals.mode == Mode.SpecialCompetition)
            {
                if (playerLocomotion.currLvl != null && playerLocomotion.currLvl.midoriyama)
                {
                    MenuManager.Instance.ShowMenu(MenusToDisplay.MidoriyamaStageResult, string.Empty);
                }
                else
                {
                    MenuManager.Instance.ShowMenu(MenusToDisplay.StageResults, "sp");
                }
            }else
            {
                MenuManager.Instance.ShowMenu(MenusToDisplay.StageResults, "mp");
            }

            // The player is stopped and flagged to show results, and input is cleared so that no
            // earlier touch reaches the menu.
            playerLocomotion.SetMoveDir(Vector3.zero);
            playerLocomotion.showResults = true;

            touchInput.Clear();
        }
	}
	
	public override void OnExit()
	{
        // Clears the in-game UI instance on exit to any state except the title state.
        if (myStateManager.GetNextID() != (int)GameStates.TitleState)
        {
            InGameUI.instance = null;
        }		
	}
}
