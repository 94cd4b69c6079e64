/*
 * Request carrying a store receipt string and the money purchase ID it belongs to; the constructor
 * leaves the store user ID unset, so callers must assign it separately.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWAmazonReceiptData : SentBase
    {
        public string receipt;
        public ObjectId moneyPurchaseID;
        public string amazonUserId;

        public NWAmazonReceiptData() { }
        public NWAmazonReceiptData(string ireceipt, ObjectId imoneyPurchaseID, ObjectId iaccountID)
        {
            receipt = ireceipt;
            moneyPurchaseID = imoneyPurchaseID;
            accountID = iaccountID;
        }
    }
}
