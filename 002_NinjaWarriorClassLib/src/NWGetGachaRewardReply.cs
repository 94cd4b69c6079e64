/*
 * Reply carrying coin and gem cost values and the loot reward.
 */
namespace NinjaWarriorClassLib
{
    public class NWGetGachaRewardReply : ReplyBase
    {
        public int costCoin;
        public int costGem;
        public NWLootContainerReward reward;

        public NWGetGachaRewardReply() { }
    }
}
