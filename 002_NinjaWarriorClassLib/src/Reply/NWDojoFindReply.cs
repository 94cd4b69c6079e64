/*
 * Reply carrying dojo data together with a DojoRank from NWDojoData.
 */
namespace NinjaWarriorClassLib.Reply
{
    public class NWDojoFindReply : ReplyBase
    {
        public NWDojoData dojoData;
        public NWDojoData.DojoRank dojoRank;

        public NWDojoFindReply() { }
    }
}
