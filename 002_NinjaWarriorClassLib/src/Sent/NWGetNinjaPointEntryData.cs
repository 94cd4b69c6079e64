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
            TopDojo = GetDojoRanking,
            NearbyDojo = GetNearbyDojoRanking,
            TopPlayer = GetPlayerRanking,
            Nearby = GetNearbyPlayerRanking,
        }

        public int displayCount;
        public NinjaLeaderBoardRequest requestType;

        public NWGetNinjaPointEntryData() { }
    }
}
