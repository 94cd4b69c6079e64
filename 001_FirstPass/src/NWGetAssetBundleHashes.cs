/*
 * Requests the asset bundle hash list for the running platform and exposes it through Response
 * once Replied is true. Send uses "Android" or "iOS" according to the runtime platform, and "PC"
 * for any other. OnReply also stores the reply's URL in Globals.S3DownloadURL.
 */
using System;
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using Ixnonex.NinjaWarrior;

public class NWGetAssetBundleHashes
{
	private NWAssetBundleHashList response;
	private bool replyReceived = false;
	
	public NWGetAssetBundleHashes()
	{
	}
	
	public bool Replied
	{
		get{return replyReceived;}
		set{}
	}
	
	public NWAssetBundleHashList Response
	{
		get{return response;}
		set{}
	}
	
	public void Send()
	{
		string bundlePlatform = "PC";
		if(Application.platform == RuntimePlatform.Android)
		{
			bundlePlatform = "Android";
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			bundlePlatform = "iOS";
		}
		
		ClientConnection conn = new ClientConnection(OnReply);
		NWAssetBundleHashParams sentObj = new NWAssetBundleHashParams(bundlePlatform);
		conn.Send("NWGETASSETBUNDLEHASHES", sentObj);
	}
	
	public void OnReply(ClientConnection conn)
	{
		string replyString = conn.RawMessage();
		
		try
		{
			response = JsonMapper.ToObject<NWAssetBundleHashList>(replyString);
			Globals.S3DownloadURL = response.URL;
		}
		catch(Exception)
		{
			// A reply that cannot be parsed becomes an empty hash list, so Response is set
			// whenever Replied is true, and the download URL is then left unchanged.
			response = new NWAssetBundleHashList(new List<NWAssetBundleHashData>());
		}
		replyReceived = true;
	}
}
