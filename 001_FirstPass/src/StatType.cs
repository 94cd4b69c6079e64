// The index into statBoostValue, as BoostType: 0 endurance, 1 strength, 2 dexterity, 3 jump, 4 speed.
public enum StatType
{
	HEALTH,
	ATTACK,
	DEFENSE,
	POTENTIAL,
	SPEED
}
