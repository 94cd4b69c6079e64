/*
 * Sends an NWGETCRAFTINGSETREF request with an empty SentBase and parses the
 * NWRefCraftingSetDataList reply, keeping none of its data; replyReceived turns true after any
 * reply.
 */
using UnityEngine;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class NWGetCraftingSetRef
{
	public bool replyReceived = false;
	
	public NWGetCraftingSetRef ()
	{
	}

	public void Send(){
		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		SentBase param = new SentBase();
		newConn.Send("NWGETCRAFTINGSETREF", param);
	}

	public void OnReply(ClientConnection conn){
		string message = conn.RawMessage();
		NWRefCraftingSetDataList reply = JsonMapper.ToObject<NWRefCraftingSetDataList>(message);
		
		if(reply.errorCode == ErrorCode.SUCCESS){		
		}
		else{
			IxnonexDebug.Log("NWGetNewGifts failed...");
		}
		
		replyReceived = true;
	}
}
