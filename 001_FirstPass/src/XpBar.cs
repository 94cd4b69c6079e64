/*
 * Shows the player's XP as the fill of a UIFilledSprite, subscribing to the player's XpChange
 * event at Start and unsubscribing in OnDestroy.
 */
using UnityEngine;

using Ixnonex.NinjaWarrior;

public class XpBar : MonoBehaviour {

	private UIFilledSprite sprite;

	// Use this for initialization
	void Start () {
		sprite = transform.GetComponent<UIFilledSprite>();
		
		// A placeholder player is created when none exists, so the subscription below has a
		// target.
		if (Globals.Player == null)
		{
			Globals.Player = new NWPlayer();
			Globals.Player.Data = new NinjaWarriorClassLib.NWPlayerData ();
		}
		
		Globals.Player.XpChange += XpBarChange;
		
		XpBarChange(Globals.Player.Data.countXP);
		
		sprite.fillAmount = Globals.Player.Data.countXP / 100.0f;
	}
	
	void OnDestroy () {
		if (Globals.Player != null)
			Globals.Player.XpChange -= XpBarChange;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void XpBarChange(uint xp)
	{
		// Counts at or above 100 wrap: 130 XP gives a fill of 0.3.
		if (Globals.Player.Data.countXP >= 100)
		{
			sprite.fillAmount = (Globals.Player.Data.countXP-100) / 100.0f;
		}
		else
			sprite.fillAmount = Globals.Player.Data.countXP / 100.0f;
	}
}
