/*
 * Request pairing a challenge ObjectId with compressed replay bytes, which are null until set.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWSetGhostParams : SentBase
    {
        public ObjectId challengeID;
        public byte[] compressedReplayData;

        public NWSetGhostParams() { }
    }
}
