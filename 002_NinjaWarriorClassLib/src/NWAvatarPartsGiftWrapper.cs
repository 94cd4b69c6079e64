/*
 * Message carrying an avatar part as a gift; recipientId starts as ObjectId.Empty until it is set.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWAvatarPartsGiftWrapper : SentBase
    {
        public NWAvatarPartsData avatarPart;
		public ObjectId recipientId = ObjectId.Empty;

        public NWAvatarPartsGiftWrapper() : base() { }
    }
}
