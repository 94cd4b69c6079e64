/*
 * Edits a dojo's name, message and icon, then mirrors the change in the cached dojo once the
 * server accepts it. Send keeps the edit data for OnReply. On success OnReply copies the three
 * fields into DojoManager's cached dojo. On failure it shows an error popup. The parsed reply
 * stays public for callers to inspect.
 */
using MongoDB.Bson;
using LitJson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

public class NWDojoEdit
{
	/// <summary>
	/// Null until a reply arrives, after which it holds the server's error code.
	/// </summary>
	public ReplyBase reply = null;
	public bool replyReceived = false;

	/// <summary>
	/// Kept from Send because the reply itself carries no dojo fields.
	/// </summary>
	private NWDojoEditData editData = null;

	public NWDojoEdit ()
	{
	}

	public void Send(NWDojoEditData message)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		IxnonexDebug.LogUI("Entering NWDojoCreate.Send");

		editData = message;
		
		ClientConnection conn = new ClientConnection(OnReply);
		conn.Send("NWDOJOEDIT", message);

		Bark.Event(new string[]{"DOJO","EDIT","OUT",message.dojoID.ToString()});
	}

	public void OnReply(ClientConnection conn)
	{
		replyReceived = true;
		string str = conn.RawMessage();

		reply = (ReplyBase)JsonMapper.ToObject<ReplyBase>(str);
		
		if (reply.errorCode == ErrorCode.SUCCESS)
		{
			// Assumes cachedDojo is the dojo being edited. It is overwritten without checking the
			// dojo ID.
			DojoManager.Instance.cachedDojo.name = editData.dojoName;
			DojoManager.Instance.cachedDojo.message = editData.dojoMessage;
			DojoManager.Instance.cachedDojo.imageURL = editData.dojoIcon;

			IxnonexDebug.Log ("Sent message succesful...! :)");
		}
		else
		{
			IxnonexDebug.LogWarning("NWDojoEdit, Sent message unsuccesful...! :(");
			// Every failure shows this same name-taken popup, whatever error code came back.
			PopupManager.CreatePopup(Popup.PopupTypes.OkPopup,"ERROR","This name has already been taken!");
		}

		replyReceived = true;
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
