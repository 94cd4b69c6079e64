/*
 * Runs a frame-by-frame tutorial that leads the player from the home menu to the inventory, has
 * them pick and equip an avatar item, then returns to the home menu and restores its buttons.
 * Update is called each frame and executes one case of the step switch. Waiting cases advance when
 * a menu finishes drawing, a panel spring stops, outside code sets itemSelected or itemEquipped,
 * or the player touches or clicks. Buttons and sizes captured in earlier steps are reused by later
 * ones, so the step order is required. The point and tap widgets alternate about once a second
 * during the three selection steps, and IsDone reports completion.
 */
using UnityEngine;

public class SettingAvatar
{
    /// <summary>
    /// Update walks these in the listed order, each case setting the next.
    /// </summary>
    private enum Steps
    {
        WaitForMainMenu,
        DisableMainMenuUI,
        ShowTutorial_1,
        SelectInventory,
        DisableInventoryUI,
        ShowTutorial_2,
        SelectAvatarPart,
        ShowTutorial_3,
        SelectEquip,
        EnableHomeUI,
        ShowTutorial_4,
        WaitClick,
        DONE
    }

    /// <summary>
    /// Set only in the DONE step and read through IsDone.
    /// </summary>
    bool isDone;
    /// <summary>
    /// Both flags are set from outside: SelectAvatarPart waits on itemSelected and SelectEquip
    /// waits on itemEquipped.
    /// </summary>
    public bool itemEquipped;
    public bool itemSelected;

    private GameObject mainMenuUI;
    private GameObject inventoryUI = null;
    private GameObject inventoryButton;
    private Vector3 inventoryButtonSize;
    private GameObject avatarButton;
    private Vector3 avatarButtonSize;
    private GameObject equipButton;
    private Vector3 equipButtonSize;
    private Menu_HomeMenu homeMenu = null;

    /// <summary>
    /// Fetched from the home menu parent after MoveMenu starts a spring. ShowTutorial_1 treats the
    /// component being disabled as the scroll having stopped.
    /// </summary>
    private SpringPanel springPanel = null;
    private Menu_PlayerInventory menuInventory = null;

    /// <summary>
    /// Timer and interval for the point/tap swap. The 0.5 start makes the first swap come about
    /// half a second after the animation begins.
    /// </summary>
    private float currSwitchTime, switchTime;
    private bool isFingerTap;

    private Steps step = Steps.WaitForMainMenu;

    /// <summary>
    /// Fetches the home and inventory menus from MenuManager when built, so both menus must already
    /// exist. The inventory item base is found by its child name.
    /// </summary>
    public SettingAvatar()
    {
        mainMenuUI = MenuManager.Instance.GetMenu(MenusToDisplay.HomeMenu).GetComponent<Menu_HomeMenu>().GetMainMenuParent();
        menuInventory = MenuManager.Instance.GetMenu(MenusToDisplay.Inventory).GetComponent<Menu_PlayerInventory>();
        inventoryUI = menuInventory.transform.Find("NW_UI_ITEM_MENU_BASE").gameObject;
        isDone = false;
        itemEquipped = false;
        currSwitchTime = 0.5f;
        switchTime = 1f;
        isFingerTap = false;
        itemSelected = false;
    }

