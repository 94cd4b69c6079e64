/*
 * Asks the server to equip an avatar part in a slot and, on success, writes the new part into the
 * player's equipped list at the slot given to the constructor. The constructor records the slot
 * and the part being replaced and resets the shared static OK flag; Send records the new part. On
 * an UNAUTHORIZED reply, subscribers to OnUnauthorizedRequest receive the original slot and part.
 * Each stage is reported through Bark events.
 */
using UnityEngine;
using MongoDB.Bson;
using Ixnonex.NinjaWarrior;

public class NWSetAvatarPart
{
	public delegate void UnauthorizedRequest( NinjaWarriorClassLib.NWEquipmentSlot originalSlot, ObjectId equippedID);
	public event UnauthorizedRequest OnUnauthorizedRequest;
	
	private NinjaWarriorClassLib.NWEquipmentSlot originalSlot;
	private ObjectId newPart = ObjectId.Empty;
	private ObjectId originalPart = ObjectId.Empty;
	
	/// <summary>
	/// Static, so it is shared by every instance: constructing a new request resets the result of
	/// any earlier one.
	/// </summary>
	public static bool OK { get; set; }
	
	public NWSetAvatarPart( NinjaWarriorClassLib.NWEquipmentSlot originalSlot, ObjectId originalPart )
	{
		OK = false;
		this.originalPart = originalPart;
		this.originalSlot = originalSlot;
	}
	
	private void BarkSetAvatarPart( string state )
	{
		Bark.Event( new string[] { "PLAYER", "SETAVATARPART", state, originalSlot.ToString(), originalPart.ToString(), newPart.ToString() });
	}
	
	public void Send( string sessionID, ObjectId avatarPartInst, NinjaWarriorClassLib.NWEquipmentSlot slot )
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		
		ClientConnection conn = new ClientConnection( OnReply );
		
		newPart = avatarPartInst;
		
		conn.Send( "NWSETAVATARPART", new NinjaWarriorClassLib.NWSetAvatarPartData( sessionID, newPart, slot ) );
		
		BarkSetAvatarPart( "OUT" );
	}
	
	public void OnReply( ClientConnection conn )
    {
        string jsonReply = conn.RawMessage();
		NinjaWarriorClassLib.NWSetAvatarPartReply reply = LitJson.JsonMapper.ToObject<NinjaWarriorClassLib.NWSetAvatarPartReply>( jsonReply );

		if( reply.errorCode == NinjaWarriorClassLib.ErrorCode.SUCCESS )
        {
			BarkSetAvatarPart( "OK" );
            OK = true;
            // SettingAvatar is checked for null before use, so when it returns null the equip
            // still goes ahead without touching the tutorial.
            if (TutorialManager.Instance.SettingAvatar() != null)
        	{
        	    TutorialManager.Instance.SettingAvatar().itemEquipped = true;
        	}
            // Indexed by the slot passed to the constructor, not the slot passed to Send.
            Globals.Player.Data.equippedAvatarItems[(int)originalSlot] = newPart;
            Bark.Event(new string[] { "PLAYER", "SETAVATARPART", "OK", originalSlot.ToString(), originalPart.ToString()});
		}
		else
        {
            // If unauthorized request sent, Invoke unauthorized request delegate
			BarkSetAvatarPart( "FAIL" );
			if( reply.avatarResponse == NinjaWarriorClassLib.NWSetAvatarPartReply.AvatarResponseCode.UNAUTHORIZED )
			{
			    BarkSetAvatarPart( "UNAUTHORIZED" );
				if( OnUnauthorizedRequest != null )
				{
                    Bark.Event(new string[] { "PLAYER", "SETAVATARPART", "UNAUTHORIZED", originalSlot.ToString(), originalPart.ToString() });
					OnUnauthorizedRequest( originalSlot, originalPart );
				}
			}
			OK = false;
		}
		
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
