/*
 * Cast animation ids. None is -1, so Hands is 0.
 */
using UnityEngine;

public enum IntoAndLoopCastAnims : int
{
	None = -1,
	Hands,
	Directed,
	Side,
	Up,
	/// <summary>
	/// This member still takes value 4, which keeps Combo1 at 5.
	/// </summary>
	DO_NOT_USE,
	Combo1,
	Combo2,
	Combo3,
	Combo4,
	Combo5,
	SpecialDirected,
	SpecialAE,
	AttackLeft01,
	AttackRight01, 
	AttackRight02,
	ManualAttack,
	InstantAbility01,
	InstantAbility02,
	InstantAbility03,
	InstantAbility04,
	WeaponBuff,
}
