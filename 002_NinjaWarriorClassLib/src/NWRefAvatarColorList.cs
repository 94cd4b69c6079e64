/*
 * Reply holding reference colours in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWRefAvatarColorList : ReplyBase
    {
        public List<NWRefAvatarColor> colorRefs = new List<NWRefAvatarColor>();

        public NWRefAvatarColorList() { }
    }
}
