/*
 * Holds the player's data record and changes it through Update methods that clamp values, drive
 * level-ups and report achievements. Each Update method ends by raising its event through a
 * private On method, which does nothing when no listener is subscribed. The On methods for ninja
 * points and levels also start a rank request, or play a sound and open the level-up popup.
 */
using System.Collections.Generic;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;
using MongoDB.Bson;

public class NWPlayer
{
	public NWPlayer ()
	{
		// Every listed BoostType starts with an entry of zero.
		activeBoosts = new Dictionary<BoostType, float>();	
		activeBoosts.Add( BoostType.Strength, 0 );
		activeBoosts.Add( BoostType.Dexterity, 0 );
		activeBoosts.Add( BoostType.Jump, 0 );
		activeBoosts.Add( BoostType.Endurance, 0 );
		activeBoosts.Add( BoostType.Speed, 0 );

		activeBoostsRef = new List<ObjectId>();
	}
	
	public NWPlayerData Data{get;set;}
	public Dictionary<BoostType, float> activeBoosts {get;set;}
	public List<ObjectId> activeBoostsRef;
		
	public event PlayerHandlerFloatTwo EnduranceChange;
	public event PlayerHandlerInt	   ScoreChange;
	public event PlayerDataHandlerU    XpChange;
	public event PlayerDataHandler	   NinjaPointChange;
	public event PlayerDataHandler	   CoinChange;
	public event PlayerDataHandler	   GemChange;
	public event PlayerDataHandlerU    TreasureChestsChange;
	public event PlayerDataHandlerLevel  LevelChange;
	
	public delegate void PlayerHandlerInt( int value );
	public delegate void PlayerHandlerFloat( float value );
	public delegate void PlayerHandlerFloatTwo( float valOne, float val2 );
	public delegate void PlayerDataHandler( int value );
	public delegate void PlayerDataHandlerU( uint value );
	public delegate void PlayerDataHandlerLevel( NWPlayerLevelDataList levelDataList );
	
	
	public void UpdateEndurance( float currentEndurance, float maxEndurance )
	{
		OnEnduranceChange( currentEndurance, maxEndurance );
	}
	
	public void UpdateEndurance( float numEndurancePoints, float timeInterval, float maxTime )
	{
	}
	
