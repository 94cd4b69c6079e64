using System.Collections;
using System.Collections.Generic;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using static Ixnonex.NinjaWarrior.Globals;

public class PlayerBarGraph : MonoBehaviour 
{
	#region Variables



	public const float MAX_STAT_VALUE = 2.0f;
	public const float STAT_TOLERANCE = 0.00001f;
	public const float BAR_LERP_TIME = 5.5f;
	public const int NUM_STATS = 5;



	private BarGraph primaryBarGraph;
	private BarGraph secondaryBarGraph;



	private Color COLOR_NEUTRAL = new Color(1f, 0.7176471f, 0);
	private Color COLOR_GAINED = Color.green;
	private Color COLOR_LOSS = Color.red;



	private List<UISprite> graphDiffArrows = new List<UISprite>(NUM_STATS);
	private List<UILabel> graphStatLabel = new List<UILabel>(NUM_STATS);
	private List<UILabel> graphStatNegativeLabel = new List<UILabel>(NUM_STATS);



	#endregion



	#region PlayerBarGraph Start


	
	void Awake()
	{
		primaryBarGraph = new BarGraph();
		secondaryBarGraph = new BarGraph();

		// Bar slot indices follow the stat order endurance 0, strength 1, dex 2, jump 3, speed 4,
		// not the order of the child names a to e.
		primaryBarGraph.statValues[3] = transform.FindChild("bar_a_jmp/bar/spr_bar_inside_current").GetComponent<UIFilledSprite>();
		secondaryBarGraph.statValues[3] = transform.FindChild("bar_a_jmp/bar/spr_bar_inside_difference").GetComponent<UIFilledSprite>();
		
		primaryBarGraph.statValues[0] = transform.FindChild("bar_b_end/bar/spr_bar_inside_current").GetComponent<UIFilledSprite>();
		secondaryBarGraph.statValues[0] = transform.FindChild("bar_b_end/bar/spr_bar_inside_difference").GetComponent<UIFilledSprite>();
		
		primaryBarGraph.statValues[1] = transform.FindChild("bar_c_str/bar/spr_bar_inside_current").GetComponent<UIFilledSprite>();
		secondaryBarGraph.statValues[1] = transform.FindChild("bar_c_str/bar/spr_bar_inside_difference").GetComponent<UIFilledSprite>();
		
		primaryBarGraph.statValues[2] = transform.FindChild("bar_d_dex/bar/spr_bar_inside_current").GetComponent<UIFilledSprite>();
		secondaryBarGraph.statValues[2] = transform.FindChild("bar_d_dex/bar/spr_bar_inside_difference").GetComponent<UIFilledSprite>();
		
		primaryBarGraph.statValues[4] = transform.FindChild("bar_e_spd/bar/spr_bar_inside_current").GetComponent<UIFilledSprite>();
		secondaryBarGraph.statValues[4] = transform.FindChild("bar_e_spd/bar/spr_bar_inside_difference").GetComponent<UIFilledSprite>();


		
		// The lists are filled with five nulls first, so that the index assignments below do not
		// go out of range.
		for (int i = 0; i < 5; i++)
		{
			graphStatLabel.Add(null);
			graphDiffArrows.Add(null);
			graphStatNegativeLabel.Add(null);
		}

		graphStatLabel[3] = transform.FindChild("bar_a_jmp/lbl_difference_numb").GetComponent<UILabel>();
		graphStatLabel[4] = transform.FindChild("bar_e_spd/lbl_difference_numb").GetComponent<UILabel>();
		graphStatLabel[1] = transform.FindChild("bar_c_str/lbl_difference_numb").GetComponent<UILabel>();
		graphStatLabel[0] = transform.FindChild("bar_b_end/lbl_difference_numb").GetComponent<UILabel>();
		graphStatLabel[2] = transform.FindChild("bar_d_dex/lbl_difference_numb").GetComponent<UILabel>();

		graphStatNegativeLabel[3] = transform.FindChild("bar_a_jmp/lbl_difference_numb_negative").GetComponent<UILabel>();
		graphStatNegativeLabel[4] = transform.FindChild("bar_e_spd/lbl_difference_numb_negative").GetComponent<UILabel>();
		graphStatNegativeLabel[1] = transform.FindChild("bar_c_str/lbl_difference_numb_negative").GetComponent<UILabel>();
		graphStatNegativeLabel[0] = transform.FindChild("bar_b_end/lbl_difference_numb_negative").GetComponent<UILabel>();
		graphStatNegativeLabel[2] = transform.FindChild("bar_d_dex/lbl_difference_numb_negative").GetComponent<UILabel>();

		graphDiffArrows[3] = transform.FindChild("bar_a_jmp/spr_triangle").GetComponent<UISprite>();
		graphDiffArrows[4] = transform.FindChild("bar_e_spd/spr_triangle").GetComponent<UISprite>();
		graphDiffArrows[1] = transform.FindChild("bar_c_str/spr_triangle").GetComponent<UISprite>();
		graphDiffArrows[0] = transform.FindChild("bar_b_end/spr_triangle").GetComponent<UISprite>();
		graphDiffArrows[2] = transform.FindChild("bar_d_dex/spr_triangle").GetComponent<UISprite>();
	}
	

	
	#endregion
	


