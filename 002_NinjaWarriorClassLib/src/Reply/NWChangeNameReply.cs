/*
 * Reply adding a nameChangedTo string to ReplyBase.
 */
namespace NinjaWarriorClassLib.Reply
{
    public class NWChangeNameReply : ReplyBase
    {
        public string nameChangedTo;

        public NWChangeNameReply() { }
    }
}
