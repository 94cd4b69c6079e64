/*
 * Boost inventory entry that adds nothing to the shared inventory item fields.
 */
namespace NinjaWarriorClassLib
{
    public class NWBoostData : NWInvItemBase
    {
        public NWBoostData() { }
    }
}
