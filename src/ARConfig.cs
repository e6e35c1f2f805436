using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

/// <summary>
/// Marks that a field containing a non-interactable configuration, either for AR minigame or platform items.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ARAttribute : PropertyAttribute { }

/// <summary>
/// Represents 3D objects that can be configured in the game editor.
/// </summary>
[Serializable]
[Newtonsoft.Json.JsonConverter(typeof(ARJsonConverter))]
public class ARConfig
{
    public bool disabled;
    public List<ARConfigModel> models;
    public ARConfigInteractionHandler interactionHandler;

    [SFX]
    public int loopingSound;

    /// <summary>
    /// Default lighting is white at intensity 1, so an object with no lighting settings is shown
    /// unchanged.
    /// </summary>
    public Color32 lightingColour = Color.white;
    public float lightingIntensity = 1;
    public string fusionTagCategory;
}
