/*
 * Asks the server to rename the current player and shows the outcome in a popup. On success the
 * name the server returns is written to the player data and to the top bar. A confirmation is then
 * shown. On failure a fixed localized failure notice appears instead.
 */
using UnityEngine;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

using MongoDB.Bson;
using LitJson;

using Ixnonex.NinjaWarrior;

public class NWChangePlayerName
{
	
	public bool replyReceived=false;

	public void Send(string nameToChange)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();

		NWChangeNameParams param = new NWChangeNameParams();
		// The rename always applies to the signed-in account.
		param.accountID = Globals.Player.Data._id;
		param.nameToChangeTo = nameToChange;

		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWCHANGEPLAYERNAME", param);
		Bark.Event (  new string[]{"CHANGENAME","OUT", nameToChange} );
	}
	
	public void OnReply(ClientConnection conn)
	{
		string str = conn.RawMessage();

		NWChangeNameReply reply = (NWChangeNameReply)JsonMapper.ToObject<NWChangeNameReply>(str);

		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			IxnonexDebug.Log ("NWChangePlayerName, Sent message succesful...! :)");
			// Uses the server's nameChangedTo and not the requested string, so the local state
			// matches whatever name the server actually stored.
			Globals.Player.Data.name = reply.nameChangedTo;
			TopBar.instance.SetPlayerName (reply.nameChangedTo);
			// The localized confirmation text is used as a format string, with the new name as its
			// argument.
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup,Localization.instance.Localize("ID_NOTICE"),string.Format(Localization.instance.Localize("ID_NAME_CHANGE_CONFIRM"),reply.nameChangedTo));
		}
		else
		{
			IxnonexDebug.LogWarning ("NWChangePlayerName, Sent message unsuccesful...! :(");
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup,Localization.instance.Localize("ID_NOTICE"),Localization.instance.Localize("ID_NAME_CHANGE_FAIL"));
		}
		
		// Set on both branches so that a caller waiting on it is released after failures too.
		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
