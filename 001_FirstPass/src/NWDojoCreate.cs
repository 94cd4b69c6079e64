/*
 * Creates a new dojo and, if the server actually created it, records its ID on the local player.
 * OnReply parses the reply as a join reply. A successful reply can still report a join result
 * other than SUCCESS_CREATED, which is logged as a failure to create. It then sets replyReceived
 * and lowers the pending-request count.
 */
using MongoDB.Bson;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;
using Ixnonex.NinjaWarrior;

public class NWDojoCreate
{
	public NWDojoCreate ()
	{
	}
	
	public bool replyReceived = false;
	
	public void Send(NWDojoCreateData message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWDojoCreate.Send");
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWDOJOCREATE", message);

		Bark.Event (new string[]{"DOJO","CREATE","OUT",message.dojoName});

	}
	
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		NWDojoJoinReply reply = (NWDojoJoinReply)JsonMapper.ToObject<NWDojoJoinReply>(str);
	
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			switch (reply.joinResult) 
			{
			// Only this result stores the new dojo ID and reports the dojo_interaction event. The
			// player's rank is not changed here.
			case NWDojoJoinReply.JoinState.SUCCESS_CREATED:
				IxnonexDebug.Log("Success, welcome to your new Dojo, master!");
				// The reply's _id is the ID of the newly created dojo.
				Globals.Player.Data.dojoID = reply._id;
                Partytrack.sendEvent("dojo_interaction");
				break;
			default:
				// Every other join result is treated as the dojo already existing.
				IxnonexDebug.LogWarning("NWDojoCreate ERROR Can't create Dojo, already exists!");
				break;
			}			
		}
		else
		{
			IxnonexDebug.LogWarning("NWDojoCreate Sent message unsuccesful...! :(");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
