/*
 * Reply with a new DojoRank and a result whose single value, SUCCESS, is also its default.
 */
namespace NinjaWarriorClassLib.Reply
{
    public class NWDojoRankChangeReply : ReplyBase
    {
        public enum RankChangeState
        {
            SUCCESS,
        }

        public RankChangeState rankResult;
        public NWDojoData.DojoRank newRank;

        public NWDojoRankChangeReply() { }
    }
}
