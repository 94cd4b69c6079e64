/*
 * Reply carrying a coin cost and the updated avatar part.
 */
namespace NinjaWarriorClassLib
{
    public class NWEnhanceReply : ReplyBase
    {
        public int costCoins;
        public NWAvatarPartsData updatedItem;

        public NWEnhanceReply() { }
    }
}
