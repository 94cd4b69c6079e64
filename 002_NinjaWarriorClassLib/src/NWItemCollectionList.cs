/*
 * Reply listing collected item IDs in a list that starts empty, not null.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWItemCollectionList : ReplyBase
    {
        public List<ObjectId> collectedItems = new List<ObjectId>();

        public NWItemCollectionList() { }
    }
}
