/*
 * Fetches the current banner and decides whether to show it. A banner whose _id differs from the
 * one saved in PlayerPrefs is shown at once. The same banner is shown again only when more than 24
 * hours have passed since the saved timestamp, which is then reset. Every reply other than
 * SUCCESS_NO_RESPONSE is stored in Globals.BannerData.
 */
using System;
using LitJson;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class NWGetBanners
{
	public bool replyReceived = false;
	
    public NWGetBanners()
    {
		
	}
	
	public void Send()
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWGETBANNERS", new SentBase());
	}
	
	public void OnReply(ClientConnection conn){
		string replyString = conn.RawMessage();

		var messageObject = JsonMapper.ToObject<NWBannerData>(replyString);
		string messageType = messageObject.errorCode.ToString();
		if(messageObject.errorCode != ErrorCode.SUCCESS_NO_RESPONSE && messageObject.errorCode != ErrorCode.SUCCESS_NO_RESPONSE)
		{
			string bannerID = String.Empty;
			if(PlayerPrefs.HasKey("bannerID"))
			{
				bannerID = PlayerPrefs.GetString("bannerID");
			}
			long ticks = DateTime.UtcNow.Ticks;
			string newBannerID = messageObject._id.ToString();
			
			if(bannerID != newBannerID)
			{
				PlayerPrefs.SetString("bannerID", newBannerID);
               	// PlayerPrefs stores only 32-bit ints, so the 64-bit tick count is saved as high
               	// and low halves.
               	PlayerPrefs.SetInt("bannerTimeStampHi", (int)(ticks >> 32));
	            PlayerPrefs.SetInt("bannerTimeStampLo", (int)ticks);
				Globals.DisplayBanner = true;
			}
			else if(PlayerPrefs.HasKey("bannerTimeStampHi"))
			{
				int savedBannerTicksHi = PlayerPrefs.GetInt("bannerTimeStampHi");
               	int savedBannerTicksLo = PlayerPrefs.GetInt("bannerTimeStampLo");
               	// The (uint) cast keeps the low half from sign-extending: a low half stored as
               	// -2147483648 becomes 0x80000000 and ORs back into the original tick count.
               	long savedBannerTicks = (long)savedBannerTicksHi << 32 | (uint)savedBannerTicksLo;
				TimeSpan bannerInterval = new TimeSpan(DateTime.UtcNow.Ticks - savedBannerTicks);
				if(bannerInterval.TotalHours > 24)
				{
					Globals.DisplayBanner = true;
					PlayerPrefs.SetInt("bannerTimeStampHi", (int)(ticks >> 32));
		            PlayerPrefs.SetInt("bannerTimeStampLo", (int)ticks);
				}
			}
			Globals.BannerData = messageObject;
		}
		else
		{
			Globals.DisplayBanner = false;
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
