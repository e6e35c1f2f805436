/// <summary>
/// Kinds of collectible; an unset field holds None, which is zero.
/// </summary>
public enum CollectibleType
{
	None = 0,
	Health,
	Mana,
	XP,
	Loot,
}
