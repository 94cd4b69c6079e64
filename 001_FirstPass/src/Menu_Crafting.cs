using UnityEngine;

/// <summary>
/// Crafting menu with no content: it only shows and hides its widgets and ignores all events.
/// </summary>
public class Menu_Crafting : Menu_Base {
	public override void Initialize ()
	{
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void Enter (string opParams)
	{	
		UIUtils.SetUIWidgetRecursively(gameObject, true);
	}

	public override void Update ()
	{}

	// Exit is called once when the menu is asked to exit
	public override void Exit ()
	{
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void ReceiveEvent(MenuEventParam param)
	{}
}
