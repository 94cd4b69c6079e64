/*
 * Pairs a collection name with a crc string.
 */
namespace NinjaWarriorClassLib
{
    public class NWRefHashData
    {
        public string collection;
        public string crc;

        public NWRefHashData() { }
    }
}
