/*
 * Event repeat intervals visible only inside this assembly, with Never as 0 and the default.
 */
namespace NinjaWarriorClassLib
{
    internal enum NWEventRepeat
    {
        Never = 0,
        Weekly,
        Monthly,
        Yearly
    }
}
