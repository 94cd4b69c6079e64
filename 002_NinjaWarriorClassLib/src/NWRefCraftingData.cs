/*
 * Reference crafting item that adds only a sell amount.
 */
namespace NinjaWarriorClassLib
{
    public class NWRefCraftingData : NWRefItemBase
    {
        public int sellAmount;

        public NWRefCraftingData() { }
    }
}
