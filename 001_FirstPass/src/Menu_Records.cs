/*
 * Only shows or hides its whole widget tree: hidden by Initialize and Exit, shown by Enter
 * whatever the parameter, with no per-frame work or event handling.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class Menu_Records : Menu_Base
{
	public override void Initialize ()
	{
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void Enter (string opParams)
	{
		UIUtils.SetUIWidgetRecursively(gameObject, true);
	}
	
	public override void Update ()
	{	
	}
	
	public override void Exit ()
	{
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void ReceiveEvent (MenuEventParam param)
	{
	}
}
