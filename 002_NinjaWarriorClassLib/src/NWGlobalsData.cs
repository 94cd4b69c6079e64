/*
 * Reply holding global values: gacha coin and gem costs, a long lock-out time, ninja point
 * difference and reward lists, rematch and per-minute gem costs, and a system message ID.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWGlobalsData : ReplyBase
    {
        public int gachaDailyCoinCost;
        public int gachaPremiumGemCost;
        public long midoriyamaLockOutTime;
        public List<int> mpNPStatDiff;
        public List<double> mpNPStatDiffReward;
        public int randomOpponentRematchGemCost;
        public int costGemsPerMinute;
        public ObjectId systemMsgID;

        public NWGlobalsData() { }
    }
}
