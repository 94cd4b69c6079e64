/*
 * Request with a tutorial progress integer; the full constructor sets it and accountID, leaving
 * sentAt at DateTime.MinValue.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWTutorialProgressData : SentBase
    {
        public int tutorialProgress;

        public NWTutorialProgressData() { }
        public NWTutorialProgressData(ObjectId iaccountID, int itutorialProgress)
        {
            accountID = iaccountID;
            tutorialProgress = itutorialProgress;
        }
    }
}
