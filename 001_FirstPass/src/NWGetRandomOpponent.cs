using UnityEngine;
using Ixnonex.NinjaWarrior;
using Ixnonex;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using LitJson;

/// <summary>
/// This class is used for making a request to the server to get a random opponent
/// </summary>
public class NWGetRandomOpponent
{
    /// <summary>
    /// This will hold the player's data
    /// </summary>
    public NWPlayerData player;
    /// <summary>
    /// This is used for the opponent info
    /// </summary>
    public NWRandomOpponent opponent;
    /// <summary>
    /// This will hold the data that is sent with the request
    /// </summary>
    public NWOpponentRequestData requestOpp;
    /// <summary>
    /// This value is set to true when a reply has bee received
    /// </summary>
    public bool replyReceived;
    /// <summary>
    /// This value is set to false while we are waiting for an opponent
    /// </summary>
    public bool isDone = true;

    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetRandomOpponent ()
    {
        opponent = new NWRandomOpponent ();
        requestOpp = new NWOpponentRequestData ();
    }

    /// <summary>
    /// This method is used for sending a request for a random opponent
    /// </summary>
    public void Send ()
    {
        // Each request adds one to the loading screen count; OnReply removes it on every outcome.
        NetworkLoadingScreen.AddPendingNetworkRequest();
        // The ignore list and player data are taken from Globals at send time, not when the object
        // is built.
        requestOpp.ignoreList = Globals.ignoreOpponentList;
        requestOpp.playerData = Globals.Player.Data;
        isDone = false;
        replyReceived = false;
        FlurryBinding.logEvent(Globals.Player.Data._id + "_" + "Requested_Random_Opponent_" + Globals.Player.Data._id, false);
        ClientConnection cConn = new ClientConnection(OnReply);
        cConn.Send("NWGETRANDOMOPPONENT", requestOpp);
    }

    /// <summary>
    /// This method is called after the server has responded to the request or if an error occured while parsing the information recieved
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is passed in with all the information</param>
    public void OnReply (ClientConnection conn)
    {
        // The new reply replaces the previous opponent, so old data is gone even when this request
        // fails.
        opponent = JsonMapper.ToObject<NWRandomOpponent> (conn.RawMessage ());
        if (opponent.errorCode == NinjaWarriorClassLib.ErrorCode.SUCCESS)
        {
            // Coins are charged only after the server returns an opponent; a failed request costs
            // nothing.
            Globals.Player.UpdateCoin (-Globals.GetRandomOpponentCost());
            FlurryBinding.logEvent(Globals.Player.Data._id + "_" + "Get_Random_Opponent_Returned_" + opponent.oppStageData.accountID, false);
            IxnonexDebug.Log ("OPPONENT FOUND : " + opponent.oppName);
        }
        else if (opponent.errorCode == ErrorCode.ERROR_GENERIC)
        {
            IxnonexDebug.LogUI(opponent.errorCode.ToString());
            IxnonexDebug.Log("RANDOM OPPONENT FAILED");
        }
        else
        {
            IxnonexDebug.Log("RANDOM OPPONENT FAILED HORRIBLELY");
        }

        // Both flags are set on every outcome; check opponent.errorCode to tell success from
        // failure.
        replyReceived = true;
        isDone = true;
        NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
