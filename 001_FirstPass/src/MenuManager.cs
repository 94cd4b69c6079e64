/*
 * Keeps a lazily created singleton that maps each MenusToDisplay value to its registered menu and
 * keeps a stack of visited menus, whose top is the current menu. ShowMenu handles navigation: Back
 * pops the stack, and any other value pushes the target. In both cases it asks the incoming menu's
 * ShowMenu to run the fade that exits the outgoing one. The very first menu is entered directly,
 * with no fade. Every request is ignored while a fade is running. The other methods read or clear
 * this state.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuManager {

	public class MenuHistoryData
	{
		public Menu_Base menu;
		public MenusToDisplay menuEnum;

		public MenuHistoryData(Menu_Base newMenu, MenusToDisplay menuE)
		{
			menu = newMenu;
			menuEnum = menuE;
		}
	}

	private Dictionary<MenusToDisplay, Menu_Base> menus;
	/// <summary>
	/// Each entry keeps both the menu and the enum it was shown under, so GetCurrentMenuEnum can
	/// report the enum without a reverse lookup.
	/// </summary>
	private Stack<MenuHistoryData> menuHistory;

	private static MenuManager instance = null;
	/// <summary>
	/// The first read builds the instance together with its dictionary and stack, so the other
	/// methods can use them without null checks.
	/// </summary>
	public static MenuManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new MenuManager();
				instance.menus = new Dictionary<MenusToDisplay, Menu_Base>();
				instance.menuHistory = new Stack<MenuHistoryData>();
			}
			return instance;
		}
		set
		{
		}
	}

	public void AddMenu(MenusToDisplay menuToDisplay, Menu_Base menuScript)
	{
		// Registering the same enum twice keeps the first menu, and Initialize runs only once, for
		// that first registration.
		if (!menus.ContainsKey(menuToDisplay))
		{
			menus.Add(menuToDisplay, menuScript);
			menuScript.Initialize();
		}
	}

	public void ShowMenu(MenusToDisplay menuToDisplay, string opParams)
	{
        // While a menu fade is running, navigation requests are dropped rather than queued.
        if (Menu_Base.IsScreenFading() == false)
        {
            
            Menu_Base outMenu = null;
            // Back needs at least two entries. The top is popped, and the new top is shown with
            // the popped menu as the one to exit.
            if (menuToDisplay == MenusToDisplay.Back && menuHistory.Count > 1)
            {
                outMenu = menuHistory.Peek().menu;
                menuHistory.Pop();

                menuHistory.Peek().menu.ShowMenu(outMenu, opParams);
            }
            else if (menus.ContainsKey(menuToDisplay))
            {
                Menu_Base newMenu = menus[menuToDisplay];
                
                // && binds tighter than ||, so this runs when the target differs from the top, or
                // when the current menu is MoneyShop. GetCurrentMenuEnum returns MoneyShop only
                // for a non-empty stack, so Peek is safe here.
                if (this.menuHistory.Count > 0 && this.menuHistory.Peek().menu != newMenu || GetCurrentMenuEnum() == MenusToDisplay.MoneyShop)
                {
                    outMenu = menuHistory.Peek().menu;
                    // Showing MoneyShop again while it is current replays its Enter through the
                    // fade without adding a duplicate history entry.
                    if (GetCurrentMenuEnum() != MenusToDisplay.MoneyShop || outMenu != newMenu)
                    {
                        menuHistory.Push(new MenuHistoryData(newMenu, menuToDisplay));
                    }
                        
                    newMenu.ShowMenu(outMenu, opParams);

                }
                else if (menuHistory.Count == 0)
                {
                    // With an empty history, the first menu is pushed and entered at once, with no
                    // fade and no menu to exit. A request for the menu already on top, when it is
                    // not MoneyShop, does nothing.
                    menuHistory.Push(new MenuHistoryData(newMenu, menuToDisplay));
                    newMenu.Enter(opParams);
                }
            }
        }
	}

	public Menu_Base GetCurrentMenu()
	{
		if (menuHistory.Count > 0)
		{
			return menuHistory.Peek().menu;
		}
		return null;
	}

	public MenusToDisplay GetCurrentMenuEnum()
	{
		if (menuHistory.Count > 0)
		{
			return menuHistory.Peek().menuEnum;
		}
		
		// An empty history reports HomeMenu, even though GetCurrentMenu returns null in the same
		// state.
		return MenusToDisplay.HomeMenu;
	}

	public Menu_Base GetMenu(MenusToDisplay menuEnum)
	{
		if (this.menus.ContainsKey(menuEnum))
		{
			return this.menus[menuEnum];
		}
		return null;
	}

    public GameObject GetMenuObj(MenusToDisplay menuEnum)
    {
        if (this.menus.ContainsKey(menuEnum))
        {
            return this.menus[menuEnum].gameObject;
        }
        return null;
    }

	public void ClearMenuManager()
	{
		if (this.menus != null)
		{
			this.menus.Clear();
			this.menuHistory.Clear();
		}
	}

	public void ClearMenuHistory()
	{
		if (this.menuHistory != null)
		{
			this.menuHistory.Clear();
		}
	}

	/// <summary>
	/// Pushes a registered menu without showing it. An enum that was never added is ignored.
	/// </summary>
	public void AddToMenuHistory(MenusToDisplay menuToAdd)
	{
		if (this.menus.ContainsKey(menuToAdd))
		{
			menuHistory.Push(new MenuHistoryData(this.menus[menuToAdd], menuToAdd));
		}
	}
}
