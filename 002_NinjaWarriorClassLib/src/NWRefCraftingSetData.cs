/*
 * Reply type with no fields of its own beyond its base.
 */
namespace NinjaWarriorClassLib
{
    public class NWRefCraftingSetData : ReplyBase
    {
        public NWRefCraftingSetData() { }
    }
}
