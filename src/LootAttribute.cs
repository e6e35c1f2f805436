/*
 * Two field-only marker attributes, for loot fields and flight mini-game pickup fields, both
 * PropertyAttribute subclasses without data.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class LootAttribute : PropertyAttribute
{
    public LootAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class FlightMiniGamePickupAttribute : PropertyAttribute
{
    public FlightMiniGamePickupAttribute()
    {
    }
}
