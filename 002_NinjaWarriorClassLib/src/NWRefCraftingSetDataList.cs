/*
 * List reply type that declares no fields beyond its base.
 */
namespace NinjaWarriorClassLib
{
    public class NWRefCraftingSetDataList : ReplyBase
    {
        public NWRefCraftingSetDataList() { }
    }
}
