/*
 * Reply adding a version string, null until set, to ReplyBase.
 */
namespace NinjaWarriorClassLib
{
    public class NWServerVersion : ReplyBase
    {
        public string serverVersion;

        public NWServerVersion() { }
    }
}
