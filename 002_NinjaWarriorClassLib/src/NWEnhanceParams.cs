/*
 * Request naming a base item and a list of material item IDs; the material list starts empty.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWEnhanceParams : SentBase
    {
        public ObjectId baseID;
        public List<ObjectId> materialList = new List<ObjectId>();

        public NWEnhanceParams() { }
    }
}
