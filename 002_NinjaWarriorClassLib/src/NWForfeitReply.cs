/*
 * Reply carrying a single integer, npLoss, for a forfeit.
 */
namespace NinjaWarriorClassLib
{
    public class NWForfeitReply : ReplyBase
    {
        public int npLoss;

        public NWForfeitReply() { }
    }
}
