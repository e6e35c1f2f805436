/*
 * Reads the node's "type" field as ControlFlowNode.Type, then deserializes the same JSON object
 * again as the matching concrete node class. ControlFlowNode carries this converter as its
 * attribute, so the private resolver is what lets the inner read fill a subclass without
 * re-entering ReadJson. Writing is not supported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;

/// <summary>
/// Handles all deserialization related to control flow nodes.
/// </summary>
public class ControlFlowNodeNodeJsonConverter : JsonConverter
{
    /// <summary>
    /// Replace makes JSON content overwrite initialisers such as the empty links list and the nodes
    /// dictionary rather than append to them.
    /// </summary>
    private static JsonSerializerSettings settings = new JsonSerializerSettings
    { ContractResolver = new ControlFlowNodeNodeResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace };

    /// <summary>
    /// Versions shouldnt be held with this TYPE!
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(ControlFlowNode);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var item = JObject.Load(reader);
        // ToObject accepts either the enum name written by StringEnumConverter or its number. For
        // example, "Delay" and 3 both select the delay case.
        switch (item["type"].ToObject<ControlFlowNode.Type>())
        {
            case ControlFlowNode.Type.Entry: return JsonConvert.DeserializeObject<ControlFlowEntryNode>(item.ToString(), settings);
            case ControlFlowNode.Type.Command: return JsonConvert.DeserializeObject<ControlFlowCommandNode>(item.ToString(), settings);
            case ControlFlowNode.Type.Delay: return JsonConvert.DeserializeObject<ControlFlowDelayNode>(item.ToString(), settings);
            // The While type deserializes as ControlFlowUntilNode.
            case ControlFlowNode.Type.While: return JsonConvert.DeserializeObject<ControlFlowUntilNode>(item.ToString(), settings);
            case ControlFlowNode.Type.Selector: return JsonConvert.DeserializeObject<ControlFlowSelectorNode>(item.ToString(), settings);
            case ControlFlowNode.Type.Condition: return JsonConvert.DeserializeObject<ControlFlowConditionNode>(item.ToString(), settings);
        }
        // Reached by a number with no enum member, such as 7.
        throw new Exception();
    }

    public override bool CanWrite => false;
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotImplementedException();

    /// <summary>
    /// Handles the deserialization of types derived directly from ControlFlowNode.
    /// Excluding versioning.
    /// </summary>
    private class ControlFlowNodeNodeResolver : DefaultContractResolver
    {
        /// <summary>
        /// Concrete node classes are given no converter. Without this, the converter attribute on
        /// ControlFlowNode could apply to the subclass and ReadJson would call itself again.
        /// </summary>
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(ControlFlowNode).IsAssignableFrom(objectType) && !objectType.IsAbstract)
            {
                return null;
            }
            return base.ResolveContractConverter(objectType);
        }
    }
}
