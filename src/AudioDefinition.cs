/*
 * Base type for all audio definitions, holding the shared ID, volume cap and mixer group. Each
 * subclass reports its concrete kind through the abstract type property, which the extension
 * helpers below test.
 */
using System;
using Newtonsoft.Json;

[Serializable]
[JsonConverter(typeof(AudioDefinitionJsonConverter))]
public abstract class AudioDefinition
{
    public enum Type
    {
        SFX,
        Music,
        Collection,
        Ambience
    }

    public int m_ID;
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public abstract Type type { get; }
    public float m_MaxVolume = 1.0f;
    public MixerGroupEntry m_AudioMixerGroup = new MixerGroupEntry();
}

public static class AudioDefinitionExt
{
    /// <summary>
    /// Each helper compares only the type property, so AmbienceAudioDefinition reports false from
    /// IsMusic even though it derives from the music class.
    /// </summary>
    public static bool IsMusic(this AudioDefinition item) { return item.type == AudioDefinition.Type.Music; }
    public static bool IsSFX(this AudioDefinition item) { return item.type == AudioDefinition.Type.SFX; }
    public static bool IsCollection(this AudioDefinition item) { return item.type == AudioDefinition.Type.Collection; }
    public static bool IsAmbience(this AudioDefinition item) { return item.type == AudioDefinition.Type.Ambience; }
}
