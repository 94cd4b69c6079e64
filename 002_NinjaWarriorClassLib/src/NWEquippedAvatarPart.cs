/*
 * Pairs an avatar part reference ID with the level it is equipped at.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWEquippedAvatarPart
    {
        public ObjectId partRefId;
        public int partLevel;

        public NWEquippedAvatarPart() { }
    }
}
