/*
 * A subset of LootPickupDefinition whose members reuse its values. Casting a member here to
 * LootPickupDefinition therefore lands on the matching pickup.
 */
using UnityEngine;

//------------------------------------------
public enum SelectableLootPickupDefinition
{
	/// <summary>
	/// Chest takes ChestR1's value 0, so ChestR2 to ChestR6 have no member here.
	/// </summary>
	Chest = LootPickupDefinition.ChestR1,

    Gold = LootPickupDefinition.Gold,
	Resources = LootPickupDefinition.Resources,
	Fragments = LootPickupDefinition.Fragments,
	ChargeStones = LootPickupDefinition.ChargeStones,
	SpiritStones = LootPickupDefinition.SpiritStones,
	BattleStones = LootPickupDefinition.BattleStones,
	WarStones = LootPickupDefinition.WarStones,

	Partyhats = LootPickupDefinition.Partyhats,
	Flower = LootPickupDefinition.Flower,
	Present = LootPickupDefinition.Present,
	Scroll = LootPickupDefinition.Scroll,
	Key = LootPickupDefinition.Key,
    GenericQuestPickup = LootPickupDefinition.GenericQuestPickup,
};
