/*
 * Special competition settings: a gem buy-in, lists of brackets and reward percents, and a
 * separate booby bracket list with its own single reward percent; all the lists start empty.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
    public class NWRefSpecialCompData : ReplyBase
    {
        public int specialCompGemBuyIn;
        public List<int> specialCompBrackets = new List<int>();
        public List<int> specialCompRewardPercent = new List<int>();
        public List<int> specialCompBracketsBooby = new List<int>();
        public int specialCompRewardPercentBooby;

        public NWRefSpecialCompData() { }
    }
}
