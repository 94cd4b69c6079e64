/*
 * Loads achievement reference data either from the server or from a local cache file. Send asks
 * the server when RefHashData marks nw_ref_achievements for update, when IgnoreCache is set, or
 * when no cached file exists. Otherwise it loads the file, passes it to AchievementManager and
 * sets replyReceived without any network call. OnReply feeds a successful reply to
 * AchievementManager and saves it to the same cache path.
 */
using System;
using System.Collections.Generic;
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using System.IO;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Achievements;
using NinjaWarriorClassLib.Reply;
using Ixnonex.NinjaWarrior;

public class NWGetAchievementRefs
{
	public bool replyReceived = false;
	
    public NWGetAchievementRefs()
    {
		
	}
	
	public void Send(DateTime lastUpdate)
	{
		// A missing key counts as no update, so the cached file is used if it exists.
		bool updateRef = Globals.RefHashData.ContainsKey("nw_ref_achievements") && Globals.RefHashData["nw_ref_achievements"];
		if(updateRef || Globals.IgnoreCache)
		{
			NetworkLoadingScreen.AddPendingNetworkRequest();
			IxnonexDebug.LogUI("Entering NWGetAchievementRefs.cs");
			
			SentBase sendMessage = new SentBase();
			sendMessage.sentAt = lastUpdate;
			ClientConnection conn = new ClientConnection(OnReply);
			conn.Send("NWGETACHIEVEMENTREFS", sendMessage);
		}
		else
		{
			string directory = string.Empty;
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// On iOS the directory is built from persistentDataPath with its last 10
				// characters dropped; other platforms use a Refs folder directly under
				// persistentDataPath. This directory serves only the existence check, while
				// LocalStorage receives the relative path.
				directory = Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10) + "/Library/Caches/Refs";
			}
			else
			{
				directory = Application.persistentDataPath + "/Refs";
			}
			if(File.Exists(directory + "/achievementRefs.data"))
			{
				NWUpdatedAchievements updatedAchievements = LocalStorage.Load<NWUpdatedAchievements>("/Refs/achievementRefs.data");
				AchievementManager.Instance.UpdateCachedAchievements(updatedAchievements);
				replyReceived = true;
			}
			else
			{
				NetworkLoadingScreen.AddPendingNetworkRequest();
				IxnonexDebug.LogUI("Entering NWGetAchievementRefs.cs");
				
				SentBase sendMessage = new SentBase();
				sendMessage.sentAt = lastUpdate;
				ClientConnection conn = new ClientConnection(OnReply);
				conn.Send("NWGETACHIEVEMENTREFS", sendMessage);
			}
		}
	}
	
	public void OnReply(ClientConnection conn)
	{
		string replyString = conn.RawMessage();
		
		var messageObject = JsonMapper.ToObject<NWUpdatedAchievements>(replyString);
		if(messageObject.errorCode == ErrorCode.SUCCESS)
		{
			IxnonexDebug.Log("Sent message succesful!");
			AchievementManager.Instance.UpdateCachedAchievements(messageObject);
			LocalStorage.Save<NWUpdatedAchievements>("/Refs/achievementRefs.data", messageObject);
		}else{
			IxnonexDebug.LogWarning("NWGetPlayerData Sent message unsuccesful...! :(");
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
