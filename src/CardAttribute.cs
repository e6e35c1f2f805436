/*
 * Data-free marker attribute for fields, usable by inspector property drawers.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class CardAttribute : PropertyAttribute
{

}
