/*
 * Request naming an item by ObjectId and ItemType with a count; the full constructor fills these
 * and the inherited accountID, but not sentAt.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWSellItemData : SentBase
    {
        public ObjectId itemID;
        public int count;
        public ItemType itemType;

        public NWSellItemData() { }
        public NWSellItemData(ObjectId iaccountID, ObjectId iitemID, int icount, ItemType iitemType)
        {
            accountID = iaccountID;
            itemID = iitemID;
            count = icount;
            itemType = iitemType;
        }
    }
}
