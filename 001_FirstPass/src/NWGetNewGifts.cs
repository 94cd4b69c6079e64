/*
 * Asks the server for new gifts for the local player and appends any gifted avatar parts and boost
 * items to the player's inventory lists.
 */
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

public class NWGetNewGifts
{
	public bool replyReceived = false;
	
	public NWGetNewGifts ()
	{
	}

	public void Send(NWCheckGiftParam giftParams){
		NetworkLoadingScreen.AddPendingNetworkRequest ();
		// Writes the local player's id into the caller's param object before sending, so any
		// accountID it carried is replaced.
		giftParams.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;
		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		newConn.Send("NWGETNEWGIFTS", giftParams);
	}

	public void OnReply(ClientConnection conn){
		string message = conn.RawMessage();
		NWGiftItemList reply = JsonMapper.ToObject<NWGiftItemList>(message);
		
		if(reply.errorCode == ErrorCode.SUCCESS){
			IxnonexDebug.Log("NWGetNewGifts success!");
			// A totalCount of zero skips both loops; otherwise the gifts are added on top of the
			// existing lists, not in place of them.
			if(reply.totalCount > 0){
				foreach(NWAvatarPartsData avatarPart in reply.newAvatarParts.avatarParts){
					InventoryManager.AvatarParts.playerAvatarParts.Add(avatarPart);
				}

				foreach(NWBoostData boostData in reply.newBoostItems.boosts){
					InventoryManager.BoostItems.playerBoostItems.Add(boostData);
				}
			}
		}
		else{
			IxnonexDebug.Log("NWGetNewGifts failed...");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest ();
	}
}
