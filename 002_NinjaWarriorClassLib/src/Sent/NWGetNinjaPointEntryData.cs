/*
 * Request with a display count and a NinjaLeaderBoardRequest kind; GetDojoRanking is the zero
 * value, so an unset request carries it.
 */
namespace NinjaWarriorClassLib.Sent
{
    public class NWGetNinjaPointEntryData : SentBase
    {
        public enum NinjaLeaderBoardRequest
        {
            GetDojoRanking,
            GetNearbyDojoRanking,
            GetPlayerRanking,
            GetNearbyPlayerRanking,
        }

        public int displayCount;
        public NinjaLeaderBoardRequest requestType;

        public NWGetNinjaPointEntryData() { }
    }
}
