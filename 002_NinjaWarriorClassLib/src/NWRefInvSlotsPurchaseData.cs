namespace NinjaWarriorClassLib
{
    public class NWRefInvSlotsPurchaseData : NWPurchasableItemBase
    {
        public int costCoin;
        public int costGem;
        public int gainSlots;

        public NWRefInvSlotsPurchaseData() { }
    }
}
