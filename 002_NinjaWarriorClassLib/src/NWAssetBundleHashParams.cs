/*
 * Request carrying a single platform string, which the one-argument constructor sets.
 */
namespace NinjaWarriorClassLib
{
    public class NWAssetBundleHashParams : SentBase
    {
        public string platform;

        public NWAssetBundleHashParams() { }
        public NWAssetBundleHashParams(string iplatform)
        {
            platform = iplatform;
        }
    }
}
