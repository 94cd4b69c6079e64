using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using Ixnonex;
using LitJson;

/// <summary>
/// This class is used for getting the special competition data
/// </summary>
public class NWGetSpecialCompData
{
    // this value will be set to true once the reply has been handled
    public bool isDone;

    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetSpecialCompData()
    {
    }

    /// <summary>
    /// This method is used for sending the request to the server for the special competition data
    /// </summary>
    public void Send()
    {
        ClientConnection cConn = new ClientConnection(OnReply);
        // The whole player data object is sent as the request body.
        cConn.Send("NWGETSPECIALCOMPDATA", Globals.Player.Data);
    }

    /// <summary>
    /// This method is called once the server has responded with the information
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is passed in with all the reply information</param>
    public void OnReply(ClientConnection conn)
    {
        string str = conn.RawMessage();

        NWSpecialCompData reply = JsonMapper.ToObject<NWSpecialCompData>(str);
        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            // On error the earlier competition data stays in Globals.
            Globals.SpecialCompData = reply;
        }
        else
        {
            IxnonexDebug.LogError("Special competition data failed to load!");
        }
        // Set on every outcome, so it does not show whether the data loaded.
        isDone = true;
    }
}
