using System;
using UnityEngine;

/// <summary>
/// Marks an int field as holding a GameAsset id.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class GameAssetAttribute : PropertyAttribute
{

}
