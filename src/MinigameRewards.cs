/*
 * Gold is 0 and Fragments is 1, so NUM_ENTRIES equals 2, the count.
 */
using UnityEngine;

//------------------------------------------------------------------------
public enum MinigameRewards
{
	Gold,
	Fragments,

	NUM_ENTRIES
}
