/*
 * Reply carrying a single count of special competition participants.
 */
namespace NinjaWarriorClassLib
{
    public class NWSpecialCompData : ReplyBase
    {
        public int specialCompParticipants;

        public NWSpecialCompData() { }
    }
}
