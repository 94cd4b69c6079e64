/*
 * Sends analytics events and errors to a remote endpoint. Event and Error build a comma-separated
 * record of player identifiers plus the caller's arguments. That record is RSA-encrypted in
 * chunks, Base64-encoded, appended to a query URL and requested on a thread-pool worker. Setup
 * loads the public key, and EncryptString calls it lazily if it has not run. Callers never wait
 * for or see the HTTP result.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Threading;

public class Bark
{
    private static string externalServer = "http://event.nw2.example/event.aspx?";

    private static readonly int dwKeySize = 1024;
    private static readonly string xmlString = "<RSAKeyValue><Modulus>6KGDqXg5lW8G7BdJMHduErtOWg5DfcjolpUkWyvhXt8SGsPvcWTOrxi0GBU+8NytP2WuJkTXhcTvLgspv/0G3+2CVaWCtVIQsn4iJ+b/JNvCa1K7dorH8VOmXxqiJlQTvwN+sFL+WFHSZc/SmpAsvcbMpw6eqzf1bypD9zKeDts=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    /// <summary>
    /// 128 bytes for a 1024-bit key; every RSA ciphertext block has this length.
    /// </summary>
    private static readonly int keySize = dwKeySize / 8;
	private static RSACryptoServiceProvider rsaCryptoServiceProvider = null;

    /// <summary>
    /// Used when no player data exists: the marker followed by four empty fields.
    /// </summary>
    private static string eventIdentifiers = "C,,,,";
	private static int activeBarkThreads = 0;

	public static void Setup()
	{
		rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
		rsaCryptoServiceProvider.FromXmlString(xmlString);
	}

	private static string EncryptString(string inputString)
	{
		if (rsaCryptoServiceProvider == null) Setup();

		try
		{
            byte[] bytes = Encoding.UTF8.GetBytes(inputString);
            // OAEP with SHA-1 padding takes 42 bytes of each 128-byte block, leaving 86 bytes of
            // input per chunk. For example, 200 bytes gives iterations 2 and chunks of 86, 86 and
            // 28 bytes.
            int maxLength = keySize - 42;
            int dataLength = bytes.Length;
            int iterations = dataLength / maxLength;
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i <= iterations; i++)
            {
                byte[] tempBytes = new byte[(dataLength - maxLength * i > maxLength) ? maxLength : dataLength - maxLength * i];
                Buffer.BlockCopy(bytes, maxLength * i, tempBytes, 0, tempBytes.Length);
                byte[] encryptedBytes = rsaCryptoServiceProvider.Encrypt(tempBytes, true);
                // Each ciphertext block is reversed before Base64, so the receiver must split the
                // result into 172-character groups (one per 128-byte block) and reverse each one
                // back.
                Array.Reverse(encryptedBytes);
                stringBuilder.Append(Convert.ToBase64String(encryptedBytes));
            }
            return stringBuilder.ToString();
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.ToString());
		}

		// Reached after any exception; this literal is returned in place of ciphertext and goes on
		// into the query string.
		return "Error encrypting server string";
	}

    /// <summary>
    /// Rebuilt on every query so the id, session and level match the current player; the trailing
    /// comma lets the arguments follow directly.
    /// </summary>
    public static void BuildEventIdentifiers()
    {
        StringBuilder sb = new StringBuilder();
        if ( Ixnonex.NinjaWarrior.Globals.Player != null && Ixnonex.NinjaWarrior.Globals.Player.Data != null )
        {
            sb.Append("C,");
            sb.Append(Ixnonex.NinjaWarrior.Globals.Player.Data._id.ToString());
            sb.Append(",");
            sb.Append(Ixnonex.NinjaWarrior.Globals.Player.Data.sessionID);
            sb.Append(",");
            sb.Append(Ixnonex.NinjaWarrior.Globals.Player.Data.countLevel);
            sb.Append(",");


            eventIdentifiers = sb.ToString();
        }
        else
        {
            eventIdentifiers = "C,,,,";
        }
        //now the additional useful identifiers can be appended onto this string
    }

    private static string BuildQueryString(string[] args)
    {
        StringBuilder sb = new StringBuilder();
        BuildEventIdentifiers();
        sb.Append(eventIdentifiers);
        foreach (string arg in args)
        {
            sb.Append(arg);
            sb.Append(",");
        }
        // The first mobile ID, if there is one, ends the record; otherwise it ends with the comma
        // after the last argument.
        if ( Ixnonex.NinjaWarrior.Globals.Player != null && Ixnonex.NinjaWarrior.Globals.Player.Data != null && Ixnonex.NinjaWarrior.Globals.Player.Data.mobileIDs != null && Ixnonex.NinjaWarrior.Globals.Player.Data.mobileIDs.Count > 0 )
        {
            sb.Append(Ixnonex.NinjaWarrior.Globals.Player.Data.mobileIDs[0]);
        }

        string ecryptedString = EncryptString(sb.ToString());

        // The ciphertext, already Base64 text, is encoded a second time as UTF-8 bytes and then
        // Base64.
        byte[] encryptedBytes = System.Text.Encoding.UTF8.GetBytes(ecryptedString);
        string output = Convert.ToBase64String(encryptedBytes);

        return output;
    }

    private static string BuildEventURL(string queryString)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(externalServer);
        // The query key "xi" marks events; BuildErrorURL is identical except that it uses "ix" for
        // errors.
        sb.Append("xi=");
        sb.Append(queryString);
        return sb.ToString();
    }

    private static string BuildErrorURL(string queryString)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(externalServer);
        sb.Append("ix=");
        sb.Append(queryString);
        return sb.ToString();
    }

    /// <summary>
    /// Building and encrypting the record run on the calling thread; only the HTTP request is
    /// queued, so Event returns before anything is sent.
    /// </summary>
    public static void Event(params string[] args)
    {
        string queryString = BuildQueryString(args);
        string eventURL = BuildEventURL(queryString);

        ThreadPool.QueueUserWorkItem(new WaitCallback(SendThreadProc), eventURL);
    }

    public static void Error(params string[] args)
    {
        string queryString = BuildQueryString(args);
        string errorURL = BuildErrorURL(queryString);

        ThreadPool.QueueUserWorkItem(new WaitCallback(SendThreadProc), errorURL);
    }

    /// <summary>
    /// Runs on a pool thread; failures are logged only as a warning and never reach the caller.
    /// </summary>
    private static void SendThreadProc(System.Object ourl)
    {
        HttpWebResponse response = null;

        //Why not Unity's WWW Class?
        //  Cannot set the thread HttpWebRequest.ReadWriteTimeout
        try
        {
            activeBarkThreads++;
            // Extract the URL from the parameter
            string url = (string)ourl;

            // Create the http request.
            HttpWebRequest httpRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            // ReadWriteTimeout limits stream reads and writes, not the connection attempt.
            httpRequest.ReadWriteTimeout = 10000;   //10 sec timeout

            // Get the response
            response = (HttpWebResponse)httpRequest.GetResponse();
        }
        catch (Exception ex)
        {
            IxnonexDebug.ThreadedWarning(ex.Message);
        }
        finally
        {
            // Closing the response releases its connection whether the request succeeded or not.
            if (response != null)
                response.Close();
            activeBarkThreads--;
        }
    }
}
