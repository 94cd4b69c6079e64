/*
 * Holds ignore entries in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWIgnoreOpponentDataList
    {
        public List<NWIgnoreOpponentData> ignoreOpponentDataList = new List<NWIgnoreOpponentData>();

        public NWIgnoreOpponentDataList() { }
    }
}
