namespace NinjaWarriorClassLib
{
    public class NWRefItemBase : NWPurchasableItemBase
    {
        public ItemType itemType;
        public int costCoin;
        public int costGem;
        public int rarity;

        public NWRefItemBase() { }
    }
}
