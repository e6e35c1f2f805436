/*
 * Holds an id, a display name and a priority defaulting to 1000, in the same shape as the command
 * attribute, for tagging condition classes.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class ControlFlowConditionAttribute : PropertyAttribute
{
	public const int defaultPriority = 1000;
	
	public string id, name;
	public int priority;

	public ControlFlowConditionAttribute(string id, string name, int priority = defaultPriority)
	{
		this.id = id;
		this.name = name;
		this.priority = priority;
	}
}
