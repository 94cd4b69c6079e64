/*
 * Wall message filters numbered 0 to 3, with Personal as the default.
 */
namespace NinjaWarriorClassLib.Sent
{
	public enum WallFilter
	{
		Personal = 0,
		Friend,
		Dojo,
		Local,
	};
}
