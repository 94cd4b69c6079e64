/*
 * A tab that records whether it is active and shows its onSprite only while active;
 * TabButtonManager sets both through ActivateButton.
 */
using UnityEngine;

public class TabButton : EventButton
{
	public GameObject onSprite;
	protected bool isButtonActiveState = true;
	
	public override void OnClick ()
	{
		base.OnClick ();
	
	}//end click	
	
	public virtual void ActivateButton(bool isButtonActiavted)
	{
		isButtonActiveState = isButtonActiavted;
		UIUtils.SetUIWidgetRecursively(onSprite, isButtonActiavted);
	}//end ActivateButton
	
	public bool IsTabButtonActive()
	{
		return isButtonActiveState;
	}//end IsTabButtonActive
	
}//end TabButtons
