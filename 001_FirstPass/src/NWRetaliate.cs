/*
 * Asks the server to retaliate against a wall message, identified by the wall and message IDs plus
 * the player's account. On success it sets the shield end time to now and raises the TopBar and
 * global retaliation flags. isDone is set after any reply.
 */
using MongoDB.Bson;
using UnityEngine;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib.Reply;

public class NWRetaliate
{
	public bool isDone = false;
	public bool success = false;

    public NWRetaliate()
    {}

    public void Send(ObjectId messageWallID, ObjectId messageID)
    {
		NetworkLoadingScreen.AddPendingNetworkRequest();
        IxnonexDebug.LogUI("Entering NWRetaliate.Send");

        ClientConnection conn = new ClientConnection(OnReply);
        
        var retaliateData = new NWRetaliateData(messageWallID, messageID);
        retaliateData.accountID = Globals.Player.Data._id;
        conn.Send(ServerConnSettings.NWRetaliate, retaliateData);
    }

    public void OnReply(ClientConnection conn)
    {
        string jsonResult = conn.RawMessage();
        NWGenericReply reply = JsonMapper.ToObject<NWGenericReply>(jsonResult);

        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            // Sets the shield end to the current UTC time, so any remaining shield time is
            // dropped.
            Globals.Player.Data.dateShieldOver = System.DateTime.UtcNow;

            TopBar.newShieldPurchased = true;
			Globals.isRetaliation = true;
            success = true;
        }
        else
        {
            IxnonexDebug.LogUI(reply.message);
            success = false;
        }

		isDone = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
