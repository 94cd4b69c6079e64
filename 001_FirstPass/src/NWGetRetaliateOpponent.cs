using UnityEngine;
using Ixnonex.NinjaWarrior;
using Ixnonex;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using LitJson;
using MongoDB.Bson;

/// <summary>
/// This class is used for making a request to the server to get the opponent to retaliate against
/// </summary>
public class NWGetRetaliateOpponent
{    
    // this will be set to true if we get a reply from the server
    public bool isDone;
    // this will be set to true if the data needed is received
    public bool success;

    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetRetaliateOpponent()
    {
    }

    /// <summary>
    /// This method is used for sending a request to the server for the information of the person you are looking to retaliate against
    /// </summary>
    public void Send(ObjectId oppID, ObjectId challengeID)
    {
        NetworkLoadingScreen.AddPendingNetworkRequest();
        // Both flags are reset before sending so a reused instance does not report the previous
        // result.
        isDone = false;
        success = false;
        ClientConnection cConn = new ClientConnection(OnReply);
        cConn.Send("NWGETRETALIATEOPPONENT", new NWGetRetaliateOppSent(oppID, challengeID));
        Bark.Event("PLAYER", "RETALIATE", "GETINFO", oppID.ToString(), challengeID.ToString());
    }

    /// <summary>
    /// This method is called once the reply has been received from the server or if an error occured while recieving the information
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is passed in with all the information</param>
    public void OnReply(ClientConnection conn)
    {
        NWRandomOpponent retaliateOpponent = JsonMapper.ToObject<NWRandomOpponent>(conn.RawMessage());
        if (retaliateOpponent.errorCode == ErrorCode.SUCCESS)
        {
            // Only a successful reply replaces the shared opponent; on failure the earlier value
            // stays.
            Globals.multiplayerOpponent = retaliateOpponent;
            success = true;
        }
        else if (retaliateOpponent.errorCode == ErrorCode.ERROR_GENERIC)
        {
            IxnonexDebug.LogUI(retaliateOpponent.errorCode.ToString());
            IxnonexDebug.LogError("RETALIATE OPPONENT FAILED");
        }
        else
        {
            IxnonexDebug.LogError("RETALIATE OPPONENT FAILED HORRIBLY");
        }
        // Set on every outcome, together with the loading screen removal, so waiting callers
        // always finish.
        isDone = true;
        NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
