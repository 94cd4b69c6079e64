/*
 * Runs a scripted dojo tutorial as a state machine, advanced by an owner that calls Update once
 * per frame until isDone turns true. The constructor picks the entry point. From the stage results
 * screen it first greys out every bottom button except home and waits for a tap; otherwise it
 * starts by waiting for the home menu. On the home menu it locks every button but btn_j_dojo,
 * springs the panel to that button and points the tutorial hand at it. Once the dojo profile menu
 * opens, it shows a last message, restores the home UI and waits for TutorialManager's saved state
 * to finish.
 */
using UnityEngine;

public class DojoTutorial
{
	/// <summary>
	/// Filled the first frame the dojo profile menu is current; while it stays null, SelectEvolve
	/// keeps looking it up.
	/// </summary>
	private Menu_DojoProfile dojoSelect;
	private Menu_HomeMenu homeMenu;

	private GameObject mainMenuUI;
	private GameObject rankingResultUI;
	private GameObject rankingBottomUI;
	private GameObject btnProfile, btnAnotherOpp;

	/// <summary>
	/// Found while DisableHomeUI walks the home buttons; MoveMenu, the hand placement and
	/// EnableHomeUI all depend on it being set there.
	/// </summary>
	GameObject dojoButton;
	private Vector2 evolveButtonSize;

	/// <summary>
	/// Set only when the tutorial starts from the results screen, where it is the bottom child
	/// whose name contains "home".
	/// </summary>
	GameObject homeButton;
	private Vector3 homeButtonSize;

	/// <summary>
	/// Blink timer for the hand: currSwitchTime gathers seconds, and once it passes switchTime the
	/// hand swaps between its point and tap poses.
	/// </summary>
	private float switchTime, currSwitchTime;
	private bool isFingerTap;
	public bool isDone;

	/// <summary>
	/// Looked up lazily after MoveMenu starts SpringPanel.Begin; its enabled flag going false is
	/// taken to mean the scroll has settled.
	/// </summary>
	SpringPanel springPanel;

	/// <summary>
	/// Steps run in declaration order; the results-screen entry starts at DisableResultMenu, and
	/// the home entry skips ahead to WaitForHomeMenu.
	/// </summary>
	private Steps step;
	private enum Steps
	{
		DisableResultMenu,
		WaitForClick,
		WaitForHomeSelect,
		WaitForHomeMenu,
		DisableHomeUI,
		ShowTutorial_1,
		SelectEvolve,
		ShowTutorial_2,
		WaitForClick_2,
		EnableHomeUI,
		DONE,
	}

	public DojoTutorial ()
	{
		if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.StageResults) {
			rankingResultUI = MenuManager.Instance.GetMenu (MenusToDisplay.StageResults).GetComponent<Menu_StageResultMenu> ().GetParentUI ();
			if (rankingResultUI != null) {
				// rankingBottomUI stays null if the parent UI is missing, and DisableResultMenu
				// then dereferences it.
				rankingBottomUI = rankingResultUI.transform.FindChild ("btn_bottom").gameObject;
			}
			step = Steps.DisableResultMenu;
		} else {
			LoadReferences ();
			step = Steps.WaitForHomeMenu;
		}

