using UnityEngine;
using Ixnonex.NinjaWarrior;
using Ixnonex;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using LitJson;
using MongoDB.Bson;

/// <summary>
/// This class is used for making a request to the server to get a player's profile
/// </summary>
public class NWGetPlayerProfile
{
    public NWPlayerProfileData profileData;
    // this will be true once a reply has been received from the server
    public bool replyReceived;

    /// <summary>
    /// Constructor
    /// </summary>    
    public NWGetPlayerProfile ()
    {
    }

    /// <summary>
    /// This method is used for sending a request to the server to get a player's profile
    /// </summary>
    /// <param name="id">The account ID for the player to get the profile for</param>
    public void Send (ObjectId id)
    {
        // The loading screen is counted only when skipProfile is set, and the matching removal in
        // OnReply uses the same test, so the count stays balanced only if the flag does not change
        // while the request is pending.
        if (Globals.skipProfile)
        {
            NetworkLoadingScreen.AddPendingNetworkRequest();
        }
        IxnonexDebug.LogUI("Entering NWGetPlayerProfile.Send");
        NinjaWarriorClassLib.SentBase sentObj = new SentBase();        
        ClientConnection cConn = new ClientConnection(OnReply);
        sentObj.accountID = id;
        cConn.Send("NWGETPLAYERPROFILE", sentObj);
    }

    /// <summary>
    /// This method is called once the server responds to the request made
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is passed with all the information</param>
    public void OnReply (ClientConnection conn)
    {
        string str = conn.RawMessage();

        // The parsed reply is kept even on error, so callers reading profileData must check its
        // error code.
        profileData = JsonMapper.ToObject<NWPlayerProfileData>(str);
        if (profileData.errorCode == ErrorCode.SUCCESS)
        {
            Globals.cachedPlayer.leaderboardTimesList = profileData.leaderboardTimesList;
            
            IxnonexDebug.Log("Sent message succesful!");
        }
        else
        {
            IxnonexDebug.LogWarning("NWGetPlayerProfile Sent message unsuccesful...! :(");
        }

        // Set on failure too, so this flag means the request finished, not that it succeeded.
        replyReceived = true;
        if (Globals.skipProfile)
        {
            NetworkLoadingScreen.RemovePendingNetworkRequest();
        }
    }
}
