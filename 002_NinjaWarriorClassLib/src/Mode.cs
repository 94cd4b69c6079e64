/*
 * Play modes numbered 0 to 5 in declaration order, with SinglePlayer as the default.
 */
namespace NinjaWarriorClassLib
{
    public enum Mode
    {
        SinglePlayer = 0,
        Multiplayer,
        SinglePractice,
		SpecialCompetition,
		Battle,
		Friends
    }
}