	#region Stats Calculation



	/// <summary>
	/// Get Player's current stats.
	/// </summary>
	/// <returns>Player's current stats.</returns>
	public static List<float> GetPlayerStats()
	{
		List<float> playerStats = new List<float>(NUM_STATS);
		for (int i = 0; i < NUM_STATS; i++)
		{
			playerStats.Add(0);
		}

		List<float> playerAvatarStats = GetPlayerAvatarStats();
		for (int i = 0; i < playerAvatarStats.Count; i++)
		{
			playerStats[i] += playerAvatarStats[i];
		}

		List<float> playerBoostStats = GetPlayerBoostStats();
		for (int i = 0; i < playerBoostStats.Count; i++)
		{
			playerStats[i] += playerBoostStats[i];
		}

		return playerStats;
	}


	
	/// <summary>
	/// Get Player's current avatar stats.
	/// </summary>
	/// <returns>Player's current avatar stats.</returns>
	public static List<float> GetPlayerAvatarStats ()
	{
		List<float> playerStats = new List<float>(NUM_STATS);
		for (int i = 0; i < NUM_STATS; i++)
		{
			playerStats.Add(0);
		}

		for (int i = 0; i < Player.Data.equippedAvatarItems.Count; i++)
		{
			// Slots 2 and 3 add nothing to the stat totals. DrawOpponentStats skips the same
			// indices, so the player and the opponent are summed the same way.
			if (i == 2 || i == 3)
			{
				continue;
			}

			NWAvatarPartsData invAvatar = InventoryManager.AvatarParts.GetInvPart(Player.Data.equippedAvatarItems[i]);
			if (invAvatar != null && InventoryManager.Inventory.avatarPartsRef.ContainsKey(
				invAvatar.refID)
			    )
			{
				NWRefAvatarPartData refAvatar = InventoryManager.Inventory.avatarPartsRef[invAvatar.refID];

				// Stat arrays are indexed by level minus one, so level 1 reads element 0. A
				// levelOrCount of 0 or less, or one above the array length, throws.
				playerStats[3] += refAvatar.jump[invAvatar.levelOrCount -1];
				playerStats[4] += refAvatar.speed[invAvatar.levelOrCount -1];
				playerStats[1] += refAvatar.strength[invAvatar.levelOrCount -1];
				playerStats[2] += refAvatar.dexterity[invAvatar.levelOrCount -1];
				playerStats[0] += refAvatar.endurance[invAvatar.levelOrCount -1];
			}
		}
		
		return playerStats;
	}



	/// <summary>
	/// Get player's current boost stats.
	/// </summary>
	/// <returns>Player's current boost stats.</returns>
	public static List<float> GetPlayerBoostStats ()
	{
		List<float> playerStats = new List<float>(NUM_STATS);
		for (int i = 0; i < NUM_STATS; i++)
		{
			playerStats.Add(0);
		}

		// This always returns five zeros, so GetPlayerStats is equal to the avatar stats alone.
		return playerStats;
	}



