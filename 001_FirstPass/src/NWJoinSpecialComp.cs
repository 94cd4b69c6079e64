/*
 * Asks the server to enter the player into the special competition and, on success, applies the
 * result locally: it sets the in-competition flag, deducts the gem buy-in and raises the
 * participant count by one. Send must come first. OnReply runs when the reply arrives and sets
 * isDone last, so callers poll isDone before reading success.
 */
using UnityEngine;
using MongoDB.Bson;
using LitJson;
using NinjaWarriorClassLib;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWJoinSpecialComp
{
	/// <summary>
	/// Stays false until OnReply finishes, whichever way the request went.
	/// </summary>
	public bool isDone = false;
	public bool success = false;

	public NWJoinSpecialComp() { }

	public void Send()
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWJoinSpecialComp.Send");
		ClientConnection conn = new ClientConnection(OnReply);
		SentBase specialCompParams = new SentBase();
		specialCompParams.accountID = Globals.Player.Data._id;
		conn.Send("NWJOINSPECIALCOMP", specialCompParams);

		Bark.Event("PLAYER", "JOINSPECIALCOMP", System.DateTime.UtcNow.ToString());
	}

	public void OnReply(ClientConnection conn)
	{
		string jsonResult = conn.RawMessage();
		NWGenericReply reply = JsonMapper.ToObject<NWGenericReply>(jsonResult);

		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			Globals.Player.Data.inSpecialComp = true;
			Globals.Player.UpdateGem(-Globals.SpecialCompRef.specialCompGemBuyIn);
			Globals.SpecialCompData.specialCompParticipants++;
			IxnonexDebug.LogUI("Joined Special Competition!");
			success = true;
			Partytrack.sendEvent("special_competition");
		}
		else
		{
			IxnonexDebug.LogUI("Failed to join special competition: " + reply.message);
			success = false;
		}

		IxnonexDebug.Log(reply.message);
		isDone = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
