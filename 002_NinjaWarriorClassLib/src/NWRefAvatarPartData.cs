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
        public List<int> endurance = new List<int>();
        public List<int> strength = new List<int>();
        public List<int> dexterity = new List<int>();
        public List<int> jump = new List<int>();
        public List<int> speed = new List<int>();
        public List<int> sellAmount = new List<int>();

        public NWRefAvatarPartData() { }
    }
}
