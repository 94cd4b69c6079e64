/*
 * Requests the local player's found-loot data and stores the whole reply on
 * LootManager.Instance.LootFound, replacing any earlier value.
 */
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class NWGetLootFound
{
	public bool lootFoundLoaded = false;

	public NWGetLootFound ()
	{
	}

	public void Send(){
		IxnonexDebug.LogUI("Entering NWGetLootFound.Send");
		ClientConnection newConn = new ClientConnection(new ClientConnection.ReplyDelegate(this.OnReply));
		SentBase readyData = new SentBase();
		readyData.accountID = Ixnonex.NinjaWarrior.Globals.Player.Data._id;
		newConn.Send("NWGETLOOTFOUND", readyData);
	}

	public void OnReply(ClientConnection conn){
		NWMidoriyamaLootDataList lootFoundData = JsonMapper.ToObject<NWMidoriyamaLootDataList> (conn.RawMessage ());
		if (lootFoundData.errorCode == ErrorCode.SUCCESS) {
			LootManager.Instance.LootFound = lootFoundData;
			IxnonexDebug.LogUI("Loot found data loaded!");
		} else {
			IxnonexDebug.LogUI("Loot found data failed to load!");
		}
		// Set after any reply, success or failure, so it means the request finished, not that data
		// arrived.
		lootFoundLoaded = true;
	}
}
