/*
 * Makes the chosen tab the only active one in tabs by activating it and deactivating every other
 * entry. Showing the tabs, like Initialize, reselects the first tab.
 */
using UnityEngine;
using System.Collections.Generic;

public class TabButtonManager : MonoBehaviour
{
	public List<TabButton> tabs;
	
	public TabButtonManager ()
	{
	}
	
	public void Initialize()
    {
		if(tabs.Count > 0)
        {
			//call tab 1 clicked
			OnTabClicked(tabs[0]);
		}
    }//end Initialize
	
	public void OnTabClicked(TabButton clickedTab)
	{
		//deactivate all the buttons
		if(tabs.Contains(clickedTab))
        {
			foreach(TabButton button in tabs)
            {
				button.ActivateButton(button == clickedTab);
			}
		}
	}//end OnTabClicked
	
	public void ShowTabs(bool showTabs)
    {
		foreach(TabButton tab in tabs)
        {
			UIUtils.SetUIWidgetRecursively(tab.gameObject, showTabs);
		}
		
		if(showTabs)
        {
			Initialize();
		}
    }//end ShowTabs
	
	public void SelectIndex(int indexToSelect)
	{
		// An index past the end is ignored.
		if(indexToSelect < tabs.Count)
        {
			OnTabClicked(tabs[indexToSelect]);
		}
	}
	public void ClearManagedTabs()
    {
		tabs.Clear();
	}
	
	public void AddTab(TabButton tabToAdd)
    {
		tabs.Add(tabToAdd);
	}
	
}//end TabButtonManager
