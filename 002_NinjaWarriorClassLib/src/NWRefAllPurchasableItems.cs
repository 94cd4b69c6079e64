/*
 * Reply listing purchasable money, shield and inventory-slot items; each list starts empty rather
 * than null.
 */
using System.Collections.Generic;

namespace NinjaWarriorClassLib
{
	public class NWRefAllPurchasableItems : ReplyBase
	{
		public List<NWRefMoneyPurchaseData> money = new List<NWRefMoneyPurchaseData>();
		public List<NWRefShieldData> shields = new List<NWRefShieldData>();
		public List<NWRefInvSlotsPurchaseData> invSlots = new List<NWRefInvSlotsPurchaseData>();

		public NWRefAllPurchasableItems() : base() { }
	}
}
