/*
 * Walks the player through the evolve feature as a step machine. Each Update call runs the case
 * for the current step, which either waits on a menu, a panel or an input, or acts once and moves
 * to the next step. The path runs from the stage results screen to the home menu. There every
 * button but evolve is greyed out and the menu scrolls to it. The evolve menu then shows three
 * texts, each dismissed by a tap, and the flow returns home, where the buttons are restored. Later
 * steps rely on references cached by earlier ones, so the steps must run in order.
 */
using UnityEngine;

public class EvolveTutorial {

	private Menu_Evolve evolveSelect;
	private Menu_HomeMenu homeMenu;

	private GameObject mainMenuUI;
	private GameObject inventoryItemBase;
	private GameObject rankingResultUI;
	private GameObject rankingBottomUI;
	private GameObject btnProfile;
	private GameObject btnAnotherOpp;
	private GameObject evolveButton;
	/// <summary>
	/// Widget size of the evolve button, read in DisableHomeUI; only its x is used, to offset the
	/// tutorial hand to the right of the button.
	/// </summary>
	private Vector2 evolveButtonSize;
	private GameObject homeButton;
	/// <summary>
	/// Home button size, captured in DisableResultMenu; only its x is used, for the hand offset.
	/// </summary>
	private Vector3 homeButtonSize;

	/// <summary>
	/// Each case in Update advances only to the next member. The constructor may start at
	/// WaitForHomeMenu, which skips the three results-screen steps.
	/// </summary>
	private enum Steps {
		DisableResultMenu,
		WaitForClick,
		WaitForHomeSelect,
		WaitForHomeMenu,
		DisableHomeUI,
		ShowTutorial_1,
		SelectEvolve,
		ShowTutorial_2,
		WaitForClick_2,
		ShowTutorial_3,
		WaitForClick_3,
		ShowTutorial_4,
		WaitForClick_4,
		EnableEvolveUI,
		EnableHomeUI,
		DONE
	}
	/// <summary>
	/// Hand animation timer: currSwitchTime adds up frame time, and the point and tap sprites swap
	/// each time it passes switchTime.
	/// </summary>
	private float switchTime;
	private float currSwitchTime;
	/// <summary>
	/// True while the tap sprite is the one shown.
	/// </summary>
	private bool isFingerTap;
	public bool isDone;
	private SpringPanel springPanel;
	private Steps step;

	/// <summary>
	/// Chooses the starting step from the menu on screen. From stage results it first grabs the
	/// results screen's bottom button row. Otherwise it loads the home menu references at once.
	/// </summary>
	public EvolveTutorial() {
		// only possible entrance to Evolve is from Battle Win result menu
		if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.StageResults) {
			rankingResultUI = MenuManager.Instance.GetMenu(MenusToDisplay.StageResults).GetComponent<Menu_StageResultMenu>().GetParentUI();
			if (rankingResultUI != null) {
				rankingBottomUI = rankingResultUI.transform.FindChild("btn_bottom").gameObject;
			}
			
			step = Steps.DisableResultMenu;
		} else { // if already at home menu
			LoadReferences();
			
			step = Steps.WaitForHomeMenu;
		}
		
