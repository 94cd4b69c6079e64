/*
 * Plain data for one banner element: its name, kind, text, link, and position and size as vectors.
 */
namespace NinjaWarriorClassLib.Banner
{
    public class BannerItem
    {
        public string name;
        public string Type;
        public string text;
        public string url;
        public BannerVec pos;
        public BannerVec dims;

        public BannerItem() { }
    }
}
