/*
 * Loads the avatar colour reference table into two lookups in InventoryManager.AvatarParts, one
 * holding the raw records and one holding Unity Color values built from them. Send chooses between
 * a local cache file and the server. OnReply handles the server reply and writes the cache.
 * replyReceived turns true once either path finishes, so callers poll it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using Ixnonex.NinjaWarrior;

public class NWGetColorRefs {
	public bool replyReceived;

	public NWGetColorRefs ()
	{
	}

	public void Send(){
		// && binds tighter than ||, so the server is asked when the "nw_ref_color" entry exists
		// and is true, or when IgnoreCache is set; otherwise the cache file is tried.
		if (Globals.RefHashData.ContainsKey ("nw_ref_color") && Globals.RefHashData ["nw_ref_color"] || Globals.IgnoreCache) {
			ClientConnection newConn = new ClientConnection (new ClientConnection.ReplyDelegate (this.OnReply));
			SentBase param = new SentBase ();
			newConn.Send ("NWGETCOLORREFS", param);
		} else {
			string cachePath = "";
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				// On iPhone the cache lives under Library/Caches: the last 10 characters of
				// persistentDataPath are dropped before the suffix is appended.
				cachePath = Application.persistentDataPath.Remove(Application.persistentDataPath.Length-10 )+ "/Library/Caches" + "/Refs";
			}
			else{
				cachePath = Application.persistentDataPath + "/Refs";
			}
			
			if (File.Exists (cachePath + "/colorRefs.data")) {
				List<NWRefAvatarColor> colorRefs = LocalStorage.Load<List<NWRefAvatarColor>> ("Refs/colorRefs.data");
				foreach (NWRefAvatarColor color in colorRefs) {
					InventoryManager.AvatarParts.avatarColorRef.Add (color._id, color);
					// Channels are stored as 0–255 and scaled to Unity's 0–1 range; for example r
					// = 128 gives 128/255 ≈ 0.502.
					InventoryManager.AvatarParts.avatarColors.Add (color._id, new Color (color.color.r / 255f, color.color.g / 255f, color.color.b / 255f, color.color.a / 255f));
				}
				replyReceived = true;
			} else {
				// The ref flag allowed the cache but the file is missing, so this falls back to
				// the server.
				ClientConnection newConn = new ClientConnection (new ClientConnection.ReplyDelegate (this.OnReply));
				SentBase param = new SentBase ();
				newConn.Send ("NWGETCOLORREFS", param);
			}
		}
	}

	public void OnReply(ClientConnection conn){
		NWRefAvatarColorList refColor = JsonMapper.ToObject<NWRefAvatarColorList> (conn.RawMessage ());
		if (refColor.errorCode == ErrorCode.SUCCESS) {
			foreach (NWRefAvatarColor color in refColor.colorRefs) {
				InventoryManager.AvatarParts.avatarColorRef.Add (color._id, color);
				InventoryManager.AvatarParts.avatarColors.Add (color._id, new Color (color.color.r / 255f, color.color.g / 255f, color.color.b / 255f, color.color.a / 255f));
			}
				
			string cachePath = "";
			if(Application.platform == RuntimePlatform.IPhonePlayer){
				cachePath = Application.persistentDataPath.Remove(Application.persistentDataPath.Length-10 )+ "/Library/Caches" + "/Refs";
			}
			else{
				cachePath = Application.persistentDataPath + "/Refs";
			}

			if (!Directory.Exists(cachePath)){
				Directory.CreateDirectory(cachePath);
			}

			// The cache is written only after a successful reply, so a failed request never
			// overwrites an existing cache file.
			LocalStorage.Save<List<NWRefAvatarColor>> ("/Refs/colorRefs.data", refColor.colorRefs);
		} else {
			IxnonexDebug.LogError("Color Refs could not be loaded...!");
		}

		replyReceived = true;
	}
}
