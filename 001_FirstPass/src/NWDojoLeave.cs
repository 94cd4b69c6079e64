/*
 * Sends a request to leave a dojo and clears local dojo state according to the outcome. Send adds
 * a pending loading-screen request, posts the message through a ClientConnection whose callback is
 * OnReply, and logs a Bark event carrying the dojo ID. For DISBANDED or SUCCESS, OnReply clears
 * the wall messages for the player's current dojo and resets dojoID to ObjectId.Empty.
 */
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class NWDojoLeave
{
	public bool replyReceived = false;
	
    public NWDojoLeave()
    {
		
	}
	
	public void Send(NWDojoJoinData message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWDojoLeave.Send");
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWDOJOLEAVE", message);
		Bark.Event(new string[]{"DOJO", "LEAVE", "OUT", message.dojoID.ToString()});    
	}
	
	public void OnReply(ClientConnection conn){
		string replyString = conn.RawMessage();
		
		var messageObject = JsonMapper.ToObject<NWDojoLeaveReply>(replyString);
		if(messageObject.errorCode == ErrorCode.SUCCESS){
			switch(messageObject.leaveResult)
			{
				case NWDojoLeaveReply.LeaveState.DISBANDED:
					{
						IxnonexDebug.Log("Success, you left the Dojo!");
						
						//clear player dojo data
						MessageManager.Instance.ClearWallMessages(Globals.Player.Data.dojoID);
						Globals.Player.Data.dojoID = ObjectId.Empty;
						break;
					}
				case NWDojoLeaveReply.LeaveState.SUCCESS:
					{
						IxnonexDebug.Log("Success, you left the Dojo!");
						
						//clear player dojo data
						MessageManager.Instance.ClearWallMessages(Globals.Player.Data.dojoID);
						Globals.Player.Data.dojoID = ObjectId.Empty;
						// Only the SUCCESS case drops the cached dojo; DISBANDED leaves cachedDojo
						// as it was.
						DojoManager.Instance.cachedDojo = null;
						
						break;
					}
				// The player stays in the dojo here, and no local state changes.
				case NWDojoLeaveReply.LeaveState.ERR_CANT_LEAVE_NOT_EMPTY:
					{
						IxnonexDebug.Log("ERROR Can't leave as Master! Need to nominate someone else 1st");
						break;
					}
				default:
				{
				    IxnonexDebug.Log("ERROR Can't leave Dojo!");
					break;
				}
			}
			
		}else{
			IxnonexDebug.LogWarning("NWDojoLeave Sent message unsuccesful...! :(");
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
