/*
 * Request carrying the requested new name string.
 */
namespace NinjaWarriorClassLib.Sent
{
    public class NWChangeNameParams : SentBase
    {
        public string nameToChangeTo;

        public NWChangeNameParams() { }
    }
}
