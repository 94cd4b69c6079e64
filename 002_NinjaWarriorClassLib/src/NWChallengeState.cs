/*
 * Challenge states visible only inside this assembly, numbered 0 to 4 with InDev as the default.
 */
namespace NinjaWarriorClassLib
{
    internal enum NWChallengeState
    {
        InDev = 0,
        Locked,
        Preview,
        Open,
        OpenTimed
    }
}
