using UnityEngine;
using Ixnonex;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

/// <summary>
/// This class is used for making a request to the server to get the server version
/// </summary>
public class NWGetServerVersion
{
    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetServerVersion ()
    {
    }

    /// <summary>
    /// This value is used as a flag for waiting for a reply from the server
    /// </summary>
    public bool Replied
    {
        get;
        set;
    }

    /// <summary>
    /// This is a string that holds the server's version
    /// </summary>
    public string ServerVersion
    {
        get;
        set;
    }

    /// <summary>
    /// This method is used for sending a request to the server for the server version
    /// </summary>
    public void Send ()
    {
        IxnonexDebug.LogUI("Entering NWGetServerVersion.Send");
        ClientConnection cConn = new ClientConnection (OnReply);
        NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase ();

        cConn.Send ("NWGETSERVERVERSION", sentObj);
    }

    /// <summary>
    /// This method is called once we get a reply from the server or an error occurs while parsing it
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is passed through with all the reply data</param>
    public void OnReply (ClientConnection conn)
    {
        NWServerVersion serverVer = JsonMapper.ToObject<NWServerVersion>(conn.RawMessage());
        if (serverVer.errorCode == ErrorCode.SUCCESS)
        {
            Debug.LogWarning("Server version is listed as: " + serverVer.serverVersion);
            // On error ServerVersion keeps its earlier value, which is null if no reply has
            // succeeded yet.
            ServerVersion = serverVer.serverVersion;
        }

        // Set whatever the error code, so callers must check ServerVersion itself before using it.
        Replied = true;
    }
}
