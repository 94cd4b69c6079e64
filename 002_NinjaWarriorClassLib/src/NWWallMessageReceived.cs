/*
 * Pairs an NWWallMessage with a sender name string.
 */
namespace NinjaWarriorClassLib
{
    public class NWWallMessageReceived
    {
        public NWWallMessage message;
        public string senderName;

        public NWWallMessageReceived() { }
    }
}
