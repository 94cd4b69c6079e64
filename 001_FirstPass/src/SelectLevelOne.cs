/*
 * Drives a step-by-step tutorial that leads the player from the home menu's single-player button,
 * through the stage map and the first level's popup, to the pre-game boost screen. The owner calls
 * Update once per frame, and each call runs one case of the step switch. Most cases move on only
 * when a menu reports it is ready, or when the player touches or clicks. Menus are looked up in
 * the constructor, and buttons are captured in earlier steps for use in later ones, so the steps
 * must run in enum order. While a press is expected, Update swaps the tutorial point and tap
 * widgets about once a second, and outside code signals the final click through levelSelected.
 */
using UnityEngine;

public class SelectLevelOne
{
    /// <summary>
    /// Update moves through these in the listed order. The numbers in the ShowTutorial_ names are
    /// labels, not positions: ShowTutorial_4 runs right after SelectSinglePlayer.
    /// </summary>
    private enum Steps
    {
        DisableMainUI,
        ShowTutorial_1,
        SelectSinglePlayer,

        ShowTutorial_4,
        WaitForClick,
        FingerMap,
        DisableStageUI,

        ShowTutorial_2,
        SelectStage,

        DisablePreGameUI,
        ShowTutorial_3,
        WaitForTouch,
        SelectGoToGame,

        DONE
    }

    GameObject mainMenuUI = null;
    GameObject stageSelectUI = null;
    GameObject chooseBoostUI = null;
    GameObject spButton = null;
    Vector2 spButtonSize;
    GameObject playButton = null;
    Vector2 playButtonSize;
    GameObject startButton;
    Vector2 startButtonSize;
    GameObject goToGameButton;
    Vector3 goToGameButtonSize;
    Menu_Map menuMap = null;
    GameObject levelNode = null;
    GameObject globalLeaderButton = null;
    UILabel globalLeaderLabel = null;
    GameObject friendLeaderButton = null;
    UILabel friendLeaderLabel = null;

    /// <summary>
    /// switchTime is the interval in seconds between point/tap swaps, and currSwitchTime is the
    /// running timer. Several steps reset the timer to 0.5, so the first swap comes about half a
    /// second later.
    /// </summary>
    float switchTime, currSwitchTime;
    /// <summary>
    /// True while the tap widget is shown and the point widget hidden; it flips at every swap.
    /// </summary>
    bool isFingerTap;

    private Menu_Map stageSelect = null;
    /// <summary>
    /// Set from outside; SelectGoToGame waits for it before raising isDone.
    /// </summary>
    public bool levelSelected;
    /// <summary>
    /// Raised in SelectGoToGame once levelSelected is true; no step clears it.
    /// </summary>
    public bool isDone { get; private set; }
    Menu_ChooseBoostInventory chooseBoostMenu = null;

    Steps step = Steps.DisableMainUI;

    /// <summary>
    /// Fetches the home, boost and stage-select menus from MenuManager once, so those menus must
    /// already exist when the tutorial is built. The go-to-game button size cached here places the
    /// hand and arrow in ShowTutorial_3.
    /// </summary>
    public SelectLevelOne()
    {
        mainMenuUI = MenuManager.Instance.GetMenu(MenusToDisplay.HomeMenu).GetComponent<Menu_HomeMenu>().GetMainMenuParent();
        chooseBoostMenu = MenuManager.Instance.GetMenu(MenusToDisplay.BoostAvatarEditor).GetComponent<Menu_ChooseBoostInventory>();
        menuMap = MenuManager.Instance.GetMenu(MenusToDisplay.StageSelect).GetComponent<Menu_Map>();
        // The item menu base is located by its exact child name under the boost menu's parent UI.
        chooseBoostUI = chooseBoostMenu.GetParentUI().transform.Find("NW_UI_ITEM_MENU_BASE").gameObject;

        goToGameButton = chooseBoostMenu.GetGoToGameButton();
        goToGameButtonSize = UIUtils.GetWidgetAbsoluteDimensions(goToGameButton);

        if (chooseBoostUI != null)
        {
            startButton = chooseBoostMenu.GetGoToGameButton();
            if (startButton != null)
            {
                startButtonSize = UIUtils.GetWidgetAbsoluteDimensions(startButton);
            }
        }

        stageSelectUI = MenuManager.Instance.GetMenuObj(MenusToDisplay.StageSelect);
        stageSelect = stageSelectUI.GetComponent<Menu_Map>();
        // The timer starts at 0.5 against a 1-second interval, so the first swap comes about half
        // a second after an animated step begins.
        switchTime = 1f;
        currSwitchTime = 0.5f;
        isFingerTap = false;
        levelSelected = false;
        isDone = false;
    }

