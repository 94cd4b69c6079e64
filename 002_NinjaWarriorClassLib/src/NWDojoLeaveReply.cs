/*
 * Reply carrying a leave result; an unset result reads as SUCCESS, the first enum value, so an
 * error must be set explicitly.
 */
namespace NinjaWarriorClassLib
{
    public class NWDojoLeaveReply : ReplyBase
    {
        public enum LeaveState
        {
            SUCCESS,
            DISBANDED,
            ERR_CANT_LEAVE_NOT_EMPTY,
        }

        public LeaveState leaveResult;

        public NWDojoLeaveReply() { }
    }
}
