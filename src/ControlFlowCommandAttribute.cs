/*
 * Tags a command class with an id (used by ControlFlowCommand.type), a display name and a sort
 * priority. ControlFlowCommand reads only the first instance.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class ControlFlowCommandAttribute : PropertyAttribute
{
	public const int defaultPriority = 1000;

	public string id, name;
	public int priority;

	public ControlFlowCommandAttribute(string id, string name, int priority = defaultPriority)
	{
		this.id = id;
		this.name = name;
		this.priority = priority;
	}
}