	//===================================================================
	// UNSIGNED PLAYERDATA UPDATES
	//===================================================================
	public void UpdateXp( uint value )
	{
		// countXP is a running total and is never reduced on level-up, so countXPToNextLevel holds
		// cumulative thresholds. The loop can raise several levels at once: at 950 XP with a 1000
		// threshold, gaining 600 gives 1550, and if the next threshold is 1500 the loop runs
		// twice.
		Data.countXP += value;
		
		NWPlayerLevelDataList dataList = new NWPlayerLevelDataList();
		
		while( Data.countXP >= Data.countXPToNextLevel )
		{
			Data.countLevel++;
			
			// After the increment, index countLevel - 1 supplies the rewards and index countLevel
			// the next threshold. Going from level 3 to 4 rewards data[3] and sets the threshold
			// to data[4].xp, so the table must have an entry at the new countLevel.
			NWPlayerLevelData currentData = Globals.PlayerLevelRefs.data[(int)Data.countLevel - 1];
			NWPlayerLevelData newData = Globals.PlayerLevelRefs.data[(int)Data.countLevel];
			Data.countXPToNextLevel = (uint)newData.xp;
			
			dataList.data.Add( currentData );
			
			Globals.Player.UpdateCoin( currentData.rewards[0] );
			Globals.Player.UpdateGem( currentData.rewards[1] );
			Globals.Player.UpdateNinjaPoints( currentData.rewards[2] );
			
			// A reward item is granted only while levelUpItemIDsToAdd still holds a pre-assigned
			// id; the first one is used and then removed.
			if( currentData.rewardItem._id != ObjectId.Empty && Globals.levelUpItemIDsToAdd.Count > 0 )
			{
				ObjectId itemID = Globals.levelUpItemIDsToAdd[0];
				InventoryManager.Inventory.AcquireItem( currentData.rewardItem._id, 
													   PurchaseType.Reward, 
													   1,
													   currentData.rewardItem.itemType,
													   false,
													   itemID );
				Globals.levelUpItemIDsToAdd.Remove( itemID );
			}
		
			IxnonexDebug.Log( "Level up to " + Data.countLevel + ", actually leveled up to " + currentData.level +
				", gained " + currentData.rewards[0] + " coins, " + currentData.rewards[1] + " gems, " + 
				currentData.rewards[2] + " NP, and " + currentData.rewardItem._id.ToString() + " (refID for item)" );
		}
		
		if( dataList.data.Count > 0 )
		{
			OnLevelChange( dataList );
		}
		
		OnXpChange( value );
	}
	
	
	//===================================================================
	// INT PLAYERDATA UPDATES
	//===================================================================
	public void UpdateNinjaPoints( int value )
	{
		// The clamp to zero happens after adding, and the event still receives the requested
		// value, not the amount applied.
		Data.countNinjaPoints += value;
		
		if( Data.countNinjaPoints < 0 )
		{
			Data.countNinjaPoints = 0;
		}
		
		if( value > 0 )
		{
			AchievementManager.Instance.OnAchievementAction( NinjaWarriorClassLib.Achievements.AchievementType.NinjaPointsGathered,  value  );
		}
		
		OnNinjaPointChange( value );
	}
	public void UpdateCoin( int value )
	{
		// The change is clamped first, so coins never go below zero and listeners and achievements
		// see the amount actually applied: with 30 coins, -50 becomes -30. A value of zero counts
		// as CoinsCollected 0.
		if( Data.countCoins + value < 0 )
		{
			value = -Data.countCoins;
		}
		
		Data.countCoins += value;
		
		if( value < 0 )
		{
			AchievementManager.Instance.OnAchievementAction( NinjaWarriorClassLib.Achievements.AchievementType.CoinsSpent,  -value );
		}
		else
		{
			AchievementManager.Instance.OnAchievementAction( NinjaWarriorClassLib.Achievements.AchievementType.CoinsCollected,  value );
		}
		
		OnCoinChange( value );
	}
	public void UpdateGem( int value )
	{
		// Clamped like coins, but gem changes report no achievement.
		if( Data.countGems + value < 0 )
		{
			value = -Data.countGems;
		}
		
		Data.countGems      += value;
		
		OnGemChange( value );
	}
	
	/// <summary>
	/// Only raises the event; the data record is not changed here.
	/// </summary>
	public void UpdateTreasureChests( uint value )
	{
		OnTreasureChestsChange( value );	
	}
	
	//===================================================================
	// EVENT HANDLER
	//===================================================================
	
	void OnEnduranceChange( float endurance, float maxEndurance )
	{
		if( EnduranceChange != null )
			EnduranceChange( endurance,  maxEndurance );
	}
	
	void OnScoreChange( int score )
	{
		if( ScoreChange != null )
			ScoreChange( score );
	}
	
	void OnXpChange( uint value )
	{
		if( XpChange != null )
			XpChange( value );
	}
	/// <summary>
	/// The NWGetSoloRank request is sent only when a listener is subscribed.
	/// </summary>
	void OnNinjaPointChange( int value )
	{
		if( NinjaPointChange != null )
		{
			NinjaPointChange( value );
			
			NWGetSoloRank greq = new NWGetSoloRank();
			greq.Send();
		}
	}
	void OnCoinChange( int value )
	{
		if( CoinChange != null )
			CoinChange( value );
	}	
	void OnGemChange( int value )
	{
		if( GemChange != null )
			GemChange( value );
	}
	void OnTreasureChestsChange( uint value )
	{
		if( TreasureChestsChange != null )
			TreasureChestsChange( value );
	}
	/// <summary>
	/// The sound and popup happen only when a LevelChange listener exists, and the popup opens only
	/// when the loaded scene is the main menu.
	/// </summary>
	void OnLevelChange( NWPlayerLevelDataList levelDataList )
	{
		if( LevelChange != null )
		{
			AudioController.Play( Globals.happy );
			LevelChange( levelDataList );	
			
			if( Application.loadedLevelName == "ninjawarrior_mainmenu" )
			{
				Menu_LevelUpPopup levelPopup = MenuManager.Instance.GetMenu( MenusToDisplay.LevelUpPopup ) as Menu_LevelUpPopup;
                levelPopup.Enter( levelDataList );
			}
		}
	}
			
}
