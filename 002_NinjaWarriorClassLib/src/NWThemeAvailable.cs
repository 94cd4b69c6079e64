/*
 * Theme availability states, with NotLive as 0 and the default.
 */
namespace NinjaWarriorClassLib
{
    public enum NWThemeAvailable
    {
        NotLive = 0,
        DebugLive,
        Live,
    }
}
