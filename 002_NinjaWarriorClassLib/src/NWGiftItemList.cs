/*
 * Reply with a total count and two inventory groupings, one for new avatar parts and one for new
 * boost items.
 */
namespace NinjaWarriorClassLib
{
    public class NWGiftItemList : ReplyBase
    {
        public int totalCount;
        public NWInvAllItems newAvatarParts;
        public NWInvAllItems newBoostItems;

        public NWGiftItemList() { }
    }
}
