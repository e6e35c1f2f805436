/*
 * Holds data for an item that attaches to a character: element, bone, stance, intended side, an
 * optional special ability with charge and stat, and UI floor, effect, colour and lighting
 * settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

public class AttachableItem : Item
{
    public Element m_Element;
    /// <summary>
    /// Enum fields with StringEnumConverter are written to JSON by name; m_Element has no converter
    /// and uses the default numeric form.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public AttachmentBone m_AttachmentBone;
    [JsonConverter(typeof(StringEnumConverter))]
    public AnimationStance m_AnimationStance;
    [JsonConverter(typeof(StringEnumConverter))]
    public IntendedSide m_IntendedSide;
        
    [GameAsset]
    public int m_UIFloorObject = 0;
    [GameAsset]
    public int m_UIVFX = 0;

    [Ability]
    public int m_SpecialAbility = 0;
    public float m_SpecialCharge = 0;

    [JsonConverter(typeof(StringEnumConverter))]
    public StatsComponent.Stat m_Stat = StatsComponent.Stat.None;


    /// UIVfx for items

    public Color m_UITextColour = Color.black;
    public Color m_UISkyboxColour = Color.black;
    public Color m_UILightColour = Color.black;
    public float m_UILightIntensity = 1;
    public Vector3 m_UILightRotation = Vector3.zero;

    public AttachableItem()
    {        
    }
}