		// With the timer at 0.5 against a 1 second period, the first swap comes about half a
		// second after the hand starts animating, and later swaps come every second.
		currSwitchTime = 0.5f;
		switchTime = 1f;
		isFingerTap = false;
	}

	public void Update() {
		// switch between tutorial.png textures to simulate animated tutorial
		if (step == Steps.WaitForHomeSelect || step == Steps.SelectEvolve) {
			currSwitchTime += Time.deltaTime;
			
			// Example: at 60 fps, a timer starting from 0 passes 1 after about 60 frames; the
			// sprites then swap and the timer restarts from 0.
			if (currSwitchTime > switchTime) {
				if (isFingerTap) {
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, true);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
					isFingerTap = false;
					currSwitchTime = 0;
				}
				else {
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialPoint, false);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, true);
					isFingerTap = true;
					currSwitchTime = 0;
				}
			}
		}

		switch(step) {
			case Steps.DisableResultMenu:
				// Repeats each frame until the results menu is the current one.
				if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.StageResults) {
					// disable restart and home button
					foreach (Transform child in rankingBottomUI.transform) {
						// Any child whose name lacks "home" loses its collider and, where it has a
						// disabled sprite, shows that instead of its normal one.
						if (!child.name.Contains("home")) {
							child.GetComponent<BoxCollider>().enabled = false;
							if (child.FindChild("spr_whitebox_disabled") != null) {
								child.FindChild("spr_whitebox_disabled").gameObject.SetActive(true);
								UIUtils.SetUIWidgetRecursively(child.FindChild("spr_whitebox_disabled").gameObject, true);
								UIUtils.SetUIWidgetRecursively(child.FindChild("spr_whitebox_off").gameObject, false);
							}
						}
						else {
							// The home button is cached but also loses its collider, so the tap
							// that dismisses the first text cannot also press it.
							homeButton = child.gameObject;
							homeButtonSize = UIUtils.GetWidgetAbsoluteDimensions(child.gameObject);
							homeButton.GetComponent<Collider>().enabled = false;
						}
					}
					
					TutorialManager.Instance.ShowTutorialText("ID_TUT_EVOLVE_01", false, true, true);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
					
					// move hand to home icon
					TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.5f, 0.5f, 1);
					currSwitchTime = 0.5f;
					// The hand sits a third of the button width right of the button's centre, e.g.
					// a 90-wide button puts it 30 units right.
					TutorialManager.Instance.tutorialHand.transform.position = homeButton.transform.position + new Vector3(homeButtonSize.x / 3f, 0, 0);

					step = Steps.WaitForClick;
				}
				break;
			case Steps.WaitForClick:
				// Any new touch, or the left mouse button being held, dismisses the text and turns
				// the home collider back on, so the next press can leave the results screen.
				if (Input.touchCount > 0) {
					Touch finger = Input.GetTouch(0);
					
					// wait for the player to tap the home icon
					if (finger.phase == TouchPhase.Began) {
						TutorialManager.Instance.HideTutorialText();
						TutorialManager.Instance.ShowTutorialText(true, false, true);
						UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
						homeButton.GetComponent<Collider>().enabled = true;
						step = Steps.WaitForHomeSelect;
					}
				}
				else if (Input.GetMouseButton(0)) {
					// wait for the player to tap the home icon
					TutorialManager.Instance.HideTutorialText();
					TutorialManager.Instance.ShowTutorialText(true, false, true);
					UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
					homeButton.GetComponent<Collider>().enabled = true;
					step = Steps.WaitForHomeSelect;
				}
			break;

			case Steps.WaitForHomeSelect:
				// Any menu other than the results screen counts as the player having pressed home.
				if (MenuManager.Instance.GetCurrentMenuEnum() != MenusToDisplay.StageResults) {
					TutorialManager.Instance.HideTutorialText();
					step = Steps.WaitForHomeMenu;
				}
				break;

			case Steps.WaitForHomeMenu:
				// Finds Menu_HomeMenu on the current menu, retrying each frame while that menu is
				// null or lacks it, then waits for its isDone flag.
				if (homeMenu != null) {
					// wait for load in
					if (homeMenu.isDone) {
						step = Steps.DisableHomeUI;
					}
				}
				else {
					if (MenuManager.Instance.GetCurrentMenu() != null) {
						homeMenu = MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_HomeMenu>();
						if (homeMenu != null) {
							LoadReferences();
						}
					}
				}
				break;

			case Steps.DisableHomeUI:
				// disable all buttons on the home ui
				foreach (Transform child in mainMenuUI.transform) {
					if (!child.name.Equals("btn_i_evolve")) {
						child.GetComponent<Collider>().enabled = false;
						foreach (Transform subChild in child) {
							if (subChild.name.Contains("disabled")) {
								subChild.gameObject.SetActive(true);
								if (child.name.Contains("single_player")) {
									foreach (Transform part in subChild) {
										part.gameObject.SetActive(true);
									}
								}
							}
							else if (subChild.name.Contains("off")) {
								subChild.gameObject.SetActive(false);
							}
						}
					}
					else {
						// The evolve button keeps its collider and is forced to its normal look,
						// then cached with its size for the hand and the scroll.
						foreach (Transform subChild in child) {
							if (subChild.name.Contains("disabled")) {
								subChild.gameObject.SetActive(false);
							}
							else if (subChild.name.Contains("off")) {
								subChild.gameObject.SetActive(true);
							}
						}
						
						evolveButton = child.gameObject;
						evolveButtonSize = UIUtils.GetWidgetAbsoluteDimensions(evolveButton);
					}
				}
				
				// Caches the inventory menu's item table; its active children are locked in
				// ShowTutorial_2 and unlocked in EnableEvolveUI.
				inventoryItemBase = MenuManager.Instance.GetMenu(MenusToDisplay.Inventory).GetComponent<Menu_Enhance>().gameObject;
				if (inventoryItemBase != null) {
					inventoryItemBase = inventoryItemBase.transform.FindChild("NW_UI_ITEM_MENU_BASE/parent_Cycler/pnl_Cycler/tbl_Cycler").gameObject;
				}
				
				// MoveMenu needs evolveButton, so it can only run after the loop above has found
				// it.
				MoveMenu();	
				evolveButton.GetComponent<UIDragPanelContents>().enabled = false;
				
				// disable all UI from home
				TopBar.instance.GreyTopBar(true);
				TutorialManager.Instance.AllowMessageButton(false);
				step = Steps.ShowTutorial_1;
				break;
			
			case Steps.ShowTutorial_1:
				// The first pass fetches the SpringPanel that MoveMenu started. Later passes wait
				// for it to switch itself off, so the hand is placed on the button's final,
				// scrolled position.
				if(springPanel != null) {
					if (!springPanel.enabled) {
						// move hand to select evolve
						TutorialManager.Instance.ShowTutorialText("ID_TUT_EVOLVE_02", false, false, true);
						UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
						TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.5f, 0.5f, 1);
						TutorialManager.Instance.tutorialHand.transform.position 
							= evolveButton.transform.position + new Vector3(evolveButtonSize.x / 2.5f, 0, 0);
						step = Steps.SelectEvolve;
					}
				}
				else {
					springPanel = mainMenuUI.GetComponent<SpringPanel>();
				}
				break;
			
			case Steps.SelectEvolve:
				// wait until evolve select screen
				if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.EvolveMenu) {
					// Looked up once, on the first frame the evolve menu is current, then polled
					// until it has finished drawing.
					if (evolveSelect == null) {
						evolveSelect = MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_Evolve>();
					}
					
					if (evolveSelect.IsFinishedDrawing()) {
						TutorialManager.Instance.HideTutorialText();
						step = Steps.ShowTutorial_2;
					}
				}
				break;

			case Steps.ShowTutorial_2:
				TopBar.instance.GreyTopBar(true);
				// Turns off the colliders of the active item entries, so the taps that dismiss
				// texts 03 to 05 cannot pick an item.
				foreach (Transform child in inventoryItemBase.transform) {
					if (child.gameObject.activeSelf) {
						child.GetComponent<Collider>().enabled = false;
					}
				}
				TutorialManager.Instance.ShowTutorialText("ID_TUT_EVOLVE_03", false, true, true);
				step = Steps.WaitForClick_2;
				break;

			case Steps.WaitForClick_2:
				// A new touch or a fresh mouse press hides the text and moves on; the next two
				// texts repeat this pattern.
				if (Input.touchCount > 0) {
					Touch finger = Input.GetTouch(0);
					
					if (finger.phase == TouchPhase.Began) {
						TutorialManager.Instance.HideTutorialText();
						step = Steps.ShowTutorial_3;
					}
				}
				else if (Input.GetMouseButtonDown(0)) {
					TutorialManager.Instance.HideTutorialText();
					step = Steps.ShowTutorial_3;
				}
				break;

			case Steps.ShowTutorial_3:
				TutorialManager.Instance.ShowTutorialText("ID_TUT_EVOLVE_04", false, true, true);
				step = Steps.WaitForClick_3;
				break;

			case Steps.WaitForClick_3:
				if (Input.touchCount > 0) {
					Touch finger = Input.GetTouch(0);
					
					if (finger.phase == TouchPhase.Began) {
						TutorialManager.Instance.HideTutorialText();
						step = Steps.ShowTutorial_4;
					}
				}
				else if (Input.GetMouseButtonDown(0)) {
					TutorialManager.Instance.HideTutorialText();
					step = Steps.ShowTutorial_4;
				}
				break;
			
			case Steps.ShowTutorial_4:
				TutorialManager.Instance.ShowTutorialText("ID_TUT_EVOLVE_05", false, true, true);
				step = Steps.WaitForClick_4;
				break;
			
			case Steps.WaitForClick_4:
				if (Input.touchCount > 0) {
					Touch finger = Input.GetTouch(0);
					
					if (finger.phase == TouchPhase.Began) {
						TutorialManager.Instance.HideTutorialText();
						// Stored tutorial progress is advanced here, once, as the last evolve text
						// is dismissed.
						TutorialManager.Instance.ProgressTutorial();
						step = Steps.EnableEvolveUI;
					}
				}
				else if (Input.GetMouseButtonDown(0)) {
					TutorialManager.Instance.HideTutorialText();
					TutorialManager.Instance.ProgressTutorial();
					step = Steps.EnableEvolveUI;
				}
				break;
			
			case Steps.EnableEvolveUI:
				TopBar.instance.GreyTopBar(false);
				// Re-enables colliders only on the item entries that are active at this moment.
				foreach (Transform child in inventoryItemBase.transform) {
					if (child.gameObject.activeSelf) {
						child.GetComponent<Collider>().enabled = true;
					}
				}
				step = Steps.EnableHomeUI;
				break;

			case Steps.EnableHomeUI:
				// wait for transition back to main menu
				if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.HomeMenu) {
					// enable all other buttons
					foreach (Transform child in mainMenuUI.transform) {
						child.GetComponent<Collider>().enabled = true;
						if (!child.name.Contains("dojo")) {
							foreach (Transform part in child) {
								if (part.name.Contains("disabled")) {
									part.gameObject.SetActive(false);
									UIUtils.SetUIWidgetRecursively(part.gameObject, false);
								}
								else if (part.name.Contains("off")) {
									part.gameObject.SetActive(true);
									UIUtils.SetUIWidgetRecursively(part.gameObject, true);
								}
							}
						}
					}

					TopBar.instance.GreyTopBar(false);
					TutorialManager.Instance.AllowMessageButton(true);
					// Undoes the drag locks set in DisableHomeUI and MoveMenu.
					evolveButton.GetComponent<UIDragPanelContents>().enabled = true;
					mainMenuUI.GetComponent<UIDraggablePanel>().enabled = true;
					
					step = Steps.DONE;
				}
				break;

			case Steps.DONE:
				// Checks every frame until the saved tutorial state reports done, then advances
				// stored tutorial progress and raises isDone.
				if (TutorialManager.Instance.saveTutorial.isDone) {
					TutorialSteps.IncTutorialProgress();
					isDone = true;
				}
				break;
		}
	}

	/// <summary>
	/// Reads the home menu's main panel from the menu manager's stored menu, so it works before the
	/// home menu is current.
	/// </summary>
	public void LoadReferences() {
		// get references int the next menu
		mainMenuUI = MenuManager.Instance.GetMenu(MenusToDisplay.HomeMenu).GetComponent<Menu_HomeMenu>().GetMainMenuParent();
	}

	/// <summary>
	/// Converts the evolve button's world position into the panel's local space, replaces x with
	/// 220 and springs the panel to the negated point at strength 5. Only y follows the button,
	/// e.g. a button at local (800, -40, 0) sends the panel to (-220, 40, 0). Panel dragging stays
	/// off until EnableHomeUI.
	/// </summary>
	private void MoveMenu() {
		Vector3 pos = mainMenuUI.transform.worldToLocalMatrix.MultiplyPoint3x4(evolveButton.transform.position);
		pos.x = 220f;
		SpringPanel.Begin(mainMenuUI, -pos, 5.0f);
		mainMenuUI.GetComponent<UIDraggablePanel>().enabled = false;
	}
}
