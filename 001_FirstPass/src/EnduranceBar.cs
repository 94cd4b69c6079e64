/*
 * Keeps a child filled sprite's fill in step with the global player's endurance by subscribing to
 * its EnduranceChange event.
 */
using UnityEngine;

public class EnduranceBar : MonoBehaviour
{
	private UIFilledSprite sprite;
	
	/// <summary>
	/// Removes the handler, because the global player holds a reference to it until then.
	/// </summary>
	void OnDestroy()
	{	
		Ixnonex.NinjaWarrior.Globals.Player.EnduranceChange -= new NWPlayer.PlayerHandlerFloatTwo(EnduranceBarChange);	
	}
	
	void Start ()
	{
		sprite = transform.GetComponentInChildren<UIFilledSprite>();
		
		// Creates a default player with fresh data if none exists yet, so the subscription below
		// has a target.
		if(Ixnonex.NinjaWarrior.Globals.Player == null)
		{
			Ixnonex.NinjaWarrior.Globals.Player = new NWPlayer();
			Ixnonex.NinjaWarrior.Globals.Player.Data = new NinjaWarriorClassLib.NWPlayerData();
		}
		
		Ixnonex.NinjaWarrior.Globals.Player.EnduranceChange += new NWPlayer.PlayerHandlerFloatTwo(EnduranceBarChange);
		
		// Starts the bar full: 100/100 gives a fill of 1.
		EnduranceBarChange(100, 100);
	}
		
	void Update ()
	{	
	}
	
	private void EnduranceBarChange(float endurance, float maxEndurance)
	{
		// Fill is the ratio of current to maximum, e.g. 25 of 100 gives 0.25.
		sprite.fillAmount = endurance / maxEndurance;
	}
}
