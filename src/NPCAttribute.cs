using System;
using UnityEngine;

/// <summary>
/// Marker attribute for fields that hold an NPC ID.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class NPCAttribute : PropertyAttribute
{
}
