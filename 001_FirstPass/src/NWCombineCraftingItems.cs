/*
 * Sends a crafting set to the server under the NWCOMBINECRAFTINGITEMS command. The reply is parsed
 * as the same crafting-set type. A successful reply changes no local state here. A failed reply is
 * only logged. Either way, OnReply sets replyReceived and lowers the pending-request count.
 */
using UnityEngine;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

using MongoDB.Bson;
using LitJson;

public class NWCombineCraftingItems
{
	public bool	replyReceived = false;
	
	public void Send(NWRefCraftingSetData craftingSet)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering Login.Send");
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWCOMBINECRAFTINGITEMS", craftingSet);
		Bark.Event (new string[]{"PLAYER","COMBINECRAFTING","OUT"});
	}
	
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();
		
		// The parsed reply is used only for its error code.
		NWRefCraftingSetData reply = (NWRefCraftingSetData)JsonMapper.ToObject<NWRefCraftingSetData>(str);
	
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
		}
		else
		{
			IxnonexDebug.LogUI("Login fail!");
		}
		
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
