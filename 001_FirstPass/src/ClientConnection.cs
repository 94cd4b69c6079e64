/*
 * Carries one request to the server and its reply back across threads. Send stores the command and
 * payload, marks the connection Ready and hands it to ClientWorker.SendWorker, either inline or on
 * the thread pool. The worker calls EncryptSendData to build the wire message, stores the
 * decrypted answer through DecryptReceivedData and sets the fire-reply flag. Update, polled by the
 * owner, then calls ReplyHandler once and marks the connection Done. Each shared field has its own
 * lock because the worker thread and the polling thread both touch them.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using LitJson;

public class ClientConnection
{
	/// <summary>
	/// When true, Send runs the worker on the calling thread, so the whole network exchange blocks
	/// the caller; otherwise the exchange goes through the thread pool.
	/// </summary>
	public bool debugSend = false;
	
    #region Properties

    private string command;
    private bool theFireReply;
    private object sendData;
    private SocketState socketState;
    /// <summary>
    /// Called from Update with this connection once a reply has arrived; the handler reads the
    /// answer through RawMessage.
    /// </summary>
    public ReplyDelegate ReplyHandler { get; set; }

    #endregion

    public ClientConnection(ReplyDelegate rh)
    {
        SetFireReply(false);
        ReplyHandler = rh;

        // Keep track of this connection!
        // The SocketManager should NEVER increate the ref count
        // of this object but ONLY of this object, to avoid circular
        // references.
        //
        // If we are still referenced by the socket manager when we're
        // done, we could never go out of scope and garbage collection
        // would never occur.
        SocketManager.Add(this);
    }

    #region Locks and Synchronized Set/Get

    private readonly object lockCommand = new object();
    private readonly object lockFireReply = new object();
    private readonly object lockSendData = new object();
    private object _lockState = new object();
    private readonly object lockRawMessage = new object();

    // Used to fixup incoming message from the server, to
    // make sure we don't have any transmission artifacts.
    private static readonly char[] termCharArray
        = new char[] { '\r', '\n' };

    internal void SetCommand(string inCommand)
    {
        lock (lockCommand)
        {
            command = inCommand;
        }
    }

    internal string GetCommand()
    {
        lock (lockCommand)
        {
            return command;
        }
    }

    internal void SetFireReply(bool newValue)
    {
        lock (lockFireReply)
        {
            theFireReply = newValue;
        }
    }

    internal bool GetFireReply()
    {
        lock (lockFireReply)
        {
            return theFireReply;
        }
    }

    internal void SetSendData(object inData)
    {
        lock (lockSendData)
        {
            sendData = inData;
        }
    }

    internal object GetSendData()
    {
        lock (lockSendData)
        {
            return sendData;
        }
    }

    private string rawMessage = String.Empty;

    /// <summary>
    /// Builds the line sent to the server: the command, a space, then the payload serialized to
    /// JSON with LitJson and encrypted, ending in a newline. For command NWACQUIREITEM this gives
    /// "NWACQUIREITEM &lt;ciphertext&gt;\n", and the worker then writes CR LF after it. Holding
    /// lockSendData stops SetSendData from replacing the payload while it is serialized.
    /// </summary>
    internal string EncryptSendData()
    {
        lock (lockSendData)
        {
                string jsonString = JsonMapper.ToJson(sendData);
                string encryptedData = Crypto.TripleDES.Encrypt(jsonString, false);
                return GetCommand() + " " + encryptedData + "\n";
        }
    }

    #endregion

    public void Send(string inCommand, object isendData)
    {
        // @HACK
        IxnonexDebug.LogUI(inCommand);
        
        // Data and command must be stored before the worker starts, since the worker reads them
        // back through EncryptSendData.
        SetSendData(isendData);
        SetCommand(inCommand);  // @Note: A message will always end with a newline (raw)

        // We are now ready for execution of the Send thread.  These
        // calls are REDUNDANT and MAY actually be harmful if they're executed
        // differently across systems.
        // 
        // First, set the state.
        SetState(SocketState.Ready);

        if(debugSend)
        {
        	// get ready!
	        ClientWorker.SendWorker(this);
        }
        else
        {
        // Then tell threadpool to queue up the delegate.
        // -- ClientConnection as the arg
	        ThreadPool.QueueUserWorkItem(
		            new WaitCallback(ClientWorker.SendWorker), this);
        }
    }

    #region State

    internal void SetState(SocketState ns)
    {
        lock (_lockState)
        {
            socketState = ns;
        }
    }

    internal SocketState GetState()
    {
        lock (_lockState)
        {
            return socketState;
        }
    }

    #endregion

    internal bool IsDone()
    {
        lock (_lockState)
        {
            if (socketState == SocketState.Done)
                return true;
        }

        return false;
    }
   
    /// <summary>
    /// Meant to be called repeatedly. It fires ReplyHandler at most once: the flag is cleared
    /// before the handler runs, the state becomes Done after it, and both are checked on entry.
    /// Once the application has exited, the connection is marked Done without calling the handler.
    /// </summary>
    public void Update()
    {
        // @HACK who want's to deal with start scene battery backup while connection disposed
        if( SocketManager.ApplicationExited )
        {
        	// force external state
			SetState(SocketState.Done);
			return;
        }
        
        if (!IsDone() && GetFireReply())
        {
            SetFireReply(false);
            
            ReplyHandler(this);

            IxnonexDebug.LogUI(command + " Replied");
            SetState(SocketState.Done);
        }
    }

    public string RawMessage()
    {
        lock (lockRawMessage)
        {
            return rawMessage;
        }
    }

    internal void DecryptReceivedData(string encryptedMessage)
    {
        lock (lockRawMessage)
        {
            // A null or empty message leaves rawMessage unchanged, so RawMessage keeps returning
            // its previous value (String.Empty on a fresh connection). Otherwise leading and
            // trailing CR and LF characters are trimmed before decryption.
            if (!String.IsNullOrEmpty(encryptedMessage))
            {
                // Just in case the server has some flaky results,
                // we should trim the stuff on our end to ensure
                // any encrypted bit is "squeaky" clean.
                rawMessage = Crypto.TripleDES.Decrypt(
                        encryptedMessage.Trim(termCharArray), false);
            }
        }
    }
    
    public static void OnApplicationQuit()
    {
	}
	
	//===================================================================
	// DELEGATES
	//===================================================================
	public delegate void ReplyDelegate(ClientConnection conn);

	internal enum SocketState
	{
		Ready,
		Sending,
		Receiving,
		Done
	}
}
