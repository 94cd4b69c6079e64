/*
 * Finishes an evolving avatar part immediately and unlocks it locally. Send keeps the parameters
 * so UpdateEvolvedItem can find the base part by baseID. On success, OnReply deducts
 * reply.costCoins through UpdateGem and then updates the part.
 */
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class NWEvolveSkip
{
	public NWEvolveReply reply;
	public bool replyReceived = false;
	private NWEvolveParams evolveParams;
	
    public NWEvolveSkip()
    {
		
	}
	
	public void Send(NWEvolveParams message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWEvolveSkip.Send");
		
		evolveParams = message;
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWEVOLVESKIP", message);
		
		Bark.Event(new string[]{"EVOLVESKIP", "OUT", message.ToString()});
	}
	
	public void OnReply(ClientConnection conn){
		replyReceived = true;
		
		string replyString = conn.RawMessage();
		
		reply = JsonMapper.ToObject<NWEvolveReply>(replyString);
		if(reply.errorCode == ErrorCode.SUCCESS){
			IxnonexDebug.Log("NWEvolveSkip Sent message succesful...! :)");
			
			Globals.Player.UpdateGem(-reply.costCoins);
			UpdateEvolvedItem();
		}else{
			IxnonexDebug.LogWarning("NWEvolveSkip, Sent message unsuccesful...! :(");
			
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "ERROR", "Fail!");
		}
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
	
	/// <summary>
	/// Edits the inventory entry in place: it becomes AVAILABLE and its lock ends at the current
	/// server time, so any remaining evolve wait is dropped. A missing part is ignored.
	/// </summary>
	private void UpdateEvolvedItem()
	{
		NWAvatarPartsData oldPartData = InventoryManager.AvatarParts.GetInvPart(evolveParams.baseID);
		if(oldPartData != null)
		{
			// update kyuki to be the new evolved version
			oldPartData.equipState = NWAvatarPartsData.EquipState.AVAILABLE;
			oldPartData.lockTillDate = Globals.ServerTime.Now();
		}
	}
}
