/*
 * Ranking kinds whose blank lines group time ranks apart from point ranks; values run 0 to 9 in
 * declaration order, so reordering changes them.
 */
namespace NinjaWarriorClassLib
{
    public enum RankType
    {
		TimesDailyTop,
		TimesGlobalTop,

		TimesDailyPersonal,
        TimesGlobalPersonal,
        TimesFriendsPersonal,
        TimesDojoPersonal,

        TimesGloablPersonalAll,
        
        PointsDojoGlobalTop,
        PointsDojoGlobalPersonal,
        PointsPlayerGlobalTop
    }
}
