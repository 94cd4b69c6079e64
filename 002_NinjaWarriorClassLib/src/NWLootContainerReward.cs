/*
 * Reply pairing a loot container with an inventory item ID.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWLootContainerReward : ReplyBase
    {
        public NWLootContainer lootContainer;
        public ObjectId invItemID;

        public NWLootContainerReward() { }
    }
}
