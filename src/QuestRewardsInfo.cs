/*
 * Reward amounts for xp, gold and currency, plus an items array that is null in a default struct.
 */
using UnityEngine;

public struct QuestRewardsInfo
{
	public int xp;
	public int gold;
	public int currency;
	public int[] items;
}