	/// <summary>
	/// Get stat values from equipping the avatar parts.
	/// </summary>
	/// <param name="avatarParts">Avatar parts that will be added.</param>
	/// <returns>Stat values from equipping the avatar parts.</returns>
	public static List<float> GetAvatarPartDifference(List<NWEquippedAvatarPart> avatarParts)
	{
		List<float> statValues = new List<float>(NUM_STATS);
		for (int j = 0; j < NUM_STATS; j++)
		{
			statValues.Add(0);
		}

		foreach(NWEquippedAvatarPart ap in avatarParts)
		{
			if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(ap.partRefId))
			{
				NWRefAvatarPartData refAvatar = InventoryManager.Inventory.avatarPartsRef[ap.partRefId];

				// When the target slot is already filled, the part in it is replaced. The change
				// is the new stat minus the old one: a new jump of 0.3 replacing an old 0.2 adds
				// 0.1.
				if (Player.Data.equippedAvatarItems[(int)refAvatar.slot] != ObjectId.Empty)
				{
					NWAvatarPartsData invAvatar = InventoryManager.AvatarParts.GetInvPart(Player.Data.equippedAvatarItems[(int)refAvatar.slot]);
					// This indexes avatarPartsRef without a ContainsKey check, unlike the new part
					// above.
					NWRefAvatarPartData oldRefAvatar = InventoryManager.Inventory.avatarPartsRef[invAvatar.refID];
					
					statValues[3] += refAvatar.jump[ap.partLevel - 1] - oldRefAvatar.jump[invAvatar.levelOrCount - 1];
					statValues[4] += refAvatar.speed[ap.partLevel - 1] - oldRefAvatar.speed[invAvatar.levelOrCount - 1];
					statValues[1] += refAvatar.strength[ap.partLevel - 1] - oldRefAvatar.strength[invAvatar.levelOrCount - 1];
					statValues[2] += refAvatar.dexterity[ap.partLevel - 1] - oldRefAvatar.dexterity[invAvatar.levelOrCount - 1];
					statValues[0] += refAvatar.endurance[ap.partLevel - 1] - oldRefAvatar.endurance[invAvatar.levelOrCount - 1];
				}
				else
				{
					statValues[3] += refAvatar.jump[ap.partLevel - 1];
					statValues[4] += refAvatar.speed[ap.partLevel - 1];
					statValues[1] += refAvatar.strength[ap.partLevel - 1];
					statValues[2] += refAvatar.dexterity[ap.partLevel - 1];
					statValues[0] += refAvatar.endurance[ap.partLevel - 1];
				}
			}
		}
		return statValues;
	}



	/// <summary>
	/// Get stat values from equipping the boosts.
	/// </summary>
	/// <param name="boosts">Boosts that will be added.</param>
	/// <returns>Stat values from equipping the boosts.</returns>
	public static List<float> GetBoostDifference(List<ObjectId> boosts)
	{
		List<float> statValues = new List<float>(NUM_STATS);
		for (int j = 0; j < NUM_STATS; j++)
		{
			statValues.Add(0);
		}
		
		foreach(ObjectId b in boosts)
		{
			// Boost IDs that are not found in boostsRef are skipped without adding anything.
			if (InventoryManager.Inventory.boostsRef.ContainsKey(b))
			{
				NWRefBoostData refBoost = InventoryManager.Inventory.boostsRef[b];

				statValues[3] += refBoost.statBoostValue[3];
				statValues[4] += refBoost.statBoostValue[4];
				statValues[1] += refBoost.statBoostValue[1];
				statValues[2] += refBoost.statBoostValue[2];
				statValues[0] += refBoost.statBoostValue[0];
			}
		}
		return statValues;
	}



	/// <summary>
	/// Normalize the list.
	/// </summary>
	/// <param name="statValues">List of stat values to normalize.</param>
	public static void NormalizeList(List<float> statValues)
	{
		// A zero list has no effect on the shared maximum, so only the primary list decides the
		// scale, down to the MAX_STAT_VALUE floor.
		List<float> tempStatValues = new List<float>(statValues.Count);
		for (int i = 0; i < statValues.Count; i++)
		{
			tempStatValues.Add(0);
		}

		NormalizeLists(statValues, tempStatValues);
	}


	
	/// <summary>
	/// Normalize the lists together based on the 2 lists.
	/// </summary>
	/// <param name="statValuesPrimary">List of stat values to normalize.</param>
	/// <param name="statValuesSecondary">Secondary list use to normalize the primary list.</param>
	public static void NormalizeLists(List<float> statValuesPrimary, List<float> statValuesSecondary)
	{
		//Find max
		float maxStatValue = MAX_STAT_VALUE;

		// The secondary list is indexed by the primary's Count, so it must be at least that long.
		for(int i = 0; i < statValuesPrimary.Count; i++)
		{
			if (statValuesPrimary[i] > maxStatValue)
			{
				maxStatValue = statValuesPrimary[i];
			}
			if (statValuesSecondary[i] > maxStatValue)
			{
				maxStatValue = statValuesSecondary[i];
			}
		}


		//Normalize values
		for(int i = 0; i < statValuesPrimary.Count; i++)
		{
			statValuesPrimary[i] /= maxStatValue;
			statValuesSecondary[i] /= maxStatValue;
		}
	}



	#endregion 



	#region DrawBarGraph



	public void DrawEmptyBarGraph()
	{
		// A running animation is stopped so that it cannot overwrite the zero fills.
		StopAllCoroutines();

		//This creates a bar graph in which the stats are all zero.
		List<float> emptyStats = new List<float>(NUM_STATS);
		for(int i = 0; i < NUM_STATS; i++)
		{
			emptyStats.Add(0f);
		}

		DrawPlayerStatsBarGraph(emptyStats);
	}

	public void DrawPlayerStats()
	{
		List<float> playerStats = GetPlayerStats();

		// A running comparison animation is stopped before the static bars are drawn, so that it
		// does not keep moving them afterwards.
		StopAllCoroutines();

		DrawPlayerStatsBarGraph(playerStats);
	}



	/// <summary>
	/// Draws the stats to the barGraph widget.
	/// </summary>
	/// <param name="playerStats">Stats that you want to get filled in the barGraph.</param>
	private void DrawPlayerStatsBarGraph(List<float> playerStats)
	{
		// The label shows the stat times 100 with no decimals, so 0.456 is shown as "46". This
		// happens before NormalizeList scales playerStats in place.
		for(int i = 0; i < playerStats.Count; i++)
		{
			graphStatLabel[i].text = (playerStats[i] * 100).ToString("F0");
			graphStatLabel[i].color = COLOR_NEUTRAL;

			FillNegativeStats(i, playerStats[i]);

			UIUtils.SetUIWidgetRecursively(
				graphDiffArrows[i].gameObject, 
				false
			);
		}

		// This changes the caller's list. Callers must not reuse it afterwards and expect raw
		// values.
		NormalizeList(playerStats);


		for(int i = 0; i < playerStats.Count; i++)
		{
			primaryBarGraph.statValues[i].color = COLOR_NEUTRAL;
			primaryBarGraph.statValues[i].fillAmount = playerStats[i];
			
			// The difference bar is emptied because a single-list draw has nothing to compare
			// against.
			secondaryBarGraph.statValues[i].fillAmount = 0;
		}
	}
	


	/// <summary>
	/// Fill the label
	/// </summary>
	private void FillLabel (int labelIndex, float stat)
	{
		graphStatLabel[labelIndex].text = (stat * 100).ToString("F0");

		if (stat > 0)
		{
			graphStatLabel[labelIndex].color = COLOR_GAINED;
		}
		else if (stat < 0)
		{
			graphStatLabel[labelIndex].color = COLOR_LOSS;
		}
		else
		{
			graphStatLabel[labelIndex].color = COLOR_NEUTRAL;
		}
	}



	/// <summary>
	/// Flip the arrow
	/// </summary>
	/// <param name="arrowIndex">Index of arrow to flip.</param>
	/// <param name="stat">Stat to use to determine which way to get the arrow to flip.</param>
	private void FlipArrow(int arrowIndex, float stat)
	{
		if (stat > 0)
		{
			UIUtils.SetUIWidgetRecursively(
				graphDiffArrows[arrowIndex].gameObject, 
				true
			);
			
			graphDiffArrows[arrowIndex].transform.localRotation = Quaternion.identity;
		}
		else if (stat < 0)
		{
			UIUtils.SetUIWidgetRecursively(
				graphDiffArrows[arrowIndex].gameObject, 
				true
			);
			
			graphDiffArrows[arrowIndex].transform.localRotation = 
				Quaternion.Euler(0, 0, 180);
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(
				graphDiffArrows[arrowIndex].gameObject, 
				false
			);
		}
	}



	/// <summary>
	/// Fill the negative stats
	/// </summary>
	/// <param name="labelIndex">Label index.</param>
	/// <param name="stat">Stat.</param>
	private void FillNegativeStats (int labelIndex, float stat)
	{
		// The negative label is shown only when the value itself is below zero, not when the
		// difference is. Zero hides it.
		if (stat >= 0)
		{
			UIUtils.SetUIWidgetRecursively(
				graphStatNegativeLabel[labelIndex].gameObject, 
				false
			);
		}
		else
		{
			UIUtils.SetUIWidgetRecursively(
				graphStatNegativeLabel[labelIndex].gameObject, 
				true
			);
			
			graphStatNegativeLabel[labelIndex].text = 
				(stat * 100).ToString("F0");
		}
	}





	/// <summary>
	/// Draws the player stats with the item added to see the variance.
	/// </summary>
	/// <param name="refID">Reference ID.</param>
	/// <param name="level">Level.</param>
	public void DrawPlayerStatsWithAvatarPart(ObjectId refID, int level)
	{
		NWEquippedAvatarPart primaryPart = new NWEquippedAvatarPart();
		primaryPart.partLevel = level;
		primaryPart.partRefId = refID;

		List<NWEquippedAvatarPart> parts = new List<NWEquippedAvatarPart>();
		parts.Add(primaryPart);

		List<float> primaryStats = GetPlayerStats();
		
		List<float> secondaryStats = GetPlayerStats();
		List<float> difference = GetAvatarPartDifference (parts);
		for (int i = 0; i < difference.Count; i++)
		{
			secondaryStats[i] += difference[i];
		}

		DrawPlayerStatsBarGraph(primaryStats, secondaryStats);
	}



	/// <summary>
	/// Draws the player stats with the items added to see the variance.
	/// </summary>
	/// <param name="parts">Reference parts, each added at level 1.</param>
	public void DrawPlayerStatsWithAvatarPart (List<NWRefAvatarPartData> parts)
	{
		List<NWEquippedAvatarPart> equippedParts = new List<NWEquippedAvatarPart>();
		foreach (NWRefAvatarPartData refPart in parts)
		{
			NWEquippedAvatarPart part = new NWEquippedAvatarPart ();
			// Every part in this list is previewed at level 1.
			part.partLevel = 1;
			part.partRefId = refPart._id;
			equippedParts.Add(part);
		}

		List<float> primaryStats = GetPlayerStats();
		
		List<float> secondaryStats = GetPlayerStats();
		List<float> difference = GetAvatarPartDifference (equippedParts);
		for (int i = 0; i < difference.Count; i++)
		{
			secondaryStats[i] += difference[i];
		}

		DrawPlayerStatsBarGraph(primaryStats, secondaryStats);
	}



	/// <summary>
	/// Draws the player stats without the equipped item to see the variance.
	/// </summary>
	/// <param name="equippedPart">Equipped part.</param>
	public void DrawPlayerStatsWithoutAvatarPart(NWAvatarPartsData equippedPart)
	{
		// An unknown reference leaves the graph unchanged.
		if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(equippedPart.refID))
		{
			NWRefAvatarPartData refAvatar = InventoryManager.Inventory.avatarPartsRef[equippedPart.refID];

			List<float> primaryStats = GetPlayerStats();
			
			List<float> secondaryStats = GetPlayerStats();
			secondaryStats[3] -= refAvatar.jump[equippedPart.levelOrCount - 1];
			secondaryStats[4] -= refAvatar.speed[equippedPart.levelOrCount - 1];
			secondaryStats[1] -= refAvatar.strength[equippedPart.levelOrCount - 1];
			secondaryStats[2] -= refAvatar.dexterity[equippedPart.levelOrCount - 1];
			secondaryStats[0] -= refAvatar.endurance[equippedPart.levelOrCount - 1];

			DrawPlayerStatsBarGraph(primaryStats, secondaryStats);
		}
	}



	/// <summary>
	/// Draws the player stats with the boost added.
	/// </summary>
	/// <param name="boost">Boost reference ID.</param>
	public void DrawPlayerStatsWithBoost(ObjectId boost)
	{
		List<ObjectId> boosts = new List<ObjectId>();
		boosts.Add(boost);

		DrawPlayerStatsWithBoost(boosts);
	}



	/// <summary>
	/// Draws the player stats with the boosts added.
	/// </summary>
	/// <param name="boosts">Boost reference IDs.</param>
	public void DrawPlayerStatsWithBoost(List<ObjectId> boosts)
	{
		List<float> boostDifference = GetBoostDifference(boosts);

		List<float> primaryStats = GetPlayerStats();
		
		List<float> secondaryStats = GetPlayerStats();
		for(int i = 0; i < boostDifference.Count; i++)
		{
			secondaryStats[i] += boostDifference[i];
		}
		
		DrawPlayerStatsBarGraph(primaryStats, secondaryStats);
	}



	/// <summary>
	/// Draws the player stats bar graph, then fills the labels that give the numerical difference between the two values
	/// Also draws the visual bar graph in which the values decrease to the new stats
	/// </summary>
	/// <param name="playerStats">Primary stats, usually the players'</param>
	/// <param name="updatedStats">Secondary stats, usually updated player stats</param>
	public void DrawPlayerStatsBarGraph(List<float> playerStats, List<float> updatedStats)
	{
		// A running animation is stopped first, so that two coroutines never drive the same
		// fillAmount values.
		StopAllCoroutines();

		StartCoroutine(DrawPlayerStatsBarGraphCo(playerStats, updatedStats));
	}



	/// <summary>
	/// Draws the player stats bar graph, then fills the labels that give the numerical difference between the two values
	/// Also draws the visual bar graph in which the values decrease to the new stats
	/// </summary>
	/// <param name="playerStats">Primary stats, usually the players'</param>
	/// <param name="updatedStats">Secondary stats, usually updated player stats</param>
	private IEnumerator DrawPlayerStatsBarGraphCo(List<float> playerStats, List<float> updatedStats)
	{
		// Labels, arrows and negative labels are filled from the raw values before NormalizeLists
		// runs, because normalizing divides both lists in place and the numbers shown must stay
		// unscaled.
		for(int i = 0; i < playerStats.Count; i++)
		{
			FillLabel(i, updatedStats[i] - playerStats[i]);

			// This is given the updated value, not the difference, so the negative label shows the
			// new total when it goes below zero.
			FillNegativeStats(i, updatedStats[i]);
			
			FlipArrow(i, updatedStats[i] - playerStats[i]);
		}


		// Both lists are scaled by one shared maximum, so primary and secondary bars stay
		// comparable. The maximum never goes below MAX_STAT_VALUE: with raw stats 0.5 and 1.0 and
		// no value above 2.0, the bars fill to 0.25 and 0.5.
		NormalizeLists(playerStats, updatedStats);
		
		// Both bars start at the primary value. The loop below then moves only one of them, so the
		// gap between them shows the change.
		for(int i = 0; i < playerStats.Count; i++)
		{
			primaryBarGraph.statValues[i].fillAmount = playerStats[i];
			secondaryBarGraph.statValues[i].fillAmount = playerStats[i];
			
			// A loss is drawn by shrinking the neutral primary bar so that it uncovers the red
			// secondary bar behind it. A gain is drawn by growing the green secondary bar past the
			// primary one.
			if (playerStats[i] > updatedStats[i])
			{
				primaryBarGraph.statValues[i].color = COLOR_NEUTRAL;
				secondaryBarGraph.statValues[i].color = COLOR_LOSS;
			}
			else if (playerStats[i] < updatedStats[i])
			{
				primaryBarGraph.statValues[i].color = COLOR_NEUTRAL;
				secondaryBarGraph.statValues[i].color = COLOR_GAINED;
			}
			else
			{
				primaryBarGraph.statValues[i].color = COLOR_NEUTRAL;
				secondaryBarGraph.statValues[i].color = COLOR_NEUTRAL;
			}
		}


		// The loop keeps going while at least one bar is 0.001 or more away from its target. Lerp
		// with BAR_LERP_TIME * deltaTime closes that share of the gap each frame, so at 60 fps
		// about 9% of the remaining gap is closed per frame.
		int lerpingBars = playerStats.Count;
		while (lerpingBars > 0)
		{
			lerpingBars = 0;
			for(int i = 0; i < playerStats.Count; i++)
			{
				// This branch test matches the colour branches above. Equal values fall through to
				// the secondary bar, which is already at its target, so they add nothing to
				// lerpingBars.
				if (playerStats[i] > updatedStats[i])
				{
					if (Mathf.Abs(primaryBarGraph.statValues[i].fillAmount - updatedStats[i])  >= 0.001f)
					{
						lerpingBars++;
						primaryBarGraph.statValues[i].fillAmount = Mathf.Lerp(primaryBarGraph.statValues[i].fillAmount, updatedStats[i], BAR_LERP_TIME * Time.deltaTime);
					}
				}
				else
				{
					if (Mathf.Abs(updatedStats[i] - secondaryBarGraph.statValues[i].fillAmount)  >= 0.001f)
					{
						lerpingBars++;
						secondaryBarGraph.statValues[i].fillAmount = Mathf.Lerp(secondaryBarGraph.statValues[i].fillAmount, updatedStats[i], BAR_LERP_TIME * Time.deltaTime);
					}
				}
			}
			
			// Each frame yields once. StopAllCoroutines in the public overload cancels an
			// animation still running before a new one starts.
			yield return Globals.waitForEndOfFrame;
		}
	}



	/// <summary>
	/// Draws the avatar part evolved stats.
	/// </summary>
	/// <param name="currentPart">Current part.</param>
	public void DrawAvatarPartEvolvedStats(NWAvatarPartsData currentPart)
	{
		List<float> currentPartStats = new List<float>(NUM_STATS);
		List<float> evolvedPartStats = new List<float>(NUM_STATS);
		for (int i = 0; i < NUM_STATS; i++)
		{
			currentPartStats.Add(0);
			evolvedPartStats.Add(0);
		}
		

		if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(currentPart.refID))
		{
			NWRefAvatarPartData refPart = InventoryManager.Inventory.avatarPartsRef[currentPart.refID];
			// This indexes without a check, so a part whose evolveID is not found in
			// avatarPartsRef throws here.
			NWRefAvatarPartData refEvolvedPart = InventoryManager.Inventory.avatarPartsRef[refPart.evolveID];


			currentPartStats[3] = refPart.jump[currentPart.levelOrCount - 1];
			currentPartStats[4] = refPart.speed[currentPart.levelOrCount - 1];
			currentPartStats[1] = refPart.strength[currentPart.levelOrCount - 1];
			currentPartStats[2] = refPart.dexterity[currentPart.levelOrCount - 1];
			currentPartStats[0] = refPart.endurance[currentPart.levelOrCount - 1];
			
			// An evolved part is compared at its first level, index 0.
			evolvedPartStats[3] = refEvolvedPart.jump[0];
			evolvedPartStats[4] = refEvolvedPart.speed[0];
			evolvedPartStats[1] = refEvolvedPart.strength[0];
			evolvedPartStats[2] = refEvolvedPart.dexterity[0];
			evolvedPartStats[0] = refEvolvedPart.endurance[0];


			DrawPlayerStatsBarGraph(currentPartStats, evolvedPartStats);
		}
	}



	/// <summary>
	/// Draws the avatar part enhanced stats.
	/// </summary>
	/// <param name="enhancedPart">Enhanced part.</param>
	/// <param name="currentLevel">Current level.</param>
	/// <param name="enhancedLevel">Enhanced level.</param>
	public void DrawAvatarPartEnhancedStats(NWAvatarPartsData enhancedPart, int currentLevel, int enhancedLevel)
	{
		NWEquippedAvatarPart primaryPart = new NWEquippedAvatarPart();
		primaryPart.partRefId = enhancedPart.refID;
		primaryPart.partLevel = currentLevel;

		// When the levels are equal, the part is drawn alone with no difference bars.
		if (currentLevel != enhancedLevel)
		{
			NWEquippedAvatarPart secondaryPart = new NWEquippedAvatarPart ();
			secondaryPart.partRefId = enhancedPart.refID;
			secondaryPart.partLevel = enhancedLevel;
			
			DrawPlayerStatsBarGraph(GetAvatarPartStats(primaryPart), GetAvatarPartStats(secondaryPart));
		}
		else
		{
			DrawPlayerStatsBarGraph(GetAvatarPartStats(primaryPart));
		}
	}



	/// <summary>
	/// Get the stat values of an avatar part using the part and its refpart
	/// </summary>
	/// <param name="part">Part you want to get the values from.</param>
	/// <returns>Avatar part's stat values</returns>
	public List<float> GetAvatarPartStats(NWEquippedAvatarPart part)
	{
		List<float> partStats = new List<float>(NUM_STATS);
		for (int i = 0; i < NUM_STATS; i++)
		{
			partStats.Add(0);
		}

		if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(part.partRefId))
		{
			NWRefAvatarPartData refAvatar = InventoryManager.Inventory.avatarPartsRef[part.partRefId];
			
			partStats[3] = refAvatar.jump[part.partLevel - 1];
			partStats[4] = refAvatar.speed[part.partLevel - 1];
			partStats[1] = refAvatar.strength[part.partLevel - 1];
			partStats[2] = refAvatar.dexterity[part.partLevel - 1];
			partStats[0] = refAvatar.endurance[part.partLevel - 1];
		}

		return partStats;
	}



	/// <summary>
	/// Draws the avatar part stats to the barGraph widget for avatar part viewing.
	/// </summary>
	/// <param name="avatarPart">Avatar part.</param>
	public void DrawAvatarPartStats(NWAvatarPartsData avatarPart)
	{
		// The inner check below repeats this condition, so the draw happens only when the
		// reference exists. An unknown part leaves the graph unchanged.
		if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(avatarPart.refID))
		{
			List<float> statValues = new List<float>(NUM_STATS);
			for (int i = 0; i < NUM_STATS; i++)
			{
				statValues.Add(0);
			}

			if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(avatarPart.refID))
			{
				NWRefAvatarPartData refAvatar = InventoryManager.Inventory.avatarPartsRef[avatarPart.refID];

				statValues[3] = refAvatar.jump[avatarPart.levelOrCount -1];
				statValues[4] = refAvatar.speed[avatarPart.levelOrCount -1];
				statValues[1] = refAvatar.strength[avatarPart.levelOrCount -1];
				statValues[2] = refAvatar.dexterity[avatarPart.levelOrCount -1];
				statValues[0] = refAvatar.endurance[avatarPart.levelOrCount -1];

				DrawPlayerStatsBarGraph(statValues);
			}
		}
	}



	/// <summary>
	/// Updates the opponent stats on the barGraph contentHolder.
	/// Draws Against other player
	/// </summary>
	/// <param name="opponentPlayer">Opponent player.</param>
	public void DrawOpponentStats(NWLeaderboardEntryData opponentPlayer)
	{
		List<float> primaryStats = new List<float>(NUM_STATS);
		List<float> secondaryStats = new List<float>(NUM_STATS);
		for (int i = 0; i < NUM_STATS; i++)
		{
			secondaryStats.Add(0);
			primaryStats.Add(0);
		}

		for (int i = 0; i < opponentPlayer.equippedParts.Count; i++)
		{
			if (i == 2 || i == 3)
			{
				continue;
			}

			// Empty slots carry ObjectId.Empty and are skipped.
			if (opponentPlayer.equippedParts[i].partRefId != ObjectId.Empty)
			{
				List<float> tempStats = GetAvatarPartStats(opponentPlayer.equippedParts[i]);
				for (int j = 0; j < tempStats.Count; j++)
				{
					secondaryStats[j] += tempStats[j];
				}
			}
		}

		List<float> boostStats = GetBoostDifference(opponentPlayer.equippedBoosts);
		for (int i = 0; i < secondaryStats.Count; i++)
		{
			// The opponent total is equipped parts plus boosts. The opponent is the baseline and
			// the local player is the compared value, so green means the player is ahead.
			primaryStats[i] += secondaryStats[i] + boostStats[i];
		}

		// Here the opponent's stats are the primary list and the player's are the updated list,
		// the reverse of the equip previews.
		DrawPlayerStatsBarGraph(primaryStats, GetPlayerStats());
	}


	
	/// <summary>
	/// Updates the opponent stats on the barGraph contentHolder
	/// Used for friend profile pages
	/// </summary>
	/// <param name="cachedPlayer">Friend's cached profile.</param>
	public void DrawFriendStats(NWPlayerProfileData cachedPlayer)
	{
		List<float> primaryStats = new List<float>(NUM_STATS);
		for (int i = 0; i < NUM_STATS; i++)
		{
			primaryStats.Add(0);
		}

		List<NWEquippedAvatarPart> equippedParts = new List<NWEquippedAvatarPart>();
		for (int i = 0; i < cachedPlayer.playerData.equippedAvatarItems.Count; i++)
		{
			if(cachedPlayer.playerData.equippedAvatarItems[i] != ObjectId.Empty)
			{
				// An equipped ID that has no matching inventory entry is skipped. Unlike the
				// player and opponent paths, no slots are skipped here.
				foreach (NWAvatarPartsData apd in cachedPlayer.inventoryData.avatarParts)
				{
					if (apd._id == cachedPlayer.playerData.equippedAvatarItems[i])
					{
						NWEquippedAvatarPart equippedPart = new NWEquippedAvatarPart();
						equippedPart.partLevel = apd.levelOrCount;
						equippedPart.partRefId = apd.refID;
						equippedParts.Add (equippedPart);
						break;
					}
				}
			}
		}
		
		for(int i = 0; i < equippedParts.Count; i++)
		{
			List<float> tempStats = GetAvatarPartStats(equippedParts[i]);
			for(int j = 0; j < tempStats.Count; j++)
			{
				primaryStats[j] += tempStats[j];
			}
		}

		// Friend totals count avatar parts only, with no boosts added.
		DrawPlayerStatsBarGraph(primaryStats, GetPlayerStats());
	}



	private void DrawCompetitiveBarGraph()
	{
	}
	#endregion
	
}
