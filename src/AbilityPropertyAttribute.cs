/*
 * Marker attributes for fields, each empty and deriving from Unity's PropertyAttribute, so they
 * carry no data and only tag a field for editor code that looks for them, as [Ability] does on
 * Combo.m_AbilityID.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed  class AbilityAttribute : PropertyAttribute
{
}


[AttributeUsage(AttributeTargets.Field)]
public sealed  class OrderVFXAttribute : PropertyAttribute
{
}


[AttributeUsage(AttributeTargets.Field)]
public sealed  class ComboAttribute : PropertyAttribute
{
}


[AttributeUsage(AttributeTargets.Field)]
public sealed  class ModuleAttribute : PropertyAttribute
{
}


// Use as an attribute on ModuleEffects
[AttributeUsage(AttributeTargets.Field)]
public sealed class ModuleEffectAttribute : PropertyAttribute
{
}

// Use as an attribute on AbilityModules
[AttributeUsage(AttributeTargets.Field)]
public sealed class ModuleGroupAttribute : PropertyAttribute
{
}
