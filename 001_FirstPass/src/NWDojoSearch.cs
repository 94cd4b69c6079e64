/*
 * Searches for dojos by the name in an NWDojoFindData message and stores the matches in
 * dojoDataList. Send and OnReply each log a Bark event. OnReply sets replyReceived and releases
 * the loading-screen request on both outcomes.
 */
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;

public class NWDojoSearch
{
	public bool replyReceived = false;
	public NWDojoDataList dojoDataList = new NWDojoDataList();
	
    public NWDojoSearch()
    {
		
	}
	
	public void Send(NWDojoFindData message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWSendDojoFind.Send");
		ClientConnection conn = new ClientConnection(OnReply);
        conn.Send("NWDOJOSEARCH", message);
		Bark.Event(new string[]{"DOJO", "SEARCH", "OUT", message.dojoName});
	}
	
	public void OnReply(ClientConnection conn){
		string replyString = conn.RawMessage();
		
		var messageObject = JsonMapper.ToObject<NWDojoDataList>(replyString);
		if(messageObject.errorCode == ErrorCode.SUCCESS){
			// Only the list is copied into the existing dojoDataList object, so a failed search
			// keeps the previous results.
			dojoDataList.dojoList = messageObject.dojoList;
			Bark.Event(new string[]{"DOJO", "SEARCH", "OK"});
		}else{
			IxnonexDebug.LogWarning("NWDojoSearch Sent message unsuccesful...! :(");
			Bark.Event(new string[]{"DOJO", "SEARCH", "FAIL"});
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
