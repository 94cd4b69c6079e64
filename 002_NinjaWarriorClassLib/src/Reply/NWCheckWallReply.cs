/*
 * Reply with a message count and a flag for showing the battle log.
 */
namespace NinjaWarriorClassLib.Reply
{
    public class NWCheckWallReply : ReplyBase
    {
        public int messageCount;
        public bool showBattleLog;

        public NWCheckWallReply() { }
    }
}
