/*
 * Turns a JSON object into the concrete ControlFlowCommand subclass named by its "type" field.
 * ReadJson looks that string up in ControlFlowCommand.AllIDs, then in AllNames, and uses the index
 * it finds to pick from AllTypes, so the three arrays must stay in the same order. The object is
 * then deserialized again as that concrete type with private settings. Writing is not supported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;

/// <summary>
/// Handles all deserialization related to control flow commands.
/// </summary>
public class ControlFlowCommandJsonConverter : JsonConverter
{
    /// <summary>
    /// Shared by every concrete read. Replace makes values from the JSON overwrite field
    /// initialisers, such as default lists, instead of being merged into them.
    /// </summary>
    private static JsonSerializerSettings settings = new JsonSerializerSettings
    { ContractResolver = new Resolver(), ObjectCreationHandling = ObjectCreationHandling.Replace };

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(ControlFlowCommand);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Load JObject from stream.
        JObject jObject = JObject.Load(reader);

        // Get the type that is specified.
        string typeName = jObject["type"].ToString();

        // Find the relevant type.
        int typeIndex = Array.IndexOf(ControlFlowCommand.AllIDs, typeName);
        // An ID match wins. Only when no ID matches is the same string tried as a display name, so
        // either form resolves to the same slot.
        if (typeIndex == -1)
            typeIndex = Array.IndexOf(ControlFlowCommand.AllNames, typeName);
        if (typeIndex == -1)
            throw new IndexOutOfRangeException(typeName);

        Type type = ControlFlowCommand.AllTypes[ typeIndex ];
        if (type != null)
            return JsonConvert.DeserializeObject(jObject.ToString(), type, settings);
        throw new System.Exception(typeName);
    }

    public override bool CanWrite => false;
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotImplementedException();

    /// <summary>
    /// Handles the deserialization of concrete types derived from ControlFlowCommand.
    /// </summary>
    private class Resolver : DefaultContractResolver
    {
        /// <summary>
        /// Returning null for concrete command types means no converter is resolved for them, so
        /// the inner DeserializeObject fills their fields directly and does not come back to
        /// ReadJson. Abstract types keep the default lookup.
        /// </summary>
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(ControlFlowCommand).IsAssignableFrom(objectType) && !objectType.IsAbstract)
            {
                return null;
            }
            return base.ResolveContractConverter(objectType);
        }
    }
}
