/*
 * Runs the first chance tutorial as a step machine driven by Update, one case per call, each
 * waiting on a condition or acting once and moving on. It waits for the home menu, greys every
 * main-menu button but the chance one, scrolls to it and points at it. In the chance selection
 * menu it greys the daily button and points at the rare one. It then waits for the public
 * rewardSelected flag, restores the selection menu and advances tutorial progress; IsDone reports
 * completion.
 */
using UnityEngine;

public class FirstChance {

	private GameObject mainMenuUI;
	private GameObject gachaUI;
	private GameObject gachaButton;
	private GameObject rareChanceButton;
	private Vector3 gachaButtonSize;
	private Vector3 rareChanceButtonSize;
	private SpringPanel springPanel;
	private Menu_ChanceSelection gachaSelect;
	private bool isDone;
	/// <summary>
	/// This class only clears it; SelectChanceBox waits for it to become true.
	/// </summary>
	public bool rewardSelected;
	private float switchTime;
	private float currSwitchTime;
	private bool isFingerTap;

	private GameObject dailyButton;
	private GameObject eventButton;

	private Menu_HomeMenu homeMenu;

	private enum Steps {
		WaitToLoad,
		DisableMainUI,
		ShowTutorial_1,
		SelectChance,
		DisableGachaUI,
		ShowTutorial_2,
		SelectPremium,
		DisableChanceBoxes,
		ShowTutorial_3,
		SelectChanceBox,
		DONE
	}
	
	private Steps step;

	/// <summary>
	/// Both panels come from the menu manager's stored menus, so they exist before either menu is
	/// shown. With isFingerTap true and the timer at 0.5, the first swap, half a second in, shows
	/// the pointing sprite.
	/// </summary>
	public FirstChance() {
		mainMenuUI = MenuManager.Instance.GetMenu(MenusToDisplay.HomeMenu).GetComponent<Menu_HomeMenu>().GetMainMenuParent();
		gachaUI = MenuManager.Instance.GetMenu(MenusToDisplay.ChanceSelection).GetComponent<Menu_ChanceSelection>().GetParentUI();
		
		step = Steps.WaitToLoad;
		isDone = false;
		rewardSelected = false;
		switchTime = 1f;
		currSwitchTime = 0.5f;
		isFingerTap = true;
	}

