namespace NinjaWarriorClassLib
{
    public class NWRefShieldData : NWPurchasableItemBase
    {
        public int costCoin;
        public int costGem;
        public long duration;

        public NWRefShieldData() { }
    }
}
