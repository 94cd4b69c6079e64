/*
 * Currency kinds; None is 0, so an unset CurrencyType field reads as None.
 */
namespace NinjaWarriorClassLib
{
    public enum CurrencyType
    {
        None = 0,
        Gold,
        Coins
    }
}
