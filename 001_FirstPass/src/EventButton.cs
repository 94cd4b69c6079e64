/*
 * Forwards a click to a Menu_Base as a prebuilt event that carries this transform, an event type
 * and a message, then plays the menu click sound. If no menu is assigned, the nearest Menu_Base
 * among the parents is used, and the message can be changed at runtime.
 */
using UnityEngine;

public class EventButton : MonoBehaviour
{
	public Menu_Base menuToCall;
	public Menu_Base.MenuEvents eventType;
	public string eventMessage = string.Empty;
	
	private Menu_Base.MenuEventParam param;
	
	public virtual  void Start()
	{
		if (menuToCall == null)
			menuToCall = (Menu_Base)NGUITools.FindInParents<Menu_Base>(gameObject);
		
		param = new Menu_Base.MenuEventParam(transform, eventType,eventMessage);
	}
	
	public void SetEventMessage(string msg)
	{
		eventMessage = msg;
		// param is still null if this runs before Start, so it is built here; Start then rebuilds
		// it from the updated eventMessage.
		if(param == null)
		{
			param = new Menu_Base.MenuEventParam(transform, eventType,eventMessage);
		}
		else
		{
			param.eventMessage = msg;
		}
	}
	
	public virtual void OnClick()
	{
		// A disabled button, or one with no menu found, does nothing and plays no sound.
		if (menuToCall != null && enabled)
		{
			menuToCall.ReceiveEvent(param);
			PlayClickSound();
		}
	}
	
	virtual public void PlayClickSound()
	{
		 AudioController.Play(Ixnonex.NinjaWarrior.Globals.menuClickSound);
	}
}
