/*
 * Holds hash entries as an array that stays null until it is assigned.
 */
namespace NinjaWarriorClassLib
{
    public class NWRefHashDataSerializable
    {
        public NWRefHashData[] data;

        public NWRefHashDataSerializable() { }
    }
}
