/*
 * Purchasable shield entry that adds a duration stored as a long.
 */
namespace NinjaWarriorClassLib
{
    public class NWRefShieldData : NWPurchasableItemBase
    {
        public long duration;

        public NWRefShieldData() { }
    }
}
