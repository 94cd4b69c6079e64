/*
 * A level-complete panel. Start hides it and subscribes to the player's coin event, and OnDestroy
 * removes that subscription. ShowScreen writes the elapsed PlayerTimer, and the coin label keeps a
 * running total by adding each CoinChange amount to the number already shown.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class LevelCompleteScreen : MonoBehaviour
{
    public static LevelCompleteScreen instance;

    private GameObject levelCompleteScrn;
    private UILabel completeTime;

    private UILabel coinLabel;

    public void OnDestroy()
    {
        if (Globals.Player != null)
            Globals.Player.CoinChange -= UpdateCoin;
    }

    // Use this for initialization
    void Start()
    {
        // Only the first screen to start is stored in instance; later ones still run but are not
        // stored.
        if (instance == null)
        {
            instance = this;
        }

        levelCompleteScrn = gameObject;
        completeTime = transform.FindChild("lbl_timepassed").GetComponent<UILabel>();
        coinLabel = transform.FindChild("statusbar_coins/lbl_statusbar_numCoins").GetComponent<UILabel>();
        // Creates a player with empty data when none exists, so the subscription below has an
        // object to attach to.
        if (Globals.Player == null)
        {
            Globals.Player = new NWPlayer();
            Globals.Player.Data = new NinjaWarriorClassLib.NWPlayerData();
        }
        Globals.Player.CoinChange += UpdateCoin;

        levelCompleteScrn.SetActive(false);
    }

    /// <summary>
    /// Enables or disables the Level Complete Screen.
    /// </summary>
    /// <param name="show"> A boolean value whether to show the Level Screen or not.</param>
    public void ShowScreen(bool show)
    {
        levelCompleteScrn.SetActive(show);
        completeTime.text = Globals.PlayerTimer.ToString();
    }

    private void UpdateCoin(int value)
    {
        // Works from the label text, not from player data: a label of "120" with a value of 5
        // becomes "125". int.Parse throws if the label does not hold a whole number.
        int newValue = int.Parse(coinLabel.text);
        newValue += value;
        coinLabel.text = newValue.ToString();
    }
}
