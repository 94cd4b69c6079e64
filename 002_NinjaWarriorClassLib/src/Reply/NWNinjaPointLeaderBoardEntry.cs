/*
 * One leaderboard row: id, position, display and dojo names, dojo icon and size, ninja points and
 * player level.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib.Reply
{
    public class NWNinjaPointLeaderBoardEntry
    {
        public ObjectId _id;
        public int boardPosition;
        public string displayName;
        public string dojoDisplayName;
        public string dojoIcon;
        public int dojoMemberCount;
        public int ninjaPoints;
        public int playerLevel;

        public NWNinjaPointLeaderBoardEntry() { }
    }
}
