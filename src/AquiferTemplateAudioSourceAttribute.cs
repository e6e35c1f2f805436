using System;
using Framework;
using UnityEngine;

/// <summary>
/// A property attribute useful for properties that are AudioSources, causing the Unity Inspector to display a template creation button for them.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class AquiferTemplateAudioSourceAttribute : PropertyAttribute
{
}
