/*
 * A loot drop holding its loot type, a money value and an item.
 */
namespace NinjaWarriorClassLib
{
    public class NWLootContainer
    {
        public LootType type;
        public int moneyValue;
        public NWRefItemBase item;

        public NWLootContainer() { }
    }
}
