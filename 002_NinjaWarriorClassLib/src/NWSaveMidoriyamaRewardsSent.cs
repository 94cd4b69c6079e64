/*
 * Request naming a level, plus the item names and the item and coin position IDs found on it.
 */
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWSaveMidoriyamaRewardsSent : SentBase
    {
        public List<string> itemNamesFound = new List<string>();
        public List<int> itemPosIDsFound = new List<int>();
        public List<int> coinPosIDsFound = new List<int>();
        public ObjectId levelID;

        public NWSaveMidoriyamaRewardsSent() { }
        /// <summary>
        /// Stores the caller's lists themselves rather than copies, so later changes to them show
        /// here, and a null argument replaces the empty default with null; sentAt stays unset.
        /// </summary>
        public NWSaveMidoriyamaRewardsSent(ObjectId iaccountID, List<string> iitemNamesFound, List<int> iitemPosIDsFound,
            List<int> icoinPosIDsFound, ObjectId ilevelID)
        {
            accountID = iaccountID;
            itemNamesFound = iitemNamesFound;
            itemPosIDsFound = iitemPosIDsFound;
            coinPosIDsFound = icoinPosIDsFound;
            levelID = ilevelID;
        }
    }
}
