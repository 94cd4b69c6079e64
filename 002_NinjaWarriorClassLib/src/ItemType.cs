/*
 * Item categories; None is 0, the value an unset field holds.
 */
namespace NinjaWarriorClassLib
{
	public enum ItemType
	{
		None = 0,
		Boost,
		Crafting,
		AvatarPart,
		Reward,
	}
}
