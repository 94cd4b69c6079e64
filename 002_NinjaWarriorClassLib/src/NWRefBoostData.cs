/*
 * Reference boost holding a list of stat boost values and a single sell amount.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWRefBoostData : NWRefItemBase
    {
        public List<float> statBoostValue = new List<float>();
        public int sellAmount;

        public NWRefBoostData() { }
    }
}
