/*
 * Request naming a message wall ID and a message ID; its constructor leaves the inherited account
 * ID unset.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWRetaliateData : SentBase
    {
        public ObjectId messageWallID;
        public ObjectId messageID;

        public NWRetaliateData() { }
        public NWRetaliateData(ObjectId imessageWallID, ObjectId imessageID)
        {
            messageWallID = imessageWallID;
            messageID = imessageID;
        }
    }
}
