/*
 * None is -1, so Hands is 0 and Combo5 ends at 9.
 */
using UnityEngine;

public enum OutOfCastAnims : int
{
	None = -1,
	Hands,
	Directed,
	Side,
	Up,
	HandsToDirected,
	Combo1,
	Combo2,
	Combo3,
	Combo4,
	Combo5
}
