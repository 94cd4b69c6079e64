using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using System.IO;
using Ixnonex;
using LitJson;

/// <summary>
/// This class is used for making a request to the server to get all the reference data for player levels
/// </summary>
public class NWGetPlayerLevelRefs{
    // this will be true once the player level refs have been loaded into Globals
	public bool playerLevelRefsLoaded;
    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetPlayerLevelRefs ()
    {
    }

    /// <summary>
    /// This method is used for sending a new request to the server to reload the reference data for the player levels
    /// </summary>
	public void Send(){
		// Cleared first so a caller polling this flag cannot see a value left over from an earlier
		// load.
		playerLevelRefsLoaded = false;
        //checking if this reference needs to be reloaded
        bool shouldRefreshPlayerLevel = (Globals.RefHashData.ContainsKey("nw_ref_playerlevel") && Globals.RefHashData["nw_ref_playerlevel"]);
        // A missing key counts as unchanged, so a collection the hash list does not name is served
        // from cache when one exists.
        if (shouldRefreshPlayerLevel || Globals.IgnoreCache)
        {
            ClientConnection cConn = new ClientConnection(OnReply);
            NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase();
            cConn.Send("NWGETPLAYERLEVELREFS", sentObj);
        }
        else
        {
            string saveFolder = string.Empty;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iPhone the last 10 characters are cut from the persistent path so the file
                // lands under Library/Caches beside it.
                saveFolder = Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10);
                saveFolder += "/Library/Caches" + "/Refs";
            }
            else
            {
                saveFolder = Application.persistentDataPath + "/Refs";
            }

            // The existence check uses the full platform path, while the load takes a path
            // relative to the storage root; both must name the same file.
            if (File.Exists(saveFolder + "/playerLevelRefs.data"))
            {
                Globals.PlayerLevelRefs = LocalStorage.Load<NinjaWarriorClassLib.NWPlayerLevelDataList>("/Refs/playerLevelRefs.data");
                playerLevelRefsLoaded = true;      
            }
            else
            {
                // With no cached copy the server is asked even though the hash did not change, so
                // a first run always fetches.
                ClientConnection cConn = new ClientConnection(OnReply);
                NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase();
                cConn.Send("NWGETPLAYERLEVELREFS", sentObj);
            }
        }
	}
    /// <summary>
    /// This method is called once the reply from the server has been parsed or if an error occured while parsing the information
    /// </summary>
    /// <param name="conn">An instnce of the ClientConnection class is passed through with all the information</param>
	public void OnReply(ClientConnection conn){
        // Parsing runs before the error check, so a reply that is not valid JSON throws here and
        // the loaded flag stays false.
        NinjaWarriorClassLib.NWPlayerLevelDataList reply = JsonMapper.ToObject<NWPlayerLevelDataList>(conn.RawMessage());
        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            Globals.PlayerLevelRefs = reply;
            playerLevelRefsLoaded = true;
            IxnonexDebug.LogUI("Player level refs loaded!");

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

            // The folder is created before the save because the cache file lives in a subfolder
            // that may not exist yet.
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }
            // The cached copy is replaced only on success; a failed reply keeps the last good
            // file.
            LocalStorage.Save<NinjaWarriorClassLib.NWPlayerLevelDataList>("/Refs/playerLevelRefs.data", reply);            
        }
        else
        {
            IxnonexDebug.LogUI("Player level refs failed to load!");
        }
	}
}
