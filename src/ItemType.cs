/*
 * Item categories, numbered from Generic at 0 to Currency at 8.
 */
using UnityEngine;

public enum ItemType : int
{
	Generic,
	Weapon,
	Shield,
	Armour,
	Trinket,
	Corestone,
	PetEgg,
    ItemBundle,
    Currency,
}
