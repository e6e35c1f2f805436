/*
 * Turns a JSON object into the concrete ControlFlowCondition subclass named by its "type" string.
 * The name is matched against ControlFlowCondition.AllIDs first and AllNames second, and the
 * position found indexes AllTypes, so the three arrays must line up. The object is then re-read as
 * that exact type with private settings. Serialization back to JSON is not supported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;

/// <summary>
/// Handles all deserialization related to control flow conditions.
/// </summary>
public class ControlFlowConditionJsonConverter : JsonConverter
{
    /// <summary>
    /// Reused for each condition. Replace lets JSON values replace defaults such as comparer =
    /// IntComparer.Equals instead of merging into them.
    /// </summary>
    private static JsonSerializerSettings settings = new JsonSerializerSettings
    { ContractResolver = new Resolver(), ObjectCreationHandling = ObjectCreationHandling.Replace };

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(ControlFlowCondition);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Load JObject from stream.
        JObject jObject = JObject.Load(reader);

        // Get the type that is specified.
        string typeName = jObject["type"].ToString();

        // Find the relevant type.
        int typeIndex = Array.IndexOf(ControlFlowCondition.AllIDs, typeName);
        if (typeIndex == -1)
            typeIndex = Array.IndexOf(ControlFlowCondition.AllNames, typeName);
        // A name found in neither array stops deserialization with the unknown name as the
        // message.
        if (typeIndex == -1)
            throw new IndexOutOfRangeException(typeName);

        Type type = ControlFlowCondition.AllTypes[typeIndex];
        if (type != null)
            return JsonConvert.DeserializeObject(jObject.ToString(), type, settings);
        throw new System.Exception(typeName);
    }

    public override bool CanWrite => false;
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotImplementedException();

    /// <summary>
    /// Handles the deserialization of concrete types derived from ControlFlowCondition.
    /// </summary>
    private class Resolver : DefaultContractResolver
    {
        /// <summary>
        /// Concrete condition types get no converter here. The nested DeserializeObject then
        /// populates their fields directly and does not route back into this converter.
        /// </summary>
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(ControlFlowCondition).IsAssignableFrom(objectType) && !objectType.IsAbstract)
            {
                return null;
            }
            return base.ResolveContractConverter(objectType);
        }
    }
}
