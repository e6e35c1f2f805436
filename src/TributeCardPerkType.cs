//--------------------------------------------------------------------------------------------------
public enum TributeCardPerkType : int
{
	/// <summary>
	/// None is 0, so the real perks run from 1 to 9.
	/// </summary>
	None = 0,
	XP,
	GatheringAstral,
	GatheringDread,
	GatheringMountain,
	GatheringNature,
	GatheringStorm,
	GatheringTech,
	Currency,
	DungeonTokens,

	/// <summary>
	/// NUM_PERKS equals 10, which counts None as well.
	/// </summary>
	NUM_PERKS
}
