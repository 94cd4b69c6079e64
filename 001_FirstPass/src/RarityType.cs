// Lowest item rarity of each medal tier (0-1 bronze, 2-3 silver, 4-5 gold).
public enum RarityType
{
	Common = 0,
	Epic = 2,
	Legendary = 4
}
