/*
 * A named reference colour with its ID and its RGBA value.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWRefAvatarColor
    {
        public ObjectId _id;
        public string colorName;
        public NWColor color;

        public NWRefAvatarColor() { }
    }
}
