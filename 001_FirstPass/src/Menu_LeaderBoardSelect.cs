/*
 * Selects the leaderboard mode. Entering always sets single-player mode, and clicking a button
 * whose name contains "special" switches to the special competition at theme 0, level 0 and opens
 * the single-player leaderboard.
 */
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;
 
public class Menu_LeaderBoardSelect : Menu_Base
{
    #region Methods
    
	public override void Initialize()
	{
        UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

    public override void Enter(string opParams)
	{
        UIUtils.SetUIWidgetRecursively(gameObject, true);
        // Mode is reset on every entry, so an earlier special-competition choice does not carry
        // over.
        Globals.mode = Mode.SinglePlayer;
	}

    public override void Update()
    {
        
    }

    public override void Exit()
	{
        UIUtils.SetUIWidgetRecursively(gameObject, false);
	}

	public override void ReceiveEvent(MenuEventParam param)
	{
        if (param.eventType == MenuEvents.ButtonClicked && param.sender.name.Contains("special"))
        {
            Globals.currentThemeIndex = 0;
            Globals.currentLevel = 0;
            Globals.mode = Mode.SpecialCompetition;
            MenuManager.Instance.ShowMenu(MenusToDisplay.SingePlayerLeaderboard, string.Empty);
        }
    }
    #endregion 
}
