/*
 * Reply holding the banner items; the list stays null until it is assigned.
 */
using System.Collections.Generic;
using NinjaWarriorClassLib.Banner;

namespace NinjaWarriorClassLib
{
    public class NWBannerData : ReplyBase
    {
        public List<BannerItem> items;

        public NWBannerData() { }
    }
}
