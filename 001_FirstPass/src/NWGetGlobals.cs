/*
 * Loads the game's global settings into Globals.MongoGlobals. They come from a local cache file
 * when the "nw_globals" ref flag allows it and from the server otherwise. A successful server
 * reply replaces the globals, sets globalsLoaded and saves the data to the cache for the next run.
 */
using UnityEngine;
using System.IO;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class NWGetGlobals
{
	/// <summary>
	/// Set only on a successful load; a failed server reply leaves it false.
	/// </summary>
	public bool globalsLoaded = false;

	public NWGetGlobals ()
	{
	}

	public void Send(){
		// IgnoreCache is not checked here, unlike the colour and item ref loaders, so only a true
		// "nw_globals" flag forces a server request.
		if (Ixnonex.NinjaWarrior.Globals.RefHashData.ContainsKey ("nw_globals") && Ixnonex.NinjaWarrior.Globals.RefHashData ["nw_globals"]) {
			IxnonexDebug.LogUI("Entering NWGetGlobals.Send");
			ClientConnection newConn = new ClientConnection (new ClientConnection.ReplyDelegate (this.OnReply));
			SentBase readyData = new SentBase ();
			newConn.Send ("NWGETGLOBALS", readyData);
		} else {
			IxnonexDebug.LogUI("Entering NWGetGlobals.Send - Loading from Cache!");
			string cachePath = "";
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				cachePath = Application.persistentDataPath.Remove(Application.persistentDataPath.Length-10 )+ "/Library/Caches" + "/Refs";
			}
			else{
				cachePath = Application.persistentDataPath + "/Refs";
			}
			
			if (File.Exists (cachePath + "/globals.data")) {
				NWGlobalsData globals = LocalStorage.Load<NWGlobalsData> ("/Refs/globals.data");
				Ixnonex.NinjaWarrior.Globals.MongoGlobals = globals;
				globalsLoaded = true;
			} else {
				ClientConnection newConn = new ClientConnection (new ClientConnection.ReplyDelegate (this.OnReply));
				SentBase readyData = new SentBase ();
				newConn.Send ("NWGETGLOBALS", readyData);
				IxnonexDebug.LogUI("Entering NWGetGlobals.Send");
				Debug.LogWarning ("Cache claimed ref was good, but file not found!");
			}
		}
	}

	public void OnReply(ClientConnection conn){
		NWGlobalsData mongoGlobals = JsonMapper.ToObject<NWGlobalsData> (conn.RawMessage ());
		if (mongoGlobals.errorCode == ErrorCode.SUCCESS) {
			Ixnonex.NinjaWarrior.Globals.MongoGlobals = mongoGlobals;
			globalsLoaded = true;
			IxnonexDebug.LogUI("Globals loaded!");
			
			string cachePath = "";
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				cachePath = Application.persistentDataPath.Remove(Application.persistentDataPath.Length-10 )+ "/Library/Caches" + "/Refs";
			}
			else{
				cachePath = Application.persistentDataPath + "/Refs";
			}

			// The Refs folder is created if absent before LocalStorage.Save is called with a path
			// inside it.
			if (!Directory.Exists(cachePath)){
				Directory.CreateDirectory(cachePath);
			}

			LocalStorage.Save<NWGlobalsData> ("/Refs/globals.data", mongoGlobals);
		} else {
			IxnonexDebug.LogUI("Globals failed to load!");
		}
	}
}
