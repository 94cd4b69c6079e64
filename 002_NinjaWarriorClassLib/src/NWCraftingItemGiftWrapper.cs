/*
 * Message carrying a crafting item as a gift; recipientId starts as ObjectId.Empty until it is
 * set.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWCraftingItemGiftWrapper : SentBase
    {
        public NWCraftingItemData craftingItem;
		public ObjectId recipientId = ObjectId.Empty;

        public NWCraftingItemGiftWrapper() : base() { }
    }
}
