/*
 * Purchase kinds numbered 0 to 7, with Coins as the default.
 */
namespace NinjaWarriorClassLib
{
	public enum PurchaseType
	{
		Coins = 0,
		Cash,
		Reward,
		GachaFree,
		GachaPremium,
		GachaEvent,
		GachaDaily,
        GachaTutorial
	}
}
