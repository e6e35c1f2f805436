/*
 * Field-only property attribute with no data of its own.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class CharacterAttribute : PropertyAttribute
{

}
