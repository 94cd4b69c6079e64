/*
 * Request that picks the gacha type as a purchase type; the constructor also sets the account ID
 * on the base.
 */
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWGetGachaRewardSent : SentBase
    {
        public PurchaseType gachaType;

        public NWGetGachaRewardSent() { }
        public NWGetGachaRewardSent(ObjectId iaccountID, PurchaseType igachaType)
        {
            accountID = iaccountID;
            gachaType = igachaType;
        }
    }
}
