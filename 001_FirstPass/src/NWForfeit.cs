/*
 * Reports a forfeited multiplayer match and applies the resulting Ninja Points change. Send builds
 * an NWForfeitSent from the player's account, active boosts and equipped parts, the opponent's
 * stage data, tutorial progress, current level and retaliation flag. OnReply passes npLoss to
 * UpdateNinjaPoints on success.
 */
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class NWForfeit
{
	/// <summary>
	/// Set at the end of OnReply whether or not the forfeit succeeded.
	/// </summary>
	public bool isDone;
	
    public NWForfeit()
    {
		
	}
	
	public void Send()
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWForfeit.Send");
		
		NWForfeitSent forfeitSent = new NWForfeitSent();
		
		forfeitSent.accountID = Globals.Player.Data._id;
		forfeitSent.playerEquippedBoostRefs = Globals.Player.activeBoostsRef;
		// Equipped item IDs not found in the inventory are skipped, so the sent list can be
		// shorter than equippedAvatarItems. Each entry carries the part's refID, with levelOrCount
		// as its level.
		foreach(ObjectId refID in Globals.Player.Data.equippedAvatarItems)
		{
			NWAvatarPartsData avatarPart = InventoryManager.AvatarParts.Part(refID);
			if(avatarPart != null)
			{
				NWEquippedAvatarPart equippedAvatarPart = new NWEquippedAvatarPart();
				equippedAvatarPart.partRefId = avatarPart.refID;
				equippedAvatarPart.partLevel = avatarPart.levelOrCount;
				forfeitSent.playerEquippedParts.Add(equippedAvatarPart);
			}
		}
		forfeitSent.opponentID = Globals.multiplayerOpponent.oppStageData.accountID;
		forfeitSent.opponentEquippedBoostRefs = Globals.multiplayerOpponent.oppStageData.equippedBoosts;
		forfeitSent.opponentEquippedParts = Globals.multiplayerOpponent.oppStageData.equippedParts;
		forfeitSent.tutorialStep = Globals.Player.Data.tutorialProgress;
		forfeitSent.challengeID = Globals.GetCurrentLevel().levelID;
		forfeitSent.isRetaliation = Globals.isRetaliation;
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWFORFEIT", forfeitSent);
		Bark.Event(new string[]{"PLAYER", "FORFEIT", Globals.multiplayerOpponent.oppStageData.challengeID.ToString(), Globals.multiplayerOpponent.oppStageData.accountID.ToString(), Globals.multiplayerOpponent.oppStageData.courseTime.ToString()});
	}
	
	public void OnReply(ClientConnection conn){
		string replyString = conn.RawMessage();
		
		var messageObject = JsonMapper.ToObject<NWForfeitReply>(replyString);
		if(messageObject.errorCode == ErrorCode.SUCCESS){
			IxnonexDebug.LogUI("Forfeit success!");
			// npLoss is passed unchanged, so the server's value decides the sign of the
			// adjustment.
			Globals.Player.UpdateNinjaPoints(messageObject.npLoss);
		}else{
			IxnonexDebug.LogUI("Forfeit failure!");
			
		}
		isDone = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
