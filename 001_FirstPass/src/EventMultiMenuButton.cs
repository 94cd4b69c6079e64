/*
 * Sends one click event, built from this transform, type and message, to every menu in menusToCall
 * in list order. It plays no sound and does not look for a menu among the parents.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventMultiMenuButton : MonoBehaviour
{
	public Menu_Base.MenuEvents eventType;
	public List<Menu_Base> menusToCall;
	public string eventMessage = string.Empty;
	
	private Menu_Base.MenuEventParam param;
	
	private void Start ()
	{		
		param = new Menu_Base.MenuEventParam(transform, eventType,eventMessage);
	}
	
	public void SetEventMessage(string msg)
	{
		eventMessage = msg;
		if(param == null)
		{
			param = new Menu_Base.MenuEventParam(transform, eventType,eventMessage);
		}
		else
		{
			param.eventMessage = msg;
		}
	}
	
	public void OnClick()
	{
		if(enabled)
		{
			// Every menu receives the same param object, so a change to its message reaches all of
			// them.
			foreach(Menu_Base m in menusToCall)
			{
				m.ReceiveEvent(param);
			}
		}
	}
}
