using System.Collections.Generic;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using Ixnonex;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib.Achievements;

/// <summary>
/// This class is used for sending an avatar part to another player
/// </summary>
public class NWGiveAvatarPartGift
{
    // this will hold the avatar part that is to be sent
    private NWAvatarPartsData partGift;

    /// <summary>
    /// Constructor
    /// </summary>
    public NWGiveAvatarPartGift ()
    {
        partGift = new NWAvatarPartsData ();
    }

    /// <summary>
    /// This method is used for sending the avatar part to another player
    /// </summary>
    /// <param name="item">An instance of the NWAvatarPartsData class with the information for the avatar part</param>
    /// <param name="recipientID">The ObjectID of the account the avatar part is being sent to</param>
    public void Send (NWAvatarPartsData item, ObjectId recipientID)
    {
        NetworkLoadingScreen.AddPendingNetworkRequest();
        // The item is kept so OnReply can remove that same object from the inventory.
        partGift = item;
        IxnonexDebug.LogUI("Entering NWGiveGift.Send");
        NWAvatarPartsGiftWrapper sentWrapper = new NWAvatarPartsGiftWrapper ();
        sentWrapper.avatarPart = item;
        sentWrapper.recipientId = recipientID;

        ClientConnection cConn = new ClientConnection (OnReply);
        cConn.Send ("NWGIVEAVATARPARTGIFT", sentWrapper);
        // The event is logged when the request is sent, before the server confirms the gift.
        Bark.Event("PLAYER", "GIVEAVATARPART", "OUT", sentWrapper.avatarPart.itemType.ToString(), sentWrapper.recipientId.ToString());
    }

    /// <summary>
    /// This method is called once the server reponds or if an error occurs while parsing the reply
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is passed in with all the reply information</param>
    public void OnReply (ClientConnection conn)
    {
        NWAvatarPartsData response = JsonMapper.ToObject<NWAvatarPartsData>(conn.RawMessage());
        if (response.errorCode == ErrorCode.SUCCESS)
        {
            AchievementManager.Instance.OnAchievementAction(AchievementType.FriendsGifted, 1);
            // List.Remove matches by reference unless the type overrides Equals, so the item
            // passed to Send must be the object held in the inventory list.
            InventoryManager.AvatarParts.playerAvatarParts.Remove (partGift);
        }
        else
        {
            IxnonexDebug.LogUI ("Login fail!");
        }
        // The loading screen count drops on both outcomes, matching the add in Send.
        NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
