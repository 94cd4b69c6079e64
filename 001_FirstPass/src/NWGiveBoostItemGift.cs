using System.Collections.Generic;
using NinjaWarriorClassLib;
using Ixnonex;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib.Achievements;

/// <summary>
/// This class is used for sending a boost item to another player
/// </summary>
public class NWGiveBoostItemGift
{
    // this will hold the boost item that is to be sent
    private NWBoostData boostGift;

    /// <summary>
    /// Constructor
    /// </summary>
    public NWGiveBoostItemGift ()
    {
        boostGift = new NWBoostData ();
    }

    /// <summary>
    /// This method is used for sending the boost item to another player
    /// </summary>
    /// <param name="item">An instance of the NWBoostData class with the information for the boost item to be sent</param>
    /// <param name="recipientID">The ObjectID of the account the boost item is getting sent to</param>
    public void Send (NWBoostData item, ObjectId recipientID)
    {
        NetworkLoadingScreen.AddPendingNetworkRequest();
        // Kept so OnReply can decide between lowering the count and removing the entry.
        boostGift = item;
        IxnonexDebug.LogUI("Entering NWGiveGift.Send");
        NWBoosterItemGiftWrapper sentWrapper = new NWBoosterItemGiftWrapper ();
        sentWrapper.boosterGift = item;
        sentWrapper.recipientId = recipientID;

        ClientConnection cConn = new ClientConnection (OnReply);
        cConn.Send ("NWGIVEBOOSTITEMGIFT", sentWrapper);
        // Logged at send time, whatever the server replies.
        Bark.Event("PLAYER", "GIVEBOOST", "OUT", item.refID.ToString(), recipientID.ToString());
    }

    /// <summary>
    /// This method is called once the server responds or if an error occurs while parsing the reply
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is passed with all the reply information</param>
    public void OnReply (ClientConnection conn)
    {
        NWBoostData response = JsonMapper.ToObject<NWBoostData>(conn.RawMessage());
        if (response.errorCode == ErrorCode.SUCCESS)
        {
            AchievementManager.Instance.OnAchievementAction(AchievementType.FriendsGifted, 1);
            // The count comes from the copy saved in Send; a stack of 3 becomes 2, and a count of
            // 1 or less removes the entry.
            if (boostGift.levelOrCount > 1)
            {
                // The inventory entry is looked up by _id and lowered there, not in the saved
                // copy.
                InventoryManager.BoostItems.Item(boostGift._id).levelOrCount -= 1;
            }
            else
            {
                // Remove matches by reference unless Equals is overridden, so the item must be the
                // inventory's own object.
                InventoryManager.BoostItems.playerBoostItems.Remove (boostGift);
            }
        }
        else
        {
            IxnonexDebug.LogUI ("Login fail!");
        }
        // Dropped on both outcomes so the loading screen count stays balanced.
        NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
