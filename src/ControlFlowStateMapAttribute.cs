using System;
using UnityEngine;

/// <summary>
/// Use attribute on a ControlFlowStateMap field or IStateMap field to place it in a track mode.
/// 
/// Example: [ControlFlowStateMap] public ControlFlowStateMap[] myMaps;
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public sealed class ControlFlowStateMapAttribute : PropertyAttribute { }
