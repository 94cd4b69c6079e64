/*
 * Request putting an avatar part ObjectId into an NWEquipmentSlot, keyed by a session string.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWSetAvatarPartData : SentBase
    {
        public string sessionID;
        public ObjectId avatarPartID;
        public NWEquipmentSlot slot;

        public NWSetAvatarPartData() { }
        /// <summary>
        /// Sets sessionID, but not the inherited accountID or sentAt.
        /// </summary>
        public NWSetAvatarPartData(string isessionID, ObjectId iavatarPartID, NWEquipmentSlot islot)
        {
            sessionID = isessionID;
            avatarPartID = iavatarPartID;
            slot = islot;
        }
    }
}
