/*
 * Reply that carries only a message string beyond its base.
 */
namespace NinjaWarriorClassLib
{
    public class NWGenericReply : ReplyBase
    {
        public string message;

        public NWGenericReply() { }
    }
}
