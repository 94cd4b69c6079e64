/*
 * Reply with a dojo ID, a membership flag and three integer ranks; dojoRank here is an int, not
 * the dojo rank enum.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWPlayerNinjaPointData : ReplyBase
    {
        public ObjectId dojoID;
        public bool isInDojo;
        public int rank;
        public int playerDojoRank;
        public int dojoRank;

        public NWPlayerNinjaPointData() { }
    }
}
