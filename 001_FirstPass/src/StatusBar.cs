/*
 * Keeps the coin and treasure-chest labels in step with Globals.Player: it subscribes to the
 * player's change events in Start and unsubscribes in OnDestroy. Each event value is added to the
 * number currently shown rather than replacing it.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class StatusBar : MonoBehaviour {
	UILabel xpLabel;
	UILabel coinLabel;
	UILabel levelLabel;
	UILabel treasureChestsLabel;
	
	public void OnDestroy() {
		if (Globals.Player != null) {
			Globals.Player.CoinChange -= UpdateCoin;
			Globals.Player.TreasureChestsChange -= UpdateTreasureChests;
		}
	}
	
	void Start () {
        coinLabel = transform.FindChild("statusbar_coins/lbl_statusbar_numCoins").GetComponent<UILabel>();
		treasureChestsLabel = transform.FindChild("statusbar_chest/lbl_statusbar_numChest").GetComponent<UILabel>();
		
		// With no player yet, an empty one is created so the subscriptions below have a target.
		if (Globals.Player == null) {
			Globals.Player = new NWPlayer();
			Globals.Player.Data = new NinjaWarriorClassLib.NWPlayerData();
		} 
			Globals.Player.CoinChange += UpdateCoin;
			Globals.Player.TreasureChestsChange += UpdateTreasureChests;
			
			// These first calls add the current totals to the label text. For example, a label of
			// "0" and 250 coins gives "250"; a non-numeric label makes int.Parse throw.
			UpdateCoin(Globals.Player.Data.countCoins);
			UpdateTreasureChests(Globals.Player.Data.countTreasureChests);

    }
	
	void Update () {
	
	}	
	void UpdateCoin(int value)
	{
		int oldCoins = int.Parse(coinLabel.text);
		oldCoins += value;
		coinLabel.text = oldCoins.ToString();
	}
	void UpdateTreasureChests(uint value)
	{
		uint oldChests = uint.Parse(treasureChestsLabel.text);
		oldChests += value;
		treasureChestsLabel.text = oldChests.ToString();
	}
}
