/*
 * Request to acquire currency, giving a purchase type and a quantity; the constructor also fills
 * the account ID field inherited from the base.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWAcquireCurrencyData : SentBase
    {
        public PurchaseType purchaseType;
        public int quantity;

        public NWAcquireCurrencyData() { }
        public NWAcquireCurrencyData(ObjectId iaccountID, PurchaseType ipurchaseType, int iquantity)
        {
            accountID = iaccountID;
            purchaseType = ipurchaseType;
            quantity = iquantity;
        }
    }
}
