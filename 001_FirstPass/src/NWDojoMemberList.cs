/*
 * Fetches a dojo's member list and caches it in DojoManager. Send records the requested dojo ID
 * before sending because OnReply compares it with the player's own dojoID. Only on a match does
 * the list also become the personal member list.
 */
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class NWDojoMemberList
{
	public bool replyReceived = false;
	
	private ObjectId requestedDojoID;
	private NWDojoMemberListReply reply;
	
	public NWDojoMemberList()
	{
		
	}
	
	public void Send(NWDojoJoinData message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWDojoMemberList.Send");
		
		requestedDojoID = message.dojoID;
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWDOJOMEMBERLIST", message);
	}
	
	public void OnReply(ClientConnection conn){
		string replyString = conn.RawMessage();
		reply = JsonMapper.ToObject<NWDojoMemberListReply>(replyString);
		
		if(reply.errorCode == ErrorCode.SUCCESS){
			DojoManager.Instance.cachedDojoMemberList = reply.memberList;
				
			//if this is a personal request save it
			if(Globals.Player.Data.dojoID == requestedDojoID){
				DojoManager.Instance.personalDojoMemberList = reply.memberList;
			}
		}else{
			// On failure the cached dojo is cleared rather than the member lists, which keep their
			// previous values.
			DojoManager.Instance.cachedDojo = null;
			IxnonexDebug.LogWarning("NWDojoMemberList Sent message unsuccesful...! :(");
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
