using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using System.IO;
using Ixnonex;
using LitJson;

/// <summary>
/// This class is used for making a request to the server to get all the special competition ref
/// </summary>
public class NWGetSpecialCompRef
{
    /// This value will be true if the special competition ref has been loaded
    public bool isDone;
    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetSpecialCompRef ()
    {
    }

    /// <summary>
    /// This method is used for sending a request to the server to get all the special competition ref
    /// </summary>
    public void Send()
    {
        // A missing key counts as unchanged, so a cached file is used when present.
        bool shouldRefreshSpecialCompRefs = (Globals.RefHashData.ContainsKey("nw_ref_special_comp") && Globals.RefHashData["nw_ref_special_comp"]);

        if (shouldRefreshSpecialCompRefs || Globals.IgnoreCache)
        {
            ClientConnection cConn = new ClientConnection(OnReply);
            NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase();
            cConn.Send("NWGETSPECIALCOMPREF", sentObj);
        }
        else
        {
            string saveFolder = string.Empty;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iPhone the last 10 characters are cut from the persistent path so the cache
                // goes under Library/Caches.
                saveFolder = Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10);
                saveFolder += "/Library/Caches" + "/Refs";
            }
            else
            {
                saveFolder = Application.persistentDataPath + "/Refs";
            }

            // The full path used here and the relative path used by Load must name the same file.
            if (File.Exists(saveFolder + "/specialCompRef.data"))
            {
                Globals.SpecialCompRef = LocalStorage.Load<NinjaWarriorClassLib.NWRefSpecialCompData>("/Refs/specialCompRef.data");
                isDone = true;      
            }
            else
            {
                // With no cache file the server is asked even though the hash is unchanged.
                ClientConnection cConn = new ClientConnection(OnReply);
                NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase();
                cConn.Send("NWGETSPECIALCOMPREF", sentObj);
            }
        }
    }
    /// <summary>
    /// This method is called once the reply from the server responds or if an error is encountered while parsing the information
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is provided with all the information</param>
    public void OnReply(ClientConnection conn)
    {
        NWRefSpecialCompData reply = JsonMapper.ToObject<NWRefSpecialCompData>(conn.RawMessage());
        
        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            Globals.SpecialCompRef = reply;
            // On failure isDone is never set, so a caller polling it waits with no timeout.
            isDone = true;
            IxnonexDebug.LogUI("Special competition ref loaded!");

            string saveFolder = string.Empty;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                saveFolder = Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10);
                saveFolder += "/Library/Caches" + "/Refs";
            }
            else
            {
                saveFolder = Application.persistentDataPath + "/Refs";
            }

            // The folder is made first because the save writes into a subfolder that may not
            // exist.
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }
            // The cache is replaced only after a successful reply.
            LocalStorage.Save<NinjaWarriorClassLib.NWRefSpecialCompData>("/Refs/specialCompRef.data", reply);            
        }
        else
        {
            IxnonexDebug.LogUI("Special competition ref failed to load!");
        }
    }
}
