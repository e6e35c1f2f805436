/*
 * Jetpack states, with Unequipped fixed at 0 and the rest numbered 1 to 5.
 */
using UnityEngine;

//--------------------------------------------------------------------------------------------------
public enum JetpackStatus
{
	Unequipped = 0,
	Unequipping,
	Equipped_Inactive,
	Equipped_Active,
	Equipped_Deactivating,
	Equipped_Activating
}
