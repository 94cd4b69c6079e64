using System.Collections.Generic;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

/// <summary>
/// The Midoriyama loot: what the player has found on each level (LootFound, from NWGetLootFound at
/// boot) and what the current run has picked up so far.
/// </summary>
public class LootManager
{
	private static readonly LootManager instance = new LootManager();
	public static LootManager Instance { get { return instance; } }

	public NWMidoriyamaLootDataList LootFound = new NWMidoriyamaLootDataList();

	// This run's pick-ups, by position ID; item names are the loot tables of the boxes.
	public List<string> itemNamesFound = new List<string>();
	public List<int> itemPosIDsFound = new List<int>();
	public List<int> coinPosIDsFound = new List<int>();

	private NWMidoriyamaLootData currLevelLootFoundData;

	/// <summary>
	/// The current level's record from LootFound, or a new empty one when the level has none. A
	/// new record joins LootFound only in SaveCurrentMidoriyamEntry, since a level with a record
	/// counts as completed. Setting null makes the next read look the record up again.
	/// </summary>
	public NWMidoriyamaLootData CurrLevelLootFoundData
	{
		get
		{
			if (currLevelLootFoundData == null)
			{
				ObjectId levelID = Globals.GetCurrentLevel().levelID;
				currLevelLootFoundData = LootFound.data.Find(data => data.levelID == levelID);
				if (currLevelLootFoundData == null)
				{
					currLevelLootFoundData = new NWMidoriyamaLootData();
					currLevelLootFoundData.levelID = levelID;
				}
			}
			return currLevelLootFoundData;
		}
		set { currLevelLootFoundData = value; }
	}

	/// <summary>
	/// The same course position always gives the same ID (positions are taken to the centimetre),
	/// so the found coins and boxes the server keeps can be matched on the next run.
	/// </summary>
	public int GenerateLootID(Vector3 position)
	{
		int x = Mathf.RoundToInt(position.x * 100f);
		int y = Mathf.RoundToInt(position.y * 100f);
		int z = Mathf.RoundToInt(position.z * 100f);
		return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
	}

	/// <summary>
	/// Called once the server has saved the run's rewards: the current level's record is kept in
	/// LootFound.
	/// </summary>
	public void SaveCurrentMidoriyamEntry()
	{
		if (!LootFound.data.Contains(CurrLevelLootFoundData))
		{
			LootFound.data.Add(CurrLevelLootFoundData);
		}
	}

	/// <summary>
	/// Called when a Midoriyama run is left unfinished, after the run's pick-ups were cleared. A
	/// run adds its record to LootFound only when saved, so nothing of it is left to drop.
	/// </summary>
	public void RemoveCurrentMidoriyameEntry()
	{
	}
}
