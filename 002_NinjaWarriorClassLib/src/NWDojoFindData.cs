/*
 * Request to look up a dojo either by ID or by name; each constructor fills only one of the two
 * keys, so the other keeps its default value.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWDojoFindData : SentBase
    {
        public ObjectId dojoID;
        public string dojoName;

        public NWDojoFindData() { }
        public NWDojoFindData(ObjectId iaccountID, ObjectId idojoID)
        {
            accountID = iaccountID;
            dojoID = idojoID;
        }
        public NWDojoFindData(ObjectId iaccountID, string idojoName)
        {
            accountID = iaccountID;
            dojoName = idojoName;
        }
    }
}