    /// <summary>
    /// First runs the point/tap swap for the selection steps, then the case for the current step. A
    /// step change takes effect on the next frame.
    /// </summary>
    public void Update()
    {
        if (step == Steps.SelectInventory ||
            step == Steps.SelectAvatarPart ||
            step == Steps.SelectEquip)
        {
            currSwitchTime += Time.deltaTime;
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
            case Steps.WaitForMainMenu:
                // homeMenu is fetched lazily from the current menu, and the step then waits for
                // its isDone flag. If the current menu has no Menu_HomeMenu, GetComponent yields
                // null and the lookup repeats next frame.
                if (homeMenu != null)
                {
                    if (homeMenu.isDone)
                    {
                        step = Steps.DisableMainMenuUI;
                    }
                }
                else
                {
                    homeMenu = MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_HomeMenu>();
                }
                break;

            case Steps.DisableMainMenuUI:
                // Every home menu child except the inventory button loses its collider and gets
                // its disabled look, so each such child must carry a Collider. The inventory
                // button is given its normal look instead, and its size is cached.
                foreach (Transform child in mainMenuUI.transform)
                {
                    if (!child.name.Equals("btn_g_inventory"))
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
                    else
                    {
                        inventoryButton = child.gameObject;
                        inventoryButtonSize = UIUtils.GetWidgetAbsoluteDimensions(child.gameObject);

                        foreach (Transform subChild in inventoryButton.transform)
                        {
                            if (subChild.name.Contains("disabled"))
                            {
                                subChild.gameObject.SetActive(false);
                            }
                            else if (subChild.name.Contains("off"))
                            {
                                subChild.gameObject.SetActive(true);
                            }
                        }
                    }
                }

                // MoveMenu scrolls the panel toward the inventory button and locks panel dragging
                // before the button's own drag forwarding is turned off.
                MoveMenu();
                inventoryButton.GetComponent<UIDragPanelContents>().enabled = false;

                TopBar.instance.GreyTopBar(true);
                TutorialManager.Instance.AllowMessageButton(false);
                step = Steps.ShowTutorial_1;
                break;

            case Steps.ShowTutorial_1:

                // The first frame only fetches the spring; later frames wait for it to be
                // disabled. The half-scale hand then goes a third of the button width right and
                // the arrow 0.8 of it left; a 300-wide button gives 100 and 240.
                if (springPanel != null)
                {
                    if (springPanel.enabled == false)
                    {
                        TutorialManager.Instance.ShowTutorialText("ID_TUT_SET_AVATAR_01", false, false, true);
                        UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                        TutorialManager.Instance.tutorialHand.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                        TutorialManager.Instance.tutorialHand.transform.position =
                            inventoryButton.transform.position + new Vector3(inventoryButtonSize.x / 3, 0, 0);
                        TutorialManager.Instance.tutorialArrow.transform.position =
                            inventoryButton.transform.position - new Vector3(inventoryButtonSize.x / 1.25f, 0, 5);
                        step = Steps.SelectInventory;
                    }
                }
                else
                {
                    springPanel = mainMenuUI.GetComponent<SpringPanel>();
                }
                break;
            case Steps.SelectInventory:
                // Advances once the inventory is the current menu and has finished drawing. The
                // timer is reset to 0, so the first swap in SelectAvatarPart comes about a second
                // in.
                if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.Inventory
                    && MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_PlayerInventory>().IsFinishedDrawing())
                {
                    step = Steps.DisableInventoryUI;
                    currSwitchTime = 0f;
                }
                break;
            case Steps.DisableInventoryUI:
                // Uses the inventory menu fetched in the constructor. The avatar button is the
                // first child of the cycler table under parent_Cycler, and the equip button is
                // found by its full path; both keep their sizes for placing the hand.
                if (menuInventory.IsFinishedDrawing())
                {
                    menuInventory.DisableAllTabs();
                    foreach (Transform child in inventoryUI.transform)
                    {
                        if (child.name.Equals("parent_Cycler"))
                        {
                            avatarButton = child.Find("pnl_Cycler/tbl_Cycler").GetChild(0).gameObject;
                            if (avatarButton != null)
                            {
                                avatarButtonSize = UIUtils.GetWidgetAbsoluteDimensions(avatarButton);
                            }
                        }
                    }

                    equipButton = menuInventory.transform.Find("NW_UI_ITEM_MENU_LEFT_BOX/left_box/btn_red_small_right").gameObject;
                    equipButtonSize = UIUtils.GetWidgetAbsoluteDimensions(equipButton);

                    menuInventory.DisableAllTabs();
                    TopBar.instance.GreyTopBar(true);
                    step = Steps.ShowTutorial_2;
                }
                break;
            case Steps.ShowTutorial_2:
                TutorialManager.Instance.ShowTutorialText("ID_TUT_SET_AVATAR_02", false, false, true);
                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                // The arrow is turned 180 degrees here and again in ShowTutorial_3, so after both
                // it is back at its starting rotation. The hand goes half the avatar button's
                // width right and a quarter of its height down. The arrow goes a third of the
                // width right and half the height up, both 5 back in z. A 120 by 120 button gives
                // (+60, -30) and (+40, +60).
                TutorialManager.Instance.tutorialArrow.transform.Rotate(0f, 0f, 180f);
                TutorialManager.Instance.tutorialHand.transform.position =
                    avatarButton.transform.position - new Vector3(-(avatarButtonSize.x / 2), avatarButtonSize.y / 4, 5);
                TutorialManager.Instance.tutorialArrow.transform.position =
                    avatarButton.transform.position + new Vector3(avatarButtonSize.x / 3, avatarButtonSize.y / 2, -5);
                step = Steps.SelectAvatarPart;
                break;
            case Steps.SelectAvatarPart:
                // The timer reset makes the first swap in SelectEquip come about a second after
                // the item is picked.
                if (itemSelected)
                {
                    TutorialManager.Instance.HideTutorialText();
                    currSwitchTime = 0f;
                    step = Steps.ShowTutorial_3;
                }
                break;
            case Steps.ShowTutorial_3:
                // Enables the equip button's collider so it can be pressed. The hand goes 1.25
                // widths right; the arrow goes 1.25 widths left and two thirds of the height up.
                // Width 80 and height 60 give 100 and 40.
                TutorialManager.Instance.ShowTutorialText("ID_TUT_SET_AVATAR_03", true, false, true);
                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialTap, false);
                UIUtils.SetUIWidgetRecursively(TutorialManager.Instance.tutorialGirl, false);
                equipButton.GetComponent<Collider>().enabled = true;
                TutorialManager.Instance.tutorialArrow.transform.Rotate(0f, 0f, 180f);
                TutorialManager.Instance.tutorialHand.transform.position =
                    equipButton.transform.position + new Vector3(equipButtonSize.x * 1.25f, 0, 0);
                TutorialManager.Instance.tutorialArrow.transform.position =
                    equipButton.transform.position - new Vector3((equipButtonSize.x * 1.25f), -(equipButtonSize.y / 1.5f), 5);
                step = Steps.SelectEquip;
                break;
            case Steps.SelectEquip:
                // Once itemEquipped is set from outside, the inventory tabs are restored and the
                // home menu is requested.
                if (itemEquipped)
                {
                    menuInventory.UnGreyBoostTabs();
                    TutorialManager.Instance.HideTutorialText();
                    MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu, string.Empty);

