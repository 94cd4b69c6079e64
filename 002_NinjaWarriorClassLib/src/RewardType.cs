/*
 * Reward kinds numbered 0 to 3; Total, declared last, is 4, their count.
 */
namespace NinjaWarriorClassLib
{
	public enum RewardType
	{
		Coin = 0,
		Gold,
		NP,
		XP,
		Total
	}
}
