/*
 * Adds one to the player's tutorial progress when player data exists, then sends a
 * FUNNEL/TUTORIAL/OUT event carrying the new count.
 */
using UnityEngine;
using static Ixnonex.NinjaWarrior.Globals;

public class TutorialSteps
{
	public static void IncTutorialProgress()
    {
        if (Player.Data != null)
        {
            Player.Data.tutorialProgress += 1;

            Bark.Event(new string[]{
                "FUNNEL",
                "TUTORIAL",
                "OUT",
                Player.Data.tutorialProgress.ToString()
                });            
        }

	}
}
