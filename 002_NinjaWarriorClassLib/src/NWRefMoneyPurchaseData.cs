/*
 * Purchasable entry with a money amount gained and an isCoinPurchase flag.
 */
namespace NinjaWarriorClassLib
{
    public class NWRefMoneyPurchaseData : NWPurchasableItemBase
    {
        public int gainMoney;
        public bool isCoinPurchase;

        public NWRefMoneyPurchaseData() { }
    }
}
