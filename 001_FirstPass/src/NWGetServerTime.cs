using UnityEngine;
using Ixnonex.NinjaWarrior;
using Ixnonex;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

/// <summary>
/// This class is used for making a request to the server to get the current time for the server
/// </summary>
public class NWGetServerTime
{
    // this will be set to true once the reply is received and parsed
    public bool replyReceived;
    
    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetServerTime()
    {
    }

    /// <summary>
    /// This method is used for sending a request to the server for the server's time
    /// </summary>
    public void Send()
    {       
        ClientConnection cConn = new ClientConnection(OnReply);
        NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase();

        cConn.Send("NWGETSERVERTIME", sentObj);
    }

    /// <summary>
    /// This method is called once the server responds with a reply or an error occurs parsing the reply
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is given with all the information about the reply</param>
    public void OnReply(ClientConnection conn)
    {
        // Parsing happens before the error check, so invalid JSON throws here and replyReceived is
        // never set.
        NWServerTime localTime = JsonMapper.ToObject<NWServerTime>(conn.RawMessage());
        if (localTime.errorCode == ErrorCode.SUCCESS)
        {
            // The server clock is set only on success; on failure the earlier value stays.
            Globals.ServerTime.Initialize(localTime.serverTime);
            IxnonexDebug.LogUI("Server time GET!");
        }
        else
        {
            IxnonexDebug.LogUI("Server time failed!");
        }
        // Set on failure too, so it shows only that the request ended.
        replyReceived = true;
    }
}
