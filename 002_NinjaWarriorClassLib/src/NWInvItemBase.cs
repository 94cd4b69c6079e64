/*
 * Shared inventory item fields. Claimed defaults to true, so a new item counts as claimed unless
 * the field is set to false.
 */
using System;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWInvItemBase : ReplyBase
    {
        public ObjectId accountID;
        public ObjectId refID;
        public ItemType itemType;
        public int levelOrCount;
        public bool claimed = true;
        public DateTime claimBy;

        public NWInvItemBase() { }
    }
}
