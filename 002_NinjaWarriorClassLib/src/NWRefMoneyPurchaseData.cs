namespace NinjaWarriorClassLib
{
    public class NWRefMoneyPurchaseData : NWPurchasableItemBase
    {
        public int costCoin;
        public int costGem;
        public int gainMoney;
        public bool isCoinPurchase;

        public NWRefMoneyPurchaseData() { }
    }
}
