/*
 * Trinket slot indices with explicit values 0 to 3.
 */
using UnityEngine;

public enum TrinketSlot : int
{
	Amulet = 0,
	Ring = 1,
	RaceSpecific1 = 2,
	RaceSpecific2 = 3,
};
