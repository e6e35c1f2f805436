using System;
using UnityEngine;

/// <summary>
/// Use attribute on a string field to enable both a dropdown and value replacement on that field.
/// 
/// Example: [ControlFlowParameter] public StringOrParameter commandArgument;
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public sealed class ControlFlowParameterAttribute : PropertyAttribute { }
