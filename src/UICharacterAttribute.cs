/*
 * A field-only marker attribute with no data, deriving from Unity's PropertyAttribute.
 */
using System;
using UnityEngine;


[AttributeUsage(AttributeTargets.Field)]
public sealed class UICharacterAttribute : PropertyAttribute
{
}
