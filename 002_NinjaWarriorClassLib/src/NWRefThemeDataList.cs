/*
 * Reply holding the regular themes and, separately, the special competition themes; both lists
 * start empty.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWRefThemeDataList : ReplyBase
    {
        public List<NWRefThemeData> data = new List<NWRefThemeData>();
        public List<NWRefThemeData> specialCompThemes = new List<NWRefThemeData>();

        public NWRefThemeDataList() { }
    }
}
