/*
 * Reply adding a stored course time, a ranking, reward amounts and lists of reward IDs, items and
 * loot containers to ReplyBase's fields; each list starts empty, not null.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWRewardDataList : ReplyBase
    {
        public long oldBestCourseTime;
        public int courseRanking;
        public List<int> rewards = new List<int>();
        public int mpNPStatDiffReward;
        public int mpNPTimeDiffReward;
        public List<ObjectId> levelUpRewardIDs = new List<ObjectId>();
        public List<NWRewardItemData> items = new List<NWRewardItemData>();
        public List<NWLootContainer> currencyRewards = new List<NWLootContainer>();

        public NWRewardDataList() { }
    }
}
