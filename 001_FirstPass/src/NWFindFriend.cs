/*
 * Searches for players by user name and appends the results to the shared friend search list. Send
 * strips spaces and requires at least three remaining characters before contacting the server;
 * otherwise it finishes at once by setting replyReceived. OnReply keeps the whole parsed reply in
 * friendDataList, and on success with results it adds them to Globals.friendSearch.
 */
using System;
using System.Collections.Generic;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class NWFindFriend
{
	public bool replyReceived = false;
	public NWFriendDataList friendDataList;
	
    public NWFindFriend()
    {
		
	}
	
	public void Send(NWFriendData friend)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		// Spaces are removed only for the length check, and the unmodified friend object is what
		// gets sent; "a b" counts as 2 characters and is rejected.
		string friendSearchString = friend.userName.Replace(" ", string.Empty);
		if(friendSearchString.Length >= 3)
		{
			ClientConnection conn = new ClientConnection(OnReply);
			conn.Send("NWFINDFRIEND", friend);
			Bark.Event(new string[]{"PLAYER", "FINDFRIEND", "OUT", friend.userName});
		}else{
			// OnReply does not run for a rejected search, so its pending request is removed here.
			NetworkLoadingScreen.RemovePendingNetworkRequest();
			replyReceived = true;
			IxnonexDebug.LogUI("Your search must be at least 3 charcters");
		}
	}
	
	public void OnReply(ClientConnection conn){
		NetworkLoadingScreen.RemovePendingNetworkRequest();
		replyReceived = true;
		
		string replyString = conn.RawMessage();
		
		var messageObject = JsonMapper.ToObject<NWFriendDataList>(replyString);
		friendDataList = messageObject;
		if(messageObject.errorCode == ErrorCode.SUCCESS){
			if(messageObject.friendDataList.Count > 0)
			{
				Globals.friendSearch.friendDataList.AddRange(messageObject.friendDataList);
			}
			else
			{
				IxnonexDebug.Log("YOU HAVE NO FRIENDS");
			}
			//NOTE: everything handled in calling panel
		}else{
			IxnonexDebug.LogWarning("NWFindFriend Sent message unsuccesful...! :(");
		}
	}
}
