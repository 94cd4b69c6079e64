/*
 * Finds the two timer labels among the children and registers them globally: one counts up from 0
 * and the other counts down from 999.
 */
using UnityEngine;

public class GameTimers : MonoBehaviour
{		
	void Start ()
	{
		Ixnonex.NinjaWarrior.Globals.PlayerTimer = transform.FindChild("lbl_timepassed").GetComponent<Timer>();
		Ixnonex.NinjaWarrior.Globals.CourseTimer = transform.FindChild("lbl_timeleft").GetComponent<Timer>();
		
		Ixnonex.NinjaWarrior.Globals.PlayerTimer.Init(Timer.TimerType.CountUp, 0);
		Ixnonex.NinjaWarrior.Globals.CourseTimer.Init(Timer.TimerType.CountDown, 999);
	}
}
