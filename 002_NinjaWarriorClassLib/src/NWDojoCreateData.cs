/*
 * Request to create a dojo from a name, a message and an icon string, which the four-argument
 * constructor sets along with the base account ID; nothing here checks the strings for null or
 * length.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWDojoCreateData : SentBase
    {
        public string dojoName;
        public string dojoMessage;
        public string dojoIcon;

        public NWDojoCreateData() { }
        public NWDojoCreateData(ObjectId iaccountID, string idojoName, string idojoMessage, string idojoIcon)
        {
            accountID = iaccountID;
            dojoName = idojoName;
            dojoMessage = idojoMessage;
            dojoIcon = idojoIcon;
        }
    }
}
