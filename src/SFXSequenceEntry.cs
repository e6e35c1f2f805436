/*
 * Holds the data for one step of a sound-effect sequence, and a JSON converter that turns an audio
 * definition object into its concrete subclass. The entry stores its options as bit flags read
 * through one accessor per flag, with pitch, volume, timing and filter values beside them. The
 * converter reads the type field first, then deserializes the same JSON as the matching subclass
 * with settings that keep it from calling itself again.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[Serializable]
public class SFXSequenceEntry
{
    /// <summary>
    /// Bits come in groups: 0 to 2 randomisation, 8 to 13 playback, 20 to 24 filters and reverb.
    /// Example: RndPitch | Loop is 1 + 256 = 257, for which RandomisePitch and IsLooping both
    /// return true.
    /// </summary>
    public enum Flags
    {
        RndPitch = 1 << 0,
        RndVol = 1 << 1,
        RndClip = 1 << 2,
        Loop = 1 << 8,
        Wait = 1 << 9,
        ChainSingle = 1 << 10,
        ChainAll = 1 << 11,
        FadeIn = 1 << 12,
        FadeOut = 1 << 13,

        ApplyLowPass = 1 << 20,
        ApplyHighPass = 1 << 21,
        BypassLowPass = 1 << 22,
        BypassHighPass = 1 << 23,
        BypassReverb = 1 << 24,
    }

    public ClipEntry    m_Clip = new ClipEntry();
    public int          m_ClipCollection;
    public Flags        m_Flags;
    /// <summary>
    /// Minimum and maximum both start at 1, so each range is a single value until the data widens
    /// it.
    /// </summary>
    public float        m_MinPitch = 1;
    public float        m_MaxPitch = 1;
    public float        m_MinVolume = 1;
    public float        m_MaxVolume = 1;
    public float        m_LoopOrWaitTime = 0.25f;
    public float        m_FadeInTime;
    public float        m_FadeOutTime;
    public float        m_ClipStartTime;
    public float        m_LowPassFrequency = 5000;
    public float        m_HighPassFrequency = 5000;

    public bool RandomisePitch()        { return (m_Flags & Flags.RndPitch) != 0; }
    public bool RandomiseVolume()       { return (m_Flags & Flags.RndVol) != 0; }
    public bool RandomClip()            { return (m_Flags & Flags.RndClip) != 0; }
    public bool IsLooping()             { return (m_Flags & Flags.Loop) != 0; }
    public bool Wait()                  { return (m_Flags & Flags.Wait) != 0; }
    public bool ChainSingle()           { return (m_Flags & Flags.ChainSingle) != 0; }
    public bool ChainAll()              { return (m_Flags & Flags.ChainAll) != 0; }
    public bool ApplyLowPass()          { return (m_Flags & Flags.ApplyLowPass) != 0; }
    public bool ApplyHighPass()         { return (m_Flags & Flags.ApplyHighPass) != 0; }
    public bool BypassLowPass()         { return (m_Flags & Flags.BypassLowPass) != 0; }
    public bool BypassHighPass()        { return (m_Flags & Flags.BypassHighPass) != 0; }
    public bool BypassReverb()          { return (m_Flags & Flags.BypassReverb) != 0; }
}

[Serializable]
public class ClipEntry
{
    public string   name;
}

[Serializable]
public class MixerGroupEntry
{
    public string   name;
}

#region JSON loading

public class AudioDefinitionJsonConverter : JsonConverter
{
    private class Resolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        /// <summary>
        /// Concrete AudioDefinition types report no converter, so the nested DeserializeObject
        /// calls build the subclass directly instead of coming back to ReadJson.
        /// </summary>
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(AudioDefinition).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                return null; // pretend AudioDefinition has no converter

            return base.ResolveContractConverter(objectType);
        }
    }

    /// <summary>
    /// Replace makes JSON values overwrite objects and collections that constructors created,
    /// instead of being merged into them.
    /// </summary>
    private static JsonSerializerSettings settings = new JsonSerializerSettings
    {
        ContractResolver = new Resolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    };

    public AudioDefinitionJsonConverter()
    {

    }

    /// <summary>
    /// Matches only the exact base type, not its subclasses.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(AudioDefinition);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JObject jObject = JObject.Load(reader);

        // The type field picks the subclass; the whole object is turned back into text and read
        // again as that subclass. A type value not listed here throws.
        var type = jObject["type"].ToObject<AudioDefinition.Type>();
        switch (type)
        {
            case AudioDefinition.Type.SFX:          return JsonConvert.DeserializeObject<SFXAudioDefinition>(jObject.ToString(), settings);
            case AudioDefinition.Type.Music:        return JsonConvert.DeserializeObject<MusicAudioDefinition>(jObject.ToString(), settings);
            case AudioDefinition.Type.Collection:   return JsonConvert.DeserializeObject<ClipCollection>(jObject.ToString(), settings);
            case AudioDefinition.Type.Ambience:     return JsonConvert.DeserializeObject<AmbienceAudioDefinition>(jObject.ToString(), settings);
        }

        throw new System.Exception();
    }

    /// <summary>
    /// With CanWrite false, writing uses the serializer's default handling.
    /// </summary>
    public override bool CanWrite { get { return false; } }
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}

#endregion
