/*
 * Request carrying compressed picture bytes, null until set.
 */
namespace NinjaWarriorClassLib
{
    public class NWSetProfilePicParams : SentBase
    {
        public byte[] compressedPicData;

        public NWSetProfilePicParams() { }
    }
}
