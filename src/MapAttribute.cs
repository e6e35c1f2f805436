/*
 * Field-only marker attribute deriving from Unity's PropertyAttribute, carrying no data.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class MapAttribute : PropertyAttribute
{
    public MapAttribute()
    {
    }
}
