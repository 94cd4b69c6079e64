/*
 * One bundle's resource name, crc, category and platform, all held as strings.
 */
namespace NinjaWarriorClassLib.Reply
{
    public class NWAssetBundleHashData
    {
        public string resourceName;
        public string crc;
        public string category;
        public string platform;

        public NWAssetBundleHashData() { }
    }
}
