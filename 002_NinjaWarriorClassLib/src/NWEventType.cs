/*
 * Event kinds visible only inside this assembly, with Internal as 0.
 */
namespace NinjaWarriorClassLib
{
	internal enum NWEventType
	{
        Internal = 0,
        Sales,
        Challenge
	}
}
