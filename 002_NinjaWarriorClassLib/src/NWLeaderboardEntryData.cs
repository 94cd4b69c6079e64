/*
 * One leaderboard run: the account and challenge, the course time and rank, the theme, appearance
 * and loadout, and, for retaliations, the opponent's ID, level, time and loadout. The player's
 * boost and part lists start empty, while the opponent's lists start null.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWLeaderboardEntryData
    {
        public ObjectId accountID;
        public ObjectId challengeID;
        public long courseTime;
        public int courseRank;
        public int themeIndex;
        public bool isFemale;
        public ObjectId avatarSkinColor;
        public List<ObjectId> equippedBoosts = new List<ObjectId>();
        public List<NWEquippedAvatarPart> equippedParts = new List<NWEquippedAvatarPart>();
        public bool isRetaliation;
        public ObjectId opponentID;
        public int opponentLevel;
        public long opponentCourseTime;
        public List<ObjectId> opponentEquippedBoostRefs;
        public List<NWEquippedAvatarPart> opponentEquippedParts;

        public NWLeaderboardEntryData() { }
    }
}
