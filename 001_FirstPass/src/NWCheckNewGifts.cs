/*
 * Asks the server how many new gifts the player has and passes that count to the inventory. Send
 * fills in the player's account ID on the caller's params object and sends NWCHECKNEWGIFTS.
 * OnReply sets the inventory's new-gift count, using the server total on success and zero on
 * failure, then sets replyReceived.
 */
using UnityEngine;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

using MongoDB.Bson;
using LitJson;

using Ixnonex.NinjaWarrior;

public class NWCheckNewGifts
{

	public bool replyReceived = false;
	
	public void Send(NWCheckGiftParam giftParams)
	{
		// Changes the caller's object in place, not a copy.
		giftParams.accountID = Globals.Player.Data._id;
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWCHECKNEWGIFTS", giftParams);

	}
	
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		NWGiftItemCheck reply = (NWGiftItemCheck)JsonMapper.ToObject<NWGiftItemCheck>(str);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			IxnonexDebug.LogUI("NWCheckNewBoardMessages success!");

			if (reply.totalCount>0)
			{
				// The happy sound plays only when at least one new gift is reported.
				AudioController.Play(Globals.happy);
			}
			
			InventoryManager.Inventory.SetNewGiftsCount(reply.totalCount);

		}
		else
		{
			IxnonexDebug.LogUI("NWCheckNewBoardMessages failed...");
			InventoryManager.Inventory.SetNewGiftsCount(0);
		}
		
		replyReceived = true;
	}
}
