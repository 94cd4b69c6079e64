using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using Ixnonex;
using LitJson;

/// <summary>
/// This class is used for making a request to the server to get the player's rank on the solo leaderboards
/// </summary>
public class NWGetSoloRank
{
    // this will be set to true once a reply has been received
    public bool replyReceived;

    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetSoloRank ()
    {
        replyReceived = false;
    }

    /// <summary>
    /// This method is used for sending a request to the server for the player's ranking on the solo leaderboard
    /// </summary>
    public void Send ()
    {
        NetworkLoadingScreen.AddPendingNetworkRequest();
        ClientConnection cConn = new ClientConnection (OnReply);
        NWPlayerNinjaPointData sentData = new NWPlayerNinjaPointData();
        sentData._id = Globals.Player.Data._id;                
        // An empty dojo ID means no dojo, so the dojo fields are sent only when one is set.
        if (Globals.Player.Data.dojoID != MongoDB.Bson.ObjectId.Empty)
        {
            sentData.dojoID = Globals.Player.Data.dojoID;
            sentData.isInDojo = true;
        }
        cConn.Send ("NWGETSOLORANK", sentData);
    }

    /// <summary>
    /// This method is called once the server replies or if an error occurs while parsing the reply
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is passed with all the reply information</param>
    public void OnReply (ClientConnection conn)
    {
        string str = conn.RawMessage ();

        NWPlayerNinjaPointData response = JsonMapper.ToObject<NWPlayerNinjaPointData>(str);
        if (response.errorCode == ErrorCode.SUCCESS)
        {
            // The three rank fields are written only on success; on failure the old ranks stay.
            Globals.Player.Data.soloRank = response.rank;            
            Globals.Player.Data.rankInDojo = response.playerDojoRank;
            Globals.Player.Data.dojoPosition = response.dojoRank;
        }
        else
        {
            IxnonexDebug.LogUI ("player rank failed");
        }
        // Set on failure too, right before the loading screen count drops.
        replyReceived = true;
        NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
