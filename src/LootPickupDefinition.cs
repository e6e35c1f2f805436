/*
 * Pickup kinds numbered from ChestR1 at 0. NUM_PICKUPS, at 19, counts the entries before it.
 */
using UnityEngine;

//------------------------------------------
public enum LootPickupDefinition
{
	ChestR1,
	ChestR2,
	ChestR3,
	ChestR4,
	ChestR5,
	ChestR6,
	
	Gold,
	Resources,
	Fragments,
	ChargeStones,
	SpiritStones,
	BattleStones,
	WarStones,

	Partyhats,
	Flower,
	Present,
	Scroll,
	Key,
	GenericQuestPickup,

	NUM_PICKUPS,
};