		// Starting at 0.5 with a 1 s switch time makes the first pose swap come after half a
		// second, and every later swap after a full second.
		currSwitchTime = 0.5f;
		switchTime = 1.0f;
		isFingerTap = false;
	}

	public void Update ()
	{
		// The hand blinks only in the two steps where the player must press a real button.
		if (step == Steps.WaitForHomeSelect || step == Steps.SelectEvolve) {
			currSwitchTime += Time.deltaTime;

			if (currSwitchTime > switchTime) {
				if (isFingerTap) {
					UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialPoint, true);
					UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, false);
					isFingerTap = false;
					currSwitchTime = 0;
				} else {
					UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialPoint, false);
					UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, true);
					isFingerTap = true;
					currSwitchTime = 0;
				}
			}
		}

		switch (step) {
		case Steps.DisableResultMenu:
			if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.StageResults) {
				foreach (Transform child in rankingBottomUI.transform) {
					// Every bottom button except home loses its collider; the disabled sprite is
					// only shown when the button has a spr_whitebox_disabled child.
					if (!child.name.Contains ("home")) {
						child.GetComponent<BoxCollider> ().enabled = false;
						if (child.FindChild ("spr_whitebox_disabled") != null) {
							child.FindChild ("spr_whitebox_disabled").gameObject.SetActive (true);
							UIUtils.SetUIWidgetRecursively (child.FindChild ("spr_whitebox_disabled").gameObject, true);
							UIUtils.SetUIWidgetRecursively (child.FindChild ("spr_whitebox_off").gameObject, false);
						}
					} else {
						homeButton = child.gameObject;
						homeButtonSize = UIUtils.GetWidgetAbsoluteDimensions (child.gameObject);
						// Home is also blocked until the message is dismissed in WaitForClick.
						homeButton.GetComponent<Collider> ().enabled = false;
					}
				}
				TutorialManager.Instance.ShowTutorialText ("ID_TUT_DOJO_01", false, true, true);
				UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, false);
				TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3 (0.5f, 0.5f, 1f);
				currSwitchTime = 0.5f;
				TopBar.instance.GreyTopBar (true);

				// The hand sits a third of the button's width right of its centre, e.g. 100 units
				// for a 300-wide button.
				TutorialManager.Instance.tutorialHand.transform.position = homeButton.transform.position + new Vector3 (homeButtonSize.x / 3f, 0, 0);

				step = Steps.WaitForClick;
			}
			break;
		case Steps.WaitForClick:
			// A touch counts only on its Began frame, but a mouse button counts on any frame it is
			// held.
			if (Input.touchCount > 0) {
				Touch touch = Input.GetTouch (0);
				if (touch.phase == TouchPhase.Began) {	
					TutorialManager.Instance.HideTutorialText ();
					TutorialManager.Instance.ShowTutorialText (true, false, true);
					UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, false);
					// Home's collider comes back only after this tap, so the tap that closes the
					// message doesn't reach the button.
					homeButton.GetComponent<Collider> ().enabled = true;

					step = Steps.WaitForHomeSelect;
				}
			} else if (Input.GetMouseButton (0)) {
				TutorialManager.Instance.HideTutorialText ();
				TutorialManager.Instance.ShowTutorialText (true, false, true);
				UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, false);

				homeButton.GetComponent<Collider> ().enabled = true;
				step = Steps.WaitForHomeSelect;
			}
			break;
		case Steps.WaitForHomeSelect:
			// Leaving the results screen by any route is taken as home having been selected.
			if (MenuManager.Instance.GetCurrentMenuEnum () != MenusToDisplay.StageResults) {
				TutorialManager.Instance.HideTutorialText ();
				step = Steps.WaitForHomeMenu;
			}
			break;
		case Steps.WaitForHomeMenu:
			// The home menu component is searched on the current menu each frame until found;
			// after that the step waits for its isDone flag.
			if (homeMenu != null) {
				if (homeMenu.isDone) {
					step = Steps.DisableHomeUI;
				}
			} else if (MenuManager.Instance.GetCurrentMenu () != null) {
				homeMenu = MenuManager.Instance.GetCurrentMenu ().GetComponent<Menu_HomeMenu> ();
				if (homeMenu != null) {
					LoadReferences ();
				}
			}
			break;
		case Steps.DisableHomeUI:
			// Runs in a single frame: every child but btn_j_dojo loses its collider, with its
			// "disabled" sprites shown and "off" sprites hidden; the dojo button gets the
			// opposite.
			foreach (Transform child in mainMenuUI.transform) {
				if (!child.name.Equals ("btn_j_dojo")) {
					child.GetComponent<Collider> ().enabled = false;

					foreach (Transform grandchild in child) {
						if (grandchild.name.Contains ("disabled")) {
							grandchild.gameObject.SetActive (true);
							// The single_player button's disabled sprite also has children that
							// need to be switched on one by one.
							if (child.name.Contains ("single_player")) {
								foreach (Transform bgchild in grandchild) {
									bgchild.gameObject.SetActive (true);
								}
							}
						} else if (grandchild.name.Contains ("off")) {
							grandchild.gameObject.SetActive (false);
						}
					}
				} else {
					foreach (Transform grandchild in child) {
						if (grandchild.name.Contains ("disabled")) {
							grandchild.gameObject.SetActive (false);
						} else if (grandchild.name.Contains ("off")) {
							grandchild.gameObject.SetActive (true);
						}
					}
					dojoButton = child.gameObject;
					evolveButtonSize = UIUtils.GetWidgetAbsoluteDimensions (dojoButton);
				}
			}
			MoveMenu ();
			// With panel dragging off (MoveMenu) and the dojo button's drag contents off, the
			// player can't scroll the button out of the hand's reach.
			dojoButton.GetComponent<UIDragPanelContents> ().enabled = false;
			TopBar.instance.GreyTopBar (true);
			TutorialManager.Instance.AllowMessageButton (false);
			step = Steps.ShowTutorial_1;
			break;
		case Steps.ShowTutorial_1:
			if (springPanel != null) {
				if (!springPanel.enabled) {
					TutorialManager.Instance.ShowTutorialText ("ID_TUT_DOJO_02", false, false, true);
					UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, false);
					TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3 (0.5f, 0.5f, 1f);
					// Offset is width / 2.5, e.g. 100 units for a 250-wide button.
					TutorialManager.Instance.tutorialHand.transform.position = dojoButton.transform.position + new Vector3 (evolveButtonSize.x / 2.5f, 0, 0);
					step = Steps.SelectEvolve;
				}
			} else {
				springPanel = mainMenuUI.GetComponent<SpringPanel> ();
			}
			break;
		case Steps.SelectEvolve:
			if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.DojoProfile && dojoSelect == null) {
				dojoSelect = MenuManager.Instance.GetCurrentMenu ().GetComponent<Menu_DojoProfile> ();
				if (dojoSelect != null) {
					TutorialManager.Instance.HideTutorialText ();
					step = Steps.ShowTutorial_2;
				}
			}
			break;
		case Steps.ShowTutorial_2:
			// Runs for one frame, then hands off to WaitForClick_2.
			TopBar.instance.GreyTopBar (true);
			TutorialManager.Instance.ShowTutorialText ("ID_TUT_DOJO_03", false, true, true);
			step = Steps.WaitForClick_2;
			break;
		case Steps.WaitForClick_2:
			if (Input.touchCount > 0) {
				Touch touch = Input.GetTouch (0);
				if (touch.phase == TouchPhase.Began) {	
					TutorialManager.Instance.HideTutorialText ();
					// ProgressTutorial is called before the home UI is restored, and DONE later
					// waits on the saved state it leads to.
					TutorialManager.Instance.ProgressTutorial ();
					TopBar.instance.GreyTopBar (false);
					step = Steps.EnableHomeUI;
				}
			} else if (Input.GetMouseButton (0)) {
				TutorialManager.Instance.HideTutorialText ();
				TutorialManager.Instance.ProgressTutorial ();
				TopBar.instance.GreyTopBar (false);
				step = Steps.EnableHomeUI;
			}
			break;
		case Steps.EnableHomeUI:
			// Restoring waits until the player is back on the home menu, since mainMenuUI belongs
			// to that menu.
			if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.HomeMenu) {
				// Turns every collider back on, then restores normal sprites on all buttons except
				// those named with "evolve" or "dojo".
				foreach (Transform child in mainMenuUI.transform) {
					child.GetComponent<Collider> ().enabled = true;
					if (!child.name.Contains ("evolve") && !child.name.Contains ("dojo")) {
						foreach (Transform grandchild in child) {
							if (grandchild.name.Contains ("disabled")) {
								grandchild.gameObject.SetActive (false);

								UIUtils.SetUIWidgetRecursively (grandchild.gameObject, false);

							} else if (grandchild.name.Contains ("off")) {
								grandchild.gameObject.SetActive (true);

								UIUtils.SetUIWidgetRecursively (grandchild.gameObject, true);
							}
						}
					}
				}
				TopBar.instance.GreyTopBar (false);
				TutorialManager.Instance.AllowMessageButton (true);
				dojoButton.GetComponent<UIDragPanelContents> ().enabled = true;
				mainMenuUI.GetComponent<UIDraggablePanel> ().enabled = true;
				step = Steps.DONE;
			}
			break;
		case Steps.DONE:
			// DONE polls every frame until the tutorial save reports done; only then is progress
			// counted and isDone raised.
			if (TutorialManager.Instance.saveTutorial.isDone) {
				TutorialSteps.IncTutorialProgress ();
				TutorialManager.Instance.HideTutorialText ();
				isDone = true;
			}
			break;
		}
	}

	/// <summary>
	/// Resolves mainMenuUI from the home menu registered with MenuManager, whether or not that menu
	/// is current.
	/// </summary>
	public void LoadReferences ()
	{
		mainMenuUI = MenuManager.Instance.GetMenu (MenusToDisplay.HomeMenu).GetComponent<Menu_HomeMenu> ().GetMainMenuParent ();
	}

	private void MoveMenu ()
	{
		// Converts the dojo button's world position into the panel's local space and pins x to
		// 220. For example, local (600, -40) becomes (220, -40), and the panel is sprung toward
		// (-220, 40) with strength 5.
		Vector3 panelBase = mainMenuUI.transform.worldToLocalMatrix.MultiplyPoint3x4 (dojoButton.transform.position);
		panelBase.x = 220;
		SpringPanel.Begin (mainMenuUI, -panelBase, 5f);
		mainMenuUI.GetComponent<UIDraggablePanel> ().enabled = false;
	}

}
