/*
 * Reads polymorphic map definitions from JSON: the object's "type" field selects MapDefinition or
 * MiniGameDefinition, and the buffered object is then deserialized again as that concrete type.
 * Writing is not supported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;

public class MapDefinitionJsonConverter : JsonConverter
{
#pragma warning disable 0219
    /// <summary>
    /// Replace makes Newtonsoft create fresh objects and collections rather than merging into
    /// defaults built by constructors; the resolver keeps this converter from being picked again
    /// for the concrete type.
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
            if (typeof(BaseMapDefinition).IsAssignableFrom(objectType) && !objectType.IsAbstract)
            {
                return null; // pretend the converter is not specified (thus avoiding a stack overflow)
            }
            // Every other type, the abstract base included, falls through to the default converter
            // lookup.
            return base.ResolveContractConverter(objectType);
        }
    }

    public MapDefinitionJsonConverter() { }

    /// <summary>
    /// Exact-type check, so concrete subclasses are not claimed and deserialize through the default
    /// path.
    /// </summary>
    public override bool CanConvert(Type objectType) { return objectType == typeof(BaseMapDefinition); }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JObject jo = JObject.Load(reader);
        // The object must carry a "type" field that converts to BaseMapDefinition.Type.
        BaseMapDefinition.Type type = jo["type"].ToObject<BaseMapDefinition.Type>();
        switch (type)
        {
            case BaseMapDefinition.Type.Map:
                // Re-serializes the buffered JObject to text and parses it with the local
                // settings, not the caller's serializer.
                return JsonConvert.DeserializeObject<MapDefinition>(jo.ToString(), settings);
            case BaseMapDefinition.Type.MiniGame:
                return JsonConvert.DeserializeObject<MiniGameDefinition>(jo.ToString(), settings);
        }
        // Any Type value other than Map or MiniGame ends here with a generic exception.
        throw new Exception();
    }

    public override bool CanWrite { get { return false; } }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
#pragma warning restore 0219
}
