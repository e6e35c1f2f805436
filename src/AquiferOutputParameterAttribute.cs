using System;
using UnityEngine;

/// <summary>
/// A property attribute for AquiferParameterId fields that name a parameter an Aquifer sets on its child.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class AquiferOutputParameterAttribute : PropertyAttribute
{
}
