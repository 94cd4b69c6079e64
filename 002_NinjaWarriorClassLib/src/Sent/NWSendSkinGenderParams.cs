/*
 * Request carrying a skin color ObjectId and a female flag.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib.Sent
{
    public class NWSendSkinGenderParams : SentBase
    {
        public ObjectId skinColor;
        public bool isFemale;

        public NWSendSkinGenderParams() { }
        /// <summary>
        /// Leaves the inherited accountID and sentAt unset.
        /// </summary>
        public NWSendSkinGenderParams(ObjectId iskinColor, bool iisFemale)
        {
            skinColor = iskinColor;
            isFemale = iisFemale;
        }
    }
}
