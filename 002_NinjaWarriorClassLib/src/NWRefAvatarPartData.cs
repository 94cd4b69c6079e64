/*
 * Reference definition of an avatar part: a female asset name, an equipment slot, a set name and
 * bonus, shop and hair or head hiding flags, an evolve ID, five float stat lists and integer sell
 * amounts. All the lists start empty, and nothing here ties their lengths together.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWRefAvatarPartData : NWRefItemBase
    {
        public string assetNameFemale;
        public NWEquipmentSlot slot;
        public string setName;
        public int setBonus;
        public bool inShop;
        public bool hideHair;
        public bool hideHead;
        public ObjectId evolveID;
        public List<float> endurance = new List<float>();
        public List<float> strength = new List<float>();
        public List<float> dexterity = new List<float>();
        public List<float> jump = new List<float>();
        public List<float> speed = new List<float>();
        public List<int> sellAmount = new List<int>();

        public NWRefAvatarPartData() { }
    }
}
