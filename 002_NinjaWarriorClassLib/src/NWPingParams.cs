/*
 * Request type that adds no fields to the inherited request base.
 */
namespace NinjaWarriorClassLib
{
    public class NWPingParams : SentBase
    {
        public NWPingParams() { }
    }
}
