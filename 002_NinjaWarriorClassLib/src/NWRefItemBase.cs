/*
 * Purchasable entry that adds an item type and a rarity.
 */
namespace NinjaWarriorClassLib
{
    public class NWRefItemBase : NWPurchasableItemBase
    {
        public ItemType itemType;
        public int rarity;

        public NWRefItemBase() { }
    }
}
