using System;
using UnityEngine;

/// <summary>
/// Marker attribute for fields that hold a player ID.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class PlayerAttribute : PropertyAttribute
{
}
