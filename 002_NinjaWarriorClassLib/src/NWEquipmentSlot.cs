/*
 * Equipment slots, starting at -1 for no slot.
 */
namespace NinjaWarriorClassLib
{
    public enum NWEquipmentSlot
    {
		SlotNone = -1,
        SlotAccessory,
        SlotHat,
        SlotHair,
        SlotHead,
        SlotTorso,
        SlotLegs,
        SlotShoes,
        /// <summary>
        /// Total is 7, the count of SlotAccessory through SlotShoes; every member declared after it
        /// has a value above it.
        /// </summary>
        Total,
        SlotSet,
        SlotEyes,
        SlotMouth,
        SlotBeard,
        SlotJacket,
        SlotChest,
        SlotShoulderPad
    }
}
