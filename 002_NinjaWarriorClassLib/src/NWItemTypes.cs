/*
 * Item kinds visible only inside this assembly, numbered 0 to 4 with AvatarShirt first.
 */
namespace NinjaWarriorClassLib
{
    internal enum NWItemTypes
    {
        AvatarShirt = 0,
        AvatarHat,
        AvatarShoe,
        Consumbable,
        Challenge
    }
}
