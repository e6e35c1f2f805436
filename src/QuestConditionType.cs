/*
 * Quest condition kinds, numbered 0 to 3 in declaration order.
 */
using UnityEngine;

//------------------------------------------
public enum QuestConditionType
{
	NotActiveNotCompleted,
	Active,
	Completed,
	NotCompleted
};
