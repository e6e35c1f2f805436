/*
 * Drop entry kinds with explicit values 1 to 4; 0 is left undefined.
 */
using UnityEngine;

public enum LootDropItemType : int
{
	Item = 1,
	List = 2,
	Null = 3,
	ZoneCurrency = 4
}
