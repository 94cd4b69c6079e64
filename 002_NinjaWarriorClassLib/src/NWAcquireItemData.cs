/*
 * Request to acquire one item, naming the reference item ID, the purchase type, a combined
 * level-or-count value and the item type; the five-argument constructor fills all of these plus
 * the account ID inherited from the base.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWAcquireItemData : SentBase
    {
        public ObjectId itemRefID;
        public PurchaseType purchase;
        public int levelOrCount;
        public ItemType itemType;

        public NWAcquireItemData() { }
        public NWAcquireItemData(ObjectId iaccountID, ObjectId iitemRefID, PurchaseType ipurchase, int ilevelOrCount, ItemType iitemType)
        {
            accountID = iaccountID;
            itemRefID = iitemRefID;
            purchase = ipurchase;
            levelOrCount = ilevelOrCount;
            itemType = iitemType;
        }
    }
}
