/*
 * On click, plays the menu sound and asks the menu manager to show the chosen menu, passing
 * opParams along.
 */
using System;
using UnityEngine;

public class MenuButton : MonoBehaviour
{
	public MenusToDisplay menuToDisplay;
	/// <summary>
	/// Defaults to empty rather than null, so opParams.Equals has a non-null receiver.
	/// </summary>
	public string opParams = string.Empty;
	
	private void OnClick()
	{
		if(enabled)
		{
			if(opParams.Equals("back"))
			{
				AudioController.Play(Ixnonex.NinjaWarrior.Globals.menuClickSound);
			}
			else
			{
				AudioController.Play(Ixnonex.NinjaWarrior.Globals.menuClickSound);			
			}
			
			MenuManager.Instance.ShowMenu(menuToDisplay, opParams);
		}
	}
}