    /// <summary>
    /// Called once per frame. It first advances the point/tap animation for the listed steps, then
    /// runs the case for the current step. A case that changes step does so at its end, so the new
    /// step's work starts on the next frame.
    /// </summary>
    public void Update()
    {
        // Only the steps where the player is expected to press something animate the finger; other
        // steps leave both widgets as they are.
        if (step == Steps.SelectSinglePlayer ||
            step == Steps.DisablePreGameUI ||
            step == Steps.SelectGoToGame ||
            step == Steps.FingerMap ||
            step == Steps.SelectStage)
        {
            currSwitchTime += Time.deltaTime;
            // Example: from a start of 0.5 with frames of 0.016 s, the threshold is passed after
            // about 32 frames. The timer then restarts at 0, so later swaps come roughly every
            // second.
            if (currSwitchTime > switchTime)
            {
                if (isFingerTap)
                {
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, true);
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                    isFingerTap = false;
                    currSwitchTime = 0f;
                }
                else
                {
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, true);
                    isFingerTap = true;
                    currSwitchTime = 0f;
                }
            }
        }

        switch (step)
        {
            case Steps.DisableMainUI:

                // Every home menu child other than the single-player button that has a collider
                // becomes unclickable. It also gets its disabled look: its 'disabled' subchildren
                // are shown and its 'off' subchildren hidden. The single-player button is kept
                // instead, with its size cached for placing the hand.
                foreach (Transform child in mainMenuUI.transform)
                {
                    if (!child.name.Equals("btn_a_single_player"))
                    {
                        if (child.GetComponent<Collider>() != null)
                        {
                            child.GetComponent<Collider>().enabled = false;
                            foreach (Transform subChild in child)
                            {
                                if (subChild.name.Contains("disabled"))
                                {
                                    subChild.gameObject.SetActive(true);
                                }
                                else if (subChild.name.Contains("off"))
                                {
                                    subChild.gameObject.SetActive(false);
                                }
                            }
                        }
                    }
                    else
                    {
                        spButton = child.gameObject;
                        spButtonSize = UIUtils.GetWidgetAbsoluteDimensions(spButton);
                    }
                }

                // Turns off drag forwarding on the single-player button, so touching it does not
                // scroll the menu panel.
                spButton.GetComponent<UIDragPanelContents>().enabled = false;

                // Greys the top bar and blocks the message button while the tutorial runs.
                TopBar.instance.GreyTopBar(true);
                TutorialManager.Instance.AllowMessageButton(false);
                step = Steps.ShowTutorial_1;
                break;

            case Steps.ShowTutorial_1:
                // Shows the first text and places the half-scale hand a third of the button's
                // width right of its centre, and the arrow 0.8 of the width to the left and 5 back
                // in z. For example, a 300-wide button puts the hand 100 right and the arrow 240
                // left.
                TutorialManager.Instance.ShowTutorialText("ID_TUT_SELECT_LEVEL_01", false, false, true);
                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                TutorialManager.Instance.tutorialHand.transform.position =
                    spButton.transform.position + new Vector3(spButtonSize.x / 3, 0, 0);
                TutorialManager.Instance.tutorialArrow.transform.position =
                    spButton.transform.position - new Vector3(spButtonSize.x / 1.25f, 0, 5);

                step = Steps.SelectSinglePlayer;
                break;
            case Steps.SelectSinglePlayer:
                // stageSelect is normally set by the constructor. If it is null, it is taken from
                // whatever menu is current, and the step then waits for that map to report IsDone.
                if (stageSelect == null)
                {
                    stageSelect = MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_Map>();
                }
                else if (stageSelect.IsDone())
                {
                    TutorialManager.Instance.HideTutorialText();

                    // Re-applies the single-player drag lock and the top-bar grey once the map
                    // reports done.
                    spButton.transform.GetComponent<UIDragPanelContents>().enabled = false;

                    TopBar.instance.GreyTopBar(true);

                    step = Steps.ShowTutorial_4;
                }
                break;
            case Steps.ShowTutorial_4:
                // Waits until the stage map is both the current menu and finished. It then shows
                // the second text and stops map dragging, so the first level node stays where the
                // hand will point.
                if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.StageSelect && menuMap.IsDone())
                {
                    TutorialManager.Instance.ShowTutorialText("ID_TUT_SELECT_LEVEL_02", false, true, true);
                    menuMap.DisableDragging();
                    step = Steps.WaitForClick;
                }
                break;
            case Steps.WaitForClick:
                // A new touch, or the left mouse button being held, moves on; both branches do the
                // same work. The hand goes 30 right and 10 down from the node returned by
                // GetLevelNode(0, 0), and the timer restarts at 0.5 for FingerMap.
                if (Input.touchCount > 0)
                {
                    Touch touch = Input.GetTouch(0);
                    if (touch.phase == TouchPhase.Began)
                    {
                        levelNode = menuMap.GetLevelNode(0, 0).gameObject;
                        step = Steps.FingerMap;
                        TutorialManager.Instance.HideTutorialText();
                        TutorialManager.Instance.tutorialHand.transform.position = (levelNode.transform.position + new Vector3(30.0f, -10.0f, 0.0f));
                        TutorialManager.Instance.ShowTutorialText(true, false, true);
                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                        currSwitchTime = 0.5f;
                    }
                }
                else if (Input.GetMouseButton(0))
                {
                    levelNode = menuMap.GetLevelNode(0, 0).gameObject;
                    step = Steps.FingerMap;
                    TutorialManager.Instance.HideTutorialText();
                    TutorialManager.Instance.tutorialHand.transform.position = (levelNode.transform.position + new Vector3(30.0f, -10.0f, 0.0f));
                    TutorialManager.Instance.ShowTutorialText(true, false, true);
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                    currSwitchTime = 0.5f;
                }
                break;
            case Steps.FingerMap:
                // Advances once the map reports a level popup showing. DisableStageUI checks the
                // same condition again before touching the popup.
                if (menuMap.IsPopupShowing())
                {
                    TutorialManager.Instance.HideTutorialText();

                    step = Steps.DisableStageUI;
                }
                break;

            case Steps.DisableStageUI:
                if (menuMap.IsPopupShowing())
                {
                    // Among the popup's btn_stage children, the close button becomes unclickable.
                    // Both ranking buttons switch to their disabled labels and lose their
                    // colliders. The play button is captured with its size for placing the hand,
                    // and any other child is left alone.
                    foreach (Transform child in menuMap.GetLevelPopup().transform.Find("btn_stage"))
                    {
                        if (child.name.Equals("btn_close_popup"))
                        {
                            child.GetComponent<Collider>().enabled = false;
                        }
                        else if (child.name.Equals("btn_friends_dojo_ranking"))
                        {
                            friendLeaderButton = child.gameObject;
                            UIUtils.SetUIWidgetRecursively(friendLeaderButton.transform.Find("lbl_friends_dojo_member").gameObject, ((false)));
                            UIUtils.SetUIWidgetRecursively(friendLeaderButton.transform.Find("lbl_friends_dojo_member_disabled").gameObject, ((true)));
                            friendLeaderButton.transform.Find("lbl_friends_dojo_member_disabled").gameObject.SetActive(true);
                            friendLeaderButton.GetComponent<Collider>().enabled = false;
                        }
                        else if (child.name.Equals("btn_leaderboard"))
                        {
                            globalLeaderButton = child.gameObject;
                            UIUtils.SetUIWidgetRecursively(globalLeaderButton.transform.Find("lbl_top_players").gameObject, ((false)));
                            UIUtils.SetUIWidgetRecursively(globalLeaderButton.transform.Find("lbl_top_players_disabled").gameObject, ((true)));
                            globalLeaderButton.transform.Find("lbl_top_players_disabled").gameObject.SetActive(true);
                            globalLeaderButton.GetComponent<Collider>().enabled = false;
                        }
                        else if (child.name.Equals("btn_play"))
                        {
                            playButton = child.gameObject;
                            playButtonSize = UIUtils.GetWidgetAbsoluteDimensions(child.gameObject);
                        }
                    }

                    TutorialManager.Instance.ShowTutorialText(true, false, true);
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                    currSwitchTime = 0.5f;
                    // The hand goes a third of the play button's width right of its centre.
                    // playButton must have been found in the loop above.
                    TutorialManager.Instance.tutorialHand.transform.position =
                        playButton.transform.position + new Vector3(playButtonSize.x / 3, 0, 0);

                    step = Steps.SelectStage;
                }
                break;

            case Steps.SelectStage:
                // The boost editor becoming the current menu is taken as the player having pressed
                // play.
                if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.BoostAvatarEditor)
                {
                    TutorialManager.Instance.HideTutorialText();
                    step = Steps.DisablePreGameUI;
                }
                break;
            case Steps.DisablePreGameUI:
                // Waits for the boost menu to be current and finished drawing before disabling its
                // tabs.
                if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.BoostAvatarEditor && chooseBoostMenu.IsFinishedDrawing())
                {
                    chooseBoostMenu.DisableAllTabs();

                    step = Steps.ShowTutorial_3;
                }
                break;
            case Steps.ShowTutorial_3:
                // Places the hand and arrow half the go-to-game button's width right of its
                // centre, with the hand 5 further in z; a width of 200 gives an offset of 100. The
                // timer starts at 0, so the first swap in SelectGoToGame comes about a second in.
                TutorialManager.Instance.ShowTutorialText("ID_TUT_SELECT_LEVEL_03", false, false, true);
                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                TutorialManager.Instance.tutorialHand.transform.position =
                        goToGameButton.transform.position + new Vector3(goToGameButtonSize.x / 2, 0, 5);
                TutorialManager.Instance.tutorialArrow.transform.position =
                        goToGameButton.transform.position + new Vector3(goToGameButtonSize.x / 2, 0, 0);
                currSwitchTime = 0;
                step = Steps.WaitForTouch;
                break;
            case Steps.WaitForTouch:
                // As in WaitForClick, a new touch or a held left mouse button moves on. It hides
                // the tutorial girl, shows the hand without the tap frame and restarts the timer
                // at 0.5.
                if (Input.touchCount > 0)
                {
                    Touch touch = Input.GetTouch(0);
                    if (touch.phase == TouchPhase.Began)
                    {
                        step = Steps.SelectGoToGame;
                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialGirl, false);
                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialHand, true);
                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                        currSwitchTime = 0.5f;
                    }
                }
                else if (Input.GetMouseButton(0))
                {
                    step = Steps.SelectGoToGame;
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialGirl, false);
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialHand, true);
                    UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                    currSwitchTime = 0.5f;
                }
                break;
            case Steps.SelectGoToGame:
                // Once outside code sets levelSelected, the boost tabs are restored, the hand
                // returns to full scale and isDone is raised. The step is not changed, so this
                // case repeats on each later frame while Update is still called.
                if (levelSelected)
                {
                    chooseBoostMenu.UnGreyBoostTabs();
                    TutorialManager.Instance.tutorialHand.transform.localScale = Vector3.one;

                    isDone = true;
                }
                break;
        }
    }
}
