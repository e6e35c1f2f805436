using System;
using UnityEngine;

/// <summary>
/// The label and tooltip the Inspector shows for a field or enum value.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class InspectorNameAttribute : PropertyAttribute
{
    public string label;
    public string tooltip;

    public InspectorNameAttribute(string label, string tooltip = null)
    {
        this.label = label;
        this.tooltip = tooltip;
    }
}
