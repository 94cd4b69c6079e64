/*
 * RGBA colour stored as four integers; nothing here enforces a range on them.
 */
namespace NinjaWarriorClassLib
{
    public class NWColor
    {
        public int r;
        public int g;
        public int b;
        public int a;

        public NWColor() { }
    }
}
