/*
 * Purchasable entry that adds the number of inventory slots gained.
 */
namespace NinjaWarriorClassLib
{
    public class NWRefInvSlotsPurchaseData : NWPurchasableItemBase
    {
        public int gainSlots;

        public NWRefInvSlotsPurchaseData() { }
    }
}
