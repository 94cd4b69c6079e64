/*
 * Reply carrying only a total count of gift items.
 */
namespace NinjaWarriorClassLib
{
    public class NWGiftItemCheck : ReplyBase
    {
        public int totalCount;

        public NWGiftItemCheck() { }
    }
}
