/*
 * Forfeit request describing the loadouts of both sides, plus the tutorial step, the challenge ID
 * and a retaliation flag. Only playerEquippedParts starts as an empty list; the boost lists and
 * the opponent's parts stay null until they are assigned.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWForfeitSent : SentBase
    {
        public List<ObjectId> playerEquippedBoostRefs;
        public List<NWEquippedAvatarPart> playerEquippedParts = new List<NWEquippedAvatarPart>();
        public ObjectId opponentID;
        public List<ObjectId> opponentEquippedBoostRefs;
        public List<NWEquippedAvatarPart> opponentEquippedParts;
        public int tutorialStep;
        public ObjectId challengeID;
        public bool isRetaliation;

        public NWForfeitSent() { }
    }
}
