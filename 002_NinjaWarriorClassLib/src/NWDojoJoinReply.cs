/*
 * Reply carrying a join result; an unset result reads as SUCCESS, the enum's first value.
 */
namespace NinjaWarriorClassLib
{
    public class NWDojoJoinReply : ReplyBase
    {
        public enum JoinState
        {
            SUCCESS,
            SUCCESS_CREATED,
        }

        public JoinState joinResult;

        public NWDojoJoinReply() { }
    }
}
