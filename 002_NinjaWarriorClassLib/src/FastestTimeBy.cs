/*
 * Who set the fastest time; None has value 0 and is the default.
 */
namespace NinjaWarriorClassLib
{
    public enum FastestTimeBy
    {
        None,
        Owner,
        Opponent
    }
}
