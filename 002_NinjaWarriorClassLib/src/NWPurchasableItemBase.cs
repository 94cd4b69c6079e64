/*
 * Base for purchasable entries, holding a name, an asset name, a coin cost and a gem cost.
 */
namespace NinjaWarriorClassLib
{
    public class NWPurchasableItemBase : ReplyBase
    {
        public string name;
        public string assetName;
        public int costCoin;
        public int costGem;

        public NWPurchasableItemBase() { }
    }
}
