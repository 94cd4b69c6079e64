/*
 * Runs one request against the configured server hosts on a worker thread. SendWorker loops over
 * the host list and calls StartClient for each attempt. It uses the SendResult to decide whether
 * to stop, retry the same host, move to the next one, or wait for the user to press retry.
 * StartClient opens a TCP connection, writes the encrypted request, reads until the server closes
 * the stream, and hands the text to the connection for decryption. The host list and the index of
 * the last host that worked are static, shared by all requests and each guarded by its own lock;
 * on success the connection's fire-reply flag is set so its Update delivers the reply.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;

using LitJson;
using Crypto;

using NinjaWarriorClassLib;

// WARNING This code is provided as-is as an example of writing a Worker class that doesn't 
// handle multiple-requests to the same ClientConnection object well. In a few cases, data
// can be left over in the Streams between requests and will cause subsequent requests to fail.
// This class was written to handle one request per connection and make a second on a new connection. 
// A much more robust implementation would either call Receive again or do a better job of Reading
// from the Buffer or Stream.
//
// Regarding the above warning.  #1 Caught and fixed.  Initial loop was "while stream.DataAvailable", which basically
// means that we had some left over when we finished.
// Also, we should make all these types of terminations a little more robust.
internal static class ClientWorker
{
    /// <summary>
    /// Running totals over all requests: bytes of the encrypted request without the CR LF
    /// terminator, and bytes of the raw response.
    /// </summary>
    public static int totalBytesSent = 0;
    public static int totalBytesRead = 0;

    private static readonly object lockAvailableHosts = new object();
    /// <summary>
    /// Filled when the type is initialized. SetAvailableHosts replaces it with a copy, so later
    /// changes to the caller's array have no effect here.
    /// </summary>
    private static string[] AvailableHosts = DevOrAlive.GetAvailableHosts();
	internal static void SetAvailableHosts(string[] hosts)
	{
		lock(lockAvailableHosts)
		{
			AvailableHosts = (string[])hosts.Clone();
		}
	}

    private static readonly object lockServerIndex = new object();
    /// <summary>
    /// Index into AvailableHosts of the host that last answered successfully; each SendWorker call
    /// starts there.
    /// </summary>
    private static int workingServerIndex = 0;
    internal static int GetServerIndex()
    {
        lock (lockServerIndex)
        { return workingServerIndex; }
    }
    internal static void SetServerIndex(int newIndex)
    {
        lock (lockServerIndex)
        { workingServerIndex = newIndex; }
    }

    private static readonly byte[] term = { 0x0d, 0x0a }; 	// 13 = CR 10 = LF

    /// <summary>
    /// Compared with differences of DateTime.Now.Ticks, which count 100-nanosecond units, so
    /// 3000000 * 100 ticks is the 30 seconds.
    /// </summary>
    private static readonly long socketReadTimeoutInTicks = 3000000L * 100;	// 30 seconds
    
    /////////////////////////////////////////////////////////////////

    // This is the DELEGATE for the threadpool.  OBJECT signature - thinking
    // we need to hang onto the params as well as the thread id.
    // Fixed endpoints for now
    internal static void SendWorker(object o)
    {
        ClientConnection cc = o as ClientConnection;

        // We have three interrelated bits of data that is used to run through
        // the set of available servers.  This calling loop will guarantee that we
        // attempt to connect :
        //  a - Up to 'twice' the number of available hosts
        //  b - Force a 'server dead' warning, reset and force the server back, if the
        //      cycling through servers blows past the count limit
        //  c - Leave the loop once we are successful in communicating with a server
        //      with a few exceptions where serverRefused becomes a fatal error.
        int sl = 0;

		lock(lockAvailableHosts)
		{
        	sl = AvailableHosts.Length;
		}
        // Starts at 1 and drops by one per timeout, so a host gets two timed-out attempts before
        // the worker moves on.
        int stick_to_this_server = 1;                   // # of attempts per server
        // With 3 hosts this is 6: six refusals advance through the list, wrapping to index 0, and
        // the seventh raises the retry dialog.
        int server_hit_max = sl * 2;                    // total number of attempts
        int working_server_index = GetServerIndex();      // SERVER TO CONNECT TO
        bool SEND_THE_DATA = false;                     // used to cut out of loop
        // set when the server reports a fatal error, so no reply is fired
        bool responseReadTimeout = false;

        ClientWorker.SendResult sr = SendResult.ServerEntry;

        while (!SEND_THE_DATA)
        {
        	// After the retry dialog the worker blocks here, polling every 100 ms, until
        	// RetryDialog.RetryNow returns true. It then starts over from the first host with
        	// fresh counters.
        	if(sr == SendResult.ServerWaitForRetry)
        	{
        		while(!RetryDialog.RetryNow())
        		{
        		    Thread.Sleep(100);
        		    
        		}
        		working_server_index = 0;
    			stick_to_this_server = 1;                   // # of attempts per server
    			server_hit_max = sl * 2;                    // total number of attempts
        	}
        	
            // Attempts to connect to the server.  Will select the next available Server,
            // by IP address, as long as the first one fails.
            string hostName;
            lock(lockAvailableHosts)
            {
            	hostName = AvailableHosts[working_server_index];
            }
            // The host name goes through DNS.Get first; a null or empty result makes StartClient
            // report ServerRefused without connecting.
            sr = StartClient(
                            cc,
                            DNS.Get(hostName)
                          );

            switch (sr)
            {
                case SendResult.Success:
                    SEND_THE_DATA = true;
                    break;
                case SendResult.ServerRefused:  // machine is dead or can't be reached - ending connection and trying again
                    {
                        if (server_hit_max <= 0)
                        {
                            SystemDialogManager.AddRetryDialog ("Connection error", "Unable to connect with the server. Check your internet connection and try again."); 
                            // Setting ServerWaitForRetry keeps the loop running; the wait itself
                            // happens at the top of the next pass.
                            sr = SendResult.ServerWaitForRetry;
                        }
                        else
                        {
                            server_hit_max--;
                            working_server_index++;
                            if (working_server_index >= sl)
                            	working_server_index = 0;
                            
                            stick_to_this_server = 1;
                        }


                        break;
                    }
                case SendResult.ServerTimeOut:  // timeout / infinite loop, dead machine?
                    {
                        // This can be the result of a bad exchange.  Server
                        // reset can happen, and indicates we lost communication
                        // in the middle of some sort of dialog.
                        if (--stick_to_this_server < 0)
                        {
                            server_hit_max--;
                            working_server_index++;
                            if (working_server_index >= sl)
                            	working_server_index = 0;
                            
                            stick_to_this_server = 1;
                        }


                        break;

                    }
                // StartClient returns ServerFatal only when SocketManager.ApplicationExited is
                // seen during the read, so the loop ends and no reply is fired.
                case SendResult.ServerFatal:    // JSON serialization error, benign/non-retry

                    // This can signal some type of programmatic error (which can usually
                    // be derived from the Result MESSAGE of the server connection.
                    SEND_THE_DATA = true;
                    
                    responseReadTimeout = true;
                    
                    break;

            }
        } // exit while loop

     	// Only an exchange that ends in Success leaves responseReadTimeout false. Storing the
     	// index makes the next request start at the host that just worked: with 3 hosts and a
     	// start at 1, if hosts 1 and 2 refuse and 0 answers, the next request begins at 0.
     	if (!responseReadTimeout)
        {
            SetServerIndex(working_server_index);
            cc.SetFireReply(true);
        }
        else
        {
            IxnonexDebug.ThreadedError("FAILED COMMAND: " + cc.GetCommand());
           
        }
    }

    // More details - TcpClient doesn't generate some of the exceptions that the lower
    // level technologies do.  We could even fail to get these right, but the whole 
    // function takes socket information, determines whether the remote host is actively
    // communicating with a server and then dutifully communicates our package.
    // blowback converted to int
    internal enum SendResult
    {
        Success, ServerRefused, ServerTimeOut, ServerFatal, ServerWaitForRetry, ServerEntry
    }

    // Hard core shutdown
    internal static ClientWorker.SendResult StartClient(ClientConnection cc, string hostName )
    {
        // Abort, because we don't have a working server
        if( String.IsNullOrEmpty(hostName) )
        {
        	return SendResult.ServerRefused;
        }
        
        // Declared outside the try so the finally block can close whatever was opened, whichever
        // step failed.
        NetworkStream stream = null;
        TcpClient client = null;

        SendResult sendResult = SendResult.Success;
		StringBuilder strResponse = new StringBuilder();

        try
        {
            // Connects to the resolved host on fixed port 3150. A failure to connect surfaces as a
            // SocketException and is reported as ServerRefused.
            client = new TcpClient( hostName, 3150 );

            // Package up the request string
            string sendMessage = cc.EncryptSendData();

            // Convert string to byte array
            Byte[] sendBytes = Encoding.UTF8.GetBytes(sendMessage);

            // Send message to the server using the open connection
            stream = client.GetStream();

            double readTimeoutSec = 10;
            double writeTimeoutSec = 10;
            // A blocking Read or Write that exceeds this throws an IOException, which the catch
            // below turns into ServerRefused rather than ServerTimeOut.
            stream.ReadTimeout = (int)(1000 * readTimeoutSec);			// 10 seconds
            stream.WriteTimeout = (int)(1000 * writeTimeoutSec);			// 10 seconds

            stream.Write( sendBytes, 0, sendBytes.Length );
			stream.Write( term, 0, term.Length );				// send a termination character (on an otherwise unused channel)
			stream.Flush();
			
            totalBytesSent += sendBytes.Length;

            // Read the returned response
            Byte[] response = new Byte[16384];

			// Reads until the server closes the connection (Read returns 0), appending each chunk
			// as UTF-8. It also stops on application exit or after 30 seconds overall: continue in
			// a do-while jumps to the condition, which fails because sendResult is no longer
			// Success.
			bool done = false;
			long startTicks = System.DateTime.Now.Ticks;
	    	do
		    {
		    	if( SocketManager.ApplicationExited )
		    	{
		    		sendResult = SendResult.ServerFatal;
		    		continue;
		    	} 
		    	
		    	long deltaTicks = System.DateTime.Now.Ticks - startTicks;
		    	if( deltaTicks > socketReadTimeoutInTicks )
		    	{
		    		sendResult = SendResult.ServerTimeOut;
		    		continue;
		    	}

				int len = stream.Read( response, 0, response.Length );
				if( len > 0 ) 
				{ 
					totalBytesRead += len;

					strResponse.AppendFormat ( "{0}", Encoding.UTF8.GetString (response, 0, len) ); 
				} 
				else
				{
					done = true;
				}
		    	
		    }
		    while( !done && sendResult == SendResult.Success ); 
        }
        catch (ArgumentNullException e)
        {
            // Every exception type maps to ServerRefused, so SendWorker moves to another host on
            // any failure during connect, send or read.
            IxnonexDebug.ThreadedWarning (  "ArgumentNullException: " + e + "\non command " + cc.GetCommand() + " using host " + hostName);       
            sendResult = SendResult.ServerRefused;
        }
        catch (SocketException e)
        {
            IxnonexDebug.ThreadedWarning (  "SocketException: " + e + "\non command " + cc.GetCommand()  + " using host " + hostName);       
            sendResult = SendResult.ServerRefused;
        }
        catch (System.IO.IOException e)	// not sure if we can get this
        {
        	IxnonexDebug.ThreadedWarning (  "IOException: " + e  + "\non command " + cc.GetCommand());       
        	sendResult = SendResult.ServerRefused;
        }
        catch (Exception e) 
        {
            IxnonexDebug.ThreadedWarning (  "General Exception: " + e  + "\non command " + cc.GetCommand());       
            sendResult = SendResult.ServerRefused;
        }
        finally
        {
         	// cleanup client
			if ( stream != null ) 
			{
                stream.Close();
				stream.Dispose();
            }
            
            if ( client != null )
            {
                client.Close();
            }
        }

 		// Only a Success response is decrypted into the connection; after a timeout or error the
 		// connection keeps its previous message.
 		if( sendResult == SendResult.Success )
		{
	        cc.DecryptReceivedData( strResponse.ToString() );    
		}

        return sendResult;  // return a SendResult value for now...
    }

}
