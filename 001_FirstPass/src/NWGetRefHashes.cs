/*
 * Asks the server for a checksum of each reference collection and turns the reply into
 * Globals.RefHashData, a map from collection name to whether that collection must be fetched again
 * rather than read from its local cache file. Send posts an empty request, and OnReply compares
 * the reply with the checksums saved on disk by the last successful reply, then saves the new
 * ones. The reference loaders read RefHashData, so callers should wait for Replied before running
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using Ixnonex;
using LitJson;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System.IO;

/// <summary>
/// This class is used for making a request to the server to get the current hash values of the reference collections
/// </summary>
public class NWGetRefHashes
{

    /// <summary>
    /// Holds the parsed reply, or an empty list when parsing failed; exposed through Response.
    /// </summary>
    NWRefHashDataList response;
    private bool replyReceived;
    public NWGetRefHashes()
    {
    }

    public bool Replied
    {
        get
        {
            return replyReceived;
        }
        set
        {
        }
    }

    public NWRefHashDataList Response
    {
        get
        {
            return response;
        }
        set
        {
        }
    }

    /// <summary>
    /// This method is used for sending a request to the server for the current reference hash values
    /// </summary>
    public void Send()
    {
        ClientConnection cConn = new ClientConnection(OnReply);
        SentBase sentObj = new SentBase();
        cConn.Send("NWGETREFHASHES", sentObj);
    }

    public void OnReply(ClientConnection conn)
    {
        string str = conn.RawMessage();
        bool parsed = true;
        try
        {
            response = JsonMapper.ToObject<NWRefHashDataList>(str);
        }
        catch (Exception)
        {
            // With an empty list the saved hashes are kept and every saved collection is
            // marked for refresh.
            parsed = false;
            response = new NWRefHashDataList(new List<NWRefHashData>());
        }

        // Maps collection name to its refresh flag. A collection left out reads as no refresh to
        // the loaders, because they test ContainsKey before reading the value.
        Dictionary<string, bool> refreshValues = new Dictionary<string, bool>();
        
        string filePath = String.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On iPhone the last 10 characters of persistentDataPath are trimmed and the file is
            // kept under Library/Caches.
            filePath = Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10);
            filePath += "/Library/Caches" + "/RefHashes.data";
        }
        else
        {
            filePath = Application.persistentDataPath + "/RefHashes.data";
        }

        NWRefHashDataSerializable fileData = null;
        if (File.Exists(filePath))
        {
            fileData = LocalStorage.Load<NWRefHashDataSerializable>("RefHashes.data");
        }
        if (fileData != null && fileData.data != null)
        {
            Dictionary<string, string> oldHashes = new Dictionary<string, string>();
            foreach (NWRefHashData item in fileData.data)
            {
                // Add throws if a collection name appears twice in the saved file.
                oldHashes.Add(item.collection, item.crc);
                if (!parsed)
                {
                    refreshValues.Add(item.collection, true);
                }
            }

            
            String newHash = null;
            String oldHash = null;
            // Example: saved {a:"1", b:"2"} and reply {a:"1", b:"3", c:"4"} give {a:false,
            // b:true}; c was not saved before, so it gets no entry.
            foreach (NWRefHashData item in response.hashValues)
            {
                if (!oldHashes.ContainsKey(item.collection))
                {
                    continue;
                }
                oldHash = oldHashes[item.collection];

                newHash = item.crc;

                bool refresh = false;
                if (newHash != oldHash)
                {
                    refresh = true;
                }

                refreshValues.Add(item.collection,refresh);
            }
        }
        else
        {
            // With no saved file, every collection in the reply is marked for refresh.
            foreach (NWRefHashData item in response.hashValues)
            {
                refreshValues.Add(item.collection, true);
            }
        }

        NWRefHashDataSerializable temp = new NWRefHashDataSerializable();
        temp.data = response.hashValues.ToArray();
        // A failed parse keeps the old file, so the next good reply is still compared against the
        // last known checksums.
        if (parsed)
        {
            LocalStorage.Save<NWRefHashDataSerializable>("RefHashes.data", temp);
        }

        // The whole dictionary is replaced, not merged with the previous one.
        Globals.RefHashData = refreshValues;

        // Set last, so a caller polling Replied never sees true before RefHashData has been
        // assigned.
        replyReceived = true;
    }
}
