/*
 * Weekly reward kinds numbered 0 to 4, with NONE declared last at 5.
 */
namespace NinjaWarriorClassLib
{
	public enum WeeklyRewardType
	{
		AvatarPart = 0,
		Boost,
        CraftingPart,
        Coin,
        Gem,
		NONE
	}
}
