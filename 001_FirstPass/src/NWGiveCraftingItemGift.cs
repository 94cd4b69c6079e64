using System.Collections.Generic;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using Ixnonex;
using LitJson;
using NinjaWarriorClassLib.Achievements;
using MongoDB.Bson;

/// <summary>
/// This class is used for sending a crafting item to another user
/// </summary>
public class NWGiveCraftingItemGift
{
    // this is where the crafting item to be sent is stored
    private NWCraftingItemData craftingGift;

    /// <summary>
    /// Constructor
    /// </summary>
    public NWGiveCraftingItemGift()
    {
        craftingGift = new NWCraftingItemData();
    }

    /// <summary>
    /// This method is used for sending the crafting item to another player
    /// </summary>
    /// <param name="item">An instance of the NWCraftingItemData class with all the crafting items that need to be sent</param>
    /// <param name="recipientID">The ObjectID for the account that will recieve the crafting items</param>
    public void Send(NWCraftingItemData item, ObjectId recipientID)
    {
        NetworkLoadingScreen.AddPendingNetworkRequest();
        // Kept so OnReply can lower the count or remove the entry once the server accepts the
        // gift.
        craftingGift = item;
        IxnonexDebug.LogUI("Entering NWGiveGift.Send");
        NWCraftingItemGiftWrapper sentWrapper = new NWCraftingItemGiftWrapper();
        sentWrapper.craftingItem = item;
        sentWrapper.recipientId = recipientID;

        ClientConnection cConn = new ClientConnection(OnReply);
        cConn.Send("NWGIVECRAFTINGITEMGIFT", sentWrapper);
        // Logged as soon as the request is sent, before the result is known.
        Bark.Event("PLAYER", "GIVECRAFTING", "OUT", item.refID.ToString(), recipientID.ToString());
    }

    /// <summary>
    /// This method is called once the server responds or if an error occurs while parsing the reply
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class if passed in with all the reply information</param>
    public void OnReply(ClientConnection conn)
    {
        NWCraftingItemData response = JsonMapper.ToObject<NWCraftingItemData>(conn.RawMessage());
        if (response.errorCode == ErrorCode.SUCCESS)
        {
            AchievementManager.Instance.OnAchievementAction(AchievementType.FriendsGifted, 1);
            // Only one item is given per request: a stack of 5 becomes 4, and a count of 1 or less
            // removes the entry.
            if (craftingGift.levelOrCount > 1)
            {
                // The entry is looked up again by _id so the inventory's own count is lowered.
                InventoryManager.CraftingParts.Item(craftingGift._id).levelOrCount -= 1;
            }
            else
            {
                // Remove needs the same object that is in the list unless the type overrides
                // Equals.
                InventoryManager.CraftingParts.playerCraftingItems.Remove(craftingGift);
            }
        }
        else
        {
            IxnonexDebug.LogUI("Login fail!");
        }
        // Always runs, matching the add in Send, so the loading screen count goes back down.
        NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
