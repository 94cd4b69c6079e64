/*
 * Boost kinds numbered from 0; Total, declared last, equals 7, the count of boosts.
 */
namespace NinjaWarriorClassLib
{
    public enum BoostType
    {
        Endurance = 0,
        Strength,
        Dexterity,
        Jump,
        Speed,
        Coins,
        NinjaPoints,
        Total
    }
}
