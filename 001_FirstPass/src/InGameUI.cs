/*
 * Builds the in-game UI once and exposes it through static fields. CreateInGameUI constructs the
 * single instance. Its constructor loads the base UI prefab and publishes that prefab, its camera
 * and the top banner through statics and Globals.ActiveUIBase. It then clears the menu manager and
 * registers each in-game menu prefab under its MenusToDisplay key.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class InGameUI
{
    public static Transform inGameBase, topBar;
    public static Camera uiCamera;
	public static InGameUI instance = null;
	
	/// <summary>
	/// Only the first call builds anything; later calls leave the existing UI and its menu
	/// registrations as they are.
	/// </summary>
	public static void CreateInGameUI()
	{
		if(instance == null)
			instance = new InGameUI();
	}

    private InGameUI()
    {
        ConstructInGameUI();
    }

    private void ConstructInGameUI()
    {
        inGameBase = UIUtils.LoadUIPrefab("UI/GameUI_BASE", null, Vector3.zero, Vector3.one, "GameUI_BASE").transform;
        Globals.ActiveUIBase = inGameBase;
        // The camera is found by hierarchy path, so the loaded base object and its UICamera child
        // must carry exactly these names.
        uiCamera = GameObject.Find("GameUI_BASE/UICamera").camera;

        Transform menus = inGameBase.transform.FindChild("Menus");
        // ActiveUIBase was just set to inGameBase, so both lookups search the same root.
        topBar = Globals.ActiveUIBase.FindChild("NW_UI_TOP_BANNER");

        // Clearing runs before the AddMenu calls below, so the menus registered here are not
        // themselves removed.
        MenuManager.Instance.ClearMenuManager();
        Menu_Base.isScreenFading = false;

        GameObject goToAdd;
        // Each menu prefab goes under the Menus child and is registered by the Menu_Base component
        // on its root. If that component is missing, GetComponent returns null and null is what
        // gets registered.
        goToAdd = UIUtils.LoadUIPrefab("UI/NW_UI_INGAME_ALLINONE", menus, Vector3.zero, Vector3.one, "NW_UI_INGAME_ALLINONE");
        MenuManager.Instance.AddMenu(MenusToDisplay.InGameUI, goToAdd.GetComponent<Menu_Base>());

        goToAdd = UIUtils.LoadUIPrefab("UI/NW_UI_INGAME_PAUSE", menus, Vector3.zero, Vector3.one, "NW_UI_INGAME_PAUSE");
        MenuManager.Instance.AddMenu(MenusToDisplay.PauseScreen, goToAdd.GetComponent<Menu_Base>());

        goToAdd = UIUtils.LoadUIPrefab("UI/NW_UI_INGAME_STAGE_RESULT_2", menus, Vector3.zero, Vector3.one, "NW_UI_INGAME_STAGE_RESULT_2");
        MenuManager.Instance.AddMenu(MenusToDisplay.StageResults, goToAdd.GetComponent<Menu_Base>());

        goToAdd = UIUtils.LoadUIPrefab("UI/NW_UI_INGAME_MIDORIYAMA_RESULT", menus, Vector3.zero, Vector3.one, "NW_UI_INGAME_MIDORIYAMA_RESULT");
        MenuManager.Instance.AddMenu(MenusToDisplay.MidoriyamaStageResult, goToAdd.GetComponent<Menu_Base>());

        goToAdd = UIUtils.LoadUIPrefab("UI/NW_UI_REWARD_POPUP", menus, Vector3.zero, Vector3.one, "NW_UI_REWARD_POPUP");
        MenuManager.Instance.AddMenu(MenusToDisplay.RewardPopup, goToAdd.GetComponent<Menu_Base>());

        goToAdd = UIUtils.LoadUIPrefab("UI/NW_UI_LEVEL_UP_POPUP", menus, Vector3.zero, Vector3.one, "NW_UI_LEVEL_UP_POPUP");
        MenuManager.Instance.AddMenu(MenusToDisplay.LevelUpPopup, goToAdd.GetComponent<Menu_Base>());

    }

    private Transform GetInGameUI()
    {
        return inGameBase;
    }
    
}