                    step = Steps.EnableHomeUI;
                }
                break;
            case Steps.EnableHomeUI:
                foreach (Transform child in mainMenuUI.transform)
                {
                    // Colliders start off. Buttons given back their normal look below get their
                    // collider back; greyed buttons stay unclickable.
                    child.GetComponent<Collider>().enabled = false;
                    // Names containing evolve, enhance, dojo or multiplayer keep their disabled
                    // look. Every other button shows its 'off' subchildren and hides its
                    // 'disabled' ones, both through SetActive and the widget toggle.
                    if (!child.name.Contains("evolve") &&
                        !child.name.Contains("enhance") &&
                        !child.name.Contains("dojo") &&
                        !child.name.Contains("multiplayer"))
                    {
                        child.GetComponent<Collider>().enabled = true;
                        foreach (Transform subChild in child)
                        {
                            if (subChild.name.Contains("disabled"))
                            {
                                subChild.gameObject.SetActive(false);
                                UIUtils.SetUIWidgetRecursively(subChild.gameObject, ((false)));
                            }
                            else if (subChild.name.Contains("off"))
                            {
                                subChild.gameObject.SetActive(true);
                                UIUtils.SetUIWidgetRecursively(subChild.gameObject, ((true)));
                            }
                        }
                    }
                    else
                    {
                        foreach (Transform subChild in child)
                        {
                            if (subChild.name.Contains("disabled"))
                            {
                                subChild.gameObject.SetActive(true);
                                UIUtils.SetUIWidgetRecursively(subChild.gameObject, ((true)));
                            }
                        }
                    }
                }

                // Reverses the locks set in DisableMainMenuUI and MoveMenu: top bar, message
                // button, inventory drag forwarding and panel dragging.
                TopBar.instance.GreyTopBar(false);
                TutorialManager.Instance.AllowMessageButton(true);
                inventoryButton.GetComponent<UIDragPanelContents>().enabled = true;
                mainMenuUI.GetComponent<UIDraggablePanel>().enabled = true;

                step = Steps.ShowTutorial_4;
                break;
            case Steps.ShowTutorial_4:
                // Waits for the home menu to be current and report isDone before showing the last
                // text.
                if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.HomeMenu)
                {
                    if (MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_HomeMenu>().isDone)
                    {
                        TutorialManager.Instance.ShowTutorialText("ID_TUT_SET_AVATAR_04", false, true, true);
                        step = Steps.WaitClick;
                    }
                }
                break;
            case Steps.WaitClick:
                // A new touch or a held left mouse button hides the text, increases tutorial
                // progress and moves to DONE. The step changes in the same frame, so progress is
                // increased only once.
                if (Input.touchCount > 0)
                {
                    Touch touch = Input.GetTouch(0);
                    if (touch.phase == TouchPhase.Began)
                    {
                        TutorialManager.Instance.HideTutorialText();

                        TutorialSteps.IncTutorialProgress();

                        step = Steps.DONE;
                    }
                }
                else if (Input.GetMouseButton(0))
                {
                    TutorialManager.Instance.HideTutorialText();

                    TutorialSteps.IncTutorialProgress();

                    step = Steps.DONE;
                }
                break;
            case Steps.DONE:
                // DONE repeats on every later frame, re-applying these settings and keeping isDone
                // true.
                TutorialManager.Instance.AllowMessageButton(true);
                TopBar.instance.GreyTopBar(false);
                isDone = true;
                break;
        }
    }

    public bool IsDone()
    {
        return isDone;
    }

    /// <summary>
    /// Converts the inventory button's world position into the menu panel's local space and forces
    /// x to 220. It then springs the panel toward the negated point at strength 5; a button at
    /// local (500, -80) gives a target of (-220, 80). Panel dragging is turned off so the player
    /// cannot scroll away, and EnableHomeUI turns it back on.
    /// </summary>
    private void MoveMenu()
    {
        Vector3 localTouchPos = mainMenuUI.transform.worldToLocalMatrix.MultiplyPoint3x4(inventoryButton.transform.position);
        localTouchPos.x = 220f;
        SpringPanel.Begin(mainMenuUI, -localTouchPos, 5f);
        mainMenuUI.GetComponent<UIDraggablePanel>().enabled = false;
    }
}
