/*
 * A two-float vector that banner items use for position and size.
 */
namespace NinjaWarriorClassLib.Banner
{
    public class BannerVec
    {
        public float x;
        public float y;

        public BannerVec() { }
    }
}
