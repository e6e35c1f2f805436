/*
 * Pairs a stage name with a flag for whether that stage is complete.
 */
using UnityEngine;

public struct QuestStageInfo
{
	public string name;
	public bool complete;
}
