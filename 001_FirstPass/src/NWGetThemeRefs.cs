using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using System.IO;
using Ixnonex;
using LitJson;

/// <summary>
/// This class is used for making a request to the server to get all the reference data for the level themes
/// </summary>
public class NWGetThemeRefs{
    // this will be set to true when all the theme refs have been loaded
	public bool themeRefsLoaded;
    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetThemeRefs ()
    {
    }

    /// <summary>
    /// This method is used for sending a new request to the server to reload the reference for all the themes
    /// </summary>
	public void Send(){
		// Cleared first so polling does not pick up a result from an earlier load.
		themeRefsLoaded = false;
        //checking to make sure this ref needs to be loaded
        bool shouldRefreshThemeRefs = (Globals.RefHashData.ContainsKey("nw_ref_levelthemes") && Globals.RefHashData["nw_ref_levelthemes"]);
        // A missing key counts as unchanged, so the cache is used when the file exists.
        if (shouldRefreshThemeRefs || Globals.IgnoreCache)
        {
            ClientConnection cConn = new ClientConnection(OnReply);
            NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase();
            cConn.Send("NWGETTHEMEREFS", sentObj);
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

            // The full path here and the relative one passed to Load have to match.
            if (File.Exists(saveFolder + "/themeRefs.data"))
            {
                Globals.ThemeRefs = LocalStorage.Load<NinjaWarriorClassLib.NWRefThemeDataList>("/Refs/themeRefs.data");
                themeRefsLoaded = true;  
            }
            else
            {
                // The server is asked when there is no cached copy, even though the hash has not
                // changed.
                ClientConnection cConn = new ClientConnection(OnReply);
                NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase();
                cConn.Send("NWGETTHEMEREFS", sentObj);
            }
        }
	}
    /// <summary>
    /// This method takes care of the reply from the server and any errors that occur while parsing that reply
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class with the relevant information is passed through</param>
	public void OnReply(ClientConnection conn){
        // Parsing comes first, so invalid JSON throws and themeRefsLoaded stays false.
        NinjaWarriorClassLib.NWRefThemeDataList reply = JsonMapper.ToObject<NWRefThemeDataList>(conn.RawMessage());
        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            Globals.ThemeRefs = reply;
            themeRefsLoaded = true;
            IxnonexDebug.LogUI("Theme refs loaded!");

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

            // The folder is made first because the save goes into a subfolder that may not exist.
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }
            // The cache is overwritten only after success.
            LocalStorage.Save<NinjaWarriorClassLib.NWRefThemeDataList>("/Refs/themeRefs.data", reply);  
        }
        else
        {
            IxnonexDebug.LogUI("Theme refs failed to load!");
        }
	}
}
