/*
 * Request carrying a receipt string; its constructor sets only the receipt and leaves
 * moneyPurchaseID and the account ID unset.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWReceiptData : SentBase
    {
        public string receipt;
        public ObjectId moneyPurchaseID;

        public NWReceiptData() { }
        public NWReceiptData(string ireceipt)
        {
            receipt = ireceipt;
        }
    }
}
