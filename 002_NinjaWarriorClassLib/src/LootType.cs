/*
 * Loot kinds numbered 0 to 2, with Item as the default.
 */
namespace NinjaWarriorClassLib
{
    public enum LootType
    {
        Item = 0,
        Coin,
        Gem
    }
}
