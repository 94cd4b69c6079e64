/*
 * Submits a finished course time for the leaderboard and applies the rewards the server returns.
 * Send builds the entry from Globals: player, level, theme, boosts, mode and tutorial step, plus
 * opponent data when a multiplayer opponent is set. It keeps the entry so that OnReply can compare
 * the time with the server's old best. On success OnReply adds the level-up items, the acquired
 * items and the currency to the player, then sets timeSet.
 */
using UnityEngine;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

using MongoDB.Bson;
using LitJson;

using Ixnonex.NinjaWarrior;

public class NWAddLeaderboardEntry
{
	
	/// <summary>
	/// Set after any reply, successful or not, and used by callers to wait for completion.
	/// </summary>
	public bool 					timeSet = false;
	/// <summary>
	/// The parsed server reply, left public so callers can read rankings and rewards after timeSet
	/// turns true.
	/// </summary>
	public NWRewardDataList 		reply = null;
	
	/// <summary>
	/// Kept from Send because OnReply needs the submitted course time and challenge ID.
	/// </summary>
	private NWAddLeaderboardEntryPracticeData 		entryData;
	
	public void Send(ObjectId accountID, NWRefLevelData levelData, long courseTime)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWAddLeaderboardEntry.Send");
		
		entryData = new NWAddLeaderboardEntryPracticeData();
		
		entryData.leaderboardEntry.accountID = Globals.Player.Data._id;
		entryData.leaderboardEntry.challengeID = levelData.levelID;
		entryData.leaderboardEntry.courseTime = courseTime;
		entryData.leaderboardEntry.themeIndex = Globals.currentThemeIndex;
		entryData.tutorialStep = Globals.Player.Data.tutorialProgress;
		entryData.leaderboardEntry.equippedBoosts = Globals.Player.activeBoostsRef;
		entryData.mode = Globals.mode;
		// Opponent fields stay at their defaults in single-player runs, where multiplayerOpponent
		// is null.
		if(Globals.multiplayerOpponent != null)
		{
			entryData.leaderboardEntry.opponentCourseTime = Globals.multiplayerOpponent.oppStageData.courseTime;
			entryData.leaderboardEntry.opponentLevel = Globals.multiplayerOpponent.oppLevel;
			entryData.leaderboardEntry.opponentID = Globals.multiplayerOpponent.oppStageData.accountID;
			entryData.leaderboardEntry.opponentEquippedBoostRefs = Globals.multiplayerOpponent.oppStageData.equippedBoosts;
			entryData.leaderboardEntry.opponentEquippedParts = Globals.multiplayerOpponent.oppStageData.equippedParts;
		}
		entryData.leaderboardEntry.isRetaliation = Globals.isRetaliation;

		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWADDLEADERBOARDENTRY", entryData);
		
		if (Globals.multiplayerOpponent != null)
		{
			Bark.Event (  new string[]{"PLAYER","ENDLEVEL",Globals.mode.ToString(),levelData.levelID.ToString(),courseTime.ToString(), Globals.multiplayerOpponent.oppStageData.accountID.ToString(), Globals.multiplayerOpponent.oppStageData.courseTime.ToString() } );
		}
		else
		{
			Bark.Event (  new string[]{"PLAYER","ENDLEVEL",Globals.mode.ToString(),levelData.levelID.ToString(),courseTime.ToString()} );
		}
	}
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		reply = (NWRewardDataList)JsonMapper.ToObject<NWRewardDataList>(str);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			IxnonexDebug.LogUI("Leaderboard entry added/updated!");
			
			// Stores the time locally only if it beats the old best, or if there was no old best,
			// which the server marks as -1. A time of 5000 against an old best of 6000 is stored,
			// and the same time against 4000 is not.
			if ((entryData.leaderboardEntry.courseTime < reply.oldBestCourseTime) || (reply.oldBestCourseTime == -1))
			{
				LeaderboardManager.Leaderboard.SetLevelTime(entryData.leaderboardEntry.challengeID,entryData.leaderboardEntry.courseTime,reply.courseRanking);
			}

			// Level-up reward IDs are queued in Globals here and not granted at this point.
			foreach(ObjectId id in reply.levelUpRewardIDs) 
			{
				Globals.levelUpItemIDsToAdd.Add(id);
			}

			foreach(NWRewardItemData item in reply.items) 
			{
				NWAcquireItem.AcquireItem(item);
			}

			foreach (NWLootContainer item in reply.currencyRewards) 
			{
				if (item.type == LootType.Coin) 
				{
					Globals.Player.UpdateCoin(item.moneyValue);
				}
				else if (item.type == LootType.Gem) 
				{
					Globals.Player.UpdateGem(item.moneyValue);
				}
			}

			// The rewards array is read by fixed position: 0 coins, 1 gems, 2 ninja points, 3
			// experience. With rewards [100, 2, 10, 50] and multiplayer bonuses of 3 and 4, the
			// player gains 100 coins, 2 gems, 50 XP and 17 ninja points.
			Globals.Player.UpdateCoin(reply.rewards[0]);
			Globals.Player.UpdateGem(reply.rewards[1]);
			Globals.Player.UpdateXp((uint)reply.rewards[3]);
			Globals.Player.UpdateNinjaPoints(reply.rewards[2] + reply.mpNPStatDiffReward + reply.mpNPTimeDiffReward);
		}
		else
		{
			IxnonexDebug.LogUI("Leaderboard entry failed to add/update!");
		}
		
		timeSet = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}

}
