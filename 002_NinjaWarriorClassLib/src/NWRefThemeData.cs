/*
 * A theme with a name, a position and an icon, and its levels in a list that starts empty.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWRefThemeData
    {
        public string name;
        public int position;
        public string themeIcon;
        public List<NWRefLevelData> levels = new List<NWRefLevelData>();

        public NWRefThemeData() { }
    }
}
