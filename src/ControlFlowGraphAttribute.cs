using System;
using UnityEngine;

/// <summary>
/// Use attribute on a ControlFlowGraph to expose it to the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public sealed class ControlFlowGraphAttribute : PropertyAttribute { }