	public void Update() {
		// switch between tutorial.png textures to simulate animated tutorial
		if (step == Steps.SelectChance || step == Steps.SelectPremium || step == Steps.SelectChanceBox) {
			currSwitchTime += Time.deltaTime;
			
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
			case Steps.WaitToLoad:
				// Fetches Menu_HomeMenu from the current menu, retrying while it is absent, then
				// waits for its isDone.
				if (homeMenu != null) {
					if (homeMenu.isDone) {
						step = Steps.DisableMainUI;
					}
				}
				else {
					homeMenu = MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_HomeMenu>();
				}
				break;

			case Steps.DisableMainUI:
				foreach (Transform child in mainMenuUI.transform) {
					// Every child but btn_f_chance loses its collider and shows its disabled look;
					// the chance button shows its normal look and is cached with its size.
					if (!child.name.Equals("btn_f_chance")) {
						child.GetComponent<Collider>().enabled = false;
						foreach (Transform part in child) {
							
							if (part.name.Contains("disabled")) {
								part.gameObject.SetActive(true);
							}
							else if (part.name.Contains("off")) {
								part.gameObject.SetActive(false);
							}
						}
					}
					else {
						gachaButton = child.gameObject;
						gachaButtonSize = UIUtils.GetWidgetAbsoluteDimensions(gachaButton);
						
						foreach (Transform part in gachaButton.transform) {
							if (part.name.Contains("disabled")) {
								part.gameObject.SetActive(false);
							}
							else if (part.name.Contains("off")) {
								part.gameObject.SetActive(true);
							}
						}
					}
				}
				// MoveMenu needs gachaButton, which is found in the loop above.
				MoveMenu();
				TopBar.instance.GreyTopBar(true);
				gachaButton.GetComponent<UIDragPanelContents>().enabled = false;
				TutorialManager.Instance.AllowMessageButton(false);
				step = Steps.ShowTutorial_1;
				break;
			
			case Steps.ShowTutorial_1:
				// Waits for the scroll started by MoveMenu to finish before placing the hand and
				// arrow.
				if (springPanel != null) {
					if (!springPanel.enabled) {
						// move hand to next button
						TutorialManager.Instance.ShowTutorialText("ID_TUT_FIRST_CHANCE_01", false, false, true);
						UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
						TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
						TutorialManager.Instance.tutorialHand.transform.position 
							= gachaButton.transform.position + new Vector3(gachaButtonSize.x / 3f, 0, 0);
						// The arrow goes 0.8 of the button width to the left (1/1.25) and 5 lower
						// in z, e.g. a 100-wide button puts it 80 units left.
						TutorialManager.Instance.tutorialArrow.transform.position
							= gachaButton.transform.position - new Vector3(gachaButtonSize.x / 1.25f, 0, 5);
						step = Steps.SelectChance;
					}
				}
				else {
					springPanel = mainMenuUI.GetComponent<SpringPanel>();
				}
				break;

			case Steps.SelectChance:
				// While the home menu is current this lookup yields null, so it repeats until the
				// selection menu is up, then IsDone is polled. Zeroing the timer delays the next
				// hand swap by a full second.
				if (gachaSelect == null) {
					gachaSelect = MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_ChanceSelection>();
				}
				else if(gachaSelect.IsDone()) {
					step = Steps.DisableGachaUI;
					currSwitchTime = 0;
				}
				break;

			case Steps.DisableGachaUI:
				// disable bottom UI
				TopBar.instance.GreyTopBar(true);
				// This call also caches rareChanceButton and its size, which the next step reads,
				// so it must run first.
				DisableChanceSelect(true);
				step = Steps.ShowTutorial_2;
				break;

			case Steps.ShowTutorial_2:
				// hand next to premium chance
				TutorialManager.Instance.ShowTutorialText("ID_TUT_FIRST_CHANCE_02", false, false, true);
				UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
				TutorialManager.Instance.tutorialHand.transform.position 
						= rareChanceButton.transform.position + new Vector3(rareChanceButtonSize.x / 3f, 0, 0);
				TutorialManager.Instance.tutorialArrow.transform.position
						= rareChanceButton.transform.position - new Vector3(rareChanceButtonSize.x / 1.25f, 0, 5);

				step = Steps.SelectPremium;
				break;

			case Steps.SelectPremium:
				// wait for the user to next to next tutorial until a choice is given
				if (MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_Chance>() != null) {
					step = Steps.DisableChanceBoxes;
				}
				break;
			
			case Steps.DisableChanceBoxes:
				TutorialManager.Instance.HideTutorialText();
				step = Steps.SelectChanceBox;
				break;
			
			case Steps.SelectChanceBox:
				// wait for the user to select a chance box
				if (rewardSelected) {
					step = Steps.DONE;
				}
				break;

			case Steps.DONE:
				// The selection menu is restored and progress advanced only while stored progress
				// is 3 or below; otherwise an error is logged. isDone is set either way.
				if (Ixnonex.NinjaWarrior.Globals.Player.Data.tutorialProgress <= 3) {
					DisableChanceSelect(false);
					UIUtils.SetUIWidgetRecursively(MenuManager.Instance.GetMenuObj(MenusToDisplay.ChanceSelection), false);
					TutorialSteps.IncTutorialProgress();
				}
				else {
					IxnonexDebug.LogError("Tutorial is not lined up!");
				}
				isDone = true;
				break;
		}
	}

	public bool IsDone() {
		return isDone;
	}

	/// <summary>
	/// Same scroll as in the evolve tutorial: panel x goes to -220 and y follows the button;
	/// dragging is not switched off here.
	/// </summary>
	private void MoveMenu() {
		Vector3 pos = mainMenuUI.transform.worldToLocalMatrix.MultiplyPoint3x4(gachaButton.transform.position);
		pos.x = 220f;
		SpringPanel.Begin(mainMenuUI, -pos, 5.0f);
	}

	/// <summary>
	/// true greys the daily button: its collider is turned off and its labels, coin sprite and
	/// whitebox sprites turn grey. false turns them white and re-enables the collider. btn_event is
	/// skipped, btn_rare's whitebox is always white, and any other child is left untouched.
	/// </summary>
	private void DisableChanceSelect(bool grayOut) {
		Color color;
		
		if (grayOut) {
			color = Color.grey;
		}
		else {
			color = Color.white;
		}
		
		// disable select menu buttons
		foreach (Transform child in gachaUI.transform) {
			if (child.name.Equals("btn_daily")) {
				child.GetComponent<Collider>().enabled = !grayOut;
				foreach (Transform part in child) {
					if (part.GetComponent<UILabel>() != null) {
						part.GetComponent<UILabel>().color = color;
					}
					else if (part.name.Equals("spr_img_coins")) {
						part.GetComponent<UISprite>().color = color;
					}
					else if (part.name.Contains("whitebox")) {
						part.GetComponent<UISlicedSprite>().color = color;
					}
				}
			}
			else if (child.name.Equals("btn_event")) {
				continue;
			}
			else if (child.name.Equals("btn_rare")) {
				rareChanceButton = child.gameObject;
				rareChanceButtonSize = UIUtils.GetWidgetAbsoluteDimensions(child.gameObject);
				// excluded
				rareChanceButton.transform.FindChild("spr_whitebox").GetComponent<UISlicedSprite>().color = Color.white;
			}
		}
	}
}
