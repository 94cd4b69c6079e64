/*
 * Request carrying store purchase data, its signature and the money purchase ID; the constructor
 * takes the account ID last, whereas most requests here take it first.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWGoogleReceiptData : SentBase
    {
        public string purchaseData;
        public string signature;
        public ObjectId moneyPurchaseID;

        public NWGoogleReceiptData() { }
        public NWGoogleReceiptData(string ipurchaseData, string isignature, ObjectId imoneyPurchaseID, ObjectId iaccountID)
        {
            purchaseData = ipurchaseData;
            signature = isignature;
            moneyPurchaseID = imoneyPurchaseID;
            accountID = iaccountID;
        }
    }
}
