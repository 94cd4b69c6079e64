/*
 * Crafting inventory entry with no fields beyond the shared inventory item base.
 */
namespace NinjaWarriorClassLib
{
    public class NWCraftingItemData : NWInvItemBase
    {
        public NWCraftingItemData() { }
    }
}
