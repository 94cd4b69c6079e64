/*
 * Reply listing asset bundle hashes and a URL; the constructor stores the given list by reference
 * and leaves the URL unset.
 */
using System.Collections.Generic;
using NinjaWarriorClassLib.Reply;

namespace NinjaWarriorClassLib
{
    public class NWAssetBundleHashList : ReplyBase
    {
        public string URL;
        public List<NWAssetBundleHashData> hashValues;

        public NWAssetBundleHashList() { }
        public NWAssetBundleHashList(List<NWAssetBundleHashData> ihashValues)
        {
            hashValues = ihashValues;
        }
    }
}
