/*
 * Drives the in-game HUD. It looks up the player, course and opponent timer labels and stores them
 * in Globals for other code to use. It then shows either the course countdown (single player and
 * special competition) or the opponent's countdown (other modes). The pausing flag carries a
 * pause-button press across Exit and the next Enter, so a return from the pause menu keeps the
 * running timers. Update freezes the opponent display once its course time is reached, and the
 * time-up handlers turn the matching label red.
 */
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;
using Ixnonex.Shared;

/** 
 * In Game Menu (in-game) class declaration.
 */
public class Menu_InGame : Menu_Base 
{
	/// <summary>
	/// Coin and chest counters are found from the active UI root rather than this transform, and
	/// Enter hides them on every visit along with the boost icons.
	/// </summary>
	Transform coinCount;
	Transform chestCount;
	Transform boostIcons;
	GameObject multiplayerTime;
	GameObject pauseButton;
	/// <summary>
	/// True from the pause-button click until the end of the next Enter; Exit and Enter read it to
	/// tell a pause from leaving the course.
	/// </summary>
	bool pausing = false;
	
	public Menu_InGame()
	{
	}

	/// <summary>
	/// Both handlers are removed only while OpponentTimer is still set; after a non-pause Exit has
	/// cleared it, nothing is removed here.
	/// </summary>
	void OnDestroy()
	{
		if (Globals.OpponentTimer != null)
		{
			Globals.OpponentTimer.TimeIsUp -= OnMultiplayerOpponentTimeUp;
			Globals.CourseTimer.CountDownTimerIsUp -= this.OnCountDownTimeUp;
		}
	}

	public override void Initialize()
	{
		// The timers are published through Globals, so Initialize must run before Enter or
		// anything else reads Globals.PlayerTimer or Globals.CourseTimer.
		Globals.PlayerTimer = base.transform.FindChild("NW_UI_INGAME_TOP/NW_UI_INGAME_TIMER/lbl_timepassed").GetComponent<Timer>();
		Globals.CourseTimer = base.transform.FindChild("NW_UI_INGAME_TOP/NW_UI_INGAME_TIMER/lbl_timeleft").GetComponent<Timer>();
		boostIcons = this.transform.FindChild("NW_UI_INGAME_TOP/NW_UI_INGAME_BOOST");

		coinCount = Globals.ActiveUIBase.FindChild("Menus/NW_UI_INGAME_ALLINONE/NW_UI_INGAME_TOP/coin_count");
		chestCount = Globals.ActiveUIBase.FindChild("Menus/NW_UI_INGAME_ALLINONE/NW_UI_INGAME_TOP/chest_count");
		multiplayerTime = transform.FindChild("NW_UI_INGAME_TOP/mp_opponents_time").gameObject;
		pauseButton = transform.FindChild("NW_UI_INGAME_TOP/btn_pause").gameObject;

		UIUtils.SetUIWidgetRecursively(gameObject, false);
		UIUtils.SetUIWidgetRecursively(InGameUI.topBar.gameObject, false);
	}
	
	public override void Enter(string opParams)
	{
		UIUtils.SetUIWidgetRecursively(gameObject, true);
		UIUtils.SetUIWidgetRecursively(coinCount.gameObject, false);
		UIUtils.SetUIWidgetRecursively(chestCount.gameObject, false);
		UIUtils.SetUIWidgetRecursively(boostIcons.gameObject, false);

		// Initialize timers
		if (Globals.mode != Mode.SinglePlayer && Globals.mode != Mode.SpecialCompetition)
		{
			// Built once per course: Exit keeps it across a pause, so returning from the pause
			// menu does not reset it or subscribe the handler twice.
			if(Globals.OpponentTimer == null)
			{
				Globals.OpponentTimer = multiplayerTime.transform.FindChild("lbl_opponents_time").GetComponent<Timer>();
				// Course time is in ticks of 100 ns, and dividing by 10,000,000 gives seconds:
				// 450,000,000 ticks becomes a 45-second countdown.
				Globals.OpponentTimer.Init(Timer.TimerType.CountDown, (float)Globals.multiplayerOpponent.oppStageData.courseTime / 10000000);
				Globals.OpponentTimer.GetComponent<UILabel>().text = Timer.GetStringFromTicks(Globals.multiplayerOpponent.oppStageData.courseTime);
				Globals.OpponentTimer.Stop();
				Globals.OpponentTimer.TimeIsUp += OnMultiplayerOpponentTimeUp;
			}
			UIUtils.SetUIWidgetRecursively(Globals.CourseTimer.gameObject, false);
		}
		else
		{
			// A zero reading, other than on the return from the pause menu, is taken to mean a
			// fresh course; after a pause the running time is kept and the handler is not added again.
			if (!pausing && Globals.CourseTimer.GetCurrentTimeInSeconds() == 0.0f)
			{
				float courseTime = (float)Globals.GetCurrentLevel().targetTimes[0] / 10000000;
				Globals.CourseTimer.Init(Timer.TimerType.CountDown, courseTime);
				Globals.CourseTimer.GetComponent<UILabel>().text = Timer.GetStringFromTicks(Globals.GetCurrentLevel().targetTimes[0]);
				Globals.CourseTimer.Stop();
				Globals.CourseTimer.CountDownTimerIsUp += OnCountDownTimeUp;
			}
			UIUtils.SetUIWidgetRecursively(multiplayerTime, false);
			UIUtils.SetUIWidgetRecursively(Globals.PlayerTimer.gameObject, false);
		}
		pausing = false;
	}

	public override void Update()
	{
		if(Globals.OpponentTimer != null && Globals.mode != Mode.SinglePlayer)
		{
			// The long division truncates, so 455,000,000 ticks gives 45. Once the raw reading
			// reaches that value, the timer stops and the label is pinned to the exact course
			// time.
			if (Globals.OpponentTimer.GetCurrentTimeRaw() >= ((long)Globals.multiplayerOpponent.oppStageData.courseTime) / 10000000)
			{
				Globals.OpponentTimer.Stop();
				multiplayerTime.transform.FindChild("lbl_opponents_time").GetComponent<UILabel>().text = Timer.GetStringFromTicks(Globals.multiplayerOpponent.oppStageData.courseTime);
			}
		}
	}
	
	public override void Exit()
	{
		// Only a real exit drops the opponent timer, so the next Enter builds a fresh one from the
		// current opponent data.
		if (!pausing)
		{
			if (Globals.OpponentTimer != null)
			{
				Globals.OpponentTimer.TimeIsUp -= OnMultiplayerOpponentTimeUp;
			}
			Globals.OpponentTimer = null;
		}
		UIUtils.SetUIWidgetRecursively(gameObject, false);
	}
	
	public override void ReceiveEvent(MenuEventParam param)
	{
		GameStates curState = StateManager.Instance.GetCurrentState();
		// Clicks are ignored during ChallengeOutro, so the course cannot be paused once its outro
		// has begun.
		if (curState != GameStates.ChallengeOutro && param.eventType == MenuEvents.ButtonClicked)
		{
			if (param.sender.name == "btn_pause")
			{
				// Set before the state change so that Exit and the following Enter treat this as a
				// pause.
				pausing = true;
				StateManager.Instance.Set(GameStates.ChallengePause);
			}
		}
	}

	public void OnMultiplayerOpponentTimeUp()
	{
		Globals.OpponentTimer.GetComponent<UILabel>().color = Color.red;
	}

	public void OnCountDownTimeUp()
	{
		Globals.CourseTimer.GetComponent<UILabel>().color = Color.red;
	}

	public GameObject GetParentUI()
	{
		return this.gameObject;
	}
}
