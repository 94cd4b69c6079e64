/*
 * Batches several item acquisitions under one account; the list starts empty and the constructor
 * sets only the account ID.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWAcquireItemDataList : SentBase
    {
        public List<NWAcquireItemData> data = new List<NWAcquireItemData>();

        public NWAcquireItemDataList() { }
        public NWAcquireItemDataList(ObjectId iaccountID)
        {
            accountID = iaccountID;
        }
    }
}
