/*
 * Pairs an item's ObjectId with its NWAcquireItemData; the empty constructor leaves item null.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWRewardItemData
    {
        public ObjectId itemID;
        public NWAcquireItemData item;

        public NWRewardItemData() { }
        public NWRewardItemData(ObjectId iitemID, NWAcquireItemData iitem)
        {
            itemID = iitemID;
            item = iitem;
        }
    }
}
