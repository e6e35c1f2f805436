/*
 * Defines toy audio actions that each play something through PlayerState, and a database that
 * loads them from JSON by id. The abstract ToyAudio carries a converter attribute, so reading any
 * ToyAudio value goes through ToyAudioJsonConverter, which reads the object's "type" string and
 * deserializes the matching sealed subclass. Each subclass's type property returns the same string
 * the converter checks, and its Trigger hands its single field to one PlayerState method. Writing
 * is not supported.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable 0219

[AttributeUsage(AttributeTargets.Field)]
public sealed class ToyAudioAttribute : PropertyAttribute { }

#region ToyAudioDefinitions

[JsonConverter(typeof(ToyAudioJsonConverter))]
[Serializable]
public abstract class ToyAudio
{
    /// <summary>
    /// Getter-only; each subclass's value must equal the string ReadJson dispatches on.
    /// </summary>
    public abstract string type { get; }
    public abstract void Trigger(PlayerState playerState);
}

public sealed class ToyAudioCategory : ToyAudio
{
    public override string type { get { return "category"; } }
    public string category;
	
    public override void Trigger(PlayerState playerState)
    {
        // Plays by category name; ToyAudioClips plays by numeric clip id instead.
        playerState.PlayFigureAudio(category);
    }
}

public sealed class ToyAudioClips : ToyAudio
{
    public override string type { get { return "clips"; } }
    public int clip;
    
    public override void Trigger(PlayerState playerState)
    {
        playerState.PlayFigureAudio(clip);
    }
}

public sealed class ToyAudioSFX : ToyAudio
{
    public override string type { get { return "sfx"; } }
    public string category;
    
    public override void Trigger(PlayerState playerState)
    {
        // Uses the figure sfx call rather than PlayFigureAudio.
        playerState.PlayFigureSfx(category);
    }
}

public sealed class ToyAudioSequence : ToyAudio
{
    public override string type { get { return "sequence"; } }
    public string category;

    public override void Trigger(PlayerState playerState)
    {
        playerState.PlayFigureBinarySequence(category);
    }
}

#endregion


[Serializable]
public class ToyAudioDatabase
{
    public const string filename = "ToyAudio";
    private const int version = 1;
    /// <summary>
    /// Values are stored as the abstract type; the converter picks the concrete subclass per entry.
    /// </summary>
    [JsonProperty] private Dictionary<int, ToyAudio> audioDefinitions = new Dictionary<int, ToyAudio>();
    
    public ToyAudio Definition(int id)
    {
        ToyAudio definition;
        // No special case for 0: any missing id logs an error and returns null.
        if (audioDefinitions.TryGetValue(id, out definition) == false)
        {
            Debug.LogError("Failed to find toy audio: " + id);
        }
        return definition;
    }

    public static ToyAudioDatabase CreateFrom(string filename)
    {
        return DataHelper.Load<ToyAudioDatabase>(filename, typeof(ToyAudioDatabase).Name, null, version);
    }
}

public class ToyAudioJsonConverter : JsonConverter
{
    /// <summary>
    /// Replace makes Newtonsoft create fresh objects instead of merging into defaults; the resolver
    /// keeps this converter from being picked again for the concrete type.
    /// </summary>
    private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
    {
        ContractResolver = new Resolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    class Resolver : DefaultContractResolver
    {
        public Resolver() { }

        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(ToyAudio).IsAssignableFrom(objectType) && !objectType.IsAbstract)
            {
                return null; // pretend the converter is not specified (thus avoiding a stack overflow)
            }
            // The abstract base still resolves through here to its attribute converter, so nested
            // ToyAudio values keep dispatching.
            return base.ResolveContractConverter(objectType);
        }
    }

    public ToyAudioJsonConverter() { }

    /// <summary>
    /// Exact-type check, so concrete subclasses are left to the default path.
    /// </summary>
    public override bool CanConvert(Type objectType) { return objectType == typeof(ToyAudio); }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JObject jo = JObject.Load(reader);
        // ToString on a string token gives its raw text; the checks below compare ordinally and
        // case-sensitively, so "Clips" matches nothing.
        string type = jo["type"].ToString();
        
        if (type.Equals("category"))
            return JsonConvert.DeserializeObject<ToyAudioCategory>(jo.ToString(), settings);
        
        if (type.Equals("clips"))
            return JsonConvert.DeserializeObject<ToyAudioClips>(jo.ToString(), settings);
        
        if (type.Equals("sfx"))
            return JsonConvert.DeserializeObject<ToyAudioSFX>(jo.ToString(), settings);
        
        if (type.Equals("sequence"))
            return JsonConvert.DeserializeObject<ToyAudioSequence>(jo.ToString(), settings);
        
        // Any unrecognised type string ends in a generic exception.
        throw new Exception();
    }

    public override bool CanWrite { get { return false; } }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
