/*
 * Runs a scripted enhance tutorial as a state machine, advanced by an owner that calls Update once
 * per frame until isDone turns true. Starting from the Midoriyama results screen, it first greys
 * out every bottom button except home and waits for a tap; from anywhere else it starts by waiting
 * for the home menu. On the home menu it locks every button but btn_h_enhance, springs the panel
 * to it and points the hand there. Once the enhance menu has finished drawing, it locks the
 * inventory item cells and steps through three tap-to-dismiss messages. It then unlocks the cells,
 * restores the home UI once the player returns, and waits for TutorialManager's saved state to
 * finish.
 */
using UnityEngine;

public class EnhanceTutorial
{
	private Menu_Enhance enhanceSelect;
	private Menu_HomeMenu homeMenu;

	/// <summary>
	/// Home menu button panel, loaded in the constructor when starting on the home menu, or later
	/// in WaitForHomeMenu.
	/// </summary>
	GameObject mainMenuUI;
	/// <summary>
	/// Ends up as the tbl_Cycler table under the inventory menu; its active children are the item
	/// cells whose colliders are toggled.
	/// </summary>
	GameObject inventoryItemBase;
	private GameObject rankingResultUI;
	private GameObject rankingBottomUI;
	private GameObject btnProfile, btnAnotherOpp;

	GameObject enhanceButton;
	Vector2 enhanceButtonSize;
	GameObject homeButton;
	Vector3 homeButtonSize;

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

	private Steps step;
	/// <summary>
	/// Steps run in declaration order; the results entry starts at DisableResultMenu, and any other
	/// entry skips ahead to WaitForHomeMenu.
	/// </summary>
	private enum Steps
	{
		DisableResultMenu,
		WaitForClick,
		WaitForHomeSelect,
		WaitForHomeMenu,
		DisableHomeUI,
		ShowTutorial_1,
		SelectEnhance,
		ShowTutorial_2,
		WaitForClick_2,
		ShowTutorial_3,
		WaitForClick_3,
		ShowTutorial_4,
		WaitForClick_4,
		EnableEnhanceUI,
		EnableHomeUI,
		DONE,
	}

