/*
 * Inventory entry for an avatar part that adds an equip state, an XP count and a lock-until date
 * to the shared inventory item fields.
 */
using System;

namespace NinjaWarriorClassLib
{
    public class NWAvatarPartsData : NWInvItemBase
    {
        public enum EquipState
        {
            AVAILABLE,
            EVOLVE,
        }

        public EquipState equipState;
        public int xp;
        public DateTime lockTillDate;

        public NWAvatarPartsData() { }
    }
}
