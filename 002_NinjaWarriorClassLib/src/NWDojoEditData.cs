/*
 * Request to edit the dojo named by dojoID, supplying a new name, message and icon; it mirrors the
 * create request with the dojo ID added, and its constructor fills every field, including the base
 * account ID.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWDojoEditData : SentBase
    {
        public ObjectId dojoID;
        public string dojoName;
        public string dojoMessage;
        public string dojoIcon;

        public NWDojoEditData() { }
        public NWDojoEditData(ObjectId iaccountID, ObjectId idojoID, string idojoName, string idojoMessage, string idojoIcon)
        {
            accountID = iaccountID;
            dojoID = idojoID;
            dojoName = idojoName;
            dojoMessage = idojoMessage;
            dojoIcon = idojoIcon;
        }
    }
}
