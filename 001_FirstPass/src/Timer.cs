/*
 * Drives a UILabel showing m:ss:mmm. Each frame while IsTimerOn is set, Update counts down from an
 * allotment or up from zero. Start picks the mode from the object's name and registers it as
 * Globals.CourseTimer or Globals.PlayerTimer; Init can reset mode and time later. When a countdown
 * reaches zero, OnTimerUp raises TimeIsUp, and for an object named exactly lbl_timeleft it also
 * raises CountDownTimerIsUp and switches to counting up from zero. Stop/Pause and Begin/Resume
 * only toggle the flag.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class Timer : MonoBehaviour {
	public enum TimerType
	{
		CountDown,
		CountUp,
	}	
	TimerType timerType;
	public bool IsTimerOn{get; private set;}

	UILabel timerLabel;
	
	/// <summary>
	/// The countdown length used by Start when no Init call overrides it.
	/// </summary>
	int allotedTimeInSecs = 45;
	int roundedSeconds = 0;
	float countDownSecs;
	float startTime;
	
	float currtime = 0;
	public float minutes;
	public float seconds;
	public float miliseconds;
	float pauseTime = 0;
	
	public delegate void TimerHandler();
	public event TimerHandler TimeIsUp;
	public event TimerHandler CountDownTimerIsUp;
	bool timeIsUp = false;
	
	void Start () {
		IsTimerOn = true;
		if (name.Contains("LBL_TIMELEFT"))
		{
			Globals.CourseTimer = this;
			timerType = TimerType.CountDown; 
			countDownSecs = allotedTimeInSecs;
		}
		else if (name.Contains("LBL_TIMEPASSED"))
		{
			Globals.PlayerTimer = this;
			timerType = TimerType.CountUp;
			currtime = 0;
		}
		timerLabel = this.gameObject.GetComponent<UILabel>();
	}
	
	void Update () {
		if (IsTimerOn)
		{
			switch (this.timerType)
			{
				case TimerType.CountDown:
					CountDown();
					break;
				case TimerType.CountUp:
					CountUp();
					break;
			}
		}
	}
	
	public void Init(TimerType timerType, float timeInSeconds)
	{
		this.timerType = timerType;
		// The countdown uses whole seconds: 45.7 becomes 45, while currtime keeps 45.7.
		this.allotedTimeInSecs = (int)timeInSeconds;
		this.countDownSecs = allotedTimeInSecs;
		this.currtime = timeInSeconds;
		this.timeIsUp = false;
	}
	
	void OnTimerUp()
	{
		if(TimeIsUp != null)
			TimeIsUp();
		
		timeIsUp = true;
		
		// Only this exact name switches to count-up and clears timeIsUp. Other countdowns keep
		// running below zero and call OnTimerUp again each frame while on.
		if(this.timerType == TimerType.CountDown && this.gameObject.name.Equals("lbl_timeleft"))
		{
			if(CountDownTimerIsUp != null)
				CountDownTimerIsUp();
			timerType = TimerType.CountUp;
			currtime = 0;
			timeIsUp = false;
		}
	}
	
	public bool TimerUp()
	{
		return timeIsUp;
	}
	
	public void Stop()
	{	
		IsTimerOn = false;
	}
	
	public void Begin()
	{
		IsTimerOn = true;
	}
	
	public void Pause()
	{
		IsTimerOn = false;
	}
	
	public void Resume()
	{
		IsTimerOn = true;
	}
	
	/// <summary>
	/// Changes only the countdown value. A negative amount shortens the time left.
	/// </summary>
	public void ModifyTime(int amount)
	{
		countDownSecs += amount;
	}
	
	public float GetTimeInFloat()
	{
		return currtime;
	}
	
	public int GetCurrentTimeInSeconds()
	{
		// In countdown mode this is the floored value from the last CountDown frame, not a fresh
		// reading.
		if (this.timerType == TimerType.CountDown)
			return roundedSeconds;
		else
			return (int)currtime;
	}
	
	public float GetCurrentTimeRaw()
	{
		if (this.timerType == TimerType.CountDown)
			return 0f;
		else
			return currtime;
	}

	void CountDown()
	{
        countDownSecs-=Time.deltaTime;

		// Example: countDownSecs 75.25 gives roundedSeconds 75, minutes 1.25 (shown as 1), seconds
		// 15 and milliseconds 250, so the label reads "1:15:250".
		roundedSeconds = Mathf.FloorToInt(countDownSecs);
        minutes = roundedSeconds / 60f;
        seconds = roundedSeconds % 60;
        miliseconds = (countDownSecs * 1000) % 1000;
		
        int Min = (int)minutes;
        int Sec = (int)seconds;
        int Mil = (int)miliseconds;
        string min = Min.ToString();
        string sec = Sec.ToString();
        string mill = Mil.ToString();
        if (Sec < 10)
            sec = "0" + sec;
        if (Mil < 10)
            mill = "00" + mill;
        else if (Mil < 100)
            mill = "0" + mill;
        timerLabel.text = min + ":" + sec + ":" + mill;
        // Once at or below zero, the label is forced to zeros before OnTimerUp runs.
        if (countDownSecs <= 0)
        {
			timerLabel.text = "0:00:000";
            OnTimerUp();
        }
    }

	void CountUp()
	{
        currtime += Time.deltaTime;
        minutes = currtime / 60;
        // Float % keeps the fractional part, e.g. currtime 61.5 gives seconds 1.5 and milliseconds
        // 500, shown as "1:01:500".
        seconds = currtime % 60;
        miliseconds = (currtime * 1000) % 1000;
        if (miliseconds>=1000)
        {
            IxnonexDebug.Log("Milliseconds off");
        }
		
        int Min = (int)minutes;
        int Sec = (int)seconds;
        int Mil = (int)miliseconds;
        string min = Min.ToString();
        string sec = Sec.ToString();
        string mill = Mil.ToString();
        if (Sec < 10)
            sec = "0" + sec;
        if (Mil < 10)
            mill = "00" + mill;
        else if (Mil < 100)
            mill = "0" + mill;
        timerLabel.text = min + ":" + sec + ":" + mill;
		
        // Time's up
        if (currtime == this.allotedTimeInSecs)
        {
			IxnonexDebug.Log("ONTIMEUP");
        }		
	}
	
	public override string ToString()
	{
		return timerLabel.text;
	}
	
	/// <summary>
	/// Takes its arguments in the order milliseconds, seconds, minutes; seconds are padded to two
	/// digits and milliseconds to three.
	/// </summary>
	public void SetTimer(int miliseconds, int seconds, int minutes)
	{
		timerLabel.text = string.Format("{0:0}:{1:00}:{2:000}", minutes, seconds, miliseconds);
	}
	
	//Converts ticks of time into a printable string
    // THIS ASSUMES 1 minute has 60 seconds, NOT 60.000
    // must do rounding prior to call
	public static string GetStringFromTicks(long ticks) {
		// The divisors match 100-nanosecond ticks: 10,000,000 per second, 600,000,000 per minute
		// and 10,000 per millisecond. For example, 754,500,000 ticks gives 1 minute, 15 seconds
		// and 450 ms, or "1:15:450". Minutes are not wrapped into hours.
		int minutes = (int) (ticks / 600000000);
		int seconds = (int) (ticks % 600000000) / 10000000;
		int miliseconds = (int) (ticks % 10000000) / 10000;
		return string.Format("{0:0}:{1:00}:{2:000}", minutes, seconds, miliseconds);
	}
}
