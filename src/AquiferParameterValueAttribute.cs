using System;
using UnityEngine;

/// <summary>
/// A property attribute used internally by the AquiferParameter feature.
/// </summary>
/// <remarks>
/// An instance of this class stores an AquiferParameterId (AquiferParameterId.name should be a feed parameter name), and matches any property annotated with it.
/// </remarks>
[AttributeUsage(AttributeTargets.Field)]
public class AquiferParameterValueAttribute : PropertyAttribute
{
    /// <summary>
    /// Gets the name of the parameter associated with this attribute.
    /// </summary>
    public readonly string parameterOrFieldName;

    /// <summary>
    /// Constructs an attribute using a given parameter name.
    /// </summary>
    public AquiferParameterValueAttribute(string parameterOrFieldName)
    {
        // The value is kept exactly as given and is not checked against
        // globallyDeclaredParameters.
        this.parameterOrFieldName = parameterOrFieldName;
    }
}
