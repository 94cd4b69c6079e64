/*
 * Turns a long press into hold and release events for menuToCall. OnPress starts or cancels the
 * timing. Once the press has lasted timerAmount seconds, Update sends eventTypeOnHold. It then
 * sends eventTypeOnRelease when the mouse button is up or the first touch is cancelled. A single
 * MenuEventParam is reused for both events, with only its eventType changed.
 */
using UnityEngine;
using NinjaWarriorClassLib;

public class PressTimerButton : MonoBehaviour {

	
	public float timerAmount = 0.25f;
	
	public Menu_Base menuToCall;
	public Transform targetObj;
	
	public Menu_Base.MenuEvents eventTypeOnHold, eventTypeOnRelease;


	private float timer = 0f;
	
	private bool pressed = false;
	private bool shown = false;
	
	private Menu_Base.MenuEventParam param;
	
	
	private void Awake()
	{
		param = new Menu_Base.MenuEventParam(targetObj, eventTypeOnHold);
	}
	
	private void Update()
	{
		// If the press ends before the timer runs out, OnPress(false) clears pressed, so neither a
		// hold nor a release event is sent.
		if(pressed && !shown)
		{
			timer += Time.deltaTime;
			if(timer >= timerAmount)
			{
				timer = 0f;
				shown = true;
				param.eventType = eventTypeOnHold;
				menuToCall.ReceiveEvent(param);
			}
		}
		else if(shown)
		{
			// Sends the release event once the mouse button is no longer held, or when the
			// first touch is cancelled.
			if(!Input.GetMouseButton(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Canceled))
			{
				shown = false;
				pressed = false;
				param.eventType = eventTypeOnRelease;
				menuToCall.ReceiveEvent(param);
			}
		}
	}
	
	private void OnPress(bool isOver)
	{
		timer = 0f;
		pressed = false;
		
		if(isOver)
		{
			pressed = true;
		}
		else
		{
			pressed = false;
		}
	}
}