	public EnhanceTutorial ()
	{
		// On any menu other than these two, neither reference is loaded here; mainMenuUI is picked
		// up once WaitForHomeMenu finds the home menu.
		if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.HomeMenu) {
			LoadReferences ();
		} else if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.MidoriyamaStageResult) {
			rankingResultUI = MenuManager.Instance.GetMenu (MenusToDisplay.MidoriyamaStageResult).GetComponent<Menu_MidoriyamaResultMenu> ().gameObject;
			if (rankingResultUI != null) {
				rankingBottomUI = rankingResultUI.transform.FindChild ("btn_bottom").gameObject;
			}
		}
		if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.MidoriyamaStageResult) {
			step = Steps.DisableResultMenu;
		} else  {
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
		if (step == Steps.WaitForHomeSelect || step == Steps.SelectEnhance) {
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
			if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.MidoriyamaStageResult) {
				foreach (Transform child in rankingBottomUI.transform) {
					// Each non-home bottom button is expected to have a BoxCollider and off, on
					// and disabled sprite children; only the disabled one is left visible.
					if (!child.name.Contains ("home")) {
						child.GetComponent<BoxCollider> ().enabled = false;
						UIUtils.SetUIWidgetRecursively (child.FindChild ("spr_whitebox_off").gameObject, false);
						UIUtils.SetUIWidgetRecursively (child.FindChild ("spr_whitebox_on").gameObject, false);
						UIUtils.SetUIWidgetRecursively (child.FindChild ("spr_whitebox_disabled").gameObject, true);
					} else {
						homeButton = child.gameObject;
						homeButtonSize = UIUtils.GetWidgetAbsoluteDimensions (child.gameObject);
						homeButton.GetComponent<Collider> ().enabled = false;
					}
				}
				TutorialManager.Instance.ShowTutorialText ("ID_TUT_ENHANCE_01", false, true, true);
				UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, false);
				TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3 (0.5f, 0.5f, 1f);
				currSwitchTime = 0.5f;

				// The hand sits a third of the button's width right of its centre, e.g. 100 units
				// for a 300-wide button.
				TutorialManager.Instance.tutorialHand.transform.position = homeButton.transform.position + new Vector3 (homeButtonSize.x / 3f, 0, 0);

				step = Steps.WaitForClick;
			}
			break;
		case Steps.WaitForClick:
			// A touch counts only on its Began frame, but here a mouse button counts on any frame
			// it is held.
			if (Input.touchCount > 0) {
				Touch touch = Input.GetTouch (0);
				if (touch.phase == TouchPhase.Began) {	
					TutorialManager.Instance.HideTutorialText ();
					TutorialManager.Instance.ShowTutorialText (true, false, true);
					UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, false);
					homeButton.GetComponent<Collider> ().enabled = true;

					step = Steps.WaitForHomeSelect;
				}
			} else if (Input.GetMouseButton (0)) {
				TutorialManager.Instance.HideTutorialText ();
				TutorialManager.Instance.ShowTutorialText (true, false, true);
				UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, false);
				// Home's collider comes back only after this tap, so the tap that closes the
				// message doesn't reach the button.
				homeButton.GetComponent<Collider> ().enabled = true;
				step = Steps.WaitForHomeSelect;
			}
			break;
		case Steps.WaitForHomeSelect:
			// Leaving the results screen by any route is taken as home having been selected.
			if (MenuManager.Instance.GetCurrentMenuEnum () != MenusToDisplay.MidoriyamaStageResult) {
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
			// Runs in a single frame: every child but btn_h_enhance loses its collider, with its
			// "disabled" sprites shown and "off" sprites hidden; the enhance button gets the
			// opposite.
			foreach (Transform child in mainMenuUI.transform) {
				if (!child.name.Equals ("btn_h_enhance")) {
					child.GetComponent<Collider> ().enabled = false;

					foreach (Transform grandchild in child) {
						if (grandchild.name.Contains ("disabled")) {
							grandchild.gameObject.SetActive (true);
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
					enhanceButton = child.gameObject;
					enhanceButtonSize = UIUtils.GetWidgetAbsoluteDimensions (enhanceButton);
				}
			}
			// The enhance component is fetched from the menu registered as Inventory, then
			// narrowed to the cycler table that holds the item cells.
			inventoryItemBase = MenuManager.Instance.GetMenu (MenusToDisplay.Inventory).GetComponent<Menu_Enhance> ().gameObject;
			if (inventoryItemBase != null) {
				inventoryItemBase = inventoryItemBase.transform.FindChild ("NW_UI_ITEM_MENU_BASE/parent_Cycler/pnl_Cycler/tbl_Cycler").gameObject;
			}
			MoveMenu ();
			// With panel dragging off (MoveMenu) and the enhance button's drag contents off, the
			// player can't scroll the button out of the hand's reach.
			enhanceButton.GetComponent<UIDragPanelContents> ().enabled = false;
			TopBar.instance.GreyTopBar (true);
			TutorialManager.Instance.AllowMessageButton (false);
			step = Steps.ShowTutorial_1;
			break;
		case Steps.ShowTutorial_1:
			if (springPanel != null) {
				if (!springPanel.enabled) {
					TutorialManager.Instance.ShowTutorialText ("ID_TUT_ENHANCE_02", false, false, true);
					UIUtils.SetUIWidgetRecursively (TutorialManager.Instance.tutorialTap, false);
					TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3 (0.5f, 0.5f, 1f);
					// Offset is width / 2.5, e.g. 100 units for a 250-wide button.
					TutorialManager.Instance.tutorialHand.transform.position = enhanceButton.transform.position + new Vector3 (enhanceButtonSize.x / 2.5f, 0, 0);
					step = Steps.SelectEnhance;
				}
			} else {
				springPanel = mainMenuUI.GetComponent<SpringPanel> ();
			}
			break;
		case Steps.SelectEnhance:
			// The menu component is cached on the first EnhanceMenu frame, but the step waits
			// until it reports drawing finished, so its item cells exist before they are locked.
			if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.EnhanceMenu) {
				if (enhanceSelect == null) {
					enhanceSelect = MenuManager.Instance.GetCurrentMenu ().GetComponent<Menu_Enhance> ();
				}
				if (enhanceSelect.IsFinishedDrawing ()) {
					TutorialManager.Instance.HideTutorialText ();
					step = Steps.ShowTutorial_2;
				}
			}
			break;
		case Steps.ShowTutorial_2:
			TopBar.instance.GreyTopBar (true);
			// Only cells active at this moment lose their colliders; EnableEnhanceUI re-enables by
			// the same activeSelf test.
			foreach (Transform child in inventoryItemBase.transform) {
				if (child.gameObject.activeSelf) {
					child.GetComponent<Collider> ().enabled = false;
				}
			}
			TutorialManager.Instance.ShowTutorialText ("ID_TUT_ENHANCE_03", false, true, true);
			step = Steps.WaitForClick_2;
			break;
		case Steps.WaitForClick_2:
			if (Input.touchCount > 0) {
				Touch touch = Input.GetTouch (0);
				if (touch.phase == TouchPhase.Began) {	
					TutorialManager.Instance.HideTutorialText ();
					step = Steps.ShowTutorial_3;
				}
			} else if (Input.GetMouseButtonDown (0)) {
				TutorialManager.Instance.HideTutorialText ();
				step = Steps.ShowTutorial_3;
			}
			break;
		case Steps.ShowTutorial_3:
			TutorialManager.Instance.ShowTutorialText ("ID_TUT_ENHANCE_04", false, true, true);
			step = Steps.WaitForClick_3;
			break;
		case Steps.WaitForClick_3:
			if (Input.touchCount > 0) {
				Touch touch = Input.GetTouch (0);
				if (touch.phase == TouchPhase.Began) {	
					TutorialManager.Instance.HideTutorialText ();
					step = Steps.ShowTutorial_4;
				}
			} else if (Input.GetMouseButtonDown (0)) {
				TutorialManager.Instance.HideTutorialText ();
				step = Steps.ShowTutorial_4;
			}
			break;
		case Steps.ShowTutorial_4:
			TutorialManager.Instance.ShowTutorialText ("ID_TUT_ENHANCE_05", false, true, true);
			step = Steps.WaitForClick_4;
			break;
		case Steps.WaitForClick_4:
			if (Input.touchCount > 0) {
				Touch touch = Input.GetTouch (0);
				if (touch.phase == TouchPhase.Began) {	
					TutorialManager.Instance.HideTutorialText ();
					// ProgressTutorial is called after the last message; DONE later waits on the
					// saved state it leads to.
					TutorialManager.Instance.ProgressTutorial ();
					step = Steps.EnableEnhanceUI;
				}
			} else if (Input.GetMouseButtonDown (0)) {
				TutorialManager.Instance.HideTutorialText ();
				TutorialManager.Instance.ProgressTutorial ();
				step = Steps.EnableEnhanceUI;
			}
			break;
		case Steps.EnableEnhanceUI:
			// Runs at once, without waiting on the menu, and hands off to EnableHomeUI in the same
			// frame's step change.
			TopBar.instance.GreyTopBar (false);
			foreach (Transform child in inventoryItemBase.transform) {
				if (child.gameObject.activeSelf) {
					child.GetComponent<Collider> ().enabled = true;
				}
			}
			step = Steps.EnableHomeUI;
			break;
		case Steps.EnableHomeUI:
			// Restoring waits until the player is back on the home menu, since mainMenuUI belongs
			// to that menu.
			if (MenuManager.Instance.GetCurrentMenuEnum () == MenusToDisplay.HomeMenu) {
				foreach (Transform child in mainMenuUI.transform) {
					child.GetComponent<Collider> ().enabled = true;
					// Sprites are restored for every button except those named with "evolve" or
					// "dojo"; every collider is turned back on.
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
				enhanceButton.GetComponent<UIDragPanelContents> ().enabled = true;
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
		// Converts the enhance button's world position into the panel's local space and pins x to
		// 220. For example, local (500, -60) becomes (220, -60), and the panel is sprung toward
		// (-220, 60) with strength 5.
		Vector3 panelBase = mainMenuUI.transform.worldToLocalMatrix.MultiplyPoint3x4 (enhanceButton.transform.position);
		panelBase.x = 220;
		SpringPanel.Begin (mainMenuUI, -panelBase, 5f);
		mainMenuUI.GetComponent<UIDraggablePanel> ().enabled = false;
	}
}
